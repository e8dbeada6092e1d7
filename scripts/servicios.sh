# Se carga con "source" desde iniciar.sh y pruebas.sh: deja listo lo que el servicio necesita en
# 127.0.0.1: PostgreSQL (lo instala de Debian si falta), el rol "facturas", el certificado del
# correo y el servidor de stand-ins de stubs/Servidor (se detiene al salir del script).
raiz=$(cd "$(dirname "${BASH_SOURCE[0]}")/.." && pwd)

if ! ls /usr/lib/postgresql/*/bin/postgres >/dev/null 2>&1; then
  apt-get update -q && DEBIAN_FRONTEND=noninteractive apt-get install -y -q postgresql
fi
version=$(ls /usr/lib/postgresql | sort -n | tail -1)
pg_lsclusters -h | grep -q . || pg_createcluster "$version" main
pg_lsclusters -h | grep -q online || pg_ctlcluster "$version" main start
su postgres -c "psql -tAc \"SELECT 1 FROM pg_roles WHERE rolname = 'facturas'\"" | grep -q 1 ||
  su postgres -c "psql -qc \"CREATE ROLE facturas LOGIN CREATEDB PASSWORD 'facturas'\""

bash "$raiz/stubs/certificado.sh" >/dev/null
export SSL_CERT_FILE="$raiz/stubs/.cert/confianza.pem"

curl -sf http://127.0.0.1:5080/registro >/dev/null && { echo "127.0.0.1:5080 ya esta en uso: detenga el servicio que lo ocupa"; exit 1; }
dotnet build "$raiz/stubs/Servidor" -v q -nologo >/dev/null
(cd "$raiz/stubs/Servidor" && exec dotnet bin/Debug/net10.0/Servidor.dll) > "$raiz/stubs/.cert/servidor.log" 2>&1 &
servidor=$!
trap 'kill $servidor 2>/dev/null' EXIT
for _ in $(seq 60); do
  curl -sf http://127.0.0.1:5080/registro >/dev/null && break
  kill -0 $servidor 2>/dev/null || { cat "$raiz/stubs/.cert/servidor.log"; exit 1; }
  sleep 1
done
