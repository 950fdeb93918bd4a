# Stand-in settings for runs and tests on a machine that is no appliance node:
# source it (". stubs/env.sh") before starting a program or the tests.
# The stand-ins in stubs/bin come first on PATH, so no real host command runs here.
STUBS_DIR="$(cd "$(dirname "${BASH_SOURCE[0]}")" && pwd)"
export PATH="$STUBS_DIR/bin:$PATH"
# LinuxHost (009): DMI id/serial of the stand-in machine, the connectivity test address (also the one the UI sends), state of the host stand-ins.
export ELDALIN_HOST_DEVICE_ID_PATH="$STUBS_DIR/dmi/product_uuid" ELDALIN_SERIAL_NUMBER_PATH="$STUBS_DIR/dmi/product_serial"
export ELDALIN_DEFAULT_TEST_ADDRESS=127.0.0.1
export ELDALIN_STUB_STATE="${ELDALIN_STUB_STATE:-/tmp/eldalin-stubs}"
