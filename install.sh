#!/usr/bin/env bash
# Installs what a new Debian machine lacks to build and run the bridge under Mono.
set -euo pipefail
missing=""
for pkg in mono-complete libgdiplus xvfb xauth; do
  dpkg -s "$pkg" >/dev/null 2>&1 || missing="$missing $pkg"
done
if [ -n "$missing" ]; then
  apt-get update -q
  DEBIAN_FRONTEND=noninteractive apt-get install -y -q $missing
fi
