/*
 * Shows a vertical, scrollable list of rows, each a bordered swatch panel followed by a label with
 * the set's key formatted through its KeyFormat. Assigning ColorSets is the only thing that
 * changes the rows: the sequence is copied into a list and every row is rebuilt at once.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Valrizo.T4I.Labs.Colorizer
{
    /// <summary>
    /// Colour legend: one row per colour set, a swatch in the set's colour followed by its
    /// formatted key.
    /// </summary>
    internal class LegendCtrl : UserControl
    {
        private FlowLayoutPanel rows;
        private IEnumerable<IColorSet> colorSets = Enumerable.Empty<IColorSet>();

        public LegendCtrl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Setting the sets replaces every row of the legend.
        /// </summary>
        public IEnumerable<IColorSet> ColorSets
        {
            get { return colorSets; }
            set
            {
                // ToList snapshots the sequence, so a lazy query runs once and later changes to
                // the source only show when the property is set again; a null value throws here.
                colorSets = value.ToList();
                RebuildRows();
            }
        }

        private void InitializeComponent()
        {
            rows = new FlowLayoutPanel
            {
                Name = "rows",
                Dock = DockStyle.Fill,
                FlowDirection = FlowDirection.TopDown,
                WrapContents = false,
                AutoScroll = true,
                Padding = new Padding(4)
            };

            SuspendLayout();
            Name = "LegendCtrl";
            BackColor = SystemColors.Window;
            Size = new Size(250, 300);
            Controls.Add(rows);
            ResumeLayout(false);
        }

        private void RebuildRows()
        {
            rows.SuspendLayout();

            // The rows are copied to a list before Clear because Clear removes them without
            // disposing them; each is then disposed to release its handles.
            var oldRows = rows.Controls.Cast<Control>().ToList();
            rows.Controls.Clear();
            foreach (var oldRow in oldRows)
            {
                oldRow.Dispose();
            }

            foreach (var colorSet in colorSets)
            {
                rows.Controls.Add(CreateRow(colorSet));
            }

            // ResumeLayout(true) runs the held-back layout once for all the new rows instead of
            // once per row.
            rows.ResumeLayout(true);
        }

        private static Control CreateRow(IColorSet colorSet)
        {
            var swatch = new Panel
            {
                Name = "swatch",
                Size = new Size(24, 16),
                BorderStyle = BorderStyle.FixedSingle,
                Margin = new Padding(0, 2, 6, 2)
            };
            // Only red, green and blue are passed, so the swatch is always fully opaque.
            swatch.BackColor = System.Drawing.Color.FromArgb(
                colorSet.Color.Red, colorSet.Color.Green, colorSet.Color.Blue);

            var label = new Label
            {
                Name = "label",
                AutoSize = true,
                Text = string.Format(colorSet.KeyFormat, colorSet.Key),
                TextAlign = ContentAlignment.MiddleLeft,
                Margin = new Padding(0, 3, 0, 2)
            };

            var row = new FlowLayoutPanel
            {
                Name = "row",
                FlowDirection = FlowDirection.LeftToRight,
                WrapContents = false,
                AutoSize = true,
                AutoSizeMode = AutoSizeMode.GrowAndShrink,
                Margin = new Padding(0, 0, 0, 2)
            };
            row.Controls.Add(swatch);
            row.Controls.Add(label);
            return row;
        }
    }
}
