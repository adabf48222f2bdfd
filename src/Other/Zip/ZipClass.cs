using System;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;

namespace SelmeTro.Other.Zip
{
    /// <summary>
    /// 日志文件夹打包备份（zip）与清空
    /// </summary>
    public class ZipClass
    {
        /// <summary>
        /// 压缩级别 0-9
        /// </summary>
        private const int CompressionLevel = 6;

        /// <summary>
        /// 把文件夹 dirPath 下的所有文件（含子文件夹，保持相对路径）压缩成 zipFileName。
        /// Files still open for writing (the current day's log) are read with shared access. The
        /// archive itself is skipped if it lies inside the folder.
        /// </summary>
        public void ZipFile(string dirPath, string zipFileName)
        {
            if (!Directory.Exists(dirPath))
            {
                throw new DirectoryNotFoundException(dirPath);
            }

            string zipFull = Path.GetFullPath(zipFileName);
            string zipDir = Path.GetDirectoryName(zipFull);
            if (!string.IsNullOrEmpty(zipDir) && !Directory.Exists(zipDir))
            {
                Directory.CreateDirectory(zipDir);
            }

            string root = Path.GetFullPath(dirPath).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            byte[] buffer = new byte[4096];

            using (FileStream fsOut = new FileStream(zipFull, FileMode.Create, FileAccess.Write, FileShare.None))
            using (ZipOutputStream zipStream = new ZipOutputStream(fsOut))
            {
                zipStream.SetLevel(CompressionLevel);
                // Entry names are stored as UTF-8, so Chinese file names survive.
                zipStream.UseZip64 = UseZip64.Dynamic;

                foreach (string file in Directory.GetFiles(root, "*", SearchOption.AllDirectories))
                {
                    string fileFull = Path.GetFullPath(file);
                    if (string.Equals(fileFull, zipFull, StringComparison.OrdinalIgnoreCase))
                    {
                        continue;
                    }

                    FileInfo fi = new FileInfo(fileFull);
                    string entryName = ZipEntry.CleanName(fileFull.Substring(root.Length + 1));
                    ZipEntry entry = new ZipEntry(entryName);
                    entry.DateTime = fi.LastWriteTime;
                    entry.IsUnicodeText = true;

                    using (FileStream fsIn = new FileStream(fileFull, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
                    {
                        // The size is left unset (written after the data), since a log may still
                        // grow while it is read.
                        zipStream.PutNextEntry(entry);
                        int read;
                        while ((read = fsIn.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            zipStream.Write(buffer, 0, read);
                        }
                    }
                    zipStream.CloseEntry();
                }
                zipStream.Finish();
            }
        }

        /// <summary>
        /// 清空文件夹：删除其中所有文件和子文件夹，文件夹本身保留。
        /// A file that cannot be deleted (for example still locked) is skipped, and the rest are
        /// still deleted.
        /// </summary>
        public static void DeleteFolderFiles(string dirPath)
        {
            if (!Directory.Exists(dirPath))
            {
                return;
            }

            foreach (string file in Directory.GetFiles(dirPath))
            {
                try
                {
                    File.SetAttributes(file, FileAttributes.Normal);
                    File.Delete(file);
                }
                catch
                {
                }
            }

            foreach (string dir in Directory.GetDirectories(dirPath))
            {
                try
                {
                    DeleteFolderFiles(dir);
                    Directory.Delete(dir, true);
                }
                catch
                {
                }
            }
        }
    }
}
