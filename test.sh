#!/usr/bin/env bash
# Builds every part and runs the tests under Mono, with the registry in a scratch folder.
set -eu
cd "$(dirname "$0")"
scratch=$(mktemp -d)
trap 'rm -rf "$scratch"' EXIT
MONO_REGISTRY_PATH=$scratch/registry dotnet build tests -t:Test
