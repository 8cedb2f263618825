#!/usr/bin/env bash
# Sets this machine up for the tests and examples, as root; safe to run twice.
# - Points service.example, the licence web service's host, at 127.0.0.1, where the licence
#   service stand-in (stubs/CallarexService) listens when the tests start it.
set -euo pipefail

grep -q '[[:space:]]service\.example$' /etc/hosts || echo '127.0.0.1 service.example' >> /etc/hosts
