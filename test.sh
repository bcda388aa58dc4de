#!/usr/bin/env bash
# Builds and tests Elravik API Connect: installs PostgreSQL if it is missing, starts it and the API
# stand-in, runs the tests, then stops what it started.
set -euo pipefail
cd "$(dirname "$0")"

if ! command -v pg_lsclusters >/dev/null; then
  apt-get update && DEBIAN_FRONTEND=noninteractive apt-get install -y postgresql
fi
read -r version cluster _ < <(pg_lsclusters -h | head -n 1)
pg_started=
if ! pg_ctlcluster "$version" "$cluster" status >/dev/null; then
  pg_ctlcluster "$version" "$cluster" start
  pg_started=1
fi
api=
cleanup() {
  [ -z "$api" ] || kill "$api"
  [ -z "$pg_started" ] || pg_ctlcluster "$version" "$cluster" stop
}
trap cleanup EXIT
# The tests' scripts connect with this password
su postgres -c "psql -q -c \"ALTER USER postgres PASSWORD 'postgres'\""

dotnet build stubs/ElravikApi
dotnet build tests/DorbeLio.Tests
dotnet stubs/ElravikApi/bin/Debug/net10.0/ElravikApi.dll --urls http://127.0.0.1:5080 --ClientId demo --ClientSecret s3cret > /dev/null &
api=$!
for _ in $(seq 60); do
  (exec 3<>/dev/tcp/127.0.0.1/5080) 2>/dev/null && break
  sleep 0.5
done

dotnet test tests/DorbeLio.Tests --no-build
