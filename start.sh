#!/usr/bin/env bash
# Builds the adapter and starts it under mono-service in DIR (default run/) with the stand-ins:
# a Sage company made from stubs/sage.sql and the CRM stand-in on PORT (default 5555; none when NO_CRM is set).
set -e
cd "$(dirname "$0")"
D=$(realpath -m "${1:-run}") PORT=${2:-5555}
dotnet build -nologo -v q src/MSCRMSageL50Adapter > /dev/null
mkdir -p "$D" && cp src/MSCRMSageL50Adapter/bin/Debug/net48/* "$D"
sed -i "s/localhost:5555/localhost:$PORT/" "$D/MSCRMSageL50Adapter.exe.config"
rm -f "$D/sage.db" && sqlite3 "$D/sage.db" < stubs/sage.sql
[ -n "$NO_CRM" ] || { python3 stubs/crm.py "$PORT" > "$D/crm.log" 2>&1 & echo $! > "$D/crm.pid"; }
MONO_EVENTLOG_TYPE=local:$D/eventlog mono-service -l:"$D/service.lock" -d:"$D" "$D/MSCRMSageL50Adapter.exe" > /dev/null 2>&1
