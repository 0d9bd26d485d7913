/*
 * A text-free label drawn as a sunken 3D border 2 pixels high, used as a horizontal separator. The
 * overridden getters always report empty text, a fixed height of 2 and auto-size off, whatever is
 * assigned.
 */
using System.Drawing;
using System.Windows.Forms;

namespace FH2Launcher.Options
{
	[System.ComponentModel.DesignerCategory("")]
	class HorizontalLine : Label
	{
		public override string Text { get { return ""; } }
		public override Size MinimumSize { get { return new Size(1, 2); } }
		public override Size MaximumSize { get { return new Size(int.MaxValue, 2); } }
		public override bool AutoSize { get { return false; } }

		public HorizontalLine()
			: base()
		{
			AutoSize = false;
			Height = 2;
			BorderStyle = BorderStyle.Fixed3D;
		}
	}
}
