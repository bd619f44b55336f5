using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using CYBERA;
using Xunit;

namespace CYBERA.Tests
{
    public class TalmeroTests
    {
        private static void ScanOnly(PROTOCOL prot, int adrMax)
        {
            Dictionary<PROTOCOL, ProtocolSettings> presets = Settings.ProtocolPreset();
            foreach (ProtocolSettings p in presets.Values)
                p.preset.active = p.preset.type == prot;
            presets[prot].preset.adrMin = 1;
            presets[prot].preset.adrMax = adrMax;
        }

        private static IEnumerable<Control> All(Control c)
        {
            foreach (Control child in c.Controls)
            {
                yield return child;
                foreach (Control d in All(child))
                    yield return d;
            }
        }

        private static List<DeviceData> Scan(Form_Main main)
        {
            ToolStripItem label = main.Controls.OfType<StatusStrip>().First().Items[0];
            Stopwatch w = Stopwatch.StartNew();
            main.Show();
            TestEnvironment.RunUntil(() => label.Text.Contains("found"), 60000);
            Console.WriteLine("scan took " + w.ElapsedMilliseconds + " ms: " + label.Text);
            List<DeviceData> found = main.Controls.OfType<FlowLayoutPanel>().First().Controls.OfType<Button>().Select(b => (DeviceData)b.Tag).ToList();
            foreach (DeviceData d in found)
                Console.WriteLine(d.comPort + " " + d.adr + " " + d.name);
            return found;
        }

        private static TextBox ValueBox(Form panel, string name)
        {
            Label l = All(panel).OfType<Label>().FirstOrDefault(x => x.Text == name);
            if (l == null)
                return null;
            TableLayoutPanel t = (TableLayoutPanel)l.Parent;
            return t.GetControlFromPosition(2, t.GetRow(l)) as TextBox;
        }

        [Fact]
        public void ScanListsTheStandInOnItsPortWithItsName()
        {
            TestEnvironment.Init();
            ScanOnly(PROTOCOL.TALMERO, 3);
            using (StandIn a = StandIn.Serial("talmero.py", 10, "--adr 1 2 --name Alpha"))
            {
                Form_Main main = new Form_Main(new string[0]);
                List<DeviceData> found = Scan(main);
                DeviceData dd = found.First(d => d.comPort == a.Port && d.adr == 1);
                dd.btnDevice.PerformClick();
                Form panel = null;
                TextBox box = null;
                TestEnvironment.RunUntil(() => (panel = dd.deviceForm?.fctForm) != null && (box = ValueBox(panel, "Frequency")) != null && box.Enabled, 10000);
                Console.WriteLine("panel " + panel + " box " + box?.Text);
                box.Text = "30000";
                typeof(Form_DevicePanel_TALMERO).GetMethod("TALMERO_OnKeyDown_TextBoxEvent", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(panel, new object[] { box, new KeyEventArgs(Keys.Enter) });
                TestEnvironment.RunUntil(() => false, 2000);
                Console.WriteLine("box " + box.Text);
                main.Close();
            }
        }
    }
}
