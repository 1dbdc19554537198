#!/usr/bin/env bash
# Starts the local SMTP server that the crash report job sends to: points mail.example at this
# machine, makes its self-signed certificate trusted by Mono, and runs the server in the background.
# Messages land as JSON in $MAIL_DROP (default /tmp/allato-mail/drop); the login is reporter/secret.
set -euo pipefail
here=$(cd "$(dirname "$0")" && pwd)
state=${MAIL_STATE:-/tmp/allato-mail}
mkdir -p "$state"

grep -qE '^127\.0\.0\.1[[:space:]].*\bmail\.example\b' /etc/hosts || echo "127.0.0.1 mail.example" >> /etc/hosts

if [ ! -f "$state/cert.pfx" ]; then
    openssl req -x509 -newkey rsa:2048 -nodes -days 30 -subj "/CN=mail.example" \
        -addext "subjectAltName=DNS:mail.example" -keyout "$state/key.pem" -out "$state/cert.pem" 2>/dev/null
    openssl pkcs12 -export -passout pass: -inkey "$state/key.pem" -in "$state/cert.pem" -out "$state/cert.pfx"
fi
# Mono's TLS trust store (new-certs) files a certificate under its subject's hash: a new mail.example one takes
# an older one's file, and cert-sync, removing the older one, leaves none trusted. So the older ones go first.
for old in "${XDG_CONFIG_HOME:-$HOME/.config}"/.mono/{certs,new-certs}/Trust/*; do
    [ "$(openssl x509 -noout -subject -in "$old" 2>/dev/null)" = "subject=CN = mail.example" ] && rm -f "$old"
done
cert-sync --quiet --user "$state/cert.pem" >/dev/null

if ! (exec 3<>/dev/tcp/127.0.0.1/2525) 2>/dev/null; then
    dotnet build -v q "$here/MailServer.csproj" -o "$state/bin" >/dev/null
    OPENSSL_CONF="$here/openssl.cnf" nohup dotnet "$state/bin/MailServer.dll" "${MAIL_DROP:-$state/drop}" "$state/cert.pfx" reporter secret \
        > "$state/server.log" 2>&1 &
    echo $! > "$state/server.pid"
    for _ in $(seq 1 50); do
        (exec 3<>/dev/tcp/127.0.0.1/2525) 2>/dev/null && break
        sleep 0.2
    done
fi
(exec 3<>/dev/tcp/127.0.0.1/2525) 2>/dev/null || { cat "$state/server.log"; exit 1; }
echo "mail server on mail.example:2525, messages in ${MAIL_DROP:-$state/drop}"
