#!/usr/bin/env bash
# Stand-in for the Linux dedicated server's start script (start-fh2.sh in the game folder), which
# the beta launcher runs in a WSL distribution: it records the command line it was started with in
# start-fh2.cmdline beside itself, one line a start, and ends.
echo "$*" >> "$(dirname "$0")/start-fh2.cmdline"
