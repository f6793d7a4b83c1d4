/*
 * Shows the fields of a PrileLinConfig object in WinForms controls and writes them back into it:
 * checkboxes for the flags, a numeric box for the idle time and a text box for the CSV path. The
 * constructor builds the controls and then fills them from the config, and
 * SetValuesFromControlsToConfigItems copies edits back. Both directions do nothing when the config
 * is null.
 */
namespace Valrizo.T4I.Labs.Configuration
{
	public class T4ILabsConfigCtrl : Valrizo.ArkDev.MfgCommon.Configuration.ConfigControl
	{
		/// <summary>
		/// The same object is passed to the base class, and edits are written into it in place.
		/// </summary>
		private readonly PrileLinConfig config;

		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
		private System.Windows.Forms.GroupBox gbAutoProperties;
		private System.Windows.Forms.CheckBox cbEnablePropertySyncOnNewDrawing;
		private System.Windows.Forms.GroupBox gbWorkPoints;
		private System.Windows.Forms.CheckBox cbUseMiniToolbar;
		private System.Windows.Forms.GroupBox gbCommandSearch;
		private System.Windows.Forms.CheckBox cbDisplayIcons;
		private System.Windows.Forms.CheckBox cbCmdsNoEnv;
		private System.Windows.Forms.GroupBox TimeTrackerGroupBox;
		private System.Windows.Forms.TableLayoutPanel tlpTimeTracker;
		private System.Windows.Forms.CheckBox OnOffTimeTracker;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.TextBox csvPath;
		private System.Windows.Forms.TextBox docIdentificator;
		private System.Windows.Forms.NumericUpDown numUpDownIdleTime;
		private System.Windows.Forms.Label label3;

		public T4ILabsConfigCtrl( PrileLinConfig config ) : base( config )
		{
			this.config = config;
			InitializeComponent();
			// This has to run after InitializeComponent, because the controls do not exist before
			// that call.
			SetValuesFromConfigItemsToControls();
		}

		public sealed override void SetValuesFromConfigItemsToControls()
		{
			if (config is null)
			{
				return;
			}

			cbEnablePropertySyncOnNewDrawing.Checked = config.EnablePropertySyncOnNewDrawing;
			cbUseMiniToolbar.Checked = config.UseMiniToolbar;
			OnOffTimeTracker.Checked = config.TimeTrackerActivated;
			// numUpDownIdleTime only accepts 1 to 10, so a stored IdleTime of 0 makes this setter
			// throw, and the CSV path and the command search checkboxes below stay unset.
			numUpDownIdleTime.Value = config.IdleTime;
			csvPath.Text = config.PathToCSV;
			cbDisplayIcons.Checked = config.DisplayIconsInDropdown;
			cbCmdsNoEnv.Checked = config.UseCommandsWithoutEnvironment;
		}

		public override void SetValuesFromControlsToConfigItems()
		{
			if (config is null)
			{
				return;
			}

			config.EnablePropertySyncOnNewDrawing = cbEnablePropertySyncOnNewDrawing.Checked;
			config.UseMiniToolbar = cbUseMiniToolbar.Checked;
			config.TimeTrackerActivated = OnOffTimeTracker.Checked;
			// The decimal is cast to int, which drops any fraction.
			config.IdleTime = (int)numUpDownIdleTime.Value;
			config.PathToCSV = csvPath.Text;
			config.DisplayIconsInDropdown = cbDisplayIcons.Checked;
			config.UseCommandsWithoutEnvironment = cbCmdsNoEnv.Checked;
		}

