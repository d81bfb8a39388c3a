#!/usr/bin/env bash
# Builds every part and runs the tests under Mono, with the registry in a scratch folder and the
# vCenter stand-in (stubs/vcenter) on VCENTER_PORT serving VCENTER_INVENTORY, by default a scratch
# copy of its sample inventory.
set -eu
cd "$(dirname "$0")"
export VCENTER_PORT=${VCENTER_PORT:-18443}
scratch=$(mktemp -d)
export VCENTER_INVENTORY=${VCENTER_INVENTORY:-$scratch/inventory.xml} MONO_REGISTRY_PATH=$scratch/registry
[ -f "$VCENTER_INVENTORY" ] || cp stubs/vcenter/inventory.xml "$VCENTER_INVENTORY"
python3 stubs/vcenter/vcenter.py "$VCENTER_PORT" "$VCENTER_INVENTORY" stubs/vcenter/localhost.pem stubs/vcenter/localhost.key &
server=$!
trap 'kill $server; rm -rf "$scratch"' EXIT
dotnet build tests -t:Test
