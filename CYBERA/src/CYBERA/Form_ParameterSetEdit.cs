/*
 * Loads a parameter set from one of three file formats, shows its parameters as one scrollable
 * page per group, lets the user edit the values and writes them back in the format they were
 * loaded from. Loading picks a reader by file extension, copies each parameter into an EditRow
 * that holds a loaded copy and an edited copy, and BuildGroups turns the rows into pages and list
 * entries while applying view and write permissions and the only-editable toggle. Edits arrive
 * through the event handlers of the per-row controls and go through ApplyEditedValue, which clamps
 * TALMERO values or converts PD16 and PD32 values to device digits. ShowRowValue then redraws the
 * control and decides whether the row's reset button shows. The handlers find their row through
 * the control's Tag, which holds the parameter's ParIdx and is used as an index into rows.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Text;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Linq;
using static CYBERA.Form_ApplicationSetting;
using System.Globalization;
using App;
using Localization;

namespace CYBERA
{
    /// <summary>
    /// Holds one loaded parameter set at a time. Each load replaces parameterSet, rows and the
    /// group pages. The reader object of the loaded format is kept in akfFile or mcgFile because
    /// later display, conversion and save steps call into it again.
    /// </summary>
    public class Form_ParameterSetEdit : Form_DevicePanel_Base
    {
        #region members
        private const    string WindowTitle      = "Edit Parameter Set";
        private          string startFile        = StringTable.StringSlot016();  // file to open when the window is shown
        private          string currentFilePath  = StringTable.StringSlot016();  // path of the loaded file
        /// <summary>
        /// Set by LoadFile from the extension and read by SaveFile to pick the matching save
        /// routine. An unrecognised extension leaves the previous value in place.
        /// </summary>
        private          SlotIndex fileType;                                     // file type read
        /// <summary>
        /// Static, so every open editor shares it. The constructor increments it before computing
        /// the offset and FormClosing decrements it. The stored window bounds are written only when
        /// it drops back to zero, and WndId reports it.
        /// </summary>
        private static   int    instanceCount    = 0;        // number of open windows of this kind, also used to offset the window position
        private       const    int    OffsetX    = 10;       // window position offset to parent: X
        private       const    int    OffsetY    = 30;       // window position offset to parent: Y
        private       const    string ShowAllText       = "Show All";
        private       const    string OnlyEditableText  = "Only Editable";
        /// <summary>
        /// Checked in OnTextBoxTextChanged against the UTF-8 encoding of the text, so a character
        /// that needs several bytes uses several of the 40. BuildTalmeroInfo also quotes it in the
        /// tooltip of string parameters.
        /// </summary>
        private       const    int    MaxTextBytes      = 40;       // maximum length of a string value in bytes

        /// <summary>
        /// One tooltip for the file name label. ShowFileData fills it with the full path followed
        /// by the description returned by the parameter file.
        /// </summary>
        private readonly ToolTip fileToolTip = new ToolTip();

        /// <summary>
        /// Filled by the format readers through ref arguments and replaced by a new instance at the
        /// start of every LoadFile. The save routines write edited parameters back into its
        /// parameter array by position, so its order must stay the one rows was built from.
        /// </summary>
        private          GenParameterSet parameterSet = new GenParameterSet();
        /// <summary>
        /// The kept reader answers later questions too. BuildAkfInfo reads limits from its Device,
        /// ApplyEditedValue and ShowRowValue convert between values and digits through it, and
        /// SaveAkfFile writes through it.
        /// </summary>
        private          ParameterFile2  akfFile;          // only used for PD16
        /// <summary>
        /// Used the same way as akfFile, but its Device looks parameters up by parPD16_32.id
        /// instead of ParAddr.
        /// </summary>
        private          ParameterFile3  mcgFile;          // only used for PD32

        /// <summary>
        /// Built in ShowFileData with one entry per parameter, in file order. Row controls carry
        /// ParIdx in their Tag and the handlers use it directly as an index here, so ParIdx is
        /// expected to equal the parameter's position in the file's parameter array.
        /// </summary>
        private          EditRow[] rows;                   // list of device's parameters
        /// <summary>
        /// For TALMERO files, the entries of each parameter's EnumValues are indexes into this
        /// shared list. It is used when filling combo boxes and is passed to NumberFormatter when
        /// formatting.
        /// </summary>
        private List<string>       enumNames;              // list of enum names
        /// <summary>
        /// Recomputed in ShowFileData. BuildGroups sizes groupPanels as this count plus one, so the
        /// parameters that come before the first headline can get a page of their own.
        /// </summary>
        private          int       groupCount = 0;         // number of parameter groups

        // parameter node
        private class EditRow
        {
            /// <summary>
            /// Each EditRow pairs two clones of one parameter with the five controls of its page
            /// row. original holds the loaded or last saved value: ShowRowValue compares against it
            /// and ResetRow copies from it. edited receives the user's input.
            /// </summary>
            public Parameter original  = new Parameter();  // reference parameter: keep it for deciding if value changed
            public Parameter edited    = new Parameter();  // actual    parameter: edited by user
            public string    lastText  = StringTable.StringSlot016();  // remember previous value for keyboard-triggered constrain violations
            public Label     addressLabel;                    // column 0: address label
            public Label     nameLabel;                       // column 1: name, popup for help & extended info
            public Control   valueControl;                    // column 2: data item
            public Label     unitLabel;                       // column 3: unit
            public Button    resetButton;                     // column 4: reset button
            public ToolTip   rowToolTip;
            public bool      changed;                         // value differs from the loaded one, the reset button is shown
            public int       groupIndex;                      // remember the parameter group, as sort of a link for view option
            /// <summary>
            /// Click state of a text box. OnTextBoxEnter sets True. The first OnTextBoxMouseUp
            /// selects all and moves it to True_DoNotSelectAll, so later clicks only place the
            /// caret. OnTextBoxLeave sets False.
            /// </summary>
            public FocusState focusState;
        }

        /// <summary>
        /// Indexed by group number. The same number is stored in EditRow.groupIndex and is used as
        /// the list box index. Slots can be null after RemoveGroup drops an empty group, so loops
        /// over the array check for null.
        /// </summary>
        private System.Windows.Forms.TableLayoutPanel[] groupPanels = new System.Windows.Forms.TableLayoutPanel[0];  // contains elements of a parameter group, one group per page
        /// <summary>
        /// True while a text box has focus. The hover handlers check it so that moving the mouse
        /// does not pull focus away from a text box being edited, which would fire Leave and throw
        /// away the typed text.
        /// </summary>
        private bool editing = false;
        #endregion

        /// <summary>
        /// The optional argument names the file to open once the window is shown. An empty argument
        /// means the file dialog is offered instead.
        /// </summary>
        public Form_ParameterSetEdit(string arg = "")
        {
            this.InitializeComponent();

            // remember me to store window position/size at closing
            instanceCount++;

            startFile = arg;
            Logger2.Info(string.Format(StringTable.WL(), instanceCount, startFile));

            Text = StringTable.StringSlot269();

            System.Windows.Forms.FormWindowState lastWindowState;
            // Settings.Bounds returns the stored bounds and window state for this window kind. An
            // empty rectangle is treated as nothing stored, and the form is then centred on its
            // parent.
            Rectangle setWindowSize = Settings.Bounds(WndType.Custom, StringTable.StringSlot269(), out lastWindowState);
            if (setWindowSize != Rectangle.Empty)
            {
                // The offset uses the count that already includes this window, so the first editor
                // already sits one step away from the stored spot. Example: stored X = 100, Y = 50
                // with a second editor open gives X = 120, Y = 110.
                setWindowSize.X += instanceCount * OffsetX;
                setWindowSize.Y += instanceCount * OffsetY;
                StartPosition = FormStartPosition.Manual;
                DesktopBounds = setWindowSize;
            }
            else
            {
                StartPosition = FormStartPosition.CenterParent;
            }

            // create and set tooltip control
            fileToolTip.AutoPopDelay = 10000;
            // Zero delays show the file tooltip as soon as the mouse hovers. ShowAlways keeps it
            // working while the form is not the active window, and AutoPopDelay keeps it up for
            // ten seconds.
            fileToolTip.InitialDelay = 0;
            fileToolTip.ReshowDelay = 0;
            fileToolTip.ShowAlways = true;

            // Widens the group list column from the designer's 140 pixels to 200.
            this.palTable.ColumnStyles[0] = new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 200F);
        }

        // init explorer: called by Shown event
        private void Form_ParameterSetEdit_Shown(object sender, EventArgs e)
        {
            // The action buttons stay disabled until BuildGroups has placed rows, so no save can
            // run before a file has been loaded.
            btnEditable.Text = btnEditable.Checked ? StringTable.WM() : StringTable.Wl();
            btnEditable.Enabled = false;
            btnReset.Enabled = false;
            btnInit.Enabled = false;
            btnSave.Enabled = false;

            // load named parameter set 
            if (!string.IsNullOrEmpty(startFile))
            {
                // A file passed to the constructor is opened directly without a dialog. The return
                // skips the dialog even when that load fails.
                this.LoadFile(startFile);
                return;
            }

            // load empty parameter set: get path and filename
            if (!string.IsNullOrEmpty(currentFilePath)) // do not show file dialog if a file is already loaded
                return;

            // Reached only when there is no start file and no file has been loaded yet. Cancelling
            // the dialog leaves the window empty with all action buttons disabled.
            this.SelectAndLoadFile();
        }

        /// <summary>
        /// Lets the user pick a parameter file and loads it. The dialog starts in the configured
        /// parameter folder. Three of the filter parts are offered only when their protocol is
        /// present in the preset and marked visible.
        /// </summary>
        private void SelectAndLoadFile()
        {
            System.Windows.Forms.OpenFileDialog dlg = new System.Windows.Forms.OpenFileDialog
            {
                Title = StringTable.vr(),
                InitialDirectory = Settings.ParameterPath
            };

            string act = StringTable.vs();

            // Each optional filter part is appended only when its protocol is in the preset and
            // marked visible. The part added between them is always offered.
            var prots = Settings.ProtocolPreset();

            if (prots.ContainsKey(PROTOCOL.TALMERO) && prots[PROTOCOL.TALMERO].visible)
            {
                act += StringTable.vT();
            }
            if (prots.ContainsKey(PROTOCOL.PD16) && prots[PROTOCOL.PD16].visible)
            {
                act += StringTable.vt();
            }

            act += StringTable.vU();

            if (prots.ContainsKey(PROTOCOL.PD32) && prots[PROTOCOL.PD32].visible)
            {
                act += StringTable.vu();
            }


            // Trailing ';' characters are removed from the assembled filter before it is assigned.
            dlg.Filter = act.TrimEnd(';');

            // Cancelling or closing the dialog returns without touching the loaded data.
            if (dlg.ShowDialog() != System.Windows.Forms.DialogResult.OK)
            {
                return;
            }

            this.LoadFile(dlg.FileName);
        }

        /// <summary>
        /// Dispatches on the file extension to the matching reader and records the kind in fileType
        /// for SaveFile. The old parameter set is dropped and the action buttons are disabled
        /// first. BuildGroups enables them again only after a successful load, so an unrecognised
        /// extension or a failed read leaves them off.
        /// </summary>
        private void LoadFile(string filePath)
        {
            parameterSet = new GenParameterSet();
            btnEditable.Enabled = false;
            btnReset.Enabled = false;
            btnInit.Enabled = false;
            btnSave.Enabled = false;

            // Path.GetExtension includes the leading dot, and the comparisons below are exact
            // string equality, so they are case-sensitive.
            string ext = Path.GetExtension(filePath);
            if (ext == StringTable.StringSlot208())
            {
                fileType = SlotIndex.One;
                this.LoadTalmeroFile(filePath);
            }
            else if (ext == StringTable.StringSlot207() || ext == StringTable.Fo())
            {
                fileType = SlotIndex.Two;
                this.LoadAkfFile(filePath);
            }
            else if (ext == StringTable.StringSlot209())
            {
                fileType = SlotIndex.Three;
                this.LoadMcgFile(filePath);
            }
        }

        /// <summary>
        /// Reads a TALMERO file; the reader fills currentFilePath and parameterSet through ref.
        /// Only an OK result leads to display and page building.
        /// </summary>
        private void LoadTalmeroFile(string filePath)
        {
            TalmeroMPS newMPS = new TalmeroMPS();
            var rslt = newMPS.Read(ref currentFilePath, ref parameterSet, filePath);
            if(rslt == System.Windows.Forms.DialogResult.OK)
            {
                // For users below UL_G, a file whose loadMode is 0 is refused. A warning is shown
                // and the method returns before ShowFileData, so no rows or pages are built for
                // that file.
                if (parameterSet.paramFile.loadMode == 0 && Settings.UserLevel < UserLevel2.UL_G)
                {
                    TalmeroMessageBox.Show(StringTable.Wm(), StringTable.StringSlot269(), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }

                this.ShowFileData(currentFilePath, ref parameterSet);   // show data...
                this.BuildGroups();          // ...and construct pages depending on parameter group
            }
        }

        /// <summary>
        /// Same flow as LoadTalmeroFile for PD16 files, without the load-mode check. The reader
        /// object is kept in akfFile for later conversion, tooltip and save calls.
        /// </summary>
        private void LoadAkfFile(string filePath)
        {
            akfFile = new ParameterFile2();
            var rslt = akfFile.OpenParameterFile(ref currentFilePath, ref parameterSet, filePath); // returns (OK = yes, Retry = no, Abort = error occurred while trying to read the file)
            if (rslt == DialogResult.OK)
            {
                this.ShowFileData(currentFilePath, ref parameterSet);   // show data...
                this.BuildGroups();          // ...and construct pages depending on parameter group
            }
        }
        /// <summary>
        /// Same flow for PD32 files. The reader object is kept in mcgFile for later conversion,
        /// tooltip and save calls.
        /// </summary>
        private void LoadMcgFile(string filePath)
        {
            mcgFile = new ParameterFile3();
            var rslt = mcgFile.OpenParameterFile(ref currentFilePath, ref parameterSet, filePath); // returns (OK = yes, Retry = no, Abort = error occurred while trying to read the file)
            if (rslt == DialogResult.OK)
            {
                this.ShowFileData(currentFilePath, ref parameterSet);   // show data...
                this.BuildGroups();          // ...and construct pages depending on parameter group
            }
        }

        /// <summary>
        /// Shows the file name and its tooltip, builds one EditRow per parameter and sets up the
        /// bottom panel for the current user level. It creates no row controls; BuildGroups does
        /// that afterwards from the rows built here.
        /// </summary>
        private void ShowFileData(string filePath, ref GenParameterSet uc)
        {
            lblFilePath.Text = Path.GetFileName(filePath);
            string toolTipTxt = uc.paramFile.ToolTip(Customize.ApplShortName, Settings.UserLevel >= UserLevel2.UL_E);
            fileToolTip.SetToolTip(lblFilePath, filePath + StringTable.StringSlot141() + toolTipTxt);

            // Each row gets two separate Clone() results of the parameter. original is the
            // comparison and reset reference, and edited takes user input.
            rows = new EditRow[uc.parameter.Length];
            enumNames = uc.enumStrings;
            groupCount = 0;
            for (int i = 0; i < uc.parameter.Length; i++)
            {
                var m = uc.parameter[i];
                rows[i] = new EditRow
                {
                    original = (Parameter)m.Clone(),
                    edited = (Parameter)m.Clone(),
                    changed = false
                };

                // Headlines are counted here so BuildGroups can size its page array. Example:
                // three headlines give groupCount = 3 and four page slots.
                if (rows[i].original.parData.DataType == DType.GroupHeadline)
                {
                    groupCount++;
                }

            }

            // The serial number and load mode panel is shown only for TALMERO files at user level
            // UL_D. In that case the bottom row of the main layout grows from 60 to 90 pixels to
            // fit it.
            if (uc.paramType == ParamType.PT_TALMERO && Settings.UserLevel == UserLevel2.UL_D)
            {
                palDevSetLeft.Visible = true;
                tableLayoutMain.RowStyles[2].Height = 90.0f;
                // The two highlight handlers are detached before the values are assigned below.
                // AttachEditHandlers, at the end of BuildGroups, attaches them again.
                txbSerialNumbers.TextChanged -= this.txbSerialNumbers_TextChanged;
                cbxLoadMode.SelectedIndexChanged -= this.cbxLoadMode_SelectedIndexChanged;
            }
            else
            {
                palDevSetLeft.Visible = false;
                tableLayoutMain.RowStyles[2].Height = 60.0f;
            }

            // At UL_D, the load mode comes from the file, the init button and the filter toggle
            // are shown, and the filter starts at show all. Other levels get load mode index 1, no
            // such buttons, and the filter forced on, so BuildGroups lists only rows they can
            // edit.
            if (Settings.UserLevel == UserLevel2.UL_D)
            {
                cbxLoadMode.SelectedIndex = (int)uc.paramFile.loadMode;
                btnInit.Visible = true;
                btnEditable.Visible = true;
                btnEditable.Checked = false;
            }
            else
            {
                cbxLoadMode.SelectedIndex = 1;
                btnInit.Visible = false;
                btnEditable.Visible = false;
                btnEditable.Checked = true;
            }
            // Shows the stored serial numbers. btnReset_Click later restores the field from
            // parameterSet.paramFile.serialNumbers.
            txbSerialNumbers.Text = uc.paramFile.serialNumbers;

            // The toggle caption follows its checked state, using the same two strings as
            // btnEditable_Click.
            btnEditable.Text = btnEditable.Checked ? StringTable.WM() : StringTable.Wl();
        }

        /// <summary>
        /// Rebuilds all group pages from rows, in file order. Each visible headline opens a new
        /// page. Each following parameter is added if the user may view it, it passes the editable
        /// filter and its control kind is shown. A headline without view permission switches off
        /// the parameters after it until the next visible headline. Runs after each load and again
        /// whenever the filter is toggled.
        /// </summary>
        private void BuildGroups()
        {
            // Create pages depending on number of parameter sets

            // clear existing widgets
            for (int i = 0; i < groupPanels.Length; i++)
            {
                // Old pages are disposed before the array is replaced. Row controls from a
                // previous build are children of these panels.
                if (groupPanels[i] != null)
                {
                    groupPanels[i].Dispose();
                }
            }

            // create new widgets
            groupPanels = new System.Windows.Forms.TableLayoutPanel[groupCount + 1];

            // The list box entries must stay in step with the group numbers: AddGroup appends one
            // entry per page and RemoveGroup removes the last one.
            this.lbxParSetNodes.Items.Clear();

            // start with first group
            int grp = -1;

            // active tells whether the current headline was visible. added counts the rows placed
            // on the current page, so an empty page can be removed when the next headline arrives.
            bool active = true;
            int added = 0;

            // With no parameters at all, the action buttons stay disabled and the empty list
            // triggers the warning below.
            if (rows.Length != 0)
            {
                for (int i = 0; i < rows.Length; i++)
                {

                    // create group according to group headline
                    if (rows[i].original.parData.DataType == DType.GroupHeadline)
                    {
                        // remove empty groups without any child visible in scroll bar
                        if (added == 0 && active)
                        {
                            // Removes the page opened by the previous headline when no row was
                            // placed on it. At the first headline grp is still -1, and RemoveGroup
                            // then does nothing.
                            this.RemoveGroup(ref grp);
                        }

                        // Headlines use the same view permission check as parameters. Rights are
                        // read from the loaded copy of the parameter.
                        if (Form_ApplicationSetting.UserLevelViewPermission(rows[i].original.parData.AccessRights))
                        {
                            // add new group
                            grp++;
                            this.AddGroup(grp, rows[i].original.parData.Name);
                            active = true;
                            added = 0;
                        }
                        else
                        {
                            Logger2.Debug(StringTable.Um() + rows[i].original.parData.Name);
                            active = false; // do not add headline to valid group and do not evaluate all added paramters to current group
                        }
                    }


                    // add parameters of related group to group, skip unmatched user level
                    else if (active)
                    {
                        // Set before the filters below, so a skipped row still records the page it
                        // would belong to.
                        rows[i].groupIndex = grp; // remember the parameter group to use view option

                        if (rows[i].original.parData.ParAddr == 153)
                        {
                            Logger2.Debug(StringTable.WN());
                        }

                        if (Form_ApplicationSetting.UserLevelViewPermission(rows[i].original.parData.AccessRights))
                        {
                            // When the filter is on, a row is skipped unless it uses a text box,
                            // drop-down list or check box and the user has write permission.
                            if (btnEditable.Checked) // only editable
                            {
                                CElement ce = rows[i].original.parData.ControlElement;

                                if ((ce != CElement.TextBox && ce != CElement.DropDownList && ce != CElement.CheckBox) ||
                                    !Form_ApplicationSetting.UserLevelWritePermission(rows[i].original.parData.AccessRights) )
                                {
                                    continue;
                                }
                            }
                            // ColorIndicator and UNDEFINED rows are left out in both filter modes.
                            CElement ceA = rows[i].original.parData.ControlElement;
                            if (ceA == CElement.ColorIndicator || ceA == CElement.UNDEFINED)
                            {
                                continue;
                            }
                            if (rows[i].groupIndex == -1)  // parameters before the first headline get a group of their own
                            {
                                grp++;
                                this.AddGroup(grp, StringTable.UN());
                                rows[i].groupIndex = grp;
                            }
                            // AddRow creates the row's controls on page groupIndex. Counting it in
                            // added keeps this page from being removed as empty.
                            this.AddRow(ref rows[i]);
                            added++;
                        }
                        else
                        {
                            continue;
                        }
                    }
                }

                // The action buttons become usable once rows exist, even if no page ends up
                // listed.
                btnEditable.Enabled = true;
                btnReset.Enabled = true;
                btnInit.Enabled = true;
                btnSave.Enabled = true;
            }

            // show form
            if (this.lbxParSetNodes.Items.Count == 0)
            {
                // No page survived the filters, so a warning is shown and the method returns
                // before any edit handlers are attached.
                TalmeroMessageBox.Show(StringTable.Wn(), StringTable.WO(), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            // Items.Clear left no selection, so selecting entry 0 raises SelectedIndexChanged and
            // its handler shows page 0. AddRow leaves every page hidden until then.
            this.lbxParSetNodes.SelectedIndex = 0;  
            this.lbxParSetNodes.Enabled = true;

            // Handlers are attached only after all controls exist, because AttachEditHandlers
            // walks rows and uses each row's valueControl.
            this.AttachEditHandlers();
        }

        /// <summary>
        /// fileType, set by LoadFile, picks the writer. saveAs is passed through unchanged: true
        /// from btnSave and false from btnInit.
        /// </summary>
        private void SaveFile(bool saveAs)
        {
            switch (fileType)
            {
                case SlotIndex.One:
                    this.SaveTalmeroFile(saveAs);
                    break;
                case SlotIndex.Two:
                    this.SaveAkfFile(saveAs);
                    break;
                case SlotIndex.Three:
                    this.SaveMcgFile(saveAs);
                    break;
            }
        }
        /// <summary>
        /// Save to MPS file:
        /// Store data, update a few non-apparent-to-user file characteristics.
        /// Actually the file with all the other data (mainly tag field) is successfully read then updated and re-written.
        /// </summary>
        /// <param name="saveAs"></param>
        private void SaveTalmeroFile(bool saveAs)
        {
            TalmeroMPS mps = new TalmeroMPS();

            // transfer actual (edited) data item sets to reference 
            for (int i = 0; i < rows.Length; i++)
            {
                // Copies each row's edited data into its loaded reference and puts the edited
                // parameter into the set at the same position. This relies on rows having been
                // built one-to-one from parameterSet.parameter. Changed flags and reset buttons
                // are not recomputed here; that happens the next time ShowRowValue runs for a row.
                rows[i].original.parData = rows[i].edited.parData;    // need it because...
                this.parameterSet.parameter[i] = rows[i].edited;        // ...mps file object references actual data
            }
            // Serial numbers and load mode are taken from the bottom panel. The load mode is
            // stored as the combo box index.
            parameterSet.paramFile.serialNumbers = txbSerialNumbers.Text;
            parameterSet.paramFile.loadMode = (uint)cbxLoadMode.SelectedIndex;

            // The path remembered at load is handed to the writer together with the saveAs flag.
            mps.Save(currentFilePath, saveAs, parameterSet);
        }

        /// <summary>
        /// Save to AKF file
        /// </summary>
        /// <param name="saveAs"></param>
        private void SaveAkfFile(bool saveAs)
        {
            // Same transfer as in SaveTalmeroFile, for PD16 data. The writer is the reader object
            // kept from loading.
            for (int i = 0; i < rows.Length; i++)
            {
                rows[i].original.parData = rows[i].edited.parData;    // need it because...
                this.parameterSet.parameter[i] = rows[i].edited;        // ...file object references actual data
            }
            parameterSet.paramFile.serialNumbers = txbSerialNumbers.Text;
            parameterSet.paramFile.loadMode = (uint)cbxLoadMode.SelectedIndex;

            // do save
            akfFile.SaveParameterFile(currentFilePath, saveAs, parameterSet, null, false);
        }

        /// <summary>
        /// Save to MCG file
        /// </summary>
        /// <param name="saveAs"></param>
        private void SaveMcgFile(bool saveAs)
        {
            // Same transfer for PD32 data, written through the mcgFile object kept from loading.
            for (int i = 0; i < rows.Length; i++)
            {
                rows[i].original.parData = rows[i].edited.parData;    // need it because...
                this.parameterSet.parameter[i] = rows[i].edited;        // ...file object references actual data
            }
            parameterSet.paramFile.serialNumbers = txbSerialNumbers.Text;
            parameterSet.paramFile.loadMode = (uint)cbxLoadMode.SelectedIndex;

            // do save
            mcgFile.SaveParameterFile(currentFilePath, saveAs, parameterSet, null);
        }

        /// <summary>
        /// Creates the page panel for group grp and adds the group name to the list box. Every page
        /// goes into the same cell, column 1 row 0 of palTable, so the pages overlay each other and
        /// ShowGroup keeps only one visible.
        /// </summary>
        private void AddGroup(int grp, string name)
        {
            // create new page panel containing majorly spoken a parameter group
            groupPanels[grp] = new System.Windows.Forms.TableLayoutPanel
            {
                Dock = DockStyle.Fill,
                AutoScroll = true,
                RowCount = 1,
                ColumnCount = 5
            };
            this.palTable.Controls.Add(this.groupPanels[grp], 1, 0);
            this.groupPanels[grp].Margin = new System.Windows.Forms.Padding(0, 0, 15, 0);
            // The five columns match the row layout in AddRow: address 40 px, name 60 % and value
            // 40 % of the remaining width, unit 53 px, reset button 20 px.
            this.groupPanels[grp].ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 40F));
            this.groupPanels[grp].ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 60F));
            this.groupPanels[grp].ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 40F));
            this.groupPanels[grp].ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 53F));
            this.groupPanels[grp].ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 20F));

            // Hovering the empty panel area moves focus to the panel unless a text box is being
            // edited.
            this.groupPanels[grp].MouseHover += new EventHandler(OnPanelMouseHover);
            this.lbxParSetNodes.Items.Add(name);
        }

        /// <summary>
        /// Drops page grp when it received no rows. grp is decremented through ref so the next
        /// AddGroup reuses the same slot and group number, which keeps page indexes and list
        /// positions aligned.
        /// </summary>
        private void RemoveGroup(ref int grp)
        {
            Logger2.Debug(string.Format(StringTable.Wo(), grp));
            if (grp > -1)
            {
                this.palTable.Controls.Remove(this.groupPanels[grp]);
                this.groupPanels[grp] = null;
                grp = grp - 1;

                // The last list entry belongs to this page, because only the most recently added
                // group is ever removed.
                this.lbxParSetNodes.Items.RemoveAt(this.lbxParSetNodes.Items.Count - 1);
            }
        }

        /// <summary>
        /// Hides every page and shows page grp. grp is the list box index, which equals the group
        /// number. The loop below only logs the name of the first row found on that page.
        /// </summary>
        private void ShowGroup(int grp)
        {
            // make page visible
            for (int i = 0; i < groupPanels.Length; i++)
            {
                if (groupPanels[i] != null)
                    groupPanels[i].Visible = false;
            }
            groupPanels[grp].Visible = true;

            for (int i = 0; i < rows.Length; i++)
            {
                if (rows[i] != null && rows[i].original != null && rows[i].groupIndex == grp)
                {
                    Logger2.Debug(StringTable.Va() + rows[i].original.parData.Name);
                    return;
                }
            }
        }

        private void lbxParSetNodes_SelectedIndexChanged(object sender, EventArgs e)
        {
            this.ShowGroup(lbxParSetNodes.SelectedIndex);
        }

        /// <summary>
        /// Creates the five controls of one parameter row, places them on the row's page and shows
        /// the current value. The value control's type follows ControlElement. Editable controls
        /// start disabled, and AttachEditHandlers enables them according to write permission.
        /// </summary>
        private void AddRow(ref EditRow yp)
        {
            string showAs = StringTable.StringSlot016();

            // set row
            int row = groupPanels[yp.groupIndex].RowCount - 1;

            // element 0: address
            yp.addressLabel = new Label();
            // The address text depends on the file kind; for PD32 the module and the address are
            // joined with a separator. The new row goes to index RowCount - 1: a page starts with
            // RowCount 1, so its first row is 0, and RowCount is raised after each add.
            switch (parameterSet.paramType)
            {
                case ParamType.PT_TALMERO:
                    yp.addressLabel.Text = yp.original.parData.ParAddr.ToString(StringTable.ng());
                    break;
                case ParamType.PT_PD16:
                    yp.addressLabel.Text = yp.original.parData.ParAddr.ToString(StringTable.Pb());
                    break;
                case ParamType.PT_PD32:
                    yp.addressLabel.Text = yp.original.parPD16_32.parMod.ToString(StringTable.Pb()) + StringTable.Fs() + yp.original.parData.ParAddr.ToString(StringTable.Pb());
                    break;
            }
            yp.addressLabel.TextAlign = ContentAlignment.MiddleLeft;
            yp.addressLabel.Dock = DockStyle.Fill;
            yp.addressLabel.Margin = new Padding(0);
            // Each label's hover handler moves focus to the label unless a text box is being
            // edited.
            yp.addressLabel.MouseHover += new EventHandler(OnLabelMouseHover);

            // element 1: labeltext
            yp.nameLabel = new Label();
            yp.nameLabel.Text = yp.original.parData.Name;
            yp.nameLabel.TextAlign = ContentAlignment.MiddleLeft;
            yp.nameLabel.Dock = DockStyle.Fill;
            yp.nameLabel.MouseHover += new EventHandler(OnLabelMouseHover);

            // element 1,5: unit
            yp.unitLabel = new Label();
            yp.unitLabel.Text = yp.original.parData.Unit;
            yp.unitLabel.TextAlign = ContentAlignment.MiddleLeft;
            yp.unitLabel.Dock = DockStyle.Fill;
            yp.unitLabel.MouseHover += new EventHandler(OnLabelMouseHover);

            // element 2: control: label, textbox, checkbox, button, combo     
            switch (yp.original.parData.ControlElement)
            {
                // Display-only rows use a read-only TextBox. Numeric kinds are right-aligned and
                // other types left-aligned.
                case CElement.Label:
                case CElement.ColorIndicator:
                    TextBox lblCtrl = new TextBox();
                    lblCtrl.Dock = DockStyle.Fill;
                    lblCtrl.ReadOnly = true;
                    lblCtrl.MouseHover += new EventHandler(OnTextBoxMouseHover);

                    if (yp.original.parData.DataType == DType.U32 ||
                        yp.original.parData.DataType == DType.I32 ||
                        yp.original.parData.DataType == DType.F32 ||
                        yp.original.parData.DataType == DType.Time ||
                        yp.original.parData.DataType == DType.Hex32 ||
                        yp.original.parData.DataType == DType.Bin32)
                    {
                        lblCtrl.TextAlign = HorizontalAlignment.Right;
                    }
                    else
                    {
                        lblCtrl.TextAlign = HorizontalAlignment.Left;
                    }
                    yp.valueControl = lblCtrl;
                    break;
                case CElement.TextBox:
                    TextBox txtCtrl = new TextBox();
                    // Tag carries ParIdx. Every handler converts it back with (int)Tag to index
                    // rows.
                    txtCtrl.Enabled = false;
                    txtCtrl.Dock = DockStyle.Fill;
                    txtCtrl.Tag = yp.original.parData.ParIdx;
                    txtCtrl.MouseHover += new EventHandler(OnTextBoxMouseHover);
                    if (yp.original.parData.DataType == DType.U32 ||
                        yp.original.parData.DataType == DType.I32 ||
                        yp.original.parData.DataType == DType.F32 ||
                        yp.original.parData.DataType == DType.Time ||
                        yp.original.parData.DataType == DType.Hex32 ||
                        yp.original.parData.DataType == DType.Bin32)
                    {
                        txtCtrl.TextAlign = HorizontalAlignment.Right;
                    }
                    else
                    {
                        txtCtrl.TextAlign = HorizontalAlignment.Left;
                    }
                    yp.valueControl = txtCtrl;
                    break;
                // Items are added in the same order as the list that maps them back. ShowRowValue
                // uses IndexOf in EnumValues or FindIndex in pd16Enums, and
                // OnComboBoxSelectionChangeCommitted indexes the same lists, so item order must
                // match those lists.
                case CElement.DropDownList:
                    ComboBox cbxCtrl = new ComboBox();
                    cbxCtrl.Enabled = false;
                    cbxCtrl.Dock = DockStyle.Fill;
                    cbxCtrl.DropDownStyle = ComboBoxStyle.DropDownList;
                    // Owner drawing of the items is done in OnComboBoxDrawItem.
                    cbxCtrl.DrawMode = DrawMode.OwnerDrawFixed;
                    cbxCtrl.FlatStyle = FlatStyle.Standard;
                    switch (parameterSet.paramType)
                    {
                        case ParamType.PT_TALMERO:
                            // For TALMERO files each enum value is an index into the file's shared
                            // enumNames list.
                            foreach (uint enm in yp.original.parData.EnumValues)
                            {
                                int ii = (int)enm;
                                cbxCtrl.Items.Add(enumNames[ii]);
                            }
                            break;
                        case ParamType.PT_PD16:
                        case ParamType.PT_PD32:
                            // PD16 and PD32 rows carry their own enum list, holding the display
                            // text and device index of each entry.
                            foreach (var e in yp.original.parPD16_32.pd16Enums)
                            {
                                cbxCtrl.Items.Add(e.enumStr);
                            }
                            break;
                    }
                    cbxCtrl.Tag = yp.original.parData.ParIdx;
                    cbxCtrl.MouseHover += new EventHandler(OnComboBoxMouseHover);
                    yp.valueControl = cbxCtrl;
                    break;
                case CElement.CheckBox:
                    CheckBox cckCtrl = new CheckBox();
                    cckCtrl.Enabled = false;
                    cckCtrl.Dock = DockStyle.Fill;
                    cckCtrl.Tag = yp.original.parData.ParIdx;
                    // Shown in button appearance with matching background colours, so that
                    // OnCheckBoxPaint can draw the box and the tick itself.
                    cckCtrl.Appearance = Appearance.Button;
                    cckCtrl.TextAlign = ContentAlignment.MiddleRight;
                    cckCtrl.FlatStyle = FlatStyle.Flat;
                    cckCtrl.FlatAppearance.BorderSize = 0;
                    // override standard behaviour of having gray check box background and light-blue hover background 
                    cckCtrl.FlatAppearance.MouseOverBackColor = SystemColors.Control;
                    cckCtrl.FlatAppearance.MouseDownBackColor = SystemColors.Control;
                    cckCtrl.FlatAppearance.CheckedBackColor = SystemColors.Control;
                    cckCtrl.AutoSize = false;
                    cckCtrl.BackColor = SystemColors.Control;
                    cckCtrl.MouseHover += new EventHandler(OnCheckBoxMouseHover);
                    cckCtrl.Paint += new PaintEventHandler(OnCheckBoxPaint);
                    yp.valueControl = cckCtrl;
                    break;
                // Button rows show the parameter name and stay disabled; AttachEditHandlers skips
                // them.
                case CElement.Button:
                    Button btnCtrl = new Button();
                    btnCtrl.Enabled = false;
                    btnCtrl.Dock = DockStyle.Fill;
                    btnCtrl.Text = yp.original.parData.Name;
                    btnCtrl.Tag = yp.original.parData.ParIdx;
                    btnCtrl.BackColor = Color.White;
                    btnCtrl.FlatStyle = FlatStyle.Standard;
                    btnCtrl.MouseHover += new EventHandler(OnButtonMouseHover);
                    yp.valueControl = btnCtrl;
                    break;
            }

            // element 3: reset button 
            Button ini = new Button();
            // Per-row reset button, using the same font and caption source as the main reset
            // button. It stays hidden until ShowRowValue finds the value changed. Its Tag is
            // ParIdx, which btnRowReset_Click uses to reset this row.
            ini.Font = new System.Drawing.Font(StringTable.WP(), 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 2);
            ini.Location = new Point(558, 3);
            ini.Size = new Size(20, 20);
            ini.Tag = yp.original.parData.ParIdx;
            ini.Text = StringTable.Wp();
            ini.UseVisualStyleBackColor = true;
            ini.Click += new EventHandler(btnRowReset_Click);
            ini.Visible = false;
            yp.resetButton = ini;

            // The tooltip text for the address and name labels is built per file kind. Each row
            // has its own ToolTip with a five-second display time.
            switch (parameterSet.paramType)
            {
                case ParamType.PT_TALMERO:
                    showAs = BuildTalmeroInfo(yp.original);
                    break;
                case ParamType.PT_PD16:
                    showAs = BuildAkfInfo(yp.original);
                    break;
                case ParamType.PT_PD32:
                    showAs = BuildMcgInfo(yp.original);
                    break;
                default:
                    showAs = StringTable.StringSlot016();
                    break;
            }

            // bind tooltip with labels
            ToolTip tt = new ToolTip
            {
                AutoPopDelay = 5000,
                InitialDelay = 0,
                ReshowDelay = 0,
                ShowAlways = true
            };
            tt.SetToolTip(yp.addressLabel, showAs);
            tt.SetToolTip(yp.nameLabel, showAs);
            yp.rowToolTip = tt;

            // Fills the value control and sets the changed flag and the reset button before the
            // controls are placed.
            this.ShowRowValue(ref yp);

            // add to related page as process of inner group iteration
            this.groupPanels[yp.groupIndex].Visible = false;
            // The page is hidden while rows are added; ShowGroup makes the selected one visible.
            this.groupPanels[yp.groupIndex].Controls.Add(yp.addressLabel, 0, row);
            this.groupPanels[yp.groupIndex].Controls.Add(yp.nameLabel, 1, row);
            this.groupPanels[yp.groupIndex].Controls.Add(yp.valueControl, 2, row);
            this.groupPanels[yp.groupIndex].Controls.Add(yp.unitLabel, 3, row);
            this.groupPanels[yp.groupIndex].Controls.Add(yp.resetButton, 4, row);
            // Every row is 28 px high. Raising RowCount gives the next AddRow call its row index.
            this.groupPanels[yp.groupIndex].RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 28F));
            this.groupPanels[yp.groupIndex].RowCount++;
        }

        /// <summary>
        /// Builds the TALMERO tooltip: parameter index, data type, limits for text-box rows in the
        /// type's own representation, and whether the value is saved to NVM. Float limits are
        /// formatted with the parameter's decimal digits. An unknown data type shows a warning and
        /// returns only the index line.
        /// </summary>
        private string BuildTalmeroInfo(Parameter parData)
        {
            string acc = StringTable.UU() + parData.parData.ParIdx.ToString() + Environment.NewLine;

            switch (parData.parData.DataType)
            {
                case DType.U32:
                case DType.Time:
                case DType.Hex32:
                case DType.Bin32:
                    acc += StringTable.Uu() + parData.parData.DataType.ToString() + Environment.NewLine;
                    // Limits are listed only for text-box rows, the only control here that takes a
                    // typed value.
                    if (parData.parData.ControlElement == CElement.TextBox)
                    {
                        acc += StringTable.Uv() + parData.parData.MinValueU32.ToString() + parData.parData.Unit + Environment.NewLine;
                        acc += StringTable.UW() + parData.parData.MaxValueU32.ToString() + parData.parData.Unit + Environment.NewLine;
                    }
                    // Every TALMERO branch ends with whether the value is saved to NVM.
                    acc += StringTable.Uw() + (parData.parData.SaveToNVM ? StringTable.Ux() : StringTable.UX());
                    break;
                case DType.I32:
                    acc += StringTable.Uu() + parData.parData.DataType.ToString() + Environment.NewLine;
                    if (parData.parData.ControlElement == CElement.TextBox)
                    {
                        acc += StringTable.Uv() + parData.parData.MinValueI32.ToString() + parData.parData.Unit + Environment.NewLine;
                        acc += StringTable.UW() + parData.parData.MaxValueI32.ToString() + parData.parData.Unit + Environment.NewLine;
                    }
                    acc += StringTable.Uw() + (parData.parData.SaveToNVM ? StringTable.Ux() : StringTable.UX());
                    break;
                case DType.F32:
                    acc += StringTable.Uu() + parData.parData.DataType.ToString() + Environment.NewLine;
                    if (parData.parData.ControlElement == CElement.TextBox)
                    {
                        acc += StringTable.Uv() + NumberFormatter.FormatSingleDigits(parData.parData.MinValueF32, parData.parData.DecimalDigits) + parData.parData.Unit + Environment.NewLine;
                        acc += StringTable.UW() + NumberFormatter.FormatSingleDigits(parData.parData.MaxValueF32, parData.parData.DecimalDigits) + parData.parData.Unit + Environment.NewLine;
                    }
                    acc += StringTable.Uw() + (parData.parData.SaveToNVM ? StringTable.Ux() : StringTable.UX());
                    break;
                case DType.Bool:
                    acc += StringTable.Uu() + parData.parData.DataType.ToString() + Environment.NewLine;
                    acc += StringTable.Uw() + (parData.parData.SaveToNVM ? StringTable.Ux() : StringTable.UX());
                    break;
                case DType.Enum:
                    acc += StringTable.Uu() + parData.parData.DataType.ToString() + Environment.NewLine;
                    acc += StringTable.Uw() + (parData.parData.SaveToNVM ? StringTable.Ux() : StringTable.UX());
                    break;
                case DType.String:
                    acc += StringTable.Uu() + parData.parData.DataType.ToString() + Environment.NewLine;
                    if (parData.parData.ControlElement == CElement.TextBox)
                    {
                        acc += StringTable.Uy() + MaxTextBytes.ToString() + StringTable.UZ() + Environment.NewLine;
                    }
                    acc += StringTable.Uw() + (parData.parData.SaveToNVM ? StringTable.Ux() : StringTable.UX());
                    break;
                default:
                    TalmeroMessageBox.Show(StringTable.Uz(), StringTable.el(), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    break;
            }

            return acc;
        }

        /// <summary>
        /// Builds the PD16 tooltip. It holds the help text when present, the data type, device
        /// limits for text-box rows, and offset and factor only when they differ from 0 and 1. It
        /// ends with the device's property string and the raw digits. Limits, offset and factor
        /// come from the device description looked up by ParAddr, not from the parameter itself.
        /// </summary>
        private string BuildAkfInfo(Parameter parData)
        {
            string acc = StringTable.StringSlot016();

            if (parData.parPD16_32.help.Length > 0)
            { acc += parData.parPD16_32.help + Environment.NewLine; }

            // The lookup is by ParAddr, and the result is read unconditionally below, so each
            // listed parameter is expected to exist in the device description.
            AkfReader.AkfParSet par = akfFile.Device.GetParameter(parData.parData.ParAddr);

            switch (parData.parData.DataType)
            {
                case DType.U32:
                case DType.I32:
                case DType.F32:
                    acc += StringTable.Uu() + parData.parData.DataType.ToString() + Environment.NewLine;
                    if (parData.parData.ControlElement == CElement.TextBox)
                    {
                        acc += StringTable.Uv() + par.minValue.ToString() + Environment.NewLine;
                        acc += StringTable.UW() + par.maxValue.ToString() + Environment.NewLine;
                    }
                    break;
                case DType.Enum:
                    acc += StringTable.Uu() + parData.parData.DataType.ToString() + Environment.NewLine;
                    break;
                case DType.String:
                    acc += StringTable.Uu() + parData.parData.DataType.ToString() + Environment.NewLine;
                    break;
                default:
                    TalmeroMessageBox.Show(StringTable.Uz(), StringTable.el(), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    break;
            }

            if (par.offset != 0)
            {
                acc += StringTable.VK() + par.offset.ToString() + Environment.NewLine;
            }

            // The factor is printed with a format and culture taken from the string table,
            // independent of the user's own culture.
            if (par.factor != 1)
            {
                acc += StringTable.Vk() + par.factor.ToString(StringTable.WQ(), CultureInfo.GetCultureInfo(StringTable.fL())) + Environment.NewLine;
            }

            acc += StringTable.Vl() + akfFile.Device.GetPropertyString(parData.parData.ParAddr) + Environment.NewLine;

            acc += StringTable.VM() + parData.parPD16_32.digits.ToString() + Environment.NewLine;

            return acc;
        }

        /// <summary>
        /// Same content as BuildAkfInfo, for PD32 files; the device description and the property
        /// string are looked up by parPD16_32.id.
        /// </summary>
        private string BuildMcgInfo(Parameter parData)
        {
            string acc = StringTable.StringSlot016();

            if (parData.parPD16_32.help.Length > 0)
            { acc += parData.parPD16_32.help + Environment.NewLine; }

            // Keyed by the PD32 id rather than the address, and read unconditionally below, so the
            // id is expected to exist in the device description.
            McgFileReader.McgParSet par = mcgFile.Device.GetParameter(parData.parPD16_32.id);

            switch (parData.parData.DataType)
            {
                case DType.U32:
                case DType.I32:
                case DType.F32:
                    acc += StringTable.Uu() + parData.parData.DataType.ToString() + Environment.NewLine;
                    if (parData.parData.ControlElement == CElement.TextBox)
                    {
                        acc += StringTable.Uv() + par.minValue.ToString() + Environment.NewLine;
                        acc += StringTable.UW() + par.maxValue.ToString() + Environment.NewLine;
                    }
                    break;
                case DType.Enum:
                    acc += StringTable.Uu() + parData.parData.DataType.ToString() + Environment.NewLine;
                    break;
                case DType.String:
                    acc += StringTable.Uu() + parData.parData.DataType.ToString() + Environment.NewLine;
                    break;
                default:
                    TalmeroMessageBox.Show(StringTable.Uz(), StringTable.el(), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    break;
            }

            if (par.offset != 0)
            {
                acc += StringTable.VK() + par.offset.ToString() + Environment.NewLine;
            }

            if (par.factor != 1)
            {
                acc += StringTable.Vk() + par.factor.ToString(StringTable.WQ(), CultureInfo.GetCultureInfo(StringTable.fL())) + Environment.NewLine;
            }

            acc += StringTable.Vl() + mcgFile.Device.GetPropertyString(parData.parPD16_32.id) + Environment.NewLine;

            acc += StringTable.VM() + parData.parPD16_32.digits.ToString() + Environment.NewLine;

            return acc;
        }

        /// <summary>
        /// While no text box is being edited, hovering a control moves keyboard focus to it.
        /// </summary>
        private void OnPanelMouseHover(object sender, EventArgs e)
        {
            if (!editing)
            {
                ((System.Windows.Forms.TableLayoutPanel)sender).Focus();
            }
        }

        private void OnLabelMouseHover(object sender, EventArgs e)
        {
            if (!editing)
            {
                ((System.Windows.Forms.Label)sender).Focus();
            }
        }

        /// <summary>
        /// Focuses the text box's parent rather than the text box, because focusing the text box
        /// would raise Enter and switch on editing without a click.
        /// </summary>
        private void OnTextBoxMouseHover(object sender, EventArgs e)
        {
            if (!editing)
            {
                ((TextBox)sender).Parent.Focus();
            }
        }

        /// <summary>
        /// Combo boxes only log on hover and do not take focus.
        /// </summary>
        private void OnComboBoxMouseHover(object sender, EventArgs e)
        {
            Logger2.Debug(StringTable.Wq());
        }

        private void OnCheckBoxMouseHover(object sender, EventArgs e)
        {
            if (!editing)
            {
                ((System.Windows.Forms.CheckBox)sender).Focus();
            }
        }

        private void OnButtonMouseHover(object sender, EventArgs e)
        {
            if (!editing)
            {
                ((System.Windows.Forms.Button)sender).Focus();
            }
        }

        /// <summary>
        /// Enables and wires the value controls of all viewable rows. Text boxes, drop-down lists
        /// and check boxes get their edit handlers and are enabled only with write permission;
        /// otherwise they are disabled. Label and Button rows are skipped, so buttons stay
        /// disabled. Finally the serial number and load mode highlight handlers are attached again.
        /// </summary>
        private void AttachEditHandlers()
        {
            for (int i = 0; i < rows.Length ; i++)
            {
                if (Form_ApplicationSetting.UserLevelViewPermission(rows[i].original.parData.AccessRights))
                {
                    if (rows[i].valueControl != null)
                    {
                        CElement ce = rows[i].original.parData.ControlElement;

                        if (ce == CElement.Label)
                            continue;
                        else if (ce == CElement.Button)
                            continue;
                        else if (ce == CElement.TextBox)
                        {
                            if (!Form_ApplicationSetting.UserLevelWritePermission(rows[i].original.parData.AccessRights))
                            {
                                rows[i].valueControl.Enabled = false;
                                continue;
                            }
                            rows[i].valueControl.Enter += new EventHandler(OnTextBoxEnter);
                            rows[i].valueControl.MouseUp += new MouseEventHandler(OnTextBoxMouseUp);
                            rows[i].valueControl.Leave += new EventHandler(OnTextBoxLeave);
                            rows[i].valueControl.KeyDown += new KeyEventHandler(OnTextBoxKeyDown);
                            rows[i].valueControl.TextChanged += new EventHandler(OnTextBoxTextChanged);
                            rows[i].valueControl.Enabled = true;
                            continue;
                        }
                        else if (ce == CElement.DropDownList)
                        {
                            // AddRow creates a ComboBox for every DropDownList row, so the cast is
                            // expected to succeed.
                            ComboBox cbx = rows[i].valueControl as ComboBox;
                            if (!Form_ApplicationSetting.UserLevelWritePermission(rows[i].original.parData.AccessRights))
                            {
                                cbx.Enabled = false;
                                continue;
                            }
                            // SelectionChangeCommitted fires on user selection only, not on the
                            // SelectedIndex assignments in ShowRowValue, so displaying a value
                            // does not feed back as an edit.
                            cbx.DropDown += new EventHandler(OnComboBoxDropDown);
                            cbx.MouseWheel += new MouseEventHandler(OnComboBoxMouseWheel);
                            cbx.SelectionChangeCommitted += new EventHandler(OnComboBoxSelectionChangeCommitted); // User triggered event
                            cbx.DrawItem += new DrawItemEventHandler(OnComboBoxDrawItem);
                            cbx.Enabled = true;
                            continue;
                        }
                        else if (ce == CElement.CheckBox)
                        {
                            if (!Form_ApplicationSetting.UserLevelWritePermission(rows[i].original.parData.AccessRights))
                            {
                                rows[i].valueControl.Enabled = false;
                                continue;
                            }
                            // MouseClick reads the new Checked state into the edited copy.
                            rows[i].valueControl.MouseClick += new MouseEventHandler(OnCheckBoxMouseClick);
                            rows[i].valueControl.Enabled = true;
                        }
                    }
                }
            }

            // Both handlers compare their field with the loaded value and colour it yellow when
            // the two differ.
            txbSerialNumbers.TextChanged += new EventHandler(txbSerialNumbers_TextChanged);
            cbxLoadMode.SelectedIndexChanged += new EventHandler(cbxLoadMode_SelectedIndexChanged);
        }

        // write value of changed input field
        private void ApplyEditedValue(ref EditRow yp)
        {
            // Normalises the edited value and redraws the row. For TALMERO files, numeric values
            // are clamped to the parameter's limits. For PD16 and PD32, the value text is
            // converted into device digits, which ShowRowValue then decodes for display. Other
            // data types are only redrawn.
            DType dType = yp.edited.parData.DataType;
            switch (dType)
            {
                case DType.U32:
                case DType.Hex32:
                case DType.Bin32:
                    // Only TALMERO values are clamped here. PD16 and PD32 values are converted to
                    // device digits, and the display is then derived from those digits.
                    switch (yp.original.paramType)
                    {
                        case ParamType.PT_TALMERO:
                            // Example: with MinValueU32 = 10 and MaxValueU32 = 100, an entered 250
                            // becomes 100 and an entered 3 becomes 10.
                            if (yp.edited.parData.ValueU32 > yp.edited.parData.MaxValueU32)
                            {
                                yp.edited.parData.ValueU32 = yp.edited.parData.MaxValueU32;
                            }
                            else if (yp.edited.parData.ValueU32 < yp.edited.parData.MinValueU32)
                            {
                                yp.edited.parData.ValueU32 = yp.edited.parData.MinValueU32;
                            }
                            break;
                        case ParamType.PT_PD16:
                            // The value reaches the device converter as text, and the digits come
                            // back through out into the edited copy.
                            akfFile.Device.Value2Digits(yp.edited.parData.ParAddr, yp.edited.parData.ValueU32.ToString(), out yp.edited.parPD16_32.digits);
                            break;
                        case ParamType.PT_PD32:
                            mcgFile.Device.Value2Digits(yp.edited.parPD16_32.id, yp.edited.parData.ValueU32.ToString(), out yp.edited.parPD16_32.digits);
                            break;
                    }
                    break;
                case DType.I32:
                    switch (yp.original.paramType)
                    {
                        case ParamType.PT_TALMERO:
                            if (yp.edited.parData.ValueI32 > yp.edited.parData.MaxValueI32)
                            {
                                yp.edited.parData.ValueI32 = yp.edited.parData.MaxValueI32;
                            }
                            else if (yp.edited.parData.ValueI32 < yp.edited.parData.MinValueI32)
                            {
                                yp.edited.parData.ValueI32 = yp.edited.parData.MinValueI32;
                            }
                            break;
                        case ParamType.PT_PD16:
                            akfFile.Device.Value2Digits(yp.edited.parData.ParAddr, yp.edited.parData.ValueI32.ToString(), out yp.edited.parPD16_32.digits);
                            break;
                        case ParamType.PT_PD32:
                            mcgFile.Device.Value2Digits(yp.edited.parPD16_32.id, yp.edited.parData.ValueI32.ToString(), out yp.edited.parPD16_32.digits);
                            break;
                    }
                    break;
                case DType.F32:
                    switch (yp.original.paramType)
                    {
                        case ParamType.PT_TALMERO:
                            if (yp.edited.parData.ValueF32 > yp.edited.parData.MaxValueF32)
                            {
                                yp.edited.parData.ValueF32 = yp.edited.parData.MaxValueF32;
                            }
                            else if (yp.edited.parData.ValueF32 < yp.edited.parData.MinValueF32)
                            {
                                yp.edited.parData.ValueF32 = yp.edited.parData.MinValueF32;
                            }
                            break;
                        case ParamType.PT_PD16:
                            // ValueF32.ToString uses the current culture, so the decimal separator
                            // handed to Value2Digits follows the system settings.
                            akfFile.Device.Value2Digits(yp.edited.parData.ParAddr, yp.edited.parData.ValueF32.ToString(), out yp.edited.parPD16_32.digits);
                            break;
                        case ParamType.PT_PD32:
                            mcgFile.Device.Value2Digits(yp.edited.parPD16_32.id, yp.edited.parData.ValueF32.ToString(), out yp.edited.parPD16_32.digits);
                            break;
                    }
                    break;
            }
            // Redraws from the normalised value and recomputes changed and the reset button.
            this.ShowRowValue(ref yp);
        }

        // in case changed value is not accepted for some reason we need a way to get back actual data item values
        private void ResetRow(ref EditRow yp)
        {
            // Copies the loaded value of the row's data type back into edited and then runs
            // ApplyEditedValue. That recomputes PD16 and PD32 digits from the restored value and
            // refreshes the control and the reset button.
            switch (yp.edited.parData.DataType)
            {
                case DType.U32:
                case DType.Time:
                case DType.Hex32:
                case DType.Bin32:
                    yp.edited.parData.ValueU32 = yp.original.parData.ValueU32;
                    break;
                case DType.I32:
                    yp.edited.parData.ValueI32 = yp.original.parData.ValueI32;
                    break;
                case DType.F32:
                    yp.edited.parData.ValueF32 = yp.original.parData.ValueF32;
                    break;
                case DType.Bool:
                    yp.edited.parData.ValueBool = yp.original.parData.ValueBool;
                    break;
                case DType.Enum:
                    yp.edited.parData.ValueEnum = yp.original.parData.ValueEnum;
                    break;
                case DType.String:
                    yp.edited.parData.ValueString = yp.original.parData.ValueString;
                    break;
            }
            this.ApplyEditedValue(ref yp);
        }

        // write value to control that was read by initial file open or save routine
        private void ShowRowValue(ref EditRow yp)
        {
            // Writes the edited value to the row's control and sets changed. TALMERO values go
            // through NumberFormatter, PD16 and PD32 numbers are decoded from the stored digits,
            // and PD enums are found by device index. changed compares the typed value fields of
            // edited and original, not the digits.
            string formatted = StringTable.StringSlot016();
            uint enm;
            switch (yp.edited.parData.DataType)
            {
                case DType.U32:
                case DType.Hex32:
                case DType.Bin32:
                    // The display text depends on the file type. TALMERO is formatted from the
                    // value, while PD16 and PD32 are decoded from the digits.
                    switch (parameterSet.paramType)
                    {
                        case ParamType.PT_TALMERO:
                            formatted = NumberFormatter.FormatParameterSet(yp.edited.parData, enumNames, out enm);
                            break;
                        case ParamType.PT_PD16:
                            double valU32;
                            akfFile.Device.Digits2Value(yp.edited.parData.ParAddr, yp.edited.parPD16_32.digits, out valU32, out formatted);
                            break;
                        case ParamType.PT_PD32:
                            mcgFile.Device.Digits2Value(yp.edited.parPD16_32.id, yp.edited.parPD16_32.digits, out valU32, out formatted);
                            break;
                    }
                    // changed controls the row's reset button at the end of this method.
                    yp.changed = yp.edited.parData.ValueU32 == yp.original.parData.ValueU32 ? false : true;
                    break;
                case DType.Time:
                    switch (parameterSet.paramType)
                    {
                        case ParamType.PT_TALMERO:
                            formatted = NumberFormatter.FormatParameterSet(yp.edited.parData, enumNames, out enm);
                            break;
                        case ParamType.PT_PD16:
                        case ParamType.PT_PD32:
                            // For PD16 and PD32 files, Time values are not formatted: a warning is
                            // shown and formatted keeps its initial value.
                            TalmeroMessageBox.Show(StringTable.Uz(), StringTable.VQ(), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            break;
                    }
                    yp.changed = yp.edited.parData.ValueU32 == yp.original.parData.ValueU32 ? false : true;
                    break;
                case DType.I32:
                    switch (parameterSet.paramType)
                    {
                        case ParamType.PT_TALMERO:
                            formatted = NumberFormatter.FormatParameterSet(yp.edited.parData, enumNames, out enm);
                            break;
                        case ParamType.PT_PD16:
                            double valI32;
                            akfFile.Device.Digits2Value(yp.edited.parData.ParAddr, yp.edited.parPD16_32.digits, out valI32, out formatted);
                            break;
                        case ParamType.PT_PD32:
                            mcgFile.Device.Digits2Value(yp.edited.parPD16_32.id, yp.edited.parPD16_32.digits, out valI32, out formatted);
                            break;
                    }
                    yp.changed = yp.edited.parData.ValueI32 == yp.original.parData.ValueI32 ? false : true;
                    break;
                case DType.F32:
                    switch (parameterSet.paramType)
                    {
                        case ParamType.PT_TALMERO:
                            formatted = NumberFormatter.FormatParameterSet(yp.edited.parData, enumNames, out enm);
                            break;
                        case ParamType.PT_PD16:
                            double valF32;
                            akfFile.Device.Digits2Value(yp.edited.parData.ParAddr, yp.edited.parPD16_32.digits, out valF32, out formatted);
                            break;
                        case ParamType.PT_PD32:
                            mcgFile.Device.Digits2Value(yp.edited.parPD16_32.id, yp.edited.parPD16_32.digits, out valF32, out formatted);
                            break;
                    }
                    // The float comparison is exact, so any stored difference, however small,
                    // counts as a change.
                    yp.changed = yp.edited.parData.ValueF32 == yp.original.parData.ValueF32 ? false : true;
                    break;
                case DType.String:
                    formatted = NumberFormatter.FormatParameterSet(yp.edited.parData, enumNames, out enm);
                    yp.changed = yp.edited.parData.ValueString == yp.original.parData.ValueString ? false : true;
                    break;
                case DType.Bool:
                    switch (parameterSet.paramType)
                    {
                        case ParamType.PT_TALMERO:
                            formatted = NumberFormatter.FormatParameterSet(yp.edited.parData, enumNames, out enm);
                            break;
                        case ParamType.PT_PD16:
                        case ParamType.PT_PD32:
                        TalmeroMessageBox.Show(StringTable.Uz(), StringTable.VQ(), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            break;
                    }
                    yp.changed = yp.edited.parData.ValueBool == yp.original.parData.ValueBool ? false : true;
                    break;
                case DType.Enum:
                    switch (parameterSet.paramType)
                    {
                        case ParamType.PT_TALMERO:
                            formatted = NumberFormatter.FormatParameterSet(yp.edited.parData, enumNames, out enm);
                            yp.changed = yp.edited.parData.ValueEnum == yp.original.parData.ValueEnum ? false : true;
                            break;
                        case ParamType.PT_PD16:
                        case ParamType.PT_PD32:
                            // The display text is the entry whose device index matches ValueEnum.
                            // With no match, formatted keeps its initial value.
                            foreach (var e in yp.edited.parPD16_32.pd16Enums)
                            {
                                if (e.enumIdx == yp.edited.parData.ValueEnum)
                                {
                                    formatted = e.enumStr;
                                    break;
                                }
                            }
                            yp.changed = yp.edited.parData.ValueEnum == yp.original.parData.ValueEnum ? false : true;
                            break;
                    }
                    break;
                case DType.GroupHeadline:
                    break;
                default:
                    TalmeroMessageBox.Show(StringTable.Uz(), StringTable.VQ(), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    break;
            }

            // Pushes the result into the control according to its kind. Button rows and any other
            // kind are left unchanged.
            switch (yp.edited.parData.ControlElement)
            {
                case CElement.Label:
                    yp.valueControl.Text = formatted;
                    break;
                case CElement.TextBox:
                    yp.valueControl.Text = formatted;
                    break;
                case CElement.DropDownList:
                    switch (parameterSet.paramType)
                    {
                        // SelectedIndex becomes the position of ValueEnum in EnumValues. A value
                        // missing from the list gives -1, which clears the selection.
                        case ParamType.PT_TALMERO:
                            (yp.valueControl as ComboBox).SelectedIndex = yp.edited.parData.EnumValues.IndexOf(yp.edited.parData.ValueEnum);
                            break;
                        case ParamType.PT_PD16:
                        case ParamType.PT_PD32:
                            // SelectedIndex becomes the position in pd16Enums of the entry whose
                            // device index matches, which is the order the items were added in.
                            var en = (int)yp.edited.parData.ValueEnum;
                            (yp.valueControl as ComboBox).SelectedIndex = yp.edited.parPD16_32.pd16Enums.FindIndex(e => e.enumIdx == en);
                            break;
                    }
                    break;
                case CElement.CheckBox:
                    (yp.valueControl as CheckBox).Checked = yp.edited.parData.ValueBool;
                    break;
                case CElement.ColorIndicator:
                    // Red, green and blue come from the three low bytes, starting at the least
                    // significant. Example: ValueU32 = 0x00336699 gives red 0x99 = 153, green 0x66
                    // = 102, blue 0x33 = 51; the top byte is ignored.
                    int rValue = ((int)yp.edited.parData.ValueU32 & 0x000000FF);
                    int gValue = ((int)yp.edited.parData.ValueU32 & 0x0000FF00) >> 8;
                    int bValue = ((int)yp.edited.parData.ValueU32 & 0x00FF0000) >> 16;
                    yp.valueControl.BackColor = Color.FromArgb(rValue, gValue, bValue);
                    break;
                default:
                    break;
            }

            // The reset button shows exactly when the value differs from the loaded one.
            yp.resetButton.Visible = yp.changed;
        }

        /// <summary>
        /// Marks the row focused and sets editing, so the hover handlers leave focus alone while
        /// the user types.
        /// </summary>
        private void OnTextBoxEnter(object sender, EventArgs e)
        {
            Logger2.Debug(StringTable.WR());

            int idx = (int)((TextBox)sender).Tag;
            rows[idx].focusState = FocusState.True;
            editing = true;
        }

        /// <summary>
        /// The first click into the box selects the whole text, so typing replaces it. Later clicks
        /// place the caret normally. A selection the user already made by dragging is kept.
        /// </summary>
        private void OnTextBoxMouseUp(object sender, MouseEventArgs e)
        {
            Logger2.Debug(StringTable.Wr());

            int idx = (int)((TextBox)sender).Tag;
            if (rows[idx].focusState != FocusState.True_DoNotSelectAll && ((TextBox)rows[idx].valueControl).SelectionLength == 0)
            {
                ((TextBox)rows[idx].valueControl).SelectAll();
            }
            rows[idx].focusState = FocusState.True_DoNotSelectAll;
        }

        /// <summary>
        /// Leaving the box ends editing and redisplays the stored value, so text not confirmed with
        /// Enter is discarded. The orange edit colour and the selection are cleared.
        /// </summary>
        private void OnTextBoxLeave(object sender, EventArgs e)
        {
            Logger2.Debug(StringTable.WS());

            int idx = (int)((TextBox)sender).Tag;
            rows[idx].focusState = FocusState.False;
            editing = false;

            // discard invalid input changes prior to show displayed value
            ShowRowValue(ref rows[idx]);
                        
            // show same look & feel like focus set by user click
            rows[idx].valueControl.BackColor = SystemColors.Window;

            ((TextBox)rows[idx].valueControl).Select(0, 0);
        }

        /// <summary>
        /// Enter parses the text for the row's data type into edited, then ApplyEditedValue clamps
        /// or converts it and redraws. Escape only drops focus, which runs OnTextBoxLeave and
        /// restores the stored value. Any other key marks the box orange as being edited.
        /// </summary>
        private void OnTextBoxKeyDown(object sender, KeyEventArgs e)
        {
            Logger2.Debug(StringTable.Ws());

            int idx = (int)((TextBox)sender).Tag;
            switch (e.KeyCode)
            {
                case Keys.Enter:
                    // A substitution from the string table is applied to the text before the
                    // numeric parses, which use the invariant culture.
                    string newVal = rows[idx].valueControl.Text.Replace(StringTable.StringSlot133(), StringTable.StringSlot069());
                    switch (rows[idx].edited.parData.DataType)
                    {
                        case DType.U32:
                        case DType.Time:
                            try
                            {
                                // The value is parsed with the invariant culture; a time is given
                                // in seconds, the unit of its limits. A failed parse
                                // leaves the stored value unchanged, and the redisplay then shows
                                // the old value.
                                if (uint.TryParse(newVal, NumberStyles.Any, CultureInfo.InvariantCulture, out uint value))
                                {
                                    rows[idx].edited.parData.ValueU32 = value;
                                }
                            }
                            catch
                            {
                                // ignored
                            }
                            break;
                        case DType.Hex32:
                            // Hex input is parsed in base 16, so "FF" gives 255. Invalid input
                            // throws, the exception is swallowed and the old value stays.
                            try                {
                                rows[idx].edited.parData.ValueU32 = Convert.ToUInt32(newVal, 16);
                            }
                            catch
                            {
                                // ignored
                            }
                            break;
                        case DType.Bin32:
                            try
                            {
                                // Binary input is parsed in base 2, so "101" gives 5. Invalid
                                // input leaves the value as it was.
                                rows[idx].edited.parData.ValueU32 = Convert.ToUInt32(newVal, 2);
                            }
                            catch
                            {
                                // ignored
                            }
                            break;
                        case DType.I32:
                            try
                            {
                                if (int.TryParse(newVal, NumberStyles.Any, CultureInfo.InvariantCulture, out int value))
                                {
                                    rows[idx].edited.parData.ValueI32 = value;
                                }
                            }
                            catch
                            {
                                // ignored
                            }
                            break;
                        case DType.F32:
                            try
                            {
                                float flp;
                                if (float.TryParse(newVal, NumberStyles.Any, CultureInfo.InvariantCulture, out flp))
                                {
                                    rows[idx].edited.parData.ValueF32 = flp;
                                }
                            }
                            catch
                            {
                                // ignored
                            }
                            break;
                        case DType.String:
                            // Strings take the raw text without the substitution.
                            // OnTextBoxTextChanged has already limited their byte length.
                            rows[idx].edited.parData.ValueString = rows[idx].valueControl.Text;
                            break;
                    }
                    // Shown at once; ApplyEditedValue then recomputes changed and hides the button
                    // again if the confirmed value equals the loaded one.
                    rows[idx].resetButton.Visible = true;

                    ApplyEditedValue(ref rows[idx]);

                    // Clearing ActiveControl takes focus from the box, which runs OnTextBoxLeave
                    // and redisplays the value just stored.
                    this.ActiveControl = null; // close TextBox
                    e.Handled = e.SuppressKeyPress = true;  // prevent waiting sound
                    break;
                case Keys.Escape:
                    this.ActiveControl = null; // close TextBox, ESC is practically the same as clicking on another spot on the panel
                    e.Handled = e.SuppressKeyPress = true;  // prevent waiting sound
                    break;
                default:
                    rows[idx].valueControl.BackColor = Color.Orange; // focused in edit mode background color
                    break;
            }
        }

        /// <summary>
        /// Keeps every wired text box, numeric or not, within MaxTextBytes of UTF-8. Example: 39
        /// ASCII characters plus one two-byte character make 41 bytes, so the text reverts to
        /// lastText and the caret goes one place before where it was.
        /// </summary>
        private void OnTextBoxTextChanged(object sender, EventArgs e)
        {
            Logger2.Debug(StringTable.WT());

            int idx = (int)((TextBox)sender).Tag;

            if (this.ToUtf8(rows[idx].valueControl.Text).Length > MaxTextBytes)
            {
                int pos = ((TextBox)rows[idx].valueControl).SelectionStart;
                rows[idx].valueControl.Text = rows[idx].lastText;
                ((TextBox)rows[idx].valueControl).Select(pos - 1, 0);
            }
            // After a revert, the restored text is stored again, so lastText holds the last
            // accepted content for the next check.
            rows[idx].lastText = rows[idx].valueControl.Text;
        }


        /// <summary>
        /// Marks the row focused while the list is open; the commit handler sets it back to False.
        /// </summary>
        private void OnComboBoxDropDown(object sender, EventArgs e)
        {
            int idx = (int)(sender as ComboBox).Tag;
            rows[idx].focusState = FocusState.True;
        }

        // on mouse wheel rotation we rotate the items
        // if the drop down is displayed, paint them, if not, prevent them from getting clicked, is worst case the value might get changed (wheel down on entry first in list)
        private void OnComboBoxMouseWheel(object sender, MouseEventArgs e)
        {
            // MouseWheel arrives as HandledMouseEventArgs, so setting Handled stops the closed
            // combo box from acting on the wheel.
            if (!((ComboBox)sender).DroppedDown)
            {
                ((System.Windows.Forms.HandledMouseEventArgs)e).Handled = true;
            }
        }

        /// <summary>
        /// Maps the chosen item back to an enum value, the inverse of the index lookup in
        /// ShowRowValue. TALMERO takes the EnumValues entry at the selected position; PD16 and PD32
        /// take the device index of the pd16Enums entry.
        /// </summary>
        private void OnComboBoxSelectionChangeCommitted(object sender, EventArgs e)
        {
            int idx = (int)((ComboBox)sender).Tag;

            switch (parameterSet.paramType)
            {
                case ParamType.PT_TALMERO:
                    rows[idx].edited.parData.ValueEnum = rows[idx].edited.parData.EnumValues[((ComboBox)rows[idx].valueControl).SelectedIndex];
                    break;
                case ParamType.PT_PD16:
                case ParamType.PT_PD32:
                    rows[idx].edited.parData.ValueEnum = (uint)rows[idx].edited.parPD16_32.pd16Enums[((ComboBox)rows[idx].valueControl).SelectedIndex].enumIdx;
                    break;
            }

            ApplyEditedValue(ref rows[idx]);
            rows[idx].focusState = FocusState.False;
        }

        /// <summary>
        /// Draws one item. Items without focus get their background painted; the focused item gets
        /// black text on the background already there. The focus rectangle is drawn before the
        /// index check, so it is drawn even when the index is out of range.
        /// </summary>
        private void OnComboBoxDrawItem(object sender, DrawItemEventArgs e)
        {
            System.Windows.Forms.ComboBox cb = (System.Windows.Forms.ComboBox)sender;
            Color foreColor = e.ForeColor;

            // any attempt to isolate focus or selected to just paint background as we like it fails after the ComboBox has got the focus inside this app ... so cannot use it
            if ((e.State & DrawItemState.Focus) != DrawItemState.Focus)
            {
                e.DrawBackground();
            }
            else
            {
                foreColor = Color.Black;
            }

            e.DrawFocusRectangle();

            int ndx = e.Index;
            // An index of -1 is passed when the edit area is drawn with nothing selected, so no
            // text is drawn then.
            if (ndx < 0 || ndx >= cb.Items.Count) return;

            object item = cb.Items[ndx];
            string itemtext = (item == null) ? StringTable.uA() : item.ToString();

            using (SolidBrush b = new SolidBrush(foreColor))
            {
                e.Graphics.TextRenderingHint = TextRenderingHint.ClearTypeGridFit;
                e.Graphics.DrawString(itemtext, e.Font, b, e.Bounds);
            }
        }

        /// <summary>
        /// The click has already toggled Checked when MouseClick fires, so the new state is copied
        /// into edited and applied.
        /// </summary>
        private void OnCheckBoxMouseClick(object sender, MouseEventArgs e)
        {
            int idx = (int)((CheckBox)sender).Tag;
            rows[idx].edited.parData.ValueBool = ((CheckBox)rows[idx].valueControl).Checked;
            ApplyEditedValue(ref rows[idx]);
        }

        private void OnCheckBoxPaint(object sender, PaintEventArgs e)
        {
            CheckBox cb = (CheckBox)sender;
            
            // Shift checkbox indicating box to left edge (for alignment with other controls)
            Point startPoint = new Point(cb.ClientRectangle.Left, cb.ClientRectangle.Top);
            // Dimension checkbox indicating box rectangle as its part of text label height, ot visually hmmm... "correct" size 
            Rectangle rect = new Rectangle(startPoint, new Size(15, 15));

            // Draws a 15 x 15 box at the top-left corner: white when enabled, the control colour
            // when disabled. When checked it gets a tick glyph in a string-table font, and it
            // always gets a black border.
            Brush brsh = new SolidBrush(SystemColors.Control);
            // Fill the rectangle according to Enabled property
            e.Graphics.FillRectangle((cb.Enabled) ? Brushes.White : brsh, rect);
            // Draw the check box indicator inside the check box rectangle
            if (cb.Checked)
            {
                using (Font txtfnt = new Font(StringTable.ua(), 12.0f))
                {
                    e.Graphics.DrawString(StringTable.uB(), txtfnt, Brushes.Black, rect);
                }
            }
            // Draw a border around the check box rectangle
            e.Graphics.DrawRectangle(Pens.Black, rect);
        }

        #region helper
        /// <summary>
        /// Used only to measure the UTF-8 byte length of text against MaxTextBytes.
        /// </summary>
        private byte[] ToUtf8(string s)
        {
            UTF8Encoding enc = new UTF8Encoding();
            return enc.GetBytes(s);
        }
        #endregion

        /// <summary>
        /// Only the last editor to close saves its bounds and window state, under the same key the
        /// constructor reads them from.
        /// </summary>
        private void Form_ParameterSetEdit_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (instanceCount > 0)
                instanceCount--;

            if (instanceCount == 0)
                Settings.Bounds(WndType.Custom, StringTable.StringSlot269(), DesktopBounds, this.WindowState);

            Logger2.Info(StringTable.Wt() + Text);
        }

        /// <summary>
        /// Loads another file into this window; on success the new data and pages replace the
        /// current ones.
        /// </summary>
        private void btnLoadFile_Click(object sender, EventArgs e)
        {
            Logger2.Info(StringTable.WU());
            SelectAndLoadFile();
        }

        // clicking reset button sets related data item to loaded value again, and updates corresponding control on ui
        private void btnRowReset_Click(object sender, EventArgs e)
        {
            // Resets one row to its loaded value. The Tag is the ParIdx used as the index into
            // rows.
            int idx = (int)((Button)sender).Tag;

            ResetRow(ref rows[idx]);
        }

        /// <summary>
        /// Restores every row that has been placed on a page, then the serial numbers and the load
        /// mode. Assigning those two fields raises their highlight handlers, which clear the yellow
        /// marking once they are attached.
        /// </summary>
        private void btnReset_Click(object sender, EventArgs e)
        {
            // restore initially loaded data
            for (int i = 0; i < rows.Length; i++)
            {
                // Rows never placed on a page have no reset button or controls, so they are
                // skipped.
                if (rows[i].resetButton != null)
                {
                    ResetRow(ref rows[i]);
                }
            }
            this.txbSerialNumbers.Text = parameterSet.paramFile.serialNumbers;
            this.cbxLoadMode.SelectedIndex = (int)parameterSet.paramFile.loadMode;
        }

        /// <summary>
        /// Switches between all rows and only editable rows by rebuilding every page, then tries to
        /// keep the selected group. The index is restored by position, so after filtering it can
        /// point at a different group. An index past the end falls back to 0.
        /// </summary>
        private void btnEditable_Click(object sender, EventArgs e)
        {
            this.btnEditable.Text = this.btnEditable.Checked ? StringTable.WM() : StringTable.Wl();

            int sel = this.lbxParSetNodes.SelectedIndex;
            this.BuildGroups();
            if (this.lbxParSetNodes.Items.Count > 0)
            {
                if (sel < 0 || sel >= this.lbxParSetNodes.Items.Count)
                    sel = 0;
                this.lbxParSetNodes.SelectedIndex = sel;
            }
        }

        /// <summary>
        /// Writes to the loaded file with saveAs false. The button is shown only at user level
        /// UL_D.
        /// </summary>
        private void btnInit_Click(object sender, EventArgs e)
        {
            this.SaveFile(false);
        }

        /// <summary>
        /// Writes with saveAs true; the writer for the loaded format receives the flag.
        /// </summary>
        private void btnSave_Click(object sender, EventArgs e)
        {
            this.SaveFile(true);
        }

        private void txbSerialNumbers_TextChanged(object sender, EventArgs e)
        {
            // Yellow marks serial numbers that differ from the loaded ones. CompareTo uses the
            // current culture's string comparison.
            if (txbSerialNumbers.Text.CompareTo(parameterSet.paramFile.serialNumbers) == 0)
                txbSerialNumbers.BackColor = SystemColors.Window;
            else
                txbSerialNumbers.BackColor = Color.Yellow;
        }

        private void cbxLoadMode_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The int index and the uint load mode are both widened to long for the comparison, so
            // -1 (no selection) never matches and shows yellow.
            if (cbxLoadMode.SelectedIndex == parameterSet.paramFile.loadMode)
                cbxLoadMode.BackColor = SystemColors.Window;
            else
                cbxLoadMode.BackColor = Color.Yellow;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.GroupBox grpFileName;
        private System.Windows.Forms.TableLayoutPanel tableLayoutMain;
        private System.Windows.Forms.GroupBox grpSetValue;
        private System.Windows.Forms.TableLayoutPanel tableLayoutBottom;
        private System.Windows.Forms.Button btnInit;
        private System.Windows.Forms.Button btnSave;
        /// <summary>
        /// Serial number and load mode panel. It is hidden by default, and ShowFileData shows it
        /// only for TALMERO files at UL_D.
        /// </summary>
        private System.Windows.Forms.TableLayoutPanel palDevSetLeft;
        private System.Windows.Forms.Label lblSerialNumbers;
        private System.Windows.Forms.Label lblLoadMode;
        private System.Windows.Forms.TableLayoutPanel palFileName;
        private System.Windows.Forms.Button btnLoadFile;
        private System.Windows.Forms.Label lblFilePath;
        private System.Windows.Forms.Button btnReset;
        /// <summary>
        /// Check box in button appearance; when checked, BuildGroups lists only editable rows.
        /// </summary>
        private System.Windows.Forms.CheckBox btnEditable;
        /// <summary>
        /// Two columns: the group list on the left, widened to 200 px in the constructor, and the
        /// page cell on the right, where AddGroup stacks all pages.
        /// </summary>
        private System.Windows.Forms.TableLayoutPanel palTable;
        private System.Windows.Forms.ListBox lbxParSetNodes;
        private System.Windows.Forms.ComboBox cbxLoadMode;
        private System.Windows.Forms.TextBox txbSerialNumbers;

        /// <summary>
        /// Designer layout. A three-row main table holds the file bar (load button, file name,
        /// filter toggle, reset all), then the group list with the page area, then the bottom panel
        /// with the serial and load mode fields and the init and save buttons. ShowFileData
        /// replaces the bottom row height set here.
        /// </summary>
        private void InitializeComponent()
        {
            this.grpFileName = new System.Windows.Forms.GroupBox();
            this.palFileName = new System.Windows.Forms.TableLayoutPanel();
            this.btnLoadFile = new System.Windows.Forms.Button();
            this.lblFilePath = new System.Windows.Forms.Label();
            this.btnReset = new System.Windows.Forms.Button();
            this.btnEditable = new System.Windows.Forms.CheckBox();
            this.tableLayoutMain = new System.Windows.Forms.TableLayoutPanel();
            this.palTable = new System.Windows.Forms.TableLayoutPanel();
            this.lbxParSetNodes = new System.Windows.Forms.ListBox();
            this.grpSetValue = new System.Windows.Forms.GroupBox();
            this.tableLayoutBottom = new System.Windows.Forms.TableLayoutPanel();
            this.palDevSetLeft = new System.Windows.Forms.TableLayoutPanel();
            this.cbxLoadMode = new System.Windows.Forms.ComboBox();
            this.txbSerialNumbers = new System.Windows.Forms.TextBox();
            this.lblSerialNumbers = new System.Windows.Forms.Label();
            this.lblLoadMode = new System.Windows.Forms.Label();
            this.btnInit = new System.Windows.Forms.Button();
            this.btnSave = new System.Windows.Forms.Button();
            this.grpFileName.SuspendLayout();
            this.palFileName.SuspendLayout();
            this.tableLayoutMain.SuspendLayout();
            this.palTable.SuspendLayout();
            this.grpSetValue.SuspendLayout();
            this.tableLayoutBottom.SuspendLayout();
            this.palDevSetLeft.SuspendLayout();
            this.SuspendLayout();
            // 
            // grpFileName
            // 
            this.grpFileName.Controls.Add(this.palFileName);
            this.grpFileName.Dock = System.Windows.Forms.DockStyle.Fill;
            this.grpFileName.Location = new System.Drawing.Point(3, 0);
            this.grpFileName.Margin = new System.Windows.Forms.Padding(3, 0, 3, 3);
            this.grpFileName.Name = StringTable.Wu();
            this.grpFileName.Padding = new System.Windows.Forms.Padding(2, 0, 2, 2);
            this.grpFileName.Size = new System.Drawing.Size(678, 57);
            this.grpFileName.TabIndex = 4;
            this.grpFileName.TabStop = false;
            // 
            // palFileName
            // 
            this.palFileName.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.palFileName.ColumnCount = 4;
            this.palFileName.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 140F));
            this.palFileName.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.palFileName.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 140F));
            this.palFileName.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 41F));
            this.palFileName.Controls.Add(this.btnLoadFile, 0, 0);
            this.palFileName.Controls.Add(this.lblFilePath, 1, 0);
            this.palFileName.Controls.Add(this.btnReset, 3, 0);
            this.palFileName.Controls.Add(this.btnEditable, 2, 0);
            this.palFileName.Location = new System.Drawing.Point(2, 7);
            this.palFileName.Margin = new System.Windows.Forms.Padding(0);
            this.palFileName.Name = StringTable.of();
            this.palFileName.RowCount = 1;
            this.palFileName.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.palFileName.Size = new System.Drawing.Size(674, 42);
            this.palFileName.TabIndex = 5;
            // 
            // btnLoadFile
            // 
            this.btnLoadFile.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.btnLoadFile.Location = new System.Drawing.Point(3, 3);
            this.btnLoadFile.Name = StringTable.WV();
            this.btnLoadFile.Size = new System.Drawing.Size(134, 36);
            this.btnLoadFile.TabIndex = 0;
            this.btnLoadFile.Text = StringTable.Og();
            this.btnLoadFile.UseVisualStyleBackColor = true;
            this.btnLoadFile.Click += new System.EventHandler(this.btnLoadFile_Click);
            // 
            // lblFilePath
            // 
            this.lblFilePath.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.lblFilePath.AutoSize = true;
            this.lblFilePath.Location = new System.Drawing.Point(143, 14);
            this.lblFilePath.Name = StringTable.Wv();
            this.lblFilePath.Size = new System.Drawing.Size(347, 13);
            this.lblFilePath.TabIndex = 1;
            // 
            // btnReset
            // 
            this.btnReset.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.btnReset.Font = new System.Drawing.Font(StringTable.WP(), 10F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 2);
            this.btnReset.Location = new System.Drawing.Point(636, 3);
            this.btnReset.Name = StringTable.WW();
            this.btnReset.Size = new System.Drawing.Size(35, 36);
            this.btnReset.TabIndex = 2;
            this.btnReset.Text = StringTable.Wp();
            this.btnReset.UseVisualStyleBackColor = true;
            this.btnReset.Click += new System.EventHandler(this.btnReset_Click);
            // 
            // btnEditable
            // 
            this.btnEditable.Appearance = System.Windows.Forms.Appearance.Button;
            this.btnEditable.AutoSize = true;
            this.btnEditable.Dock = System.Windows.Forms.DockStyle.Fill;
            this.btnEditable.Location = new System.Drawing.Point(496, 3);
            this.btnEditable.Name = StringTable.Ww();
            this.btnEditable.Size = new System.Drawing.Size(134, 36);
            this.btnEditable.TabIndex = 3;
            this.btnEditable.Text = StringTable.WX();
            this.btnEditable.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.btnEditable.UseVisualStyleBackColor = true;
            this.btnEditable.Click += new System.EventHandler(this.btnEditable_Click);
            // 
            // tableLayoutMain
            // 
            this.tableLayoutMain.ColumnCount = 1;
            this.tableLayoutMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutMain.Controls.Add(this.palTable, 0, 1);
            this.tableLayoutMain.Controls.Add(this.grpFileName, 0, 0);
            this.tableLayoutMain.Controls.Add(this.grpSetValue, 0, 2);
            this.tableLayoutMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutMain.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutMain.Name = StringTable.StringSlot003();
            this.tableLayoutMain.RowCount = 3;
            this.tableLayoutMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 60F));
            this.tableLayoutMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 80F));
            this.tableLayoutMain.Size = new System.Drawing.Size(684, 411);
            this.tableLayoutMain.TabIndex = 5;
            // 
            // palTable
            // 
            this.palTable.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.palTable.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.palTable.ColumnCount = 2;
            this.palTable.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 140F));
            this.palTable.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.palTable.Controls.Add(this.lbxParSetNodes, 0, 0);
            this.palTable.Location = new System.Drawing.Point(5, 65);
            this.palTable.Margin = new System.Windows.Forms.Padding(5);
            this.palTable.Name = StringTable.Wx();
            this.palTable.RowCount = 1;
            this.palTable.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.palTable.Size = new System.Drawing.Size(674, 261);
            this.palTable.TabIndex = 6;
            this.palTable.TabStop = true;
            // 
            // lbxParSetNodes
            // 
            this.lbxParSetNodes.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lbxParSetNodes.FormattingEnabled = true;
            this.lbxParSetNodes.Location = new System.Drawing.Point(3, 3);
            this.lbxParSetNodes.Name = StringTable.WY();
            this.lbxParSetNodes.Size = new System.Drawing.Size(134, 255);
            this.lbxParSetNodes.TabIndex = 1;
            this.lbxParSetNodes.SelectedIndexChanged += new System.EventHandler(this.lbxParSetNodes_SelectedIndexChanged);
            // 
            // grpSetValue
            // 
            this.grpSetValue.Controls.Add(this.tableLayoutBottom);
            this.grpSetValue.Dock = System.Windows.Forms.DockStyle.Fill;
            this.grpSetValue.Location = new System.Drawing.Point(3, 334);
            this.grpSetValue.Name = StringTable.hg();
            this.grpSetValue.Size = new System.Drawing.Size(678, 74);
            this.grpSetValue.TabIndex = 5;
            this.grpSetValue.TabStop = false;
            // 
            // tableLayoutBottom
            // 
            this.tableLayoutBottom.ColumnCount = 3;
            this.tableLayoutBottom.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutBottom.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 25F));
            this.tableLayoutBottom.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 25F));
            this.tableLayoutBottom.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.tableLayoutBottom.Controls.Add(this.palDevSetLeft, 0, 0);
            this.tableLayoutBottom.Controls.Add(this.btnInit, 1, 0);
            this.tableLayoutBottom.Controls.Add(this.btnSave, 2, 0);
            this.tableLayoutBottom.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutBottom.Location = new System.Drawing.Point(3, 16);
            this.tableLayoutBottom.Name = StringTable.Wy();
            this.tableLayoutBottom.RowCount = 1;
            this.tableLayoutBottom.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutBottom.Size = new System.Drawing.Size(672, 55);
            this.tableLayoutBottom.TabIndex = 0;
            // 
            // palDevSetLeft
            // 
            this.palDevSetLeft.ColumnCount = 2;
            this.palDevSetLeft.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.palDevSetLeft.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.palDevSetLeft.Controls.Add(this.cbxLoadMode, 1, 1);
            this.palDevSetLeft.Controls.Add(this.txbSerialNumbers, 1, 0);
            this.palDevSetLeft.Controls.Add(this.lblSerialNumbers, 0, 0);
            this.palDevSetLeft.Controls.Add(this.lblLoadMode, 0, 1);
            this.palDevSetLeft.Dock = System.Windows.Forms.DockStyle.Fill;
            this.palDevSetLeft.Location = new System.Drawing.Point(3, 3);
            this.palDevSetLeft.Name = StringTable.WZ();
            this.palDevSetLeft.RowCount = 2;
            this.palDevSetLeft.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.palDevSetLeft.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.palDevSetLeft.Size = new System.Drawing.Size(330, 49);
            this.palDevSetLeft.TabIndex = 1;
            this.palDevSetLeft.Visible = false;
            // 
            // cbxLoadMode
            // 
            this.cbxLoadMode.Anchor = System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.cbxLoadMode.FormattingEnabled = true;
            this.cbxLoadMode.Items.AddRange(new object[] {
            StringTable.FN(),
            StringTable.Fn()});
            this.cbxLoadMode.Location = new System.Drawing.Point(168, 27);
            this.cbxLoadMode.Name = StringTable.Wz();
            this.cbxLoadMode.Size = new System.Drawing.Size(159, 21);
            this.cbxLoadMode.TabIndex = 10;
            this.cbxLoadMode.SelectedIndexChanged += new System.EventHandler(this.cbxLoadMode_SelectedIndexChanged);
            // 
            // txbSerialNumbers
            // 
            this.txbSerialNumbers.Anchor = System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.txbSerialNumbers.Location = new System.Drawing.Point(168, 3);
            this.txbSerialNumbers.Name = StringTable.op();
            this.txbSerialNumbers.Size = new System.Drawing.Size(159, 20);
            this.txbSerialNumbers.TabIndex = 9;
            this.txbSerialNumbers.TextChanged += new System.EventHandler(this.txbSerialNumbers_TextChanged);
            // 
            // lblSerialNumbers
            // 
            this.lblSerialNumbers.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.lblSerialNumbers.AutoSize = true;
            this.lblSerialNumbers.Location = new System.Drawing.Point(3, 0);
            this.lblSerialNumbers.Name = StringTable.wA();
            this.lblSerialNumbers.Size = new System.Drawing.Size(159, 24);
            this.lblSerialNumbers.TabIndex = 5;
            this.lblSerialNumbers.Text = StringTable.wa();
            this.lblSerialNumbers.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // lblLoadMode
            // 
            this.lblLoadMode.Anchor = System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.lblLoadMode.AutoSize = true;
            this.lblLoadMode.Location = new System.Drawing.Point(3, 30);
            this.lblLoadMode.Name = StringTable.wB();
            this.lblLoadMode.Size = new System.Drawing.Size(159, 13);
            this.lblLoadMode.TabIndex = 8;
            this.lblLoadMode.Text = StringTable.wb();
            this.lblLoadMode.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // btnInit
            // 
            this.btnInit.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.btnInit.Location = new System.Drawing.Point(339, 14);
            this.btnInit.Name = StringTable.wC();
            this.btnInit.Size = new System.Drawing.Size(162, 27);
            this.btnInit.TabIndex = 0;
            this.btnInit.Text = StringTable.wc();
            this.btnInit.UseVisualStyleBackColor = true;
            this.btnInit.Visible = false;
            this.btnInit.Click += new System.EventHandler(this.btnInit_Click);
            // 
            // btnSave
            // 
            this.btnSave.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.btnSave.Location = new System.Drawing.Point(507, 14);
            this.btnSave.Name = StringTable.wD();
            this.btnSave.Size = new System.Drawing.Size(162, 27);
            this.btnSave.TabIndex = 0;
            this.btnSave.Text = StringTable.wd();
            this.btnSave.UseVisualStyleBackColor = true;
            this.btnSave.Click += new System.EventHandler(this.btnSave_Click);
            // 
            // Form_ParameterSetEdit
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(684, 411);
            this.Controls.Add(this.tableLayoutMain);
            this.MaximizeBox = false;
            this.Name = StringTable.wE();
            this.ShowIcon = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = StringTable.StringSlot269();
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Form_ParameterSetEdit_FormClosing);
            this.Shown += new System.EventHandler(this.Form_ParameterSetEdit_Shown);
            this.grpFileName.ResumeLayout(false);
            this.palFileName.ResumeLayout(false);
            this.palFileName.PerformLayout();
            this.tableLayoutMain.ResumeLayout(false);
            this.palTable.ResumeLayout(false);
            this.grpSetValue.ResumeLayout(false);
            this.tableLayoutBottom.ResumeLayout(false);
            this.palDevSetLeft.ResumeLayout(false);
            this.palDevSetLeft.PerformLayout();
            this.ResumeLayout(false);

        }
        #endregion

        /// <summary>
        /// Returns the shared count of open editors, so every open editor reports the same value.
        /// </summary>
        public int WndId { get => instanceCount; }
    }
}
