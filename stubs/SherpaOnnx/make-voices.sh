#!/bin/sh
# Lays out the voices folder that CassieVoiceService looks for (<dir>/voices/<locale>/ with a
# *.onnx, tokens.txt and espeak-ng-data/) for the SherpaOnnx stand-in, which speaks through
# espeak-ng: the model and tokens are empty placeholders, espeak-ng-data links to Debian's.
# Usage: make-voices.sh <dir>   (the game's root folder, or the folder that holds FendeZa.dll)
set -eu
dir=${1:?usage: make-voices.sh <dir>}
data=$(ls -d /usr/lib/*/espeak-ng-data 2>/dev/null | head -n 1)
[ -n "$data" ] || { echo "espeak-ng-data not found (apt-get install espeak-ng)" >&2; exit 1; }
for locale in zh en; do
    mkdir -p "$dir/voices/$locale"
    : > "$dir/voices/$locale/model.onnx"
    : > "$dir/voices/$locale/tokens.txt"
    ln -sfn "$data" "$dir/voices/$locale/espeak-ng-data"
done
