using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Reflection;

using FH2Common;

namespace FH2Launcher.Options
{
	[System.ComponentModel.DesignerCategory("")]
	class AboutPage : PageBase
	{
		public AboutPage(OptionsForm owner, Point location, int width) : base(owner, location, width) { }

		public override string ToString()
		{
			return "About";
		}

		protected override void CreateControls()
		{
			AddGroupBox("About");

			var fileVersion = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);

			AddLabel("Title", fileVersion.ProductName.Trim());
			AddLabel("Copyright", fileVersion.LegalCopyright.Trim());

            string gameVersion = null;

            if (File.Exists(PathHelper.FhModDescPath))
                gameVersion = ModDescReader.GetLocalVersion(PathHelper.FhModDescPath);

			// N/A is shown both when the description file is missing and when reading it gives an
			// empty version.
			if (StrUtils.IsEmpty(gameVersion))
				gameVersion = "N/A";

			AddLabel("ModVersion", "Version: " + gameVersion);
			AddLabel("LauncherVersion", "Version of the launcher: " + fileVersion.ProductVersion.Trim());

			// The extra 15 pixels set the credits block apart from the version labels above it.
			AddLabel("Credits", "The launcher, as it is, would not be possible without the work of:").Top += 15;
			AddLabel("", "  - MonoTorrent project (github.com/alanmcgovern/monotorrent)");
			AddLabel("", "  - SharpDX project (sharpdx.org)");
			AddLabel("", "  - Jane Doe (tools.example)");
		}
	}
}
