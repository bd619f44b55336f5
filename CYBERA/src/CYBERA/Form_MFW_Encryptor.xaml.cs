/*
 * Packs the text files of one folder into encrypted XML records and reads them back. Import wraps
 * the lines of each file with the plain extension, together with its source path, timestamps, user
 * and a version number, in an MfwDataset. ToFile then writes it as DES-encrypted XML beside the
 * source, under the encrypted extension. Validation and ReadMfwxFile go the other way through
 * FromFile, which decrypts with the same key and signals failure through a flag instead of an
 * exception. InitValues runs in the constructor and sets the key and both extensions before any
 * handler can run, and every handler replaces the one static mfwDataset.
 */
using App;
using Localization;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;
using System.Xml.Serialization;
namespace CYBERA
{
    public class Form_MFW_Encryptor : Form
    {
        /// <summary>
        /// Both Import and Validation scan this folder. It starts as Settings.MfwPath on load and
        /// changes only when the folder dialog returns OK.
        /// </summary>
        string mfwPath = string.Empty; // 변환시킬 파일 위치.
        private string mfwKey;
        private string plainExtension;
        private string encryptedExtension;
        private System.ComponentModel.IContainer components = null;
        private Button button1;
        private TableLayoutPanel tableLayoutPanel;
        private ListBox lbResult;
        private Button btnChoose;
        private Label lblPath;
        private Button btnImport;
        private Button btnValidation;
        public Form_MFW_Encryptor()
        {
            InitializeComponent();
            InitValues();
        }
        public string ReadMfwxFile (string filename, out string errorStr)
        {
            string data = ReadMfwFromFile(filename, out errorStr);
            return data;
        }
        /// <summary>
        /// XmlSerializer writes and reads these public fields, so an older file read after a field
        /// is renamed leaves that field at its default.
        /// </summary>
        [Serializable]
        public class MfwDataset
        {
            public string originFile = StringTable.StringSlot016();
            public DateTime originDate;
            public int talmeroVersion;
            public DateTime createDate;
            public string createUser = StringTable.StringSlot016();
            public List<string> mfwContent = new List<string>();
        }


