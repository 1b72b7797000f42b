#!/usr/bin/env bash
# Installs, starts and prepares the local MariaDB that TravelConnection connects to:
# localhost:3306, user root, with the password written in src/TravelConnection.cs.
# Running it again does no harm.
set -euo pipefail
cd "$(dirname "$0")"
if ! dpkg -s mariadb-server >/dev/null 2>&1; then
  apt-get update
  DEBIAN_FRONTEND=noninteractive apt-get install -y mariadb-server
fi
if ! mariadb-admin ping >/dev/null 2>&1; then
  service mariadb start
fi
pwd=$(sed -n 's/.*DefaultDbPwd = "\(.*\)";.*/\1/p' ../src/TravelConnection.cs)
mariadb <<SQL
ALTER USER 'root'@'localhost' IDENTIFIED VIA unix_socket OR mysql_native_password USING PASSWORD('$pwd');
CREATE DATABASE IF NOT EXISTS travel;
SQL
mariadb travel < travel.sql
