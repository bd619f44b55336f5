/*
 * A fixed-size dialog that builds all of its controls in code and logs a localized informational
 * message when it opens. The constructor runs a() first, so every control exists before anything
 * else touches it. It then calls the parameterless A() to log the message and puts one entry into
 * df. The layout is a bordered 3-column, 5-row TableLayoutPanel that fills the window and holds a
 * label, a checkbox and a button. Clicking the button runs the two-argument A overload.
 */
using App;
using Localization;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;

namespace CYBERA
{
    public class Form_CtrlTest : Form
    {
        private IContainer dG;

        private Button dg;


        private TableLayoutPanel dH;


        private Label dh;

        private CheckBox dI;

        private Button di;

        /// <summary>
        /// Lookup table that the constructor seeds with the single pair 1 → 2.
        /// </summary>
        private Dictionary<int, int> df = new Dictionary<int, int>();

        public Form_CtrlTest()
        {
            a();
            A();
            // After this line df holds exactly one key, 1.
            df.Add(1, 2);
        }

        private void A()
        {          
            Logger2.Info(StringTable.CtrlTestInfo());           
        }
       

        private void A(object b, EventArgs c)
        {
            int a = df[55];

        }

        /// <summary>
        /// Standard dispose pattern: the component container is released only on an explicit
        /// dispose and only when it was set, and the base class is always called.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && dG != null)
            {
                dG.Dispose();
            }
            base.Dispose(disposing);
        }

        private void a()
        {
            dg = new Button();
            dH = new TableLayoutPanel();
            dh = new Label();
            dI = new CheckBox();
            di = new Button();
            // Layout is suspended on both the panel and the form so the property changes below do
            // not each trigger a layout pass; it resumes at the end of a().
            dH.SuspendLayout();
            SuspendLayout();
            dg.Location = new Point(0,0);
            dg.Name = "btnExit";
            dg.Size = new Size(75, 23);
            dg.TabIndex = 0;
            dH.CellBorderStyle = TableLayoutPanelCellBorderStyle.Single;
            dH.ColumnCount = 3;
            // The three column percentages add up to 100 (27.93734 + 36.55352 + 35.50914).
            dH.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 27.93734f));
            dH.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 36.55352f));
            dH.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 35.50914f));
            // Arguments are control, column, row: label at (0,0), checkbox at (1,1), button at
            // (1,0).
            dH.Controls.Add(dh, 0, 0);
            dH.Controls.Add(dI, 1, 1);
            dH.Controls.Add(di, 1, 0);
            dH.Dock = DockStyle.Fill;
            dH.Location = new Point(0, 0);
            dH.Name = "tableLayoutPanel1";
            dH.RowCount = 5;
            // The three percent rows add up to 100 and split the height left after the two
            // absolute rows (33 px + 20 px = 53 px) take theirs.
            dH.RowStyles.Add(new RowStyle(SizeType.Percent, 38.83495f));
            dH.RowStyles.Add(new RowStyle(SizeType.Percent, 30.09709f));
            dH.RowStyles.Add(new RowStyle(SizeType.Percent, 31.06796f));
            dH.RowStyles.Add(new RowStyle(SizeType.Absolute, 33f));
            dH.RowStyles.Add(new RowStyle(SizeType.Absolute, 20f));
            dH.Size = new Size(384, 161);
            dH.TabIndex = 23;
            dh.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            dh.AutoSize = true;
            dh.Location = new Point(4, 14);
            dh.Name = "lb_MonoCTRLState";
            dh.Size = new Size(100, 13);
            dh.TabIndex = 24 ;
            dh.Text  = "Состояние монолита";
            dI.AutoSize = true;
            dI.Location = new Point(111, 44);
            dI.Name = "cb_SP_RF";
            dI.Size = new Size(80, 17);
            dI.TabIndex = 25;
            dI.Text = "cb_SP_RF";
            dI.UseVisualStyleBackColor = true;
            di.Dock = DockStyle.Fill;
            di.Location = new Point(111, 4);
            di.Name = "bt_monoctrl";
            di.Size = new Size(132, 33);
            di.TabIndex = 27;
            di.Text = "Мон контроллера";
            di.UseVisualStyleBackColor = true;
            // The handler is chosen by signature: the (object, EventArgs) overload of A, not the
            // parameterless one.
            di.Click += this.A;

            
            AutoScaleDimensions = new SizeF(6f, 13f);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(384, 161);
            
            Controls.Add(dH);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            KeyPreview = true;
            MaximizeBox = false;
            // Equal minimum and maximum sizes pin the window at 400x200, which leaves a 384x161
            // client area.
            MaximumSize = new Size(400, 200);
            MinimumSize = new Size(400, 200);
            Name = "Form_InfoCtrl";
            ShowIcon = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "Информация о системном контроллере";
            // The panel resumes first and is laid out once explicitly, so its children get their
            // final bounds before the form resumes.
            dH.ResumeLayout(false);
            dH.PerformLayout();
            ResumeLayout(false);
        }
    }
}
