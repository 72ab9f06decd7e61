#!/usr/bin/env bash
# Stand-in for the game that errorChecker starts with -launch: prints each parameter it was started with, in brackets, on one line.
for p in "$@"; do printf '[%s] ' "$p"; done
echo
