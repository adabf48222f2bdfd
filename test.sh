#!/usr/bin/env bash
# Builds the program and the tests, then runs the tests inside a network namespace of their own
# that has only loopback (multicast routed to it), so that no test's traffic leaves the machine.
set -euo pipefail
cd "$(dirname "$0")"
dotnet build src/SelmeTro.csproj -nologo -v:q
dotnet build tests/SelmeTro.Tests.csproj -nologo -v:q
NS="selmetro-test-$$"
ip netns add "$NS"
trap 'ip netns del "$NS"' EXIT
ip -n "$NS" link set lo up
ip -n "$NS" route add 224.0.0.0/4 dev lo
OUT=$(mktemp)
set +e
ip netns exec "$NS" dotnet test tests/SelmeTro.Tests.csproj --no-build --nologo -v:q "$@" | tee "$OUT"
rc=${PIPESTATUS[0]}
set -e
passed=$(grep -oE 'Passed: +[0-9]+' "$OUT" | grep -oE '[0-9]+' | tail -1)
failed=$(grep -oE 'Failed: +[0-9]+' "$OUT" | grep -oE '[0-9]+' | tail -1)
echo "${passed:-0} passed, ${failed:-0} failed"
exit "$rc"
