/*
 * A fixed-size dialog that shows lines of customization information in a read-only list box. The
 * constructor builds the controls with A(), logs an informational message and clears the list. It
 * then asks Customize.GetInfo for the lines through an out parameter. Each line is logged at debug
 * level, appended to the list, and the list is scrolled to it.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using static App.Logger2;

namespace CYBERA
{
    public class Form_CustomizeInfo : Form
    {
        private IContainer dJ;

        private Button dj;
        private ListBox dK;

        public Form_CustomizeInfo()
        {
            A();            
            Info("Красным пометили конфигурационные bat файлы");
            dK.Items.Clear();
            Customize.GetInfo(out List<string> list);
            foreach (string text in list)
            {
                Debug(text);
                dK.Items.Add(text);
                // TopIndex is set to the last item's index on each pass, so the newest line stays
                // in view. With 30 items it becomes 29.
                dK.TopIndex = dK.Items.Count - 1;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && dJ != null)
            {
                dJ.Dispose();
            }
            base.Dispose(disposing);
        }

        private void A()
        {
            dj = new Button();
            dK = new ListBox();
            SuspendLayout();

            dj.Location = new Point(0, 0);
            dj.Name = "btnExit";
            dj.Size = new Size(75, 23);
            dj.TabIndex = 0;
            
            dK.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            // Courier New is monospaced, so every character in a line takes the same width.
            dK.Font = new Font("Courier New", 8.25f, FontStyle.Regular, GraphicsUnit.Point, 0);
            dK.FormattingEnabled = true;
            // At 14 px per item and 312 px of height, about 22 lines are visible at once.
            dK.ItemHeight = 14;
            dK.Location = new Point(12, 19);
            dK.Margin = new Padding(2);
            dK.Name = "lb_CustomizeInfo";
            // SelectionMode.None makes the list display-only: clicks select nothing.
            dK.SelectionMode = SelectionMode.None;
            dK.Size = new Size(610, 312);
            dK.TabIndex = 21;
            AutoScaleDimensions = new SizeF(6f, 13f);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(634, 336);
            Controls.Add(dK);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            KeyPreview = true;
            MaximizeBox = false;
            MaximumSize = new Size(650, 375);
            MinimumSize = new Size(650, 375);
            Name = "Form_CustomizeInfo";
            ShowIcon = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "О конфигурационных bat файлах";
            ResumeLayout(false);
        }
    }
}
