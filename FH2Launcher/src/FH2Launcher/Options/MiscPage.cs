/*
 * An options page with one "Miscellaneous" group whose check boxes map to flags in
 * Program.Settings, plus an extra check box that exists only in beta builds. Through PageBase
 * overrides, it creates the controls, loads them from the settings, and writes them back. Every
 * access to the beta-only field is guarded by the same BetaTest.IsBeta check, so an absent field
 * is never read or written.
 */
using FH2Common;
using FH2Launcher.Configs;
using System.ComponentModel;
using System.Windows.Forms;

namespace FH2Launcher.Options
{
    [DesignerCategory("")]
    public class MiscPage : PageBase
    {
        public MiscPage(OptionsForm owner, System.Drawing.Point location, int width)
            : base(owner, location, width)
        {
        }

        public override string ToString()
        {
            return "Miscellaneous";
        }

        protected override void CreateControls()
        {
            AddGroupBox("Miscellaneous");
            AddCheckBox("UseGameSpyProxy", "Use GameSpy proxy");
            AddCheckBox("UseDiscordPresence", "Show game status in Discord");

            if (BetaTest.IsBeta)
            {
                AddCheckBox("UseOpenFH2", "Use OpenFH2");
            }
        }

        protected override void InitData()
        {
            // When no UseGameSpyProxy value is stored (null), the initial state comes from
            // FuckRKN.IsInRussia().
            this["UseGameSpyProxy"] = Program.Settings.UseGameSpyProxy ?? FuckRKN.IsInRussia();
            this["UseDiscordPresence"] = (Program.Settings.UseDiscordPresence);

            if (BetaTest.IsBeta)
            {
                this["UseOpenFH2"] = (Program.Settings.UseOpenFH2);
            }
        }

        public override void PushData()
        {
            var useGameSpyProxy = (bool)this["UseGameSpyProxy"];
            
            Program.Settings.UseGameSpyProxy = useGameSpyProxy;
            Program.Settings.UseDiscordPresence = (bool)this["UseDiscordPresence"];
            
            // The extra lookup skips the write if the beta field was never created.
            if (BetaTest.IsBeta && GetFieldByName("UseOpenFH2") != null)
            {
                Program.Settings.UseOpenFH2 = (bool)this["UseOpenFH2"];
            }
        }
    }
}
