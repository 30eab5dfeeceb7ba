#!/usr/bin/env bash
# The tests' command (README "Build and test"): builds the tests and runs them under Mono with xunit's console runner.
# Under Mono 6.8 the runner's AppDomain unload, after the last test, can wait for good on the stop thread of a live
# stream (README). Once the runner has printed "Finished:" it gets 60 s to end; then it is stopped, and the tests'
# own results decide: exit code 1 if any test failed, else 0.
cd "$(dirname "$0")/.."
dotnet build tests/Backend.Tests -c Release || exit 1
# Mono 6.8's HttpListener can throw on a pool thread when a request comes in while a test's server closes it
# (HttpConnection.LocalEndPoint), which ends the whole run: the runtime keeps such a thread's exception to the thread
# (Mono's legacyUnhandledExceptionPolicy, added to a copy of its own config).
if [ -r /etc/mono/config ]; then
  export MONO_CONFIG=$(mktemp)
  sed 's#</configuration>#<legacyUnhandledExceptionPolicy enabled="1"/></configuration>#' /etc/mono/config > "$MONO_CONFIG"
fi
run_tests() {
  out=$(mktemp)
  mono "${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" tests/Backend.Tests/bin/Release/net48/Backend.Tests.dll -verbose "$@" > "$out" 2>&1 &
  runner=$!
  tail -n +1 -f "$out" --pid=$runner &
  waited=0
  started=$(date +%s)
  while kill -0 $runner 2>/dev/null; do
    # A run that has not ended after 40 minutes hangs: its threads are written to the log (Mono's SIGQUIT), and it fails.
    if [ $(( $(date +%s) - started )) -gt 2400 ]; then
      kill -QUIT $runner; sleep 5; kill -9 $runner; sleep 1
      echo "The runner had not ended after 40 minutes: stopped (its threads are above)."
      return 1
    fi
    if grep -q "Finished: *Backend.Tests" "$out"; then
      waited=$((waited + 1))
      if [ $waited -gt 60 ]; then
        kill -9 $runner; sleep 1
        echo "The runner did not end 60 s after its last test (AppDomain unload under Mono): stopped."
        grep -q "\[FAIL\]" "$out" && return 1 || return 0
      fi
    fi
    sleep 1
  done
  wait $runner
  status=$?
  # A run that ended before its last test (the process ended) has not passed.
  grep -q "Finished: *Backend.Tests" "$out" || status=1
  # The runtime's finalizer abort (below) after the last test: the tests' results decide.
  if [ $status -ne 0 ] && grep -q "mono_os_mutex_destroy: pthread_mutex_destroy failed" "$out" && grep -q "Total: [0-9]*, Errors: 0, Failed: 0" "$out"; then
    status=0
  fi
  return $status
}
# Mono 6.8 can abort the whole process in its finalizer thread (`mono_os_mutex_destroy: pthread_mutex_destroy failed`,
# freeing a finished thread's lock: a runtime race, README), or while it raises a `Thread.Abort` in a stopping stream's
# thread (`Assertion at exception.c:109` for `ThreadAbortException`: a runtime fault, README). A run that the runtime
# aborted so, before its last test, is run again, up to five runs in all; any other ending stands.
for attempt in 1 2 3 4 5; do
  run_tests "$@"
  status=$?
  if [ $status -eq 0 ] || grep -q "Finished: *Backend.Tests" "$out" || ! grep -q -e "mono_os_mutex_destroy: pthread_mutex_destroy failed" -e "Assertion at exception.c:[0-9]*, condition .is_ok (error). not met.*type:ThreadAbortException" "$out"; then
    break
  fi
  echo "The runtime aborted run $attempt (above): the tests run again."
done
exit $status
