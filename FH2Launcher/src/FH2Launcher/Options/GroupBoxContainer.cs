/*
 * Builds one GroupBox on an options page and stacks FieldContainers in it in rows, either one per
 * row or two per row. Calls must come in order: construct the box (which suspends layout), call
 * AddField for each field, switching column mode between fields if needed, then PlaceControls, and
 * finally Finalize. AddField only predicts each primary control's Left/Top from the fields already
 * added. PlaceControls then aligns the labels and sets widths. Finalize positions and sizes the
 * box and resumes layout. The public pixel constants are shared with FieldContainer's layout code.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace FH2Launcher.Options
{
    public class GroupBoxContainer
    {
        public GroupBox BoxControl { get; private set; }
        public List<FieldContainer> FieldContainers { get; private set; }

        public const int LEFT_BORDER_SPACE = 12;
        public const int RIGHT_BORDER_SPACE = 12;
        public const int TOP_BORDER_SPACE = 20;
        public const int BOTTOM_BORDER_SPACE = 11;
        public const int SPACE_BETWEEN_COLUMNS = 10;
        public const int SPACE_BETWEEN_ROWS = 5;
        /// <summary>
        /// Gap between stacked group boxes: Finalize adds it to the y value it returns for the next
        /// box.
        /// </summary>
        public const int SPACE_BETWEEN_GROUPBOXES = SPACE_BETWEEN_ROWS;

        /// <summary>
        /// Labels start 3 px left of the x at which their field was placed.
        /// </summary>
        public const int LABEL_HOFFSET = -3;

        /// <summary>
        /// SingleColumn gives one field per row. TwoColumns_1 and TwoColumns_2 mean the next field
        /// goes into the left or the right column.
        /// </summary>
        private FieldColumnModes ColumnMode;


        public GroupBoxContainer(string text, int width)
        {
            FieldContainers = new List<FieldContainer>();
            BoxControl = new GroupBox() { Text = text, Width = width };
            // Layout stays suspended while fields are added, until Finalize resumes it.
            BoxControl.SuspendLayout();

            ColumnMode = FieldColumnModes.SingleColumn;
        }


        public void SwitchToTwoColumnMode()
        {
            // From here AddField alternates between the left and the right column on each call.
            ColumnMode = FieldColumnModes.TwoColumns_1;
        }
        
        public void SwitchToSingleColumnMode()
        {
            // If called after a left-column field, the next field starts a new full-width row
            // below everything added so far.
            ColumnMode = FieldColumnModes.SingleColumn;
        }


        public void AddField(FieldContainer container)
        {
            var nextColumnMode = this.ColumnMode;

            // Predict primary control location...
            var x = LEFT_BORDER_SPACE;
            // Left column: a RightBorder field is narrowed to Middle so it stops at the column
            // gap. Right column: x is (width + 10) / 2, which is 205 for a 400-px box, and a
            // Middle field is widened back to RightBorder.
            switch (this.ColumnMode)
            {
                case FieldColumnModes.TwoColumns_1:
                    if (container.RightAnchor == RightBorderAnchor.RightBorder)
                        container.RightAnchor = RightBorderAnchor.Middle;
                    nextColumnMode = FieldColumnModes.TwoColumns_2;
                    break;
                case FieldColumnModes.TwoColumns_2:
                    x = (BoxControl.Width + SPACE_BETWEEN_COLUMNS) / 2;
                    if (container.RightAnchor == RightBorderAnchor.Middle)
                        container.RightAnchor = RightBorderAnchor.RightBorder;
                    nextColumnMode = FieldColumnModes.TwoColumns_1;
                    break;
            }

            if (container.PrimaryControl is Label)
            {
                x += LABEL_HOFFSET;

                // Caps how wide a label may grow before it wraps. In single-column mode with a
                // 400-px box, x = 12 - 3 = 9 and width = 388, so MaximumSize is 388 + 3 - 9 = 382
                // by 200.
                var width = (this.ColumnMode == FieldColumnModes.TwoColumns_1)
                    ? (BoxControl.Width - SPACE_BETWEEN_COLUMNS) / 2
                    : (BoxControl.Width - RIGHT_BORDER_SPACE);
                (container.PrimaryControl as Label).MaximumSize = new Size(width - LABEL_HOFFSET - x, 200);
            }

            // Predict primary control location...
            var y = 0;
            // A right-column field shares the row top of the left field added just before it. Any
            // other field goes 5 px below the lowest bottom so far, but never above 20 px, which
            // leaves room for the box caption. The first field in an empty box lands at y = 20.
            if (this.ColumnMode == FieldColumnModes.TwoColumns_2)
                y = FieldContainers.Last().PrimaryControl.Top;
            else
            {
                foreach (FieldContainer fc in FieldContainers)
                {
                    var bottom = fc.PrimaryControl.Bottom;
                    if (bottom > y)
                        y = bottom;
                }
                y += SPACE_BETWEEN_ROWS;
                if (y < TOP_BORDER_SPACE)
                    y = TOP_BORDER_SPACE;
            }

            // Save Left/Top coordinates
            container.PrimaryControl.Location = new Point(x, y);

            // Add to list
            FieldContainers.Add(container);

            // Add to GroupBox (and assign TabIndex)
            AddControl(container.LabelControl);
            // Adding the label, then the primary control, then the button gives them rising tab
            // indices in that order.
            AddControl(container.PrimaryControl);
            AddControl(container.SecondaryButton);

            this.ColumnMode = nextColumnMode;
        }


        /// <summary>
        /// TabIndex becomes the child count after the add, so controls are numbered 1, 2, 3… in the
        /// order they were added. Null controls are skipped.
        /// </summary>
        private void AddControl(Control control)
        {
            if (control != null)
            {
                BoxControl.Controls.Add(control);
                control.TabIndex = BoxControl.Controls.Count;
            }
        }


        /// <summary>
        /// Run after all fields are added. The widest label plus 1 px becomes the common offset, so
        /// every labelled control in the box lines up.
        /// </summary>
        public void PlaceControls()
        {
            var maxLabelWidth = 0;
            foreach (var fc in FieldContainers)
            {
                if (fc.LabelControl != null)
                {
                    var width = fc.LabelControl.Width + 1;
                    if (width > maxLabelWidth)
                        maxLabelWidth = width;
                }
            }

            foreach (var fc in FieldContainers)
            {
                fc.AdjustControls(maxLabelWidth, BoxControl.Width);
            }
        }

        // Returns Y of layout area bottom
        public int Finalize(int y)
        {
            BoxControl.Location = new Point(0, y);

            // The box height is the lowest field bottom, at least 20 px, plus 11 px of bottom
            // padding.
            var maxY = TOP_BORDER_SPACE;
            foreach (var fc in FieldContainers)
            {
                var bottom = fc.PrimaryControl.Bottom;
                if (bottom > maxY)
                    maxY = bottom;
            }

            BoxControl.Height = maxY + BOTTOM_BORDER_SPACE;

            BoxControl.ResumeLayout(false);
            BoxControl.PerformLayout();
            // Returns the y at which the caller places the next group box: 5 px below this one.
            return BoxControl.Bottom + SPACE_BETWEEN_GROUPBOXES;
        }
    }
}
