#!/usr/bin/env bash
# ./run.sh test   builds everything and runs the tests
# ./run.sh start [--content-app <appId>]   builds, starts the stand-in services and the launcher
set -euo pipefail
cd "$(dirname "$0")"
root=$(pwd)
export LD_LIBRARY_PATH="$root/stubs/user32${LD_LIBRARY_PATH:+:$LD_LIBRARY_PATH}"
export PATH="$root/stubs/bin:$PATH"
export VRWARE_DATA_DIR="${VRWARE_DATA_DIR:-$root/.data}"
export VRWARE_INSTALL_DIR="${VRWARE_INSTALL_DIR:-$VRWARE_DATA_DIR/Programs}"

build() {
  gcc -shared -fPIC -o stubs/user32/libuser32.so stubs/user32/user32.c
  for project in stubs/App/App.csproj stubs/PowerShell/PowerShell.csproj stubs/Server/Server.csproj example/Example.csproj "$@"; do
    dotnet build -nologo -clp:ErrorsOnly "$project"
  done
}

case "${1:-}" in
  test)
    build tests/Tests.csproj
    dotnet test --no-build tests/Tests.csproj
    ;;
  start)
    shift
    build >&2
    server_out=$(mktemp)
    mono stubs/Server/bin/Debug/net48/Server.exe --port 0 > "$server_out" 2>/dev/null < /dev/null &
    server=$!
    trap 'kill $server 2>/dev/null; rm -f "$server_out"' EXIT
    until grep -q listening "$server_out"; do sleep 0.2; done
    url=$(sed -n 's/^listening \(http[^ ]*\)\/$/\1/p' "$server_out")
    storage="https://kr1-api-object-storage.nhncloudservice.com/v1"
    export VRWARE_URL_MAP="https://auth.service.example=$url/auth;$storage/AUTH_YOUR_ACCOUNT_ID/Demo/vrware-cloud=$url/storage;$storage/AUTH_<ACCOUNT_ID>/Demo/vrware-cloud=$url/storage;https://storage.example/v1/AUTH_PLACEHOLDER/Demo/vrware-cloud=$url/storage"
    mono example/bin/Debug/net48/VRWARE.Cloud.Example.exe "$@"
    ;;
  *)
    echo "usage: ./run.sh test | start [--content-app <appId>]" >&2; exit 2 ;;
esac
