#!/usr/bin/env bash
# Makes the certificates the stand-in data center and the sync tests need, and puts them where Mono looks:
# a server certificate for 127.0.0.1 that Mono trusts, and a client certificate (subject "O=JalvaTor, CN=jalvator-arm"
# as Mono shows it) with its key in Mono's CurrentUser\My store. They are kept in ~/.jalvator-cdb, where server.py
# reads them. Needs openssl and mono's certmgr and cert-sync.
set -e
certs=$HOME/.jalvator-cdb
password=jalvator
mkdir -p "$certs"
cd "$certs"
if [ ! -f server.crt ] || [ ! -f client.pfx ]; then
    openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -keyout server.key -out server.crt \
        -subj "/CN=127.0.0.1" -addext "subjectAltName=IP:127.0.0.1" 2>/dev/null
    openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -keyout client.key -out client.crt \
        -subj "/CN=jalvator-arm/O=JalvaTor" 2>/dev/null
    openssl pkcs12 -export -legacy -in client.crt -inkey client.key -out client.pfx -passout pass:$password
fi
# drop what earlier runs left in Mono's stores under these two names, then add the current ones
for f in "$HOME"/.config/.mono/certs/Trust/* "$HOME"/.config/.mono/certs/My/*; do
    [ -f "$f" ] || continue
    case "$(openssl x509 -inform DER -in "$f" -noout -subject 2>/dev/null)" in
        *"CN = 127.0.0.1"*|*"CN = jalvator-arm"*) rm -f "$f" ;;
    esac
done
cert-sync --quiet --user server.crt
certmgr -add -c My client.crt >/dev/null
certmgr -importKey -c -p $password My client.pfx >/dev/null
