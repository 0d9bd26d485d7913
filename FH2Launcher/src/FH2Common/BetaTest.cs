namespace FH2Common
{
    /// <summary>
    /// A beta build is one compiled with BETA defined (the Beta build configuration).
    /// </summary>
    public static class BetaTest
    {
#if BETA
        public static readonly bool IsBeta = true;
#else
        public static readonly bool IsBeta = false;
#endif
    }
}
