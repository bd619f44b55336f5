/*
 * Finds a 512-byte parameter block in a binary image and reads data around it. The block sits at a
 * 16-byte-aligned offset and is identified by a 4-byte magic value followed by a 2-byte marker.
 * TryReadBlock checks the block's version word and computes one checksum over every byte outside
 * the block. ReadKeyValues parses name=value entries inside the block, and the Read*Field methods
 * fetch NUL-terminated text that follows a key anywhere in the image.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Localization;

namespace App
{
    internal class ChecksumBlockReader
    {
        /// <summary>
        /// Largest prime below 65536, the modulus of both Adler-32 running sums.
        /// </summary>
        private const UInt32 Adler32Modulus = 65521;
        private const UInt32 Adler32BlockLength = 5552;
        private const UInt32 BlockMagic = 1380926266;
        private const UInt16 BlockMarker = 15696;
        private const byte NullByte = 0;
        private const byte ColonByte = 58;
        private const int BlockSize = 512;
        private const UInt32 BlockVersion = 3;
        private const UInt32 LowWordMask = 65535;

        public ChecksumBlockReader()
        {
        }

        /// <summary>
        /// Adler-32 update over the range [start, end). The seed's low half is the byte sum and its
        /// high half is the sum of sums, so passing a previous result continues that checksum.
        /// Example: seed 1 with the single byte 97 gives 98 and 98, and the result is 6422626.
        /// </summary>
        private UInt32 ComputeAdler32(byte[] data, int start, int end, UInt32 seed)
        {
            UInt32 num = seed & LowWordMask;
            UInt32 num2 = seed >> 16 & LowWordMask;
            for (int i = start; i < end; i++)
            {
                num = (num + data[i]) % Adler32Modulus;
                num2 = (num + num2) % Adler32Modulus;
            }

            return (num2 << 16) + num;
        }

        /// <summary>
        /// Returns false with checksum 0 when no block exists or its version differs. The whole
        /// block must lie inside data, because the version is read from the block's last four
        /// bytes.
        /// </summary>
        public bool TryReadBlock(byte[] data, out uint checksum)
        {
            checksum = 0;

            int index = FindBlockStart(data);
            if (index != -1)
            {
                // Only the low 16 bits of that word must equal 3, the value of BlockVersion.
                if ((BitConverter.ToUInt32(data, index + 512 - 4) & LowWordMask) == 3u)
                {
                    Logger2.Debug(StringTable.rs());

                    int blockStart = 0;
                    int blockEnd = index;

                    checksum = ComputeAdler32(data, blockStart, blockEnd, 1);

                    Logger2.Debug(StringTable.rT() + blockEnd.ToString(StringTable.GB()) + StringTable.rt() + checksum.ToString(StringTable.GB()));

                    // Seeding with the first result chains one checksum across both ranges, so the
                    // 512 block bytes are skipped. Example: a block at 1024 in a 2048-byte image
                    // covers bytes 0–1023 and then 1536–2047.
                    blockStart = index + 512;
                    blockEnd = data.Count();
                    checksum = ComputeAdler32(data, blockStart, blockEnd, checksum);

                    Logger2.Debug(StringTable.rU() + blockStart.ToString(StringTable.GB()) + StringTable.ru() + blockEnd.ToString(StringTable.GB()) + StringTable.rt() + checksum.ToString(StringTable.GB()));

                    return true;
                }

                Logger2.Error(StringTable.rV());
            }
            else
            {
                Logger2.Error(StringTable.rv());
            }

            return false;
        }


        /// <summary>
        /// Liest die Einträge "Name=Wert" aus dem Parameterblock
        /// </summary>
        /// <param name="bytes"></param>
        /// <param name="paramDict"></param>
        public void ReadKeyValues(byte[] bytes, ref Dictionary<string,string> paramDict)
        {
            int nextStart;
            
            int fpgaIndex = FindBlockStart(bytes);
            if (fpgaIndex != -1)
            {
                var enc = new System.Text.UTF8Encoding();

                // Parameter
                for (int i = fpgaIndex; i < fpgaIndex + 512; )
                {
                    // Each entry runs to the next NUL byte. After trimming and removing a
                    // StringTable fragment, it must contain '=', and a repeated name throws from
                    // Dictionary.Add. The next entry starts at the following ':' byte, and parsing
                    // ends 512 bytes past the block start.
                    nextStart = Array.FindIndex(bytes, i, x => (x == NullByte));
                    string[] param = enc.GetString(bytes, i, nextStart - i).TrimEnd(new char[] { '\r', '\n', (char)0 }).Replace(StringTable.StringSlot351(), string.Empty).Split(new char[] { '=' });
                    paramDict.Add(param[0], param[1]);

                    i = Array.FindIndex(bytes, nextStart, x => (x == ColonByte)); // ':'       
                }
            }
        }

        /// <summary>
        /// Tests only offsets that are multiples of 16; the i + 6 bound keeps both reads inside the
        /// array. Returns the first match, or -1 if there is none.
        /// </summary>
        private int FindBlockStart(byte[] bytes)
        {
            int finehit = -1;

            for(int i = 0; i + 6 <= bytes.Length; i += 16) 
            {
                if(BitConverter.ToUInt32(bytes, i) == BlockMagic && BitConverter.ToUInt16(bytes, i + 4) == 15696)
                {
                    return i;
                }
            }

            return finehit;
        }


        /// <summary>
        /// Returns the decoded text from just after the first occurrence of key up to the next NUL.
        /// Example: "SN=1A\0" with key "SN=" gives "1A". A missing key gives the StringTable
        /// default.
        /// </summary>
        public String ReadStringField(Byte[] data, String key)
        {
            String y = System.Text.Encoding.UTF8.GetString(data);

            int m_start = y.IndexOf(key);
            if (m_start == -1)
            {
                return StringTable.StringSlot016();
            }

            m_start += key.Length;
            int m_end = y.IndexOf((char)0, m_start);

            return y.Substring(m_start, m_end - m_start);
        }

        /// <summary>
        /// Any exception, from bad digits, overflow or a missing NUL, yields 0, so a failure looks
        /// the same as a stored zero. Example: "1A" gives 26.
        /// </summary>
        public UInt32 ReadHexField(Byte[] data, String key)
        {
            try
            {
                return Convert.ToUInt32(ReadStringField(data, key),16);
            }
            catch
            {
                return 0;
            }            
        }

        public UInt32 ReadDecimalField(Byte[] data, String key)
        {
            try
            {
                return Convert.ToUInt32(ReadStringField(data, key), 10);
            }
            catch
            {
                return 0;
            }
        }
    }
}
