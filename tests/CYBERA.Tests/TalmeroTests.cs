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
    
        [Fact]
        public void TcpScratch()
        {
            TestEnvironment.Init();
            UserLevel2 level = Settings.UserLevel;
            Settings.UserLevel = UserLevel2.UL_P;
            ScanOnly(PROTOCOL.TALMERO_TCP, 5);
            Settings.IpAddress(PROTOCOL.TALMERO_TCP, "127.0.0.1");
            try
            {
                using (StandIn a = StandIn.Tcp("talmero.py", "--tcp --adr 1 --name Gamma"))
                {
                    Form_Main main = new Form_Main(new string[0]);
                    List<DeviceData> found = Scan(main);
                    DeviceData dd = found.First(d => d.comPort == "127.0.0.1" && d.adr == 1);
                    dd.btnDevice.PerformClick();
                    Form panel = null;
                    TextBox box = null;
                    TestEnvironment.RunUntil(() => (panel = dd.deviceForm?.fctForm) != null && (box = ValueBox(panel, "Gain")) != null && box.Enabled, 10000);
                    Console.WriteLine("panel " + panel + " box " + box?.Text);
                    box.Text = "30000";
                    typeof(Form_DevicePanel_TALMERO).GetMethod("TALMERO_OnKeyDown_TextBoxEvent", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(panel, new object[] { box, new KeyEventArgs(Keys.Enter) });
                    TestEnvironment.RunUntil(() => false, 3000);
                    Console.WriteLine("box " + box.Text + " state " + ((Form_DevicePanel_TALMERO)panel).GetStatus());
                    main.Close();
                }
            }
            finally
            {
                Settings.UserLevel = level;
            }
        }
    
        [Fact]
        public void PanelScratch()
        {
            TestEnvironment.Init();
            using (StandIn a = StandIn.Serial("talmero.py", 12, "--adr 1 --name Delta"))
            {
                Form_Main main = new Form_Main(new string[0]);
                DeviceData dd = new DeviceData { comPort = a.Port, adr = 1, name = "Delta", protocolType = PROTOCOL.TALMERO, paramAvailable = true, tabId = 99 };
                Form_DevicePanel_Header header = new Form_DevicePanel_Header(main, dd);
                header.Show();
                Form panel = header.fctForm;
                TextBox box = null;
                TestEnvironment.RunUntil(() => (box = ValueBox(panel, "Offset")) != null && box.Enabled, 10000);
                MethodInfo enter = typeof(Form_DevicePanel_TALMERO).GetMethod("TALMERO_OnKeyDown_TextBoxEvent", BindingFlags.NonPublic | BindingFlags.Instance);
                for (int i = 0; i < 5; i++)
                {
                    TestEnvironment.RunUntil(() => false, 1000);
                    box.Text = (40 + i).ToString();
                    enter.Invoke(panel, new object[] { box, new KeyEventArgs(Keys.Enter) });
                    Console.WriteLine(DateTime.Now.ToString("HH:mm:ss.fff") + " wrote " + box.Text + " state " + ((Form_DevicePanel_TALMERO)panel).GetStatus());
                }
                TestEnvironment.RunUntil(() => false, 5000);
                Console.WriteLine("box " + box.Text + " state " + ((Form_DevicePanel_TALMERO)panel).GetStatus());
                header.fctForm.Close();
                header.Close();
            }
        }
    }
}
