#!/usr/bin/env bash
# Builds the program, the stand-ins in stubs/ and the tests, then runs the tests under Xvfb in a
# network namespace (ads-pc) joined by a veth pair to another (ads-dev), where the device
# stand-in runs. Needs root (ip netns); both namespaces are removed at the end.
set -euo pipefail
cd "$(dirname "$0")"
export DOTNET_CLI_TELEMETRY_OPTOUT=1 DOTNET_NOLOGO=1
dotnet build src/ADSConfig.csproj
dotnet build stubs/AdsDevice/AdsDevice.csproj
dotnet build tests/ADSConfig.Tests
stubs/build.sh src/bin/Debug/net48 tests/ADSConfig.Tests/bin/Debug/net48

cleanup() {
    if [ -n "${device:-}" ]; then kill "$device" 2>/dev/null || true; fi
    ip netns del ads-pc 2>/dev/null || true
    ip netns del ads-dev 2>/dev/null || true
    rm -rf /etc/netns/ads-pc
}
trap cleanup EXIT
cleanup
ip netns add ads-pc
ip netns add ads-dev
ip link add ads0 netns ads-pc type veth peer name ads1 netns ads-dev
ip -n ads-pc addr add 10.200.0.1/24 dev ads0
ip -n ads-pc addr add 10.200.0.3/24 dev ads0
ip -n ads-dev addr add 10.200.0.2/24 dev ads1
ip -n ads-pc link set ads0 up
ip -n ads-dev link set ads1 up
ip -n ads-pc link set lo up
ip -n ads-dev link set lo up
# In ads-pc the device's host name resolves to an IPv6 address first, then to its IPv4 address.
mkdir -p /etc/netns/ads-pc
{ cat /etc/hosts; echo "::1 ads-device"; echo "10.200.0.2 ads-device"; } > /etc/netns/ads-pc/hosts

export ADS_DEVICE_IP=10.200.0.2 ADS_DEVICE_NAME=ads-device ADS_NO_DEVICE_IP=127.0.0.1 ADS_ROUTER=10.200.0.2
export ADS_DEVICE_LOG="$PWD/tests/ADSConfig.Tests/bin/device.log"
export ADS_DEVICE_SYMBOLS="$PWD/stubs/AdsDevice/symbols.txt"
ip netns exec ads-dev mono stubs/AdsDevice/bin/Debug/net48/AdsDevice.exe --symbols "$ADS_DEVICE_SYMBOLS" > "$ADS_DEVICE_LOG" &
device=$!
sleep 1
ip netns exec ads-pc xvfb-run -a dotnet test --no-build --blame-hang-timeout 2m --blame-hang-dump-type none tests/ADSConfig.Tests
