/*
 * Defines the icon kinds that go with messages given to Program.Report.
 */
namespace FH2Common
{
    public enum CustomMessageBoxIcons
    {
        NONE,
        ERROR,
        WARNING,
        INFORMATION,
        QUESTION,
    }
}
