#!/usr/bin/env bash
# Starts the updater on the current display as on a till, with the stand-ins of stubs/ for the hosts
# this machine lacks. Usage: bash start.sh [RUN_FOLDER], by default ./run.
# The run folder serves the code's fixed paths C:\Cashpos and C:\Melterex (MONO_IOMAP=all), holds
# the updater in app/ and the registry in registry/ (MONO_REGISTRY_PATH). Configs and registry
# values already there stay as they are.
# WITHOUT="..." leaves out any of the stand-ins cmd.exe, sqlserver, teams and the package
# CR13SP32MSI32_0-80007712.MSI; NO_BUILD=1 takes the build as it is.
set -e
top=$(cd "$(dirname "$0")" && pwd)
mkdir -p "${1:-run}"
run=$(cd "${1:-run}" && pwd)
without() { [[ " $WITHOUT " == *" $1 "* ]]; }

if [ -z "$NO_BUILD" ]; then
    dotnet build "$top/src" --nologo -v q
    dotnet build "$top/stubs/WindowsInstaller" --nologo -v q
fi

mkdir -p "$run/C:/Cashpos" "$run/C:/Melterex" "$run/app" "$run/registry"
cp -n "$top/stubs/CashPos.exe.config" "$run/C:/Cashpos/"
cp -n "$top/stubs/MelteRex.exe.config" "$run/C:/Melterex/"
cp -r "$top/src/bin/Debug/net48/." "$top/stubs/MelteRex.exe" "$run/app/"
without CR13SP32MSI32_0-80007712.MSI || cp "$top/stubs/CR13SP32MSI32_0-80007712.MSI" "$run/app/"
# The webhook setting points at the Teams stand-in.
sed -i 's#<value>https://webhook.example/[^<]*#<value>http://127.0.0.1:8090/#' "$run/app/CrystalReportsUpdater.exe.config"

# Whatever this starts ends with it.
trap 'kill $(jobs -p) 2>/dev/null' EXIT
trap 'exit 143' TERM INT
if ! without sqlserver; then python3 -u "$top/stubs/sqlserver.py" 14330 "$top/stubs/till.sql" & fi
if ! without teams; then python3 -u "$top/stubs/teams.py" 8090 & fi
without cmd.exe || PATH="$top/stubs:$PATH"

cd "$run"
MONO_IOMAP=all MONO_REGISTRY_PATH="$run/registry" mono "$top/stubs/WindowsInstaller/bin/Debug/net48/msiexec.exe" app/CrystalReportsUpdater.exe &
wait $!
