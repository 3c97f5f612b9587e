#!/bin/bash
# Elvevan on this machine: PostgreSQL, the WeChat stand-in, fastcgi-mono-server4 and nginx.
#   ./run.sh start   installs what the site needs, builds it and serves it at http://127.0.0.1:8080/
#   ./run.sh test    the same, then runs the tests against the running site
set -euo pipefail
cd "$(dirname "$0")"
ROOT=$PWD
RUN=/tmp/elvevan
mkdir -p $RUN

setting() { sed -n "s|.*key=\"$1\" value=\"\([^\"]*\)\".*|\1|p" src/Web.config; }

install() {
    local need=""
    for p in mono-complete mono-fastcgi-server4 libmono-system-web-mvc3.0-cil nginx-light postgresql; do
        dpkg -s $p > /dev/null 2>&1 || need="$need $p"
    done
    if [ -n "$need" ]; then
        apt-get update -qq
        DEBIAN_FRONTEND=noninteractive apt-get install -y -qq $need > $RUN/apt.log
    fi
}

database() {
    pg_lsclusters -h | while read version cluster rest; do pg_ctlcluster $version $cluster start 2> /dev/null || true; done
    [ "$(su postgres -c "psql -tAc \"SELECT 1 FROM pg_roles WHERE rolname='elvevan'\"")" = 1 ] ||
        su postgres -c "psql -qc \"CREATE ROLE elvevan LOGIN PASSWORD 'elvevan'\""
    [ "$(su postgres -c "psql -tAc \"SELECT 1 FROM pg_database WHERE datname='elvevan'\"")" = 1 ] ||
        su postgres -c "createdb -O elvevan elvevan"
    PGPASSWORD=elvevan psql -h 127.0.0.1 -U elvevan -d elvevan -qf src/News.sql
}

start() {
    install
    database
    dotnet build src/Elvevan.csproj -nologo -v q
    dotnet build stubs/WeChat/WeChat.csproj -nologo -v q -o $RUN/wechat
    pkill -f "$RUN/wechat/WeChat.dll" || true
    nohup dotnet $RUN/wechat/WeChat.dll "$(setting WeiXinApi)/" "$(setting AppId)" "$(setting AppSecret)" > $RUN/wechat.log 2>&1 &
    pkill -f fastcgi-mono-server4 || true
    nohup fastcgi-mono-server4 /applications=/:$ROOT/src /socket=tcp:127.0.0.1:9000 > $RUN/fastcgi.log 2>&1 &
    [ -f $RUN/nginx.pid ] && kill "$(cat $RUN/nginx.pid)" 2> /dev/null && sleep 1 || true
    cat > $RUN/nginx.conf <<CONF
pid $RUN/nginx.pid;
error_log $RUN/nginx.log;
events {}
http {
    access_log off;
    server {
        listen 127.0.0.1:8080;
        root $ROOT/src;
        location / {
            include /etc/nginx/fastcgi_params;
            fastcgi_param PATH_INFO "";
            fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
            fastcgi_pass 127.0.0.1:9000;
        }
    }
}
CONF
    nginx -c $RUN/nginx.conf
    for i in $(seq 120); do
        curl -sf -X POST -H 'Content-Type: application/json' -d '{"Sys_CoID":"0"}' http://127.0.0.1:8080/api/Culture/GetList > /dev/null && return
        sleep 1
    done
    echo "the site did not answer; see $RUN" >&2
    exit 1
}

case "${1:-}" in
    start) start ;;
    test) start; dotnet test tests/Elvevan.Tests -nologo ;;
    *) echo "usage: $0 start|test" >&2; exit 2 ;;
esac
