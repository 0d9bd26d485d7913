namespace FH2Updater.Properties
{
    /// <summary>
    /// The updater's resources (Resources.resx): the application icon.
    /// </summary>
    internal static class Resources
    {
        static global::System.Resources.ResourceManager ResourceManager = new global::System.Resources.ResourceManager("FH2Updater.Properties.Resources", typeof(Resources).Assembly);

        internal static System.Drawing.Icon fh2
        {
            // Gives null if the resources have no entry named "fh2".
            get { return (System.Drawing.Icon)ResourceManager.GetObject("fh2"); }
        }
    }
}
