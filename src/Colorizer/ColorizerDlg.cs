/*
 * Fills four drop-down lists with one strategy instance each and exposes the chosen instances
 * through typed properties that cast the selected item. The OK and Cancel buttons carry
 * DialogResult values, so a modal ShowDialog returns the user's choice and the caller then reads
 * the four properties.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Valrizo.T4I.Labs.Colorizer
{
    /// <summary>
    /// Picks the four steps of the colouring pipeline. The command keeps one instance and shows
    /// it again on every run, so the choices and the sorter settings persist.
    /// </summary>
    internal class ColorizerDlg : Form
    {
        private ComboBox cbSelector;
        private ComboBox cbSorter;
        private ComboBox cbAssigner;
        private ComboBox cbColorizer;
        private PropertyGrid propertyGrid;
        private Button btnOk;
        private Button btnCancel;

        public ColorizerDlg()
        {
            InitializeComponent();

            cbSelector.Items.AddRange(new object[]
            {
                new FirstLevelOccurrenceSelector(),
                new LeafOccurrenceSelector()
            });
            cbSorter.Items.AddRange(new object[]
            {
                new PropertyOccurrenceSorter(),
                new MaterialOccurrenceSorter(),
                new MassOccurrenceSorter(),
                new VolumeOccurrenceSorter()
            });
            cbAssigner.Items.AddRange(new object[]
            {
                new RandomColorAssigner(),
                new HeatMapColorAssigner()
            });
            cbColorizer.Items.AddRange(new object[]
            {
                new AppearanceOccurrenceColorizer(),
                new HighlightSetOccurrenceColorizer()
            });

            // The grid follows the chosen sorter, so the property sorter can be configured.
            cbSorter.SelectedIndexChanged += CbSorter_SelectedIndexChanged;

            // The sorter handler is attached before these indices are set, so setting cbSorter to
            // 0 already puts the first sorter into the property grid.
            cbSelector.SelectedIndex = 0;
            cbSorter.SelectedIndex = 0;
            cbAssigner.SelectedIndex = 0;
            cbColorizer.SelectedIndex = 0;
        }

        public IOccurrenceSelector OccurrenceSelector
        {
            // The as-cast gives null when no item is selected; the constructor selects index 0 in
            // every list, so after construction each property returns an instance.
            get { return cbSelector.SelectedItem as IOccurrenceSelector; }
        }

        public IOccurrenceSorter OccurrenceSorter
        {
            get { return cbSorter.SelectedItem as IOccurrenceSorter; }
        }

        public IColorAssigner ColorAssigner
        {
            get { return cbAssigner.SelectedItem as IColorAssigner; }
        }

        public IOccurrenceColorizer OccurrenceColorizer
        {
            get { return cbColorizer.SelectedItem as IOccurrenceColorizer; }
        }

        private void CbSorter_SelectedIndexChanged(object sender, EventArgs e)
        {
            propertyGrid.SelectedObject = cbSorter.SelectedItem;
        }

        /// <summary>
        /// Six rows: four auto-sized rows for the lists, the property grid taking all remaining
        /// height, and an auto-sized button row.
        /// </summary>
        private void InitializeComponent()
        {
            cbSelector = CreateComboBox("cbSelector");
            cbSorter = CreateComboBox("cbSorter");
            cbAssigner = CreateComboBox("cbAssigner");
            cbColorizer = CreateComboBox("cbColorizer");

            propertyGrid = new PropertyGrid
            {
                Name = "propertyGrid",
                Dock = DockStyle.Fill,
                ToolbarVisible = false,
                HelpVisible = false,
                PropertySort = PropertySort.Alphabetical
            };

            btnOk = new Button
            {
                Name = "btnOk",
                Text = "OK",
                DialogResult = DialogResult.OK,
                Size = new Size(80, 26)
            };
            btnCancel = new Button
            {
                Name = "btnCancel",
                Text = "Cancel",
                DialogResult = DialogResult.Cancel,
                Size = new Size(80, 26)
            };

            var buttons = new FlowLayoutPanel
            {
                Name = "buttons",
                Dock = DockStyle.Fill,
                FlowDirection = FlowDirection.RightToLeft,
                WrapContents = false,
                AutoSize = true
            };
            buttons.Controls.Add(btnCancel);
            buttons.Controls.Add(btnOk);

            var layout = new TableLayoutPanel
            {
                Name = "layout",
                Dock = DockStyle.Fill,
                ColumnCount = 2,
                RowCount = 6,
                Padding = new Padding(8)
            };
            layout.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            layout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            for (var i = 0; i < 4; i++)
            {
                layout.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            }
            layout.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
            layout.RowStyles.Add(new RowStyle(SizeType.AutoSize));

            layout.Controls.Add(CreateLabel("Select"), 0, 0);
            layout.Controls.Add(cbSelector, 1, 0);
            layout.Controls.Add(CreateLabel("Group by"), 0, 1);
            layout.Controls.Add(cbSorter, 1, 1);
            layout.Controls.Add(CreateLabel("Colors"), 0, 2);
            layout.Controls.Add(cbAssigner, 1, 2);
            layout.Controls.Add(CreateLabel("Apply as"), 0, 3);
            layout.Controls.Add(cbColorizer, 1, 3);
            layout.Controls.Add(propertyGrid, 0, 4);
            layout.SetColumnSpan(propertyGrid, 2);
            layout.Controls.Add(buttons, 0, 5);
            layout.SetColumnSpan(buttons, 2);

            SuspendLayout();
            Name = "ColorizerDlg";
            Text = "Set colors";
            ClientSize = new Size(360, 380);
            MinimumSize = new Size(300, 320);
            StartPosition = FormStartPosition.CenterParent;
            ShowInTaskbar = false;
            MaximizeBox = false;
            MinimizeBox = false;
            AcceptButton = btnOk;
            CancelButton = btnCancel;
            Controls.Add(layout);
            ResumeLayout(false);
        }

        private static ComboBox CreateComboBox(string name)
        {
            // DropDownList lets the user only pick one of the added items, never type free text.
            return new ComboBox
            {
                Name = name,
                DropDownStyle = ComboBoxStyle.DropDownList,
                Dock = DockStyle.Fill
            };
        }

        private static Label CreateLabel(string text)
        {
            return new Label
            {
                Text = text,
                AutoSize = true,
                Anchor = AnchorStyles.Left,
                Margin = new Padding(3, 6, 6, 3)
            };
        }
    }
}
