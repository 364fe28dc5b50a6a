#!/usr/bin/env bash
# Makes PostgreSQL ready for the tests and the example: Debian's server listening on 127.0.0.1 only, with the
# login and database that the StorageEntities connection string (example/App.config) names. Safe to run twice.
set -euo pipefail
if ! command -v pg_lsclusters >/dev/null || [ -z "$(pg_lsclusters -h)" ]; then
  apt-get update
  DEBIAN_FRONTEND=noninteractive apt-get install -y postgresql
fi
read -r version cluster _ < <(pg_lsclusters -h | head -n 1)
echo "listen_addresses = '127.0.0.1'" > "/etc/postgresql/$version/$cluster/conf.d/listen.conf"
pg_ctlcluster "$version" "$cluster" restart
cd /
runuser -u postgres -- psql -v ON_ERROR_STOP=1 -q <<'SQL'
SELECT 'CREATE ROLE storage LOGIN PASSWORD ''storage''' WHERE NOT EXISTS (SELECT FROM pg_roles WHERE rolname = 'storage')\gexec
SELECT 'CREATE DATABASE storage OWNER storage' WHERE NOT EXISTS (SELECT FROM pg_database WHERE datname = 'storage')\gexec
SELECT 'CREATE DATABASE storage_other OWNER storage' WHERE NOT EXISTS (SELECT FROM pg_database WHERE datname = 'storage_other')\gexec
SQL
