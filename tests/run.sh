#!/bin/bash
# Builds both programs and the tests, runs every test under Mono (and Xvfb for the forms),
# and prints "N passed, N failed"; exits non-zero on any failure.
set -e
cd "$(dirname "$0")/.."
export MONO_IOMAP=all
dotnet build tests/Tests.csproj -c Release -nologo -v q
OUT=tests/bin/Release/net48
RUNNER=$(ls ~/.nuget/packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe)
if [ -z "$DISPLAY" ]; then
  N=97
  while [ -e /tmp/.X$N-lock ] || [ -e /tmp/.X11-unix/X$N ]; do N=$((N + 1)); done
  Xvfb :$N -screen 0 1280x1024x24 -nolisten tcp >/dev/null 2>&1 &
  XVFB=$!
  trap 'kill $XVFB' EXIT
  export DISPLAY=:$N
  for i in $(seq 150); do [ -e /tmp/.X11-unix/X$N ] && break; sleep 0.2; done
  [ -e /tmp/.X11-unix/X$N ] || { echo "Xvfb did not start"; echo "0 passed, 1 failed"; exit 1; }
fi
rm -f "$OUT/results.xml"
set +e
mono "$RUNNER" "$OUT/Tests.dll" -noshadow -xml "$OUT/results.xml"
RC=$?
set -e
if [ ! -s "$OUT/results.xml" ]; then echo "0 passed, 1 failed"; exit 1; fi
PASSED=$(grep -o '<assembly [^>]*' "$OUT/results.xml" | grep -o ' passed="[0-9]*"' | grep -o '[0-9]*')
FAILED=$(grep -o '<assembly [^>]*' "$OUT/results.xml" | grep -o ' failed="[0-9]*"' | grep -o '[0-9]*')
ERRORS=$(grep -o '<assembly [^>]*' "$OUT/results.xml" | grep -o ' errors="[0-9]*"' | grep -o '[0-9]*')
FAILED=$((FAILED + ERRORS))
if [ "$RC" -ne 0 ] && [ "$FAILED" -eq 0 ]; then FAILED=1; fi
echo "$PASSED passed, $FAILED failed"
[ "$FAILED" -eq 0 ] && [ "$PASSED" -gt 0 ]
