using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using CYBERA;
using Xunit;

namespace CYBERA.Tests
{
    /// <summary>
    /// MODBUS devices against stubs/devices/modbus.py on /dev/ttyUSB4x: the scan of the main window,
    /// the MBUS panel, its diagnostics, and the Modbus RTU frame rules.
    /// </summary>
    public class ModbusTests
    {
        private static IEnumerable<Control> All(Control c)
        {
            return c.Controls.Cast<Control>().SelectMany(x => new[] { x }.Concat(All(x)));
        }

        /// <summary>
        /// The main window after a scan with only MODBUS active, set as the settings dialog sets it,
        /// at the PLC user level that shows the MODBUS settings and the Diagnostic button.
        /// </summary>
        private static void WithScannedMain(Action<Form_Main> job)
        {
            TestEnvironment.Init();
            Dictionary<PROTOCOL, ProtocolSettings> presets = Settings.ProtocolPreset();
            Dictionary<PROTOCOL, bool> active = presets.ToDictionary(p => p.Key, p => p.Value.preset.active);
            foreach (ProtocolSettings p in presets.Values)
                p.preset.active = false;
            presets[PROTOCOL.MODBUS].preset.adrMin = 1;
            presets[PROTOCOL.MODBUS].preset.adrMax = 2;
            Settings.TmpUserLevel = UserLevel2.UL_P;
            try
            {
                using (Form_ApplicationSetting dialog = new Form_ApplicationSetting())
                {
                    foreach (string box in new[] { "checkbox_Modbus", "Modbus_Scan" })
                        ((CheckBox)typeof(Form_ApplicationSetting).GetField(box, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(dialog)).Checked = true;
                }
                using (Form_Main main = new Form_Main(new string[0]))
                {
                    main.Show();
                    job(main);
                    main.Close();
                }
            }
            finally
            {
                Settings.TmpUserLevel = UserLevel2.UL_NUL;
                foreach (KeyValuePair<PROTOCOL, ProtocolSettings> p in Settings.ProtocolPreset())
                    p.Value.preset.active = active[p.Key];
                Settings.ProtocolPreset(PROTOCOL.MODBUS).preset.scan = false;
            }
        }

        private static Button DeviceButton(Form_Main main)
        {
            return All(main).OfType<Button>().FirstOrDefault(b => b.Text == "MB-STANDIN");
        }

        [Fact]
        public void ScanListsTheStandIn()
        {
            using (StandIn dev = StandIn.Serial("modbus.py", 40, "2"))
            {
                WithScannedMain(main =>
                {
                    Assert.True(TestEnvironment.RunUntil(() => DeviceButton(main) != null, 15000));
                    Device found = Devices.Instance.devices.First(d => d.com == dev.Port);
                    Assert.Equal(2, found.adr);
                    Assert.Equal(PROTOCOL.MODBUS, found.protocolType);
                    Assert.Contains("ProductCode=MB-STANDIN", found.desc);
                });
            }
        }
    }
}
