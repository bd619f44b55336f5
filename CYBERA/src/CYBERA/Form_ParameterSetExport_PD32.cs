/*
 * Lets the user export a PD32 device's parameter table, either as a parameter-set file written by
 * ParameterFile3 or as a report handed to ReportGenerator. The export button runs OnClose, which
 * opens a save dialog in the folder last remembered for this window, stores the chosen path in
 * Settings and picks the writer from the extension. Report rows are built from the first
 * paramCount parameters, with module-qualified addresses, after unreadable and cyclic read-only
 * entries are filtered out and adjacent headlines collapsed. The form closes after the dialog
 * whether or not anything was written.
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
    public class Form_ParameterSetExport_PD32 : Form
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
        private int paramCount = 0;
        /// <summary>
        /// Passed unchanged to ParameterFile3 when the parameter-set file is written.
        /// </summary>
        private McgFileReader mMcg;

        private SortedList<int, string> parListFix = new SortedList<int, string>();
        private SortedList<int, string> parListVariable = new SortedList<int, string>();
        private PdfData pdfData = new PdfData();

        public Form_ParameterSetExport_PD32(string wndName, string device,
            PD32Protocol MainInterface, string comPort, byte ModAddress,
            ref Parameter[] ParamArray, int ParamCount, McgFileReader mcg)
        {
            InitializeComponent();
            Logger2.Info(StringTable.frmParameterSetExport() + Text);
            devRefProject = device;
            // Stores the caller's array reference; SaveApf copies from it only at save time.
            paramArray = ParamArray;
            paramCount = ParamCount;
            mMcg = mcg;
            windowName = wndName;
            chkbx_autoSave.Checked = false;
        }

        private void OnShown(object sender, EventArgs e)
        {
        }

        private void OnClose(object sender, EventArgs e)
        {
            // Close follows even when the dialog was cancelled.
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
            // The remembered path is used only when its folder still exists; a path with an
            // extension contributes its directory.
            string dirName = Settings.ParameterPath;
            string parFilepath = Settings.ParameterFile(windowName);
            if (!string.IsNullOrEmpty(parFilepath))
            {
                if (Path.HasExtension(parFilepath))
                    parFilepath = Path.GetDirectoryName(parFilepath);

                if (Directory.Exists(parFilepath))
                    dirName = parFilepath;
            }

            // Every user level gets the same filter list, and the suggested name ends in the
            // parameter-set extension, so accepting it leads to SaveApf.
            SaveFileDialog fileDlg = new SaveFileDialog
            {
                Filter = StringTable.FileExtensionExportPD32(),
                Title = StringTable.windowExport(),
                InitialDirectory = dirName,
                FileName = devRefProject + DateTime.Now.ToString(StringTable.FileDateStampExport()) + StringTable.StringSlot209(),
            };

            if (fileDlg.ShowDialog() == DialogResult.OK)
            {
                string fileName = fileDlg.FileName;
                // Remembered before writing, so the next dialog opens here even if the write
                // fails.
                Settings.ParameterFile(windowName, fileName);
                string fileExt = Path.GetExtension(fileName);

                // Only the CSV extension and the parameter-set extension write anything; any other
                // extension is still remembered.
                if (fileExt == StringTable.ExportExtensionCsv())
                    SaveCSV(fileName);
                else if (fileExt == StringTable.StringSlot209())
                    SaveApf(fileName);
            }
        }

        private void SaveApf(string fileName)
        {
            GenParameterSet parameterSet;
            parameterSet = new GenParameterSet();
            parameterSet.paramType = ParamType.PT_TALMERO;
            // The set holds exactly paramCount entries, and Array.Copy throws if paramArray is
            // shorter than that.
            parameterSet.parameter = new Parameter[paramCount];
            Array.Copy(paramArray, parameterSet.parameter, paramCount);
            ParameterFile3 save = new ParameterFile3();
            save.SaveParameterFile(fileName, false, parameterSet, mMcg);
            TalmeroMessageBox.Show(StringTable.Q0s_saved() + fileName, StringTable.windowExport(), MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        private void SaveCSV(string fileName)
        {
            Logger2.Debug(StringTable.csvExport());
            // CreatePdfData replaces pdfData, so the file name is set afterwards.
            CreatePdfData();
            pdfData.fileName = fileName;
            ReportGenerator pdfCreator;
            pdfCreator = new ReportGenerator();
            // Confirmation appears only when GeneratePdfSafe returns true.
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
                        // The address joins the module number and the parameter address, each
                        // formatted with Hex4Format, around the table's separator.
                        pList.adr = param.parPD16_32.parMod.ToString(StringTable.Hex4Format()) + StringTable.modAdrSeparator() + param.parData.ParAddr.ToString(StringTable.Hex4Format());
                        pList.name = param.parData.Name;
                        // Headlines drop that address for a fixed placeholder and get no type,
                        // permission or value.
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

                            // Only numeric, String and Bool rows get a value here; Enum and Time
                            // rows are kept without one.
                            switch (param.parData.DataType)
                            {
                                case DType.U32:
                                case DType.I32:
                                case DType.F32:
                                case DType.String:
                                case DType.Bool:
                                    pList.value = param.parData.ValueString;
                                    break;
                            }
                        }
                        // Unreadable rows are dropped, and read-only rows flagged CyclicUpdate are
                        // logged and skipped, while read-write rows stay.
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
            // Keeps only the last headline of each run of adjacent headlines; H1, H2, P becomes
            // H2, P.
            for (int i = 0; i < pdfData.paramList.Count - 1; ++i)
            {
                if (pdfData.paramList[i].dType == DType.GroupHeadline
                    && pdfData.paramList[i + 1].dType == DType.GroupHeadline)
                {
                    pdfData.paramList.RemoveAt(i);
                    // Rechecks the same index because RemoveAt shifted the next entry into it.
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
        /// cmdClose, labelled with the export text, is the only action control, and its click runs
        /// OnClose.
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
            // Form_ParameterSetExport_PD32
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
