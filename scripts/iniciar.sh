#!/usr/bin/env bash
# Inicia el servicio en http://127.0.0.1:5000 con todo lo que necesita (ver servicios.sh).
set -e
source "$(dirname "$0")/servicios.sh"
dotnet run --project "$raiz/src"
