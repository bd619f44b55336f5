# Sourced before the program or the tests run with device stand-ins: builds stubs/ptyshim.so (the
# modem-line answers Mono needs on a pty) and preloads it.
STUBS="$(cd "$(dirname "${BASH_SOURCE[0]}")" && pwd)"
if [ ! -f "$STUBS/ptyshim.so" ] || [ "$STUBS/ptyshim.c" -nt "$STUBS/ptyshim.so" ]; then
    gcc -shared -fPIC -O2 -o "$STUBS/ptyshim.so" "$STUBS/ptyshim.c" -ldl
fi
export LD_PRELOAD="$STUBS/ptyshim.so${LD_PRELOAD:+:$LD_PRELOAD}"
