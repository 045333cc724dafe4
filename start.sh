#!/usr/bin/env bash
# Starts the service application: builds, creates the database from db/schema.sql and db/seed.sql when the
# file is missing, and runs the IIS stand-in (stubs/IisHost) on the site. Stop it with Ctrl+C.
set -euo pipefail
cd "$(dirname "$0")"
site=src/SoldeVex.ERP.Service.WCF
dotnet build SoldeVex.ERP.sln -v q -nologo
cp stubs/IisHost/bin/Debug/net48/IisHost.exe "$site/bin/"
mkdir -p "$site/App_Data" "$site/ExtensionLibraries"
if [ ! -f "$site/App_Data/soldevex.db" ]; then
  sqlite3 "$site/App_Data/soldevex.db" < db/schema.sql
  sqlite3 "$site/App_Data/soldevex.db" < db/seed.sql
fi
exec mono "$site/bin/IisHost.exe" "$site"
