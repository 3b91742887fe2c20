#!/usr/bin/env bash
# Stand-in for the parts of a Windows machine that the installer needs, as an environment for the
# command given as arguments: paths with backslashes (MONO_IOMAP), the service control stand-in
# stubs/bin/SC.EXE on PATH, and a Mono registry folder outside the checkout, seeded with the values
# that Windows itself fills (stubs/registry).
here=$(cd "$(dirname "$0")" && pwd)
export MONO_IOMAP=all
export PATH="$here/bin:$PATH"
export MONO_REGISTRY_PATH="${MONO_REGISTRY_PATH:-/tmp/weldador-registry}"
export SC_STATE_DIR="${SC_STATE_DIR:-/tmp/weldador-services}"
mkdir -p "$MONO_REGISTRY_PATH" "$SC_STATE_DIR"
cp -r "$here/registry/." "$MONO_REGISTRY_PATH/"
exec "$@"
