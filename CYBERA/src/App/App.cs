/*
 * Loads a firmware image in one of three formats, chosen by file extension, and hands it out as
 * numbered blocks. It also sets up the global Serilog logger and declares serializable records for
 * a MAC address pool. LoadFile clears the load state, sets the protocol field from the extension
 * and calls one reader. ReadMedFile reads colon-prefixed hex lines with checksums, LoadSRecordFile
 * reads S-record lines and pulls out version text, and LoadPd32File reads raw bytes checked
 * against header fields. After a successful LoadFile, Count gives how many blocks exist and
 * ReadBlock returns each one; both switch on the protocol that LoadFile left behind.
 */
using CYBERA;
using Serilog;
using Serilog.Events;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Localization;

namespace App {
    /// <summary>
    /// Holds one loaded firmware image. The protocol field decides which storage is live: hexLines
    /// with block sizing, sRecordLines, or FileBytes. LoadFile, Count and ReadBlock must all agree
    /// on it.
    /// </summary>
    internal class FirmwareFile
    {
        /// <summary>
        /// Set by both LoadFile and GetPreview; every reader and both time getters open this path.
        /// </summary>
        private string filePath;

        /// <summary>
        /// The data lines of a TALMERO file left after ReadMedFile takes out the header lines;
        /// ReadLine indexes into this list.
        /// </summary>
        private List<string> hexLines;

        private string fileContent;

        /// <summary>
        /// Set by ReadMedFile as the line count divided by linesPerBlock, rounded up.
        /// </summary>
        private int blockCount;

        /// <summary>
        /// How many copies of the longest parsed line fit into MaxBlockBytes; ReadBlock takes this
        /// many lines per TALMERO block.
        /// </summary>
        private int linesPerBlock;

        /// <summary>
        /// A longest line of 21 bytes gives 2000 / 21 = 95 lines per block.
        /// </summary>
        private const int MaxBlockBytes = 2000;

        /// <summary>
        /// Scratch space for one TALMERO block. Each line copy writes a full 100-byte ReadLine
        /// array, while linesPerBlock lines of parsed data stay within MaxBlockBytes, so 10000
        /// leaves room.
        /// </summary>
        private const int BlockBufferSize = 10000;

        /// <summary>
        /// Every line of the S-record file with a fixed suffix appended by ReadAllLines; in
        /// PD16_FREESCALE mode each line is one block.
        /// </summary>
        private string[] sRecordLines;

        private int sRecordLineCount;

        /// <summary>
        /// The whole PD32 file as read by LoadPd32File; block n is the 512 bytes starting at n *
        /// 512.
        /// </summary>
        public byte[] FileBytes;

        private const int Pd32BlockSize = 512;

        /// <summary>
        /// Taken from a header line in TALMERO files, or set to a fixed default for the other two
        /// formats; it is 0 until a load succeeds.
        /// </summary>
        private int declaredLength;

        private string declaredName;

        /// <summary>
        /// Comes from a TALMERO header line, or from ExtractVersionText for S-record files;
        /// GetPreview also returns it.
        /// </summary>
        private string decodedText;

        private bool isLoaded;

        /// <summary>
        /// Set from the extension in LoadFile and put back to UNDEFINED when a reader fails; Count
        /// and ReadBlock switch on it.
        /// </summary>
        private PROTOCOL protocol;

        public const int OptionZero = 0;

        public const int OptionOne = 1;

        public const int OptionTwo = 2;

        /// <summary>
        /// Reported by DeclaredLength after a PD16 load, since that format has no length line;
        /// ReadLine also uses 100 as the size of its line buffer.
        /// </summary>
        public const int Pd16DefaultLength = 100;

        public const int Pd32DefaultLength = 101;

