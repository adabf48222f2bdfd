/*
 * Converts a WAV file to an MP3 by reading its samples through NAudio as floats, turning them into
 * 16-bit left and right blocks, and feeding those to the native LAME encoder through P/Invoke.
 * ConvertWavMP3 builds the output path with OutputFolder, has Encode write into a ".tmp" file,
 * then replaces any existing MP3 by delete and move. Encode owns the LAME handle from Init to
 * Close. All settings must be made before InitParams, and EncodeFlush must come after the last
 * EncodeBuffer.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using NAudio.Wave;

namespace SelmeTro.WavToMp3
{
    /// <summary>
    /// WAV转MP3：用NAudio读取WAV文件（PCM 8/16/24/32位整数或32位浮点，单声道或立体声），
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
        private const int BitRate = 128;

        /// <summary>
        /// LAME质量 0(最好,最慢)..9(最差,最快)
        /// </summary>
        private const int Quality = 5;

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
            // For example, "D:\rec\a.wav" with outputPath "E:\out\" gives "E:\out\a.mp3", and with
            // null it gives "D:\rec\a.mp3".
            string mp3FileName = Path.Combine(OutputFolder(wavFileName, outputPath), Path.GetFileNameWithoutExtension(wavFileName) + ".mp3");
            // Returns before the WAV is even opened, so a missing WAV file does not throw in this
            // case.
            if (!overWrite && File.Exists(mp3FileName))
            {
                return false;
            }

            using (WaveFileReader reader = new WaveFileReader(wavFileName))
            {
                // Encoding goes to a temporary name so a half-written MP3 never sits under the
                // final name, and an exception from Encode leaves any old MP3 untouched.
                string tmpFileName = mp3FileName + ".tmp";
                try
                {
                    using (FileStream fsOut = new FileStream(tmpFileName, FileMode.Create, FileAccess.Write, FileShare.None))
                    {
                        Encode(reader, fsOut);
                    }
                    // File.Move throws if the target exists, so the old MP3 is removed first.
                    if (File.Exists(mp3FileName))
                    {
                        File.Delete(mp3FileName);
                    }
                    File.Move(tmpFileName, mp3FileName);
                }
                finally
                {
                    // After a successful move the temporary file is gone, so this only removes
                    // what a failure left behind. Errors here are ignored so the original
                    // exception is the one that propagates.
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
            // GetDirectoryName returns null for a root path, so "" is used instead and the MP3
            // goes to the current folder.
            if (string.IsNullOrEmpty(outputPath))
            {
                string dir = Path.GetDirectoryName(Path.GetFullPath(wavFileName));
                return dir ?? "";
            }
            string trimmed = outputPath.TrimEnd('\\', '/');
            // "C:\" trims to "C:", and Path.Combine("C:", "a.mp3") would give the drive-relative
            // "C:a.mp3", so the untrimmed path is kept. A path made only of slashes trims to empty
            // and is also kept as given.
            if (trimmed.Length == 0 || trimmed.EndsWith(":"))
            {
                return outputPath;
            }
            return trimmed;
        }


        #region 编码
        private void Encode(WaveFileReader reader, Stream fsOut)
        {
            int channels = reader.WaveFormat.Channels;
            // NAudio reads PCM 8/16/24/32 bit and float samples as floats.
            ISampleProvider samples = reader.ToSampleProvider();
            // gfp is the native encoder state, and every path after this check reaches the finally
            // that closes it.
            IntPtr gfp = Lame.Init();
            if (gfp == IntPtr.Zero)
            {
                throw new InvalidOperationException("lame_init failed");
            }
            try
            {
                Lame.SetInSampleRate(gfp, reader.WaveFormat.SampleRate);
                // A WAV with more than two channels is declared as stereo, and the frame loop
                // takes only its first two channels.
                Lame.SetNumChannels(gfp, channels == 1 ? 1 : 2);
                Lame.SetMode(gfp, channels == 1 ? LAME_MODE_MONO : LAME_MODE_JOINT_STEREO);
                Lame.SetBrate(gfp, BitRate);
                Lame.SetQuality(gfp, Quality);
                // No Xing/Info header frame: the file is also streamed frame by frame over RTP.
                Lame.SetWriteVbrTag(gfp, 0);
                // Applies the settings above; a negative result means LAME rejected them.
                int ret = Lame.InitParams(gfp);
                if (ret < 0)
                {
                    throw new InvalidOperationException("lame_init_params failed: " + ret);
                }

                // inBuf holds SAMPLES_PER_BLOCK interleaved frames, so a single Read never yields
                // more frames than left and right can hold.
                float[] inBuf = new float[SAMPLES_PER_BLOCK * channels];
                short[] left = new short[SAMPLES_PER_BLOCK];
                short[] right = new short[SAMPLES_PER_BLOCK];
                // The worst-case MP3 output for a block is 1.25 × samples + 7200 bytes: for 4096
                // samples, 5120 + 7200 = 12320 bytes.
                byte[] mp3Buf = new byte[SAMPLES_PER_BLOCK * 5 / 4 + 7200];
                int read;
                while ((read = samples.Read(inBuf, 0, inBuf.Length)) > 0)
                {
                    // read counts floats across all channels, so a stereo read of 8192 floats is
                    // 4096 frames.
                    int frames = read / channels;
                    for (int i = 0; i < frames; i++)
                    {
                        left[i] = ToInt16(inBuf[i * channels]);
                        // For mono, right gets the same sample so that both arrays passed to
                        // EncodeBuffer hold valid data.
                        right[i] = channels > 1 ? ToInt16(inBuf[i * channels + 1]) : left[i];
                    }
                    // A result of 0 is normal while LAME is still buffering samples for a frame.
                    int n = Lame.EncodeBuffer(gfp, left, right, frames, mp3Buf, mp3Buf.Length);
                    if (n < 0)
                    {
                        throw new InvalidOperationException("lame_encode_buffer failed: " + n);
                    }
                    fsOut.Write(mp3Buf, 0, n);
                }

                // Writes out the frames LAME still holds; without this step the end of the audio
                // would be lost.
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

        private static short ToInt16(float v)
        {
            // Maps the range [-1, 1] to 16 bits with clamping: 0.5 gives 16384, 1.0 gives 32768
            // and is clamped to 32767, and -1.0 gives -32768.
            return (short)Math.Max(short.MinValue, Math.Min(short.MaxValue, Math.Round(v * 32768f)));
        }
        #endregion

        #region LAME 接口
        /// <summary>
        /// These values match LAME's MPEG_mode enumeration.
        /// </summary>
        private const int LAME_MODE_JOINT_STEREO = 1;
        private const int LAME_MODE_MONO = 3;

        /// <summary>
        /// 用到的LAME函数：libmp3lame.dll (Windows) / libmp3lame.so (Linux, Debian libmp3lame-dev)
        /// </summary>
        private static class Lame
        {
            /// <summary>
            /// With no file extension in the name, the runtime finds libmp3lame.dll on Windows and
            /// libmp3lame.so on Linux.
            /// </summary>
            private const string LIB = "libmp3lame";

            [DllImport(LIB, CallingConvention = CallingConvention.Cdecl, EntryPoint = "lame_init")] public static extern IntPtr Init();
            [DllImport(LIB, CallingConvention = CallingConvention.Cdecl, EntryPoint = "lame_set_in_samplerate")] public static extern int SetInSampleRate(IntPtr gfp, int rate);
            [DllImport(LIB, CallingConvention = CallingConvention.Cdecl, EntryPoint = "lame_set_num_channels")] public static extern int SetNumChannels(IntPtr gfp, int channels);
            [DllImport(LIB, CallingConvention = CallingConvention.Cdecl, EntryPoint = "lame_set_mode")] public static extern int SetMode(IntPtr gfp, int mode);
            [DllImport(LIB, CallingConvention = CallingConvention.Cdecl, EntryPoint = "lame_set_brate")] public static extern int SetBrate(IntPtr gfp, int brate);
            [DllImport(LIB, CallingConvention = CallingConvention.Cdecl, EntryPoint = "lame_set_quality")] public static extern int SetQuality(IntPtr gfp, int quality);
            [DllImport(LIB, CallingConvention = CallingConvention.Cdecl, EntryPoint = "lame_set_bWriteVbrTag")] public static extern int SetWriteVbrTag(IntPtr gfp, int flag);
            [DllImport(LIB, CallingConvention = CallingConvention.Cdecl, EntryPoint = "lame_init_params")] public static extern int InitParams(IntPtr gfp);
            /// <summary>
            /// samples is the count per channel, not the total across both arrays. The arrays are
            /// pinned only for the length of the call.
            /// </summary>
            [DllImport(LIB, CallingConvention = CallingConvention.Cdecl, EntryPoint = "lame_encode_buffer")] public static extern int EncodeBuffer(IntPtr gfp, short[] left, short[] right, int samples, byte[] mp3buf, int mp3bufSize);
            [DllImport(LIB, CallingConvention = CallingConvention.Cdecl, EntryPoint = "lame_encode_flush")] public static extern int EncodeFlush(IntPtr gfp, byte[] mp3buf, int size);
            [DllImport(LIB, CallingConvention = CallingConvention.Cdecl, EntryPoint = "lame_close")] public static extern int Close(IntPtr gfp);
        }
        #endregion
    }
}
