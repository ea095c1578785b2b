#!/usr/bin/env bash
# Opens the setup tool (B2B_ImgManager) from its build folder, with b2b/ pointing at the web shop's site.
set -e
root=$(cd "$(dirname "$0")/.." && pwd)
bin=$root/B2B_ImgManager/bin/Debug/net48
[ -f "$bin/B2B_ImgManager.exe" ] || dotnet build "$root/B2B.slnx"
cd "$bin"
ln -sfn "$root/NorvoDor.B2B.Web" b2b
export MONO_IOMAP=all
if [ -n "$DISPLAY" ]; then exec mono B2B_ImgManager.exe; else exec xvfb-run -a mono B2B_ImgManager.exe; fi