        /// <summary>
        /// Number of blocks ReadBlock can serve. TALMERO uses blockCount and PD16 counts one block
        /// per line. PD32 divides the length by 512 rounding down, so a 1300-byte file gives 2.
        /// UNDEFINED gives 0.
        /// </summary>
        public int Count()
        {
            {
                var result = 0;
                switch (this.protocol)
                {
                    case PROTOCOL.TALMERO:
                        result = this.blockCount;
                        break;
                    case PROTOCOL.PD16_FREESCALE:
                        result = this.sRecordLines.Length;
                        break;
                    case PROTOCOL.PD32:
                        result = this.FileBytes.Length / 512;
                        break;
                }
                return result;
            }
        }

        public bool IsLoaded()
        {
            {
                return this.isLoaded;
            }
        }

        public int DeclaredLength()
        {
            {
                return this.declaredLength;
            }
        }

        public string DeclaredName()
        {
            {
                return this.declaredName;
            }
        }

        public string DecodedText()
        {
            {
                return this.decodedText;
            }
        }

        /// <summary>
        /// Filled by ChecksumBlockReader.ReadKeyValues from a PD32 file; LoadPd32File reads four
        /// keys from it and parses two of them as hex.
        /// </summary>
        public Dictionary<string, string> HeaderFields = new Dictionary<string, string>();

        public FirmwareFile()
        {
            this.filePath = null;
            this.declaredLength = 0;
            this.decodedText = null;
            this.isLoaded = false;
            this.protocol = PROTOCOL.UNDEFINED;
        }

