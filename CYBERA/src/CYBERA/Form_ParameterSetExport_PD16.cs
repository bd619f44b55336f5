/*
 * Lets the user export a PD16 device's parameter table, either as a parameter-set file written by
 * ParameterFile2 or as a report handed to ReportGenerator. The export button runs OnClose, which
 * opens a save dialog in the folder last remembered for this window, stores the chosen path back
 * into Settings and picks the writer from the file's extension. For the report, CreatePdfData
 * turns the parameter array into rows, drops unreadable entries and cyclic read-only ones, then
 * collapses runs of adjacent group headlines. The form closes after the dialog whether or not
 * anything was written.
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
    public class Form_ParameterSetExport_PD16 : Form
    {
        /// <summary>
        /// Prefix of the suggested file name and the report's device field.
        /// </summary>
        private string devRefProject = "";
        /// <summary>
        /// Key under which Settings remembers the last export path for this window.
        /// </summary>
        private string windowName;
        private Parameter[] paramArray;
        /// <summary>
        /// Only the first paramCount entries become report rows, while SaveAPF hands over the whole
        /// array.
        /// </summary>
        private int paramCount = 0;
        /// <summary>
        /// Supplies the device name and id for the parameter-set header and is passed on to
        /// ParameterFile2.
        /// </summary>
        private AkfReader mAkf;

        private SortedList<int, int> parIndex = new SortedList<int, int>();
        /// <summary>
        /// Replaced by a new object on every CreatePdfData call, so repeated exports never carry
        /// rows over.
        /// </summary>
        private PdfData pdfData = new PdfData();

        public Form_ParameterSetExport_PD16(string wndName, string device,
            PD16Protocol MainInterface, string comPort, byte ModAddress,
            ref Parameter[] ParamArray, int ParamCount, AkfReader akf)
        {
            InitializeComponent();
            Logger2.Info(StringTable.frmParameterSetExport() + Text);
            devRefProject = device;
            // Stores the caller's array reference, so the export uses the values present when the
            // button is pressed.
            paramArray = ParamArray;
            paramCount = ParamCount;
            mAkf = akf;
            windowName = wndName;
            chkbx_autoSave.Checked = false;
        }

        private void OnShown(object sender, EventArgs e)
        {
        }

        private void OnClose(object sender, EventArgs e)
        {
            // Close follows even when the dialog was cancelled, so each press makes one export
            // attempt and ends the form.
            SaveParameterFile();
            Close();
            Logger2.Info(StringTable.frmParameterSetExportClosed());
        }

        public void SaveParameterFile()
        {
            SaveProFile();
        }

        private void SaveProFile()
        {
            // Falls back to the general parameter folder, and the remembered path wins only when
            // its directory still exists.
            string dirName = Settings.ParameterPath;
            string parFilepath = Settings.ParameterFile(windowName);
            if (!string.IsNullOrEmpty(parFilepath))
            {
                // A remembered value with an extension is a file path, so its folder is used; a
                // value without one is taken as a folder.
                if (Path.HasExtension(parFilepath))
                    parFilepath = Path.GetDirectoryName(parFilepath);

                if (Directory.Exists(parFilepath))
                    dirName = parFilepath;
            }

            string filters = StringTable.FileExtensionExport();
            // Users at level 6 or above get an extra filter appended to the base export filters.
            if ((int)Settings.UserLevel >= 6)
                filters += StringTable.FileExtensionAPFextExport();

            // The suggested name is the device, then the current time in the export stamp format,
            // then the parameter-set extension, so accepting the default leads to SaveAPF.
            SaveFileDialog fileDlg = new SaveFileDialog
            {
                Filter = filters,
                Title = StringTable.windowExport(),
                InitialDirectory = dirName,
                FileName = devRefProject + DateTime.Now.ToString(StringTable.FileDateStampExport()) + StringTable.FileExtensionSSX()
            };

            if (fileDlg.ShowDialog() == DialogResult.OK)
            {
                string fileName = fileDlg.FileName;
                // The path is remembered before writing, so the next dialog opens here even if the
                // write fails.
                Settings.ParameterFile(windowName, fileName);
                string fileExt = Path.GetExtension(fileName);

                // Extensions are compared by plain string equality; one matching neither branch
                // writes nothing, though the path is still remembered.
                if (fileExt == StringTable.ExportExtensionCsv())
                    SaveCSV(fileName);
                else if (fileExt == StringTable.StringSlot207() || fileExt == StringTable.FileExtensionSSX())
                    SaveAPF(fileName);
            }
        }

        public void SaveAPF(string fileName)
        {
            GenParameterSet parameterSet;
            parameterSet = new GenParameterSet();
            parameterSet.paramFile.parSetDeviceName = mAkf.DeviceName;
            parameterSet.paramFile.parSetDeviceId = mAkf.deviceID;
            parameterSet.paramFile.parSetFileId = 0;
            parameterSet.paramType = ParamType.PT_PD16;
            parameterSet.parameter = paramArray;
            ParameterFile2 save = new ParameterFile2();
            var ret = save.SaveParameterFile(fileName, false, parameterSet, mAkf, true);
            // A null or empty result means success, and any other text is shown as the failure
            // message.
            if (string.IsNullOrEmpty(ret))
            {
                TalmeroMessageBox.Show(StringTable.Q0s_saved() + fileName, StringTable.windowExport(), MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            else
            {
                TalmeroMessageBox.Show(ret, StringTable.fileAccessFailure(), MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        private void SaveCSV(string fileName)
        {
            Logger2.Debug(StringTable.csvExport());
            // CreatePdfData replaces pdfData, so the file name can only be set after it runs.
            CreatePdfData();
            pdfData.fileName = fileName;
            ReportGenerator pdfCreator;
            pdfCreator = new ReportGenerator();
            // Confirmation appears only when GeneratePdfSafe returns true; a false result shows
            // nothing here.
            bool ret = pdfCreator.GeneratePdfSafe(pdfData);
            if (ret)
            {
                TalmeroMessageBox.Show(StringTable.csvSaved() + fileName, StringTable.windowcsvExportFile(), MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }

        private void CreatePdfData()
        {
            pdfData = new PdfData();
            pdfData.device = devRefProject;
            pdfData.userLevel = Form_ApplicationSetting.UserLevelName();
            pdfData.dateStamp = DateTime.Now.ToString(StringTable.FileDateTimeStamp());
            // Types not listed in the switch below get no row.
            for (int i = 0; i < paramCount; ++i)
            {
                Parameter param = new Parameter();
                param = paramArray[i];
                switch (param.parData.DataType)
                {
                    case DType.Enum:
                    case DType.U32:
                    case DType.I32:
                    case DType.F32:
                    case DType.GroupHeadline:
                    case DType.String:
                    case DType.Bool:
                    case DType.Time:
                        PdfParamContentEntry pList = new PdfParamContentEntry();
                        pList.dType = param.parData.DataType;
                        pList.adr = param.parData.ParAddr.ToString();
                        pList.name = param.parData.Name;
                        // Headlines keep only their name and a fixed placeholder address, with no
                        // data type, permission or value.
                        if (param.parData.DataType == DType.GroupHeadline)
                        {
                            pList.adr = StringTable.StringSlot016();
                        }
                        else
                        {
                            pList.dataType = param.parData.DataType.ToString();
                            if (param.writePermission)
                                pList.rdwr = StringTable.pdfParRw();    // Read-Write
                            else if (param.viewPermission)
                                pList.rdwr = StringTable.StringSlot334();    // Read-Only
                            else
                                pList.rdwr = StringTable.pdfParCr();    // Cannot Read

                            switch (param.parData.DataType)
                            {
                                case DType.Enum:
                                    // Enum rows show the display text followed by the numeric enum
                                    // value, placed between two table strings.
                                    pList.value = param.parData.ValueString + StringTable.StringSlot185() + param.parData.ValueEnum.ToString() + StringTable.StringSlot186();
                                    break;
                                case DType.U32:
                                case DType.I32:
                                case DType.F32:
                                case DType.Bool:
                                case DType.String:
                                    pList.value = param.parData.ValueString;
                                    // The entry at parameter address 2 also fills the report's
                                    // fwVersion field.
                                    if (param.parData.ParAddr == 2)
                                        pdfData.fwVersion = param.parData.ValueString;
                                    break;
                                case DType.Time:
                                    // The stored value counts seconds and is split into hours,
                                    // minutes and leftover seconds; for example 3725 gives 1, 2
                                    // and 5.
                                    UInt32 timeValue = param.parData.ValueU32;
                                    UInt32 hours = timeValue / 3600;
                                    timeValue = timeValue % 3600;
                                    UInt32 minutes = timeValue / 60;
                                    timeValue = timeValue % 60;
                                    pList.value = string.Format(StringTable.pdfTimeFormat(), hours, minutes, timeValue);
                                    break;
                            }
                        }
                        // Unreadable rows are dropped; among readable rows, only read-only ones
                        // flagged CyclicUpdate are logged and skipped, while read-write rows stay
                        // even when cyclic.
                        if (pList.rdwr != StringTable.pdfParCr())
                        {
                            if (param.CyclicUpdate && (pList.rdwr.Equals(StringTable.StringSlot334())))
                            {
                                Logger2.Debug(StringTable.parameterExportSkipped() + pList.adr + StringTable.space() + pList.name);     // only cyclic updated parameter
                            }
                            else
                            {
                                pdfData.paramList.Add(pList);
                            }
                        }
                        break;
                }
            }
            // Removes the earlier headline of each adjacent pair, so from a run only the last
            // headline survives; for example H1, H2, P becomes H2, P, and a headline at the very
            // end of the list is never examined.
            for (int i = 0; i < pdfData.paramList.Count - 1; ++i)
            {
                if (pdfData.paramList[i].dType == DType.GroupHeadline
                    && pdfData.paramList[i + 1].dType == DType.GroupHeadline)
                {
                    pdfData.paramList.RemoveAt(i);
                    // Steps back so the same index is checked again, because RemoveAt shifted the
                    // next entry into it.
                    --i;
                }

            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// cmdClose is the only action control, labelled with the export text, and its click runs
        /// OnClose; the Shown handler does nothing.
        /// </summary>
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
            // Form_ParameterSetExport_PD16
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
            Shown += new EventHandler(OnShown);
            ResumeLayout(false);
            PerformLayout();
        }

        IContainer components;
        Button cmdClose;
        CheckBox chkbx_autoSave;
    }
}
