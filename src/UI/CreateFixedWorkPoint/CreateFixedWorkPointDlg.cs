/*
 * Implements the coordinate UI as a Windows Forms window with three text boxes, a Fixed check box
 * and an error label. OK and Apply both pass the texts through WorkpointValues.Read against
 * Document and raise OnCreateWorkpoint only when all three are valid; OK then closes, Apply leaves
 * the form open. Every close, from OK, Cancel or the window frame, goes through OnFormClosed,
 * which raises OnClose.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Valrizo.T4I.Labs.UI.CreateFixedWorkPoint
{
    /// <summary>
    /// Modeless form for the work point coordinates. X, Y and Z are expressions in the document's
    /// length units; they are evaluated to database units when OK or Apply is pressed.
    /// </summary>
    internal class CreateFixedWorkPointDlg : Form, ICreateFixedWorkPointUI
    {
        private TextBox tbX;
        private TextBox tbY;
        private TextBox tbZ;
        private CheckBox cbFixed;
        private Label lblError;
        private Button btnOk;
        private Button btnApply;
        private Button btnCancel;

        public CreateFixedWorkPointDlg()
        {
            InitializeComponent();
        }

        public event OnCloseHandler OnClose;
        public event OnCreateWorkpointHandler OnCreateWorkpoint;

        /// <summary>
        /// Document whose units of measure are used to evaluate the expressions.
        /// </summary>
        public Inventor.Document Document { get; set; }

        public string X
        {
            get { return tbX.Text; }
            set { tbX.Text = value; }
        }

        public string Y
        {
            get { return tbY.Text; }
            set { tbY.Text = value; }
        }

        public string Z
        {
            get { return tbZ.Text; }
            set { tbZ.Text = value; }
        }

        public void ShowUI()
        {
            Show();
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            base.OnFormClosed(e);
            // Raised after base.OnFormClosed, so FormClosed subscribers run before OnClose
            // listeners.
            OnClose?.Invoke(this, new OnCloseHandlerArgs());
        }

        private void BtnOk_Click(object sender, EventArgs e)
        {
            if (RaiseCreateWorkpoint())
            {
                Close();
            }
        }

        private void BtnApply_Click(object sender, EventArgs e)
        {
            // The result is ignored here; the error label already shows why nothing was raised.
            RaiseCreateWorkpoint();
        }

        private void BtnCancel_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Raises OnCreateWorkpoint; false, with the reason shown in the form, when a value is invalid.
        /// </summary>
        private bool RaiseCreateWorkpoint()
        {
            // Document must be set before OK or Apply is pressed, since Read evaluates through its
            // UnitsOfMeasure.
            var args = WorkpointValues.Read(Document, X, Y, Z, cbFixed.Checked, out var error);
            // The label is set on every attempt, so a valid entry clears an earlier error with an
            // empty string.
            lblError.Text = error;
            if (args != null)
            {
                OnCreateWorkpoint?.Invoke(this, args);
            }

            return args != null;
        }

        private void InitializeComponent()
        {
            tbX = CreateTextBox("tbX");
            tbY = CreateTextBox("tbY");
            tbZ = CreateTextBox("tbZ");

            cbFixed = new CheckBox
            {
                Name = "cbFixed",
                Text = "Fixed",
                AutoSize = true
            };

            lblError = new Label
            {
                Name = "lblError",
                Text = string.Empty,
                ForeColor = System.Drawing.Color.Red,
                AutoSize = true,
                MaximumSize = new Size(260, 0)
            };

            btnOk = CreateButton("btnOk", "OK");
            btnOk.Click += BtnOk_Click;
            btnApply = CreateButton("btnApply", "Apply");
            btnApply.Click += BtnApply_Click;
            btnCancel = CreateButton("btnCancel", "Cancel");
            btnCancel.Click += BtnCancel_Click;

            var buttons = new FlowLayoutPanel
            {
                Name = "buttons",
                Dock = DockStyle.Fill,
                FlowDirection = FlowDirection.RightToLeft,
                WrapContents = false,
                AutoSize = true
            };
            buttons.Controls.Add(btnCancel);
            buttons.Controls.Add(btnApply);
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
            for (var i = 0; i < 6; i++)
            {
                layout.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            }

            layout.Controls.Add(CreateLabel("X"), 0, 0);
            layout.Controls.Add(tbX, 1, 0);
            layout.Controls.Add(CreateLabel("Y"), 0, 1);
            layout.Controls.Add(tbY, 1, 1);
            layout.Controls.Add(CreateLabel("Z"), 0, 2);
            layout.Controls.Add(tbZ, 1, 2);
            layout.Controls.Add(cbFixed, 1, 3);
            layout.Controls.Add(lblError, 0, 4);
            layout.SetColumnSpan(lblError, 2);
            layout.Controls.Add(buttons, 0, 5);
            layout.SetColumnSpan(buttons, 2);

            SuspendLayout();
            Name = "CreateFixedWorkPointDlg";
            Text = "Fixed Workpoint";
            ClientSize = new Size(300, 230);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterScreen;
            AcceptButton = btnOk;
            CancelButton = btnCancel;
            Controls.Add(layout);
            ResumeLayout(false);
        }

        /// <summary>
        /// Boxes start at "0", so pressing OK without typing creates a point at 0 on each axis.
        /// </summary>
        private static TextBox CreateTextBox(string name)
        {
            return new TextBox
            {
                Name = name,
                Text = "0",
                Dock = DockStyle.Fill
            };
        }

        private static Button CreateButton(string name, string text)
        {
            return new Button
            {
                Name = name,
                Text = text,
                Size = new Size(75, 26)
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
