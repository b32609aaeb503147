#!/usr/bin/env bash
# Sets up and starts the loopback mail hosts the tests use, with nothing to install beyond the apt
# packages (dovecot-imapd, python3). Run as root; running it again leaves running hosts as they are.
#  - IMAP: Debian's dovecot with its own configuration (/etc/dovecot/welvera-test.conf), SSL on
#    127.0.0.1:993 with dovecot's own certificate, plain on 127.0.0.1:143. Any user name logs in
#    with the password "welvera-test" (e.g. tester@welvera.test), so each test can have a fresh
#    mailbox; mail is kept in /var/lib/welvera-test/mail/<user>.
#  - SMTP: tests/smtp-sink.py on 127.0.0.1:25; every received message is written to
#    /var/lib/welvera-test/smtp/*.eml.
set -eu
here="$(cd "$(dirname "$0")" && pwd)"
data=/var/lib/welvera-test
conf=/etc/dovecot/welvera-test.conf
run=/run/welvera-dovecot

mkdir -p "$data/mail" "$data/smtp" "$run"
chown mail:mail "$data/mail"

cert=/etc/dovecot/private/dovecot.pem
key=/etc/dovecot/private/dovecot.key
if [ ! -s "$cert" ] || [ ! -s "$key" ]; then
    # dovecot-core makes this pair when it is installed; make it the same way if it is missing.
    mkdir -p /etc/dovecot/private
    openssl req -new -x509 -nodes -days 3650 -subj "/CN=localhost" -keyout "$key" -out "$cert" >/dev/null 2>&1
    chmod 600 "$key"
fi

cat > "$conf" <<EOF
# Welvera test IMAP server (written by tests/start-hosts.sh).
protocols = imap
listen = 127.0.0.1
base_dir = $run
log_path = /var/log/welvera-dovecot.log
ssl = yes
ssl_cert = <$cert
ssl_key = <$key
disable_plaintext_auth = no
auth_mechanisms = plain login
first_valid_uid = 1
mail_location = maildir:$data/mail/%u
passdb {
  driver = static
  args = password=welvera-test
}
userdb {
  driver = static
  args = uid=mail gid=mail home=$data/mail/%u
}
service imap-login {
  inet_listener imap {
    port = 143
  }
  inet_listener imaps {
    port = 993
    ssl = yes
  }
}
EOF

# A dovecot the package started with its own configuration would hold the ports.
if [ -f /run/dovecot/master.pid ] && kill -0 "$(cat /run/dovecot/master.pid)" 2>/dev/null; then
    dovecot stop
fi
if [ -f "$run/master.pid" ] && kill -0 "$(cat "$run/master.pid")" 2>/dev/null; then
    dovecot -c "$conf" reload
else
    # A failed bind (port briefly taken) is retried.
    for i in 1 2 3 4 5; do
        dovecot -c "$conf" && break
        sleep 2
    done
fi

pidfile="$data/smtp-sink.pid"
if [ -f "$pidfile" ] && kill -0 "$(cat "$pidfile")" 2>/dev/null; then
    :
else
    setsid python3 "$here/smtp-sink.py" 127.0.0.1 25 "$data/smtp" >>/var/log/welvera-smtp-sink.log 2>&1 < /dev/null &
    echo $! > "$pidfile"
fi

# Wait until both answer.
for i in $(seq 1 30); do
    if (exec 3<>/dev/tcp/127.0.0.1/993) 2>/dev/null && (exec 3<>/dev/tcp/127.0.0.1/25) 2>/dev/null; then
        echo "start-hosts: IMAP on 127.0.0.1:993/143, SMTP sink on 127.0.0.1:25"
        exit 0
    fi
    sleep 1
done
echo "start-hosts: the mail hosts did not start; see /var/log/welvera-dovecot.log and /var/log/welvera-smtp-sink.log" >&2
exit 1
