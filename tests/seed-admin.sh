#!/usr/bin/env bash
# Stores an admin in the database the way UserAdmin.CreateTheObj does: the Base64 HMAC-SHA256 of
# the username keyed with the password as Secret, and the object's JSON encrypted as AESHelper
# does with the AESKey of src/Web.config. Does nothing when the login is already stored.
# Usage: tests/seed-admin.sh USERNAME PASSWORD true|false (installer)
set -euo pipefail
root=$(cd "$(dirname "$0")/.." && pwd)
user=$1 pass=$2 installer=$3
secret=$(printf '%s' "$user" | openssl dgst -sha256 -hmac "$pass" -binary | base64)
if [ -n "$(mysql -N concierge -e "SELECT id FROM useradmin WHERE Secret='$secret'")" ]; then exit 0; fi
aeskey=$(grep -o 'key="AESKey" value="[^"]*"' "$root/src/Web.config" | sed 's/.*value="//; s/"$//')
key=$(printf '%s' "$aeskey" | openssl dgst -sha256 -binary | xxd -p -c 64)
iv=$(openssl rand -hex 16)
guid=$(cat /proc/sys/kernel/random/uuid)
json="{\"UUID\":\"$guid\",\"Title\":\"Mr\",\"FirstName\":\"$user\",\"LastName\":\"Admin\",\"Birth\":\"1980-01-01T00:00:00\",\"Gender\":\"M\",\"IsInstaller\":$installer,\"AllowedEstate\":[],\"Permissions\":{}}"
obj=$( (printf '%s' "$iv" | xxd -r -p; printf '%s' "$json" | openssl enc -aes-256-cbc -K "$key" -iv "$iv") | base64 -w0)
mysql concierge -e "INSERT INTO useradmin VALUES (null, '$secret', '$guid', '$obj')"
echo "seeded"
