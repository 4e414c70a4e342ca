#!/usr/bin/env bash
# Installs what the tests need, starts PostgreSQL on localhost, makes the tests' role and
# database where they are missing, then runs the tests. Run as root; a second run does no harm.
set -euo pipefail
cd "$(dirname "$0")"
export DEBIAN_FRONTEND=noninteractive
missing=""
for package in libsqlite3-dev libsqlite3-mod-spatialite postgresql postgresql-15-postgis-3; do
  dpkg -s "$package" >/dev/null 2>&1 || missing="$missing $package"
done
if [ -n "$missing" ]; then
  apt-get update -q
  apt-get install -yq $missing
fi
# A server killed with its session leaves pid and lock files that can stop a new start.
if ! pg_isready -q; then
  rm -f /var/lib/postgresql/15/main/postmaster.pid /var/run/postgresql/.s.PGSQL.5432*
  pg_ctlcluster 15 main start
fi
sql() { runuser -u postgres -- psql -qAt "$@"; }
[ -n "$(sql -c "SELECT 1 FROM pg_roles WHERE rolname = 'amelia'")" ] || sql -c "CREATE ROLE amelia LOGIN PASSWORD 'ab=cd'"
[ -n "$(sql -c "SELECT 1 FROM pg_database WHERE datname = 'amelia'")" ] || sql -c "CREATE DATABASE amelia OWNER amelia"
sql -d amelia -c "CREATE EXTENSION IF NOT EXISTS postgis"
dotnet test tests
