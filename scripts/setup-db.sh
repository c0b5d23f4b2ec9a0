#!/usr/bin/env bash
# Sets up the local databases for EQQ on this machine (Debian, run as root); safe to run again.
#  - starts MariaDB and PostgreSQL 15, sets the administrator passwords (MariaDB root/root with unix_socket kept,
#    PostgreSQL postgres/postgres with password login over TCP on 127.0.0.1),
#  - drops and recreates EQQuery and EQQDemo on both servers from 001_ValraRia/InstallPackage, in the order the
#    installer (ValraRia) runs them, and creates the application login EQQLogin / EqqLogin#2026 with rights on both,
#  - then does what the installer does after the scripts: stores the installed version and calls pQQSetUpClientData.
# Settings (environment): EQQ_CONTROL_FOLDER (default /var/lib/eqq; SavedSQLObjects go to <it>/EQQControl/SavedSQLObjects),
# EQQ_APP_VERSION (default 2023-1.0-0).
set -euo pipefail
cd "$(dirname "$0")/.."

HOST=127.0.0.1
MY_PORT=3306
PG_PORT=5432
MY_ADMIN_PWD=root
PG_ADMIN_PWD=postgres
EQQ_LOGIN=EQQLogin
EQQ_LOGIN_PWD='EqqLogin#2026'
CONTROL_FOLDER=${EQQ_CONTROL_FOLDER:-/var/lib/eqq}
SAVED_OBJECTS="$CONTROL_FOLDER/EQQControl/SavedSQLObjects"
APP_VERSION=${EQQ_APP_VERSION:-2023-1.0-0}
PKG=001_ValraRia/InstallPackage
MY_NEW="$PKG/3_MySQL/2_NewInstallation"
PG_NEW="$PKG/4_PostgreSQL/2_NewInstallation"

log() { echo "setup-db: $*"; }

# string.Format(script, host) as the installer applies it to some files: {0} -> host, {{ -> {, }} -> }
format_host() { sed -e "s/{0}/$1/g" -e 's/{{/{/g' -e 's/}}/}/g' "$2"; }

# The .sql files of a folder in name order.
sql_files() { find "$1" -maxdepth 1 -type f -name '*.sql' -print0 | LC_ALL=C sort -z; }

mkdir -p "$SAVED_OBJECTS"

########## MariaDB ##########
log "starting MariaDB"
service mariadb start >/dev/null 2>&1 || service mariadb status >/dev/null
for _ in $(seq 1 30); do mariadb-admin ping >/dev/null 2>&1 && break; sleep 1; done

log "MariaDB root password (unix_socket kept)"
my_root() { mariadb -h "$HOST" -P "$MY_PORT" -uroot -p"$MY_ADMIN_PWD" "$@"; }
if ! my_root -e 'SELECT 1' >/dev/null 2>&1; then
    mariadb -uroot -e "ALTER USER 'root'@'localhost' IDENTIFIED VIA unix_socket OR mysql_native_password USING PASSWORD('$MY_ADMIN_PWD'); FLUSH PRIVILEGES;"
fi
my_root -e 'SELECT 1' >/dev/null

log "MariaDB: EQQDemo and EQQuery scripts"
for folder in $(find "$MY_NEW" -mindepth 1 -maxdepth 1 -type d -printf '%f\n' | LC_ALL=C sort); do
    while IFS= read -r -d '' f; do
        log "  $folder/$(basename "$f")"
        if [[ "$f" == *"2. EQQuery_Procedures.sql" ]]; then
            format_host "$HOST" "$f" | my_root sys
        else
            my_root sys < "$f"
        fi
    done < <(sql_files "$MY_NEW/$folder")
done