        /// <summary>
        /// This is static, so every instance of the form shares it, and each read or import
        /// replaces it; it holds only the last file handled.
        /// </summary>
        private static MfwDataset mfwDataset = new MfwDataset();
        /// <summary>
        /// On failure FromFile returns null with canOpenFile false, so the ternary returns an empty
        /// string without touching mfwContent.
        /// </summary>
        private string ReadMfwFromFile(string fileName, out string errorStr)
        {
            mfwDataset = new MfwDataset();
            bool canOpenFile;
            mfwDataset = FromFile<MfwDataset>(fileName, mfwKey, out canOpenFile, out errorStr);
            return canOpenFile == false
                ? string.Empty
                : string.Join(StringTable.StringSlot136(), mfwDataset.mfwContent);
        }
        private void InitValues()
        {
            Logger2.Info(StringTable.StringSlot884());
            mfwKey = StringTable.StringSlot1167();
            plainExtension = StringTable.StringSlot1168();
            encryptedExtension = StringTable.StringSlot1169();
        }
        private void Form_Load(object sender, EventArgs e)
        {
            mfwPath = Settings.MfwPath;
            lblPath.Text = mfwPath;
            Write(mfwPath);
        }
        private void btnChoose_Click(object sender, EventArgs e)
        {
            FolderBrowserDialog folderPathDialog = new FolderBrowserDialog();
            folderPathDialog.RootFolder = Environment.SpecialFolder.MyComputer;
            folderPathDialog.SelectedPath = mfwPath;
            if (folderPathDialog.ShowDialog() == DialogResult.OK)
            {
                mfwPath = folderPathDialog.SelectedPath;
                lblPath.Text = mfwPath;
                Write(mfwPath);
            }
        }
        private void btnImport_Click(object sender, EventArgs e)
        {
            lbResult.Items.Clear();
            Write(StringTable.StringSlot1170());
            // 변환시킬 파일 확인.
            foreach (string curFile in Directory.GetFiles(mfwPath, StringTable.StringSlot531() + plainExtension))
            {
                // A search pattern can match more names than those ending in the extension, so
                // each name is checked again.
                if (!curFile.EndsWith(plainExtension))
                    continue;

                mfwDataset = new MfwDataset();

                string[] sVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString().Split('.');
                mfwDataset.talmeroVersion = Convert.ToInt32(sVersion[0]) * 100 + Convert.ToInt32(sVersion[1]);
                mfwDataset.originFile = curFile;
                mfwDataset.originDate = File.GetLastWriteTime(curFile);
                mfwDataset.createDate = DateTime.Now;
                mfwDataset.createUser = Environment.UserName;
                mfwDataset.mfwContent = File.ReadAllLines(curFile).ToList();

                // Output goes beside the source with the extension swapped, and FileMode.Create in
                // ToFile overwrites an earlier result.
                string encFile = curFile.Replace(plainExtension, encryptedExtension);
                ToFile(encFile, mfwDataset, mfwKey);
                Write(StringTable.StringSlot1171() + encFile);
            }
        }
        /// <summary>
        /// Serializes pData as XML straight into a DES CryptoStream over the file. Any exception is
        /// logged and not rethrown, including a key or IV of the wrong length.
        /// </summary>
        private static void ToFile<T>(string filePath, T pData, string encKey)
        {
            try
            {
                // CreateEncryptor takes the key first and the IV second, so the StringSlot1181
                // bytes are the key and encKey is the IV. DES needs each to be 8 bytes after UTF-8
                // encoding.
                var descCryptoTrans = new DESCryptoServiceProvider().CreateEncryptor(Encoding.UTF8.GetBytes(StringTable.StringSlot1181()), Encoding.UTF8.GetBytes(encKey));

                // The nested usings dispose the CryptoStream first, and that writes the final
                // padded block into the still-open file.
                using (Stream writer = File.Open(filePath, FileMode.Create))
                using (var cryptoStream = new CryptoStream(writer, descCryptoTrans, CryptoStreamMode.Write))
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(T));
                    serializer.Serialize(cryptoStream, pData);
                }
            }
            catch (Exception ex)
            {
                Logger2.Error(StringTable.StringSlot1182() + ex.Message);
                return;
            }
        }
        /// <summary>
        /// A success returns from inside the try with canOpenFile still true. Any exception, such
        /// as a missing file, a wrong key or bad XML, falls through to set the flag false and
        /// return default(T), which is null for MfwDataset.
        /// </summary>
        private static T FromFile<T>(string Path, string Key, out bool canOpenFile, out string errorMsg)
        {
            canOpenFile = true;
            errorMsg = string.Empty;

            try
            {
                var descCryptoTrans = new DESCryptoServiceProvider().CreateDecryptor(Encoding.UTF8.GetBytes(StringTable.StringSlot1181()), Encoding.UTF8.GetBytes(Key));
                
                using (Stream reader = File.Open(Path, FileMode.Open, FileAccess.Read, FileShare.Read))
                using (CryptoStream cryptoStream = new CryptoStream(reader, descCryptoTrans, CryptoStreamMode.Read))
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(T));
                    return (T)serializer.Deserialize(cryptoStream);
                }
            }
            catch (Exception ex)
            {
                Logger2.Error(StringTable.StringSlot1183() + ex.Message);
                errorMsg = StringTable.StringSlot1184();
            }
            canOpenFile = false;
            return default(T);
        }


        /// <summary>
        /// Lists the stored metadata and line count of each encrypted file. A file that fails gives
        /// one line with its path, and the loop moves on.
        /// </summary>
        private void btnValidation_Click(object sender, EventArgs e)
        {
            lbResult.Items.Clear();
            Write(StringTable.StringSlot1172());
            bool result;
            string errorMsg;

            // 변환된 파일 확인 : mfwx 확장자 리스트.
            foreach (string curFile in Directory.GetFiles(mfwPath, StringTable.StringSlot531() + encryptedExtension))
            {
                if (!curFile.EndsWith(encryptedExtension))
                    continue;

                mfwDataset = new MfwDataset();

                mfwDataset = FromFile<MfwDataset>(curFile, mfwKey, out result, out errorMsg);

                if (result)
                {
                    Write(StringTable.StringSlot1173() + curFile);
                    Write(StringTable.StringSlot1174() + mfwDataset.originFile);
                    Write(string.Format(StringTable.StringSlot1175(), mfwDataset.originDate));
                    Write(string.Format(StringTable.StringSlot1176(), mfwDataset.talmeroVersion));
                    Write(string.Format(StringTable.StringSlot1177(), mfwDataset.createDate));
                    Write(StringTable.StringSlot1178() + mfwDataset.createUser);
                    Write(string.Format(StringTable.StringSlot1179(), mfwDataset.mfwContent.Count));
                }
                else
                {
                    Write(StringTable.StringSlot1180() + curFile);
                }
            }
        }
        /// <summary>
        /// Setting TopIndex to the last item keeps the newest line in view.
        /// </summary>
        private void Write(string msg)
        {
            lbResult.Items.Add(msg);
            lbResult.TopIndex = lbResult.Items.Count - 1;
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
        /// Row 0 holds the folder button and a path label spanning two columns, and row 1 holds
        /// Import and Validation. The result list spans all three columns in row 2. Equal minimum
        /// and maximum sizes fix the window at 600 x 400.
        /// </summary>
        private void InitializeComponent()
        {
            this.button1 = new Button();
            this.tableLayoutPanel = new TableLayoutPanel();
            this.lbResult = new ListBox();
            this.btnChoose = new Button();
            this.lblPath = new Label();
            this.btnImport = new Button();
            this.btnValidation = new Button();
            this.tableLayoutPanel.SuspendLayout();
            this.SuspendLayout();

            this.button1.Location = new Point(0, 0);
            this.button1.Name = StringTable.StringSlot701();
            this.button1.Size = new Size(75, 23);
            this.button1.TabIndex = 0;

            this.tableLayoutPanel.ColumnCount = 3;
            this.tableLayoutPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 33.33333F));
            this.tableLayoutPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 33.33333F));
            this.tableLayoutPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 33.33333F));
            this.tableLayoutPanel.Controls.Add(this.lbResult, 0, 2);
            this.tableLayoutPanel.Controls.Add(this.btnChoose, 0, 0);
            this.tableLayoutPanel.Controls.Add(this.lblPath, 1, 0);
            this.tableLayoutPanel.Controls.Add(this.btnImport, 0, 1);
            this.tableLayoutPanel.Controls.Add(this.btnValidation, 1, 1);
            this.tableLayoutPanel.Dock = DockStyle.Fill;
            this.tableLayoutPanel.Location = new Point(0, 0);
            this.tableLayoutPanel.Name = StringTable.StringSlot781();
            this.tableLayoutPanel.RowCount = 3;
            this.tableLayoutPanel.RowStyles.Add(new RowStyle(SizeType.Percent, 9.695291F));
            this.tableLayoutPanel.RowStyles.Add(new RowStyle(SizeType.Percent, 9.141274F));
            this.tableLayoutPanel.RowStyles.Add(new RowStyle(SizeType.Percent, 81.16344F));
            this.tableLayoutPanel.Size = new Size(584, 361);
            this.tableLayoutPanel.TabIndex = 23;

            this.tableLayoutPanel.SetColumnSpan(this.lbResult, 3);
            this.lbResult.Dock = DockStyle.Fill;
            this.lbResult.FormattingEnabled = true;
            this.lbResult.Location = new Point(3, 71);
            this.lbResult.Name = StringTable.StringSlot1185();
            this.lbResult.Size = new Size(578, 287);
            this.lbResult.TabIndex = 25;

            this.btnChoose.Dock = DockStyle.Fill;
            this.btnChoose.Location = new Point(3, 3);
            this.btnChoose.Name = StringTable.StringSlot1186();
            this.btnChoose.Size = new Size(188, 29);
            this.btnChoose.TabIndex = 27;
            this.btnChoose.Text = StringTable.StringSlot1187();
            this.btnChoose.UseVisualStyleBackColor = true;
            this.btnChoose.Click += new EventHandler(this.btnChoose_Click);

            this.lblPath.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            this.lblPath.AutoSize = true;
            this.tableLayoutPanel.SetColumnSpan(this.lblPath, 2);
            this.lblPath.Location = new Point(197, 11);
            this.lblPath.Name = StringTable.StringSlot1188();
            this.lblPath.Size = new Size(384, 13);
            this.lblPath.TabIndex = 28;
            this.lblPath.Text = StringTable.StringSlot1188();

            this.btnImport.Dock = DockStyle.Fill;
            this.btnImport.Location = new Point(3, 38);
            this.btnImport.Name = StringTable.StringSlot1189();
            this.btnImport.Size = new Size(188, 27);
            this.btnImport.TabIndex = 29;
            this.btnImport.Text = StringTable.StringSlot1190();
            this.btnImport.UseVisualStyleBackColor = true;
            this.btnImport.Click += new EventHandler(this.btnImport_Click);

            this.btnValidation.Dock = DockStyle.Fill;
            this.btnValidation.Location = new Point(197, 38);
            this.btnValidation.Name = StringTable.StringSlot1191();
            this.btnValidation.Size = new Size(188, 27);
            this.btnValidation.TabIndex = 30;
            this.btnValidation.Text = StringTable.StringSlot1192();
            this.btnValidation.UseVisualStyleBackColor = true;
            this.btnValidation.Click += new EventHandler(this.btnValidation_Click);

            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(584, 361);
            this.Controls.Add(this.tableLayoutPanel);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.KeyPreview = true;
            this.MaximizeBox = false;
            this.MaximumSize = new Size(600, 400);
            this.MinimumSize = new Size(600, 400);
            this.Name = StringTable.StringSlot1193();
            this.ShowIcon = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = StringTable.StringSlot285();
            this.Load += new EventHandler(this.Form_Load);
            this.tableLayoutPanel.ResumeLayout(false);
            this.tableLayoutPanel.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}
