using System.IO;
using System.Windows.Forms;

namespace CYBERA
{
    /// <summary>
    /// Shows a text file in a window of its own: ElfSet loads the file, ElfShowWindow shows it.
    /// </summary>
    public class ReportWriter
    {
        private string fileText = string.Empty;

        public void ElfSet(string path)
        {
            // FileShare.ReadWrite, since the logger keeps the current log file open for writing.
            using (StreamReader reader = new StreamReader(new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                fileText = reader.ReadToEnd();
        }

        public void ElfShowWindow(string title, string text)
        {
            Form window = new Form { Text = title, Width = 900, Height = 600 };
            TextBox box = new TextBox { Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Both, WordWrap = false, Dock = DockStyle.Fill, Text = fileText };
            window.Controls.Add(box);
            window.Controls.Add(new Label { Text = text, Dock = DockStyle.Top });
            window.Show();
        }
    }
}
