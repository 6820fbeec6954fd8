#!/bin/sh
# Builds the calling-engine stand-in (EasyVideoWinSdk.c) as <output folder>/EasyVideoWinSdk.dll.
set -e
out="${1:?usage: build.sh <output folder>}"
mkdir -p "$out"
gcc -shared -fPIC -O2 -fvisibility=hidden -pthread -o "$out/EasyVideoWinSdk.dll" "$(dirname "$0")/EasyVideoWinSdk.c"
