// Stand-in for the Shell32 COM interop ("Microsoft Shell Controls And Automation"): ShellClass /
// Shell, Folder.ParseName, Folder.GetDetailsOf, FolderItem. Only what the program reads is here:
// the detail columns of a file, which this stand-in computes from the file itself instead of
// asking the Windows shell:
//   0 name, 1 size ("1,234 KB"), 2 type, 6 artist, 14 album, 27 length ("00:03:25"),
//   28 bit rate ("\u200E128kbps": the shell puts a left-to-right mark in front, and
//   Other/AudioFilesTransmitT.xaml.cs relies on that one leading character), 29 protected ("No").
// Artist, album, length and bit rate are read for WAV (RIFF fmt/data/LIST INFO/id3 chunks) and
// MP3 (ID3v2/ID3v1 tags, MPEG audio frame headers). Any other column, a column that does not
// apply to the file, or a file that cannot be read gives "", as the shell gives for a missing
// property. A missing folder gives a null Folder, a missing file a null FolderItem, as the shell
// does; GetDetailsOf(null, n) gives "".
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace Shell32
{
    public interface Shell
    {
        /// <summary>Opens a folder by its path; null if the folder does not exist.</summary>
        Folder NameSpace(object vDir);
    }

    public class ShellClass : Shell
    {
        public Folder NameSpace(object vDir)
        {
            string dir = vDir as string;
            if (string.IsNullOrEmpty(dir))
                return null;
            try
            {
                if (!Directory.Exists(dir))
                    return null;
                return new Folder(Path.GetFullPath(dir));
            }
            catch (Exception)
            {
                return null;
            }
        }
    }

    public class Folder
    {
        private readonly string folderPath;

        internal Folder(string path)
        {
            folderPath = path;
        }

        /// <summary>The item of that name in this folder; null if there is none.</summary>
        public FolderItem ParseName(string bName)
        {
            if (string.IsNullOrEmpty(bName))
                return null;
            try
            {
                string full = Path.Combine(folderPath, bName);
                if (File.Exists(full))
                    return new FolderItem(full, false);
                if (Directory.Exists(full))
                    return new FolderItem(full, true);
            }
            catch (Exception)
            {
            }
            return null;
        }

        public string GetDetailsOf(object vItem, int iColumn)
        {
            FolderItem item = vItem as FolderItem;
            if (item == null)
                return "";
            try
            {
                return item.GetDetail(iColumn);
            }
            catch (Exception)
            {
                return "";
            }
        }
    }

    public class FolderItem
    {
        internal FolderItem(string path, bool isFolder)
        {
            Path = path;
            IsFolder = isFolder;
        }

        public string Path { get; private set; }

        public string Name
        {
            get { return System.IO.Path.GetFileName(Path); }
        }

        public bool IsFolder { get; private set; }

        // Tags and audio properties, read once on first use (the callers ask for several columns).
        private CAudioDetails audio;

        internal string GetDetail(int column)
        {
            switch (column)
            {
                case 0:
                    return Name;
                case 1:
                    return IsFolder ? "" : FormatSize(new FileInfo(Path).Length);
                case 2:
                    return IsFolder ? "File folder" : TypeName(System.IO.Path.GetExtension(Path));
                case 6:
                case 14:
                case 27:
                case 28:
                case 29:
                    if (IsFolder)
                        return "";
                    if (audio == null)
                        audio = CAudioDetails.Read(Path);
                    return audio.Get(column);
                default:
                    return "";
            }
        }

        /// <summary>Size in whole kilobytes, rounded up as the shell does: 1 byte gives "1 KB".</summary>
        internal static string FormatSize(long bytes)
        {
            long kb = (bytes + 1023) / 1024;
            return kb.ToString("N0", CultureInfo.CurrentCulture) + " KB";
        }

        /// <summary>
        /// The file type's name as registered in Windows (e.g. "MP3 Format Sound"); without a
        /// registered name, "MP3 File" as the shell shows it.
        /// </summary>
        internal static string TypeName(string ext)
        {
            if (string.IsNullOrEmpty(ext) || ext == ".")
                return "File";
            try
            {
                using (Microsoft.Win32.RegistryKey extKey = Microsoft.Win32.Registry.ClassesRoot.OpenSubKey(ext))
                {
                    string progId = extKey == null ? null : extKey.GetValue(null) as string;
                    if (!string.IsNullOrEmpty(progId))
                    {
                        using (Microsoft.Win32.RegistryKey progKey = Microsoft.Win32.Registry.ClassesRoot.OpenSubKey(progId))
                        {
                            string name = progKey == null ? null : progKey.GetValue(null) as string;
                            if (!string.IsNullOrEmpty(name))
                                return name;
                        }
                    }
                }
            }
            catch (Exception)
            {
                // no registry (not Windows) or no access: fall back to the plain name
            }
            return ext.Substring(1).ToUpperInvariant() + " File";
        }
    }

    /// <summary>
    /// Artist, album, length and bit rate of a WAV or MP3 file.
    /// </summary>
    internal class CAudioDetails
    {
        private const int MAX_MP3_BYTES = 256 * 1024 * 1024;

        private string artist = "";
        private string album = "";
        private bool isAudio;
        private double seconds;
        private int kbps;

        internal string Get(int column)
        {
            switch (column)
            {
                case 6:
                    return artist;
                case 14:
                    return album;
                case 27:
                    if (!isAudio)
                        return "";
                    long s = (long)seconds;
                    return string.Format("{0:D2}:{1:D2}:{2:D2}", s / 3600, (s / 60) % 60, s % 60);
                case 28:
                    return isAudio && kbps > 0 ? "\u200E" + kbps.ToString(CultureInfo.InvariantCulture) + "kbps" : "";
                case 29:
                    return isAudio ? "No" : "";
                default:
                    return "";
            }
        }

        internal static CAudioDetails Read(string path)
        {
            CAudioDetails d = new CAudioDetails();
            try
            {
                using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
                {
                    byte[] head = new byte[12];
                    int n = ReadFully(fs, head, 0, head.Length);
                    fs.Position = 0;
                    if (n == 12 && Ascii(head, 0, 4) == "RIFF" && Ascii(head, 8, 4) == "WAVE")
                    {
                        d.ReadWav(fs);
                    }
                    else
                    {
                        string ext = Path.GetExtension(path).ToLowerInvariant();
                        bool id3 = n >= 3 && Ascii(head, 0, 3) == "ID3";
                        if ((id3 || ext == ".mp3" || ext == ".mp2" || ext == ".mpa") && fs.Length <= MAX_MP3_BYTES)
                        {
                            byte[] all = new byte[fs.Length];
                            int len = ReadFully(fs, all, 0, all.Length);
                            d.ReadMp3(all, len);
                        }
                    }
                }
            }
            catch (Exception)
            {
                // unreadable: every audio column stays ""
                d = new CAudioDetails();
            }
            return d;
        }

        #region WAV
        private void ReadWav(FileStream fs)
        {
            BinaryReader br = new BinaryReader(fs);
            long fileLen = fs.Length;
            fs.Position = 12;
            int avgBytesPerSec = 0;
            bool haveFmt = false;
            long dataLen = -1;
            string iart = null, iprd = null;
            while (fs.Position + 8 <= fileLen)
            {
                string id = Ascii(br.ReadBytes(4), 0, 4);
                long size = br.ReadUInt32();
                long start = fs.Position;
                long avail = fileLen - start;
                if (id == "fmt " && size >= 16 && avail >= 16)
                {
                    br.ReadUInt16();                // format tag
                    br.ReadUInt16();                // channels
                    br.ReadUInt32();                // sample rate
                    avgBytesPerSec = br.ReadInt32();
                    haveFmt = true;
                }
                else if (id == "data")
                {
                    // a stream writer may leave the size at 0 or 0xFFFFFFFF: count what is there
                    dataLen = (size == 0 || size > avail) ? avail : size;
                }
                else if (id == "LIST" && size >= 4 && size <= avail)
                {
                    byte[] list = br.ReadBytes((int)size);
                    if (Ascii(list, 0, 4) == "INFO")
                    {
                        ReadInfoList(list, ref iart, ref iprd);
                    }
                }
                else if ((id == "id3 " || id == "ID3 ") && size > 10 && size <= avail)
                {
                    byte[] tag = br.ReadBytes((int)size);
                    ReadId3v2(tag, 0, tag.Length);
                }
                if (size > avail)
                    break;
                fs.Position = start + size + (size & 1);   // chunks are word aligned
            }
            if (string.IsNullOrEmpty(artist) && iart != null)
                artist = iart;
            if (string.IsNullOrEmpty(album) && iprd != null)
                album = iprd;
            if (haveFmt && dataLen >= 0 && avgBytesPerSec > 0)
            {
                isAudio = true;
                seconds = (double)dataLen / avgBytesPerSec;
                kbps = (int)((long)avgBytesPerSec * 8 / 1000);
            }
        }

        private static void ReadInfoList(byte[] list, ref string iart, ref string iprd)
        {
            int p = 4;
            while (p + 8 <= list.Length)
            {
                string id = Ascii(list, p, 4);
                int size = BitConverter.ToInt32(list, p + 4);
                p += 8;
                if (size < 0 || p + size > list.Length)
                    break;
                string text = Encoding.Default.GetString(list, p, size).TrimEnd('\0', ' ');
                if (id == "IART")
                    iart = text;
                else if (id == "IPRD")
                    iprd = text;
                p += size + (size & 1);
            }
        }
        #endregion

        #region MP3
        private static readonly int[,] bitRates =
        {
            // MPEG-1 layer I, II, III; MPEG-2/2.5 layer I, II & III (kbit/s, index 1..14)
            { 0, 32, 64, 96, 128, 160, 192, 224, 256, 288, 320, 352, 384, 416, 448 },
            { 0, 32, 48, 56, 64, 80, 96, 112, 128, 160, 192, 224, 256, 320, 384 },
            { 0, 32, 40, 48, 56, 64, 80, 96, 112, 128, 160, 192, 224, 256, 320 },
            { 0, 32, 48, 56, 64, 80, 96, 112, 128, 144, 160, 176, 192, 224, 256 },
            { 0, 8, 16, 24, 32, 40, 48, 56, 64, 80, 96, 112, 128, 144, 160 },
        };

        private static readonly int[,] sampleRates =
        {
            { 11025, 12000, 8000 },     // MPEG-2.5
            { 0, 0, 0 },                // reserved
            { 22050, 24000, 16000 },    // MPEG-2
            { 44100, 48000, 32000 },    // MPEG-1
        };

        private struct MpegFrame
        {
            public int Length;
            public int Samples;
            public int SampleRate;
            public int BitRate;
            public int SideInfoEnd;     // offset of a Xing/Info header in the frame
        }

        private static bool ParseFrame(byte[] b, int p, int end, out MpegFrame f)
        {
            f = new MpegFrame();
            if (p + 4 > end || b[p] != 0xFF || (b[p + 1] & 0xE0) != 0xE0)
                return false;
            int version = (b[p + 1] >> 3) & 3;
            int layer = (b[p + 1] >> 1) & 3;       // 3 = I, 2 = II, 1 = III
            int brIndex = b[p + 2] >> 4;
            int srIndex = (b[p + 2] >> 2) & 3;
            int padding = (b[p + 2] >> 1) & 1;
            int mono = ((b[p + 3] >> 6) & 3) == 3 ? 1 : 0;
            if (version == 1 || layer == 0 || brIndex == 0 || brIndex == 15 || srIndex == 3)
                return false;
            bool v1 = version == 3;
            int table = v1 ? 3 - layer : (layer == 3 ? 3 : 4);
            int br = bitRates[table, brIndex] * 1000;
            int sr = sampleRates[version, srIndex];
            if (layer == 3)
            {
                f.Samples = 384;
                f.Length = (12 * br / sr + padding) * 4;
            }
            else if (layer == 2 || v1)
            {
                f.Samples = 1152;
                f.Length = 144 * br / sr + padding;
            }
            else
            {
                f.Samples = 576;
                f.Length = 72 * br / sr + padding;
            }
            f.SampleRate = sr;
            f.BitRate = br;
            f.SideInfoEnd = 4 + (v1 ? (mono == 1 ? 17 : 32) : (mono == 1 ? 9 : 17));
            return f.Length >= 4;
        }

        /// <summary>
        /// A frame header at p that is followed by another valid header (or by the end of the
        /// audio), so a stray 0xFF in the data is not taken for a frame.
        /// </summary>
        private static bool IsFrameStart(byte[] b, int p, int end, out MpegFrame f)
        {
            if (!ParseFrame(b, p, end, out f))
                return false;
            int next = p + f.Length;
            MpegFrame g;
            return next == end || (next < end && ParseFrame(b, next, end, out g));
        }

        private void ReadMp3(byte[] b, int len)
        {
            int start = 0;
            int end = len;

            // ID3v2 at the start (may be repeated)
            while (start + 10 <= end && Ascii(b, start, 3) == "ID3")
            {
                int tagSize = SyncSafe(b, start + 6);
                int total = 10 + tagSize + ((b[start + 5] & 0x10) != 0 ? 10 : 0);
                if (start + total > end)
                    break;
                ReadId3v2(b, start, total);
                start += total;
            }
            // ID3v1 at the end, and an APE tag in front of it
            if (end - start >= 128 && Ascii(b, end - 128, 3) == "TAG")
            {
                string a1 = Latin(b, end - 128 + 33, 30);
                string al1 = Latin(b, end - 128 + 63, 30);
                if (string.IsNullOrEmpty(artist))
                    artist = a1;
                if (string.IsNullOrEmpty(album))
                    album = al1;
                end -= 128;
            }
            if (end - start >= 32 && Ascii(b, end - 32, 8) == "APETAGEX")
            {
                int apeSize = BitConverter.ToInt32(b, end - 32 + 12);
                bool hasHeader = (b[end - 32 + 23] & 0x80) != 0;
                int cut = apeSize + (hasHeader ? 32 : 0);
                if (cut > 0 && cut <= end - start)
                    end -= cut;
            }

            // MPEG audio frames
            long totalSamples = 0;
            long audioBytes = 0;
            int sampleRate = 0;
            int firstBitRate = -1;
            bool cbr = true;
            bool first = true;
            int p = start;
            MpegFrame f;
            while (p < end)
            {
                if (!IsFrameStart(b, p, end, out f))
                {
                    p++;
                    continue;
                }
                if (first)
                {
                    first = false;
                    // A Xing/Info/VBRI frame carries no sound: it only describes the stream.
                    string tagX = p + f.SideInfoEnd + 4 <= end ? Ascii(b, p + f.SideInfoEnd, 4) : "";
                    string tagV = p + 36 + 4 <= end ? Ascii(b, p + 36, 4) : "";
                    if (tagX == "Xing" || tagX == "Info" || tagV == "VBRI")
                    {
                        p += f.Length;
                        continue;
                    }
                }
                if (sampleRate == 0)
                    sampleRate = f.SampleRate;
                if (firstBitRate < 0)
                    firstBitRate = f.BitRate;
                else if (f.BitRate != firstBitRate)
                    cbr = false;
                totalSamples += f.Samples;
                audioBytes += Math.Min(f.Length, end - p);
                p += f.Length;
            }
            if (totalSamples > 0 && sampleRate > 0)
            {
                isAudio = true;
                seconds = (double)totalSamples / sampleRate;
                if (cbr)
                    kbps = firstBitRate / 1000;
                else
                    kbps = (int)Math.Round(audioBytes * 8 / seconds / 1000);
            }
        }
        #endregion

        #region ID3v2
        /// <summary>Reads TPE1/TALB (TP1/TAL in v2.2) from the tag at b[off..off+len).</summary>
        private void ReadId3v2(byte[] b, int off, int len)
        {
            if (len < 10 || Ascii(b, off, 3) != "ID3")
                return;
            int ver = b[off + 3];
            int flags = b[off + 5];
            int size = Math.Min(SyncSafe(b, off + 6), len - 10);
            if (ver < 2 || ver > 4 || size <= 0)
                return;
            byte[] tag = new byte[size];
            Array.Copy(b, off + 10, tag, 0, size);
            if ((flags & 0x80) != 0 && ver < 4)
                tag = Unsync(tag, 0, tag.Length);
            int p = 0;
            if ((flags & 0x40) != 0 && ver >= 3 && tag.Length >= 4)
            {
                // extended header: v2.3 size excludes its own 4 bytes, v2.4 size includes them
                p = ver == 3 ? BigEndian(tag, 0) + 4 : SyncSafe(tag, 0);
            }
            int idLen = ver == 2 ? 3 : 4;
            int hdrLen = ver == 2 ? 6 : 10;
            while (p + hdrLen <= tag.Length && tag[p] != 0)
            {
                string id = Ascii(tag, p, idLen);
                int fsize;
                int fflags = 0;
                if (ver == 2)
                    fsize = (tag[p + 3] << 16) | (tag[p + 4] << 8) | tag[p + 5];
                else if (ver == 3)
                    fsize = BigEndian(tag, p + 4);
                else
                    fsize = SyncSafe(tag, p + 4);
                if (ver > 2)
                    fflags = tag[p + 9];
                p += hdrLen;
                if (fsize <= 0 || p + fsize > tag.Length)
                    break;
                bool wanted = id == "TPE1" || id == "TP1" || id == "TALB" || id == "TAL";
                // compressed or encrypted frames are skipped
                bool plain = ver == 2 || (ver == 3 ? (fflags & 0xC0) == 0 : (fflags & 0x0C) == 0);
                if (wanted && plain)
                {
                    byte[] data = tag;
                    int dOff = p;
                    int dLen = fsize;
                    if (ver == 4)
                    {
                        if ((fflags & 0x01) != 0 && dLen >= 4)   // data length indicator
                        {
                            dOff += 4;
                            dLen -= 4;
                        }
                        if ((fflags & 0x02) != 0)               // frame unsynchronisation
                        {
                            data = Unsync(tag, dOff, dLen);
                            dOff = 0;
                            dLen = data.Length;
                        }
                    }
                    string text = DecodeText(data, dOff, dLen);
                    if (id == "TPE1" || id == "TP1")
                        artist = text;
                    else
                        album = text;
                }
                p += fsize;
            }
        }

        /// <summary>An ID3v2 text frame: encoding byte, then one or more null-separated strings.</summary>
        private static string DecodeText(byte[] b, int off, int len)
        {
            if (len < 1)
                return "";
            int enc = b[off];
            Encoding e;
            switch (enc)
            {
                case 1:
                    e = Encoding.Unicode;   // with BOM, handled below
                    break;
                case 2:
                    e = Encoding.BigEndianUnicode;
                    break;
                case 3:
                    e = Encoding.UTF8;
                    break;
                default:
                    e = Encoding.Default;   // Latin-1 by the spec; the system code page in practice
                    break;
            }
            int p = off + 1;
            int n = len - 1;
            if (enc == 1 || enc == 2)
            {
                n &= ~1;
                List<string> parts = new List<string>();
                int s = p;
                for (int i = p; i <= p + n; i += 2)
                {
                    if (i == p + n || (b[i] == 0 && b[i + 1] == 0))
                    {
                        parts.Add(Utf16(b, s, i - s, enc == 2));
                        s = i + 2;
                    }
                }
                return Join(parts);
            }
            else
            {
                string all = e.GetString(b, p, n);
                return Join(new List<string>(all.Split('\0')));
            }
        }

        private static string Utf16(byte[] b, int off, int len, bool bigEndian)
        {
            if (len >= 2 && b[off] == 0xFF && b[off + 1] == 0xFE)
            {
                bigEndian = false;
                off += 2;
                len -= 2;
            }
            else if (len >= 2 && b[off] == 0xFE && b[off + 1] == 0xFF)
            {
                bigEndian = true;
                off += 2;
                len -= 2;
            }
            return (bigEndian ? Encoding.BigEndianUnicode : Encoding.Unicode).GetString(b, off, len);
        }

        /// <summary>Several values are shown separated by "; ", as the shell shows them.</summary>
        private static string Join(List<string> parts)
        {
            List<string> kept = new List<string>();
            foreach (string s in parts)
            {
                string t = s.Trim();
                if (t.Length > 0)
                    kept.Add(t);
            }
            return string.Join("; ", kept.ToArray());
        }

        private static byte[] Unsync(byte[] b, int off, int len)
        {
            List<byte> o = new List<byte>(len);
            for (int i = off; i < off + len; i++)
            {
                o.Add(b[i]);
                if (b[i] == 0xFF && i + 1 < off + len && b[i + 1] == 0x00)
                    i++;
            }
            return o.ToArray();
        }
        #endregion

        #region helpers
        private static int SyncSafe(byte[] b, int p)
        {
            return ((b[p] & 0x7F) << 21) | ((b[p + 1] & 0x7F) << 14) | ((b[p + 2] & 0x7F) << 7) | (b[p + 3] & 0x7F);
        }

        private static int BigEndian(byte[] b, int p)
        {
            return (b[p] << 24) | (b[p + 1] << 16) | (b[p + 2] << 8) | b[p + 3];
        }

        private static string Ascii(byte[] b, int p, int n)
        {
            if (b == null || p < 0 || p + n > b.Length)
                return "";
            return Encoding.ASCII.GetString(b, p, n);
        }

        /// <summary>ID3v1 text: fixed width, padded with nulls or spaces.</summary>
        private static string Latin(byte[] b, int p, int n)
        {
            int l = 0;
            while (l < n && b[p + l] != 0)
                l++;
            return Encoding.Default.GetString(b, p, l).Trim();
        }

        private static int ReadFully(Stream s, byte[] buf, int off, int count)
        {
            int total = 0;
            while (total < count)
            {
                int r = s.Read(buf, off + total, count - total);
                if (r <= 0)
                    break;
                total += r;
            }
            return total;
        }
        #endregion
    }
}
