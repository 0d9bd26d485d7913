/*
 * Serializable enumeration of three game modes: conquest, singleplayer and coop.
 */
using System;
using FH2Common;

namespace FH2Launcher
{
    [Serializable]
    public enum GameModes
    {
        Conquest,
        Singleplayer,
        Coop,
    }
}
