#!/usr/bin/env bash
# Builds the launcher (FendeZa.Desktop) and the updater (FendeZa.Updater, placed beside the launcher as an
# installed game has it) and starts the game on Linux: links a CJK font with Latin
# letters and digits (Debian's fonts-arphic-gbsn00lp; the game loads one font only) where
# FontHelper looks, lays out the voices for the SherpaOnnx stand-in, points the game at a site
# when one is given, opens OpenAL's null device, and uses xvfb-run when there is no display.
# Usage: ./run-game.sh [SITE_URL]   e.g. ./run-game.sh http://127.0.0.1:5080
set -euo pipefail
cd "$(dirname "$0")"
config=${CONFIGURATION:-Debug}
out="FendeZa.Desktop/bin/$config/net10.0"

dotnet build FendeZa.Desktop/FendeZaLauncher.csproj -c "$config" -nologo -v q
dotnet build FendeZa.Updater/Updater.csproj -c "$config" -nologo -v q
cp "FendeZa.Updater/bin/$config/net48/Updater不要点我.exe"{,.config} "$out/"
mkdir -p "$out/assets/fonts"
ln -sfn /usr/share/fonts/truetype/arphic-gbsn00lp/gbsn00lp.ttf "$out/assets/fonts/simhei.ttf"
stubs/SherpaOnnx/make-voices.sh "$out"
if [ -n "${1:-}" ]; then
    mkdir -p "$out/meta"
    printf '{"siteBaseUrl": "%s", "gameAuthSecret": "YOUR_GAME_AUTH_SECRET", "clientPlatform": "windows"}\n' \
        "$1" > "$out/meta/site_config.json"
fi

export ALSOFT_DRIVERS=null
game="$out/站点主管-收容协议 启动游戏"
if [ -n "${DISPLAY:-}" ]; then
    exec "$game"
else
    exec xvfb-run -a -s "-screen 0 1920x1080x24" "$game"
fi
