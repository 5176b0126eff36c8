#!/usr/bin/env bash
# IxroVio: installa, prepara il database, compila, avvia e ferma il programma; esegue i test.
#   bash run.sh start   installa i pacchetti, carica il database se manca, compila e avvia su http://127.0.0.1:$IXROVIO_PORT/ixrovio.aspx
#   bash run.sh stop    ferma fastcgi-mono-server4, nginx e MariaDB, se avviati da questo script
#   bash run.sh test    come start ma con il database ricaricato, poi i test (dotnet test), poi stop
set -euo pipefail
cd "$(dirname "$(readlink -f "$0")")"
ROOT=$PWD
PORT=${IXROVIO_PORT:-8080}
FCGI=${IXROVIO_FCGI_PORT:-9000}
RUN=$ROOT/.run

install() {
  local pkgs="curl mono-devel mono-fastcgi-server4 nginx-light mariadb-server odbc-mariadb unixodbc"
  dpkg -s $pkgs >/dev/null 2>&1 && return
  apt-get update -q && DEBIAN_FRONTEND=noninteractive apt-get install -y -q $pkgs
}

database() {  # $1=reload: ricrea il database dai file di db/
  mkdir -p "$RUN"
  pgrep -x mariadbd >/dev/null || pgrep -x mysqld >/dev/null || { service mariadb start && touch "$RUN/mariadb"; }
  for i in $(seq 30); do mysqladmin ping >/dev/null 2>&1 && break; sleep 1; done
  if [ "${1:-}" = reload ] || ! mysql -e "use ixrovio" 2>/dev/null; then
    mysql -e "DROP DATABASE IF EXISTS ixrovio; CREATE DATABASE ixrovio CHARACTER SET utf8mb4;
      CREATE USER IF NOT EXISTS 'ixrovio'@'localhost' IDENTIFIED BY 'ixrovio'; GRANT ALL ON ixrovio.* TO 'ixrovio'@'localhost';"
    cat db/schema.sql db/data.sql | mysql ixrovio
  fi
}

build() {
  dotnet build IxroVio.csproj -nologo -v q
}

start() {
  halt
  mkdir -p "$RUN/tmp"
  sed -e "s#@ROOT@#$ROOT#g" -e "s#@RUN@#$RUN#g" -e "s#@PORT@#$PORT#g" -e "s#@FCGI@#$FCGI#g" host/nginx.conf > "$RUN/nginx.conf"
  setsid fastcgi-mono-server4 /applications=/:"$ROOT" /socket=tcp:127.0.0.1:$FCGI > "$RUN/fastcgi.log" 2>&1 < /dev/null &
  echo $! > "$RUN/fastcgi.pid"
  nginx -c "$RUN/nginx.conf" -p "$RUN"
  for i in $(seq 60); do curl -s -o /dev/null "http://127.0.0.1:$PORT/stubs/login.aspx" && break; sleep 1; done
  echo "IxroVio: http://127.0.0.1:$PORT/ixrovio.aspx"
}

halt() {  # ferma nginx e fastcgi-mono-server4
  [ -f "$RUN/nginx.pid" ] && kill "$(cat "$RUN/nginx.pid")" 2>/dev/null || true
  [ -f "$RUN/fastcgi.pid" ] && kill -- -"$(cat "$RUN/fastcgi.pid")" 2>/dev/null || true
  rm -f "$RUN/nginx.pid" "$RUN/fastcgi.pid"
}

stop() {  # ferma anche MariaDB, se l'ha avviata questo script
  halt
  [ -f "$RUN/mariadb" ] && service mariadb stop && rm -f "$RUN/mariadb" || true
}

case "${1:-start}" in
  start) install; database; build; start ;;
  stop) stop ;;
  test) install; database reload; build; start
        trap stop EXIT
        IXROVIO_URL="http://127.0.0.1:$PORT/" dotnet test tests/IxroVio.Tests.csproj -nologo ;;
  *) echo "uso: bash run.sh start|stop|test"; exit 2 ;;
esac