		protected override void Dispose( bool disposing )
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		/// <summary>
		/// Builds a four-row layout with one group box per settings area. The read-only document
		/// identifier box has no matching config field.
		/// </summary>
		private void InitializeComponent()
		{
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.TimeTrackerGroupBox = new System.Windows.Forms.GroupBox();
            this.numUpDownIdleTime = new System.Windows.Forms.NumericUpDown();
            this.tlpTimeTracker = new System.Windows.Forms.TableLayoutPanel();
            this.label3 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.OnOffTimeTracker = new System.Windows.Forms.CheckBox();
            this.label2 = new System.Windows.Forms.Label();
            this.csvPath = new System.Windows.Forms.TextBox();
            this.docIdentificator = new System.Windows.Forms.TextBox();
            this.gbCommandSearch = new System.Windows.Forms.GroupBox();
            this.cbCmdsNoEnv = new System.Windows.Forms.CheckBox();
            this.cbDisplayIcons = new System.Windows.Forms.CheckBox();
            this.gbWorkPoints = new System.Windows.Forms.GroupBox();
            this.cbUseMiniToolbar = new System.Windows.Forms.CheckBox();
            this.gbAutoProperties = new System.Windows.Forms.GroupBox();
            this.cbEnablePropertySyncOnNewDrawing = new System.Windows.Forms.CheckBox();
            this.tableLayoutPanel1.SuspendLayout();
            this.TimeTrackerGroupBox.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numUpDownIdleTime)).BeginInit();
            this.tlpTimeTracker.SuspendLayout();
            this.gbCommandSearch.SuspendLayout();
            this.gbWorkPoints.SuspendLayout();
            this.gbAutoProperties.SuspendLayout();
            this.SuspendLayout();
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.ColumnCount = 1;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.Controls.Add(this.TimeTrackerGroupBox, 0, 2);
            this.tableLayoutPanel1.Controls.Add(this.gbCommandSearch, 0, 2);
            this.tableLayoutPanel1.Controls.Add(this.gbWorkPoints, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.gbAutoProperties, 0, 0);
            this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 4;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 20F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 20F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 35F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 25F));
            this.tableLayoutPanel1.Size = new System.Drawing.Size(549, 323);
            this.tableLayoutPanel1.TabIndex = 0;
            // 
            // TimeTrackerGroupBox
            // 
            this.TimeTrackerGroupBox.Controls.Add(this.tlpTimeTracker);
            this.TimeTrackerGroupBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.TimeTrackerGroupBox.Location = new System.Drawing.Point(3, 131);
            this.TimeTrackerGroupBox.Name = "TimeTrackerGroupBox";
            this.TimeTrackerGroupBox.Size = new System.Drawing.Size(543, 107);
            this.TimeTrackerGroupBox.TabIndex = 2;
            this.TimeTrackerGroupBox.TabStop = false;
            this.TimeTrackerGroupBox.Text = "TimeTracker";
            // 
            // numUpDownIdleTime
            // 
            this.numUpDownIdleTime.AutoSize = true;
            this.numUpDownIdleTime.Dock = System.Windows.Forms.DockStyle.Left;
            this.numUpDownIdleTime.Location = new System.Drawing.Point(271, 3);
            this.numUpDownIdleTime.Maximum = new decimal(new int[] {
            10,
            0,
            0,
            0});
            this.numUpDownIdleTime.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.numUpDownIdleTime.Name = "numUpDownIdleTime";
            this.numUpDownIdleTime.Size = new System.Drawing.Size(35, 20);
            this.numUpDownIdleTime.TabIndex = 5;
            this.numUpDownIdleTime.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            // 
            // tlpTimeTracker
            // 
            this.tlpTimeTracker.AutoSize = true;
            this.tlpTimeTracker.ColumnCount = 3;
            this.tlpTimeTracker.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 20F));
            this.tlpTimeTracker.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 30F));
            this.tlpTimeTracker.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tlpTimeTracker.Controls.Add(this.numUpDownIdleTime, 2, 0);
            this.tlpTimeTracker.Controls.Add(this.label3, 1, 0);
            this.tlpTimeTracker.Controls.Add(this.label1, 0, 1);
            this.tlpTimeTracker.Controls.Add(this.OnOffTimeTracker, 0, 0);
            this.tlpTimeTracker.Controls.Add(this.label2, 0, 2);
            this.tlpTimeTracker.Controls.Add(this.csvPath, 1, 1);
            this.tlpTimeTracker.Controls.Add(this.docIdentificator, 1, 2);
            this.tlpTimeTracker.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tlpTimeTracker.Location = new System.Drawing.Point(3, 16);
            this.tlpTimeTracker.Name = "tlpTimeTracker";
            this.tlpTimeTracker.RowCount = 3;
            this.tlpTimeTracker.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 30F));
            this.tlpTimeTracker.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 35F));
            this.tlpTimeTracker.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 35F));
            this.tlpTimeTracker.Size = new System.Drawing.Size(537, 88);
            this.tlpTimeTracker.TabIndex = 0;
            // 
            // label3
            // 
            this.label3.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(186, 6);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(79, 13);
            this.label3.TabIndex = 5;
            this.label3.Text = "Idle time in min:";
            // 
            // label1
            // 
            this.label1.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(3, 34);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(68, 13);
            this.label1.TabIndex = 1;
            this.label1.Text = "Path to CSV:";
            this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // OnOffTimeTracker
            // 
            this.OnOffTimeTracker.Dock = System.Windows.Forms.DockStyle.Fill;
            this.OnOffTimeTracker.Location = new System.Drawing.Point(3, 3);
            this.OnOffTimeTracker.Name = "OnOffTimeTracker";
            this.OnOffTimeTracker.Size = new System.Drawing.Size(101, 20);
            this.OnOffTimeTracker.TabIndex = 0;
            this.OnOffTimeTracker.Text = "On/Off";
            this.OnOffTimeTracker.UseVisualStyleBackColor = true;
            // 
            // label2
            // 
            this.label2.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(3, 65);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(87, 13);
            this.label2.TabIndex = 2;
            this.label2.Text = "Doc identificator:";
            this.label2.UseMnemonic = false;
            // 
            // csvPath
            // 
            this.csvPath.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.tlpTimeTracker.SetColumnSpan(this.csvPath, 2);
            this.csvPath.Location = new System.Drawing.Point(110, 31);
            this.csvPath.Multiline = true;
            this.csvPath.Name = "csvPath";
            this.csvPath.Size = new System.Drawing.Size(397, 20);
            this.csvPath.TabIndex = 3;
            // 
            // docIdentificator
            // 
            this.docIdentificator.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.tlpTimeTracker.SetColumnSpan(this.docIdentificator, 2);
            this.docIdentificator.Location = new System.Drawing.Point(110, 62);
            this.docIdentificator.Multiline = true;
            this.docIdentificator.Name = "docIdentificator";
            this.docIdentificator.ReadOnly = true;
            this.docIdentificator.Size = new System.Drawing.Size(175, 20);
            this.docIdentificator.TabIndex = 4;
            this.docIdentificator.Text = "PartNumber";
            // 
            // gbCommandSearch
            // 
            this.gbCommandSearch.AutoSize = true;
            this.gbCommandSearch.Controls.Add(this.cbCmdsNoEnv);
            this.gbCommandSearch.Controls.Add(this.cbDisplayIcons);
            this.gbCommandSearch.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gbCommandSearch.Location = new System.Drawing.Point(3, 244);
            this.gbCommandSearch.Name = "gbCommandSearch";
            this.gbCommandSearch.Size = new System.Drawing.Size(543, 76);
            this.gbCommandSearch.TabIndex = 2;
            this.gbCommandSearch.TabStop = false;
            this.gbCommandSearch.Text = "Command search";
            // 
            // cbCmdsNoEnv
            // 
            this.cbCmdsNoEnv.AutoSize = true;
            this.cbCmdsNoEnv.Location = new System.Drawing.Point(6, 42);
            this.cbCmdsNoEnv.Name = "cbCmdsNoEnv";
            this.cbCmdsNoEnv.Size = new System.Drawing.Size(242, 17);
            this.cbCmdsNoEnv.TabIndex = 1;
            this.cbCmdsNoEnv.Text = "Use commands with no assigned environment";
            this.cbCmdsNoEnv.UseVisualStyleBackColor = true;
            // 
            // cbDisplayIcons
            // 
            this.cbDisplayIcons.AutoSize = true;
            this.cbDisplayIcons.Location = new System.Drawing.Point(6, 19);
            this.cbDisplayIcons.Name = "cbDisplayIcons";
            this.cbDisplayIcons.Size = new System.Drawing.Size(167, 17);
            this.cbDisplayIcons.TabIndex = 0;
            this.cbDisplayIcons.Text = "Display icons in the dropdown";
            this.cbDisplayIcons.UseVisualStyleBackColor = true;
            // 
            // gbWorkPoints
            // 
            this.gbWorkPoints.Controls.Add(this.cbUseMiniToolbar);
            this.gbWorkPoints.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gbWorkPoints.Location = new System.Drawing.Point(3, 67);
            this.gbWorkPoints.Name = "gbWorkPoints";
            this.gbWorkPoints.Size = new System.Drawing.Size(543, 58);
            this.gbWorkPoints.TabIndex = 1;
            this.gbWorkPoints.TabStop = false;
            this.gbWorkPoints.Text = "Work points";
            // 
            // cbUseMiniToolbar
            // 
            this.cbUseMiniToolbar.AutoSize = true;
            this.cbUseMiniToolbar.Location = new System.Drawing.Point(6, 19);
            this.cbUseMiniToolbar.Name = "cbUseMiniToolbar";
            this.cbUseMiniToolbar.Size = new System.Drawing.Size(209, 17);
            this.cbUseMiniToolbar.TabIndex = 0;
            this.cbUseMiniToolbar.Text = "Use MiniToolbar for work point tools UI";
            this.cbUseMiniToolbar.UseVisualStyleBackColor = true;
            // 
            // gbAutoProperties
            // 
            this.gbAutoProperties.AutoSize = true;
            this.gbAutoProperties.Controls.Add(this.cbEnablePropertySyncOnNewDrawing);
            this.gbAutoProperties.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gbAutoProperties.Location = new System.Drawing.Point(3, 3);
            this.gbAutoProperties.Name = "gbAutoProperties";
            this.gbAutoProperties.Size = new System.Drawing.Size(543, 58);
            this.gbAutoProperties.TabIndex = 0;
            this.gbAutoProperties.TabStop = false;
            this.gbAutoProperties.Text = "AutoProperties";
            // 
            // cbEnablePropertySyncOnNewDrawing
            // 
            this.cbEnablePropertySyncOnNewDrawing.AutoSize = true;
            this.cbEnablePropertySyncOnNewDrawing.Location = new System.Drawing.Point(6, 19);
            this.cbEnablePropertySyncOnNewDrawing.Name = "cbEnablePropertySyncOnNewDrawing";
            this.cbEnablePropertySyncOnNewDrawing.Size = new System.Drawing.Size(436, 30);
            this.cbEnablePropertySyncOnNewDrawing.TabIndex = 0;
            this.cbEnablePropertySyncOnNewDrawing.Text = "Enable property sync from model to drawing after new drawing with first view is cr" +
    "eated.\r\nTo apply changes restart of T4I Labs is required.";
            this.cbEnablePropertySyncOnNewDrawing.UseVisualStyleBackColor = true;
            // 
            // T4ILabsConfigCtrl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.tableLayoutPanel1);
            this.Name = "T4ILabsConfigCtrl";
            this.Size = new System.Drawing.Size(549, 323);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.TimeTrackerGroupBox.ResumeLayout(false);
            this.TimeTrackerGroupBox.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numUpDownIdleTime)).EndInit();
            this.tlpTimeTracker.ResumeLayout(false);
            this.tlpTimeTracker.PerformLayout();
            this.gbCommandSearch.ResumeLayout(false);
            this.gbCommandSearch.PerformLayout();
            this.gbWorkPoints.ResumeLayout(false);
            this.gbWorkPoints.PerformLayout();
            this.gbAutoProperties.ResumeLayout(false);
            this.gbAutoProperties.PerformLayout();
            this.ResumeLayout(false);

		}
	}
}
