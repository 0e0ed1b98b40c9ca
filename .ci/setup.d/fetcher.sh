#!/usr/bin/env bash
# Fetcher (001): the local account that the tests' SFTP server (sshd on 127.0.0.1, started by the tests
# with its own config) serves study files to. Idempotent; the tests run it too.
set -e
id studystore >/dev/null 2>&1 || useradd --system --no-create-home --home-dir /nonexistent --shell /usr/sbin/nologin studystore
echo studystore:studystore | chpasswd
mkdir -p /run/sshd
chmod 755 /run/sshd
