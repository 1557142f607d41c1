#!/usr/bin/env bash
# Starts the interpreter stand-in (stubs/interpreter), which starts the bridge and reads commands
# from standard input, one a line.
set -euo pipefail
cd "$(dirname "$0")"
./install.sh >&2
dotnet build stubs/interpreter -v q -nologo >&2
export MONO_IOMAP=all
exec mono stubs/interpreter/bin/Debug/net48/interpreter.exe "$@"
