#!/usr/bin/env bash
# Installs what a new Debian machine lacks, builds the bridge and its interpreter stand-in, and
# runs the tests under Mono.
set -euo pipefail
cd "$(dirname "$0")"
./install.sh
export MONO_IOMAP=all
dotnet build bridge121.csproj -v q -nologo
xvfb-run -a dotnet test tests/bridge121.Tests -nologo 2>&1 | tee /tmp/bridge121-test.log
summary=$(grep -Eo 'Failed: +[0-9]+, Passed: +[0-9]+' /tmp/bridge121-test.log | tail -1)
failed=$(echo "$summary" | grep -Eo 'Failed: +[0-9]+' | grep -Eo '[0-9]+')
passed=$(echo "$summary" | grep -Eo 'Passed: +[0-9]+' | grep -Eo '[0-9]+')
echo "${passed:-0} passed, ${failed:-0} failed"
[ "${failed:-1}" = 0 ] && [ "${passed:-0}" != 0 ]
