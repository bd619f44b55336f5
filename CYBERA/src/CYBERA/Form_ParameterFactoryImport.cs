/*
 * Runs a dialog that imports default parameter values from a DES-encrypted XML file into the first
 * configured device that uses the TALMERO protocol. The Shown handler picks that device and
 * connects its port. A file chosen in the file dialog is decrypted, checked against the device's
 * name and its importable entries are counted. A WinForms timer drives the state machine held in
 * the field mode: while idle it enables the start button, and during a run it sends one qualifying
 * parameter per tick and then polls for the reply, which ComManager delivers through
 * ParameterFactoryImportRxHandler into a queue. Device ID, RS485 ID and serial number are either
 * typed in or taken from a scanned code, whose keystrokes the form collects and matches against
 * several regular expressions.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.IO;
using System.Xml.Serialization;
using System.Text.RegularExpressions;
using System.Security.Cryptography;
using System.Text;
using System.IO.Ports;

namespace CYBERA
{
    /// <summary>
    /// Implementiert den Dialog zum Import der Parameter-Defaults aus eine Datei in den angeschlossenen TALMERO-CYBERA.
    /// </summary>
    public class Form_ParameterFactoryImport : Form
    {
        /// <summary>
        /// States of the timer-driven import: waitforrequest idles until a start is requested,
        /// startrequest validates the inputs, write sends the next parameter, readresult waits for
        /// its reply and loops back to write, and success and finish restore the idle state;
        /// undefined does nothing, which is where OpenPort leaves the dialog when it finds no
        /// device.
        /// </summary>
        private enum Mode
        {
            undefined,
            waitforrequest,
            startrequest,
            write,
            readresult,
            success,
            finish
        };

        /// <summary>
        /// Settings key under which the window bounds are stored on close and restored on Shown.
        /// </summary>
        private string windowConfigName;
        /// <summary>
        /// Name of the chosen device; CheckFile requires the file's device entry to equal it, and a
        /// scanned device type is compared against it.
        /// </summary>
        private string deviceId;
        /// <summary>
        /// Index into devices.devices of the chosen device, used on every idle tick to read its
        /// connected flag.
        /// </summary>
        private int deviceIdx;
        private string scannedDeviceType;
        /// <summary>
        /// Builds the write requests and decodes their replies for the chosen port and address.
        /// </summary>
        private TalmeroProtocol talmeroProtocol;
        private string deviceCom;
        private byte deviceAdr;
        /// <summary>
        /// Key for remembering the last parameter file, built in OpenPort from port, address and
        /// device name; it stays empty if no device was found.
        /// </summary>
        private string configName;
        private int numberOfParameters;
        private int numberOfImportableParameter;
        private int numberOfSelectedParameter;
        /// <summary>
        /// Target for the progress bar: importable defaults plus checked ID boxes, recomputed by
        /// updateSummary.
        /// </summary>
        private int numberDefaultsToWrite;
        /// <summary>
        /// Re-entry guard for Timer_Tick; a message box shown inside a tick keeps pumping messages,
        /// so further ticks can arrive and must return at once.
        /// </summary>
        private bool isLoading;
        /// <summary>
        /// Set by a key press on a checkbox or by Space on the form; the next CheckedChanged or
        /// button click consumes it and is undone or ignored.
        /// </summary>
        private bool reloadingNeeded;
        /// <summary>
        /// Checkbox state captured in KeyDown, shared by all four checkboxes that use the
        /// reloadingNeeded mechanism.
        /// </summary>
        private bool lastManualCheckState;

        const string LabelSN_MANUAL_INPUT = "Seriennummer (manuell):";
        const string LabelSN_SCANNER_INPUT = "Seriennummer (Scanner):";
        /// <summary>
        /// Parameter addresses whose values come from the text boxes instead of the file; they are
        /// also kept in the Tag of the matching checkbox.
        /// </summary>
        private const int ParAddrRs485Id = 32;
        private const int ParAddrSerialNumber = 33;
        private const int ParAddrDeviceId = 48;
        private Devices devices;
        /// <summary>
        /// Tracks the pause after the last scanner keystroke; when it runs out, the collected code
        /// is parsed.
        /// </summary>
        private readonly TimeoutClass toutLoadCode = new TimeoutClass();
        /// <summary>
        /// Characters collected from key presses in scanner mode; cleared after a successful parse
        /// or a reset.
        /// </summary>
        private string oldCodeInputMan = Localization.StringTable.StringSlot016();
        /// <summary>
        /// Parameters decrypted from the file; ProcessWriteCmds overwrites some of their values in
        /// place before sending them.
        /// </summary>
        private XmlParamData xmlParams = new XmlParamData();
        /// <summary>
        /// Addresses of the checked ID boxes, kept by GroupIdCheckBox_CheckedChanged; a parameter
        /// with one of these addresses is written even when it is not an import default.
        /// </summary>
        private List<int> addressesToWrite = new List<int>();
        private readonly ToolTip toolTip = new ToolTip();
        private readonly Color backColorOk = Color.Lime;
        private readonly Color backColorInfo = Color.Orange;
        private readonly Color backColorError = Color.Red;
        private readonly Color backColorAttention = Color.Orange;
        private readonly Color backColorNormal = SystemColors.Window;
        /// <summary>
        /// True after the last parse matched one of the scanner patterns; the next keystroke clears
        /// it again.
        /// </summary>
        private bool codeInputOk;
        /// <summary>
        /// Timer interval in milliseconds while idle; RW_INTERVAL replaces it during a run so that
        /// the send-and-poll loop advances quickly.
        /// </summary>
        private const int TIMER_INTERVAL = 500;
        private const int RW_INTERVAL = 10;
        private Mode mode = Mode.undefined;
        /// <summary>
        /// Device ID written in the previous run, starting at 0; ModeChangeToWriteOk asks for
        /// confirmation before the same ID is written again.
        /// </summary>
        private uint lastDeviceId;
        /// <summary>
        /// Messages received by ParameterFactoryImportRxHandler, consumed through getNextMessage
        /// when the reply to a write is read.
        /// </summary>
        private Queue<MsgData> msgDataQueue = new Queue<MsgData>();
        /// <summary>
        /// Shared port manager; the port is connected in OpenPort and released when the form
        /// closes.
        /// </summary>
        private readonly ComManager comManager = ComManager.Instance;

        private IContainer components;
        private Button buttonLoad;
        private Timer timer;
        private Label labelParamFile;
        private Button buttonClose;
        private Label labelDeviceCaption;
        private TableLayoutPanel tableLayoutPanelMain;
        private Label labelDevice;
        private Label labelProgress;
        private Label labelParamSummary;
        private ProgressBar progressBar;
        private GroupBox GroupImportTarget;
        private TableLayoutPanel tableLayoutPanelImportTarget;
        private Label labelStatus;
        private CheckBox GroupCheckBox_DeviceId;
        private CheckBox GroupCheckBox_RS485_Address;
        private CheckBox GroupCheckBox_SerialNumber;
        private TextBox TextBox_DeviceId;
        private TextBox TextBox_RS485_ID;
        private TextBox TextBox_SeriernNumber;
        private CheckBox checkboxManualCodeInput;
        private TextBox scannedCode;

        /// <summary>
        /// Konstruktor
        /// </summary>
        public Form_ParameterFactoryImport()
        {
            // The designer code creates the timer already enabled at 50 ms, so ticks can run
            // before Shown; while mode is still undefined they only handle the scanner timeout.
            InitializeComponent();

            windowConfigName = Localization.StringTable.StringSlot1414();

            App.Logger2.Info(Localization.StringTable.StringSlot1415() + Text);

            labelParamFile.Text = Localization.StringTable.StringSlot016();
            labelDevice.Text = Localization.StringTable.StringSlot1416();
            labelParamSummary.Text = Localization.StringTable.StringSlot016();
            labelProgress.Text = Localization.StringTable.StringSlot016();
            // Status bar starts neutral, with no text and the control color.
            SetModeReadWriteInfo(Localization.StringTable.StringSlot016(), SystemColors.Control);

            //presetting
            devices = Devices.Instance;
            talmeroProtocol = new TalmeroProtocol();

            // Stays disabled until an idle tick finds CheckIfStartable true.
            buttonLoad.Enabled = false;

            // The tooltip on the file label shows file details; it stays up for 10 seconds and
            // appears without delay.
            toolTip.AutoPopDelay = 10000;
            toolTip.InitialDelay = 0;
            toolTip.ReshowDelay = 0;
            toolTip.ShowAlways = true;
        }

        /// <summary>
        /// Ist die Scanner-Eingabe aktiv?
        /// </summary>
        /// <returns>Richtig, wenn die manuelle Codeeingabe nicht ausgewählt ist.</returns>
        private bool IsScannerInput()
        {
            return !checkboxManualCodeInput.Checked;
        }

        /// <summary>
        /// Ist die manuelle Codeeingabe aktiv?
        /// </summary>
        /// <returns>Richtig, wenn die manuelle Codeeingabe ausgewählt ist.</returns>
        private bool IsManualInput()
        {
            return checkboxManualCodeInput.Checked;
        }

        /// <summary>
        /// Konfigurliert das Formular nach dem Laden.
        /// </summary>
        /// <param name="sender">Nicht verwendet.</param>
        /// <param name="e">Nicht verwendet.</param>
        private void ParameterFactoryImport_Shown(object sender, EventArgs e)
        {
            // restore window position from last program invocation
            FormWindowState restoreWindowState;
            // Rectangle.Empty means no bounds were saved yet, so the designer's CenterParent
            // position is kept.
            Rectangle r = Settings.Bounds(WndType.Custom, windowConfigName, out restoreWindowState);
            if (r != Rectangle.Empty)
            {
                StartPosition = FormStartPosition.Manual;
                DesktopBounds = r;
            }

            // Each caption embeds the parameter address, formatted with a format string from the
            // string table; the Tag carries the address as an int for
            // GroupIdCheckBox_CheckedChanged.
            GroupCheckBox_DeviceId.Text = Localization.StringTable.StringSlot537() + ParAddrDeviceId.ToString(Localization.StringTable.StringSlot1417()) + Localization.StringTable.StringSlot1418();         // Geräte-ID
            GroupCheckBox_DeviceId.Tag = ParAddrDeviceId;
            // The boxes start unchecked, so checking them here raises CheckedChanged, which adds
            // 48, 32 and 33 to addressesToWrite.
            GroupCheckBox_DeviceId.Checked = true;

            GroupCheckBox_RS485_Address.Text = Localization.StringTable.StringSlot537() + ParAddrRs485Id.ToString(Localization.StringTable.StringSlot1417()) + Localization.StringTable.StringSlot1419();    // RS485-ID
            GroupCheckBox_RS485_Address.Tag = ParAddrRs485Id;
            GroupCheckBox_RS485_Address.Checked = true;

            GroupCheckBox_SerialNumber.Text = Localization.StringTable.StringSlot537() + ParAddrSerialNumber.ToString(Localization.StringTable.StringSlot1417()) + Localization.StringTable.StringSlot1420();             // Serien-Nummer
            GroupCheckBox_SerialNumber.Tag = ParAddrSerialNumber;
            GroupCheckBox_SerialNumber.Checked = true;

            TextBox_DeviceId.Tag = ParAddrDeviceId;
            TextBox_RS485_ID.Tag = ParAddrRs485Id;
            TextBox_SeriernNumber.Tag = ParAddrSerialNumber;
            // Must run before the input-mode toggle below; it sets mode to waitforrequest, or
            // leaves it undefined when no TALMERO device exists.
            OpenPort();
            // Setting true and then false makes CheckStateChanged run even though the box starts
            // unchecked, so scanner mode ends up active with the three ID boxes disabled.
            checkboxManualCodeInput.Checked = true;
            checkboxManualCodeInput.Checked = false; // Refresh input window after restoring window position
        }

        /// <summary>
        /// Aufräumen beim Schließen des Dialoges.
        /// </summary>
        /// <param name="sender">Nicht verwendet.</param>
        /// <param name="e">Nicht verwendet.</param>
        private void ParameterFactoryImport_FormClosed(object sender, FormClosedEventArgs e)
        {
            // A closed dialog is not disposed, and its timer would go on reading devices.devices[0].
            timer.Stop();
            // Unregisters this form's receive handler so that no further messages reach the queue;
            // the queue is then emptied.
            comManager.ReleasePort(deviceCom, ParameterFactoryImportRxHandler);
            msgDataQueue.Clear();

            // save window position for next program invocation
            Settings.Bounds(WndType.Custom, windowConfigName, DesktopBounds, WindowState);

            App.Logger2.Info(Localization.StringTable.StringSlot1421());
        }

        /// <summary>
        /// Öffnet den seriellen Port und ließt die Connection-Info für die Verwendung aus den Konfigurationsdateien.
        /// </summary>
        private void OpenPort()
        {
            // Reset first, so that the file settings key stays empty when no matching device is
            // found.
            configName = string.Empty;
            for (int i = 0; i < devices.devices.Count(); i++)
            {
                // Only the first device with the TALMERO protocol is used; the loop returns right
                // after setting it up.
                if (devices.devices[i].protocolType == PROTOCOL.TALMERO)
                {
                    deviceId = devices.devices[i].name;
                    deviceIdx = i;
                    deviceCom = devices.devices[i].com;
                    deviceAdr = devices.devices[i].adr;
                    // Registers ParameterFactoryImportRxHandler so that replies from the device
                    // end up in msgDataQueue.
                    comManager.ConnectPort(deviceCom, PROTOCOL.TALMERO, ParameterFactoryImportRxHandler, 0, Parity.None);
                    labelDevice.Text = devices.devices[i].desc;
                    // Port, address and device name are joined with a separator from the string
                    // table to form the settings key.
                    configName = string.Join(Localization.StringTable.StringSlot133(), new string[] { deviceCom, deviceAdr.ToString(), deviceId });
                    // Switches from the designer's 50 ms to the 500 ms idle interval.
                    timer.Interval = TIMER_INTERVAL;
                    mode = Mode.waitforrequest;
                    return;
                }
            }
            // Reached only when no TALMERO device exists; mode then stays undefined, so the timer
            // never enables the start button.
            TalmeroMessageBox.Show(Localization.StringTable.StringSlot1422(), Localization.StringTable.StringSlot1423(), MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }

        /// <summary>
        /// Hohlt Importdatei über einen Auswahldialog und liest die Datei aus.
        /// </summary>
        private void LoadFile()
        {
            // The file dialog starts in the folder of the file last used for this device key; a
            // stored file path is cut down to its folder, and a missing folder falls back to
            // Settings.ParameterPath.
            string todayPath = Settings.ParameterFile(configName);
            if (!string.IsNullOrEmpty(todayPath))
            {
                if (Path.HasExtension(todayPath))
                {
                    todayPath = Path.GetDirectoryName(todayPath);
                }
                if (!Directory.Exists(todayPath))
                {
                    todayPath = string.Empty;
                }
            }
            if (string.IsNullOrEmpty(todayPath))
            {
                todayPath = Settings.ParameterPath;
            }
            // Resets the form's DialogResult before the file dialog is shown.
            DialogResult = DialogResult.None;
            OpenFileDialog openFileDialog = new OpenFileDialog
            {
                Filter = Localization.StringTable.StringSlot1424(),   // "xml-Dateien (*.xml)|*.xml"
                Title = Localization.StringTable.StringSlot1425(),    // "Standardparameter importieren"
                InitialDirectory = todayPath
            };

            if (openFileDialog.ShowDialog() == DialogResult.OK)
            {
                string path = openFileDialog.FileName;
                // The path is stored before decryption, so even a file that fails to decrypt sets
                // the starting folder for next time.
                Settings.ParameterFile(configName, path);

                labelParamFile.Text = path;
                // The IV comes from the string table; a null result stands for any exception
                // caught inside DecryptFromFile.
                xmlParams = DecryptFromFile<XmlParamData>(path, Localization.StringTable.StringSlot1167());
                if (xmlParams == null)
                { // Decryption Error
                    TalmeroMessageBox.Show(Localization.StringTable.StringSlot1426(), Localization.StringTable.StringSlot1425(), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    // A file that cannot be decrypted closes the whole dialog, while a file for
                    // the wrong device only triggers a warning in CheckFile.
                    Close();
                }
                else
                {
                    CheckFile();
                }
            }
            // Focus moves to the device ID box even when the file dialog was cancelled.
            TextBox_DeviceId.Focus();
        }

        /// <summary>
        /// Entschlüsselt die XML-Datei mit den Parameter-Defaults.
        /// </summary>
        /// <typeparam name="T">Datentyp der Parameter-Defaults.</typeparam>
        /// <param name="path">Pfad der Importdatei.</param>
        /// <param name="iv">Initialisierungsvektor der Entschlüsselung.</param>
        /// <returns>Die entschlüsselten Daten, bei einem Fehler der Standardwert.</returns>
        private T DecryptFromFile<T>(string path, string iv)
        {
            try
            {
                // Uses DES with an ASCII key from the string table and the passed IV; a key or IV
                // length that DES rejects throws here and ends in the catch.
                ICryptoTransform desdecrypt = new DESCryptoServiceProvider().CreateDecryptor(Encoding.ASCII.GetBytes(Localization.StringTable.StringSlot1181()), Encoding.ASCII.GetBytes(iv));
                using (FileStream fs = File.Open(path, FileMode.Open, FileAccess.Read, FileShare.Read))
                using (CryptoStream cryptostream = new CryptoStream(fs, desdecrypt, CryptoStreamMode.Read))
                {
                    XmlSerializer s = new XmlSerializer(typeof(T));
                    // The CryptoStream decrypts the file bytes while the serializer reads them;
                    // reading and stream disposal both sit inside the try, so errors from either
                    // are caught.
                    return (T)s.Deserialize(cryptostream);
                }
            }
            catch (Exception e)
            {
                App.Logger2.Error(Localization.StringTable.StringSlot1427() + e.Message);
                // default is null for a class type, and LoadFile checks for that.
                return default;
            }
        }

        /// <summary>
        /// Überprüft die Xml-Datei und zählt die importierbaren Parameter.
        /// </summary>
        private void CheckFile()
        {
            // The counts are zeroed and shown first, so a rejected file leaves a zero summary;
            // with zero importable parameters CheckIfStartable keeps the start button off.
            numberOfParameters = 0;
            numberOfImportableParameter = 0;
            updateSummary();
            // The file's device entry must equal the device name found by OpenPort.
            if (xmlParams.device != deviceId)
            {
                TalmeroMessageBox.Show(Localization.StringTable.StringSlot1428(), Localization.StringTable.StringSlot1425(), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            else if (!xmlParams.CheckFormat())
            {
                TalmeroMessageBox.Show(Localization.StringTable.StringSlot490(), Localization.StringTable.StringSlot491(), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            // The second argument tells XmlParamData.ToolTip whether the current user level is at
            // least Maintainance.
            toolTip.SetToolTip(labelParamFile, xmlParams.ToolTip(Customize.ApplShortName, Settings.UserLevel >= UserLevel.Maintainance));

            numberOfParameters = xmlParams.parSet.Count();

            numberOfImportableParameter = 0;
            // An entry is importable when it has a control element, is neither a group headline
            // nor hidden, and is flagged DefaultImport; ProcessWriteCmds uses the same test, so
            // the two must be changed together.
            for (int idx = 0; idx < xmlParams.parSet.Count(); idx++)
            {
                if (xmlParams.parSet[idx].ControlElement != CtrlElem.None
                && xmlParams.parSet[idx].DataType != DType.GroupHeadline
                && xmlParams.parSet[idx].DataType != DType.Hidden
                && xmlParams.parSet[idx].DefaultImport)
                {
                    numberOfImportableParameter++;
                }
            }

            updateSummary();
        }

        /// <summary>
        /// Update der Übersichtsanzeige
        /// </summary>
        private void updateSummary()
        {
            // Example: 12 importable defaults and 2 checked ID boxes give 14, which becomes the
            // progress bar maximum when a run starts.
            numberDefaultsToWrite = numberOfImportableParameter + numberOfSelectedParameter;
            labelParamSummary.Text = string.Format(Localization.StringTable.StringSlot1429(), numberOfParameters) +          //Parameter in Datei:
                                     string.Format(Localization.StringTable.StringSlot1430(), numberOfImportableParameter) + //, davon Import-Defaults:
                                     string.Format(Localization.StringTable.StringSlot1431(), numberOfSelectedParameter);    //, zusätzlich ausgewählt:
        }

        /// <summary>
        /// Zeitgesteuerte Verarbeitung
        /// </summary>
        /// <param name="sender">Nicht verwendet.</param>
        /// <param name="e">Nicht verwendet.</param>
        private void Timer_Tick(object sender, EventArgs e)
        {
            // A tick that starts while isLoading is set returns at once; the flag is cleared at
            // the end of each completed tick.
            if (isLoading)
            {  // Syncronisation 
                return;
            }
            else
            {
                isLoading = true;
            }
            // For scanner input: once toutLoadCode reports its time as over, the buffered
            // keystrokes are parsed, and a code that matches no pattern is cleared.
            if (toutLoadCode.TimeOver(true))
            {
                LoadGeraeteSeriennummerScanner(oldCodeInputMan, true);
            }
            // Counts ticks; the write step resets it to 0, so in readresult it holds the number of
            // polls since the last send.
            RepMsg_cnt++;
            switch (mode)
            {
                case Mode.waitforrequest:
                    // A connected device is shown in bold and a disconnected one struck through,
                    // refreshed twice per second at the idle interval.
                    labelDevice.Font = new Font(SystemFonts.DefaultFont, devices.devices[deviceIdx].connected ? FontStyle.Bold : FontStyle.Strikeout);
                    buttonLoad.Enabled = CheckIfStartable();
                    break;
                case Mode.startrequest:
                    // Validation may show message boxes; when it fails, the run is abandoned and
                    // the dialog returns to idle.
                    if (ModeChangeToWriteOk())
                    {
                        // The close button and the ID inputs are locked for the run and released
                        // again in finish.
                        buttonClose.Enabled = false;
                        GroupImportTarget.Enabled = false;
                        // The scan starts at the first file entry, and the progress counter starts
                        // at 1.
                        cntParam = 0;
                        RS485_Address_FAC_Counter = 1;
                        progressBar.Maximum = numberDefaultsToWrite;
                        progressBar.Value = 0;
                        SetModeReadWriteInfo(Localization.StringTable.StringSlot1432(), backColorInfo);
                        timer.Interval = RW_INTERVAL;
                        mode = Mode.write;
                    }
                    else
                    {
                        mode = Mode.waitforrequest;
                    }
                    break;
                case Mode.write:
                    // Sends at most one parameter and returns readresult, success or finish.
                    mode = ProcessWriteCmds();
                    RepMsg_cnt = 0;
                    break;
                case Mode.readresult:
                    // Replies are taken from the queue through getNextMessage; 1 means the value
                    // was written, -1 a device error, 0 no reply yet.
                    switch (talmeroProtocol.WriteParaValueResponse(deviceCom, deviceAdr, out _, out _, out _, out _, out _, getNextMessage))
                    {
                        case 1:
                            // Parameter geschrieben, weiter mit dem nächsten
                            cntParam++;
                            // Progress comes from the send counter, clamped to the maximum; for
                            // example, a counter of 9 with a maximum of 8 shows 8.
                            progressBar.Value = RS485_Address_FAC_Counter <= progressBar.Maximum ? RS485_Address_FAC_Counter : progressBar.Maximum;
                            labelProgress.Text = string.Format(Localization.StringTable.StringSlot1433(), progressBar.Value, progressBar.Maximum);
                            // cntParam has moved past the confirmed entry, so the next write tick
                            // scans on from there.
                            mode = Mode.write;
                            break;
                        case -1:
                            // write error
                            SetModeReadWriteInfo(Localization.StringTable.StringSlot1434(), backColorError);
                            mode = Mode.finish;
                            break;
                        case 0:
                            // RepMsg_cnt was 0 after the send and rises by one per tick, so the
                            // fifth poll without a reply ends the run with a timeout status.
                            if (RepMsg_cnt > 4)
                            {
                                SetModeReadWriteInfo(Localization.StringTable.StringSlot1435(), backColorError);
                                mode = Mode.finish;
                            }
                            break;
                    }
                    break;
                case Mode.success:
                    SetModeReadWriteInfo(Localization.StringTable.StringSlot1436(), backColorOk);
                    // Success and errors both pass through finish, which restores the idle state
                    // on the following tick.
                    mode = Mode.finish;
                    break;
                case Mode.finish:
                    buttonClose.Enabled = true;
                    GroupImportTarget.Enabled = true;
                    progressBar.Value = 0;
                    timer.Interval = TIMER_INTERVAL;
                    mode = Mode.waitforrequest;
                    break;
                // Nothing happens in this state; only OpenPort moves the dialog out of it.
                case Mode.undefined:
                    break;
                default:
                    // Any value outside the listed states falls back to undefined.
                    mode = Mode.undefined;
                    break;
            }
            isLoading = false;
        }

        /// <summary>
        /// Anzahl der Timer-Durchläufe seit dem letzten Schreibbefehl
        /// </summary>
        private uint RepMsg_cnt;

        /// <summary>
        /// Prüft die Eingaben vor dem Schreiben der Parameter
        /// </summary>
        /// <returns>Write or not</returns>
        private bool ModeChangeToWriteOk()
        {
            uint snValue;

            // Checks run in the order device ID, serial number, RS485 ID; the first failure
            // returns false, and the tick then goes back to waitforrequest.
            if (GroupCheckBox_DeviceId.Checked)
            {    // Geräte-ID zu schreiben
                try
                {
                    // Convert.ToUInt32 throws on empty text, non-digits or values outside the
                    // UInt32 range, and the catch then shows a warning.
                    snValue = Convert.ToUInt32(TextBox_DeviceId.Text);
                    // Writing the same device ID as in the previous run needs a Yes; any other
                    // answer cancels the start.
                    if ((lastDeviceId == snValue) && (TalmeroMessageBox.Show(Localization.StringTable.StringSlot1437(), Localization.StringTable.StringSlot273(), MessageBoxButtons.YesNo, MessageBoxIcon.Warning) != DialogResult.Yes))
                    {
                        return false;
                    }
                }
                catch
                {
                    TalmeroMessageBox.Show(Localization.StringTable.StringSlot1438(), Localization.StringTable.StringSlot1439(), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return false;
                }
            }

            if (GroupCheckBox_SerialNumber.Checked)
            {    // Seriennummer zu schreiben
                try
                {
                    snValue = Convert.ToUInt32(TextBox_SeriernNumber.Text);
                    // Serial numbers are limited to four digits: 9999 passes, 10000 is rejected.
                    if (snValue > 9999)
                    {
                        TalmeroMessageBox.Show(Localization.StringTable.StringSlot1440(), Localization.StringTable.StringSlot1441(), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        return false;
                    }
                }
                catch
                {
                    TalmeroMessageBox.Show(Localization.StringTable.StringSlot1442(), Localization.StringTable.StringSlot1441(), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return false;
                }
            }

            // An empty RS485 ID blocks the start without a message; its content is not parsed
            // here, because ProcessWriteCmds copies the text into ValueString.
            if (GroupCheckBox_RS485_Address.Checked && TextBox_RS485_ID.Text.Length == 0)
            {    // RS485-ID zum Schreiben ausgewählt, aber nicht angegeben
                return false;
            }

            return true;
        }

        /// <summary>
        /// Freigabe des Load-Buttons wenn alle Daten korrekt sind
        /// </summary>
        private bool CheckIfStartable()
        {
            // Runs on every idle tick; besides returning the result, it colors empty but checked
            // input boxes orange and refreshes the selection count.
            bool writeAllowed = true;
            int selectedCheckBoxCounter = 0;
            // Nothing to import or a disconnected device blocks the start, but the box checks
            // below still run so that colors and counts stay current.
            if ((numberOfImportableParameter == 0) || (!devices.devices[deviceIdx].connected))
            {
                writeAllowed = false;
            }

            if (GroupCheckBox_DeviceId.Checked)
            { // Geräte-ID ankreuzt
                selectedCheckBoxCounter++;
                TextBox_DeviceId.BackColor = (TextBox_DeviceId.Text.Length == 0) ? backColorAttention : backColorNormal;
                if (TextBox_DeviceId.Text.Length == 0)
                {
                    writeAllowed = false;
                }
            }
            else
            {
                TextBox_DeviceId.BackColor = backColorNormal;
            }

            if (GroupCheckBox_RS485_Address.Checked)
            { // RS485-ID ankreuzt
                selectedCheckBoxCounter++;
                TextBox_RS485_ID.BackColor = (TextBox_RS485_ID.Text.Length == 0) ? backColorAttention : backColorNormal;
                if (TextBox_RS485_ID.Text.Length == 0)
                {
                    writeAllowed = false;
                }
            }
            else
            {
                TextBox_RS485_ID.BackColor = backColorNormal;
            }

            if (GroupCheckBox_SerialNumber.Checked)
            { // Seriennummer ankreuzt
                selectedCheckBoxCounter++;
                TextBox_SeriernNumber.BackColor = (TextBox_SeriernNumber.Text.Length == 0) ? backColorAttention : backColorNormal;
                if (TextBox_SeriernNumber.Text.Length == 0)
                {
                    writeAllowed = false;
                }
            }
            else
            {
                TextBox_SeriernNumber.BackColor = backColorNormal;
            }

            // Stored for updateSummary, which adds it to the importable count.
            numberOfSelectedParameter = selectedCheckBoxCounter;

            updateSummary();

            return writeAllowed;
        }

        /// <summary>
        /// Handler für die Verwaltung der Checkboxen
        /// </summary>
        /// <param name="sender">Die Checkbox, die das Ereignis ausgelöst hat.</param>
        /// <param name="e">Nicht verwendet.</param>
        private void GroupIdCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            // Shared by the three ID checkboxes; the int in Tag decides which address is added or
            // removed.
            CheckBox checkBox = (CheckBox)sender;
            App.Logger2.Debug(string.Format(Localization.StringTable.StringSlot1443(), checkBox.Checked));

            if (checkBox.Checked)
            {
                addressesToWrite.Add((int)checkBox.Tag);
            }
            else
            {
                // Remove drops the first matching entry and does nothing if the address is not in
                // the list.
                addressesToWrite.Remove((int)checkBox.Tag);
            }
        }

        /// <summary>
        /// Schicht eines Parameters in das Gerät.
        /// </summary>
        /// <returns>Modus der den Writeprozess weiter fortsetzt. </returns>
        private Mode ProcessWriteCmds()
        {
            // Each call writes at most one parameter: it skips entries from cntParam onward until
            // one qualifies and leaves cntParam on it; readresult moves past that entry once the
            // device confirms it.
            Mode returnMode = Mode.success;

            bool isEmpty = false;
            // An entry qualifies if it passes CheckFile's import test or if its address is in
            // addressesToWrite, which holds the checked ID boxes.
            while (cntParam < xmlParams.parSet.Count())
            {
                if ((xmlParams.parSet[cntParam].ControlElement != CtrlElem.None &&
                     xmlParams.parSet[cntParam].DataType != DType.GroupHeadline &&
                     xmlParams.parSet[cntParam].DataType != DType.Hidden &&
                     xmlParams.parSet[cntParam].DefaultImport
                    )
                    ||
                    addressesToWrite.Contains(xmlParams.parSet[cntParam].ParAddr)
                    )
                {
                    // isEmpty is set true when a parameter to write has been found.
                    isEmpty = true;
                    break;
                }
                cntParam++;
            }

            if (isEmpty)
            {
                App.Logger2.Debug(Localization.StringTable.StringSlot1444() + xmlParams.parSet[cntParam].ParAddr.ToString(Localization.StringTable.StringSlot393()));

                // Text box values replace the file values for these addresses; the RS485 case has
                // no checkbox condition, while device ID and serial number apply only when their
                // box is checked.
                switch (xmlParams.parSet[cntParam].ParAddr)
                {
                    case ParAddrRs485Id:
                        xmlParams.parSet[cntParam].ValueString = TextBox_RS485_ID.Text;
                        break;

                    case ParAddrDeviceId when GroupCheckBox_DeviceId.Checked:
                        // Stored so that the next run asks before writing the same ID again.
                        lastDeviceId = Convert.ToUInt32(TextBox_DeviceId.Text);
                        xmlParams.parSet[cntParam].ValueU32 = lastDeviceId;
                        break;

                    case ParAddrSerialNumber when GroupCheckBox_SerialNumber.Checked:
                        xmlParams.parSet[cntParam].ValueU32 = Convert.ToUInt32(TextBox_SeriernNumber.Text);
                        break;
                }

                // Only the request is sent here; the reply is read on the readresult ticks.
                string writeResult = WriteCommand(xmlParams.parSet[cntParam]);
                // WriteCommand returns StringSlot444 on success; any other value is an error text,
                // shown in the status bar.
                if (writeResult == Localization.StringTable.StringSlot444())
                {
                    // Counts successful sends for the progress bar.
                    ++RS485_Address_FAC_Counter;
                    App.Logger2.Debug(string.Format(Localization.StringTable.StringSlot1445(), RS485_Address_FAC_Counter));

                    returnMode = Mode.readresult;
                }
                else
                {
                    SetModeReadWriteInfo(writeResult, backColorError);
                    returnMode = Mode.finish;
                }
            }
            else // No more addresses to write
            {
                // No qualifying entry is left from cntParam onward, so the run ends as a success.
                App.Logger2.Debug(Localization.StringTable.StringSlot1446());
                returnMode = Mode.success;
            }

            return returnMode;
        }

        /// <summary>
        /// Übermittelt einen Parameter an das Gerät.
        /// </summary>
        /// <param name="parSet">Parameter, der an das Gerät übertragen wird.</param>
        /// <returns>Leerer String im Erfolgsfall, sonst eine Fehlermeldung.</returns>
        private string WriteCommand(ParSet parSet)
        {
            // The protocol call is chosen by data type; a type without a case, such as
            // GroupHeadline, sends nothing and returns the error text from StringSlot1447.
            string returnValue = Localization.StringTable.StringSlot444();

            switch (parSet.DataType)
            {
                case DType.U32:
                    talmeroProtocol.WriteParaValue_U32(deviceCom, deviceAdr, true, parSet.ParAddr, parSet.ValueU32);
                    break;
                case DType.Hex32:
                    talmeroProtocol.WriteParaValue_HEX(deviceCom, deviceAdr, true, parSet.ParAddr, parSet.ValueU32);
                    break;
                case DType.Bin32:
                    talmeroProtocol.WriteParaValue_BIN(deviceCom, deviceAdr, true, parSet.ParAddr, parSet.ValueU32);
                    break;
                case DType.I32:
                    talmeroProtocol.WriteParaValue_I32(deviceCom, deviceAdr, true, parSet.ParAddr, parSet.ValueI32);
                    break;
                case DType.F32:
                    talmeroProtocol.WriteParaValue_F32(deviceCom, deviceAdr, true, parSet.ParAddr, parSet.ValueF32);
                    break;
                case DType.String:
                    talmeroProtocol.WriteParaValue_String(deviceCom, deviceAdr, true, parSet.ParAddr, parSet.ValueString);
                    break;
                case DType.Bool:
                    talmeroProtocol.WriteParaValue_Bool(deviceCom, deviceAdr, true, parSet.ParAddr, parSet.ValueBool);
                    break;
                case DType.Enum:
                    talmeroProtocol.WriteParaValue_Enum(deviceCom, deviceAdr, true, parSet.ParAddr, parSet.ValueEnum);
                    break;
                default:
                    returnValue = Localization.StringTable.StringSlot1447();
                    break;
            }
            return returnValue;
        }

        /// <summary>
        /// Anzeige Bearbeitungsmodus
        /// </summary>
        /// <param name="text">Beschreibung für diesen Statusbalken.</param>
        /// <param name="backgroundColor">Balkenfarbe.</param>
        private void SetModeReadWriteInfo(string text, Color backgroundColor)
        {
            labelStatus.Text = text;
            labelStatus.BackColor = backgroundColor;
        }

        /// <summary>
        /// Nimmt die empfangenen Nachrichten der seriellen Schnittstelle für die Verarbeitung im FormTimer entgegen.
        /// </summary>
        /// <param name="comPort">Nicht verwendet.</param>
        /// <param name="msgData">Die erhaltene Nachricht.</param>
        public void ParameterFactoryImportRxHandler(string comPort, MsgData msgData)
        {
            // Called by ComManager for each received message; it only enqueues, and the timer tick
            // consumes the queue through getNextMessage.
            msgDataQueue.Enqueue(msgData);
        }

        /// <summary>
        /// Aktionsauslöser in der Importmaske.
        /// </summary>
        /// <param name="sender">Die Steuerung bzw. Komponente, die das Ereignis ausgelöst hat.</param>
        /// <param name="e">Nicht verwendet.</param>
        private void ButtonLoad_Click(object sender, EventArgs e)
        {
            // Attached to buttonClose's Click and opens the file dialog; a click that follows a
            // key press flagged in reloadingNeeded only clears the flag.
            if (reloadingNeeded)
            {
                reloadingNeeded = false;
                return;
            }
            LoadFile();
        }

        /// <summary>
        /// Aktionsauslöser in der Importmaske.
        /// </summary>
        /// <param name="sender">Die Steuerung bzw. Komponente, die das Ereignis ausgelöst hat.</param>
        /// <param name="e">Nicht verwendet.</param>
        private void ButtonStart_Click(object sender, EventArgs e)
        {
            // Attached to buttonLoad's Click; it only requests a start, and the next tick
            // validates the inputs and begins writing.
            if (reloadingNeeded)
            {
                reloadingNeeded = false;
                return;
            }
            mode = Mode.startrequest;
        }

        /// <summary>
        /// Auf Änderung der CheckBox „Manuelle Codeeingabe“ reagieren
        /// </summary>
        /// <param name="sender">Nicht verwendet.</param>
        /// <param name="e">Nicht verwendet.</param>
        private void CheckboxManualCodeInput_CheckStateChanged(object sender, EventArgs e)
        {
            App.Logger2.Debug(Localization.StringTable.StringSlot1448());
            // In manual mode the three ID boxes are editable and the scan field is neutral; in
            // scanner mode the ID boxes are disabled and are filled by the parser.
            if (checkboxManualCodeInput.Checked)
            {
                checkboxManualCodeInput.Text = Localization.StringTable.StringSlot1449();
                scannedCode.BackColor = backColorNormal;
                scannedCode.Enabled = false;

                TextBox_DeviceId.Enabled = true;
                TextBox_RS485_ID.Enabled = true;
                TextBox_SeriernNumber.Enabled = true;
            }
            else
            {
                checkboxManualCodeInput.Text = Localization.StringTable.StringSlot1450();
                scannedCode.Enabled = false;

                TextBox_DeviceId.Enabled = false;
                TextBox_RS485_ID.Enabled = false;
                TextBox_SeriernNumber.Enabled = false;
            }
            // Switching modes drops any half-collected code and then parses the empty text without
            // a reset; in manual mode that call does nothing.
            oldCodeInputMan = Localization.StringTable.StringSlot016();
            scannedCode.Text = Localization.StringTable.StringSlot016();
            LoadGeraeteSeriennummerScanner(scannedCode.Text, false);
        }

        /// <summary>
        /// Reflektiert Codeänderungen in der Anzeige 
        /// </summary>
        /// <param name="sender">Nicht verwendet.</param>
        /// <param name="e">Nicht verwendet.</param>
        private void ScannedCode_TextChanged(object sender, EventArgs e)
        {
            App.Logger2.Debug(Localization.StringTable.StringSlot1451() + scannedCode.Text);
        }

        /// <summary>
        /// Merkt sich den Zustand der CheckBox „Manuelle Codeeingabe“ bei einem Tastendruck.
        /// </summary>
        /// <param name="sender">Nicht verwendet.</param>
        /// <param name="e">Nicht verwendet.</param>
        private void CheckboxManualCodeInput_KeyDown(object sender, KeyEventArgs e)
        {
            // Remembers the state before a key press so that
            // CheckboxManualCodeInput_CheckedChanged can write it back.
            reloadingNeeded = true;
            lastManualCheckState = checkboxManualCodeInput.Checked;
        }

        /// <summary>
        /// Überprüft und aktualisiert den Status derCheckBox „Manuelle Codeeingabe“.
        /// </summary>
        /// <param name="sender">Nicht verwendet.</param>
        /// <param name="e">Nicht verwendet.</param>
        private void CheckboxManualCodeInput_CheckedChanged(object sender, EventArgs e)
        {
            // Writing back the saved state raises CheckedChanged once more; the flag is still true
            // then, but that assignment changes nothing, so the nesting stops after one level.
            if (reloadingNeeded)
            {
                checkboxManualCodeInput.Checked = lastManualCheckState;
                reloadingNeeded = false;
            }
        }

        /// <summary>
        /// Checkbox für Seriennummer - Handler der manuellen Überprüfung
        /// </summary>
        /// <param name="sender">Nicht verwendet.</param>
        /// <param name="e">Nicht verwendet.</param>
        private void GroupCheckBox_SerialNumber_KeyDown(object sender, KeyEventArgs e)
        {
            // Same key-press capture as for the manual input box, here for the serial number box.
            reloadingNeeded = true;
            lastManualCheckState = GroupCheckBox_SerialNumber.Checked;
        }

        /// <summary>
        /// Checkbox für Seriennummer - Handler der manuellen Überprüfung
        /// </summary>
        /// <param name="sender">Nicht verwendet.</param>
        /// <param name="e">Nicht verwendet.</param>
        private void GroupCheckBox_SerialNumber_CheckedChanged(object sender, EventArgs e)
        {
            // This handler is attached before GroupIdCheckBox_CheckedChanged, so it undoes a
            // key-triggered change before the address list is updated.
            if (reloadingNeeded)
            {
                GroupCheckBox_SerialNumber.Checked = lastManualCheckState;
                reloadingNeeded = false;
            }
        }

        /// <summary>
        /// Checkbox für RS485-Adresse - Handler der manuellen Überprüfung
        /// </summary>
        /// <param name="sender">Nicht verwendet.</param>
        /// <param name="e">Nicht verwendet.</param>
        private void GroupCheckBox_RS485_Address_KeyDown(object sender, KeyEventArgs e)
        {
            // Captures the RS485 box state on a key press, for the undo in its CheckedChanged
            // handler.
            reloadingNeeded = true;
            lastManualCheckState = GroupCheckBox_RS485_Address.Checked;
        }

        /// <summary>
        /// Checkbox für RS485-Adresse - Handler der manuellen Überprüfung
        /// </summary>
        /// <param name="sender">Nicht verwendet.</param>
        /// <param name="e">Nicht verwendet.</param>
        private void GroupCheckBox_RS485_Address_CheckedChanged(object sender, EventArgs e)
        {
            // Undoes a key-triggered change of the RS485 box in the same way as for the serial
            // number box.
            if (reloadingNeeded)
            {
                GroupCheckBox_RS485_Address.Checked = lastManualCheckState;
                reloadingNeeded = false;
            }
        }

        /// <summary>
        /// Checkbox für Geräte-ID - Handler der manuellen Überprüfung
        /// </summary>
        /// <param name="sender">Nicht verwendet.</param>
        /// <param name="e">Nicht verwendet.</param>
        private void GroupCheckBox_DeviceId_KeyDown(object sender, KeyEventArgs e)
        {
            // Captures the device ID box state on a key press, for the undo in its CheckedChanged
            // handler.
            reloadingNeeded = true;
            lastManualCheckState = GroupCheckBox_DeviceId.Checked;
        }

        /// <summary>
        /// Checkbox für Geräte-ID - Handler der manuellen Überprüfung
        /// </summary>
        /// <param name="sender">Nicht verwendet.</param>
        /// <param name="e">Nicht verwendet.</param>
        private void GroupCheckBox_DeviceId_CheckedChanged(object sender, EventArgs e)
        {
            // Undoes a key-triggered change of the device ID box in the same way as for the other
            // boxes.
            if (reloadingNeeded)
            {
                GroupCheckBox_DeviceId.Checked = lastManualCheckState;
                reloadingNeeded = false;
            }
        }

        /// <summary>
        /// Leertaste gedrückt? 
        /// </summary>
        /// <param name="sender">Nicht verwendet.</param>
        /// <param name="e">Die gedrückte Taste.</param>
        private void GroupIdCheckBox_KeyDown(object sender, KeyEventArgs e)
        {
            // With KeyPreview on, the form sees Space before the focused control, so the action
            // that key press triggers is discarded by the button handlers or the checkbox undo
            // handlers.
            if (e.KeyCode == Keys.Space)
            {
                reloadingNeeded = true;
            }
        }

        /// <summary>
        /// Eingabe des Codes
        /// </summary>
        /// <param name="sender">Nicht verwendet.</param>
        /// <param name="e">Buchstabe der Tastatur.</param>
        private void Form_KeyPress(object sender, KeyPressEventArgs e)
        {
            App.Logger2.Debug(Localization.StringTable.StringSlot1452());
            if (IsScannerInput())
            {
                // Each keystroke in scanner mode sets the timeout anew, so a fast burst from a
                // scanner is collected into one code and parsed once the keys stop.
                toutLoadCode.Set(TimeoutLoadCode);
                oldCodeInputMan += e.KeyChar.ToString();
                App.Logger2.Debug(Localization.StringTable.StringSlot1453() + oldCodeInputMan);
                scannedCode.Text = oldCodeInputMan;
                App.Logger2.Debug(Localization.StringTable.StringSlot1454() + scannedCode.Text);
                // The scan field stays orange until a parse succeeds.
                scannedCode.BackColor = backColorAttention;
                codeInputOk = false;
            }
        }

        /// <summary>
        /// Code einlesen, Geräteinfo und Seriennummer auskoppeln
        /// Mit Hilfe des RegEx-Patterns wird der Gerätename, Geräte-ID sowie die Serien-Nummer ausgelesen
        /// </summary>
        /// <param name="txtNumber">Code</param>
        /// <param name="resetIfError">Falls keine Übereinstimmung wird der erkannte Wert verworfen.</param>
        private void LoadGeraeteSeriennummerScanner(string txtNumber, bool resetIfError)
        {
            List<string> regEx = new List<string>();
            int idx = 0;

            App.Logger2.Debug(string.Format(Localization.StringTable.StringSlot1455(), txtNumber, resetIfError));

            // Does nothing in manual mode; in scanner mode the patterns are tried in list order,
            // and the first match wins.
            if (IsScannerInput())
            {
                // Vordefinierte Codes
                regEx.Add(Localization.StringTable.StringSlot1456());
                regEx.Add(Localization.StringTable.StringSlot1457());
                regEx.Add(Localization.StringTable.StringSlot1458());
                regEx.Add(Localization.StringTable.StringSlot1459());
                regEx.Add(Localization.StringTable.StringSlot1460());

                codeInputOk = false;
                foreach (string scannerCode in regEx)
                {
                    Regex rx = new Regex(scannerCode);
                    Match patternCode = rx.Match(txtNumber);

                    if (patternCode.Success)
                    {
                        App.Logger2.Debug(string.Format(Localization.StringTable.StringSlot1461(), idx, txtNumber));
                        // Reset so that a pattern without a type group leaves no type from an
                        // earlier scan.
                        scannedDeviceType = Localization.StringTable.StringSlot016();
                        // The pattern index selects which capture groups fill which boxes; for
                        // example, index 1 puts group 1 into the device ID box, group 2 into
                        // scannedDeviceType and group 3 into the RS485 box, while indices 3 and 4
                        // set only the device ID.
                        switch (idx)
                        {
                            case 0:
                                scannedDeviceType = patternCode.Groups[1].Value;
                                TextBox_SeriernNumber.Text = patternCode.Groups[2].Value;
                                TextBox_DeviceId.Text = patternCode.Groups[3].Value;
                                break;
                            case 1:
                                TextBox_DeviceId.Text = patternCode.Groups[1].Value;
                                scannedDeviceType = patternCode.Groups[2].Value;
                                TextBox_RS485_ID.Text = patternCode.Groups[3].Value;
                                break;
                            case 2:
                                scannedDeviceType = patternCode.Groups[1].Value;
                                TextBox_DeviceId.Text = patternCode.Groups[2].Value;
                                break;
                            case 3:
                            case 4:
                                TextBox_DeviceId.Text = patternCode.Groups[1].Value;
                                break;
                        }

                        // The buffer is cleared on success, so the next scan starts from nothing.
                        oldCodeInputMan = Localization.StringTable.StringSlot016();
                        codeInputOk = true;
                        break;
                    }
                    idx++;
                }

                if (codeInputOk)
                {
                    scannedCode.BackColor = backColorNormal;
                    // The scanned type, prefixed with a string-table value, must equal the device
                    // name; a mismatch only shows an error status and does not block the start.
                    if (!string.Equals(deviceId, Localization.StringTable.StringSlot1462() + scannedDeviceType))
                    {
                        SetModeReadWriteInfo(Localization.StringTable.StringSlot1463(), backColorError);
                    }
                    else
                    {
                        SetModeReadWriteInfo(Localization.StringTable.StringSlot016(), SystemColors.Control);
                    }
                    return;
                }
                // On timeout a failed code is discarded; when the call comes from the mode switch,
                // the text is kept.
                if (resetIfError)
                {
                    scannedCode.Text = Localization.StringTable.StringSlot016();
                    oldCodeInputMan = Localization.StringTable.StringSlot016();
                }
                scannedCode.BackColor = backColorAttention;
            }
        }

        /// <summary>
        /// Index of the file entry being written; set to 0 at start and moved by the scan in
        /// ProcessWriteCmds and by each confirmed write.
        /// </summary>
        private int cntParam;
        /// <summary>
        /// Progress counter; it starts at 1 for each run and grows with each successful send.
        /// </summary>
        private int RS485_Address_FAC_Counter;

        /// <summary>
        /// Passed to toutLoadCode.Set on each scanner keystroke.
        /// </summary>
        const int TimeoutLoadCode = 200;

        /// <summary>
        /// Hands the oldest queued reply to the protocol decoder, or null when nothing has arrived
        /// yet.
        /// </summary>
        private MsgData getNextMessage()
        {
            if (msgDataQueue.Count > 0)
            {
                return msgDataQueue.Dequeue();
            }

            return null;
        }

        /// <summary>
        /// Gibt die verwendeten Ressourcen frei.
        /// </summary>
        /// <param name="disposing">Richtig, wenn verwaltete Ressourcen freigegeben werden sollen.</param>
        protected override void Dispose(bool disposing)
        {
            // The designer container also holds the timer, so disposing it stops the timer as
            // well.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Wiring to keep in mind: the timer starts enabled at 50 ms; buttonLoad's Click requests a
        /// start, while buttonClose's Click opens the file dialog; KeyPreview lets the form's
        /// KeyDown and KeyPress see keys before the focused control; each ID checkbox has its undo
        /// handler attached before GroupIdCheckBox_CheckedChanged.
        /// </summary>
        private void InitializeComponent()
        {
            components = new Container();
            buttonLoad = new Button();
            timer = new Timer(components);
            labelParamFile = new Label();
            buttonClose = new Button();
            labelDeviceCaption = new Label();
            tableLayoutPanelMain = new TableLayoutPanel();
            labelDevice = new Label();
            labelProgress = new Label();
            labelParamSummary = new Label();
            progressBar = new ProgressBar();
            GroupImportTarget = new GroupBox();
            tableLayoutPanelImportTarget = new TableLayoutPanel();
            GroupCheckBox_DeviceId = new CheckBox();
            GroupCheckBox_RS485_Address = new CheckBox();
            GroupCheckBox_SerialNumber = new CheckBox();
            TextBox_DeviceId = new TextBox();
            TextBox_RS485_ID = new TextBox();
            TextBox_SeriernNumber = new TextBox();
            labelStatus = new Label();
            checkboxManualCodeInput = new CheckBox();
            scannedCode = new TextBox();
            tableLayoutPanelMain.SuspendLayout();
            GroupImportTarget.SuspendLayout();
            tableLayoutPanelImportTarget.SuspendLayout();
            SuspendLayout();
            // 
            // buttonLoad
            // 
            buttonLoad.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            buttonLoad.Location = new Point(3, 303);
            buttonLoad.Name = Localization.StringTable.StringSlot1464();
            buttonLoad.Size = new Size(214, 50);
            buttonLoad.TabIndex = 4;
            buttonLoad.TabStop = false;
            buttonLoad.Text = Localization.StringTable.StringSlot1465();
            buttonLoad.TextImageRelation = TextImageRelation.TextBeforeImage;
            buttonLoad.UseVisualStyleBackColor = true;
            buttonLoad.Click += new EventHandler(ButtonStart_Click);
            // 
            // timer
            // 
            timer.Enabled = true;
            timer.Interval = 50;
            timer.Tick += new EventHandler(Timer_Tick);
            // 
            // labelParamFile
            // 
            labelParamFile.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left;
            labelParamFile.AutoSize = true;
            labelParamFile.Location = new Point(222, 0);
            labelParamFile.Margin = new Padding(2, 0, 2, 0);
            labelParamFile.Name = Localization.StringTable.StringSlot1466();
            labelParamFile.Size = new Size(74, 53);
            labelParamFile.TabIndex = 8;
            labelParamFile.Text = Localization.StringTable.StringSlot1467();
            labelParamFile.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // buttonClose
            // 
            buttonClose.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            buttonClose.Location = new Point(3, 3);
            buttonClose.Name = Localization.StringTable.StringSlot1468();
            buttonClose.Size = new Size(214, 47);
            buttonClose.TabIndex = 9;
            buttonClose.TabStop = false;
            buttonClose.Text = Localization.StringTable.StringSlot1469();
            buttonClose.UseVisualStyleBackColor = true;
            buttonClose.Click += new EventHandler(ButtonLoad_Click);
            // 
            // labelDeviceCaption
            // 
            labelDeviceCaption.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left;
            labelDeviceCaption.AutoSize = true;
            labelDeviceCaption.Location = new Point(3, 53);
            labelDeviceCaption.Name = Localization.StringTable.StringSlot785();
            labelDeviceCaption.Size = new Size(89, 28);
            labelDeviceCaption.TabIndex = 10;
            labelDeviceCaption.Text = Localization.StringTable.StringSlot1470();
            labelDeviceCaption.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // tableLayoutPanelMain
            // 
            tableLayoutPanelMain.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            tableLayoutPanelMain.ColumnCount = 3;
            tableLayoutPanelMain.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 33.29948f));
            tableLayoutPanelMain.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 40.96447f));
            tableLayoutPanelMain.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 25.73605f));
            tableLayoutPanelMain.Controls.Add(buttonClose, 0, 0);
            tableLayoutPanelMain.Controls.Add(labelDeviceCaption, 0, 1);
            tableLayoutPanelMain.Controls.Add(buttonLoad, 0, 6);
            tableLayoutPanelMain.Controls.Add(labelParamFile, 1, 0);
            tableLayoutPanelMain.Controls.Add(labelDevice, 1, 1);
            tableLayoutPanelMain.Controls.Add(labelProgress, 1, 6);
            tableLayoutPanelMain.Controls.Add(labelParamSummary, 2, 0);
            tableLayoutPanelMain.Controls.Add(progressBar, 0, 4);
            tableLayoutPanelMain.Controls.Add(GroupImportTarget, 0, 3);
            tableLayoutPanelMain.Controls.Add(labelStatus, 0, 5);
            tableLayoutPanelMain.Controls.Add(checkboxManualCodeInput, 0, 2);
            tableLayoutPanelMain.Controls.Add(scannedCode, 1, 2);
            tableLayoutPanelMain.Location = new Point(0, 0);
            tableLayoutPanelMain.Name = Localization.StringTable.StringSlot781();
            tableLayoutPanelMain.RowCount = 7;
            tableLayoutPanelMain.RowStyles.Add(new RowStyle(SizeType.Percent, 15f));
            tableLayoutPanelMain.RowStyles.Add(new RowStyle(SizeType.Percent, 8f));
            tableLayoutPanelMain.RowStyles.Add(new RowStyle(SizeType.Percent, 8f));
            tableLayoutPanelMain.RowStyles.Add(new RowStyle(SizeType.Percent, 38f));
            tableLayoutPanelMain.RowStyles.Add(new RowStyle(SizeType.Percent, 8f));
            tableLayoutPanelMain.RowStyles.Add(new RowStyle(SizeType.Percent, 8f));
            tableLayoutPanelMain.RowStyles.Add(new RowStyle(SizeType.Percent, 15f));
            tableLayoutPanelMain.Size = new Size(662, 356);
            tableLayoutPanelMain.TabIndex = 11;
            // 
            // labelDevice
            // 
            labelDevice.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left;
            labelDevice.AutoSize = true;
            labelDevice.Font = new Font(Localization.StringTable.StringSlot004(), 8.25f, FontStyle.Bold, GraphicsUnit.Point, 0);
            labelDevice.Location = new Point(223, 53);
            labelDevice.Name = Localization.StringTable.StringSlot1471();
            labelDevice.Size = new Size(19, 28);
            labelDevice.TabIndex = 10;
            labelDevice.Text = Localization.StringTable.StringSlot1472();
            labelDevice.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // labelProgress
            // 
            labelProgress.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left;
            labelProgress.AutoSize = true;
            labelProgress.Location = new Point(223, 300);
            labelProgress.Name = Localization.StringTable.StringSlot1473();
            labelProgress.Size = new Size(25, 56);
            labelProgress.TabIndex = 10;
            labelProgress.Text = Localization.StringTable.StringSlot312();
            labelProgress.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // labelParamSummary
            // 
            labelParamSummary.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left;
            labelParamSummary.AutoSize = true;
            labelParamSummary.Location = new Point(494, 0);
            labelParamSummary.Name = Localization.StringTable.StringSlot1474();
            labelParamSummary.Size = new Size(25, 53);
            labelParamSummary.TabIndex = 10;
            labelParamSummary.Text = Localization.StringTable.StringSlot312();
            labelParamSummary.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // progressBar
            // 
            tableLayoutPanelMain.SetColumnSpan(progressBar, 3);
            progressBar.Dock = DockStyle.Fill;
            progressBar.Location = new Point(3, 247);
            progressBar.Name = Localization.StringTable.StringSlot1475();
            progressBar.Size = new Size(656, 22);
            progressBar.TabIndex = 11;
            // 
            // GroupImportTarget
            // 
            GroupImportTarget.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            tableLayoutPanelMain.SetColumnSpan(GroupImportTarget, 3);
            GroupImportTarget.Controls.Add(tableLayoutPanelImportTarget);
            GroupImportTarget.Font = new Font(Localization.StringTable.StringSlot004(), 8.25f, FontStyle.Regular, GraphicsUnit.Point, 0);
            GroupImportTarget.Location = new Point(3, 119);
            GroupImportTarget.Margin = new Padding(3, 10, 3, 10);
            GroupImportTarget.Name = Localization.StringTable.StringSlot1476();
            GroupImportTarget.Size = new Size(656, 115);
            GroupImportTarget.TabIndex = 12;
            GroupImportTarget.TabStop = false;
            GroupImportTarget.Text = Localization.StringTable.StringSlot1477();
            // 
            // tableLayoutPanelImportTarget
            // 
            tableLayoutPanelImportTarget.ColumnCount = 2;
            tableLayoutPanelImportTarget.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 33.07692f));
            tableLayoutPanelImportTarget.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 66.92308f));
            tableLayoutPanelImportTarget.Controls.Add(GroupCheckBox_DeviceId, 0, 0);
            tableLayoutPanelImportTarget.Controls.Add(GroupCheckBox_RS485_Address, 0, 1);
            tableLayoutPanelImportTarget.Controls.Add(GroupCheckBox_SerialNumber, 0, 2);
            tableLayoutPanelImportTarget.Controls.Add(TextBox_DeviceId, 1, 0);
            tableLayoutPanelImportTarget.Controls.Add(TextBox_RS485_ID, 1, 1);
            tableLayoutPanelImportTarget.Controls.Add(TextBox_SeriernNumber, 1, 2);
            tableLayoutPanelImportTarget.Dock = DockStyle.Fill;
            tableLayoutPanelImportTarget.Location = new Point(3, 16);
            tableLayoutPanelImportTarget.Name = Localization.StringTable.StringSlot1478();
            tableLayoutPanelImportTarget.RowCount = 3;
            tableLayoutPanelImportTarget.RowStyles.Add(new RowStyle(SizeType.Percent, 33.33333f));
            tableLayoutPanelImportTarget.RowStyles.Add(new RowStyle(SizeType.Percent, 33.33334f));
            tableLayoutPanelImportTarget.RowStyles.Add(new RowStyle(SizeType.Percent, 33.33334f));
            tableLayoutPanelImportTarget.Size = new Size(650, 96);
            tableLayoutPanelImportTarget.TabIndex = 0;
            // 
            // GroupCheckBox_DeviceId
            // 
            GroupCheckBox_DeviceId.Anchor = AnchorStyles.Left;
            GroupCheckBox_DeviceId.AutoSize = true;
            GroupCheckBox_DeviceId.Location = new Point(3, 7);
            GroupCheckBox_DeviceId.Name = Localization.StringTable.StringSlot1479();
            GroupCheckBox_DeviceId.Size = new Size(41, 17);
            GroupCheckBox_DeviceId.TabIndex = 0;
            GroupCheckBox_DeviceId.TabStop = false;
            GroupCheckBox_DeviceId.Text = Localization.StringTable.StringSlot1480();
            GroupCheckBox_DeviceId.UseVisualStyleBackColor = true;
            GroupCheckBox_DeviceId.CheckedChanged += new EventHandler(GroupCheckBox_DeviceId_CheckedChanged);
            // CheckedChanged, not CheckStateChanged: Mono raises the latter only when CheckState is set.
            GroupCheckBox_DeviceId.CheckedChanged += new EventHandler(GroupIdCheckBox_CheckedChanged);
            GroupCheckBox_DeviceId.KeyDown += new KeyEventHandler(GroupCheckBox_DeviceId_KeyDown);
            // 
            // GroupCheckBox_RS485_Address
            // 
            GroupCheckBox_RS485_Address.Anchor = AnchorStyles.Left;
            GroupCheckBox_RS485_Address.AutoSize = true;
            GroupCheckBox_RS485_Address.Location = new Point(3, 38);
            GroupCheckBox_RS485_Address.Name = Localization.StringTable.StringSlot1481();
            GroupCheckBox_RS485_Address.Size = new Size(83, 17);
            GroupCheckBox_RS485_Address.TabIndex = 0;
            GroupCheckBox_RS485_Address.TabStop = false;
            GroupCheckBox_RS485_Address.Text = Localization.StringTable.StringSlot1482();
            GroupCheckBox_RS485_Address.UseVisualStyleBackColor = true;
            GroupCheckBox_RS485_Address.CheckedChanged += new EventHandler(GroupCheckBox_RS485_Address_CheckedChanged);
            GroupCheckBox_RS485_Address.CheckedChanged += new EventHandler(GroupIdCheckBox_CheckedChanged);
            GroupCheckBox_RS485_Address.KeyDown += new KeyEventHandler(GroupCheckBox_RS485_Address_KeyDown);
            // 
            // GroupCheckBox_SerialNumber
            // 
            GroupCheckBox_SerialNumber.Anchor = AnchorStyles.Left;
            GroupCheckBox_SerialNumber.AutoSize = true;
            GroupCheckBox_SerialNumber.Location = new Point(3, 71);
            GroupCheckBox_SerialNumber.Name = Localization.StringTable.StringSlot1483();
            GroupCheckBox_SerialNumber.Size = new Size(81, 17);
            GroupCheckBox_SerialNumber.TabIndex = 0;
            GroupCheckBox_SerialNumber.TabStop = false;
            GroupCheckBox_SerialNumber.Text = Localization.StringTable.StringSlot1441();
            GroupCheckBox_SerialNumber.UseVisualStyleBackColor = true;
            GroupCheckBox_SerialNumber.CheckedChanged += new EventHandler(GroupCheckBox_SerialNumber_CheckedChanged);
            GroupCheckBox_SerialNumber.CheckedChanged += new EventHandler(GroupIdCheckBox_CheckedChanged);
            GroupCheckBox_SerialNumber.KeyDown += new KeyEventHandler(GroupCheckBox_SerialNumber_KeyDown);
            // 
            // TextBox_DeviceId
            // 
            TextBox_DeviceId.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            TextBox_DeviceId.Location = new Point(217, 5);
            TextBox_DeviceId.Name = Localization.StringTable.StringSlot1484();
            TextBox_DeviceId.Size = new Size(430, 20);
            TextBox_DeviceId.TabIndex = 1;
            // 
            // TextBox_RS485_ID
            // 
            TextBox_RS485_ID.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            TextBox_RS485_ID.Location = new Point(217, 37);
            TextBox_RS485_ID.Name = Localization.StringTable.StringSlot1485();
            TextBox_RS485_ID.Size = new Size(430, 20);
            TextBox_RS485_ID.TabIndex = 1;
            // 
            // TextBox_SeriernNumber
            // 
            TextBox_SeriernNumber.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            TextBox_SeriernNumber.Location = new Point(217, 69);
            TextBox_SeriernNumber.Name = Localization.StringTable.StringSlot1486();
            TextBox_SeriernNumber.Size = new Size(430, 20);
            TextBox_SeriernNumber.TabIndex = 1;
            // 
            // labelStatus
            // 
            labelStatus.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            labelStatus.AutoSize = true;
            tableLayoutPanelMain.SetColumnSpan(labelStatus, 3);
            labelStatus.Font = new Font(Localization.StringTable.StringSlot004(), 9.75f, FontStyle.Bold, GraphicsUnit.Point, 0);
            labelStatus.Location = new Point(3, 275);
            labelStatus.Margin = new Padding(3);
            labelStatus.Name = Localization.StringTable.StringSlot1487();
            labelStatus.Size = new Size(656, 22);
            labelStatus.TabIndex = 13;
            labelStatus.Text = Localization.StringTable.StringSlot1488();
            labelStatus.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // checkboxManualCodeInput
            // 
            checkboxManualCodeInput.Appearance = Appearance.Button;
            checkboxManualCodeInput.AutoSize = true;
            checkboxManualCodeInput.Dock = DockStyle.Fill;
            checkboxManualCodeInput.Location = new Point(3, 84);
            checkboxManualCodeInput.Name = Localization.StringTable.StringSlot1489();
            checkboxManualCodeInput.Size = new Size(214, 22);
            checkboxManualCodeInput.TabIndex = 26;
            checkboxManualCodeInput.Text = Localization.StringTable.StringSlot1490();
            checkboxManualCodeInput.TextAlign = ContentAlignment.MiddleCenter;
            checkboxManualCodeInput.UseVisualStyleBackColor = true;
            checkboxManualCodeInput.CheckedChanged += new EventHandler(CheckboxManualCodeInput_CheckedChanged);
            checkboxManualCodeInput.CheckStateChanged += new EventHandler(CheckboxManualCodeInput_CheckStateChanged);
            checkboxManualCodeInput.KeyDown += new KeyEventHandler(CheckboxManualCodeInput_KeyDown);
            // 
            // scannedCode
            // 
            scannedCode.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            scannedCode.Enabled = false;
            scannedCode.Font = new Font(Localization.StringTable.StringSlot004(), 8.25f, FontStyle.Bold, GraphicsUnit.Point, 0);
            scannedCode.Location = new Point(224, 85);
            scannedCode.Margin = new Padding(4);
            scannedCode.Name = Localization.StringTable.StringSlot1491();
            scannedCode.Size = new Size(263, 20);
            scannedCode.TabIndex = 27;
            scannedCode.TextChanged += new EventHandler(ScannedCode_TextChanged);
            // 
            // Form_ParameterFactoryImport
            // 
            AutoScaleDimensions = new SizeF(6f, 13f);
            AutoScaleMode = AutoScaleMode.Font;
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            ClientSize = new Size(662, 368);
            Controls.Add(tableLayoutPanelMain);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            KeyPreview = true;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = Localization.StringTable.StringSlot1492();
            ShowIcon = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = Localization.StringTable.StringSlot273();
            FormClosed += new FormClosedEventHandler(ParameterFactoryImport_FormClosed);
            Shown += new EventHandler(ParameterFactoryImport_Shown);
            KeyDown += new KeyEventHandler(GroupIdCheckBox_KeyDown);
            KeyPress += new KeyPressEventHandler(Form_KeyPress);
            tableLayoutPanelMain.ResumeLayout(false);
            tableLayoutPanelMain.PerformLayout();
            GroupImportTarget.ResumeLayout(false);
            tableLayoutPanelImportTarget.ResumeLayout(false);
            tableLayoutPanelImportTarget.PerformLayout();
            ResumeLayout(false);
        }
    }
}
