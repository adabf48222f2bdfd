using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace SelmeTro.WavToMp3
{
    /// <summary>
    /// WAV转MP3：读取RIFF/WAVE文件（PCM 8/16/24/32位整数或32/64位浮点，单声道或立体声），
    /// 用LAME编码器（libmp3lame）编码成MP3（CBR，默认128kbps）。
    /// The encoder is the native LAME library: libmp3lame.dll on Windows, libmp3lame.so on Linux.
    /// Inside namespace SelmeTro.WavToMp3 the bare name WavToMp3 means the namespace, so code
    /// there writes global::SelmeTro.WavToMp3.WavToMp3.
    /// </summary>
    public class WavToMp3
    {
        /// <summary>
        /// MP3码率(kbps)
        /// </summary>
        public int BitRate = 128;

        /// <summary>
        /// LAME质量 0(最好,最慢)..9(最差,最快)
        /// </summary>
        public int Quality = 5;

        /// <summary>
        /// 每次送给编码器的采样数（每声道）
        /// </summary>
        private const int SAMPLES_PER_BLOCK = 4096;

        /// <summary>
        /// 把一个WAV文件转换成同名的MP3文件
        /// </summary>
        /// <param name="wavFileName">WAV文件路径</param>
        /// <param name="overWrite">true: 覆盖已存在的MP3；false: MP3已存在时不转换</param>
        /// <param name="outputPath">输出文件夹（结尾可带或不带 \ ）；null或空为WAV所在文件夹</param>
        /// <returns>true: 已生成MP3；false: MP3已存在且不覆盖</returns>
        public bool ConvertWavMP3(string wavFileName, bool overWrite, string outputPath)
        {
            string mp3FileName = Path.Combine(OutputFolder(wavFileName, outputPath), Path.GetFileNameWithoutExtension(wavFileName) + ".mp3");
            if (!overWrite && File.Exists(mp3FileName))
            {
                return false;
            }

            using (FileStream fsIn = new FileStream(wavFileName, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                CWaveFormat fmt = ReadWaveHeader(fsIn);

                string tmpFileName = mp3FileName + ".tmp";
                try
                {
                    using (FileStream fsOut = new FileStream(tmpFileName, FileMode.Create, FileAccess.Write, FileShare.None))
                    {
                        Encode(fsIn, fmt, fsOut);
                    }
                    if (File.Exists(mp3FileName))
                    {
                        File.Delete(mp3FileName);
                    }
                    File.Move(tmpFileName, mp3FileName);
                }
                finally
                {
                    if (File.Exists(tmpFileName))
                    {
                        try
                        {
                            File.Delete(tmpFileName);
                        }
                        catch
                        {
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// 输出文件夹：去掉结尾的 \ 或 / 后与文件名组合（盘符根目录 "C:\" 保留）
        /// </summary>
        private static string OutputFolder(string wavFileName, string outputPath)
        {
            if (string.IsNullOrEmpty(outputPath))
            {
                string dir = Path.GetDirectoryName(Path.GetFullPath(wavFileName));
                return dir ?? "";
            }
            string trimmed = outputPath.TrimEnd('\\', '/');
            if (trimmed.Length == 0 || trimmed.EndsWith(":"))
            {
                return outputPath;
            }
            return trimmed;
        }

        #region WAV文件头
        /// <summary>
        /// WAV格式信息
        /// </summary>
        private class CWaveFormat
        {
            public int formatTag;
            public int channels;
            public int sampleRate;
            public int blockAlign;
            public int bitsPerSample;
            public bool isFloat;
            /// <summary>
            /// data块剩余字节数
            /// </summary>
            public long dataLength;
        }

        private const int WAVE_FORMAT_PCM = 1;
        private const int WAVE_FORMAT_IEEE_FLOAT = 3;
        private const int WAVE_FORMAT_EXTENSIBLE = 0xFFFE;

        /// <summary>
        /// 解析RIFF头，读到data块开始处
        /// </summary>
        private static CWaveFormat ReadWaveHeader(Stream fs)
        {
            BinaryReader br = new BinaryReader(fs, Encoding.ASCII);
            if (fs.Length < 12 || ReadTag(br) != "RIFF")
            {
                throw new InvalidDataException("Not a RIFF file");
            }
            br.ReadUInt32();
            if (ReadTag(br) != "WAVE")
            {
                throw new InvalidDataException("Not a WAVE file");
            }

            CWaveFormat fmt = null;
            bool dataFound = false;
            while (fs.Position + 8 <= fs.Length)
            {
                string id = ReadTag(br);
                long size = br.ReadUInt32();
                long next = fs.Position + size + (size & 1);

                if (id == "fmt ")
                {
                    if (size < 16)
                    {
                        throw new InvalidDataException("Bad fmt chunk");
                    }
                    fmt = new CWaveFormat();
                    fmt.formatTag = br.ReadUInt16();
                    fmt.channels = br.ReadUInt16();
                    fmt.sampleRate = (int)br.ReadUInt32();
                    br.ReadUInt32();                    //byte rate
                    fmt.blockAlign = br.ReadUInt16();
                    fmt.bitsPerSample = br.ReadUInt16();
                    if (fmt.formatTag == WAVE_FORMAT_EXTENSIBLE && size >= 40)
                    {
                        br.ReadUInt16();                //cbSize
                        br.ReadUInt16();                //valid bits per sample
                        br.ReadUInt32();                //channel mask
                        // Sub format GUID: its first 2 bytes are the format tag. Samples
                        // with fewer valid bits still sit in bitsPerSample-wide containers.
                        fmt.formatTag = br.ReadUInt16();
                    }
                }
                else if (id == "data")
                {
                    if (fmt == null)
                    {
                        throw new InvalidDataException("data chunk before fmt chunk");
                    }
                    // A size of 0 or 0xFFFFFFFF (streamed file) or one past the end means
                    // "to the end of the file".
                    long left = fs.Length - fs.Position;
                    fmt.dataLength = (size == 0 || size == 0xFFFFFFFF || size > left) ? left : size;
                    dataFound = true;
                    break;
                }

                if (next > fs.Length)
                {
                    break;
                }
                fs.Position = next;
            }

            if (fmt == null)
            {
                throw new InvalidDataException("No fmt chunk");
            }
            if (!dataFound)
            {
                throw new InvalidDataException("No data chunk");
            }

            fmt.isFloat = fmt.formatTag == WAVE_FORMAT_IEEE_FLOAT;
            if (fmt.formatTag != WAVE_FORMAT_PCM && fmt.formatTag != WAVE_FORMAT_IEEE_FLOAT)
            {
                throw new NotSupportedException("WAV format " + fmt.formatTag + " is not PCM");
            }
            if (fmt.channels < 1 || fmt.channels > 2)
            {
                throw new NotSupportedException("Only mono or stereo WAV files are supported");
            }
            if (fmt.isFloat ? (fmt.bitsPerSample != 32 && fmt.bitsPerSample != 64)
                            : (fmt.bitsPerSample != 8 && fmt.bitsPerSample != 16 && fmt.bitsPerSample != 24 && fmt.bitsPerSample != 32))
            {
                throw new NotSupportedException("Unsupported bits per sample: " + fmt.bitsPerSample);
            }
            if (fmt.sampleRate < 8000 || fmt.sampleRate > 192000)
            {
                throw new NotSupportedException("Unsupported sample rate: " + fmt.sampleRate);
            }
            int minAlign = fmt.channels * fmt.bitsPerSample / 8;
            if (fmt.blockAlign < minAlign)
            {
                fmt.blockAlign = minAlign;
            }
            return fmt;
        }

        private static string ReadTag(BinaryReader br)
        {
            return Encoding.ASCII.GetString(br.ReadBytes(4));
        }

        /// <summary>
        /// 一个采样转16位
        /// </summary>
        private static short SampleToInt16(byte[] buf, int pos, CWaveFormat fmt)
        {
            if (fmt.isFloat)
            {
                double v = fmt.bitsPerSample == 32 ? BitConverter.ToSingle(buf, pos) : BitConverter.ToDouble(buf, pos);
                v *= 32767.0;
                if (v > 32767.0) v = 32767.0;
                if (v < -32768.0) v = -32768.0;
                return (short)Math.Round(v);
            }
            switch (fmt.bitsPerSample)
            {
                case 8:
                    return (short)((buf[pos] - 128) << 8);
                case 16:
                    return (short)(buf[pos] | (buf[pos + 1] << 8));
                case 24:
                    return (short)(buf[pos + 1] | (buf[pos + 2] << 8));
                default:
                    return (short)(buf[pos + 2] | (buf[pos + 3] << 8));
            }
        }
        #endregion

        #region 编码
        private void Encode(Stream fsIn, CWaveFormat fmt, Stream fsOut)
        {
            IntPtr gfp = Lame.Init();
            if (gfp == IntPtr.Zero)
            {
                throw new InvalidOperationException("lame_init failed");
            }
            try
            {
                Lame.SetInSampleRate(gfp, fmt.sampleRate);
                Lame.SetNumChannels(gfp, fmt.channels);
                Lame.SetMode(gfp, fmt.channels == 1 ? LAME_MODE_MONO : LAME_MODE_JOINT_STEREO);
                Lame.SetBrate(gfp, BitRate);
                Lame.SetQuality(gfp, Quality);
                // No Xing/Info header frame: the file is also streamed frame by frame over RTP.
                Lame.SetWriteVbrTag(gfp, 0);
                int ret = Lame.InitParams(gfp);
                if (ret < 0)
                {
                    throw new InvalidOperationException("lame_init_params failed: " + ret);
                }

                byte[] inBuf = new byte[SAMPLES_PER_BLOCK * fmt.blockAlign];
                short[] left = new short[SAMPLES_PER_BLOCK];
                short[] right = new short[SAMPLES_PER_BLOCK];
                byte[] mp3Buf = new byte[SAMPLES_PER_BLOCK * 5 / 4 + 7200];
                int bytesPerSample = fmt.bitsPerSample / 8;
                long remain = fmt.dataLength;
                int pending = 0;

                while (remain > 0)
                {
                    int want = (int)Math.Min(inBuf.Length - pending, remain);
                    int read = fsIn.Read(inBuf, pending, want);
                    if (read <= 0)
                    {
                        break;
                    }
                    remain -= read;
                    int have = pending + read;
                    int frames = have / fmt.blockAlign;
                    if (frames == 0)
                    {
                        pending = have;
                        continue;
                    }

                    for (int i = 0; i < frames; i++)
                    {
                        int pos = i * fmt.blockAlign;
                        left[i] = SampleToInt16(inBuf, pos, fmt);
                        right[i] = fmt.channels == 2 ? SampleToInt16(inBuf, pos + bytesPerSample, fmt) : left[i];
                    }

                    int n = Lame.EncodeBuffer(gfp, left, right, frames, mp3Buf, mp3Buf.Length);
                    if (n < 0)
                    {
                        throw new InvalidOperationException("lame_encode_buffer failed: " + n);
                    }
                    fsOut.Write(mp3Buf, 0, n);

                    // Keep a partial sample frame for the next read.
                    pending = have - frames * fmt.blockAlign;
                    if (pending > 0)
                    {
                        Buffer.BlockCopy(inBuf, frames * fmt.blockAlign, inBuf, 0, pending);
                    }
                }

                int last = Lame.EncodeFlush(gfp, mp3Buf, mp3Buf.Length);
                if (last > 0)
                {
                    fsOut.Write(mp3Buf, 0, last);
                }
            }
            finally
            {
                Lame.Close(gfp);
            }
        }
        #endregion

        #region LAME 接口
        private const int LAME_MODE_JOINT_STEREO = 1;
        private const int LAME_MODE_MONO = 3;

        /// <summary>
        /// 用到的LAME函数：libmp3lame.dll (Windows) / libmp3lame.so (Linux, Debian libmp3lame-dev)
        /// </summary>
        private static class Lame
        {
            private const string LIB = "libmp3lame";

            [DllImport(LIB, CallingConvention = CallingConvention.Cdecl, EntryPoint = "lame_init")] public static extern IntPtr Init();
            [DllImport(LIB, CallingConvention = CallingConvention.Cdecl, EntryPoint = "lame_set_in_samplerate")] public static extern int SetInSampleRate(IntPtr gfp, int rate);
            [DllImport(LIB, CallingConvention = CallingConvention.Cdecl, EntryPoint = "lame_set_num_channels")] public static extern int SetNumChannels(IntPtr gfp, int channels);
            [DllImport(LIB, CallingConvention = CallingConvention.Cdecl, EntryPoint = "lame_set_mode")] public static extern int SetMode(IntPtr gfp, int mode);
            [DllImport(LIB, CallingConvention = CallingConvention.Cdecl, EntryPoint = "lame_set_brate")] public static extern int SetBrate(IntPtr gfp, int brate);
            [DllImport(LIB, CallingConvention = CallingConvention.Cdecl, EntryPoint = "lame_set_quality")] public static extern int SetQuality(IntPtr gfp, int quality);
            [DllImport(LIB, CallingConvention = CallingConvention.Cdecl, EntryPoint = "lame_set_bWriteVbrTag")] public static extern int SetWriteVbrTag(IntPtr gfp, int flag);
            [DllImport(LIB, CallingConvention = CallingConvention.Cdecl, EntryPoint = "lame_init_params")] public static extern int InitParams(IntPtr gfp);
            [DllImport(LIB, CallingConvention = CallingConvention.Cdecl, EntryPoint = "lame_encode_buffer")] public static extern int EncodeBuffer(IntPtr gfp, short[] left, short[] right, int samples, byte[] mp3buf, int mp3bufSize);
            [DllImport(LIB, CallingConvention = CallingConvention.Cdecl, EntryPoint = "lame_encode_flush")] public static extern int EncodeFlush(IntPtr gfp, byte[] mp3buf, int size);
            [DllImport(LIB, CallingConvention = CallingConvention.Cdecl, EntryPoint = "lame_close")] public static extern int Close(IntPtr gfp);
        }
        #endregion
    }
}
