#!/bin/bash
# Ends what start.sh started.
"$(cd "$(dirname "$0")" && pwd)/../stubs/stop.sh" "$@" nginx fastcgi
