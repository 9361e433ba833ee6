#!/usr/bin/env bash
# Runs the adapter under mono-service with the stand-ins (start.sh) and checks what reaches CRM and the log.
cd "$(dirname "$0")/.."
T=$(mktemp -d) passed=0 failed=0
free_port() { python3 -c 'import socket; s = socket.socket(); s.bind(("127.0.0.1", 0)); print(s.getsockname()[1])'; }
stop() { kill $(cat "$1/service.lock" "$1/crm.pid" 2> /dev/null) 2> /dev/null; }
trap 'stop $T/a; stop $T/b; rm -rf $T' EXIT
check() { if eval "$2"; then passed=$((passed + 1)); else failed=$((failed + 1)); echo "FAILED: $1"; fi; }
wait_log() { # DIR TEXT [COUNT]: waits up to 90 s for TEXT to stand COUNT times in DIR's log
    for _ in $(seq 90); do [ "$(cat "$1/adapter.log" 2> /dev/null | grep -cF "$2")" -ge "${3:-1}" ] && return; sleep 1; done; return 1; }
accounts() { python3 -c 'import json, sys, urllib.request
for a in json.load(urllib.request.urlopen("http://127.0.0.1:%s/api/data/v9.2/accounts" % sys.argv[1]))["value"]:
    a.pop("accountid"); print(*a.values(), sep="|")' "$1" | sort; }

PA=$(free_port)
./start.sh "$T/a" "$PA" && NO_CRM=1 ./start.sh "$T/b" "$(free_port)" || exit 1

wait_log "$T/a" "Successfully Completed CRM Sage Integration"
check "start: the active customers become accounts" '[ "$(accounts $PA)" = "ABB01|Abbey Joinery|12 Mill Lane|Eastgate|Lincoln|Lincs|LN2 4AB|01522 555101|a@abbey.example|0|1
BRO02|Brook Farm|Brook Lane|None|Thirsk|Yorks|YO7 3CD|01845 555202|b@brook.example|0|1" ]'

check "failure: logged, inner exception in the event log, timer still set" 'wait_log $T/b "Interval is 1 minutes" &&
    grep -q "CRMSageIntegration failed" $T/b/adapter.log && grep -rq "Inner Exception: System.Net.Sockets" $T/b/eventlog'
stop "$T/b"

sqlite3 "$T/a/sage.db" "UPDATE SALES_LEDGER SET NAME = 'Abbey Ltd' WHERE ACCOUNT_REF = 'ABB01';
    UPDATE SALES_LEDGER SET STATUS_NUMBER = 1 WHERE ACCOUNT_REF = 'BRO02';
    INSERT INTO SALES_LEDGER (ACCOUNT_REF, NAME, STATUS_NUMBER) VALUES ('EAS05', 'East Mill', 0);"
sed -i 's/"Interval" value="1"/"Interval" value="2"/' "$T/a/MSCRMSageL50Adapter.exe.config"
check "timer tick: updates, cancels, adds, takes the new interval" 'wait_log $T/a "Successfully Completed" 2 &&
    [ "$(accounts $PA | cut -d"|" -f1,2,10,11 | tr "\n" " ")" = "ABB01|Abbey Ltd|0|1 BRO02|Brook Farm|1|2 EAS05|East Mill|0|1 " ] &&
    grep -q "Interval is 2 minutes" $T/a/adapter.log'

for signal in USR1 USR2 TERM; do kill -$signal "$(cat "$T/a/service.lock")"; sleep 2; done
check "pause, continue and stop" 'wait_log $T/a "Processing paaused..." && wait_log $T/a "Processing Continued..." && wait_log $T/a "Processing Stopped..."'

echo "$passed passed, $failed failed"
[ "$failed" = 0 ]
