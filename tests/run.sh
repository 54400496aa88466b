#!/usr/bin/env bash
# Builds the program and runs its tests against a local MariaDB: starts the server if none runs,
# loads src/schema.sql, makes the local user the tests' app.cnf names, then runs dotnet test
# (net48 under Mono). Needs Debian's mono-devel and mariadb-server.
set -euo pipefail
cd "$(dirname "$0")/.."

if ! mysqladmin ping >/dev/null 2>&1; then
    mkdir -p /run/mysqld
    chown mysql:mysql /run/mysqld
    (mysqld_safe --user=mysql >/dev/null 2>&1 &)
    for _ in $(seq 60); do
        mysqladmin ping >/dev/null 2>&1 && break
        sleep 1
    done
fi

mysql < src/schema.sql
mysql <<'SQL'
CREATE USER IF NOT EXISTS 'storiesapp'@'localhost' IDENTIFIED BY 'storiesapp';
CREATE USER IF NOT EXISTS 'storiesapp'@'127.0.0.1' IDENTIFIED BY 'storiesapp';
GRANT ALL ON apptruyen_wpf.* TO 'storiesapp'@'localhost', 'storiesapp'@'127.0.0.1';
GRANT ALL ON apptruyen.* TO 'storiesapp'@'localhost', 'storiesapp'@'127.0.0.1';
SQL

dotnet test tests/StoriesApplication.Tests
