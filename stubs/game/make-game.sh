#!/usr/bin/env bash
# Lays out a stand-in game install in GAME_FOLDER: the game's executables as GameStandIn copies and
# the Linux server's start-fh2.sh; mods/fh2 with a mod.desc of VERSION, fh2settings/gameplay.con,
# hud.con and the beta server's beta_serversettings.con and beta_maplist.con, Settings/Controls.con
# (the default controls, leaning mapped) and ServerSettings.con, and one level with its info desc;
# the game's language in Mono's registry (machine-wide, so run it as root), and one WSL
# distribution in the user's; the game's documents folder, where Mono keeps it ($HOME/Battlefield
# 2), with its default settings and one profile, unless it is there; in the local data folder
# ($XDG_DATA_HOME or ~/.local/share, the launcher's %localappdata%) the game's Screenshots folder
# and Temp (%temp%); the Windows programs the launcher calls (stubs/windows) in windows/, which
# goes on PATH; and the built binaries (the .exe and .dll files of each BINARIES folder) in
# mods/fh2/bin, where the launcher and the updater live, beside the new updater (FH2UpdaterNew.exe)
# as a GameStandIn copy.
# usage: make-game.sh GAME_FOLDER [VERSION] [BINARIES...]   (build first: dotnet build FH2.slnx)
set -euo pipefail
root=$(cd "$(dirname "$0")/../.." && pwd)
game=$1; version=${2:-2.6.100}; shift $(( $# < 2 ? $# : 2 ))
conf=${CONFIGURATION:-Debug}
[ $# -gt 0 ] || set -- "$root/FH2Updater/bin/$conf/net48" "$root/FH2Launcher/bin/$conf/net48"
standin="$root/stubs/game/bin/$conf/net48/GameStandIn.exe"

mkdir -p "$game/mods/fh2/bin"
rm -f "$game"/*.cmdline "$game"/windows/*.cmdline
for exe in ForgottenHope2.exe fh2_w32ded.exe openfh2_w32ded.exe; do cp "$standin" "$game/$exe"; done
cp "$root/stubs/game/start-fh2.sh" "$game/"
cp "$standin" "$game/mods/fh2/bin/FH2UpdaterNew.exe"
mkdir -p "$game/windows"
cp "$root"/stubs/windows/* "$game/windows/"
printf '<?xml version="1.0" encoding="windows-1252"?>\n<mod>\n  <title>FH2</title>\n  <version>%s</version>\n</mod>\n' "$version" > "$game/mods/fh2/mod.desc"
mod="$game/mods/fh2"
mkdir -p "$mod/fh2settings" "$mod/Settings" "$mod/levels/test_map/info"
printf 'game.botNumber 16\ngame.botSkill 0.5\ngame.clanTag ""\ngame.showIngameHelp 1\ngame.skipIntroMovieCounter -1\nrenderer.drawNameTags 1\nrenderer.drawFps 0\ngame.lockFps 0\nvideo.vSync 0\nvideo.aspectRatio "4:3"\nvideo.windowedMode 0\nvideo.fullscreenBorderless 0\nvideo.windowWidth 1024\nvideo.windowHeight 768\n' > "$mod/fh2settings/gameplay.con"
printf 'v_show_minimap = 1\nv_show_tickets = 0\nv_show_tickets_bar = 1\nv_show_crosshair = 1\nv_hud_hotkey = 0\n' > "$mod/fh2settings/hud.con"
# The beta build's quick settings keep the dedicated server's settings and map list here, or in
# the Windows temp folder for a WSL server host.
localdata="${XDG_DATA_HOME:-$HOME/.local/share}"
mkdir -p "$localdata/Temp" "$localdata/Forgotten Hope 2/Screenshots"
for con in beta_serversettings.con beta_maplist.con; do : > "$mod/fh2settings/$con"; done
printf 'ControlMap.create defaultGameControlMap\nControlMap.create InfantryPlayerInputControlMap\nControlMap.addKeysToAxisMapping c_PIRoll IDFKeyboard IDKey_E IDKey_Q 0\n' > "$mod/Settings/Controls.con"
printf 'GameServerSettings.setServerName "FH2 server"\nGameServerSettings.setMaxPlayers 64\n' > "$mod/Settings/ServerSettings.con"
printf '<map>\n  <name>Test Map</name>\n  <modes>\n    <mode type="gpm_cq"><maptype players="16" /><maptype players="32" /></mode>\n    <mode type="gpm_coop"><maptype players="16" /></mode>\n  </modes>\n</map>\n' > "$mod/levels/test_map/info/test_map.desc"
registry="/etc/mono/registry/LocalMachine/software/electronic arts/ea games/battlefield 2"
mkdir -p "$registry"
printf '<values>\n<value name="Language" type="string">english</value>\n</values>\n' > "$registry/values.xml"
wsl="$HOME/.mono/registry/CurrentUser/software/microsoft/windows/currentversion/lxss/{6d0a5d1e-5a3c-4b8e-9f21-0c7e3b2a4d10}"
mkdir -p "$wsl"
printf '<values>\n<value name="DistributionName" type="string">Debian</value>\n<value name="Version" type="int">2</value>\n</values>\n' > "$wsl/values.xml"

docs="$HOME/Battlefield 2"
if [ ! -d "$docs" ]; then
  mkdir -p "$docs/Profiles/0001"
  printf 'AudioSettings.setProvider "software"\nAudioSettings.setSoundQuality "High"\nAudioSettings.setEnableEAX 0\nAudioSettings.setEffectsVolume 1\nAudioSettings.setMusicVolume 0.33\nAudioSettings.setHelpVoiceVolume 1\n' > "$docs/Audio.con"
  printf 'GeneralSettings.setToggleFilters 0\n' > "$docs/General.con"
    for q in Terrain Geometry Lighting DynamicLighting DynamicShadows Effects Texture TextureFiltering; do echo "VideoSettings.set${q}Quality 2"; done > "$docs/Video.con"
  printf 'VideoSettings.setResolution 1024x768@60Hz\nVideoSettings.setVideoOptionScheme 1\nVideoSettings.setAntialiasing Off\nVideoSettings.setViewDistanceScale 0.75\n' >> "$docs/Video.con"
  cp "$docs/General.con" "$docs/Audio.con" "$docs/Video.con" "$docs/Profiles/0001/"
  printf 'LocalProfile.setName "Player"\nLocalProfile.setNick "Player"\nLocalProfile.setGamespyNick ""\n' > "$docs/Profiles/0001/Profile.con"
fi

for dir in "$@"; do
  [ -d "$dir" ] && find "$dir" -maxdepth 1 \( -name '*.exe' -o -name '*.dll' -o -name '*.exe.config' \) -exec cp {} "$game/mods/fh2/bin/" \;
done
true
