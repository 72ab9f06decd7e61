#!/usr/bin/env bash
# Builds errorChecker, runs it under Mono in a fresh folder and checks what it prints, writes and returns.
cd "$(dirname "$0")/.."
dotnet build src -nologo > /tmp/errorChecker-build.log 2>&1 || { cat /tmp/errorChecker-build.log; echo "0 passed, 1 failed"; exit 1; }
work=$(mktemp -d)
cp src/bin/Debug/net48/errorChecker.exe "$work"
pass=0; fail=0

# run ARGS...: runs the exe in $work, keeping its output in $out and its exit code in $rc
run() { out=$(cd "$work" && MONO_IOMAP=all mono errorChecker.exe "$@" 2>&1); rc=$?; }
has() { grep -qF -- "$1" <<< "$out"; }
# t NAME CONDITION: records a pass or a failure by name
t() { if eval "$2"; then pass=$((pass + 1)); else fail=$((fail + 1)); echo "FAIL: $1"; echo "$out"; fi; }

run
t "no argument prints the usage" '[ $rc = 1 ] && has "Error: no logfile specified" && has "Usage of errorChecker"'
run missing.log
t "missing log" '[ $rc = 1 ] && has "Error reading log file"'
: > "$work/empty.log"
run empty.log
t "empty log" '[ $rc = 1 ] && has "Error reading log file"'

echo "$pass passed, $fail failed"
[ $fail = 0 ]
