#!/usr/bin/env bash
# Starts the launcher under Mono against the patch server stand-in, all on 127.0.0.1.
set -euo pipefail
cd "$(dirname "$0")/.."
port=${SELREZO_PORT:-8765}
dotnet build SelreZo.slnx -v q -nologo
rm -rf run/patch
mkdir -p run/patch run/install
cp -r stubs/patch/. run/patch/
cp stubs/MelnoVia/bin/Debug/net48/MelnoVia.exe run/patch/client/MelnoVia.exe
mono stubs/PatchServer/bin/Debug/net48/PatchServer.exe "$port" run/patch &
server=$!
trap 'kill $server' EXIT
sleep 1
SELREZO_PATCH_URL=http://127.0.0.1:$port/patch/ SELREZO_INSTALL_ROOT=$PWD/run/install \
    mono src/bin/Debug/net48/SelreZo.exe
