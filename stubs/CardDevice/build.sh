#!/usr/bin/env bash
# Builds the card reader stand-in, libcarddevice.so, beside this script.
set -e
cd "$(dirname "$0")"
cc -shared -fPIC -O2 -Wall -o libcarddevice.so carddevice.c