        /// <summary>
        /// Returns a status string. Success gives the shared success text. A TALMERO failure gives
        /// ReadMedFile's error text when there is one. An exception gives a fixed prefix plus its
        /// message. Any other outcome, including an extension matching none of the branches, gives
        /// the default text set first, with isLoaded still false.
        /// </summary>
        public string LoadFile(string path)
        {
            string result = StringTable.pZ();
            string errorText = string.Empty;
            this.filePath = path;
            this.decodedText = null;
            this.declaredName = null;
            this.declaredLength = 0;
            this.isLoaded = false;
            try
            {
                // These comparisons are case-sensitive, unlike GetPreview, which lowercases the
                // extension first.
                string extension = Path.GetExtension(this.filePath);
                if (extension == StringTable.LM() || extension == StringTable.Lm())
                {
                    this.protocol = PROTOCOL.TALMERO;
                    if (this.ReadMedFile(out errorText))
                    {
                        this.isLoaded = true;
                        result = StringTable.Qb();
                    }
                    else
                    {
                        // Put back so that Count and ReadBlock do not act on half-read TALMERO
                        // state.
                        this.protocol = PROTOCOL.UNDEFINED;
                        if (!string.IsNullOrEmpty(errorText))
                        {
                            result = errorText;
                        }
                    }
                }
                else
                {
                    if (extension == StringTable.pz())
                    {
                        this.protocol = PROTOCOL.PD16_FREESCALE;
                        if (this.LoadSRecordFile())
                        {
                            this.declaredLength = Pd16DefaultLength;
                            this.isLoaded = true;
                            result = StringTable.Qb();
                        }
                        else
                        {
                            this.protocol = PROTOCOL.UNDEFINED;
                        }
                    }
                    else if (extension == StringTable.QA() || extension == StringTable.Qa() || extension == StringTable.QB())
                    {
                        this.protocol = PROTOCOL.PD32;
                        if (this.LoadPd32File())
                        {
                            this.declaredLength = Pd32DefaultLength;
                            this.isLoaded = true;
                            result = StringTable.Qb();
                        }
                        else
                        {
                            this.protocol = PROTOCOL.UNDEFINED;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // isLoaded was already cleared above, so an exception leaves the file unloaded,
                // with declaredLength back at 0.
                this.fileContent = StringTable.StringSlot016();
                this.declaredLength = 0;
                result = StringTable.QC() + ex.Message;
            }
            return result;
        }

        /// <summary>
        /// Builds a preview for a path without marking anything loaded: a fixed text for one
        /// TALMERO extension, the version text for an S-record file that passes validation, or the
        /// default text. It overwrites filePath, and its S-record branch replaces sRecordLines and
        /// decodedText, so calling it between LoadFile and ReadBlock changes what is read.
        /// </summary>
        public string GetPreview(string path)
        {
            string result = StringTable.pZ();
            this.filePath = path;
            try
            {
                string extension = Path.GetExtension(this.filePath).ToLower();
                if (extension == StringTable.LM())
                {
                    result = StringTable.QD();
                }
                else if (extension == StringTable.Qc() && this.LoadSRecordFile())
                {
                    result = this.decodedText;
                }
            }
            catch (Exception ex)
            {
                result = StringTable.QC() + ex.Message;
            }
            return result;
        }

        /// <summary>
        /// Reads the text either directly or through Form_MFW_Encryptor.ReadMfwxFile, depending on
        /// which extension matched. It then splits the text into lines, takes out the header lines
        /// and checks every remaining line's checksum. It returns true only when all checksums
        /// match and at least one line remains; a checksum failure also sets errorText.
        /// </summary>
        private bool ReadMedFile(out string errorText)
        {
            bool result = false;
            errorText = string.Empty;
            string extension = Path.GetExtension(filePath);
            if (extension == StringTable.LM())
            {
                using (StreamReader streamReader = new StreamReader(this.filePath))
                {
                    this.fileContent = streamReader.ReadToEnd();
                }
            }
            else if (extension == StringTable.Lm())
            {
                using (Form_MFW_Encryptor encryptor = new Form_MFW_Encryptor())
                {
                    this.fileContent = encryptor.ReadMfwxFile(this.filePath, out errorText);
                }
            }
            if (!string.IsNullOrEmpty(this.fileContent))
            {
                // Splitting on CR and LF and dropping empty entries handles CRLF, LF and blank
                // lines the same way.
                this.hexLines = this.fileContent.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries).ToList<string>();
                for (int i = 0; i < this.hexLines.Count; i++)
                {
                    string line = this.hexLines[i];
                    if (line.StartsWith(StringTable.Qd()))
                    {
                        // Convert.ToInt32 throws on a non-numeric value, and LoadFile's catch
                        // turns that into its error string.
                        this.declaredLength = Convert.ToInt32(line.Split(new char[] { '=' })[1]);
                        this.hexLines.RemoveAt(i);
                        // After a removal the scan restarts at index 0, because the loop's i++
                        // turns -1 into 0. Each header line is found wherever it sits, and no line
                        // is skipped by the shifted indices.
                        i = -1;
                    }
                    else if (line.StartsWith(StringTable.QE()))
                    {
                        this.declaredName = line.Split(new char[] { '=' })[1];
                        this.hexLines.RemoveAt(i);
                        i = -1;
                    }
                    else if (line.StartsWith(StringTable.Qe()))
                    {
                        this.decodedText = line.Split(new char[] { '=' })[1];
                        this.hexLines.RemoveAt(i);
                        i = -1;
                    }
                }
                int maxLength = 0;
                int lineCount = 0;
                foreach (string hexLine in this.hexLines)
                {
                    List<byte> lineBytes = this.ParseHexLine(hexLine);
                    if (!this.VerifyLineChecksum(lineBytes))
                    {
                        errorText = StringTable.QF();
                        return false;
                    }
                    if (maxLength < lineBytes.Count)
                    {
                        maxLength = lineBytes.Count;
                    }
                    lineCount++;
                }
                // Example: a longest line of 21 bytes gives 95 lines per block. Then 200 lines
                // give (200 + 94) / 95 = 3 blocks, the last holding 10 lines.
                this.linesPerBlock = MaxBlockBytes / maxLength;
                this.blockCount = (lineCount + this.linesPerBlock - 1) / this.linesPerBlock;
                if (lineCount > 0)
                {
                    result = true;
                }
            }
            return result;
        }

        /// <summary>
        /// Drops the leading ':' and turns each following pair of hex digits into a byte. A line
        /// without ':' gives an empty list. A bad pair clears the bytes collected so far, and
        /// parsing goes on with the next pair.
        /// </summary>
        private List<byte> ParseHexLine(string line)
        {
            List<byte> list = new List<byte>();
            if (line.First<char>() == ':')
            {
                line = line.Remove(0, 1);
                for (int i = 0; i < line.Length; i += 2)
                {
                    try
                    {
                        list.Add(Convert.ToByte(line.Substring(i, 2), 16));
                    }
                    catch
                    {
                        list.Clear();
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// Treats the last byte as the checksum of all bytes before it: the two's complement of the
        /// low 8 bits of their sum. Example: bytes 02 00 00 04 sum to 6, and (6 ^ 255) + 1 = 250
        /// (0xFA), so the line passes only if its last byte is 0xFA.
        /// </summary>
        private bool VerifyLineChecksum(List<byte> lineBytes)
        {
            uint sum = 0u;
            for (int i = 0; i < lineBytes.Count - 1; i++)
            {
                sum += (uint)lineBytes[i];
            }
            sum = ((sum ^ 255u) + 1u & 255u);
            return sum == (uint)lineBytes.Last<byte>();
        }

        /// <summary>
        /// Returns the bytes of block blockIndex in the current protocol's form, and whether any
        /// were produced. An index at or past the end gives an empty array and false.
        /// </summary>
        public bool ReadBlock(uint blockIndex, out byte[] data)
        {
            bool result = false;
            data = new byte[0];
            switch (protocol)
            {
                case PROTOCOL.TALMERO:
                    byte[] buffer = new byte[BlockBufferSize];
                    int offset = 0;
                    // Block n starts at line n * linesPerBlock. The loop stops at the end of
                    // hexLines, so the final block may be short.
                    int firstLine = (int)(blockIndex * this.linesPerBlock);
                    for (int i = 0; i < this.linesPerBlock; i++)
                    {
                        byte[] lineBytes;
                        int lineLength;
                        if (!this.ReadLine(i + firstLine, out lineBytes, out lineLength))
                        {
                            break;
                        }
                        // CopyTo writes the whole 100-byte ReadLine array, but offset moves only
                        // by the parsed length, so the next line overwrites the unused tail.
                        lineBytes.CopyTo(buffer, offset);
                        offset += lineLength;
                    }
                    data = new byte[offset];
                    Array.Copy(buffer, data, offset);
                    result = (offset > 0);
                    break;
                case PROTOCOL.PD16_FREESCALE:
                    if (blockIndex < sRecordLines.Length)
                    {
                        // A PD16 block is the line's ASCII text, including the appended suffix,
                        // not decoded bytes.
                        data = Encoding.ASCII.GetBytes(sRecordLines[(int)blockIndex]);
                        result = (data.Length != 0);
                    }
                    break;
                case PROTOCOL.PD32:
                    // The block number becomes a byte offset; block 3, for example, starts at byte
                    // 1536.
                    blockIndex *= 512u;
                    if (blockIndex >= this.FileBytes.Length)
                    {
                        break;
                    }
                    data = new byte[Pd32BlockSize];
                    Array.Copy(this.FileBytes, (long)blockIndex, data, 0L, 512L);
                    result = true;
                    break;
            }
            return result;
        }

        /// <summary>
        /// Decodes one stored hex line into a 100-byte array and reports the filled count through
        /// length. It returns false past the last line, for a line without ':', or for a bad hex
        /// pair. A line longer than 100 bytes overruns the array, lands in the catch and also
        /// returns false.
        /// </summary>
        public bool ReadLine(int lineIndex, out byte[] data, out int length)
        {
            data = new byte[Pd16DefaultLength];
            length = 0;
            if (lineIndex >= this.hexLines.Count)
            {
                return false;
            }
            string line = this.hexLines[lineIndex];
            if (line == null || line.First<char>() != ':')
            {
                return false;
            }
            line = line.Remove(0, 1);
            for (int i = 0; i < line.Length; i += 2)
            {
                try
                {
                    data[length++] = Convert.ToByte(line.Substring(i, 2), 16);
                }
                catch
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Reads the file into sRecordLines and validates every record; only if all of them pass
        /// does it extract the version text. Success also requires that text to be found. A
        /// validation failure shows a message box with the error text and the 1-based line number.
        /// </summary>
        private bool LoadSRecordFile()
        {
            bool result = false;
            this.ReadAllLines();
            if (this.sRecordLines != null)
            {
                string errorText;
                int errorLine = this.ValidateSRecords(out errorText);
                if (errorLine == 0)
                {
                    this.decodedText = this.ExtractVersionText();
                    if (this.decodedText != null)
                    {
                        result = true;
                    }
                }
                else
                {
                    TalmeroMessageBox.Show(string.Format(StringTable.Qf(), errorText, errorLine), StringTable.QG(), MessageBoxButtons.OK, MessageBoxIcon.Hand);
                }
            }
            return result;
        }

        /// <summary>
        /// Counts the lines in a first pass, rewinds the stream and stores each line plus a fixed
        /// suffix in a second pass. Any exception is swallowed; when opening fails, sRecordLines
        /// stays null, which LoadSRecordFile checks.
        /// </summary>
        private void ReadAllLines()
        {
            try
            {
                this.sRecordLines = null;
                FileStream fileStream = new FileStream(this.filePath, FileMode.Open, FileAccess.Read);
                StreamReader streamReader = new StreamReader(fileStream);
                this.sRecordLineCount = 0;
                while (streamReader.ReadLine() != null)
                {
                    this.sRecordLineCount++;
                }
                fileStream.Position = 0L;
                this.sRecordLines = new string[this.sRecordLineCount];
                for (int i = 0; i < this.sRecordLineCount; i++)
                {
                    this.sRecordLines[i] = streamReader.ReadLine() + StringTable.Qg();
                }
                streamReader.Close();
                fileStream.Close();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Returns 0 when every line passes. Otherwise it returns the 1-based number of the first
        /// bad line and sets errorText for the failed check: no leading 'S', a non-digit type, an
        /// odd count of hex digits, or a bad checksum.
        /// </summary>
        private int ValidateSRecords(out string errorText)
        {
            errorText = StringTable.StringSlot016();
            if (sRecordLines != null)
            {
                for (int i = 0; i < sRecordLines.Length; i++)
                {
                    string line = sRecordLines[i].Trim(new char[]
                    {
                        '\r'
                    });
                    if (line[0] != 'S')
                    {
                        errorText = StringTable.Qi();
                        return i + 1;
                    }
                    if (line[1] < '0' || line[1] > '9')
                    {
                        errorText = StringTable.QI();
                        return i + 1;
                    }
                    line = line.Remove(0, 2);
                    if ((line.Length & 1) != 0)
                    {
                        errorText = StringTable.Qh();
                        return i + 1;
                    }
                    // Every byte pair after the type, the checksum included, must sum to 0xFF in
                    // the low byte. Example: 03 00 00 FC sums to 0xFF and passes.
                    int sum = 0;
                    for (int j = 0; j < line.Length; j += 2)
                    {
                        // Convert.ToInt32 throws on a non-hex pair; the exception passes up to the
                        // catch in LoadFile or GetPreview.
                        sum += Convert.ToInt32(line.Substring(j, 2), 16);
                    }
                    if ((sum & 255) != 255)
                    {
                        errorText = StringTable.QH();
                        return i + 1;
                    }
                }
            }
            return 0;
        }

        /// <summary>
        /// Re-reads the file and walks its lines two at a time, joining each pair so that a marker
        /// split across that pair's two lines is still found. In each matching pair it starts at
        /// the first marker found in the order checked. From there it turns each pair of
        /// characters, read as hex, into one character until an end value appears. The last
        /// matching pair wins, and null means none matched.
        /// </summary>
        private string ExtractVersionText()
        {
            string text = null;
            this.sRecordLines = null;
            if (this.filePath != null)
            {
                this.ReadAllLines();
            }
            // GetUpperBound(0) > 0 needs at least two lines, so a one-line file gives null.
            if (this.sRecordLines != null && this.sRecordLines.GetUpperBound(0) > 0)
            {
                int lineIndex = 0;
                while (lineIndex < this.sRecordLineCount)
                {
                    string pair;
                    if (lineIndex + 1 < this.sRecordLineCount)
                    {
                        pair = this.sRecordLines[lineIndex] + this.sRecordLines[lineIndex + 1];
                        lineIndex += 2;
                    }
                    else
                    {
                        pair = this.sRecordLines[lineIndex];
                        lineIndex++;
                    }
                    string extension = Path.GetExtension(this.filePath).ToLower();
                    if (extension == StringTable.Qc())
                    {
                        if (pair.Contains(StringTable.QJ()) || pair.Contains(StringTable.Qj()) || pair.Contains(StringTable.QK()) || pair.Contains(StringTable.Qk()) || pair.Contains(StringTable.QL()))
                        {
                            int start;
                            if (pair.Contains(StringTable.QJ()))
                            {
                                start = pair.IndexOf(StringTable.QJ(), 0);
                            }
                            else if (pair.Contains(StringTable.Qj()))
                            {
                                start = pair.IndexOf(StringTable.Qj(), 0);
                            }
                            else if (pair.Contains(StringTable.QK()))
                            {
                                start = pair.IndexOf(StringTable.QK(), 0);
                            }
                            else if (pair.Contains(StringTable.Qk()))
                            {
                                start = pair.IndexOf(StringTable.Qk(), 0);
                            }
                            else
                            {
                                start = pair.IndexOf(StringTable.QL(), 0);
                            }
                            string hexText = pair.Substring(start);
                            // Everything from the marker to the end of the joined text is decoded;
                            // with an odd length, the integer division drops the last single
                            // character.
                            int charCount = hexText.Length / 2;
                            Logger2.Debug(string.Format(StringTable.Ql(), start));
                            text = StringTable.StringSlot016();
                            for (int i = 0; i < charCount; i++)
                            {
                                string hexValue = hexText.Substring(i * 2, 2);
                                if (hexValue.Equals(StringTable.iN()) || hexValue.Equals(StringTable.QM()) || hexValue.Equals(StringTable.Qm()))
                                {
                                    break;
                                }
                                // Convert.ToUInt16 throws on a non-hex pair; LoadFile and
                                // GetPreview catch it.
                                uint charCode = Convert.ToUInt16(hexValue, 16);
                                text += ((char)charCode).ToString();
                            }
                        }
                    }
                    else
                    {
                        // Any extension other than the two handled ends the scan at once, so the
                        // result stays null unless an earlier pair matched.
                        if (!(extension == StringTable.QN()))
                        {
                            break;
                        }
                        if (pair.Contains(StringTable.Qn()) || pair.Contains(StringTable.QO()) || pair.Contains(StringTable.Qo()) || pair.Contains(StringTable.QP()))
                        {
                            int start;
                            if (pair.Contains(StringTable.Qn()))
                            {
                                start = pair.IndexOf(StringTable.Qn(), 0);
                            }
                            else if (pair.Contains(StringTable.QO()))
                            {
                                start = pair.IndexOf(StringTable.QO(), 0);
                            }
                            else if (pair.Contains(StringTable.Qo()))
                            {
                                start = pair.IndexOf(StringTable.Qo(), 0);
                            }
                            else
                            {
                                start = pair.IndexOf(StringTable.QP(), 0);
                            }
                            string hexText = pair.Substring(start);
                            int charCount = hexText.Length / 2;
                            text = StringTable.StringSlot016();
                            for (int j = 0; j < charCount; j++)
                            {
                                string hexValue = hexText.Substring(j * 2, 2);
                                if (hexValue.Equals(StringTable.iN()) || hexValue.Equals(StringTable.Qp()) || hexValue.Equals(StringTable.QQ()))
                                {
                                    break;
                                }
                                // This branch skips one further value without copying it, where
                                // the other branch would copy it.
                                if (!hexValue.Equals(StringTable.Qq()))
                                {
                                    uint charCode = Convert.ToUInt16(hexValue, 16);
                                    text += ((char)charCode).ToString();
                                }
                            }
                        }
                    }
                }
            }
            Logger2.Debug(StringTable.QR() + text);
            return text;
        }

        /// <summary>
        /// Reads the whole file and lets ChecksumBlockReader compute a checksum and parse the
        /// header fields. The file is accepted only if that checksum and the file length both equal
        /// hex values in HeaderFields. Each mismatch shows a message box and returns false. A
        /// missing key throws KeyNotFoundException and a non-hex value throws FormatException, and
        /// LoadFile catches both.
        /// </summary>
        private bool LoadPd32File()
        {
            this.FileBytes = File.ReadAllBytes(this.filePath);
            if (this.FileBytes != null)
            {
                Logger2.Debug(string.Format(StringTable.Qr(), this.FileBytes.Length));
                ChecksumBlockReader reader = new ChecksumBlockReader();
                uint checksum;
                if (!reader.TryReadBlock(this.FileBytes, out checksum))
                {
                    TalmeroMessageBox.Show(StringTable.QS(), StringTable.QG(), MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    return false;
                }
                reader.ReadKeyValues(this.FileBytes, ref HeaderFields);
                Logger2.Debug(StringTable.Qs() + this.HeaderFields[StringTable.QT()]);
                Logger2.Debug(StringTable.Qt() + this.HeaderFields[StringTable.QU()]);
                Logger2.Debug(StringTable.Qu() + this.HeaderFields[StringTable.StringSlot119()]);
                Logger2.Debug(StringTable.QV() + this.HeaderFields[StringTable.StringSlot175()]);
                Logger2.Debug(StringTable.Qv() + this.FileBytes.Length.ToString(StringTable.GB()));
                if (checksum != uint.Parse(this.HeaderFields[StringTable.QT()], NumberStyles.HexNumber))
                {
                    TalmeroMessageBox.Show(StringTable.QW(), StringTable.QG(), MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    return false;
                }
                // Example: a 1024-byte file passes only if its length field reads 400 in hex.
                if (this.FileBytes.Length != (long)((ulong)uint.Parse(this.HeaderFields[StringTable.QU()], NumberStyles.HexNumber)))
                {
                    TalmeroMessageBox.Show(StringTable.Qw(), StringTable.QG(), MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    return false;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Gives the local creation time in the current culture's default format, or the default
        /// text when no path has been set.
        /// </summary>
        public string GetCreationTime()
        {
            string result = StringTable.StringSlot016();
            if (this.filePath != null)
            {
                FileInfo fileInfo = new FileInfo(this.filePath);
                result = fileInfo.CreationTime.ToString();
            }
            return result;
        }

        public string GetModifiedTime()
        {
            string result = StringTable.StringSlot016();
            if (this.filePath != null)
            {
                FileInfo fileInfo = new FileInfo(this.filePath);
                result = fileInfo.LastWriteTime.ToString();
            }
            return result;
        }
    }

    /// <summary>
    /// A lazily created singleton. Building the instance replaces the static Serilog Log.Logger as
    /// a side effect, so the configuration takes hold on the first Instance call.
    /// </summary>
    internal sealed class AppLogger
    {
        public static AppLogger Instance()
        {
            {
                // The ??= pattern builds the instance on the first call only; later calls return
                // the same object.
                return AppLogger.instance ?? (AppLogger.instance = new AppLogger());
            }
        }

        /// <summary>
        /// Configures the logger again, so that a changed Settings.LogFile takes effect at once.
        /// </summary>
        public static void Restart()
        {
            // Flushing and disposing the old logger first lets buffered events reach their sinks
            // before the new configuration replaces Log.Logger.
            Log.CloseAndFlush();
            AppLogger.instance = new AppLogger();
        }

        /// <summary>
        /// The minimum level is always Verbose; Settings.LogLevel is only written into the log. The
        /// file sink is added only when Settings.LogFile is set, and it rolls daily or at 1,000,000
        /// bytes, keeping 10 files. The console sink is added only when the dev string contains a
        /// given marker; with neither sink, events go nowhere.
        /// </summary>
        private AppLogger()
        {
            LoggerConfiguration loggerConfiguration = new LoggerConfiguration();
            loggerConfiguration.MinimumLevel.Verbose();
            if (CYBERA.Settings.LogFile)
            {
                loggerConfiguration.WriteTo.File(CYBERA.Settings.GetLogFileName(), LogEventLevel.Verbose, StringTable.QX(), fileSizeLimitBytes: 1000000L, rollingInterval: RollingInterval.Day, rollOnFileSizeLimit: true, retainedFileCountLimit: 10);
            }
            if (CYBERA.Settings.CYBERA_DEV_String.Contains(StringTable.Qx()))
            {
                loggerConfiguration.WriteTo.Console(LogEventLevel.Verbose, StringTable.QY());
            }
            Log.Logger = loggerConfiguration.CreateLogger();
            Log.Information(StringTable.Qy());
            Log.Information(StringTable.QZ());
            Log.Information(string.Format(StringTable.Qz(), CYBERA.Settings.LogLevel));
        }

        private static AppLogger instance;
    }
}
namespace CYBERA
{
    /// <summary>
    /// A range of MAC addresses kept as begin and end strings; [Serializable] lets it be serialized
    /// as part of a MacAdrPool.
    /// </summary>
    [Serializable]
    public class MacArea
    {
        public string begin = StringTable.StringSlot016();

        public string end = StringTable.StringSlot016();
    }

    /// <summary>
    /// Pairs a MAC address string with a PCB serial number; MacAdrPool keeps a list of these.
    /// </summary>
    [Serializable]
    public class MacUsed
    {
        public string macAdr = StringTable.StringSlot016();

        public ulong pcbSN;
    }

    /// <summary>
    /// Per-board record of firmware strings, a MAC list, a last user, a timestamp and a usedMacs
    /// counter; the counter is a plain field and is not derived from macs.
    /// </summary>
    [Serializable]
    public class PcbInfo
    {
        public string fwDesc = StringTable.StringSlot016();

        public string fwID = StringTable.StringSlot016();

        public string fwRev = StringTable.StringSlot016();

        public string lastUser = StringTable.StringSlot016();

        public List<string> macs = new List<string>();

        public string pcbLK = StringTable.StringSlot016();

        public ulong pcbSN;

        public string timeStamp = StringTable.StringSlot016();

        public ulong usedMacs;
    }

    /// <summary>
    /// Root record of the pool, holding the free, total and used counters, last-change strings and
    /// three lists. The counters are plain fields and nothing in this class keeps them in step with
    /// the lists.
    /// </summary>
    [Serializable]
    public class MacAdrPool
    {
        public ulong free;

        public string lastModified = StringTable.StringSlot016();

        public string lastUser = StringTable.StringSlot016();

        public List<MacArea> macAreas = new List<MacArea>();

        public List<MacUsed> macUsed = new List<MacUsed>();

        public List<PcbInfo> pcbInfo = new List<PcbInfo>();

        public ulong total;

        public ulong used;
    }
}