log "MariaDB: login $EQQ_LOGIN"
my_root sys <<SQL
DROP USER IF EXISTS '$EQQ_LOGIN'@'%';
DROP USER IF EXISTS '$EQQ_LOGIN'@'localhost';
CREATE USER '$EQQ_LOGIN'@'%' IDENTIFIED BY '$EQQ_LOGIN_PWD';
CREATE USER '$EQQ_LOGIN'@'localhost' IDENTIFIED BY '$EQQ_LOGIN_PWD';
GRANT ALL PRIVILEGES ON \`EQQuery\`.* TO '$EQQ_LOGIN'@'%', '$EQQ_LOGIN'@'localhost';
GRANT ALL PRIVILEGES ON \`EQQDemo\`.* TO '$EQQ_LOGIN'@'%', '$EQQ_LOGIN'@'localhost';
FLUSH PRIVILEGES;
SQL

log "MariaDB: installed version and client data"
my_root EQQuery >/dev/null <<SQL
UPDATE \`tqqcontrol\` SET \`InstalledBuildLevel\` = '$APP_VERSION' WHERE \`IsDefault\` = 1;
CALL \`pQQSetUpClientData\`('$HOST:$MY_PORT', 'EQQDemo', '$SAVED_OBJECTS');
SQL

########## PostgreSQL ##########
log "starting PostgreSQL"
PG_VER=15
PG_CLUSTER=main
if ! pg_lsclusters -h 2>/dev/null | awk '{print $1" "$2}' | grep -qx "$PG_VER $PG_CLUSTER"; then
    read -r PG_VER PG_CLUSTER _ < <(pg_lsclusters -h | head -n 1)
fi
pg_ctlcluster "$PG_VER" "$PG_CLUSTER" start >/dev/null 2>&1 || true
for _ in $(seq 1 30); do pg_isready -h "$HOST" -p "$PG_PORT" -q && break; sleep 1; done

log "PostgreSQL postgres password and TCP password login"
HBA=$(su postgres -c "psql -XAtc 'SHOW hba_file'")
if ! grep -Eq '^host[[:space:]]+all[[:space:]]+all[[:space:]]+127\.0\.0\.1/32[[:space:]]+(md5|scram-sha-256)' "$HBA"; then
    sed -i '0,/^host/s//host    all             all             127.0.0.1\/32            scram-sha-256\nhost/' "$HBA"
    su postgres -c "psql -XAtqc 'SELECT pg_reload_conf()'" >/dev/null
fi
su postgres -c "psql -XAtqc \"ALTER USER postgres PASSWORD '$PG_ADMIN_PWD'\""

pg_admin() { local db=$1; shift; PGOPTIONS="-c client_min_messages=warning" PGPASSWORD=$PG_ADMIN_PWD psql -XAtq -v ON_ERROR_STOP=1 -h "$HOST" -p "$PG_PORT" -U postgres -d "$db" "$@"; }
pg_login() { local db=$1; shift; PGOPTIONS="-c client_min_messages=warning" PGPASSWORD=$EQQ_LOGIN_PWD psql -XAtq -v ON_ERROR_STOP=1 -h "$HOST" -p "$PG_PORT" -U "$EQQ_LOGIN" -d "$db" "$@"; }

log "PostgreSQL: recreate EQQDemo and EQQuery (as ValraRiaPostgreSQL.CreateNewDatabase)"
if [ -n "$(pg_admin postgres -c "SELECT 1 FROM pg_roles WHERE rolname = '$EQQ_LOGIN'")" ]; then
    pg_admin postgres -c "REASSIGN OWNED BY \"$EQQ_LOGIN\" TO postgres" -c "DROP OWNED BY \"$EQQ_LOGIN\""
fi
pg_admin postgres -c 'DROP DATABASE IF EXISTS "EQQDemo" WITH (FORCE)' -c 'DROP DATABASE IF EXISTS "EQQuery" WITH (FORCE)'
pg_admin postgres -c 'CREATE DATABASE "EQQDemo"' -c 'CREATE DATABASE "EQQuery"'

log "PostgreSQL: login $EQQ_LOGIN (as PostgreSQLDataAccess.CreateUser and GrantUserToDatabase)"
pg_admin postgres -c "DROP USER IF EXISTS \"$EQQ_LOGIN\"" \
    -c "CREATE ROLE \"$EQQ_LOGIN\" WITH LOGIN PASSWORD '$EQQ_LOGIN_PWD'" \
    -c "GRANT ALL PRIVILEGES ON DATABASE \"EQQDemo\" TO \"$EQQ_LOGIN\""
pg_admin EQQDemo -c "GRANT SELECT ON ALL TABLES IN SCHEMA public TO \"$EQQ_LOGIN\"" \
    -c "GRANT SELECT ON ALL TABLES IN SCHEMA information_schema TO \"$EQQ_LOGIN\""
pg_admin EQQuery -c "GRANT USAGE, CREATE ON SCHEMA public TO \"$EQQ_LOGIN\"" \
    -c "GRANT ALL ON ALL TABLES IN SCHEMA public TO \"$EQQ_LOGIN\"" \
    -c "CREATE EXTENSION IF NOT EXISTS postgres_fdw" \
    -c "GRANT ALL ON DATABASE \"EQQuery\" TO \"$EQQ_LOGIN\"" \
    -c "GRANT USAGE ON FOREIGN DATA WRAPPER postgres_fdw TO \"$EQQ_LOGIN\""

log "PostgreSQL: EQQDemo scripts (as postgres)"
while IFS= read -r -d '' f; do
    log "  1_EQQDemo/$(basename "$f")"
    if [[ "$f" == *"2_EQQDemo_Procedures.sql" ]]; then
        format_host "$HOST" "$f" | pg_admin EQQDemo --single-transaction -f - >/dev/null
    else
        pg_admin EQQDemo --single-transaction -f "$f" >/dev/null
    fi
done < <(sql_files "$PG_NEW/1_EQQDemo")

log "PostgreSQL: EQQuery scripts (as $EQQ_LOGIN)"
while IFS= read -r -d '' f; do
    log "  2_EQQuery/$(basename "$f")"
    pg_login EQQuery --single-transaction -f "$f" >/dev/null
    if [[ "$f" == *"2_EQQuery_Procedures.sql" ]]; then
        pg_login EQQuery -c "SELECT public.\"fQQ_SetupFDWConnection\"('$EQQ_LOGIN', '$PG_ADMIN_PWD', 'EQQDemo', '$HOST', '$PG_PORT', 'public')" >/dev/null
    fi
done < <(sql_files "$PG_NEW/2_EQQuery")

log "PostgreSQL: installed version and client data"
pg_admin EQQuery -c "UPDATE public.\"tQQControl\" SET \"InstalledBuildLevel\" = '$APP_VERSION' WHERE \"IsDefault\" = true" \
    -c "CALL public.\"pQQSetUpClientData\"('$HOST:$PG_PORT', 'public', 'EQQDemo', '$SAVED_OBJECTS')" >/dev/null

log "done: EQQuery and EQQDemo on MariaDB ($HOST:$MY_PORT) and PostgreSQL ($HOST:$PG_PORT); login $EQQ_LOGIN; EQQ user admin / QuickQuery@123"
