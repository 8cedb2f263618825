#!/usr/bin/env bash
# Sets this machine up for the tests and examples, as root; safe to run twice, and it stops nothing
# it did not start.
# - Points service.example, the licence web service's host, at 127.0.0.1, where the licence
#   service stand-in (stubs/CallarexService) listens when the tests start it.
# - Installs Debian's vsftpd and openssh-server and starts them on 127.0.0.1 with the
#   configuration beside this script: FTPS on port 21, with a certificate for localhost that this
#   machine trusts, and SFTP on port 22, whose host keys go into this user's ~/.ssh/known_hosts
#   under the name localhost; both for the local user galvalor, password galvalor.
set -euo pipefail
here=$(cd "$(dirname "$0")" && pwd)

grep -q '[[:space:]]service\.example$' /etc/hosts || echo '127.0.0.1 service.example' >> /etc/hosts

if ! command -v vsftpd > /dev/null || [ ! -x /usr/sbin/sshd ]; then
    export DEBIAN_FRONTEND=noninteractive
    apt-get install -y -qq vsftpd openssh-server > /dev/null 2>&1 || { apt-get update -qq && apt-get install -y -qq vsftpd openssh-server > /dev/null; }
fi

id galvalor > /dev/null 2>&1 || useradd -m -s /bin/bash galvalor
echo 'galvalor:galvalor' | chpasswd

if [ ! -f /etc/ssl/galvalor/localhost.key ]; then
    mkdir -p /etc/ssl/galvalor
    openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -subj /CN=localhost \
        -addext 'subjectAltName=DNS:localhost,IP:127.0.0.1' \
        -keyout /etc/ssl/galvalor/localhost.key -out /etc/ssl/galvalor/localhost.pem 2> /dev/null
    cp /etc/ssl/galvalor/localhost.pem /usr/local/share/ca-certificates/galvalor-localhost.crt
    update-ca-certificates > /dev/null 2>&1
fi

mkdir -p /var/run/vsftpd/empty /run/sshd
pgrep -f "vsftpd .*stubs/vsftpd.conf" > /dev/null || vsftpd "$here/vsftpd.conf"
ssh-keygen -A > /dev/null
pgrep -f "sshd -f .*stubs/sshd_config" > /dev/null || /usr/sbin/sshd -f "$here/sshd_config"
if ! ssh-keygen -F localhost > /dev/null 2>&1; then
    mkdir -p ~/.ssh
    for try in 1 2 3 4 5; do
        keys=$(ssh-keyscan -4 localhost 2> /dev/null) && [ -n "$keys" ] && break
        sleep 1
    done
    echo "$keys" >> ~/.ssh/known_hosts
fi
