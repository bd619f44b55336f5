/*
 * Asks for a file name and writes a TALMERO device's parameter array to it as a TALMERO parameter
 * file. The export button calls OnClose, which runs SaveParameterFile and then closes the dialog,
 * whether or not a file was saved. SaveParameterFile starts in the folder of the file last saved
 * under this window name, or in Settings.ParameterPath. On OK it remembers the chosen path under
 * the window name, and SaveMps writes the file.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using App;
using Localization;

namespace CYBERA
{
    /// <summary>
    /// Export dialog for TALMERO devices; same flow as the PD16 and PD32 dialogs, saving the set as
    /// a TALMERO parameter file (TalmeroMPS).
    /// </summary>
    public class Form_ParameterSetExport : Form
    {
        private string devRefProject = "";
        private string windowName;
        private Parameter[] paramArray;
        private List<string> enumStrings;
        private int paramCount = 0;

        /// <summary>
        /// The array and list are kept as references to the caller's objects, so SaveMps writes
        /// their contents as they are at save time.
        /// </summary>
        public Form_ParameterSetExport(string wndName, string device, ref Parameter[] ParamArray, ref List<string> EnumList, int ParamCount, DeviceData deviceData)
        {
            InitializeComponent();
            Logger2.Info(StringTable.frmParameterSetExport() + Text);
            devRefProject = device;
            paramArray = ParamArray;
            enumStrings = EnumList;
            paramCount = ParamCount;
            windowName = wndName;
            chkbx_autoSave.Checked = false;
        }

        private void OnClose(object sender, EventArgs e)
        {
            SaveParameterFile();
            Close();
            Logger2.Info(StringTable.frmParameterSetExportClosed());
        }

        public void SaveParameterFile()
        {
            // The stored value may be a file or a folder. For example, C:\Par\dev1.mps becomes
            // C:\Par, and it is used only if that folder exists.
            string dirName = Settings.ParameterPath;
            string parFilepath = Settings.ParameterFile(windowName);
            if (!string.IsNullOrEmpty(parFilepath))
            {
                if (Path.HasExtension(parFilepath))
                    parFilepath = Path.GetDirectoryName(parFilepath);

                if (Directory.Exists(parFilepath))
                    dirName = parFilepath;
            }

            SaveFileDialog fileDlg = new SaveFileDialog
            {
                Filter = StringTable.StringSlot1424(),
                Title = StringTable.windowExport(),
                InitialDirectory = dirName,
                FileName = devRefProject + DateTime.Now.ToString(StringTable.FileDateStampExport()) + StringTable.StringSlot208(),
            };

            if (fileDlg.ShowDialog() == DialogResult.OK)
            {
                // The path is remembered before the file is written, so it is stored even if
                // writing fails.
                Settings.ParameterFile(windowName, fileDlg.FileName);
                SaveMps(fileDlg.FileName);
            }
        }

        /// <summary>
        /// Copies only the first paramCount entries; throws if paramCount exceeds the array length.
        /// </summary>
        private void SaveMps(string fileName)
        {
            GenParameterSet parameterSet = new GenParameterSet();
            parameterSet.paramType = ParamType.PT_TALMERO;
            parameterSet.parameter = new Parameter[paramCount];
            Array.Copy(paramArray, parameterSet.parameter, paramCount);
            parameterSet.enumStrings = enumStrings;
            parameterSet.paramFile.device = devRefProject;
            // The set is written as selectable and marked as a TALMERO parameter type.
            parameterSet.paramFile.loadMode = TalmeroMPS.PAR_SET_SELECTABLE;
            new TalmeroMPS().Save(fileName, false, parameterSet);
            TalmeroMessageBox.Show(StringTable.Q0s_saved() + fileName, StringTable.windowExport(), MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            cmdClose = new Button();
            chkbx_autoSave = new CheckBox();
            SuspendLayout();
            // 
            // cmdClose
            // 
            cmdClose.Location = new Point(229, 123);
            cmdClose.Name = StringTable.cmdCloseName();
            cmdClose.Size = new Size(142, 23);
            cmdClose.TabIndex = 8;
            cmdClose.Text = StringTable.windowExport();
            cmdClose.UseVisualStyleBackColor = true;
            cmdClose.Click += new EventHandler(OnClose);
            // 
            // chkbx_autoSave
            // 
            chkbx_autoSave.AutoSize = true;
            chkbx_autoSave.Location = new Point(13, 13);
            chkbx_autoSave.Name = StringTable.chkbxAutoSaveName();
            chkbx_autoSave.Size = new Size(139, 17);
            chkbx_autoSave.TabIndex = 9;
            chkbx_autoSave.Text = StringTable.autoSaveText();
            chkbx_autoSave.UseVisualStyleBackColor = true;
            // 
            // Form_ParameterSetExport
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(391, 163);
            Controls.Add(chkbx_autoSave);
            Controls.Add(cmdClose);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = StringTable.frmParameterSetExportName();
            StartPosition = FormStartPosition.CenterParent;
            Text = StringTable.frmParameterSetExportTitle();
            ResumeLayout(false);
            PerformLayout();
        }

        IContainer components;
        Button cmdClose;
        CheckBox chkbx_autoSave;
    }
}
