#!/bin/sh
# Stand-in for a real mail server's certificate: makes a self-signed one for 127.0.0.1/localhost
# into stubs/.cert/ (servidor.pfx, empty password, for Servidor; servidor.pem + servidor.key) and
# confianza.pem = the system CA bundle plus that certificate.
# A client trusts it when started with  SSL_CERT_FILE=<repo>/stubs/.cert/confianza.pem
# (.NET on Linux, SmtpClient included, reads it through OpenSSL; it replaces the system bundle,
# hence the bundle is copied in). Idempotent: an existing certificate is kept; runs from any directory.
set -eu
dir="$(cd "$(dirname "$0")" && pwd)/.cert"
mkdir -p "$dir"
cd "$dir"
if [ ! -s servidor.pfx ] || ! openssl x509 -in servidor.pem -noout -checkend 86400 >/dev/null 2>&1; then
	openssl req -x509 -newkey rsa:2048 -nodes -sha256 -days 3650 -subj "/CN=localhost" \
		-addext "subjectAltName=IP:127.0.0.1,DNS:localhost" \
		-keyout servidor.key -out servidor.pem 2>/dev/null
	openssl pkcs12 -export -inkey servidor.key -in servidor.pem -out servidor.pfx -passout pass:
fi
cat /etc/ssl/certs/ca-certificates.crt servidor.pem > confianza.pem
echo "$dir/confianza.pem"
