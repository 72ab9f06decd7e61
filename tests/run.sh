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
freeport() { python3 -c 'import socket; s = socket.socket(); s.bind(("127.0.0.1", 0)); print(s.getsockname()[1])'; }

# The website stand-in, reached as the proxy, for the whole run, with a certificate that Mono trusts for this run alone
openssl req -x509 -newkey rsa:2048 -nodes -days 1 -subj /CN=www.mapping-community.example -addext subjectAltName=DNS:www.mapping-community.example \
	-keyout "$work/site.pem" -out "$work/cert.pem" 2> /dev/null
cat "$work/cert.pem" >> "$work/site.pem"
export XDG_CONFIG_HOME="$work/config"
cert-sync --user "$work/cert.pem" > /dev/null
port=$(freeport)
python3 stubs/website.py $port "$work/site.pem" 2> "$work/website.log" &
trap "kill $!; rm -rf \"$work\"" EXIT
export http_proxy=http://127.0.0.1:$port
for i in $(seq 50); do (exec 3<> /dev/tcp/127.0.0.1/$port) 2> /dev/null && break; sleep 0.1; done
served=stubs/www/includes/errorpage/errorChecker.txt

run
t "no argument prints the usage" '[ $rc = 1 ] && has "Error: no logfile specified" && has "Usage of errorChecker"'
run missing.log
t "missing log" '[ $rc = 1 ] && has "Error reading log file"'
: > "$work/empty.log"
run empty.log
t "empty log" '[ $rc = 1 ] && has "Error reading log file"'

# Rule list download
echo "Compile started" > "$work/clean.log"
run clean.log
t "missing rule list is downloaded over https" 'has "Download finished" && cmp -s $served "$work/errorData.txt" &&
	grep -q "CONNECT www.mapping-community.example:443" "$work/website.log"'
cp $served "$work/errorData.txt"
touch -d "8 days ago" "$work/errorData.txt"
run clean.log
t "week-old rule list is downloaded again" 'has "Download finished"'
rm -f "$work/errorData.txt"
http_proxy=http://127.0.0.1:$(freeport) run clean.log
t "unreachable website" '[ $rc = 1 ] && has "An error occurred while downloading file"'
echo "five" > "$work/errorData.txt"
run clean.log
t "corrupt rule list is deleted" '[ $rc = 1 ] && has "file possibly corrupt; deleted" && [ ! -e "$work/errorData.txt" ]'

# Check: a line for each kind of rule
printf 'Compile started\nBrush 42: WARNING, microbrush\nMaterial not found!: DEV/DEV_WALL01\nMAX_MAP_BRUSHES\n**** leaked ****\nNo vis information, direct lighting only\n' > "$work/mymap.log"
run mymap.log
report="$work/mymap.htm"
t "check counts and reports each match" '[ $rc = 1 ] && has "Found: 2 errors, 1 warnings, 2 notices" &&
	grep -q "2 errors, 1 warnings, 2 notices" "$report" && grep -q "<title>mymap" "$report" &&
	[ $(grep -o "class=\"error_href\"" "$report" | wc -l) = 5 ] && grep -q "The material DEV/DEV_WALL01 is" "$report"'
echo old > "$work/clean.htm"
run clean.log
t "no match writes no report" '[ $rc = 0 ] && [ ! -e "$work/clean.htm" ]'
cp "$work/clean.log" "$work/my map.log"
run "my map.log"
t "map name with a space is an error" 'has "Found: 1 errors, 0 warnings, 0 notices" && grep -q "Your mapname ( my map.vmf )" "$work/my map.htm"'

# Launch: $(...) in run waits for the game too, as it holds the output open until it ends
run clean.log -launch "$PWD/stubs/game.sh" -game "my mod" +map test
t "launch starts the game with its parameters" '[ $rc = 0 ] && has "[-game] [my mod] [+map] [test]"'

echo "$pass passed, $fail failed"
[ $fail = 0 ]
