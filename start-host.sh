#!/usr/bin/env bash
# Starts on 127.0.0.1 the servers the services talk to, then the example host; stops the servers when it exits.
set -euo pipefail
cd "$(dirname "$0")"
. scripts/servers.sh
trap stop_servers EXIT
start_servers
dotnet run --project examples/BankFeedsHost -- examples/BankFeedsHost/settings.json examples/BankFeedsHost/company.json examples/BankFeedsHost/feed.json
