#!/usr/bin/env bash
# The site's one command.
#   ./run.sh test          install what this machine lacks, build everything, run the tests
#   ./run.sh start [port]  install, build, start the MongoDB stand-in, Mono and nginx on
#                          127.0.0.1:port (8080 unless given, or SITE_PORT) and print the address
#   ./run.sh stop          stop what start started
# DATA_DIR chooses the MongoDB stand-in's data folder (data/ unless given).
set -euo pipefail
root=$(cd "$(dirname "$0")" && pwd)
cd "$root"
run="$root/run"

install() {
    local missing=()
    command -v mono >/dev/null || missing+=(mono-complete)
    command -v fastcgi-mono-server4 >/dev/null || missing+=(mono-fastcgi-server4)
    command -v nginx >/dev/null || missing+=(nginx-light)
    command -v curl >/dev/null || missing+=(curl)
    command -v npm >/dev/null || missing+=(npm)
    if ((${#missing[@]})); then
        apt-get update -qq
        DEBIAN_FRONTEND=noninteractive apt-get install -y -qq "${missing[@]}" >/dev/null
    fi
}

build() {
    # jQuery and the validation scripts, under the names the bundles ask for.
    npm ci --no-audit --no-fund --silent
    mkdir -p src/Scripts
    cp node_modules/jquery/dist/jquery.js "src/Scripts/jquery-$(node -p 'require("jquery/package.json").version').js"
    cp node_modules/jquery-validation/dist/jquery.validate.js src/Scripts/
    cp node_modules/jquery-validation-unobtrusive/dist/jquery.validate.unobtrusive.js src/Scripts/
    dotnet build stubs/MongoServer -o build/mongo -nologo -v q
    dotnet build tests -nologo -v q
}

start() {
    local port=${1:-${SITE_PORT:-8080}} data=${DATA_DIR:-$root/data}
    local mongo_port
    mongo_port=$(sed -n 's|.*mongodb://127.0.0.1:\([0-9]*\)/.*|\1|p' src/Web.config)
    stop_all
    mkdir -p "$run" "$data" src/Content/UserProfile/User
    nohup dotnet build/mongo/MongoServer.dll "$mongo_port" "$data" >"$run/mongo.log" 2>&1 &
    echo $! >"$run/mongo.pid"
    until grep -q listening "$run/mongo.log"; do
        if ! kill -0 "$(cat "$run/mongo.pid")" 2>/dev/null; then
            echo "The MongoDB stand-in did not start (is port $mongo_port taken?); see $run/mongo.log" >&2
            return 1
        fi
        sleep 0.2
    done
    MONO_IOMAP=all nohup fastcgi-mono-server4 /applications=/:"$root/src" /socket=unix:"$run/fastcgi.sock" \
        >"$run/mono.log" 2>&1 &
    echo $! >"$run/mono.pid"
    sed -e "s|@PORT@|$port|; s|@USER@|$(id -un)|; s|@RUN@|$run|g; s|@SRC@|$root/src|" nginx.conf >"$run/nginx.conf"
    nginx -c "$run/nginx.conf" -p "$run"
    for _ in $(seq 120); do
        if curl -sf -o /dev/null "http://127.0.0.1:$port/Account/Login"; then
            echo "The site is at http://127.0.0.1:$port/"
            return 0
        fi
        sleep 1
    done
    echo "The site did not answer; see $run/*.log" >&2
    return 1
}

stop_all() {
    local pid
    for name in nginx mono mongo; do
        pid=$(cat "$run/$name.pid" 2>/dev/null) || continue
        kill "$pid" 2>/dev/null || true
        # Wait until it has let go of its socket: its threads are gone, or only its zombie main thread is left.
        while grep -hs '^State' /proc/"$pid"/task/*/status | grep -qv zombie; do sleep 0.2; done
        rm -f "$run/$name.pid"
    done
}

case "${1:-test}" in
    test) install; build; dotnet test tests --no-build -nologo ;;
    start) install; build; start "${2:-}" ;;
    stop) stop_all ;;
    *) echo "usage: ./run.sh test|start [port]|stop" >&2; exit 2 ;;
esac
