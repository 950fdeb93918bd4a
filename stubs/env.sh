# Stand-in settings for runs and tests on a machine that is no appliance node:
# source it (". stubs/env.sh") before starting a program or the tests.
# The stand-ins in stubs/bin come first on PATH, so no real host command runs here.
STUBS_DIR="$(cd "$(dirname "${BASH_SOURCE[0]}")" && pwd)"
export PATH="$STUBS_DIR/bin:$PATH"
