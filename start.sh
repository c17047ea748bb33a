#!/usr/bin/env bash
# Starts the stand-in API server (stubs/ApiServer, http://localhost:5001), then the Admin on http://localhost:5000.
set -e
cd "$(dirname "$0")"
dotnet build Program.slnx
dotnet run --no-build --project stubs/ApiServer &
trap 'kill $! 2>/dev/null' EXIT
dotnet run --no-build --project src/Admin
