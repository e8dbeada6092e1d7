#!/usr/bin/env bash
# Compila y corre las pruebas sobre una base de datos propia (facturas_pruebas), creada de nuevo
# en cada corrida, con PostgreSQL y el servidor de stand-ins en 127.0.0.1 (ver servicios.sh).
set -e
export ConnectionStrings__Facturas="Host=127.0.0.1;Port=5432;Database=facturas_pruebas;Username=facturas;Password=facturas"
source "$(dirname "$0")/servicios.sh"
su postgres -c "dropdb --if-exists facturas_pruebas"
dotnet test "$raiz/Facturas.slnx"
