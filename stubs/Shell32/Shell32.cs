// Stand-in for the Shell32 COM interop ("Microsoft Shell Controls And Automation"): ShellClass /
// Shell, Folder.ParseName, Folder.GetDetailsOf, FolderItem. Only what the program reads is here:
// the detail columns of a file, which this stand-in gets from the file itself instead of asking
// the Windows shell:
//   0 name, 1 size ("1,234 KB"), 2 type, 6 artist, 14 album, 27 length ("00:03:25"),
//   28 bit rate ("\u200E128kbps": the shell puts a left-to-right mark in front, and
//   Other/AudioFilesTransmitT.xaml.cs relies on that one leading character), 29 protected ("No").
// Artist, album, length and bit rate of WAV and MP3 files are read by TagLibSharp (ID3v2/ID3v1
// tags, RIFF INFO, MPEG and WAVE audio properties). Any other column, a column that does not
// apply to the file, or a file that cannot be read gives "", as the shell gives for a missing
// property. A missing folder gives a null Folder, a missing file a null FolderItem, as the shell
// does; GetDetailsOf(null, n) gives "".
using System;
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
    /// Artist, album, length and bit rate of a WAV or MP3 file, as TagLibSharp reads them.
    /// </summary>
    internal class CAudioDetails
    {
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
                // Tag text stored as "Latin-1" is read in the system code page, as the shell shows it.
                TagLib.ByteVector.UseBrokenLatin1Behavior = true;
                string mime = MimeOf(path);
                if (mime == null)
                    return d;
                TagLib.File file;
                try
                {
                    file = TagLib.File.Create(new CShared(path), mime, TagLib.ReadStyle.Average);
                }
                catch (TagLib.CorruptFileException)
                {
                    // no audio in it: the tags alone
                    file = TagLib.File.Create(new CShared(path), mime, TagLib.ReadStyle.None);
                }
                using (file)
                {
                    d.ReadTags(file);
                    d.ReadProperties(file, new FileInfo(path).Length);
                }
            }
            catch (Exception)
            {
                // unreadable: every audio column stays ""
                d = new CAudioDetails();
            }
            return d;
        }

        /// <summary>"RIFF....WAVE" is read as WAV; an ID3 tag in front or an MPEG extension as MP3.</summary>
        private static string MimeOf(string path)
        {
            byte[] head = new byte[12];
            int n;
            using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
                n = fs.Read(head, 0, head.Length);
            if (n == 12 && Encoding.ASCII.GetString(head, 0, 4) == "RIFF" && Encoding.ASCII.GetString(head, 8, 4) == "WAVE")
                return "taglib/wav";
            string ext = Path.GetExtension(path).ToLowerInvariant();
            if ((n >= 3 && Encoding.ASCII.GetString(head, 0, 3) == "ID3") || ext == ".mp3" || ext == ".mp2" || ext == ".mpa")
                return "taglib/mp3";
            return null;
        }

        private void ReadTags(TagLib.File file)
        {
            // ID3v2 first (also an "id3 " chunk of a WAV), then ID3v1, then RIFF INFO IART/IPRD
            foreach (TagLib.TagTypes type in new[] { TagLib.TagTypes.Id3v2, TagLib.TagTypes.Id3v1 })
            {
                TagLib.Tag tag = file.GetTag(type);
                if (tag == null)
                    continue;
                if (artist.Length == 0)
                    artist = SlashedArtist(tag) ?? Join(tag.Performers);
                if (album.Length == 0)
                    album = (tag.Album ?? "").Trim();
            }
            TagLib.Riff.InfoTag info = file.GetTag(TagLib.TagTypes.RiffInfo) as TagLib.Riff.InfoTag;
            if (info != null)
            {
                if (artist.Length == 0)
                    artist = Info(info, "IART");
                if (album.Length == 0)
                    album = Info(info, "IPRD");
            }
        }

        private void ReadProperties(TagLib.File file, long fileLength)
        {
            if (file.Properties == null)
                return;
            foreach (TagLib.ICodec codec in file.Properties.Codecs)
            {
                if (codec is TagLib.Riff.WaveFormatEx)
                {
                    ReadWave(file, (TagLib.Riff.WaveFormatEx)codec, fileLength);
                    return;
                }
            }
            if (file.Properties.Duration <= TimeSpan.Zero)
                return;
            isAudio = true;
            seconds = file.Properties.Duration.TotalSeconds;
            kbps = file.Properties.AudioBitrate;
        }

        /// <summary>
        /// TagLib takes the data chunk's length from its header: a stream writer may leave it at 0
        /// or 0xFFFFFFFF, and a cut file holds less, so what is there is counted. The shell's WAV bit
        /// rate is cut down to whole kbit/s, not rounded.
        /// </summary>
        private void ReadWave(TagLib.File file, TagLib.Riff.WaveFormatEx wave, long fileLength)
        {
            if (file.InvariantStartPosition < 0 || wave.AverageBytesPerSecond == 0)
                return;     // no data chunk
            long start = file.InvariantStartPosition + 8;
            long size = file.InvariantEndPosition - file.InvariantStartPosition;
            long avail = fileLength - start;
            isAudio = true;
            seconds = (double)((size == 0 || size > avail) ? avail : size) / wave.AverageBytesPerSecond;
            kbps = (int)((long)wave.AverageBytesPerSecond * 8 / 1000);
        }

        /// <summary>
        /// An ID3v2.2/2.3 artist as written: TagLib splits those versions' artists at "/" ("AC/DC").
        /// </summary>
        private static string SlashedArtist(TagLib.Tag tag)
        {
            TagLib.Id3v2.Tag id3 = tag as TagLib.Id3v2.Tag;
            if (id3 == null || id3.Version > 3 || id3.Performers == null)
                return null;
            return string.Join("/", id3.Performers).Trim();
        }

        /// <summary>Several values are shown separated by "; ", as the shell shows them.</summary>
        private static string Join(string[] parts)
        {
            if (parts == null)
                return "";
            System.Collections.Generic.List<string> kept = new System.Collections.Generic.List<string>();
            foreach (string s in parts)
            {
                string t = (s ?? "").Trim();
                if (t.Length > 0)
                    kept.Add(t);
            }
            return string.Join("; ", kept.ToArray());
        }

        /// <summary>A RIFF INFO value in the system code page, without its padding.</summary>
        private static string Info(TagLib.Riff.InfoTag info, string id)
        {
            foreach (TagLib.ByteVector v in info.GetValues(id))
                return Encoding.Default.GetString(v.Data).TrimEnd('\0', ' ');
            return "";
        }

        /// <summary>The file opened for reading only, while others may still write or delete it.</summary>
        private class CShared : TagLib.File.IFileAbstraction
        {
            private readonly string path;

            internal CShared(string path)
            {
                this.path = path;
            }

            public string Name
            {
                get { return path; }
            }

            public Stream ReadStream
            {
                get { return new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete); }
            }

            public Stream WriteStream
            {
                get { return ReadStream; }
            }

            public void CloseStream(Stream stream)
            {
                stream.Close();
            }
        }
    }
}
