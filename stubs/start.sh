#!/bin/bash
# Starts torteDor the way the ERP does, against the stand-ins of stubs/ (not the real servers):
# tds_server.py (SQL Server stand-in, 127.0.0.1:14330, database stubs/data/erp.sqlite, login sa/heslo)
# and api_server.py (provider API stand-in, http://127.0.0.1:8089, client demo/demo-secret, inbox stubs/inbox),
# each started when nothing listens on its port yet; then builds the program and runs it through erp_launch.py,
# with stubs/ first on PATH for the notepad.exe stand-in.
#   stubs/start.sh receive | send
set -e
MODE="${1:-receive}"
HERE="$(cd "$(dirname "$0")" && pwd)"
SQL_PORT="${SQL_PORT:-14330}"
API_PORT="${API_PORT:-8089}"
mkdir -p "$HERE/data"

listening() { (exec 3<>"/dev/tcp/127.0.0.1/$1") 2>/dev/null; }

if ! listening "$SQL_PORT"; then
  nohup python3 "$HERE/tds_server.py" --port "$SQL_PORT" --db "$HERE/data/erp.sqlite" --user sa --password heslo \
    > "$HERE/data/tds_server.log" 2>&1 &
fi
if ! listening "$API_PORT"; then
  nohup python3 "$HERE/api_server.py" --port "$API_PORT" --client-id demo --client-secret demo-secret --inbox "$HERE/inbox" \
    > "$HERE/data/api_server.log" 2>&1 &
fi
for _ in $(seq 50); do listening "$SQL_PORT" && listening "$API_PORT" && break; sleep 0.2; done

dotnet build "$HERE/../src/torteDor.csproj" -nologo -v quiet > "$HERE/data/build.log" || { cat "$HERE/data/build.log"; exit 1; }
export PATH="$HERE:$PATH"
exec python3 "$HERE/erp_launch.py" "MODE=$MODE;name=127.0.0.1,$SQL_PORT;database=erp;uid=sa;pwd=heslo"
