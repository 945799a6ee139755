#!/usr/bin/env bash
# Starts pHub on http://127.0.0.1/ with everything it needs, as root: Debian's packages, the
# database on PostgreSQL with the SQL Server stand-in before it, the directory (slapd), the mail
# server for mail.corp.example, the site's build, and nginx in front of fastcgi-mono-server4
# serving the site at / and the sign-on stand-in at /ws. Run again, it starts them all anew;
# the database keeps its rows (it is made and loaded from db/schema.sql only when missing).
set -euo pipefail
cd "$(dirname "$0")"
top=$(pwd)
run=/tmp/phub
pg="Host=127.0.0.1;Username=phub;Password=phub;Database=phub"

pkgs="mono-devel mono-fastcgi-server4 nginx postgresql slapd ldap-utils python3-aiosmtpd
      libmono-system-ldap4.0-cil libmono-system-web-extensions4.0-cil libmono-system-web-services4.0-cil
      libmono-system-data4.0-cil"
if ! dpkg -s $pkgs >/dev/null 2>&1; then
    apt-get update -q
    DEBIAN_FRONTEND=noninteractive apt-get install -y -q --no-install-recommends $pkgs
fi

# What an earlier start left running: the servers whose pids it kept in $run. The nginx and slapd
# that Debian's packages start on the ports the site needs stop through their own service scripts.
mkdir -p $run
for f in $run/*.pid; do
    [ -e "$f" ] || continue
    pid=$(cat "$f")
    kill "$pid" 2>/dev/null || true
    for i in $(seq 50); do kill -0 "$pid" 2>/dev/null || break; sleep 0.1; done
    rm -f "$f"
done
service nginx stop >/dev/null 2>&1 || true
service slapd stop >/dev/null 2>&1 || true

# The database, and the SQL Server stand-in in front of it on 127.0.0.1:1433.
cluster=$(pg_lsclusters -h | head -1 | awk '{print $1 " " $2}')
pg_ctlcluster $cluster status >/dev/null || pg_ctlcluster $cluster start
if ! su postgres -c "psql -tAc \"select 1 from pg_database where datname = 'phub'\"" | grep -q 1; then
    su postgres -c "psql -qc \"create role phub login password 'phub'\"" 2>/dev/null || true
    su postgres -c "psql -qc 'create database phub owner phub'"
    PGPASSWORD=phub psql -q -v ON_ERROR_STOP=1 -h 127.0.0.1 -U phub phub -f db/schema.sql
    # alice, the directory stand-in's admin, is an admin of the site.
    PGPASSWORD=phub psql -q -h 127.0.0.1 -U phub phub \
        -c "insert into hubinv_user (uid, \"userName\", \"isActive\", \"isAdmin\") values ('alice', 'Alice Chen', true, true)"
fi
dotnet build -v q -c Release stubs/tds
setsid nohup dotnet stubs/tds/bin/Release/net10.0/TdsStub.dll 1433 "$pg" > $run/tds.log 2>&1 < /dev/null &
echo $! > $run/tds.pid

# The directory stand-in: slapd on 127.0.0.1:389, loaded afresh from stubs/ldap.
rm -rf $run/ldap && mkdir -p $run/ldap
slapadd -q -f stubs/ldap/slapd.conf -l stubs/ldap/users.ldif
slapd -f stubs/ldap/slapd.conf -h ldap://127.0.0.1:389/

# The mail server for mail.corp.example: aiosmtpd on 127.0.0.1:25, printing each message.
grep -q "mail.corp.example" /etc/hosts || echo "127.0.0.1 mail.corp.example" >> /etc/hosts
setsid nohup /usr/bin/python3 -u -m aiosmtpd -n -l 127.0.0.1:25 > $run/smtpd.log 2>&1 < /dev/null &
echo $! > $run/smtpd.pid

# The site: its build into src/bin, then fastcgi-mono-server4 behind nginx on 127.0.0.1:80.
dotnet build -v q src/pHub.csproj
setsid nohup fastcgi-mono-server4 /applications=/:$top/src/,/ws:$top/stubs/sso/ /socket=tcp:127.0.0.1:9000 \
    /logfile=$run/fastcgi.log > $run/fastcgi.out 2>&1 < /dev/null &
echo $! > $run/fastcgi.pid
nginx -p "$top/" -c conf/nginx.conf

# Ready when the sign-on service answers through the site (the first requests compile pages).
for i in $(seq 60); do
    curl -s -o /dev/null -f http://127.0.0.1/ws/SSOauthen.asmx && break
    sleep 2
done
curl -s -o /dev/null http://127.0.0.1/login.aspx
echo "pHub is up: http://127.0.0.1/ (logs in $run)"
