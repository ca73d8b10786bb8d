#!/bin/sh
# Builds, serves a temp copy of the site with a fresh database (schema.sql + tests/seed.sql) and runs the tests over HTTP
set -e
cd "$(dirname "$0")"
dotnet build src
SITE=$(mktemp -d)
cp -r src/. "$SITE"
rm -f "$SITE/App_Data/gw.db"
cat src/App_Data/schema.sql tests/seed.sql | sqlite3 "$SITE/App_Data/gw.db"
./run.sh "$SITE" 8180 &
RUN=$!
for i in $(seq 60); do curl -sf -o /dev/null http://127.0.0.1:8180/Default.aspx && break; sleep 1; done
set +e
GW_URL=http://127.0.0.1:8180/ dotnet test tests
CODE=$?
kill $RUN
wait $RUN
rm -rf "$SITE"
exit $CODE
