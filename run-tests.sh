#!/usr/bin/env bash
# Builds the solution and runs its tests, starting on 127.0.0.1 the servers the tests need.
set -euo pipefail
cd "$(dirname "$0")"
. scripts/servers.sh
trap stop_servers EXIT
start_servers
dotnet test BankFeeds.sln
