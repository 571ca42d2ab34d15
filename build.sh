#!/bin/bash
# Installs what the build and the tests need on a Debian machine with the .NET SDK (Mono to run
# the net48 code, Xvfb for WinForms, the system SQLite), builds every project and runs the tests.
set -euo pipefail
cd "$(dirname "$0")"

pkgs=(mono-devel libmono-system-windows-forms4.0-cil libgdiplus xvfb xauth libsqlite3-0)
if ! dpkg -s "${pkgs[@]}" >/dev/null 2>&1; then
    sudo=""
    [ "$(id -u)" -eq 0 ] || sudo="sudo"
    $sudo apt-get update
    DEBIAN_FRONTEND=noninteractive $sudo apt-get install -y "${pkgs[@]}"
fi

export MONO_IOMAP=all
dotnet build RenmeRia.sln -c Release
xvfb-run -a dotnet test tests/RenmeRia.Tests.csproj -c Release --no-build
