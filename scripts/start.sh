#!/usr/bin/env bash
# Starts the program on http://127.0.0.1:5000 (Production) with what it needs: MariaDB, Redis,
# the databases and schema, and the stand-in outside servers on 127.0.0.1:5100.
set -euo pipefail
cd "$(dirname "$0")/.."

bash scripts/services.sh
bash scripts/database.sh
dotnet build BackEnd.sln -c Release
bash scripts/outside-services.sh Release

# banks.json is read relative to the working directory, so the program runs from beside Program.cs.
cd Caldato.Client.Cartable.App/src
ASPNETCORE_ENVIRONMENT=Production exec dotnet ../bin/Release/net10.0/Caldato.Client.Cartable.App.dll
