#!/bin/bash
# Stand-in for Active Directory: provisions (once) and starts Samba's AD domain controller on
# 127.0.0.1:389 in a folder of its own. Realm SECURITY.TEST, domain SECURITY; bind as
# Administrator@SECURITY.TEST with password Passw0rd!23.
# Needs: apt-get install samba samba-ad-dc krb5-user.  Usage: samba-ad.sh [DIR] (default /tmp/samba-ad)
DIR=${1:-/tmp/samba-ad}
mkdir -p "$DIR" && DIR=$(cd "$DIR" && pwd)
CONF="$DIR/etc/smb.conf"

up() { (exec 3<>/dev/tcp/127.0.0.1/389) 2>/dev/null; }

if up; then echo "LDAP already answers on 127.0.0.1:389"; exit 0; fi

if [ ! -f "$DIR/private/sam.ldb" ]; then
	rm -f "$CONF"
	samba-tool domain provision --realm=SECURITY.TEST --domain=SECURITY --adminpass='Passw0rd!23' \
		--server-role=dc --dns-backend=NONE --targetdir="$DIR" >"$DIR/provision.log" 2>&1 \
		|| { cat "$DIR/provision.log"; echo "provision failed" >&2; exit 1; }
	sed -i '/^\[global\]/a\
	ldap server require strong auth = no\
	dsdb:schema update allowed = true\
	server services = ldap, kdc\
	interfaces = lo\
	bind interfaces only = yes' "$CONF"
fi

setsid samba -s "$CONF" -i -M single >"$DIR/samba.log" 2>&1 </dev/null &
echo $! >"$DIR/samba.pid"

i=0
while [ $i -lt 60 ]; do
	if up; then echo "Samba AD DC answers on 127.0.0.1:389 (pid $(cat "$DIR/samba.pid"), log $DIR/samba.log)"; exit 0; fi
	kill -0 "$(cat "$DIR/samba.pid")" 2>/dev/null || break
	sleep 1; i=$((i + 1))
done
tail -20 "$DIR/samba.log"; echo "Samba did not answer on 127.0.0.1:389" >&2; exit 1
