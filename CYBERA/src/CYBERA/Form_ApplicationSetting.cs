/*
 * Settings dialog that loads protocol presets, folder lists, log options and scope export paths
 * from Settings into its controls and writes most edits back to Settings as soon as they happen.
 * The constructor fills every control before it attaches the change handlers, Load builds the user
 * level view, and FormClosed writes back the folder lists and the user level state. User level
 * data is kept in static fields, so it outlives one instance of the form and is what the public
 * static name and permission helpers read. A level is unlocked by typing a matching password into
 * textBox5, choosing temporary or permanent mode, and pressing button1. SetUserLevel then redraws
 * the radio buttons from the stored states.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Net;
using System.Windows.Forms;
using App;
using Localization;

namespace CYBERA {
	public class Form_ApplicationSetting:Form {
		/// <summary>
		/// Name/value pair bound to the log level combo box: DisplayMember "Name" supplies the
		/// shown text and ValueMember "Value" supplies what SelectedValue returns.
		/// </summary>
		public class LogLevEntry {
			string v_name;
			LOGLEVEL v_value;

			public string Name { set { v_name = value; } get { return v_name; } }
			public LOGLEVEL Value { set { v_value = value; } get { return v_value; } }

			public LogLevEntry(string n,LOGLEVEL v) {
				Name = n;
				Value = v;
			}
		}
		/// <summary>
		/// Working copy of the AKF folder list. It is edited in step with listBox1, so index i in
		/// this list and index i in the list box are the same entry. It is written back to Settings
		/// only when the form closes.
		/// </summary>
		List<string> Settings_Akfpath = new List<string>();
		/// <summary>
		/// Working copy of the MCG folder list, kept index-aligned with listBox2 and saved on close
		/// in the same way as the AKF list.
		/// </summary>
		List<string> Settings_Mcgpath = new List<string>();
		/// <summary>
		/// Data source for comboBox1. The constructor uses the numeric LOGLEVEL value as the
		/// SelectedIndex, so entry positions are meant to line up with those values.
		/// </summary>
		List<LogLevEntry> LogLevelList = new List<LogLevEntry>() {
			new LogLevEntry("Warning",LOGLEVEL.WARNING),
			new LogLevEntry("Information",LOGLEVEL.INFORMATION),
			new LogLevEntry("Debug",LOGLEVEL.DEBUG),
			new LogLevEntry("Verbose",LOGLEVEL.VERBOSE)
		};
		/// <summary>
		/// Text that textBox5_KeyDown compares against the entered text. A match toggles
		/// Settings.PD32Visible instead of trying a user level password.
		/// </summary>
		private string pd32ToggleCode = StringTable.StringSlot709();
		/// <summary>
		/// Each user level owns a two-bit pair at bit 2*(int)level: the low bit grants read and the
		/// high bit grants write. For a level whose value is 2, the shift is 4, so the read mask is
		/// 0x10 and the write mask is 0x20.
		/// </summary>
		private const ushort READ_ACCESS = 0x01;
		private const ushort WRITE_ACCESS = 0x02;
		/// <summary>
		/// Sets the high bit of all eight pairs (bits 1, 3, …, 15). ANDing with it tests whether
		/// any level at all has write access.
		/// </summary>
		private const ushort WRITE_ACCESS_ODD = 0xaaaa;
		/// <summary>
		/// The declaration order matters because SetUserLevel tests State &gt;= TEMPORARY to decide
		/// visibility, which matches both TEMPORARY and UNLOCKED.
		/// </summary>
		public enum UL_STATE { UNUSED, LOCKED, TEMPORARY, UNLOCKED }
		/// <summary>
		/// Per-level record: the display text, the password that selects the level in textBox5
		/// (empty means it cannot be typed), and the current lock state.
		/// </summary>
		public class ULProp {
			public string Description;
			public string Password;
			public UL_STATE State;
			public ULProp(string d,string p,UL_STATE s) {
				this.Description = d; this.Password = p; this.State = s;
			}
		}
		/// <summary>
		/// Static table shared by every form instance and by the static helpers. The loops walk it
		/// from UL_R to UL_D, and LoadApplicationSetting changes its states and passwords in place.
		/// UNUSED entries are never unlocked, because every unlock path changes only LOCKED
		/// entries.
		/// </summary>
		public static Dictionary<UserLevel2,ULProp> userDesc = new Dictionary<UserLevel2,ULProp>() {
			{ UserLevel2.UL_R, new ULProp("Release","",UL_STATE.LOCKED) },
			{ UserLevel2.UL_B, new ULProp("Beta",   "",UL_STATE.LOCKED) },
			{ UserLevel2.UL_A, new ULProp("Schaltp","Schaltpunktgröße: ",UL_STATE.LOCKED) },
			{ UserLevel2.UL_E, new ULProp("Engineering","Engineer Passwort: ",UL_STATE.LOCKED) },
			{ UserLevel2.UL_4, new ULProp("U4",     "",UL_STATE.UNUSED) },
			{ UserLevel2.UL_5, new ULProp("U5",     "",UL_STATE.UNUSED) },
			{ UserLevel2.UL_P, new ULProp("PLC",    "",UL_STATE.LOCKED) },
			{ UserLevel2.UL_D, new ULProp("Dev",    "",UL_STATE.LOCKED) },
			};
		/// <summary>
		/// Suffix appended to a level name while that level is held as TEMPORARY.
		/// </summary>
		private static string lockedText = " (locked)";
		/// <summary>
		/// The permanently selected level. It is static, so it keeps its value between openings of
		/// the dialog.
		/// </summary>
		static UserLevel2 this_UserLevel;
		/// <summary>
		/// The temporarily selected level. UL_NUL means none, and in that case this_UserLevel is
		/// the active level.
		/// </summary>
		static UserLevel2 this_TmpUserLevel = UserLevel2.UL_NUL;
		#region Constructor
		/// <summary>
		/// Order matters here: the controls are filled from Settings first and the ValueChanged,
		/// CheckedChanged and SelectedIndexChanged handlers are attached afterwards, so loading
		/// does not echo the values straight back into Settings.
		/// </summary>
		public Form_ApplicationSetting() {
			InitializeComponent();
			Logger2.Info("Form_ApplicationSetting");
			Settings_Akfpath = Settings.AkfPathList();
			foreach(string p in Settings_Akfpath) {
				listBox1.Items.Add(p);
			}
			Settings_Mcgpath = Settings.McgPathList();
			foreach(string p in Settings_Mcgpath) {
				listBox2.Items.Add(p);
			}
			// Each protocol in the preset table sets up its own tab and checkbox. A protocol that
			// is hidden, or one that is not allowed below UL_P, is unchecked and hidden, and its
			// tab page is removed.
			foreach(KeyValuePair<PROTOCOL,ProtocolSettings> kvp in Settings.ProtocolPreset()) {
			switch(kvp.Key) {
				case PROTOCOL.TALMERO:
					// Minimum and Maximum are set before Value because NumericUpDown throws when
					// Value is outside its range. The cross limits keep min ≤ max: with a preset
					// of 10..20, the min box allows 1..20 and the max box allows 10..255.
					TalmeroAdrMin.Minimum = 1;
					TalmeroAdrMin.Maximum = kvp.Value.preset.adrMax;
					TalmeroAdrMax.Minimum = kvp.Value.preset.adrMin;
					TalmeroAdrMax.Maximum = 255;
					TalmeroAdrMin.Value = kvp.Value.preset.adrMin;
					TalmeroAdrMax.Value = kvp.Value.preset.adrMax;
					tabPage1.Text = Customize.ProtocolName(kvp.Key);
					checkbox_TALMERO.Text = Customize.ProtocolName(kvp.Key);
					checkbox_TALMERO.Checked = kvp.Value.preset.active;
					// The PLC checkbox starts hidden here and is shown only when a TALMERO_PLC
					// entry is processed and passes its own visibility and level checks.
					checkbox_TALMERO_PLC.Visible = false;
					checkbox_TALMERO_PLC.Checked = false;
					if(!kvp.Value.visible) {
						checkbox_TALMERO.Checked = false;
						checkbox_TALMERO.Visible = false;
						tabControl1.TabPages.Remove(tabPage1);
					}
					break;
				case PROTOCOL.TALMERO_PLC:
					checkbox_TALMERO_PLC.Text = Customize.ProtocolName(kvp.Key);
					checkbox_TALMERO_PLC.Checked = kvp.Value.preset.active;
					checkbox_TALMERO_PLC.Visible = true;
					// The PLC variant needs UL_P or higher in addition to the preset's visible
					// flag.
					if(!kvp.Value.visible || (Settings.UserLevel<UserLevel2.UL_P)) {
						checkbox_TALMERO_PLC.Checked = false;
						checkbox_TALMERO_PLC.Visible = false;
					}
					break;
				case PROTOCOL.TALMERO_TCP:
					checkbox_TALMERO_TCP.Text = Customize.ProtocolName(kvp.Key);
					checkbox_TALMERO_TCP.Checked = kvp.Value.preset.active;
					checkbox_TALMERO_TCP.Visible = true;
					Settings_IpAdr.Text = Settings.IpAddress(kvp.Key);
					// The TCP checkbox and its IP tab depend only on the user level, not on the
					// preset's visible flag.
					if(Settings.UserLevel<UserLevel2.UL_P) {
						checkbox_TALMERO_TCP.Checked = false;
						checkbox_TALMERO_TCP.Visible = false;
						tabControl1.TabPages.Remove(tabPage6);
					}
					break;
				case PROTOCOL.PD16:
					PD16AdrMin.Minimum = 1;
					PD16AdrMin.Maximum = kvp.Value.preset.adrMax;
					PD16AdrMax.Minimum = kvp.Value.preset.adrMin;
					PD16AdrMax.Maximum = 127;
					PD16AdrMin.Value = kvp.Value.preset.adrMin;
					PD16AdrMax.Value = kvp.Value.preset.adrMax;
					tabPage2.Text = Customize.ProtocolName(kvp.Key);
					checkbox_PD16.Text = Customize.ProtocolName(kvp.Key);
					checkbox_PD16.Checked = kvp.Value.preset.active;
					if(!kvp.Value.visible) {
						checkbox_PD16.Checked = false;
						checkbox_PD16.Visible = false;
						tabControl1.TabPages.Remove(tabPage2);
					}
					break;
				case PROTOCOL.PD32:
					// PD32 appears only if both the global PD32Visible switch (toggled through
					// textBox5) and the preset allow it.
					if(Settings.PD32Visible && kvp.Value.visible) {
						tabPage3.Text = Customize.ProtocolName(kvp.Key);
						checkbox_PD32.Text = Customize.ProtocolName(kvp.Key);
						checkbox_PD32.Checked = kvp.Value.preset.active;
						Settings.PD32Visible = true;
					}
					else {
						checkbox_PD32.Checked = false;
						checkbox_PD32.Visible = false;
						tabControl1.TabPages.Remove(tabPage3);
					}
					break;
				case PROTOCOL.MODBUS:
					ModbusAdrMin.Minimum = 1;
					ModbusAdrMin.Maximum = kvp.Value.preset.adrMax;
					ModbusAdrMax.Minimum = kvp.Value.preset.adrMin;
					ModbusAdrMax.Maximum = 247;
					ModbusAdrMin.Value = kvp.Value.preset.adrMin;
					ModbusAdrMax.Value = kvp.Value.preset.adrMax;
					tabPage4.Text = Customize.ProtocolName(kvp.Key);
					checkbox_Modbus.Text = Customize.ProtocolName(kvp.Key);
					checkbox_Modbus.Checked = kvp.Value.preset.active;
					if(!kvp.Value.visible || (Settings.UserLevel<UserLevel2.UL_P)) {
						checkbox_Modbus.Checked = false;
						checkbox_Modbus.Visible = false;
						tabControl1.TabPages.Remove(tabPage4);
					}
					break;
				// RAW has no controls on this form.
				case PROTOCOL.RAW:
					break;
				}
			}
			TalmeroAdrMax.ValueChanged+=TalmeroAdrMax_ValueChanged;
			TalmeroAdrMin.ValueChanged+=TalmeroAdrMin_ValueChanged;
			PD16AdrMax.ValueChanged+=PD16AdrMax_ValueChanged;
			PD16AdrMin.ValueChanged+=PD16AdrMin_ValueChanged;
			ModbusAdrMin.ValueChanged+=ModbusAdrMin_ValueChanged;
			ModbusAdrMax.ValueChanged+=ModbusAdrMax_ValueChanged;
			checkbox_TALMERO.CheckedChanged+=checkbox_TALMERO_CheckedChanged;
			checkbox_PD16.CheckedChanged+=checkbox_PD16_CheckedChanged;
			checkbox_PD32.CheckedChanged+=checkbox_PD32_CheckedChanged;
			checkbox_TALMERO_TCP.CheckedChanged+=checkbox_TALMERO_TCP_CheckedChanged;
			checkbox_TALMERO_PLC.CheckedChanged+=checkbox_TALMERO_PLC_CheckedChanged;
			checkbox_Modbus.CheckedChanged+=checkbox_Modbus_CheckedChanged;
			// Both the binding context and the data source are set before SelectedIndex, so the
			// bound items are available when the index is set below.
			Modbus_Baudrate.BindingContext = this.BindingContext;
			Modbus_Baudrate.DataSource = ModbusProtocol.baudrateList;
			Modbus_Baudrate.DisplayMember = "Name";
			Modbus_Baudrate.ValueMember = "Value";
			int baudrateType = Settings.ProtocolPreset(PROTOCOL.MODBUS).preset.baudrate;
			// If the stored baud rate is not in the list, FindIndex returns -1 and the combo box
			// shows no selection. The handler is attached only after this line, so this does not
			// rewrite the preset.
			Modbus_Baudrate.SelectedIndex =	ModbusProtocol.baudrateList.FindIndex(q=>q.Value==baudrateType);
			Modbus_Baudrate.SelectedIndexChanged+=Modbus_Baudrate_SelectedIndexChanged;
			Modbus_Parity.BindingContext = this.BindingContext;
			Modbus_Parity.DataSource = ModbusProtocol.parityList;
			Modbus_Parity.DisplayMember = "Name";
			Modbus_Parity.ValueMember = "Value";
			int parityType = Settings.ProtocolPreset(PROTOCOL.MODBUS).preset.parity;
			Modbus_Parity.SelectedIndex =	ModbusProtocol.parityList.FindIndex(q=>q.Value==parityType);
			Modbus_Parity.SelectedIndexChanged+=Modbus_Parity_SelectedIndexChanged;
			Modbus_Scan.Checked = Settings.ProtocolPreset(PROTOCOL.MODBUS).preset.scan;
			Modbus_Scan.CheckedChanged+=Modbus_Scan_CheckedChanged;
			// checkBox1's CheckedChanged was already wired in InitializeComponent, so if the
			// stored value is true, this assignment runs LogFile_Click and restarts the logger
			// during construction.
			checkBox1.Checked = Settings.LogFile;
			comboBox1.BindingContext = this.BindingContext;
			comboBox1.DataSource = LogLevelList;
			comboBox1.DisplayMember = "Name";
			comboBox1.ValueMember = "Value";
			// A stored level whose numeric value is at least the number of list entries falls back
			// to WARNING. Otherwise its numeric value is used directly as the index.
			comboBox1.SelectedIndex = (int)(((int)Settings.LogLevel>=comboBox1.Items.Count)?LOGLEVEL.WARNING:Settings.LogLevel);
			comboBox1.SelectedIndexChanged+=ComboBox1_SelectedIndexChanged;
			textBox2.Text = Settings.ScopePngPath;
			textBox4.Text = Settings.ScopeCsvPath;
			// Resolves the active user level before the form is shown. Load then draws it through
			// InitDefaultSettings.
			LoadApplicationSetting();
		} //Constructor
		/// <summary>
		/// Runs after the constructor. By now the selection handlers are attached, so reapplying
		/// the stored Modbus selections can write the same values back to the preset.
		/// </summary>
		private void Form_Setting_Load(object v,EventArgs e) {
			Logger2.Info("Form_Setting_Load");
			InitDefaultSettings();
			Modbus_Baudrate.SelectedIndex = ModbusProtocol.baudrateList.FindIndex(q=>q.Value==Settings.ProtocolPreset(PROTOCOL.MODBUS).preset.baudrate);
			Modbus_Parity.SelectedIndex = ModbusProtocol.parityList.FindIndex(q=>q.Value==Settings.ProtocolPreset(PROTOCOL.MODBUS).preset.parity);
		} //Form_Setting_Load
		/// <summary>
		/// The folder lists are saved only here. Edits made through the add/delete buttons are lost
		/// if the process ends without the form closing.
		/// </summary>
		private void Form_Setting_FormClosed(object v,FormClosedEventArgs e) {
			Settings.AkfPathList(Settings_Akfpath);
			Settings.McgPathList(Settings_Mcgpath);
			SaveApplicationSetting();
			Logger2.Info("Form_Setting_FormClosed");
		} //Form_Setting_FormClosed
		#endregion Constructor

		#region Function Callbacks
		/// <summary>
		/// Adds the chosen folder to both the working list and listBox1 so the two keep the same
		/// indexes. Cancelling the dialog changes nothing.
		/// </summary>
		private void OpenFolderButton_Click(object v,EventArgs e) {
			FolderBrowserDialog fbd = new FolderBrowserDialog();
			fbd.RootFolder = Environment.SpecialFolder.MyComputer;
			fbd.SelectedPath = Settings.GetUserPath();
			if(fbd.ShowDialog()==DialogResult.OK) {
				Settings_Akfpath.Add(fbd.SelectedPath);
				listBox1.Items.Add(fbd.SelectedPath);
			}
		} // OpenFolderButton_Click
		/// <summary>
		/// Removes the same index from the list box and the working list. With no selection,
		/// SelectedIndex is -1 and nothing is removed.
		/// </summary>
		private void DeleteFolderButton_Click(object v,EventArgs e) { int index = listBox1.SelectedIndex; if(index>=0) { listBox1.Items.RemoveAt(index); Settings_Akfpath.RemoveAt(index); } } // DeleteFolderButton_Click
		/// <summary>
		/// The chosen maximum becomes the ceiling of the min box, so the lower bound cannot pass
		/// the upper one. The preset is then read, changed and stored back as a whole. The other
		/// address handlers work the same way.
		/// </summary>
		private void TalmeroAdrMax_ValueChanged(object v,EventArgs e) {
			TalmeroAdrMin.Maximum = TalmeroAdrMax.Value;
			ProtocolSettings ps = Settings.ProtocolPreset(PROTOCOL.TALMERO);
			ps.preset.adrMax = (int)TalmeroAdrMax.Value;
			Settings.ProtocolPreset(PROTOCOL.TALMERO,ps);
		} // TalmeroAdrMax_ValueChanged
		private void TalmeroAdrMin_ValueChanged(object v,EventArgs e) {
			TalmeroAdrMax.Minimum = TalmeroAdrMin.Value;
			ProtocolSettings ps = Settings.ProtocolPreset(PROTOCOL.TALMERO);
			ps.preset.adrMin = (int)TalmeroAdrMin.Value;
			Settings.ProtocolPreset(PROTOCOL.TALMERO,ps);
		} // TalmeroAdrMin_ValueChanged
		private void PD16AdrMax_ValueChanged(object v,EventArgs e) {
			PD16AdrMin.Maximum = PD16AdrMax.Value;
			ProtocolSettings ps = Settings.ProtocolPreset(PROTOCOL.PD16);
			ps.preset.adrMax = (int)PD16AdrMax.Value;
			Settings.ProtocolPreset(PROTOCOL.PD16,ps);
		} // PD16AdrMax_ValueChanged
		private void PD16AdrMin_ValueChanged(object v,EventArgs e) {
			PD16AdrMax.Minimum = PD16AdrMin.Value;
			ProtocolSettings ps = Settings.ProtocolPreset(PROTOCOL.PD16);
			ps.preset.adrMin = (int)PD16AdrMin.Value;
			Settings.ProtocolPreset(PROTOCOL.PD16,ps);
		} // PD16AdrMin_ValueChanged
		private void ResetWindowPositionsButton_Click(object v,EventArgs e) {
			Settings.ClearWindowPositions();
		} // ResetWindowPositionsButton_Click
		private void ClearWatchListButton_Click(object v,EventArgs e) {
			Settings.ClearWatchEntries();
		} // ClearWatchListButton_Click
		private void ClearScopeListButton_Click(object v,EventArgs e) {
			Settings.ClearScopeEntries();
		} // ClearScopeListButton_Click
		/// <summary>
		/// Wired to CheckedChanged. Every change stores the flag and restarts the logger so that it
		/// takes effect at once.
		/// </summary>
		private void LogFile_Click(object v,EventArgs e) { Settings.LogFile = ((CheckBox)v).Checked?true:false; AppLogger.Restart(); } // LogFile_Click
		private void ComboBox1_SelectedIndexChanged(object v,EventArgs e) {
			// SelectedValue is the LOGLEVEL from the bound LogLevEntry, via ValueMember "Value".
			Settings.LogLevel = (LOGLEVEL)((ComboBox)v).SelectedValue;
			Logger2.Debug(String.Format("Set LogLevel = {0}",Settings.LogLevel));
		} //ComboBox1_SelectedIndexChanged
		/// <summary>
		/// Only fills textBox2. Settings.ScopePngPath is updated by textBox2's TextChanged handler
		/// (sp_Button4_Validating), so typed edits are saved as well.
		/// </summary>
		private void sp_Button4_Click(object v,EventArgs e) {
			FolderBrowserDialog fbd = new FolderBrowserDialog();
			fbd.RootFolder = Environment.SpecialFolder.Desktop;
			fbd.SelectedPath = Settings.ScopePngPath;
			SendKeys.Send("{ESC}");
			if(fbd.ShowDialog()==DialogResult.OK) {
				textBox2.Text = fbd.SelectedPath;
			}
		}
		/// <summary>
		/// Wired to textBox2.TextChanged, so every keystroke updates Settings.ScopePngPath.
		/// </summary>
		private void sp_Button4_Validating(object v,EventArgs e) {
			Settings.ScopePngPath = textBox2.Text;;
		}
		/// <summary>
		/// Same pattern as sp_Button4_Click, but for the CSV path in textBox4.
		/// </summary>
		private void sp_Button1_Click(object v,EventArgs e) {
			FolderBrowserDialog fbd = new FolderBrowserDialog();
			fbd.RootFolder = Environment.SpecialFolder.Desktop;
			fbd.SelectedPath = Settings.ScopeCsvPath;
			SendKeys.Send("{ESC}");
			if(fbd.ShowDialog()==DialogResult.OK) {
				textBox4.Text = fbd.SelectedPath;
			}
		}
		/// <summary>
		/// Wired to textBox4.TextChanged, so every keystroke updates Settings.ScopeCsvPath.
		/// </summary>
		private void sp_Button1_Validating(object v,EventArgs e) {
			Settings.ScopeCsvPath = textBox4.Text;;
		}
		/// <summary>
		/// Changes the active flag in place on the dictionary entry and writes the whole dictionary
		/// back. If the protocol key is missing, the dictionary is written back unchanged. The
		/// other protocol checkboxes use the same pattern.
		/// </summary>
		private void checkbox_TALMERO_CheckedChanged(object v,EventArgs e) {
			Dictionary<PROTOCOL,ProtocolSettings> pp = Settings.ProtocolPreset();
			if(pp.ContainsKey(PROTOCOL.TALMERO)) pp[PROTOCOL.TALMERO].preset.active = ((CheckBox)v).Checked?true:false;
			Settings.ProtocolPreset(pp);
		} // checkbox_TALMERO_CheckedChanged
		private void checkbox_TALMERO_PLC_CheckedChanged(object v,EventArgs e) {
			Dictionary<PROTOCOL,ProtocolSettings> pp = Settings.ProtocolPreset();
			if(pp.ContainsKey(PROTOCOL.TALMERO_PLC)) pp[PROTOCOL.TALMERO_PLC].preset.active = ((CheckBox)v).Checked?true:false;
			Settings.ProtocolPreset(pp);
		} // checkbox_TALMERO_PLC_CheckedChanged
		private void checkbox_TALMERO_TCP_CheckedChanged(object v,EventArgs e) {
			Dictionary<PROTOCOL,ProtocolSettings> pp = Settings.ProtocolPreset();
			if(pp.ContainsKey(PROTOCOL.TALMERO_TCP)) pp[PROTOCOL.TALMERO_TCP].preset.active = ((CheckBox)v).Checked?true:false;
			Settings.ProtocolPreset(pp);
		} // checkbox_TALMERO_TCP_CheckedChanged
		/// <summary>
		/// Wired to KeyDown. The address is applied only when Return is pressed and the text
		/// parses. IPAddress.TryParse also accepts shorthand forms, for example a single number.
		/// Text that fails to parse leaves the stored address as it was.
		/// </summary>
		private void Settings_IpAdr_KeyUp(object v,KeyEventArgs e) {
			if(e.KeyCode==Keys.Return) {
				IPAddress ip;
				if(IPAddress.TryParse(Settings_IpAdr.Text,out ip))
					Settings.IpAddress(PROTOCOL.TALMERO_TCP,Settings_IpAdr.Text);
				else {
					TalmeroMessageBox.Show("Bad IP!","Error: Bad IP",MessageBoxButtons.OK,MessageBoxIcon.Exclamation);
				}
			}
		} //Settings_IpAdr_KeyUp
		private void checkbox_PD16_CheckedChanged(object v,EventArgs e) {
			Dictionary<PROTOCOL,ProtocolSettings> pp = Settings.ProtocolPreset();
			if(pp.ContainsKey(PROTOCOL.PD16)) pp[PROTOCOL.PD16].preset.active = ((CheckBox)v).Checked?true:false;
			Settings.ProtocolPreset(pp);
		} // checkbox_PD16_CheckedChanged
		private void checkbox_PD32_CheckedChanged(object v,EventArgs e) {
			Dictionary<PROTOCOL,ProtocolSettings> pp = Settings.ProtocolPreset();
			if(pp.ContainsKey(PROTOCOL.PD32)) pp[PROTOCOL.PD32].preset.active = ((CheckBox)v).Checked?true:false;
			Settings.ProtocolPreset(pp);
		} // checkbox_PD32_CheckedChanged
		private void checkbox_Modbus_CheckedChanged(object v,EventArgs e) {
			Dictionary<PROTOCOL,ProtocolSettings> pp = Settings.ProtocolPreset();
			if(pp.ContainsKey(PROTOCOL.MODBUS)) pp[PROTOCOL.MODBUS].preset.active = ((CheckBox)v).Checked?true:false;
			Settings.ProtocolPreset(pp);
		} // checkbox_Modbus_CheckedChanged
		/// <summary>
		/// Mirrors the Talmero handlers: the new minimum becomes the floor of the max box before
		/// the preset is updated.
		/// </summary>
		private void ModbusAdrMin_ValueChanged(object v,EventArgs e) {
			ModbusAdrMax.Minimum = ModbusAdrMin.Value;
			ProtocolSettings ps = Settings.ProtocolPreset(PROTOCOL.MODBUS);
			ps.preset.adrMin = (int)ModbusAdrMin.Value;
			Settings.ProtocolPreset(PROTOCOL.MODBUS,ps);
		} // ModbusAdrMin_ValueChanged
		private void ModbusAdrMax_ValueChanged(object v,EventArgs e) {
			ModbusAdrMin.Maximum = ModbusAdrMax.Value;
			ProtocolSettings ps = Settings.ProtocolPreset(PROTOCOL.MODBUS);
			ps.preset.adrMax = (int)ModbusAdrMax.Value;
			Settings.ProtocolPreset(PROTOCOL.MODBUS,ps);
		} // ModbusAdrMax_ValueChanged
		private void Modbus_Baudrate_SelectedIndexChanged(object v,EventArgs e) {
			ProtocolSettings ps = Settings.ProtocolPreset(PROTOCOL.MODBUS);
			// SelectedValue is the Value member of the selected baud rate entry and is stored as
			// the preset's baudrate.
			ps.preset.baudrate = (int)((ComboBox)v).SelectedValue;
			Settings.ProtocolPreset(PROTOCOL.MODBUS,ps);
			Logger2.Info(string.Format("Set {0,6} Baud",ps.preset.baudrate));
		} // Modbus_Baudrate_SelectedIndexChanged
		private void Modbus_Parity_SelectedIndexChanged(object v,EventArgs e) {
			ProtocolSettings ps = Settings.ProtocolPreset(PROTOCOL.MODBUS);
			ps.preset.parity = (int)((ComboBox)v).SelectedValue;
			Settings.ProtocolPreset(PROTOCOL.MODBUS,ps);
			Logger2.Info(string.Format("Set 8{0}",ps.preset.parity));
		} // Modbus_Parity_SelectedIndexChanged
		private void Modbus_Scan_CheckedChanged(object v,EventArgs e) {
			ProtocolSettings ps = Settings.ProtocolPreset(PROTOCOL.MODBUS);
			ps.preset.scan = ((CheckBox)v).Checked?true:false;
			Settings.ProtocolPreset(PROTOCOL.MODBUS,ps);
			Logger2.Info(String.Format("Set Scan = {0}",ps.preset.scan));
		} // Modbus_Scan_CheckedChanged
		/// <summary>
		/// Same as OpenFolderButton_Click, but for the MCG list and listBox2.
		/// </summary>
		private void OpenFolderButton2_Click(object v,EventArgs e) {
			FolderBrowserDialog fbd = new FolderBrowserDialog();
			fbd.RootFolder = Environment.SpecialFolder.MyComputer;
			fbd.SelectedPath = Settings.GetUserPath();
			if(fbd.ShowDialog()==DialogResult.OK) {
				Settings_Mcgpath.Add(fbd.SelectedPath);
				listBox2.Items.Add(fbd.SelectedPath);
			}
		} // OpenFolderButton2_Click
		/// <summary>
		/// Removes the selected MCG entry from both views at the same index. It does nothing when
		/// no entry is selected.
		/// </summary>
		private void DeleteFolderButton2_Click_1(object v,EventArgs e) { int index = listBox2.SelectedIndex; if(index>=0) { listBox2.Items.RemoveAt(index); Settings_Mcgpath.RemoveAt(index); } } // DeleteFolderButton2_Click_1

		#endregion Function Callbacks

		/// <summary>
		/// Works out the starting level. An unknown stored level becomes UL_B. A missing or short
		/// unlock list is replaced with all-false values. Stored flags, or a DEV build string,
		/// unlock LOCKED levels. R and B are always unlocked. A level that is still not unlocked
		/// falls back to UL_R.
		/// </summary>
		private void LoadApplicationSetting() {
			string userName = Environment.UserName;
			string domainName = Environment.UserDomainName;
			Logger2.Debug($"UserLevel allocated for {domainName}\\{userName}");
			this_UserLevel = Settings.UserLevel;
			if(!userDesc.ContainsKey(this_UserLevel)) this_UserLevel = UserLevel2.UL_B;
			// bitList is indexed by (int)t in the loop below, so it needs at least one flag per
			// userDesc entry.
			if(Settings.UserLevelUnlocked().Count<userDesc.Count)
				Settings.UserLevelUnlocked(new List<bool>(new bool[userDesc.Count]));
			List<string> pwd = Customize.ExtraEntries;
			// The two passwords are replaced only when exactly two extra entries exist. An empty
			// entry keeps the default.
			if(pwd.Count==2) {
				Logger2.Debug("Access passwords for hidden user levels regenerated!");
				if(!string.IsNullOrEmpty(pwd[0])) userDesc[UserLevel2.UL_A].Password = pwd[0];
				if(!string.IsNullOrEmpty(pwd[1])) userDesc[UserLevel2.UL_E].Password = pwd[1];
			}
			List<bool> bitList = Settings.UserLevelUnlocked();
			for(UserLevel2 t = UserLevel2.UL_R;t<=UserLevel2.UL_D;t++) {
				// Only LOCKED entries can change here, so UNUSED levels stay unusable even in a
				// DEV build.
				if(userDesc[t].State==UL_STATE.LOCKED) {
					if(bitList[(int)t])
						userDesc[t].State = UL_STATE.UNLOCKED;
					if(Settings.CYBERA_DEV_String.Contains("DEV"))
						userDesc[t].State = UL_STATE.UNLOCKED;
				}
			}
			userDesc[UserLevel2.UL_R].State = UL_STATE.UNLOCKED;
			userDesc[UserLevel2.UL_B].State = UL_STATE.UNLOCKED;
			if(userDesc[this_UserLevel].State!=UL_STATE.UNLOCKED) this_UserLevel = UserLevel2.UL_R;
			Settings.UserLevel = this_UserLevel;
			Logger2.Debug(string.Format("User privileges level case Name={0}",this_UserLevel));
		}
		/// <summary>
		/// Called from Load. Resets the logon area (label text, button1 hidden) and then draws the
		/// level radio buttons.
		/// </summary>
		private void InitDefaultSettings() {
			ToolTip toolTip = new ToolTip();
			toolTip.SetToolTip(button2,"Right-click to unlock");
			toolTip.SetToolTip(button6,"Right-click to unlock");
			toolTip.SetToolTip(button7,"Right-click to unlock");
			toolTip.SetToolTip(button8,"Right-click to unlock");
			labelUserLevel.Text = "n/a";
			button1.Visible = false;
			SetUserLevel();
		}
		/// <summary>
		/// Writes the unlock flags in UL_R..UL_D order, the same indexing LoadApplicationSetting
		/// reads them back with. Only UNLOCKED counts, so TEMPORARY levels are stored as not
		/// unlocked.
		/// </summary>
		private void SaveApplicationSetting() {
			Settings.UserLevel = this_UserLevel;
			Settings.TmpUserLevel = this_TmpUserLevel;
			List<bool> bitList = new List<bool>();
			for(UserLevel2 t = UserLevel2.UL_R;t<=UserLevel2.UL_D;t++) {
				bitList.Add(userDesc[t].State==UL_STATE.UNLOCKED);
			}
			Settings.UserLevelUnlocked(bitList);
			Logger2.Debug(string.Format("User privileges level written case Name={0}, Tmp={1}",this_UserLevel,this_TmpUserLevel));
		}
		/// <summary>
		/// CheckedChanged fires both for the button being cleared and for the one being set, so
		/// only the checked one is acted on. The Tag must hold a number convertible to UInt16.
		/// LOCKED and UNUSED levels are ignored.
		/// </summary>
		private void Button_UserLevel_Click(object v,EventArgs e) {
			RadioButton rb = (v as RadioButton);
			if(rb.Checked) {
				textBox5.Text = "n/a";
				UserLevel2 x = (UserLevel2)Convert.ToUInt16(rb.Tag);
				switch(userDesc[x].State) {
					case UL_STATE.TEMPORARY: this_TmpUserLevel = x; break;
					case UL_STATE.UNLOCKED: this_UserLevel = x; this_TmpUserLevel = UserLevel2.UL_NUL; break;
				}
				Logger2.Debug(string.Format("User privileges level case Name={0}, Tmp={1}",this_UserLevel,this_TmpUserLevel));
			}
		}
		/// <summary>
		/// First, the permanent level is lowered step by step while it is not UNLOCKED. Because the
		/// loop keeps counting down, a level decremented onto another non-unlocked level is lowered
		/// again, until it reaches an unlocked level or UL_R. Then the temporary level, if set,
		/// takes the checked radio button.
		/// </summary>
		private void SetUserLevel() {
			string desc = "n/a";
			UserLevel2 ulMainSelected = UserLevel2.UL_NUL;
			for(UserLevel2 t = UserLevel2.UL_D;t>UserLevel2.UL_R;t--) {
				if(t==this_UserLevel&&userDesc[t].State!=UL_STATE.UNLOCKED) this_UserLevel = this_UserLevel-1;
			}
			if(this_TmpUserLevel!=UserLevel2.UL_NUL)
				ulMainSelected = this_TmpUserLevel;
			else
				ulMainSelected = this_UserLevel;
			for(UserLevel2 t = UserLevel2.UL_R;t<=UserLevel2.UL_D;t++) {
				string text = userDesc[t].Description;
				switch(userDesc[t].State) {
					// desc is built only for the debug log line below and shows each level's state
					// in loop order.
					case UL_STATE.TEMPORARY: text+=lockedText; desc+=" + (locked)"; break;
					case UL_STATE.UNLOCKED: desc+=" + (unlocked)"; break;
					default: desc+=" + n/v"; break;
				}
				switch(t) {
					case UserLevel2.UL_R: radioButton5.Text = text; radioButton5.Checked = ulMainSelected==t; break;
					case UserLevel2.UL_B: radioButton6.Text = text; radioButton6.Checked = ulMainSelected==t; break;
					case UserLevel2.UL_A: radioButton7.Text = text; radioButton7.Checked = ulMainSelected==t;
						// Optional levels show their radio button and unlock button only when
						// TEMPORARY or UNLOCKED. R and B are always shown. Setting Checked here
						// can fire Button_UserLevel_Click.
						radioButton7.Visible = userDesc[t].State>=UL_STATE.TEMPORARY; button2.Visible = userDesc[t].State>=UL_STATE.TEMPORARY; break;
					case UserLevel2.UL_E: radioButton2.Text = text; radioButton2.Checked = ulMainSelected==t;
						radioButton2.Visible = userDesc[t].State>=UL_STATE.TEMPORARY; button6.Visible = userDesc[t].State>=UL_STATE.TEMPORARY; break;
					case UserLevel2.UL_P: radioButton4.Text = text; radioButton4.Checked = ulMainSelected==t;
						radioButton4.Visible = userDesc[t].State>=UL_STATE.TEMPORARY; button7.Visible = userDesc[t].State>=UL_STATE.TEMPORARY; break;
					case UserLevel2.UL_D: radioButton1.Text = text; radioButton1.Checked = ulMainSelected==t;
						radioButton1.Visible = userDesc[t].State>=UL_STATE.TEMPORARY; button8.Visible = userDesc[t].State>=UL_STATE.TEMPORARY; break;
				}
			}
			Logger2.Debug("User privileges level = "+desc);
		}
		/// <summary>
		/// Reads Settings rather than the form's fields, so it reflects whatever was last saved or
		/// assigned there.
		/// </summary>
		public static string UserLevelName() {
			if(Settings.TmpUserLevel==UserLevel2.UL_NUL)
				return userDesc[Settings.UserLevel].Description;
			else
				return userDesc[Settings.TmpUserLevel].Description+lockedText;
		}
		/// <summary>
		/// Example: at a level with value 3, the read mask is 0x01 &lt;&lt; 6 = 0x40, so the result
		/// is true only if bit 6 of accessRights is set. The write check uses 0x02 &lt;&lt; 6 =
		/// 0x80.
		/// </summary>
		public static bool UserLevelViewPermission(ushort accessRights) { return Convert.ToBoolean((READ_ACCESS<<(2*(int)Settings.UserLevel))&accessRights)?true:false; }
		public static bool UserLevelWritePermission(ushort accessRights) { return Convert.ToBoolean((WRITE_ACCESS<<(2*(int)Settings.UserLevel))&accessRights)?true:false; }
		/// <summary>
		/// Same tests as the pair above, but for a given level instead of Settings.UserLevel.
		/// </summary>
		public static bool UserLevelViewPermission(ushort accessRights,UserLevel2 userLevel) { return Convert.ToBoolean((READ_ACCESS<<(2*(int)userLevel))&accessRights)?true:false; }
		public static bool UserLevelWritePermission(ushort accessRights,UserLevel2 userLevel) { return Convert.ToBoolean((WRITE_ACCESS<<(2*(int)userLevel))&accessRights)?true:false; }
		public static bool UserLevelAnyWritePermission(ushort accessRights) { return Convert.ToBoolean(WRITE_ACCESS_ODD&accessRights)?true:false; }
		/// <summary>
		/// Reads eight two-bit pairs from the lowest level upward and writes them right to left
		/// into c[7]..c[0]. Both 2 and 3 show 'w'. Example: 0x0006 has pairs 2 then 1, giving
		/// "xxxxxxrw" in the first eight characters. The last two slots of the ten-character buffer
		/// are never assigned.
		/// </summary>
		public static string PermissionsToString(ushort accessRights) { //  Characters: x=none, r=read, w=write
			char[] c = new char[10];
			for(int i = 0;i<8;accessRights >>= 2,i++) {
				switch(accessRights&3) {
					case 0: c[7-i] = 'x'; break;
					case 1: c[7-i] = 'r'; break;
					case 2:
					case 3: c[7-i] = 'w'; break;
				}
			}
			return new string(c);
		}
		/// <summary>
		/// Return first checks the PD32 toggle text, then tries each non-empty level password. A
		/// match arms button1 in temporary mode instead of changing the level right away. Ctrl+P
		/// flips between temporary and permanent while button1 is armed. Any other key except Ctrl
		/// alone disarms it.
		/// </summary>
		private void textBox5_KeyDown(object v,KeyEventArgs e) {
			switch(e.KeyCode) {
				case Keys.Return:
					if(String.Compare(textBox5.Text,pd32ToggleCode)==0) {
						Settings.PD32Visible = !Settings.PD32Visible;
						TalmeroMessageBox.Show("PD32 "+(Settings.PD32Visible?"enabled.":"disabled."),"Info: PD32",
							MessageBoxButtons.OK,MessageBoxIcon.Exclamation);
						textBox5.Text = "n/a";
					}
					else {
						bool release = false;
						foreach(KeyValuePair<UserLevel2,ULProp> kvp in userDesc) {
							if(kvp.Value.Password.Length>0 && String.Compare(textBox5.Text,kvp.Value.Password)==0) {
								Logger2.Debug(String.Format("Attempting access to user level '{0}'!",kvp.Key));
								ULUnlock = kvp.Key;
								ULUnlockMode = true;
								labelUserLevel.Text = userDesc[ULUnlock].Description+lockedText;
								button1.Visible = true;
								release = true;
								break;
							}
						}
						if(!release) {
							TalmeroMessageBox.Show("Logon failed!","Error : Logon",
								MessageBoxButtons.OK,MessageBoxIcon.Exclamation);
							textBox5.Text = "n/a";
						}
						SetUserLevel();
					}
					// Marks Return as handled so the key press is not passed on to the text box.
					e.Handled = e.SuppressKeyPress = true;
					break;
				// Ctrl on its own is ignored so that holding it down for Ctrl+P does not disarm
				// button1.
				case Keys.ControlKey: break;
				default:
					if(e.KeyData==(Keys.Control|Keys.P)) {
						if(button1.Visible) {
							ULUnlockMode = !ULUnlockMode;
							labelUserLevel.Text = userDesc[ULUnlock].Description+(ULUnlockMode?lockedText:"n/a");
						}
					}
					else {
						labelUserLevel.Text = "n/a";
						button1.Visible = false;
					}
					break;
			}
		}
		/// <summary>
		/// The level found by the last successful password match, and the mode chosen for it: true
		/// means a temporary hold, false means a permanent unlock. Both are used by button1_Click.
		/// </summary>
		private static UserLevel2 ULUnlock = UserLevel2.UL_NUL;
		private static bool ULUnlockMode = true;
		/// <summary>
		/// The Tag of the clicked button names the level to return to LOCKED. SetUserLevel then
		/// drops the permanent level below it if needed.
		/// </summary>
		private void Button_Unlock(object v,EventArgs e) {
			UserLevel2 ulx = (UserLevel2)Convert.ToUInt16((v as Button).Tag);
			userDesc[ulx].State = UL_STATE.LOCKED;
			SetUserLevel();
		}
		/// <summary>
		/// When the first character is typed, the UL_P and UL_D passwords are recomputed from the
		/// current time. The password therefore depends on the minute the typing started.
		/// </summary>
		private void textBox5_KeyUp(object v,KeyEventArgs e) {
			if(textBox5.Text.Length==1) {
				DateTime dt = DateTime.Now;
				int cyclicTimeValue = dt.Hour*100+dt.Minute;
				int cyclicTimeInverted = 0;
				int cyclicSum = 0;
				double cyclicDecimalInverted = 0;
				// Example at 09:05 (value 905): the digits 5, 0, 9, 0 sum to 14, and their tens
				// complements (10-d)%10 are 5, 0, 1, 0. Placed back by digit position, these give
				// 105. The suffix becomes "0105" + "14".
				for(int i = 0;i<4;i++) {
					cyclicTimeInverted += cyclicTimeValue%10;
					cyclicSum = (10-cyclicTimeValue%10)%10;
					cyclicDecimalInverted += cyclicSum*Math.Pow(10,i);
					cyclicTimeValue /= 10;
				}
				userDesc[UserLevel2.UL_P].Password = "PLC_"+cyclicDecimalInverted.ToString().PadLeft(4,'0')+cyclicTimeInverted.ToString().PadLeft(2,'0');
				userDesc[UserLevel2.UL_D].Password = "Dev_"+cyclicDecimalInverted.ToString().PadLeft(4,'0')+cyclicTimeInverted.ToString().PadLeft(2,'0');
				if(Settings.CYBERA_DEV_String.Contains("DEV")) {
					Logger2.Debug("User level #P passwd regenerated");
					Logger2.Debug("User level #D passwd regenerated");
				}
			}
		}
		/// <summary>
		/// Returns any level still held as TEMPORARY to LOCKED first, so at most one temporary
		/// level exists at a time.
		/// </summary>
		private void button1_Click(object v,EventArgs e) {
			for(UserLevel2 t = UserLevel2.UL_R;t<=UserLevel2.UL_D;t++) {
				if(userDesc[t].State==UL_STATE.TEMPORARY) userDesc[t].State = UL_STATE.LOCKED;
			}
			if(ULUnlockMode) {
				this_TmpUserLevel = ULUnlock;
				userDesc[this_TmpUserLevel].State = UL_STATE.TEMPORARY;
			}
			else {
				this_UserLevel = ULUnlock;
				userDesc[this_UserLevel].State = UL_STATE.UNLOCKED;
				this_TmpUserLevel = UserLevel2.UL_NUL;
				// A permanent unlock also unlocks every LOCKED level below the chosen one, down to
				// just above UL_R. UNUSED levels are skipped.
				for(UserLevel2 t = this_UserLevel;t>UserLevel2.UL_R;t--) {
					if(userDesc[t].State==UL_STATE.LOCKED) userDesc[t].State = UL_STATE.UNLOCKED;
				}
			}
			textBox5.Text = "n/a";
			labelUserLevel.Text = "n/a";
			button1.Visible = false;
			SetUserLevel();
		}
		/// <summary>
		/// Opens the log path through the shell, so the program associated with that path handles
		/// it.
		/// </summary>
		private void button4_Click(object v,EventArgs e) {
			Process.Start(Settings.GetLogPath());
		} // button4_Click

		#region Designer
		/// <summary>
		/// Holds designer-created components. Dispose releases it only when it is not null.
		/// </summary>
		private IContainer components = null;
		private TableLayoutPanel tableLayoutPanelMain;
		private GroupBox groupBoxAkfPath;
		private Button OpenFolderButton;
		private TableLayoutPanel tableLayoutPanelAkfPath;
		private ListBox listBox1;
		private Button DeleteFolderButton;
		private TabControl tabControl1;
		private TabPage tabPage1;
		private TabPage tabPage2;
		private TableLayoutPanel tableLayoutPanelPD16;
		private NumericUpDown PD16AdrMin;
		private NumericUpDown PD16AdrMax;
		private TableLayoutPanel tableLayoutPanelTalmero;
		private Label labelTalmeroAdrFrom;
		private NumericUpDown TalmeroAdrMin;
		private Label labelTalmeroAdrTo;
		private NumericUpDown TalmeroAdrMax;
		private TabPage tabPage5;
		private TableLayoutPanel tableLayoutPanelGeneral;
		private GroupBox groupBoxReset;
		private Button ClearWatchListButton;
		private Button ResetWindowPositionsButton;
		private GroupBox groupBoxLog;
		private ComboBox comboBox1;
		private CheckBox checkBox1;
		private GroupBox groupBoxScope;
		private TextBox textBox4;
		private TextBox textBox2;
		private GroupBox groupBoxTalmeroAddress;
		private TableLayoutPanel tableLayoutPanelTalmeroAddress;
		private GroupBox groupBoxPD16Address;
		private TableLayoutPanel tableLayoutPanelPD16Address;
		private Label labelPD16AdrFrom;
		private Label labelPD16AdrTo;
		private Button sp_Button1;
		private Button sp_Button4;
		private GroupBox groupBoxProtocols;
		private CheckBox checkbox_PD16;
		private CheckBox checkbox_TALMERO;
		private CheckBox checkbox_PD32;
		private TabPage tabPage3;
		private TableLayoutPanel tableLayoutPanelPD32;
		private GroupBox groupBoxMcgPath;
		private TableLayoutPanel tableLayoutPanelMcgPath;
		private ListBox listBox2;
		private Button OpenFolderButton2;
		private Button DeleteFolderButton2;
		private GroupBox groupBoxPD32Address;
		private TableLayoutPanel tableLayoutPanelPD32Address;
		private Label labelPD32AdrFrom;
		private Label labelPD32AdrTo;
		private NumericUpDown PD32AdrMax;
		private NumericUpDown PD32AdrMin;
		private Button ClearScopeListButton;
		private CheckBox checkbox_TALMERO_PLC;
		private CheckBox checkbox_TALMERO_TCP;
		private TabPage tabPage6;
		private TableLayoutPanel tableLayoutPanelTcp;
		private GroupBox groupBoxTcp;
		private TableLayoutPanel tableLayoutPanelTcpAddress;
		private TextBox Settings_IpAdr;
		private CheckBox checkbox_Modbus;
		private TabPage tabPage4;
		private TableLayoutPanel tableLayoutPanelModbus;
		private GroupBox groupBoxModbus;
		private TableLayoutPanel tableLayoutPanelModbusSettings;
		private Label labelModbusAdrFrom;
		private Label labelModbusAdrTo;
		private NumericUpDown ModbusAdrMax;
		private NumericUpDown ModbusAdrMin;
		private Label labelModbusBaudrate;
		private Label labelModbusParity;
		private ComboBox Modbus_Baudrate;
		private ComboBox Modbus_Parity;
		private TabPage tabPage7;
		private TableLayoutPanel tableLayoutPanelUserLevel;
		private TableLayoutPanel tableLayoutPanelLogon;
		private Label labelPassword;
		private TextBox textBox5;
		private Button button1;
		private Label labelUserLevel;
		private GroupBox groupBoxUserLevel;
		private TableLayoutPanel tableLayoutPanelUserLevels;
		private RadioButton radioButton1;
		private RadioButton radioButton5;
		private RadioButton radioButton6;
		private RadioButton radioButton4;
		private RadioButton radioButton7;
		private Button button2;
		private Button button7;
		private Button button8;
		private Button button6;
		private RadioButton radioButton2;
		private Button button4;
		private CheckBox Modbus_Scan;

		protected override void Dispose(bool disposing) {
			if(disposing && (components!=null)) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Builds and lays out all controls. Names and texts come from StringTable. Click,
		/// TextChanged and KeyDown handlers are wired here, while value and selection handlers are
		/// attached later in the constructor. The radio button and unlock button Tags must hold
		/// numbers convertible to UInt16, because they are turned into UserLevel2 values.
		/// </summary>
		private void InitializeComponent() {
			tableLayoutPanelMain = new TableLayoutPanel();
			tabControl1 = new TabControl();
			tabPage5 = new TabPage();
			tableLayoutPanelGeneral = new TableLayoutPanel();
			groupBoxReset = new GroupBox();
			ClearScopeListButton = new Button();
			ClearWatchListButton = new Button();
			ResetWindowPositionsButton = new Button();
			groupBoxLog = new GroupBox();
			button4 = new Button();
			comboBox1 = new ComboBox();
			checkBox1 = new CheckBox();
			groupBoxScope = new GroupBox();
			sp_Button1 = new Button();
			sp_Button4 = new Button();
			textBox4 = new TextBox();
			textBox2 = new TextBox();
			groupBoxProtocols = new GroupBox();
			checkbox_TALMERO_TCP = new CheckBox();
			checkbox_Modbus = new CheckBox();
			checkbox_TALMERO_PLC = new CheckBox();
			checkbox_PD32 = new CheckBox();
			checkbox_PD16 = new CheckBox();
			checkbox_TALMERO = new CheckBox();
			tabPage1 = new TabPage();
			tableLayoutPanelTalmero = new TableLayoutPanel();
			groupBoxTalmeroAddress = new GroupBox();
			tableLayoutPanelTalmeroAddress = new TableLayoutPanel();
			labelTalmeroAdrFrom = new Label();
			TalmeroAdrMin = new NumericUpDown();
			labelTalmeroAdrTo = new Label();
			TalmeroAdrMax = new NumericUpDown();
			tabPage2 = new TabPage();
			tableLayoutPanelPD16 = new TableLayoutPanel();
			groupBoxAkfPath = new GroupBox();
			tableLayoutPanelAkfPath = new TableLayoutPanel();
			listBox1 = new ListBox();
			OpenFolderButton = new Button();
			DeleteFolderButton = new Button();
			groupBoxPD16Address = new GroupBox();
			tableLayoutPanelPD16Address = new TableLayoutPanel();
			labelPD16AdrFrom = new Label();
			labelPD16AdrTo = new Label();
			PD16AdrMax = new NumericUpDown();
			PD16AdrMin = new NumericUpDown();
			tabPage3 = new TabPage();
			tableLayoutPanelPD32 = new TableLayoutPanel();
			groupBoxMcgPath = new GroupBox();
			tableLayoutPanelMcgPath = new TableLayoutPanel();
			listBox2 = new ListBox();
			OpenFolderButton2 = new Button();
			DeleteFolderButton2 = new Button();
			groupBoxPD32Address = new GroupBox();
			tableLayoutPanelPD32Address = new TableLayoutPanel();
			labelPD32AdrFrom = new Label();
			labelPD32AdrTo = new Label();
			PD32AdrMax = new NumericUpDown();
			PD32AdrMin = new NumericUpDown();
			tabPage6 = new TabPage();
			tableLayoutPanelTcp = new TableLayoutPanel();
			groupBoxTcp = new GroupBox();
			tableLayoutPanelTcpAddress = new TableLayoutPanel();
			Settings_IpAdr = new TextBox();
			tabPage4 = new TabPage();
			tableLayoutPanelModbus = new TableLayoutPanel();
			groupBoxModbus = new GroupBox();
			tableLayoutPanelModbusSettings = new TableLayoutPanel();
			labelModbusAdrFrom = new Label();
			labelModbusAdrTo = new Label();
			ModbusAdrMax = new NumericUpDown();
			ModbusAdrMin = new NumericUpDown();
			labelModbusBaudrate = new Label();
			labelModbusParity = new Label();
			Modbus_Baudrate = new ComboBox();
			Modbus_Parity = new ComboBox();
			Modbus_Scan = new CheckBox();
			tabPage7 = new TabPage();
			tableLayoutPanelUserLevel = new TableLayoutPanel();
			tableLayoutPanelLogon = new TableLayoutPanel();
			labelPassword = new Label();
			textBox5 = new TextBox();
			button1 = new Button();
			labelUserLevel = new Label();
			groupBoxUserLevel = new GroupBox();
			tableLayoutPanelUserLevels = new TableLayoutPanel();
			radioButton1 = new RadioButton();
			radioButton5 = new RadioButton();
			radioButton6 = new RadioButton();
			radioButton4 = new RadioButton();
			radioButton7 = new RadioButton();
			button2 = new Button();
			button7 = new Button();
			button8 = new Button();
			button6 = new Button();
			radioButton2 = new RadioButton();
			tableLayoutPanelMain.SuspendLayout();
			tabControl1.SuspendLayout();
			tabPage5.SuspendLayout();
			tableLayoutPanelGeneral.SuspendLayout();
			groupBoxReset.SuspendLayout();
			groupBoxLog.SuspendLayout();
			groupBoxScope.SuspendLayout();
			groupBoxProtocols.SuspendLayout();
			tabPage1.SuspendLayout();
			tableLayoutPanelTalmero.SuspendLayout();
			groupBoxTalmeroAddress.SuspendLayout();
			tableLayoutPanelTalmeroAddress.SuspendLayout();
			((ISupportInitialize)TalmeroAdrMin).BeginInit();
			((ISupportInitialize)TalmeroAdrMax).BeginInit();
			tabPage2.SuspendLayout();
			tableLayoutPanelPD16.SuspendLayout();
			groupBoxAkfPath.SuspendLayout();
			tableLayoutPanelAkfPath.SuspendLayout();
			groupBoxPD16Address.SuspendLayout();
			tableLayoutPanelPD16Address.SuspendLayout();
			((ISupportInitialize)PD16AdrMax).BeginInit();
			((ISupportInitialize)PD16AdrMin).BeginInit();
			tabPage3.SuspendLayout();
			tableLayoutPanelPD32.SuspendLayout();
			groupBoxMcgPath.SuspendLayout();
			tableLayoutPanelMcgPath.SuspendLayout();
			groupBoxPD32Address.SuspendLayout();
			tableLayoutPanelPD32Address.SuspendLayout();
			((ISupportInitialize)PD32AdrMax).BeginInit();
			((ISupportInitialize)PD32AdrMin).BeginInit();
			tabPage6.SuspendLayout();
			tableLayoutPanelTcp.SuspendLayout();
			groupBoxTcp.SuspendLayout();
			tableLayoutPanelTcpAddress.SuspendLayout();
			tabPage4.SuspendLayout();
			tableLayoutPanelModbus.SuspendLayout();
			groupBoxModbus.SuspendLayout();
			tableLayoutPanelModbusSettings.SuspendLayout();
			((ISupportInitialize)ModbusAdrMax).BeginInit();
			((ISupportInitialize)ModbusAdrMin).BeginInit();
			tabPage7.SuspendLayout();
			tableLayoutPanelUserLevel.SuspendLayout();
			tableLayoutPanelLogon.SuspendLayout();
			groupBoxUserLevel.SuspendLayout();
			tableLayoutPanelUserLevels.SuspendLayout();
			this.SuspendLayout();
			// tableLayoutPanelMain
			tableLayoutPanelMain.ColumnCount = 1;
			tableLayoutPanelMain.ColumnStyles.Add(new ColumnStyle(SizeType.Percent,100F));
			tableLayoutPanelMain.Controls.Add(tabControl1,0,0);
			tableLayoutPanelMain.Dock = DockStyle.Fill;
			tableLayoutPanelMain.Location = new Point(0,0);
			tableLayoutPanelMain.Name = StringTable.StringSlot743();
			tableLayoutPanelMain.RowCount = 1;
			tableLayoutPanelMain.RowStyles.Add(new RowStyle(SizeType.Percent,100F));
			tableLayoutPanelMain.RowStyles.Add(new RowStyle(SizeType.Absolute,20F));
			tableLayoutPanelMain.RowStyles.Add(new RowStyle(SizeType.Absolute,20F));
			tableLayoutPanelMain.Size = new Size(480,299);
			tableLayoutPanelMain.TabIndex = 14;
			// tabControl1
			tabControl1.Anchor = AnchorStyles.Top|AnchorStyles.Bottom|AnchorStyles.Left|AnchorStyles.Right;
			tabControl1.Controls.Add(tabPage5);
			tabControl1.Controls.Add(tabPage1);
			tabControl1.Controls.Add(tabPage2);
			tabControl1.Controls.Add(tabPage3);
			tabControl1.Controls.Add(tabPage6);
			tabControl1.Controls.Add(tabPage4);
			tabControl1.Controls.Add(tabPage7);
			tabControl1.Location = new Point(3,3);
			tabControl1.Name = StringTable.StringSlot744();
			tabControl1.SelectedIndex = 0;
			tabControl1.Size = new Size(474,293);
			tabControl1.TabIndex = 16;
			// tabPage5
			tabPage5.Controls.Add(tableLayoutPanelGeneral);
			tabPage5.Location = new Point(4,22);
			tabPage5.Name = StringTable.StringSlot745();
			tabPage5.Size = new Size(466,267);
			tabPage5.TabIndex = 2;
			tabPage5.Text = StringTable.StringSlot746();
			tabPage5.UseVisualStyleBackColor = true;
			// tableLayoutPanelGeneral
			tableLayoutPanelGeneral.BackColor = SystemColors.Control;
			tableLayoutPanelGeneral.ColumnCount = 1;
			tableLayoutPanelGeneral.ColumnStyles.Add(new ColumnStyle(SizeType.Percent,100F));
			tableLayoutPanelGeneral.Controls.Add(groupBoxReset,0,2);
			tableLayoutPanelGeneral.Controls.Add(groupBoxLog,0,3);
			tableLayoutPanelGeneral.Controls.Add(groupBoxScope,0,1);
			tableLayoutPanelGeneral.Controls.Add(groupBoxProtocols,0,0);
			tableLayoutPanelGeneral.Dock = DockStyle.Fill;
			tableLayoutPanelGeneral.Location = new Point(0,0);
			tableLayoutPanelGeneral.Name = StringTable.StringSlot747();
			tableLayoutPanelGeneral.RowCount = 4;
			tableLayoutPanelGeneral.RowStyles.Add(new RowStyle(SizeType.Percent,27.34082F));
			tableLayoutPanelGeneral.RowStyles.Add(new RowStyle(SizeType.Percent,29.21348F));
			tableLayoutPanelGeneral.RowStyles.Add(new RowStyle(SizeType.Percent,21.72285F));
			tableLayoutPanelGeneral.RowStyles.Add(new RowStyle(SizeType.Percent,21.72285F));
			tableLayoutPanelGeneral.Size = new Size(466,267);
			tableLayoutPanelGeneral.TabIndex = 2;
			// groupBoxReset
			groupBoxReset.Controls.Add(ClearScopeListButton);
			groupBoxReset.Controls.Add(ClearWatchListButton);
			groupBoxReset.Controls.Add(ResetWindowPositionsButton);
			groupBoxReset.Dock = DockStyle.Fill;
			groupBoxReset.Location = new Point(3,152);
			groupBoxReset.Name = StringTable.StringSlot748();
			groupBoxReset.Size = new Size(460,52);
			groupBoxReset.TabIndex = 0;
			groupBoxReset.TabStop = false;
			groupBoxReset.Text = StringTable.StringSlot749();
			// ClearScopeListButton
			ClearScopeListButton.Location = new Point(320,19);
			ClearScopeListButton.Name = StringTable.StringSlot750();
			ClearScopeListButton.Size = new Size(134,23);
			ClearScopeListButton.TabIndex = 1;
			ClearScopeListButton.Text = StringTable.StringSlot751();
			ClearScopeListButton.UseVisualStyleBackColor = true;
			ClearScopeListButton.Click += new EventHandler(ClearScopeListButton_Click);
			// ClearWatchListButton
			ClearWatchListButton.Location = new Point(165,19);
			ClearWatchListButton.Name = StringTable.StringSlot752();
			ClearWatchListButton.Size = new Size(134,23);
			ClearWatchListButton.TabIndex = 1;
			ClearWatchListButton.Text = StringTable.StringSlot753();
			ClearWatchListButton.UseVisualStyleBackColor = true;
			ClearWatchListButton.Click += new EventHandler(ClearWatchListButton_Click);
			// ResetWindowPositionsButton
			ResetWindowPositionsButton.Location = new Point(10,19);
			ResetWindowPositionsButton.Name = StringTable.StringSlot754();
			ResetWindowPositionsButton.Size = new Size(134,23);
			ResetWindowPositionsButton.TabIndex = 0;
			ResetWindowPositionsButton.Text = StringTable.StringSlot755();
			ResetWindowPositionsButton.UseVisualStyleBackColor = true;
			ResetWindowPositionsButton.Click += new EventHandler(ResetWindowPositionsButton_Click);
			// groupBoxLog
			groupBoxLog.Controls.Add(button4);
			groupBoxLog.Controls.Add(comboBox1);
			groupBoxLog.Controls.Add(checkBox1);
			groupBoxLog.Dock = DockStyle.Fill;
			groupBoxLog.Location = new Point(3,210);
			groupBoxLog.Name = StringTable.StringSlot756();
			groupBoxLog.Size = new Size(460,54);
			groupBoxLog.TabIndex = 1;
			groupBoxLog.TabStop = false;
			groupBoxLog.Text = StringTable.StringSlot757();
			// button4
			button4.Anchor = AnchorStyles.Left|AnchorStyles.Right;
			button4.Location = new Point(320,16);
			button4.Name = StringTable.StringSlot758();
			button4.Size = new Size(134,23);
			button4.TabIndex = 2;
			button4.Text = StringTable.StringSlot759();
			button4.UseVisualStyleBackColor = true;
			button4.Click += new EventHandler(button4_Click);
			// comboBox1
			comboBox1.Anchor = AnchorStyles.Left|AnchorStyles.Right;
			comboBox1.FormattingEnabled = true;
			comboBox1.Location = new Point(165,19);
			comboBox1.Name = StringTable.StringSlot760();
			comboBox1.Size = new Size(134,21);
			comboBox1.TabIndex = 1;
			// checkBox1
			checkBox1.Anchor = AnchorStyles.Left|AnchorStyles.Right;
			checkBox1.AutoSize = true;
			checkBox1.Location = new Point(10,21);
			checkBox1.Name = StringTable.StringSlot761();
			checkBox1.Size = new Size(96,17);
			checkBox1.TabIndex = 0;
			checkBox1.Text = StringTable.StringSlot762();
			checkBox1.UseVisualStyleBackColor = true;
			checkBox1.CheckedChanged += new EventHandler(LogFile_Click);
			// groupBoxScope
			groupBoxScope.Controls.Add(sp_Button1);
			groupBoxScope.Controls.Add(sp_Button4);
			groupBoxScope.Controls.Add(textBox4);
			groupBoxScope.Controls.Add(textBox2);
			groupBoxScope.Dock = DockStyle.Fill;
			groupBoxScope.Location = new Point(3,75);
			groupBoxScope.Name = StringTable.StringSlot763();
			groupBoxScope.Size = new Size(460,71);
			groupBoxScope.TabIndex = 2;
			groupBoxScope.TabStop = false;
			groupBoxScope.Text = StringTable.StringSlot764();
			// sp_Button1
			sp_Button1.Location = new Point(10,41);
			sp_Button1.Name = StringTable.StringSlot765();
			sp_Button1.Size = new Size(103,23);
			sp_Button1.TabIndex = 3;
			sp_Button1.Text = StringTable.StringSlot766();
			sp_Button1.UseVisualStyleBackColor = true;
			sp_Button1.Click += new EventHandler(sp_Button1_Click);
			// sp_Button4
			sp_Button4.Location = new Point(10,15);
			sp_Button4.Name = StringTable.StringSlot767();
			sp_Button4.Size = new Size(103,23);
			sp_Button4.TabIndex = 3;
			sp_Button4.Text = StringTable.StringSlot768();
			sp_Button4.UseVisualStyleBackColor = true;
			sp_Button4.Click += new EventHandler(sp_Button4_Click);
			// textBox4
			textBox4.Location = new Point(116,43);
			textBox4.Name = StringTable.StringSlot769();
			textBox4.Size = new Size(338,20);
			textBox4.TabIndex = 2;
			textBox4.WordWrap = false;
			textBox4.TextChanged += new EventHandler(sp_Button1_Validating);
			// textBox2
			textBox2.Location = new Point(116,17);
			textBox2.Name = StringTable.StringSlot770();
			textBox2.Size = new Size(338,20);
			textBox2.TabIndex = 2;
			textBox2.WordWrap = false;
			textBox2.TextChanged += new EventHandler(sp_Button4_Validating);
			// groupBoxProtocols
			groupBoxProtocols.Anchor = AnchorStyles.Top|AnchorStyles.Bottom|AnchorStyles.Left|AnchorStyles.Right;
			groupBoxProtocols.Controls.Add(checkbox_TALMERO_TCP);
			groupBoxProtocols.Controls.Add(checkbox_Modbus);
			groupBoxProtocols.Controls.Add(checkbox_TALMERO_PLC);
			groupBoxProtocols.Controls.Add(checkbox_PD32);
			groupBoxProtocols.Controls.Add(checkbox_PD16);
			groupBoxProtocols.Controls.Add(checkbox_TALMERO);
			groupBoxProtocols.Location = new Point(3,3);
			groupBoxProtocols.Name = StringTable.StringSlot771();
			groupBoxProtocols.Size = new Size(460,66);
			groupBoxProtocols.TabIndex = 14;
			groupBoxProtocols.TabStop = false;
			groupBoxProtocols.Text = StringTable.StringSlot772();
			// checkbox_TALMERO_TCP
			checkbox_TALMERO_TCP.AutoSize = true;
			checkbox_TALMERO_TCP.Location = new Point(116,19);
			checkbox_TALMERO_TCP.Name = StringTable.StringSlot773();
			checkbox_TALMERO_TCP.Size = new Size(77,17);
			checkbox_TALMERO_TCP.TabIndex = 2;
			checkbox_TALMERO_TCP.Text = StringTable.StringSlot669();
			checkbox_TALMERO_TCP.UseVisualStyleBackColor = true;
			// checkbox_Modbus
			checkbox_Modbus.AutoSize = true;
			checkbox_Modbus.Location = new Point(223,42);
			checkbox_Modbus.Name = StringTable.StringSlot774();
			checkbox_Modbus.Size = new Size(64,17);
			checkbox_Modbus.TabIndex = 2;
			checkbox_Modbus.Text = StringTable.StringSlot672();
			checkbox_Modbus.UseVisualStyleBackColor = true;
			// checkbox_TALMERO_PLC
			checkbox_TALMERO_PLC.AutoSize = true;
			checkbox_TALMERO_PLC.Location = new Point(223,19);
			checkbox_TALMERO_PLC.Name = StringTable.StringSlot775();
			checkbox_TALMERO_PLC.Size = new Size(76,17);
			checkbox_TALMERO_PLC.TabIndex = 2;
			checkbox_TALMERO_PLC.Text = StringTable.StringSlot668();
			checkbox_TALMERO_PLC.UseVisualStyleBackColor = true;
			// checkbox_PD32
			checkbox_PD32.AutoSize = true;
			checkbox_PD32.Location = new Point(116,43);
			checkbox_PD32.Name = StringTable.StringSlot776();
			checkbox_PD32.Size = new Size(85,17);
			checkbox_PD32.TabIndex = 2;
			checkbox_PD32.Text = StringTable.StringSlot671();
			checkbox_PD32.UseVisualStyleBackColor = true;
			// checkbox_PD16
			checkbox_PD16.AutoSize = true;
			checkbox_PD16.Location = new Point(10,44);
			checkbox_PD16.Name = StringTable.StringSlot777();
			checkbox_PD16.Size = new Size(73,17);
			checkbox_PD16.TabIndex = 1;
			checkbox_PD16.Tag = StringTable.StringSlot778();
			checkbox_PD16.Text = StringTable.StringSlot670();
			checkbox_PD16.UseVisualStyleBackColor = true;
			// checkbox_TALMERO
			checkbox_TALMERO.AutoSize = true;
			checkbox_TALMERO.Location = new Point(10,20);
			checkbox_TALMERO.Name = StringTable.StringSlot779();
			checkbox_TALMERO.Size = new Size(53,17);
			checkbox_TALMERO.TabIndex = 0;
			checkbox_TALMERO.Tag = StringTable.StringSlot339();
			checkbox_TALMERO.Text = StringTable.StringSlot339();
			checkbox_TALMERO.UseVisualStyleBackColor = true;
			// tabPage1
			tabPage1.Controls.Add(tableLayoutPanelTalmero);
			tabPage1.Location = new Point(4,22);
			tabPage1.Name = StringTable.StringSlot780();
			tabPage1.Padding = new Padding(3);
			tabPage1.Size = new Size(466,267);
			tabPage1.TabIndex = 0;
			tabPage1.Text = StringTable.StringSlot339();
			tabPage1.UseVisualStyleBackColor = true;
			// tableLayoutPanelTalmero
			tableLayoutPanelTalmero.BackColor = SystemColors.Control;
			tableLayoutPanelTalmero.ColumnCount = 1;
			tableLayoutPanelTalmero.ColumnStyles.Add(new ColumnStyle(SizeType.Percent,100F));
			tableLayoutPanelTalmero.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute,20F));
			tableLayoutPanelTalmero.Controls.Add(groupBoxTalmeroAddress,0,0);
			tableLayoutPanelTalmero.Dock = DockStyle.Fill;
			tableLayoutPanelTalmero.Location = new Point(3,3);
			tableLayoutPanelTalmero.Name = StringTable.StringSlot781();
			tableLayoutPanelTalmero.RowCount = 2;
			tableLayoutPanelTalmero.RowStyles.Add(new RowStyle(SizeType.Percent,25F));
			tableLayoutPanelTalmero.RowStyles.Add(new RowStyle(SizeType.Percent,75F));
			tableLayoutPanelTalmero.RowStyles.Add(new RowStyle(SizeType.Absolute,20F));
			tableLayoutPanelTalmero.Size = new Size(460,261);
			tableLayoutPanelTalmero.TabIndex = 1;
			// groupBoxTalmeroAddress
			groupBoxTalmeroAddress.Anchor = AnchorStyles.Top|AnchorStyles.Bottom|AnchorStyles.Left|AnchorStyles.Right;
			groupBoxTalmeroAddress.Controls.Add(tableLayoutPanelTalmeroAddress);
			groupBoxTalmeroAddress.Location = new Point(3,3);
			groupBoxTalmeroAddress.Name = StringTable.StringSlot782();
			groupBoxTalmeroAddress.Size = new Size(454,59);
			groupBoxTalmeroAddress.TabIndex = 5;
			groupBoxTalmeroAddress.TabStop = false;
			groupBoxTalmeroAddress.Text = StringTable.StringSlot783();
			// tableLayoutPanelTalmeroAddress
			tableLayoutPanelTalmeroAddress.ColumnCount = 4;
			tableLayoutPanelTalmeroAddress.ColumnStyles.Add(new ColumnStyle(SizeType.Percent,45F));
			tableLayoutPanelTalmeroAddress.ColumnStyles.Add(new ColumnStyle(SizeType.Percent,25F));
			tableLayoutPanelTalmeroAddress.ColumnStyles.Add(new ColumnStyle(SizeType.Percent,5F));
			tableLayoutPanelTalmeroAddress.ColumnStyles.Add(new ColumnStyle(SizeType.Percent,25F));
			tableLayoutPanelTalmeroAddress.Controls.Add(labelTalmeroAdrFrom,0,0);
			tableLayoutPanelTalmeroAddress.Controls.Add(TalmeroAdrMin,1,0);
			tableLayoutPanelTalmeroAddress.Controls.Add(labelTalmeroAdrTo,2,0);
			tableLayoutPanelTalmeroAddress.Controls.Add(TalmeroAdrMax,3,0);
			tableLayoutPanelTalmeroAddress.Dock = DockStyle.Fill;
			tableLayoutPanelTalmeroAddress.Location = new Point(3,16);
			tableLayoutPanelTalmeroAddress.Name = StringTable.StringSlot784();
			tableLayoutPanelTalmeroAddress.RowCount = 1;
			tableLayoutPanelTalmeroAddress.RowStyles.Add(new RowStyle(SizeType.Percent,100F));
			tableLayoutPanelTalmeroAddress.Size = new Size(448,40);
			tableLayoutPanelTalmeroAddress.TabIndex = 0;
			// labelTalmeroAdrFrom
			labelTalmeroAdrFrom.Anchor = AnchorStyles.Left|AnchorStyles.Right;
			labelTalmeroAdrFrom.Location = new Point(3,12);
			labelTalmeroAdrFrom.Name = StringTable.StringSlot785();
			labelTalmeroAdrFrom.Size = new Size(195,16);
			labelTalmeroAdrFrom.TabIndex = 0;
			labelTalmeroAdrFrom.Text = StringTable.StringSlot786();
			labelTalmeroAdrFrom.TextAlign = ContentAlignment.MiddleRight;
			// TalmeroAdrMin
			TalmeroAdrMin.Anchor = AnchorStyles.Left|AnchorStyles.Right;
			TalmeroAdrMin.Location = new Point(204,10);
			TalmeroAdrMin.Maximum = 255;
			TalmeroAdrMin.Name = StringTable.StringSlot787();
			TalmeroAdrMin.Size = new Size(106,20);
			TalmeroAdrMin.TabIndex = 2;
			TalmeroAdrMin.TextAlign = HorizontalAlignment.Right;
			// labelTalmeroAdrTo
			labelTalmeroAdrTo.Anchor = AnchorStyles.Left|AnchorStyles.Right;
			labelTalmeroAdrTo.AutoSize = true;
			labelTalmeroAdrTo.Location = new Point(316,13);
			labelTalmeroAdrTo.Name = StringTable.StringSlot788();
			labelTalmeroAdrTo.Size = new Size(16,13);
			labelTalmeroAdrTo.TabIndex = 3;
			labelTalmeroAdrTo.Text = StringTable.StringSlot789();
			labelTalmeroAdrTo.TextAlign = ContentAlignment.MiddleCenter;
			// TalmeroAdrMax
			TalmeroAdrMax.Anchor = AnchorStyles.Left|AnchorStyles.Right;
			TalmeroAdrMax.Location = new Point(338,10);
			TalmeroAdrMax.Maximum = 255;
			TalmeroAdrMax.Name = StringTable.StringSlot790();
			TalmeroAdrMax.Size = new Size(107,20);
			TalmeroAdrMax.TabIndex = 4;
			TalmeroAdrMax.TextAlign = HorizontalAlignment.Right;
			// tabPage2
			tabPage2.Controls.Add(tableLayoutPanelPD16);
			tabPage2.Location = new Point(4,22);
			tabPage2.Name = StringTable.StringSlot791();
			tabPage2.Padding = new Padding(3);
			tabPage2.Size = new Size(466,267);
			tabPage2.TabIndex = 1;
			tabPage2.Text = StringTable.StringSlot670();
			tabPage2.UseVisualStyleBackColor = true;
			// tableLayoutPanelPD16
			tableLayoutPanelPD16.BackColor = SystemColors.Control;
			tableLayoutPanelPD16.ColumnCount = 1;
			tableLayoutPanelPD16.ColumnStyles.Add(new ColumnStyle(SizeType.Percent,100F));
			tableLayoutPanelPD16.Controls.Add(groupBoxAkfPath,0,1);
			tableLayoutPanelPD16.Controls.Add(groupBoxPD16Address,0,0);
			tableLayoutPanelPD16.Dock = DockStyle.Fill;
			tableLayoutPanelPD16.Location = new Point(3,3);
			tableLayoutPanelPD16.Name = StringTable.StringSlot792();
			tableLayoutPanelPD16.RowCount = 3;
			tableLayoutPanelPD16.RowStyles.Add(new RowStyle(SizeType.Percent,25F));
			tableLayoutPanelPD16.RowStyles.Add(new RowStyle(SizeType.Percent,34.09962F));
			tableLayoutPanelPD16.RowStyles.Add(new RowStyle(SizeType.Percent,40.99617F));
			tableLayoutPanelPD16.Size = new Size(460,261);
			tableLayoutPanelPD16.TabIndex = 0;
			// groupBoxAkfPath
			groupBoxAkfPath.Controls.Add(tableLayoutPanelAkfPath);
			groupBoxAkfPath.Dock = DockStyle.Fill;
			groupBoxAkfPath.Location = new Point(3,68);
			groupBoxAkfPath.Name = StringTable.StringSlot793();
			groupBoxAkfPath.Size = new Size(454,82);
			groupBoxAkfPath.TabIndex = 15;
			groupBoxAkfPath.TabStop = false;
			groupBoxAkfPath.Text = StringTable.StringSlot794();
			// tableLayoutPanelAkfPath
			tableLayoutPanelAkfPath.ColumnCount = 2;
			tableLayoutPanelAkfPath.ColumnStyles.Add(new ColumnStyle(SizeType.Percent,80F));
			tableLayoutPanelAkfPath.ColumnStyles.Add(new ColumnStyle(SizeType.Percent,20F));
			tableLayoutPanelAkfPath.Controls.Add(listBox1,0,0);
			tableLayoutPanelAkfPath.Controls.Add(OpenFolderButton,1,0);
			tableLayoutPanelAkfPath.Controls.Add(DeleteFolderButton,1,1);
			tableLayoutPanelAkfPath.Dock = DockStyle.Fill;
			tableLayoutPanelAkfPath.Location = new Point(3,16);
			tableLayoutPanelAkfPath.Margin = new Padding(2);
			tableLayoutPanelAkfPath.Name = StringTable.StringSlot795();
			tableLayoutPanelAkfPath.RowCount = 2;
			tableLayoutPanelAkfPath.RowStyles.Add(new RowStyle(SizeType.Percent,50F));
			tableLayoutPanelAkfPath.RowStyles.Add(new RowStyle(SizeType.Percent,50F));
			tableLayoutPanelAkfPath.Size = new Size(448,63);
			tableLayoutPanelAkfPath.TabIndex = 0;
			// listBox1
			listBox1.Dock = DockStyle.Fill;
			listBox1.FormattingEnabled = true;
			listBox1.HorizontalScrollbar = true;
			listBox1.Location = new Point(3,3);
			listBox1.Name = StringTable.StringSlot796();
			tableLayoutPanelAkfPath.SetRowSpan(listBox1,2);
			listBox1.Size = new Size(352,57);
			listBox1.TabIndex = 1;
			// OpenFolderButton
			OpenFolderButton.Dock = DockStyle.Fill;
			OpenFolderButton.Location = new Point(361,3);
			OpenFolderButton.Name = StringTable.StringSlot797();
			OpenFolderButton.Size = new Size(84,25);
			OpenFolderButton.TabIndex = 0;
			OpenFolderButton.Text = StringTable.StringSlot798();
			OpenFolderButton.UseVisualStyleBackColor = true;
			OpenFolderButton.Click += new EventHandler(OpenFolderButton_Click);
			// DeleteFolderButton
			DeleteFolderButton.Dock = DockStyle.Fill;
			DeleteFolderButton.Location = new Point(361,34);
			DeleteFolderButton.Name = StringTable.StringSlot799();
			DeleteFolderButton.Size = new Size(84,26);
			DeleteFolderButton.TabIndex = 16;
			DeleteFolderButton.Text = StringTable.StringSlot800();
			DeleteFolderButton.UseVisualStyleBackColor = true;
			DeleteFolderButton.Click += new EventHandler(DeleteFolderButton_Click);
			// groupBoxPD16Address
			groupBoxPD16Address.Controls.Add(tableLayoutPanelPD16Address);
			groupBoxPD16Address.Dock = DockStyle.Fill;
			groupBoxPD16Address.Location = new Point(3,3);
			groupBoxPD16Address.Name = StringTable.StringSlot801();
			groupBoxPD16Address.Size = new Size(454,59);
			groupBoxPD16Address.TabIndex = 16;
			groupBoxPD16Address.TabStop = false;
			groupBoxPD16Address.Text = StringTable.StringSlot783();
			// tableLayoutPanelPD16Address
			tableLayoutPanelPD16Address.ColumnCount = 4;
			tableLayoutPanelPD16Address.ColumnStyles.Add(new ColumnStyle(SizeType.Percent,45F));
			tableLayoutPanelPD16Address.ColumnStyles.Add(new ColumnStyle(SizeType.Percent,25F));
			tableLayoutPanelPD16Address.ColumnStyles.Add(new ColumnStyle(SizeType.Percent,5F));
			tableLayoutPanelPD16Address.ColumnStyles.Add(new ColumnStyle(SizeType.Percent,25F));
			tableLayoutPanelPD16Address.Controls.Add(labelPD16AdrFrom,0,0);
			tableLayoutPanelPD16Address.Controls.Add(labelPD16AdrTo,2,0);
			tableLayoutPanelPD16Address.Controls.Add(PD16AdrMax,3,0);
			tableLayoutPanelPD16Address.Controls.Add(PD16AdrMin,1,0);
			tableLayoutPanelPD16Address.Dock = DockStyle.Fill;
			tableLayoutPanelPD16Address.Location = new Point(3,16);
			tableLayoutPanelPD16Address.Name = StringTable.StringSlot802();
			tableLayoutPanelPD16Address.RowCount = 1;
			tableLayoutPanelPD16Address.RowStyles.Add(new RowStyle(SizeType.Percent,100F));
			tableLayoutPanelPD16Address.Size = new Size(448,40);
			tableLayoutPanelPD16Address.TabIndex = 1;
			// labelPD16AdrFrom
			labelPD16AdrFrom.Anchor = AnchorStyles.Left|AnchorStyles.Right;
			labelPD16AdrFrom.Location = new Point(3,12);
			labelPD16AdrFrom.Name = StringTable.StringSlot803();
			labelPD16AdrFrom.Size = new Size(195,16);
			labelPD16AdrFrom.TabIndex = 0;
			labelPD16AdrFrom.Text = StringTable.StringSlot786();
			labelPD16AdrFrom.TextAlign = ContentAlignment.MiddleRight;
			// labelPD16AdrTo
			labelPD16AdrTo.Anchor = AnchorStyles.Left|AnchorStyles.Right;
			labelPD16AdrTo.AutoSize = true;
			labelPD16AdrTo.Location = new Point(316,13);
			labelPD16AdrTo.Name = StringTable.StringSlot804();
			labelPD16AdrTo.Size = new Size(16,13);
			labelPD16AdrTo.TabIndex = 3;
			labelPD16AdrTo.Text = StringTable.StringSlot789();
			labelPD16AdrTo.TextAlign = ContentAlignment.MiddleCenter;
			// PD16AdrMax
			PD16AdrMax.Anchor = AnchorStyles.Left|AnchorStyles.Right;
			PD16AdrMax.Location = new Point(338,10);
			PD16AdrMax.Maximum = 127;
			PD16AdrMax.Name = StringTable.StringSlot805();
			PD16AdrMax.Size = new Size(107,20);
			PD16AdrMax.TabIndex = 4;
			PD16AdrMax.TextAlign = HorizontalAlignment.Right;
			// PD16AdrMin
			PD16AdrMin.Anchor = AnchorStyles.Left|AnchorStyles.Right;
			PD16AdrMin.Location = new Point(204,10);
			PD16AdrMin.Maximum = 127;
			PD16AdrMin.Name = StringTable.StringSlot806();
			PD16AdrMin.Size = new Size(106,20);
			PD16AdrMin.TabIndex = 2;
			PD16AdrMin.TextAlign = HorizontalAlignment.Right;
			// tabPage3
			tabPage3.Controls.Add(tableLayoutPanelPD32);
			tabPage3.Location = new Point(4,22);
			tabPage3.Name = StringTable.StringSlot807();
			tabPage3.Padding = new Padding(3);
			tabPage3.Size = new Size(466,267);
			tabPage3.TabIndex = 3;
			tabPage3.Text = StringTable.StringSlot808();
			tabPage3.UseVisualStyleBackColor = true;
			// tableLayoutPanelPD32
			tableLayoutPanelPD32.BackColor = SystemColors.Control;
			tableLayoutPanelPD32.ColumnCount = 1;
			tableLayoutPanelPD32.ColumnStyles.Add(new ColumnStyle(SizeType.Percent,100F));
			tableLayoutPanelPD32.Controls.Add(groupBoxMcgPath,0,1);
			tableLayoutPanelPD32.Controls.Add(groupBoxPD32Address,0,0);
			tableLayoutPanelPD32.Dock = DockStyle.Fill;
			tableLayoutPanelPD32.Location = new Point(3,3);
			tableLayoutPanelPD32.Name = StringTable.StringSlot809();
			tableLayoutPanelPD32.RowCount = 3;
			tableLayoutPanelPD32.RowStyles.Add(new RowStyle(SizeType.Percent,25F));
			tableLayoutPanelPD32.RowStyles.Add(new RowStyle(SizeType.Percent,34.09962F));
			tableLayoutPanelPD32.RowStyles.Add(new RowStyle(SizeType.Percent,40.99617F));
			tableLayoutPanelPD32.Size = new Size(460,261);
			tableLayoutPanelPD32.TabIndex = 1;
			// groupBoxMcgPath
			groupBoxMcgPath.Controls.Add(tableLayoutPanelMcgPath);
			groupBoxMcgPath.Dock = DockStyle.Fill;
			groupBoxMcgPath.Location = new Point(3,68);
			groupBoxMcgPath.Name = StringTable.StringSlot810();
			groupBoxMcgPath.Size = new Size(454,82);
			groupBoxMcgPath.TabIndex = 15;
			groupBoxMcgPath.TabStop = false;
			groupBoxMcgPath.Text = StringTable.StringSlot811();
			// tableLayoutPanelMcgPath
			tableLayoutPanelMcgPath.ColumnCount = 2;
			tableLayoutPanelMcgPath.ColumnStyles.Add(new ColumnStyle(SizeType.Percent,80F));
			tableLayoutPanelMcgPath.ColumnStyles.Add(new ColumnStyle(SizeType.Percent,20F));
			tableLayoutPanelMcgPath.Controls.Add(listBox2,0,0);
			tableLayoutPanelMcgPath.Controls.Add(OpenFolderButton2,1,0);
			tableLayoutPanelMcgPath.Controls.Add(DeleteFolderButton2,1,1);
			tableLayoutPanelMcgPath.Dock = DockStyle.Fill;
			tableLayoutPanelMcgPath.Location = new Point(3,16);
			tableLayoutPanelMcgPath.Margin = new Padding(2);
			tableLayoutPanelMcgPath.Name = StringTable.StringSlot812();
			tableLayoutPanelMcgPath.RowCount = 2;
			tableLayoutPanelMcgPath.RowStyles.Add(new RowStyle(SizeType.Percent,50F));
			tableLayoutPanelMcgPath.RowStyles.Add(new RowStyle(SizeType.Percent,50F));
			tableLayoutPanelMcgPath.Size = new Size(448,63);
			tableLayoutPanelMcgPath.TabIndex = 0;
			// listBox2
			listBox2.Dock = DockStyle.Fill;
			listBox2.FormattingEnabled = true;
			listBox2.HorizontalScrollbar = true;
			listBox2.Location = new Point(3,3);
			listBox2.Name = StringTable.StringSlot813();
			tableLayoutPanelMcgPath.SetRowSpan(listBox2,2);
			listBox2.Size = new Size(352,57);
			listBox2.TabIndex = 1;
			// OpenFolderButton2
			OpenFolderButton2.Dock = DockStyle.Fill;
			OpenFolderButton2.Location = new Point(361,3);
			OpenFolderButton2.Name = StringTable.StringSlot814();
			OpenFolderButton2.Size = new Size(84,25);
			OpenFolderButton2.TabIndex = 0;
			OpenFolderButton2.Text = StringTable.StringSlot798();
			OpenFolderButton2.UseVisualStyleBackColor = true;
			OpenFolderButton2.Click += new EventHandler(OpenFolderButton2_Click);
			// DeleteFolderButton2
			DeleteFolderButton2.Dock = DockStyle.Fill;
			DeleteFolderButton2.Location = new Point(361,34);
			DeleteFolderButton2.Name = StringTable.StringSlot815();
			DeleteFolderButton2.Size = new Size(84,26);
			DeleteFolderButton2.TabIndex = 16;
			DeleteFolderButton2.Text = StringTable.StringSlot800();
			DeleteFolderButton2.UseVisualStyleBackColor = true;
			DeleteFolderButton2.Click += new EventHandler(DeleteFolderButton2_Click_1);
			// groupBoxPD32Address
			groupBoxPD32Address.Controls.Add(tableLayoutPanelPD32Address);
			groupBoxPD32Address.Dock = DockStyle.Fill;
			groupBoxPD32Address.Location = new Point(3,3);
			groupBoxPD32Address.Name = StringTable.StringSlot816();
			groupBoxPD32Address.Size = new Size(454,59);
			groupBoxPD32Address.TabIndex = 16;
			groupBoxPD32Address.TabStop = false;
			groupBoxPD32Address.Text = StringTable.StringSlot783();
			// tableLayoutPanelPD32Address
			tableLayoutPanelPD32Address.ColumnCount = 4;
			tableLayoutPanelPD32Address.ColumnStyles.Add(new ColumnStyle(SizeType.Percent,45F));
			tableLayoutPanelPD32Address.ColumnStyles.Add(new ColumnStyle(SizeType.Percent,25F));
			tableLayoutPanelPD32Address.ColumnStyles.Add(new ColumnStyle(SizeType.Percent,5F));
			tableLayoutPanelPD32Address.ColumnStyles.Add(new ColumnStyle(SizeType.Percent,25F));
			tableLayoutPanelPD32Address.Controls.Add(labelPD32AdrFrom,0,0);
			tableLayoutPanelPD32Address.Controls.Add(labelPD32AdrTo,2,0);
			tableLayoutPanelPD32Address.Controls.Add(PD32AdrMax,3,0);
			tableLayoutPanelPD32Address.Controls.Add(PD32AdrMin,1,0);
			tableLayoutPanelPD32Address.Dock = DockStyle.Fill;
			tableLayoutPanelPD32Address.Location = new Point(3,16);
			tableLayoutPanelPD32Address.Name = StringTable.StringSlot817();
			tableLayoutPanelPD32Address.RowCount = 1;
			tableLayoutPanelPD32Address.RowStyles.Add(new RowStyle(SizeType.Percent,100F));
			tableLayoutPanelPD32Address.Size = new Size(448,40);
			tableLayoutPanelPD32Address.TabIndex = 1;
			// labelPD32AdrFrom
			labelPD32AdrFrom.Anchor = AnchorStyles.Left|AnchorStyles.Right;
			labelPD32AdrFrom.Location = new Point(3,12);
			labelPD32AdrFrom.Name = StringTable.StringSlot818();
			labelPD32AdrFrom.Size = new Size(195,16);
			labelPD32AdrFrom.TabIndex = 0;
			labelPD32AdrFrom.Text = StringTable.StringSlot819();
			labelPD32AdrFrom.TextAlign = ContentAlignment.MiddleRight;
			// labelPD32AdrTo
			labelPD32AdrTo.Anchor = AnchorStyles.Left|AnchorStyles.Right;
			labelPD32AdrTo.AutoSize = true;
			labelPD32AdrTo.Location = new Point(316,13);
			labelPD32AdrTo.Name = StringTable.StringSlot820();
			labelPD32AdrTo.Size = new Size(16,13);
			labelPD32AdrTo.TabIndex = 3;
			labelPD32AdrTo.Text = StringTable.StringSlot789();
			labelPD32AdrTo.TextAlign = ContentAlignment.MiddleCenter;
			labelPD32AdrTo.Visible = false;
			// PD32AdrMax
			PD32AdrMax.Anchor = AnchorStyles.Left|AnchorStyles.Right;
			PD32AdrMax.Location = new Point(338,10);
			PD32AdrMax.Maximum = 127;
			PD32AdrMax.Name = StringTable.StringSlot821();
			PD32AdrMax.Size = new Size(107,20);
			PD32AdrMax.TabIndex = 4;
			PD32AdrMax.TextAlign = HorizontalAlignment.Right;
			PD32AdrMax.Visible = false;
			// PD32AdrMin
			PD32AdrMin.Anchor = AnchorStyles.Left|AnchorStyles.Right;
			PD32AdrMin.Location = new Point(204,10);
			PD32AdrMin.Maximum = 127;
			PD32AdrMin.Name = StringTable.StringSlot822();
			PD32AdrMin.Size = new Size(106,20);
			PD32AdrMin.TabIndex = 2;
			PD32AdrMin.TextAlign = HorizontalAlignment.Right;
			PD32AdrMin.Visible = false;
			// tabPage6
			tabPage6.Controls.Add(tableLayoutPanelTcp);
			tabPage6.Location = new Point(4,22);
			tabPage6.Name = StringTable.StringSlot823();
			tabPage6.Padding = new Padding(3);
			tabPage6.Size = new Size(466,267);
			tabPage6.TabIndex = 4;
			tabPage6.Text = StringTable.StringSlot669();
			tabPage6.UseVisualStyleBackColor = true;
			// tableLayoutPanelTcp
			tableLayoutPanelTcp.BackColor = SystemColors.Control;
			tableLayoutPanelTcp.ColumnCount = 1;
			tableLayoutPanelTcp.ColumnStyles.Add(new ColumnStyle(SizeType.Percent,100F));
			tableLayoutPanelTcp.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute,20F));
			tableLayoutPanelTcp.Controls.Add(groupBoxTcp,0,0);
			tableLayoutPanelTcp.Dock = DockStyle.Fill;
			tableLayoutPanelTcp.Location = new Point(3,3);
			tableLayoutPanelTcp.Name = StringTable.StringSlot824();
			tableLayoutPanelTcp.RowCount = 2;
			tableLayoutPanelTcp.RowStyles.Add(new RowStyle(SizeType.Percent,25F));
			tableLayoutPanelTcp.RowStyles.Add(new RowStyle(SizeType.Percent,75F));
			tableLayoutPanelTcp.RowStyles.Add(new RowStyle(SizeType.Absolute,20F));
			tableLayoutPanelTcp.Size = new Size(460,261);
			tableLayoutPanelTcp.TabIndex = 2;
			// groupBoxTcp
			groupBoxTcp.Anchor = AnchorStyles.Top|AnchorStyles.Bottom|AnchorStyles.Left|AnchorStyles.Right;
			groupBoxTcp.Controls.Add(tableLayoutPanelTcpAddress);
			groupBoxTcp.Location = new Point(3,3);
			groupBoxTcp.Name = StringTable.StringSlot825();
			groupBoxTcp.Size = new Size(454,59);
			groupBoxTcp.TabIndex = 5;
			groupBoxTcp.TabStop = false;
			groupBoxTcp.Text = StringTable.StringSlot826();
			// tableLayoutPanelTcpAddress
			tableLayoutPanelTcpAddress.ColumnCount = 4;
			tableLayoutPanelTcpAddress.ColumnStyles.Add(new ColumnStyle(SizeType.Percent,24.77678F));
			tableLayoutPanelTcpAddress.ColumnStyles.Add(new ColumnStyle(SizeType.Percent,45.08929F));
			tableLayoutPanelTcpAddress.ColumnStyles.Add(new ColumnStyle(SizeType.Percent,5F));
			tableLayoutPanelTcpAddress.ColumnStyles.Add(new ColumnStyle(SizeType.Percent,25F));
			tableLayoutPanelTcpAddress.Controls.Add(Settings_IpAdr,0,0);
			tableLayoutPanelTcpAddress.Dock = DockStyle.Fill;
			tableLayoutPanelTcpAddress.Location = new Point(3,16);
			tableLayoutPanelTcpAddress.Name = StringTable.StringSlot827();
			tableLayoutPanelTcpAddress.RowCount = 1;
			tableLayoutPanelTcpAddress.RowStyles.Add(new RowStyle(SizeType.Percent,100F));
			tableLayoutPanelTcpAddress.Size = new Size(448,40);
			tableLayoutPanelTcpAddress.TabIndex = 0;
			// Settings_IpAdr
			Settings_IpAdr.Anchor = AnchorStyles.Left|AnchorStyles.Right;
			Settings_IpAdr.Location = new Point(3,10);
			Settings_IpAdr.Name = StringTable.StringSlot828();
			Settings_IpAdr.Size = new Size(105,20);
			Settings_IpAdr.TabIndex = 0;
			Settings_IpAdr.TextAlign = HorizontalAlignment.Right;
			Settings_IpAdr.KeyDown += new KeyEventHandler(Settings_IpAdr_KeyUp);
			// tabPage4
			tabPage4.Controls.Add(tableLayoutPanelModbus);
			tabPage4.Location = new Point(4,22);
			tabPage4.Name = StringTable.StringSlot829();
			tabPage4.Padding = new Padding(3);
			tabPage4.Size = new Size(466,267);
			tabPage4.TabIndex = 5;
			tabPage4.Text = StringTable.StringSlot672();
			tabPage4.UseVisualStyleBackColor = true;
			// tableLayoutPanelModbus
			tableLayoutPanelModbus.BackColor = SystemColors.Control;
			tableLayoutPanelModbus.ColumnCount = 1;
			tableLayoutPanelModbus.ColumnStyles.Add(new ColumnStyle(SizeType.Percent,100F));
			tableLayoutPanelModbus.Controls.Add(groupBoxModbus,0,0);
			tableLayoutPanelModbus.Dock = DockStyle.Fill;
			tableLayoutPanelModbus.Location = new Point(3,3);
			tableLayoutPanelModbus.Name = StringTable.StringSlot830();
			tableLayoutPanelModbus.RowCount = 1;
			tableLayoutPanelModbus.RowStyles.Add(new RowStyle(SizeType.Percent,100F));
			tableLayoutPanelModbus.RowStyles.Add(new RowStyle(SizeType.Absolute,261F));
			tableLayoutPanelModbus.RowStyles.Add(new RowStyle(SizeType.Absolute,261F));
			tableLayoutPanelModbus.Size = new Size(460,261);
			tableLayoutPanelModbus.TabIndex = 2;
			// groupBoxModbus
			groupBoxModbus.Controls.Add(tableLayoutPanelModbusSettings);
			groupBoxModbus.Dock = DockStyle.Fill;
			groupBoxModbus.Location = new Point(3,3);
			groupBoxModbus.Name = StringTable.StringSlot831();
			groupBoxModbus.Size = new Size(454,255);
			groupBoxModbus.TabIndex = 16;
			groupBoxModbus.TabStop = false;
			groupBoxModbus.Text = StringTable.StringSlot832();
			// tableLayoutPanelModbusSettings
			tableLayoutPanelModbusSettings.ColumnCount = 4;
			tableLayoutPanelModbusSettings.ColumnStyles.Add(new ColumnStyle(SizeType.Percent,40F));
			tableLayoutPanelModbusSettings.ColumnStyles.Add(new ColumnStyle(SizeType.Percent,25F));
			tableLayoutPanelModbusSettings.ColumnStyles.Add(new ColumnStyle(SizeType.Percent,10F));
			tableLayoutPanelModbusSettings.ColumnStyles.Add(new ColumnStyle(SizeType.Percent,25F));
			tableLayoutPanelModbusSettings.Controls.Add(labelModbusAdrFrom,0,0);
			tableLayoutPanelModbusSettings.Controls.Add(labelModbusAdrTo,2,0);
			tableLayoutPanelModbusSettings.Controls.Add(ModbusAdrMax,3,0);
			tableLayoutPanelModbusSettings.Controls.Add(ModbusAdrMin,1,0);
			tableLayoutPanelModbusSettings.Controls.Add(labelModbusBaudrate,0,1);
			tableLayoutPanelModbusSettings.Controls.Add(labelModbusParity,0,2);
			tableLayoutPanelModbusSettings.Controls.Add(Modbus_Baudrate,1,1);
			tableLayoutPanelModbusSettings.Controls.Add(Modbus_Parity,1,2);
			tableLayoutPanelModbusSettings.Controls.Add(Modbus_Scan,1,3);
			tableLayoutPanelModbusSettings.Dock = DockStyle.Fill;
			tableLayoutPanelModbusSettings.Location = new Point(3,16);
			tableLayoutPanelModbusSettings.Name = StringTable.StringSlot833();
			tableLayoutPanelModbusSettings.RowCount = 4;
			tableLayoutPanelModbusSettings.RowStyles.Add(new RowStyle(SizeType.Absolute,25F));
			tableLayoutPanelModbusSettings.RowStyles.Add(new RowStyle(SizeType.Absolute,25F));
			tableLayoutPanelModbusSettings.RowStyles.Add(new RowStyle(SizeType.Absolute,25F));
			tableLayoutPanelModbusSettings.RowStyles.Add(new RowStyle(SizeType.Percent,100F));
			tableLayoutPanelModbusSettings.Size = new Size(448,236);
			tableLayoutPanelModbusSettings.TabIndex = 1;
			// labelModbusAdrFrom
			labelModbusAdrFrom.Anchor = AnchorStyles.Left|AnchorStyles.Right;
			labelModbusAdrFrom.Location = new Point(3,4);
			labelModbusAdrFrom.Name = StringTable.StringSlot834();
			labelModbusAdrFrom.Size = new Size(173,16);
			labelModbusAdrFrom.TabIndex = 0;
			labelModbusAdrFrom.Text = StringTable.StringSlot835();
			labelModbusAdrFrom.TextAlign = ContentAlignment.MiddleRight;
			// labelModbusAdrTo
			labelModbusAdrTo.Anchor = AnchorStyles.Left|AnchorStyles.Right;
			labelModbusAdrTo.AutoSize = true;
			labelModbusAdrTo.Location = new Point(294,6);
			labelModbusAdrTo.Name = StringTable.StringSlot836();
			labelModbusAdrTo.Size = new Size(38,13);
			labelModbusAdrTo.TabIndex = 3;
			labelModbusAdrTo.Text = StringTable.StringSlot789();
			labelModbusAdrTo.TextAlign = ContentAlignment.MiddleCenter;
			// ModbusAdrMax
			ModbusAdrMax.Anchor = AnchorStyles.Left|AnchorStyles.Right;
			ModbusAdrMax.Location = new Point(338,3);
			ModbusAdrMax.Maximum = 127;
			ModbusAdrMax.Name = StringTable.StringSlot837();
			ModbusAdrMax.Size = new Size(107,20);
			ModbusAdrMax.TabIndex = 4;
			ModbusAdrMax.TextAlign = HorizontalAlignment.Right;
			// ModbusAdrMin
			ModbusAdrMin.Anchor = AnchorStyles.Left|AnchorStyles.Right;
			ModbusAdrMin.Location = new Point(182,3);
			ModbusAdrMin.Maximum = 127;
			ModbusAdrMin.Name = StringTable.StringSlot838();
			ModbusAdrMin.Size = new Size(106,20);
			ModbusAdrMin.TabIndex = 2;
			ModbusAdrMin.TextAlign = HorizontalAlignment.Right;
			// labelModbusBaudrate
			labelModbusBaudrate.Anchor = AnchorStyles.Left|AnchorStyles.Right;
			labelModbusBaudrate.Location = new Point(3,29);
			labelModbusBaudrate.Name = StringTable.StringSlot839();
			labelModbusBaudrate.Size = new Size(173,16);
			labelModbusBaudrate.TabIndex = 0;
			labelModbusBaudrate.Text = StringTable.StringSlot840();
			labelModbusBaudrate.TextAlign = ContentAlignment.MiddleRight;
			// labelModbusParity
			labelModbusParity.Anchor = AnchorStyles.Left|AnchorStyles.Right;
			labelModbusParity.Location = new Point(3,54);
			labelModbusParity.Name = StringTable.StringSlot841();
			labelModbusParity.Size = new Size(173,16);
			labelModbusParity.TabIndex = 0;
			labelModbusParity.Text = StringTable.StringSlot842();
			labelModbusParity.TextAlign = ContentAlignment.MiddleRight;
			// Modbus_Baudrate
			Modbus_Baudrate.Dock = DockStyle.Fill;
			Modbus_Baudrate.FormattingEnabled = true;
			Modbus_Baudrate.Location = new Point(182,28);
			Modbus_Baudrate.Name = StringTable.StringSlot843();
			Modbus_Baudrate.Size = new Size(106,21);
			Modbus_Baudrate.TabIndex = 5;
			// Modbus_Parity
			Modbus_Parity.Dock = DockStyle.Fill;
			Modbus_Parity.FormattingEnabled = true;
			Modbus_Parity.Location = new Point(182,53);
			Modbus_Parity.Name = StringTable.StringSlot844();
			Modbus_Parity.Size = new Size(106,21);
			Modbus_Parity.TabIndex = 6;
			// Modbus_Scan
			Modbus_Scan.Anchor = AnchorStyles.Top|AnchorStyles.Left|AnchorStyles.Right;
			Modbus_Scan.AutoSize = true;
			Modbus_Scan.Location = new Point(182,78);
			Modbus_Scan.Name = StringTable.StringSlot845();
			Modbus_Scan.Size = new Size(106,17);
			Modbus_Scan.TabIndex = 7;
			Modbus_Scan.Text = StringTable.StringSlot846();
			Modbus_Scan.UseVisualStyleBackColor = true;
			// tabPage7
			tabPage7.Controls.Add(tableLayoutPanelUserLevel);
			tabPage7.Location = new Point(4,22);
			tabPage7.Name = StringTable.StringSlot847();
			tabPage7.Size = new Size(466,267);
			tabPage7.TabIndex = 6;
			tabPage7.Text = StringTable.StringSlot848();
			tabPage7.UseVisualStyleBackColor = true;
			// tableLayoutPanelUserLevel
			tableLayoutPanelUserLevel.ColumnCount = 2;
			tableLayoutPanelUserLevel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent,50F));
			tableLayoutPanelUserLevel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent,50F));
			tableLayoutPanelUserLevel.Controls.Add(tableLayoutPanelLogon,1,0);
			tableLayoutPanelUserLevel.Controls.Add(groupBoxUserLevel,0,0);
			tableLayoutPanelUserLevel.Dock = DockStyle.Fill;
			tableLayoutPanelUserLevel.Location = new Point(0,0);
			tableLayoutPanelUserLevel.Name = StringTable.StringSlot849();
			tableLayoutPanelUserLevel.RowCount = 1;
			tableLayoutPanelUserLevel.RowStyles.Add(new RowStyle(SizeType.Percent,100F));
			tableLayoutPanelUserLevel.Size = new Size(466,267);
			tableLayoutPanelUserLevel.TabIndex = 15;
			// tableLayoutPanelLogon
			tableLayoutPanelLogon.ColumnCount = 1;
			tableLayoutPanelLogon.ColumnStyles.Add(new ColumnStyle(SizeType.Percent,100F));
			tableLayoutPanelLogon.Controls.Add(labelPassword,0,0);
			tableLayoutPanelLogon.Controls.Add(textBox5,0,1);
			tableLayoutPanelLogon.Controls.Add(button1,0,4);
			tableLayoutPanelLogon.Controls.Add(labelUserLevel,0,2);
			tableLayoutPanelLogon.Dock = DockStyle.Fill;
			tableLayoutPanelLogon.Location = new Point(236,3);
			tableLayoutPanelLogon.Name = StringTable.StringSlot850();
			tableLayoutPanelLogon.RowCount = 6;
			tableLayoutPanelLogon.RowStyles.Add(new RowStyle(SizeType.Percent,11.11111F));
			tableLayoutPanelLogon.RowStyles.Add(new RowStyle(SizeType.Percent,14.28571F));
			tableLayoutPanelLogon.RowStyles.Add(new RowStyle(SizeType.Percent,13.75661F));
			tableLayoutPanelLogon.RowStyles.Add(new RowStyle(SizeType.Percent,12.69841F));
			tableLayoutPanelLogon.RowStyles.Add(new RowStyle(SizeType.Percent,16.93122F));
			tableLayoutPanelLogon.RowStyles.Add(new RowStyle(SizeType.Percent,33.33333F));
			tableLayoutPanelLogon.Size = new Size(227,261);
			tableLayoutPanelLogon.TabIndex = 14;
			// labelPassword
			labelPassword.Anchor = AnchorStyles.Left|AnchorStyles.Right;
			labelPassword.AutoSize = true;
			labelPassword.Location = new Point(3,7);
			labelPassword.Name = StringTable.StringSlot851();
			labelPassword.Size = new Size(221,13);
			labelPassword.TabIndex = 11;
			labelPassword.Text = StringTable.StringSlot852();
			labelPassword.TextAlign = ContentAlignment.MiddleLeft;
			// textBox5
			textBox5.Anchor = AnchorStyles.Top|AnchorStyles.Left|AnchorStyles.Right;
			textBox5.Location = new Point(3,31);
			textBox5.Name = StringTable.StringSlot853();
			textBox5.Size = new Size(221,20);
			textBox5.TabIndex = 12;
			textBox5.UseSystemPasswordChar = true;
			textBox5.KeyDown += new KeyEventHandler(textBox5_KeyDown);
			textBox5.KeyUp += new KeyEventHandler(textBox5_KeyUp);
			// button1
			button1.Anchor = AnchorStyles.Left|AnchorStyles.Right;
			button1.Location = new Point(3,141);
			button1.Name = StringTable.StringSlot854();
			button1.Size = new Size(221,23);
			button1.TabIndex = 14;
			button1.Text = StringTable.StringSlot855();
			button1.UseVisualStyleBackColor = true;
			button1.Click += new EventHandler(button1_Click);
			// labelUserLevel
			labelUserLevel.Anchor = AnchorStyles.Left|AnchorStyles.Right;
			labelUserLevel.AutoSize = true;
			labelUserLevel.Location = new Point(3,75);
			labelUserLevel.Name = StringTable.StringSlot856();
			labelUserLevel.Size = new Size(221,13);
			labelUserLevel.TabIndex = 15;
			labelUserLevel.Text = StringTable.StringSlot785();
			// groupBoxUserLevel
			groupBoxUserLevel.Anchor = AnchorStyles.Top|AnchorStyles.Bottom|AnchorStyles.Left|AnchorStyles.Right;
			groupBoxUserLevel.Controls.Add(tableLayoutPanelUserLevels);
			groupBoxUserLevel.Location = new Point(3,3);
			groupBoxUserLevel.Name = StringTable.StringSlot857();
			groupBoxUserLevel.Size = new Size(227,261);
			groupBoxUserLevel.TabIndex = 15;
			groupBoxUserLevel.TabStop = false;
			groupBoxUserLevel.Text = StringTable.StringSlot738();
			// tableLayoutPanelUserLevels
			tableLayoutPanelUserLevels.ColumnCount = 2;
			tableLayoutPanelUserLevels.ColumnStyles.Add(new ColumnStyle(SizeType.Percent,82.38636F));
			tableLayoutPanelUserLevels.ColumnStyles.Add(new ColumnStyle(SizeType.Percent,17.61364F));
			tableLayoutPanelUserLevels.Controls.Add(radioButton1,0,5);
			tableLayoutPanelUserLevels.Controls.Add(radioButton5,0,0);
			tableLayoutPanelUserLevels.Controls.Add(radioButton6,0,1);
			tableLayoutPanelUserLevels.Controls.Add(radioButton4,0,4);
			tableLayoutPanelUserLevels.Controls.Add(radioButton7,0,2);
			tableLayoutPanelUserLevels.Controls.Add(button2,1,2);
			tableLayoutPanelUserLevels.Controls.Add(button7,1,4);
			tableLayoutPanelUserLevels.Controls.Add(button8,1,5);
			tableLayoutPanelUserLevels.Controls.Add(button6,1,3);
			tableLayoutPanelUserLevels.Controls.Add(radioButton2,0,3);
			tableLayoutPanelUserLevels.Dock = DockStyle.Fill;
			tableLayoutPanelUserLevels.Location = new Point(3,16);
			tableLayoutPanelUserLevels.Name = StringTable.StringSlot858();
			tableLayoutPanelUserLevels.RowCount = 7;
			tableLayoutPanelUserLevels.RowStyles.Add(new RowStyle(SizeType.Percent,16.66667F));
			tableLayoutPanelUserLevels.RowStyles.Add(new RowStyle(SizeType.Percent,16.66666F));
			tableLayoutPanelUserLevels.RowStyles.Add(new RowStyle(SizeType.Percent,16.66666F));
			tableLayoutPanelUserLevels.RowStyles.Add(new RowStyle(SizeType.Percent,16.66666F));
			tableLayoutPanelUserLevels.RowStyles.Add(new RowStyle(SizeType.Percent,16.66666F));
			tableLayoutPanelUserLevels.RowStyles.Add(new RowStyle(SizeType.Percent,16.66666F));
			tableLayoutPanelUserLevels.RowStyles.Add(new RowStyle(SizeType.Absolute,50F));
			tableLayoutPanelUserLevels.Size = new Size(221,242);
			tableLayoutPanelUserLevels.TabIndex = 3;
			// radioButton1
			radioButton1.Anchor = AnchorStyles.Top|AnchorStyles.Bottom|AnchorStyles.Left;
			radioButton1.AutoSize = true;
			radioButton1.Location = new Point(3,159);
			radioButton1.Name = StringTable.StringSlot859();
			radioButton1.Size = new Size(74,25);
			radioButton1.TabIndex = 1;
			radioButton1.Tag = StringTable.StringSlot860();
			radioButton1.Text = StringTable.StringSlot861();
			radioButton1.UseVisualStyleBackColor = true;
			radioButton1.CheckedChanged += new EventHandler(Button_UserLevel_Click);
			// radioButton5
			radioButton5.Anchor = AnchorStyles.Top|AnchorStyles.Bottom|AnchorStyles.Left;
			radioButton5.AutoSize = true;
			radioButton5.Checked = true;
			radioButton5.Location = new Point(3,3);
			radioButton5.Name = StringTable.StringSlot862();
			radioButton5.Size = new Size(75,26);
			radioButton5.TabIndex = 1;
			radioButton5.TabStop = true;
			radioButton5.Tag = StringTable.StringSlot174();
			radioButton5.Text = StringTable.StringSlot863();
			radioButton5.UseVisualStyleBackColor = true;
			radioButton5.CheckedChanged += new EventHandler(Button_UserLevel_Click);
			// radioButton6
			radioButton6.Anchor = AnchorStyles.Top|AnchorStyles.Bottom|AnchorStyles.Left;
			radioButton6.AutoSize = true;
			radioButton6.Location = new Point(3,35);
			radioButton6.Name = StringTable.StringSlot864();
			radioButton6.Size = new Size(51,25);
			radioButton6.TabIndex = 0;
			radioButton6.Tag = StringTable.StringSlot336();
			radioButton6.Text = StringTable.StringSlot865();
			radioButton6.UseVisualStyleBackColor = true;
			radioButton6.CheckedChanged += new EventHandler(Button_UserLevel_Click);
			// radioButton4
			radioButton4.Anchor = AnchorStyles.Top|AnchorStyles.Bottom|AnchorStyles.Left;
			radioButton4.AutoSize = true;
			radioButton4.Location = new Point(3,128);
			radioButton4.Name = StringTable.StringSlot866();
			radioButton4.Size = new Size(76,25);
			radioButton4.TabIndex = 2;
			radioButton4.Tag = StringTable.StringSlot867();
			radioButton4.Text = StringTable.StringSlot271();
			radioButton4.UseVisualStyleBackColor = true;
			radioButton4.CheckedChanged += new EventHandler(Button_UserLevel_Click);
			// radioButton7
			radioButton7.Anchor = AnchorStyles.Top|AnchorStyles.Bottom|AnchorStyles.Left;
			radioButton7.AutoSize = true;
			radioButton7.Location = new Point(3,66);
			radioButton7.Name = StringTable.StringSlot868();
			radioButton7.Size = new Size(74,25);
			radioButton7.TabIndex = 1;
			radioButton7.Tag = StringTable.StringSlot869();
			radioButton7.Text = StringTable.StringSlot870();
			radioButton7.UseVisualStyleBackColor = true;
			radioButton7.CheckedChanged += new EventHandler(Button_UserLevel_Click);
			// button2
			button2.Anchor = AnchorStyles.Top|AnchorStyles.Bottom|AnchorStyles.Left;
			button2.BackgroundImage = ImageResources.GetBitmap();
			button2.BackgroundImageLayout = ImageLayout.Stretch;
			button2.Location = new Point(185,66);
			button2.Name = StringTable.StringSlot871();
			button2.Size = new Size(23,25);
			button2.TabIndex = 3;
			button2.Tag = StringTable.StringSlot869();
			button2.UseVisualStyleBackColor = true;
			button2.Click += new EventHandler(Button_Unlock);
			// button7
			button7.Anchor = AnchorStyles.Top|AnchorStyles.Bottom|AnchorStyles.Left;
			button7.BackgroundImage = ImageResources.GetBitmap();
			button7.BackgroundImageLayout = ImageLayout.Stretch;
			button7.Location = new Point(185,128);
			button7.Name = StringTable.StringSlot872();
			button7.Size = new Size(23,25);
			button7.TabIndex = 3;
			button7.Tag = StringTable.StringSlot867();
			button7.UseVisualStyleBackColor = true;
			button7.Click += new EventHandler(Button_Unlock);
			// button8
			button8.Anchor = AnchorStyles.Top|AnchorStyles.Bottom|AnchorStyles.Left;
			button8.BackgroundImage = ImageResources.GetBitmap();
			button8.BackgroundImageLayout = ImageLayout.Stretch;
			button8.Location = new Point(185,159);
			button8.Name = StringTable.StringSlot873();
			button8.Size = new Size(23,25);
			button8.TabIndex = 3;
			button8.Tag = StringTable.StringSlot860();
			button8.UseVisualStyleBackColor = true;
			button8.Click += new EventHandler(Button_Unlock);
			// button6
			button6.Anchor = AnchorStyles.Top|AnchorStyles.Bottom|AnchorStyles.Left;
			button6.BackgroundImage = ImageResources.GetBitmap();
			button6.BackgroundImageLayout = ImageLayout.Stretch;
			button6.Location = new Point(185,97);
			button6.Name = StringTable.StringSlot874();
			button6.Size = new Size(23,25);
			button6.TabIndex = 3;
			button6.Tag = StringTable.StringSlot875();
			button6.UseVisualStyleBackColor = true;
			button6.Click += new EventHandler(Button_Unlock);
			// radioButton2
			radioButton2.Anchor = AnchorStyles.Top|AnchorStyles.Bottom|AnchorStyles.Left;
			radioButton2.AutoSize = true;
			radioButton2.Location = new Point(3,97);
			radioButton2.Name = StringTable.StringSlot876();
			radioButton2.Size = new Size(55,25);
			radioButton2.TabIndex = 2;
			radioButton2.Tag = StringTable.StringSlot875();
			radioButton2.Text = StringTable.StringSlot877();
			radioButton2.UseVisualStyleBackColor = true;
			radioButton2.CheckedChanged += new EventHandler(Button_UserLevel_Click);
			// Form_ApplicationSetting
			this.AutoScaleDimensions = new SizeF(6F,13F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.ClientSize = new Size(480,299);
			this.Controls.Add(tableLayoutPanelMain);
			this.FormBorderStyle = FormBorderStyle.FixedToolWindow;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = StringTable.StringSlot878();
			this.ShowIcon = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.Text = StringTable.StringSlot263();
			this.FormClosed += new FormClosedEventHandler(this.Form_Setting_FormClosed);
			this.Load += new EventHandler(this.Form_Setting_Load);
			tableLayoutPanelMain.ResumeLayout(false);
			tabControl1.ResumeLayout(false);
			tabPage5.ResumeLayout(false);
			tableLayoutPanelGeneral.ResumeLayout(false);
			groupBoxReset.ResumeLayout(false);
			groupBoxLog.ResumeLayout(false);
			groupBoxLog.PerformLayout();
			groupBoxScope.ResumeLayout(false);
			groupBoxScope.PerformLayout();
			groupBoxProtocols.ResumeLayout(false);
			groupBoxProtocols.PerformLayout();
			tabPage1.ResumeLayout(false);
			tableLayoutPanelTalmero.ResumeLayout(false);
			groupBoxTalmeroAddress.ResumeLayout(false);
			tableLayoutPanelTalmeroAddress.ResumeLayout(false);
			tableLayoutPanelTalmeroAddress.PerformLayout();
			((ISupportInitialize)TalmeroAdrMin).EndInit();
			((ISupportInitialize)TalmeroAdrMax).EndInit();
			tabPage2.ResumeLayout(false);
			tableLayoutPanelPD16.ResumeLayout(false);
			groupBoxAkfPath.ResumeLayout(false);
			tableLayoutPanelAkfPath.ResumeLayout(false);
			groupBoxPD16Address.ResumeLayout(false);
			tableLayoutPanelPD16Address.ResumeLayout(false);
			tableLayoutPanelPD16Address.PerformLayout();
			((ISupportInitialize)PD16AdrMax).EndInit();
			((ISupportInitialize)PD16AdrMin).EndInit();
			tabPage3.ResumeLayout(false);
			tableLayoutPanelPD32.ResumeLayout(false);
			groupBoxMcgPath.ResumeLayout(false);
			tableLayoutPanelMcgPath.ResumeLayout(false);
			groupBoxPD32Address.ResumeLayout(false);
			tableLayoutPanelPD32Address.ResumeLayout(false);
			tableLayoutPanelPD32Address.PerformLayout();
			((ISupportInitialize)PD32AdrMax).EndInit();
			((ISupportInitialize)PD32AdrMin).EndInit();
			tabPage6.ResumeLayout(false);
			tableLayoutPanelTcp.ResumeLayout(false);
			groupBoxTcp.ResumeLayout(false);
			tableLayoutPanelTcpAddress.ResumeLayout(false);
			tableLayoutPanelTcpAddress.PerformLayout();
			tabPage4.ResumeLayout(false);
			tableLayoutPanelModbus.ResumeLayout(false);
			groupBoxModbus.ResumeLayout(false);
			tableLayoutPanelModbusSettings.ResumeLayout(false);
			tableLayoutPanelModbusSettings.PerformLayout();
			((ISupportInitialize)ModbusAdrMax).EndInit();
			((ISupportInitialize)ModbusAdrMin).EndInit();
			tabPage7.ResumeLayout(false);
			tableLayoutPanelUserLevel.ResumeLayout(false);
			tableLayoutPanelLogon.ResumeLayout(false);
			tableLayoutPanelLogon.PerformLayout();
			groupBoxUserLevel.ResumeLayout(false);
			tableLayoutPanelUserLevels.ResumeLayout(false);
			tableLayoutPanelUserLevels.PerformLayout();
			this.ResumeLayout(false);
		}
		#endregion Designer
	} //Form_ApplicationSetting
} //CYBERA
