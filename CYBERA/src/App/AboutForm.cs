using System;
using System.Windows.Forms;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Reflection;
namespace App
{
	internal class AboutForm : Form
	{
		private IContainer components;
		private TableLayoutPanel tableLayoutPanel;
		private Label labelProductName;
		private Label labelVersion;
		private Label labelCopyright;
		private Button okButton;
		private LinkLabel linkLabelMail;
		public AboutForm()
		{
			// Must run first, since it creates the labels that the following lines set.
			InitializeComponent();
			base.Text = Localization.StringTable.StringSlot000();
			labelProductName.Text = CYBERA.Customize.ApplName;
			string[] array = GetVersion().Split('.');
			int num = int.Parse(array[0]);
			int num2 = int.Parse(array[1]);
			labelVersion.Text = string.Format(Localization.StringTable.StringSlot001(), num, num2, array[2], array[3]);
			labelCopyright.Text = CYBERA.Customize.Copyright;
			linkLabelMail.Text = CYBERA.Customize.CompanyMail;
		}
		public string GetVersion()
		{
			return Assembly.GetExecutingAssembly().GetName().Version.ToString();
		}

		private void OkButton_Click(object sender, EventArgs e)
		{
			Close();
		}

		private void LinkLabelMail_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			linkLabelMail.LinkVisited = true;
			// Prefixes the same address shown in the label with a string-table value before
			// starting it.
			Process.Start(Localization.StringTable.StringSlot002() + CYBERA.Customize.CompanyMail);
		}
		protected override void Dispose(bool disposing)
		{
			// InitializeComponent never assigns components, so this null check guards the call.
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}
		private void InitializeComponent()
		{
			tableLayoutPanel = new TableLayoutPanel();
			labelProductName = new Label();
			labelVersion = new Label();
			labelCopyright = new Label();
			okButton = new Button();
			linkLabelMail = new LinkLabel();
			tableLayoutPanel.SuspendLayout();
			SuspendLayout();
			tableLayoutPanel.ColumnCount = 1;
			tableLayoutPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f));
			tableLayoutPanel.Controls.Add(labelProductName, 0, 0);
			tableLayoutPanel.Controls.Add(labelVersion, 0, 1);
			tableLayoutPanel.Controls.Add(labelCopyright, 0, 2);
			tableLayoutPanel.Controls.Add(okButton, 0, 4);
			tableLayoutPanel.Controls.Add(linkLabelMail, 0, 3);
			tableLayoutPanel.Dock = DockStyle.Fill;
			tableLayoutPanel.Location = new Point(9, 9);
			tableLayoutPanel.Name = Localization.StringTable.StringSlot003();
			tableLayoutPanel.RowCount = 5;
			tableLayoutPanel.RowStyles.Add(new RowStyle(SizeType.Percent, 18.18182f));
			tableLayoutPanel.RowStyles.Add(new RowStyle(SizeType.Percent, 18.18182f));
			tableLayoutPanel.RowStyles.Add(new RowStyle(SizeType.Percent, 18.18182f));
			tableLayoutPanel.RowStyles.Add(new RowStyle(SizeType.Percent, 18.18182f));
			tableLayoutPanel.RowStyles.Add(new RowStyle(SizeType.Percent, 27.27273f));
			tableLayoutPanel.Size = new Size(384, 119);
			tableLayoutPanel.TabIndex = 0;
			labelProductName.Dock = DockStyle.Fill;
			labelProductName.Font = new Font(Localization.StringTable.StringSlot004(), 8.25f, FontStyle.Bold, GraphicsUnit.Point, 0);
			labelProductName.Location = new Point(3, 3);
			labelProductName.Margin = new Padding(3);
			labelProductName.MaximumSize = new Size(0, 17);
			labelProductName.Name = Localization.StringTable.StringSlot005();
			labelProductName.Size = new Size(378, 15);
			labelProductName.TabIndex = 19;
			labelProductName.Text = Localization.StringTable.StringSlot006();
			labelProductName.TextAlign = ContentAlignment.MiddleLeft;
			labelVersion.Dock = DockStyle.Fill;
			labelVersion.Location = new Point(3, 24);
			labelVersion.Margin = new Padding(3);
			labelVersion.MaximumSize = new Size(0, 17);
			labelVersion.Name = Localization.StringTable.StringSlot007();
			labelVersion.Size = new Size(378, 15);
			labelVersion.TabIndex = 0;
			labelVersion.Text = Localization.StringTable.StringSlot008();
			labelVersion.TextAlign = ContentAlignment.MiddleLeft;
			labelCopyright.Dock = DockStyle.Fill;
			labelCopyright.Location = new Point(3, 45);
			labelCopyright.Margin = new Padding(3);
			labelCopyright.MaximumSize = new Size(0, 17);
			labelCopyright.Name = Localization.StringTable.StringSlot009();
			labelCopyright.Size = new Size(378, 15);
			labelCopyright.TabIndex = 21;
			labelCopyright.Text = Localization.StringTable.StringSlot010();
			labelCopyright.TextAlign = ContentAlignment.MiddleLeft;
			okButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			okButton.DialogResult = DialogResult.Cancel;
			okButton.Location = new Point(306, 94);
			okButton.Name = Localization.StringTable.StringSlot011();
			okButton.Size = new Size(75, 22);
			okButton.TabIndex = 24;
			okButton.Text = Localization.StringTable.StringSlot012();
			okButton.Click += new EventHandler(OkButton_Click);
			linkLabelMail.AutoSize = true;
			linkLabelMail.Location = new Point(3, 66);
			linkLabelMail.Margin = new Padding(3);
			linkLabelMail.Name = Localization.StringTable.StringSlot013();
			linkLabelMail.Size = new Size(130, 13);
			linkLabelMail.TabIndex = 25;
			linkLabelMail.TabStop = true;
			linkLabelMail.Text = Localization.StringTable.StringSlot014();
			linkLabelMail.TextAlign = ContentAlignment.MiddleLeft;
			linkLabelMail.LinkClicked += new LinkLabelLinkClickedEventHandler(LinkLabelMail_LinkClicked);
			AcceptButton = okButton;
			AutoScaleDimensions = new SizeF(6f, 13f);
			AutoScaleMode = AutoScaleMode.Font;
			ClientSize = new Size(402, 137);
			Controls.Add(tableLayoutPanel);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			Name = Localization.StringTable.StringSlot015();
			Padding = new Padding(9);
			ShowIcon = false;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			tableLayoutPanel.ResumeLayout(false);
			tableLayoutPanel.PerformLayout();
			ResumeLayout(false);
		}
	}
}
