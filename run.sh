#!/bin/sh
# Serves the site at http://127.0.0.1:PORT/ until stopped: ./run.sh [SITE_DIR PORT]
# Without SITE_DIR it builds src/ and serves it; the database is made from schema.sql when absent.
set -e
cd "$(dirname "$0")"
[ -n "$1" ] || dotnet build src
SITE=$(realpath "${1:-src}")
PORT=${2:-8080}
FCGI=$((PORT + 1000))
[ -f "$SITE/App_Data/gw.db" ] || sqlite3 "$SITE/App_Data/gw.db" < "$SITE/App_Data/schema.sql"
CONF=$(mktemp -d)
mkdir "$CONF/logs"
cat > "$CONF/nginx.conf" <<END
daemon off; pid nginx.pid; events {}
http { server { listen 127.0.0.1:$PORT; location / { include /etc/nginx/fastcgi_params;
    fastcgi_param SCRIPT_FILENAME \$fastcgi_script_name; fastcgi_pass 127.0.0.1:$FCGI; } } }
END
fastcgi-mono-server4 /applications=/:"$SITE" /socket=tcp:127.0.0.1:$FCGI &
MONO=$!
nginx -p "$CONF" -c "$CONF/nginx.conf" -e stderr &
NGINX=$!
trap 'kill $MONO $NGINX 2>/dev/null; wait; rm -rf "$CONF"' EXIT
trap 'exit 0' INT TERM
wait
