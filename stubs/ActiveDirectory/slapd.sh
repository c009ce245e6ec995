#!/bin/sh
# Stands in for an Active Directory domain controller: runs Debian's slapd, as the current user,
# in the foreground on 127.0.0.1:PORT (default 3890) with this folder's configuration, AD schema
# and sample entries, loaded into a fresh database in FOLDER (default: a new temporary folder).
#   sh stubs/ActiveDirectory/slapd.sh [PORT [FOLDER]]
set -e
here=$(cd "$(dirname "$0")" && pwd)
port=${1:-3890}
dir=${2:-$(mktemp -d)}
mkdir -p "$dir/db"
cp "$here/slapd.conf" "$here/ad.schema" "$here/rootdse.ldif" "$dir/"
cd "$dir"
slapadd -q -f slapd.conf -l "$here/sample.ldif"
exec slapd -f slapd.conf -h "ldap://127.0.0.1:$port/" -d 0
