/*
 * Checks the main window: its menu tree must name an item for each listed tool form and each
 * instruction manual in Customize, and a file passed in as if from another running instance must
 * open a parameter editor. Both tests call TestEnvironment.Init first and dispose the window at
 * the end.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace CYBERA.Tests
{
    public class MainWindowTests
    {
        /// <summary>
        /// Collects names depth first, each item before the items under it; items that are not
        /// ToolStripMenuItem, such as separators, are skipped along with anything beneath them.
        /// </summary>
        private static string[] MenuNames(ToolStripItemCollection items)
        {
            return items.OfType<ToolStripMenuItem>().SelectMany(i => new[] { i.Name }.Concat(MenuNames(i.DropDownItems))).ToArray();
        }

        [Fact]
        public void MenuOpensEveryToolOfTheProgram()
        {
            TestEnvironment.Init();
            using (Form_Main main = new Form_Main(new string[0]))
            {
                string[] names = MenuNames(main.MainMenuStrip.Items);
                foreach (string form in new[] { "Form_ApplicationSetting", "Form_ParameterSetEdit", "Form_ParameterCompare", "Form_ParameterFactoryImport",
                    "Form_LogfileViewer", "Form_MFW_Encryptor", "Form_ElfSFileChecker", "Form_AkfInfo", "Form_McgInfo", "Form_MacPool",
                    "Form_CustomizeInfo", "AboutForm", "Form_CtrlTest" })
                    Assert.Contains(form, names);
                // Each manual entry must equal a menu item's name exactly.
                Assert.All(Customize.InstructionManuals, manual => Assert.Contains(manual, names));
            }
        }

        [Fact]
        public void FileFromAnotherInstanceOpensTheParameterEditor()
        {
            TestEnvironment.Init();
            string file = Path.Combine(Path.GetTempPath(), "other-instance.txt");
            // An empty file is enough; the fixed name in the temp folder is overwritten on each
            // run.
            File.WriteAllText(file, "");
            using (Form_Main main = new Form_Main(new string[0]))
            {
                // Reading Handle creates the window handle before the command line is passed in.
                Assert.NotEqual(System.IntPtr.Zero, main.Handle);
                main.ReceiveCmdlineFromOtherInstance(new[] { file });
                Assert.True(TestEnvironment.RunUntil(() => Application.OpenForms.OfType<Form_ParameterSetEdit>().Any(), TestEnvironment.Patience));
                // ToList copies the open editors first, because closing a form changes
                // Application.OpenForms while it is being enumerated.
                foreach (Form form in Application.OpenForms.OfType<Form_ParameterSetEdit>().ToList())
                    form.Close();
            }
        }
    }
}
