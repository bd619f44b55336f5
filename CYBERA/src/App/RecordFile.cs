/*
 * Writes recorded samples to a text file and reads such a file back into a sample list. BeginFile
 * must come first: it opens the writer, writes four header lines and keeps the per-channel digit
 * counts that WriteSample then uses for every sample line, and EndFile closes the writer. The
 * header lines hold a title with the major and minor assembly version, the comment, a fixed line,
 * and the names of eight channels. ReadFile asks the user for a file, checks its first line, takes
 * the comment from line two and the channel names from line four, and parses every later line,
 * split on ';', as time, trigger, mode and eight channel values.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Localization;

namespace App
{
    internal class RecordFile
    {
        private StreamWriter writer;
        private int[] channelDigits = null;
        public RecordFile() { }
        public string BeginFile ( string fileName , string comment , string[] channelNames , int[] digits ) {
            // A file still open from an earlier BeginFile is closed first, so only one writer is
            // ever held.
            if ( this.writer != null ) { this.writer.Close(); this.writer = null; }
            this.writer = new StreamWriter( fileName ); 
            // Only the first two parts of the version, major and minor, go into the title line.
            string[] version = Assembly.GetExecutingAssembly().GetName().Version.ToString().Split( '.' );
            this.writer.WriteLine( CYBERA.Customize.ProtocolName( CYBERA.PROTOCOL.TALMERO ) + StringTable.StringSlot325() + version[0] + StringTable.StringSlot069() + version[1] + StringTable.StringSlot326() );
            comment = comment.Replace( StringTable.StringSlot141() , StringTable.StringSlot326() );
            this.writer.WriteLine( StringTable.StringSlot327() + comment + StringTable.StringSlot326() );
            this.writer.WriteLine( StringTable.StringSlot328() );
            string line = StringTable.StringSlot329();
            // Exactly eight names are written; channelNames needs at least eight entries or this
            // throws.
            for( int i = 0 ; i < 8 ; i++ ) { line = line + channelNames[i] + StringTable.StringSlot326(); }
            // The digits array is kept by reference and indexed 0..7 by WriteSample, so it also
            // needs eight entries.
            this.writer.WriteLine( line ); this.channelDigits = digits;
            return Path.GetFileName( fileName );
        }
        public void WriteSample ( CYBERA.RecDataSample sample ) {
            if ( this.writer != null ) {
                string modeText = StringTable.StringSlot330();
                string line = StringTable.StringSlot016();
                // The mode is split in decimal. The ones digit picks one of four texts, and any
                // other digit keeps the default text. A non-zero tens part is appended as a
                // number. Example: mode 23 gives the text for 3 followed by "2".
                int modeValue = sample.mode % 10;
                switch ( modeValue ) {
                    case 1: modeText = StringTable.StringSlot331(); break;
                    case 2: modeText = StringTable.StringSlot332(); break;
                    case 3: modeText = StringTable.StringSlot333(); break;
                    case 4: modeText = StringTable.StringSlot334(); break;
                }
                int tens = sample.mode / 10;
                if ( tens > 0 ) {
                    string prefix = modeText; modeValue = tens; modeText = prefix + modeValue.ToString();
                }
                line = string.Format( StringTable.StringSlot335() , sample.time , sample.trigger ? StringTable.StringSlot336() : StringTable.StringSlot174() , modeText );
                // Each channel value is formatted with its own digit count from BeginFile and
                // followed by the separator.
                for( int i = 0 ; i < 8 ; i++ ) { line = line + NumberFormatter.FormatDoubleDigits( sample.channels[i] , this.channelDigits[i] ) + StringTable.StringSlot326(); }
                this.writer.WriteLine( line );
            }
        }
        /// <summary>
        /// Calling this with no open file does nothing.
        /// </summary>
        public void EndFile () {
            if ( this.writer != null ) { this.writer.Close(); this.writer = null; }
        }
        /// <summary>
        /// Returns the number of sample lines read, or 0 when the dialog is cancelled or the first
        /// line fails its check. The samples list is cleared only once the fourth line is reached.
        /// </summary>
        public int ReadFile ( string fileName , ref List<CYBERA.RecDataSample> samples , out string comment , out string[] channelNames ) {
            int count = 0;
            channelNames = new string[8];
            comment = StringTable.StringSlot016();
            OpenFileDialog dialog = new OpenFileDialog();
            dialog.Filter = StringTable.StringSlot337(); dialog.Title = StringTable.StringSlot338();

            if ( dialog.ShowDialog() == DialogResult.OK ) {
                string[] lines = File.ReadAllLines( dialog.FileName );
                for( int lineIndex = 0 ; lineIndex < lines.Length ; lineIndex++ ) {
                    string[] fields = lines[lineIndex].Split( ';' ); CYBERA.RecDataSample sample;
                    switch ( lineIndex ) {
                        // The first field must equal a fixed text and the second must be "301";
                        // otherwise a message is shown and 0 is returned, with the list left as it
                        // was.
                        case 0: if ( ( fields[0] != StringTable.StringSlot339() ) || ( fields[1] != 301.ToString() ) ) { CYBERA.TalmeroMessageBox.Show( StringTable.StringSlot340() , StringTable.StringSlot341() , MessageBoxButtons.OK , MessageBoxIcon.Exclamation ); return 0; } break;
                        case 1: comment = fields[1]; break;
                        case 2: break;
                        // The names sit in fields 3..10, the same columns that hold channel values
                        // on the data lines.
                        case 3: for( int ch = 0 ; ch < 8 ; ch++ ) { channelNames[ch] = fields[ch+3]; } samples.Clear(); break;
                        default:
                            // Any non-zero trigger number reads as true. A field that does not
                            // parse makes uint.Parse, int.Parse or double.Parse throw, and nothing
                            // here catches it.
                            sample = new CYBERA.RecDataSample(); sample.time = uint.Parse( fields[0] ); sample.trigger = ( uint.Parse( fields[1] ) != 0 );
                            sample.mode = int.Parse( fields[2] ); for( int ch = 0 ; ch < 8 ; ch++ ) { sample.channels[ch] = double.Parse( fields[ch+3] ); }
                            samples.Add( sample ); count++; break;
                    }
                }
            }
            return count;
        }
    }
}
