using App;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows.Forms;

namespace CYBERA
{
    partial class Form_DevicePanel_TALMERO
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        private System.Windows.Forms.ListBox listBox_Selection_Group;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.TabControl tabControl1;
        private System.Windows.Forms.TabPage tabPage1;
        private System.Windows.Forms.TabPage tabPage2;
        private System.Windows.Forms.TabPage tabPage3;

        private const int groupCount = -1;
        private const int watchPage_0 = 0;

        public class WatchEntry
        {
            public int parIdx;
            public int parAdr;
            public int pageIdx;
            public Label adrLabel = new Label();
            public Label nameLabel = new Label();
            public Control valueControl = new Control();
            public Label unitLabel = new Label();
            public ToolTip toolTip = new ToolTip();
        }

        private WatchTabPages watchWindow;
        private bool update_in_progress = false;
        private System.Windows.Forms.TableLayoutPanel[] watchControl = new System.Windows.Forms.TableLayoutPanel[3];
        private ContextMenuStrip[] watchContextMenu = new ContextMenuStrip[3];
        private SortedList<int, WatchEntry>[] watchEntryList = new SortedList<int, WatchEntry>[3];

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.listBox_Selection_Group = new System.Windows.Forms.ListBox();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.tabControl1 = new System.Windows.Forms.TabControl();
            this.tabPage1 = new System.Windows.Forms.TabPage();
            this.tabPage2 = new System.Windows.Forms.TabPage();
            this.tabPage3 = new System.Windows.Forms.TabPage();
            this.tableLayoutPanel1.SuspendLayout();
            this.tabControl1.SuspendLayout();
            this.SuspendLayout();
            // 
            // listBox_Selection_Group
            // 
            this.listBox_Selection_Group.Dock = System.Windows.Forms.DockStyle.Fill;
            this.listBox_Selection_Group.FormattingEnabled = true;
            this.listBox_Selection_Group.Location = new System.Drawing.Point(3, 3);
            this.listBox_Selection_Group.Name = "listBox_Selection_Group";
            this.listBox_Selection_Group.Size = new System.Drawing.Size(194, 532);
            this.listBox_Selection_Group.TabIndex = 1;
            this.listBox_Selection_Group.SelectedIndexChanged += new System.EventHandler(this.OnSelectedIndexChanged);
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.ColumnCount = 3;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 200F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutPanel1.Controls.Add(this.listBox_Selection_Group, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.tabControl1, 2, 0);
            this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 1;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.Size = new System.Drawing.Size(1080, 538);
            this.tableLayoutPanel1.TabIndex = 2;
            this.tableLayoutPanel1.TabStop = true;
            // 
            // tabControl1
            // 
            this.tabControl1.Controls.Add(this.tabPage1);
            this.tabControl1.Controls.Add(this.tabPage2);
            this.tabControl1.Controls.Add(this.tabPage3);
            this.tabControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabControl1.Location = new System.Drawing.Point(643, 3);
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            this.tabControl1.Size = new System.Drawing.Size(434, 532);
            this.tabControl1.TabIndex = 4;
            this.tabControl1.TabStop = false;
            this.tabControl1.Tag = Localization.StringTable.StringSlot016();
            // 
            // tabPage1
            // 
            this.tabPage1.BackColor = System.Drawing.SystemColors.GradientInactiveCaption;
            this.tabPage1.Location = new System.Drawing.Point(4, 22);
            this.tabPage1.Name = "tabPage1";
            this.tabPage1.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage1.Size = new System.Drawing.Size(426, 506);
            this.tabPage1.TabIndex = 0;
            this.tabPage1.Tag = Localization.StringTable.StringSlot174();
            this.tabPage1.Text = "Watch 1";
            // 
            // tabPage2
            // 
            this.tabPage2.BackColor = System.Drawing.SystemColors.GradientInactiveCaption;
            this.tabPage2.Location = new System.Drawing.Point(4, 22);
            this.tabPage2.Name = "tabPage2";
            this.tabPage2.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage2.Size = new System.Drawing.Size(426, 506);
            this.tabPage2.TabIndex = 1;
            this.tabPage2.Text = "Watch 2";
            // 
            // tabPage3
            // 
            this.tabPage3.BackColor = System.Drawing.SystemColors.GradientInactiveCaption;
            this.tabPage3.Location = new System.Drawing.Point(4, 22);
            this.tabPage3.Name = "tabPage3";
            this.tabPage3.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage3.Size = new System.Drawing.Size(426, 506);
            this.tabPage3.TabIndex = 2;
            this.tabPage3.Text = "Watch 3";
            // 
            // Form_DevicePanel_TALMERO
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1080, 538);
            this.Controls.Add(this.tableLayoutPanel1);
            this.MaximizeBox = false;
            this.Name = "Form_DevicePanel_TALMERO";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.Text = "Form_DevicePanel_TALMERO";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Form_DevicePanel_TALMERO_FormClosing);
            this.Shown += new System.EventHandler(this.MAIN_TIMER_TICK);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tabControl1.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #endregion

        /// <summary>
        /// Initialize watch window for first use. When the watch list is not empty, all entries will be added automatically.
        /// </summary>
        public void Clear_WatchWindow()
        {
            this.watchWindow = null;

            this.tabPage1.Controls.Clear();
            this.tabPage2.Controls.Clear();
            this.tabPage3.Controls.Clear();
        }

        /// <summary>
        /// Update all watches if a parameter has changed.
        /// </summary>
        /// <param name="watchList">Parameter list of device</param>
        public void Update_WatchWindow(ref SortedList<int, Parameter> watchList)
        {
            // Prepare / update gui to insert new watches or add/remove watches
            if (watchWindow == null)
            {
                // Init watch entry list
                for (int i = 0; i < 3; ++i)
                    watchEntryList[i] = new SortedList<int, WatchEntry> { };

                // Get watch list
                watchWindow = Settings.WatchPages(this.windowName);
                update_in_progress = true;
            }

            // add new watch entry
            if (update_in_progress == true)
            {
                this.clear_WatchWindow(watchList);
                this.show_WatchWindow();
                update_in_progress = false;
            }

            this.render_WatchWindow(watchList);
        }

        /// <summary>
        /// Creates the watch pages and collects all entries of the watch list
        /// </summary>
        /// <param name="watchList"></param>
        private void clear_WatchWindow(SortedList<int, Parameter> watchList)
        {
            this.tabPage1.Controls.Clear();
            this.watchControl[0] = new TableLayoutPanel();
            this.watchContextMenu[0] = new ContextMenuStrip();
            this.watchContextMenu[0].ShowCheckMargin = false;
            this.watchContextMenu[0].ShowImageMargin = false;
            this.watchContextMenu[0].Tag = 0;
            this.watchContextMenu[0].Items.Add(new System.Windows.Forms.ToolStripMenuItem(RM.GetString("para_context_reset_all_Watches"), null, OnMenuWatchPage) { Tag = watchPage_0 });
            this.watchContextMenu[0].Items.Add(new System.Windows.Forms.ToolStripMenuItem(RM.GetString("para_context_reset_all_Parameters"), null, OnMenuWatchPage) { Tag = -1 });
            this.watchControl[0].ContextMenuStrip = this.watchContextMenu[0];
            this.tabPage1.Controls.Add(this.watchControl[0]);

            this.tabPage2.Controls.Clear();
            this.watchControl[1] = new TableLayoutPanel();
            this.watchContextMenu[1] = new ContextMenuStrip();
            this.watchContextMenu[1].ShowCheckMargin = false;
            this.watchContextMenu[1].ShowImageMargin = false;
            this.watchContextMenu[1].Tag = 1;
            this.watchContextMenu[1].Items.Add(new System.Windows.Forms.ToolStripMenuItem(RM.GetString("para_context_reset_all_Watches"), null, OnMenuWatchPage) { Tag = watchPage_0 });
            this.watchContextMenu[1].Items.Add(new System.Windows.Forms.ToolStripMenuItem(RM.GetString("para_context_reset_all_Parameters"), null, OnMenuWatchPage) { Tag = -1 });
            this.watchControl[1].ContextMenuStrip = this.watchContextMenu[1];
            this.tabPage2.Controls.Add(this.watchControl[1]);

            this.tabPage3.Controls.Clear();
            this.watchControl[2] = new TableLayoutPanel();
            this.watchControl[2] = new TableLayoutPanel();
            this.watchContextMenu[2] = new ContextMenuStrip();
            this.watchContextMenu[2].ShowCheckMargin = false;
            this.watchContextMenu[2].ShowImageMargin = false;
            this.watchContextMenu[2].Tag = 2;
            this.watchContextMenu[2].Items.Add(new System.Windows.Forms.ToolStripMenuItem(RM.GetString("para_context_reset_all_Watches"), null, OnMenuWatchPage) { Tag = watchPage_0 });
            this.watchContextMenu[2].Items.Add(new System.Windows.Forms.ToolStripMenuItem(RM.GetString("para_context_reset_all_Parameters"), null, OnMenuWatchPage) { Tag = -1 });
            this.watchControl[2].ContextMenuStrip = this.watchContextMenu[2];
            this.tabPage3.Controls.Add(this.watchControl[2]);

            for (int x = 0; x < 3; x++)
            {
                this.watchControl[x].Dock = DockStyle.Fill;
                this.watchControl[x].AutoScroll = true;

                // INIT Contents and Properties *
                this.watchControl[x].RowCount = 1;
                this.watchControl[x].ColumnCount = 4;

                this.watchControl[x].ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 40F));
                this.watchControl[x].ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 60F));
                this.watchControl[x].ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 40F));
                this.watchControl[x].ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 53f));

                this.watchControl[x].Padding = new Padding(0, 4, 4, 0);


                // Iterate parameter list and collect the entries of this page
                foreach (var entry in watchList)
                {
                    if (this.watchWindow.watchPage[x].Contains(entry.Value.parData.ParAddr) == true)
                    {
                        WatchEntry watchEntry = new WatchEntry();
                        int parAdr = entry.Value.parData.ParAddr;


                        watchEntry.pageIdx = x;
                        watchEntry.parIdx = entry.Value.parData.ParIdx;

                        watchEntry.adrLabel.Text = entry.Value.parData.ParAddr.ToString("D");
                        watchEntry.adrLabel.Tag = parAdr;
                        watchEntry.adrLabel.Dock = System.Windows.Forms.DockStyle.Fill;
                        watchEntry.adrLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;

                        watchEntry.nameLabel.Text = entry.Value.parData.Name;
                        watchEntry.nameLabel.Tag = parAdr;
                        watchEntry.nameLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
                        watchEntry.nameLabel.Dock = System.Windows.Forms.DockStyle.Fill;
                        ContextMenuStrip cms = new ContextMenuStrip();
                        cms.ShowCheckMargin = false;
                        cms.ShowImageMargin = false;
                        cms.Tag = x;
                        cms.Items.Add(new System.Windows.Forms.ToolStripMenuItem(RM.GetString("para_context_del_watch"), null, OnMenuWatchPage) { Tag = parAdr });
                        cms.Items.Add(new System.Windows.Forms.ToolStripMenuItem(RM.GetString("para_context_reset_all_Watches"), null, OnMenuWatchPage) { Tag = watchPage_0 });
                        cms.Items.Add(new System.Windows.Forms.ToolStripMenuItem(RM.GetString("para_context_reset_all_Parameters"), null, OnMenuWatchPage) { Tag = -1 });

                        watchEntry.adrLabel.ContextMenuStrip = cms;
                        watchEntry.nameLabel.ContextMenuStrip = cms;

                        watchEntry.unitLabel.Text = entry.Value.parData.Unit;
                        watchEntry.unitLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
                        watchEntry.unitLabel.Dock = System.Windows.Forms.DockStyle.Fill;

                        switch (entry.Value.parData.ControlElement)
                        {
                            case CElement.Label:
                            case CElement.TextBox:
                            case CElement.ColorIndicator:
                                TextBox textBox_custom = new TextBox();
                                textBox_custom.Dock = DockStyle.Fill;
                                textBox_custom.ReadOnly = true;
                                textBox_custom.Tag = parAdr;

                                switch (entry.Value.parData.DataType)
                                {
                                    case DType.U32:
                                    case DType.I32:
                                    case DType.F32:
                                    case DType.Time:
                                    case DType.Hex32:
                                    case DType.Bin32:
                                        textBox_custom.TextAlign = HorizontalAlignment.Right;
                                        break;
                                    default:
                                        textBox_custom.TextAlign = HorizontalAlignment.Left;
                                        break;
                                }

                                watchEntry.valueControl = textBox_custom;

                                break;
                            case CElement.DropDownList:
                                ComboBox comboBox_custom = new ComboBox();
                                comboBox_custom.Enabled = false;
                                comboBox_custom.Dock = DockStyle.Fill;
                                comboBox_custom.DropDownStyle = ComboBoxStyle.DropDownList;
                                comboBox_custom.Tag = parAdr;

                                foreach (uint enumVal in entry.Value.parData.EnumValues)
                                {
                                    int index = (int)enumVal;
                                    comboBox_custom.Items.Add(this.enumList[index]);
                                }

                                watchEntry.valueControl = comboBox_custom;
                                break;
                            case CElement.CheckBox:
                                CheckBox checkbox_custom = new CheckBox();
                                checkbox_custom.Enabled = false;
                                checkbox_custom.Dock = DockStyle.Fill;
                                checkbox_custom.Tag = parAdr;

                                watchEntry.valueControl = checkbox_custom;
                                break;
                        }

                        // Add watch entry to list
                        if (watchEntryList[x].ContainsKey(parAdr) == false)
                        {
                            watchEntryList[x].Add(parAdr, watchEntry);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Remove all invalid watches from watch enty list and new valid watch entries
        /// </summary>
        /// <param name="watchEntries"></param>
        /// <returns></returns>
        private SortedList<int, WatchEntry>[] watchlist_filter(SortedList<int, WatchEntry>[] watchEntries)
        {
            SortedList<int, WatchEntry>[] newWatchEntries;

            {
                newWatchEntries = new SortedList<int, WatchEntry>[3];

                for (int i = 0; i < 3; ++i)
                {
                    newWatchEntries[i] = new SortedList<int, WatchEntry> { };

                    foreach (var entry in watchEntries[i])
                    {
                        WatchEntry w = entry.Value;

                        if (w.pageIdx == i && newWatchEntries[i].ContainsKey(w.parIdx) == false)
                        {
                            newWatchEntries[i].Add(w.parIdx, w);
                        }
                    }
                }
            }

            return newWatchEntries;
        }

        /// <summary>
        /// Adds all entries to each watch page so that watches will be updated in display.
        /// </summary>
        private void show_WatchWindow()
        {
            // Add all watches to pages
            for (int i = 0; i < 3; ++i)
            {
                this.watchControl[i].Hide();
                this.watchControl[i].Controls.Clear();
                this.watchControl[i].RowCount = 1;

                foreach (var e in this.watchlist_filter(this.watchEntryList)[i])
                {
                    if (e.Value.pageIdx == i)
                    {
                        int idx = this.watchControl[i].RowCount - 1;
                        this.watchControl[i].Controls.Add(e.Value.adrLabel, 0, idx);
                        this.watchControl[i].Controls.Add(e.Value.nameLabel, 1, idx);
                        this.watchControl[i].Controls.Add(e.Value.valueControl, 2, idx);
                        this.watchControl[i].Controls.Add(e.Value.unitLabel, 3, idx);
                        this.watchControl[i].RowStyles.Add(new RowStyle(SizeType.Absolute, 28F));
                        this.watchControl[i].RowCount++;
                    }
                }

                this.watchControl[i].Show();
            }
        }

        /// <summary>
        /// Update value of each watch entry
        /// </summary>
        /// <param name="watchList">Watch list</param>
        private void render_WatchWindow(SortedList<int, Parameter> watchList)
        {
            string valStr = null;
            uint numVal = 0;

            foreach (var watchItem in watchList)
            {
                for (int i = 0; i < 3; ++i)
                {
                    if (this.watchEntryList[i].ContainsKey(watchItem.Key))
                    {
                        valStr = NumberFormatter.FormatParameter(watchItem.Value, this.enumList, out numVal);

                        switch (watchItem.Value.parData.ControlElement)
                        {
                            case CElement.Label:
                            case CElement.TextBox:
                                this.watchEntryList[i][watchItem.Key].valueControl.Text = valStr;
                                break;
                            case CElement.DropDownList:
                                ((ComboBox)this.watchEntryList[i][watchItem.Key].valueControl).SelectedIndex = watchItem.Value.parData.EnumValues.IndexOf(watchItem.Value.parData.ValueEnum);
                                break;
                            case CElement.CheckBox:
                                ((CheckBox)this.watchEntryList[i][watchItem.Key].valueControl).Checked = watchItem.Value.parData.ValueBool;
                                break;
                            case CElement.ColorIndicator:
                                //Color
                                int r = ((int)watchItem.Value.parData.ValueU32) & (int)0x000000FF;
                                int g = ((int)watchItem.Value.parData.ValueU32 & (int)0x0000FF00) >> 8;
                                int b = ((int)watchItem.Value.parData.ValueU32 & (int)0x00FF0000) >> 16;
                                this.watchEntryList[i][watchItem.Key].valueControl.BackColor = System.Drawing.Color.FromArgb(r, g, b);
                                break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Add watch, called by user to add new watch
        /// </summary>
        /// <param name="par_adr">Parameter address</param>
        private void AddNewWatchEntry(int par_adr, int pageIdx = 0)
        {
            Logger2.Debug(string.Format(RM.GetString("para_context_logData"), par_adr, pageIdx));

            // check if para is valid
            if ((pageIdx < 3) && (watchWindow.watchPage[pageIdx].Contains(par_adr) == false))
            {
                // Enable new watch by adding its parameter address to watch list
                watchWindow.watchPage[pageIdx].Add(par_adr);
                update_in_progress = true;
            }
        }

        /// <summary>
        /// Event hanlder for the watch page contect menu
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnMenuWatchPage(Object sender, EventArgs e)
        {
            ToolStripMenuItem currentMenu = (ToolStripMenuItem)sender;
            int par_adr = (int)currentMenu.Tag;
            int pageIdx = (int)currentMenu.GetCurrentParent().Tag;

            this.watchEntryList[pageIdx].Clear();

            switch (par_adr)
            {
                case -1:
                    Logger2.Debug(RM.GetString("para_context_reset_all_Parameters"));
                    this.watchWindow.watchPage[pageIdx].Clear();
                    foreach (var item in watchList)
                    {
                        this.watchWindow.watchPage[pageIdx].Add(item.Value.parData.ParAddr);
                    }
                    break;
                case watchPage_0:
                    Logger2.Debug(RM.GetString("para_context_reset_all_Watches"));
                    this.watchWindow.watchPage[pageIdx].Clear();
                    break;
                default:
                    Logger2.Debug(RM.GetString("para_context_del_watch"));
                    this.watchWindow.watchPage[pageIdx].Remove(par_adr);
                    break;
            }

            update_in_progress = true;
        }
    }
}
