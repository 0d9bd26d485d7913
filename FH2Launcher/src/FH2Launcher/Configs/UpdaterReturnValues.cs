/*
 * Enumerates three outcomes: no updates, update initiated, or fatal error.
 */
using System.Xml.Serialization;
using FH2Common;

namespace FH2Launcher.Configs
{
    public enum UpdaterReturnValues
    {
        NoUpdates,
        UpdateInitiated,
        FatalError,
    }
}
