#!/usr/bin/env bash
# Starts the stand-in content server (stubs/content-server.py) after mapping the launcher's host
# names to 127.0.0.1 in /etc/hosts (once). Needs root for /etc/hosts and port 443.
set -euo pipefail
for host in cdn.client-host.example addons.example cdn.game-updates.example; do
  grep -q "[[:space:]]$host\$" /etc/hosts || echo "127.0.0.1 $host" >> /etc/hosts
done
exec python3 "$(dirname "$0")/content-server.py" "$@"
