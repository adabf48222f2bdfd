using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;
using NAudio.CoreAudioApi;
using NAudio.Wave;
using NAudio.Wave.SampleProviders;

namespace SelmeTro.Media
{
    /// <summary>
    /// 声卡采集/录音: captures a sound card (a capture device, or what a playback device plays, by
    /// loopback) through WASAPI (NAudio), converts it to the task's CSampleFormat (rate, bits,
    /// channels) and hands it on: each block the card delivers raises DataAvailable, and the
    /// handler reads the converted PCM from convertedSource until Read returns 0. A WAV copy can be
    /// recorded with WavFilesWrite. Stopped is raised once when the capture has ended.
    /// </summary>
    public class CAudioCapRec
    {
        /// <summary>
        /// Length of the RIFF/WAVE header that takePcmPacket writes at the start of the first packet.
        /// </summary>
        public const int WAV_HEADER_LEN = 44;

        /// <summary>
        /// 录音文件目录 (under the program directory); one file per capture, named by its start time.
        /// </summary>
        private const string REC_DIR_NAME = "record";

        private static ObservableCollection<CAudioDevice> capDevices = new ObservableCollection<CAudioDevice>();
        private static ObservableCollection<CAudioDevice> renderDevices = new ObservableCollection<CAudioDevice>();

        /// <summary>
        /// 采集设备列表 (active capture endpoints), as found by the last getInputDevice.
        /// </summary>
        public static ObservableCollection<CAudioDevice> CapDevices
        {
            get { return capDevices; }
        }

        /// <summary>
        /// 渲染设备列表 (active playback endpoints, captured by loopback), as found by the last
        /// getOutputDevice.
        /// </summary>
        public static ObservableCollection<CAudioDevice> RenderDevices
        {
            get { return renderDevices; }
        }

        /// <summary>
        /// Raised on the capture thread for each block of sound the card delivers. The block is
        /// already in convertedSource when this is raised.
        /// </summary>
        public event EventHandler<CSCore.SoundIn.DataAvailableEventArgs> DataAvailable;

        /// <summary>
        /// Raised once when a capture has ended (stopCapSample, or an error such as an unplugged
        /// device, which is then in the argument's Exception).
        /// </summary>
        public event EventHandler<CSCore.SoundIn.RecordingStoppedEventArgs> Stopped;

        /// <summary>
        /// The captured sound in the format given to capSample; null before the first capSample.
        /// </summary>
        public CConvertedSource convertedSource { get; private set; }

        /// <summary>
        /// True while the current capture is being recorded to a WAV file (set by capSample from
        /// CSampleFormat.enable_rec_flag when the file could be created).
        /// </summary>
        public bool enableRecFlag { get; private set; }

        private volatile WasapiCapture capture = null;
        private readonly object recLock = new object();
        private WaveFileWriter recWriter = null;
        private byte[] headerStampedBuf = null;

        public CAudioCapRec()
        {
        }

        #region 设备列表
        /// <summary>
        /// 获取采集音频设备列表: fills CapDevices with the active capture devices. A machine without
        /// a sound device, or without the Windows audio service, gives an empty list.
        /// </summary>
        public static void getInputDevice()
        {
            List<CAudioDevice> list;
            try
            {
                list = EnumerateDevices(false);
            }
            catch (Exception)
            {
                list = new List<CAudioDevice>();
            }
            capDevices = new ObservableCollection<CAudioDevice>(list);
        }

        /// <summary>
        /// 获取输出音频渲染设备列表: fills RenderDevices with the active playback devices (empty when
        /// there are none).
        /// </summary>
        public static void getOutputDevice()
        {
            List<CAudioDevice> list;
            try
            {
                list = EnumerateDevices(true);
            }
            catch (Exception)
            {
                list = new List<CAudioDevice>();
            }
            renderDevices = new ObservableCollection<CAudioDevice>(list);
        }

        // Kept apart so that a failure to load the audio API (no COM, no NAudio) is caught by the caller.
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static List<CAudioDevice> EnumerateDevices(bool render)
        {
            List<CAudioDevice> list = new List<CAudioDevice>();
            using (MMDeviceEnumerator enumerator = new MMDeviceEnumerator())
            {
                foreach (MMDevice dev in enumerator.EnumerateAudioEndPoints(render ? DataFlow.Render : DataFlow.Capture, DeviceState.Active))
                {
                    string name;
                    try
                    {
                        name = dev.FriendlyName;
                    }
                    catch (Exception)
                    {
                        name = null;
                    }
                    if (string.IsNullOrEmpty(name))
                    {
                        name = dev.ID;
                    }
                    list.Add(new CAudioDevice(dev.ID, name, render));
                    dev.Dispose();
                }
            }
            return list;
        }

        /// <summary>
        /// Opens the device again by its id (a fresh object for the calling thread).
        /// </summary>
        internal static MMDevice OpenDevice(CAudioDevice device)
        {
            using (MMDeviceEnumerator enumerator = new MMDeviceEnumerator())
            {
                return enumerator.GetDevice(device.ID);
            }
        }
        #endregion

        #region 采集
        /// <summary>
        /// 开始采集: starts capturing the device. LoopbackCapture captures what a playback device
        /// (from RenderDevices) plays, Capture records a capture device (from CapDevices);
        /// CaptureAndLoopback takes whichever fits the device. Any capture still running is stopped
        /// first. The sound is converted to fmt.samplePreSec Hz, fmt.bitSampleDeep bits (8 = unsigned,
        /// 16/24/32 = signed little-endian) and fmt.sampleChannel channels; when fmt.enable_rec_flag
        /// is set it is also recorded (see WavFilesWrite). Throws when the device cannot be opened
        /// or started.
        /// </summary>
        internal void capSample(CAudioDevice device, ECaptureMode mode, CSampleFormat fmt)
        {
            if (device == null)
                throw new ArgumentNullException("device");
            if (fmt == null)
                throw new ArgumentNullException("fmt");
            if (device.IsRender ? (mode & ECaptureMode.LoopbackCapture) == 0 : (mode & ECaptureMode.Capture) == 0)
                throw new ArgumentException("The capture mode does not fit the device.", "mode");

            stopCapSample();
            WasapiCapture old = capture;
            capture = null;
            if (old != null)
            {
                // Waits for the old capture thread to end; its Stopped event has been or will be raised.
                old.Dispose();
            }

            MMDevice dev = OpenDevice(device);
            WasapiCapture cap = device.IsRender ? new WasapiLoopbackCapture(dev) : new WasapiCapture(dev);
            try
            {
                convertedSource = new CConvertedSource(cap.WaveFormat, fmt.samplePreSec, fmt.bitSampleDeep, fmt.sampleChannel);
                lock (recLock)
                {
                    headerStampedBuf = null;
                }
                if (fmt.enable_rec_flag)
                {
                    OpenRecFile(convertedSource.WaveFormat);
                }
                cap.DataAvailable += OnCaptureDataAvailable;
                cap.RecordingStopped += OnCaptureStopped;
                capture = cap;
                cap.StartRecording();
            }
            catch
            {
                capture = null;
                cap.DataAvailable -= OnCaptureDataAvailable;
                cap.RecordingStopped -= OnCaptureStopped;
                CloseRecFile();
                cap.Dispose();
                throw;
            }
        }

        /// <summary>
        /// 停止采集: asks the capture to stop (it ends on its own thread, then raises Stopped) and
        /// closes the recording. Safe to call when nothing is captured, and from a DataAvailable
        /// handler.
        /// </summary>
        public void stopCapSample()
        {
            WasapiCapture cap = capture;
            if (cap != null)
            {
                try
                {
                    cap.StopRecording();
                }
                catch (Exception)
                {
                }
            }
            CloseRecFile();
        }

        private void OnCaptureDataAvailable(object sender, WaveInEventArgs e)
        {
            // Blocks still coming from a capture that has been replaced are dropped.
            if (!ReferenceEquals(sender, capture) || e.BytesRecorded <= 0)
                return;
            CConvertedSource src = convertedSource;
            if (src == null)
                return;
            src.AddSamples(e.Buffer, 0, e.BytesRecorded);
            EventHandler<CSCore.SoundIn.DataAvailableEventArgs> handler = DataAvailable;
            if (handler != null)
            {
                handler(this, new CSCore.SoundIn.DataAvailableEventArgs());
            }
        }

        private void OnCaptureStopped(object sender, StoppedEventArgs e)
        {
            WasapiCapture cap = sender as WasapiCapture;
            if (cap != null)
            {
                cap.DataAvailable -= OnCaptureDataAvailable;
                cap.RecordingStopped -= OnCaptureStopped;
                if (ReferenceEquals(cap, capture))
                {
                    capture = null;
                    CloseRecFile();
                }
                // Disposing joins the capture thread, so it is done from another thread.
                ThreadPool.QueueUserWorkItem(state =>
                {
                    try
                    {
                        cap.Dispose();
                    }
                    catch (Exception)
                    {
                    }
                });
            }
            EventHandler<CSCore.SoundIn.RecordingStoppedEventArgs> handler = Stopped;
            if (handler != null)
            {
                handler(this, new CSCore.SoundIn.RecordingStoppedEventArgs());
            }
        }
        #endregion

        #region 首包/录音
        /// <summary>
        /// 首包处理: the first packet of a capture is what terminals (also those joining later, which
        /// are sent a saved copy) use to set up decoding, so its first 44 bytes are replaced by a
        /// RIFF/WAVE PCM header describing fmt (rate, bits, channels; the sizes are left open, as
        /// for a stream). The packet keeps its length. A buffer shorter than the header is left as
        /// it is.
        /// </summary>
        public void takePcmPacket(ref byte[] buf, CSampleFormat fmt)
        {
            if (buf == null || fmt == null || buf.Length < WAV_HEADER_LEN)
                return;
            byte[] header = BuildWavHeader(fmt.samplePreSec, fmt.bitSampleDeep, fmt.sampleChannel);
            Array.Copy(header, 0, buf, 0, WAV_HEADER_LEN);
            lock (recLock)
            {
                headerStampedBuf = buf;
            }
        }

        /// <summary>
        /// The canonical 44-byte header of a PCM WAV stream of unknown length.
        /// </summary>
        internal static byte[] BuildWavHeader(int rate, int bits, int channels)
        {
            int blockAlign = channels * ((bits + 7) / 8);
            byte[] h = new byte[WAV_HEADER_LEN];
            using (BinaryWriter w = new BinaryWriter(new MemoryStream(h)))
            {
                w.Write(new[] { (byte)'R', (byte)'I', (byte)'F', (byte)'F' });
                w.Write(uint.MaxValue);                     // RIFF size: open-ended stream
                w.Write(new[] { (byte)'W', (byte)'A', (byte)'V', (byte)'E' });
                w.Write(new[] { (byte)'f', (byte)'m', (byte)'t', (byte)' ' });
                w.Write(16);
                w.Write((short)1);                          // PCM
                w.Write((short)channels);
                w.Write(rate);
                w.Write(rate * blockAlign);
                w.Write((short)blockAlign);
                w.Write((short)bits);
                w.Write(new[] { (byte)'d', (byte)'a', (byte)'t', (byte)'a' });
                w.Write(uint.MaxValue - 36);                // data size: open-ended stream
            }
            return h;
        }

        /// <summary>
        /// 录音写入: appends len bytes of converted sound to the recording of the current capture.
        /// Does nothing when nothing is being recorded. The header that takePcmPacket put into the
        /// first packet is not written as sound.
        /// </summary>
        public void WavFilesWrite(byte[] buf, int len)
        {
            if (buf == null)
                return;
            lock (recLock)
            {
                if (recWriter == null)
                    return;
                int offset = 0;
                if (headerStampedBuf != null && ReferenceEquals(buf, headerStampedBuf))
                {
                    offset = WAV_HEADER_LEN;
                    headerStampedBuf = null;
                }
                if (len > buf.Length)
                    len = buf.Length;
                // Whole sample frames only, so the file stays aligned.
                int count = len - offset;
                count -= count % recWriter.WaveFormat.BlockAlign;
                if (count > 0)
                {
                    recWriter.Write(buf, offset, count);
                }
            }
        }

        private void OpenRecFile(WaveFormat format)
        {
            lock (recLock)
            {
                CloseRecFileLocked();
                try
                {
                    string dir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, REC_DIR_NAME);
                    Directory.CreateDirectory(dir);
                    string name = DateTime.Now.ToString("yyyyMMddHHmmss");
                    string path = Path.Combine(dir, name + ".wav");
                    for (int i = 1; File.Exists(path); i++)
                    {
                        path = Path.Combine(dir, name + "_" + i + ".wav");
                    }
                    recWriter = new WaveFileWriter(path, format);
                    enableRecFlag = true;
                }
                catch (Exception)
                {
                    // Streaming goes on without a recording when the file cannot be created.
                    recWriter = null;
                    enableRecFlag = false;
                }
            }
        }

        private void CloseRecFile()
        {
            lock (recLock)
            {
                CloseRecFileLocked();
            }
        }

        private void CloseRecFileLocked()
        {
            enableRecFlag = false;
            if (recWriter != null)
            {
                try
                {
                    recWriter.Dispose();
                }
                catch (Exception)
                {
                }
                recWriter = null;
            }
        }
        #endregion
    }

    /// <summary>
    /// 音频设备 (an item of CAudioCapRec.CapDevices / RenderDevices).
    /// </summary>
    public class CAudioDevice
    {
        public CAudioDevice(string id, string friendlyName, bool isRender)
        {
            ID = id;
            FriendlyName = friendlyName;
            IsRender = isRender;
        }

        /// <summary>The endpoint id Windows gives the device.</summary>
        public string ID { get; private set; }

        /// <summary>The name Windows shows, e.g. "Speakers (USB Audio Device)".</summary>
        public string FriendlyName { get; private set; }

        /// <summary>True for a playback device (captured by loopback), false for a capture device.</summary>
        public bool IsRender { get; private set; }

        public override string ToString()
        {
            return FriendlyName;
        }
    }

    /// <summary>
    /// The captured sound converted to the task's format (CAudioCapRec.convertedSource): the card's
    /// blocks are buffered (up to 5 s; older sound is dropped when nobody reads), mixed to the
    /// wanted number of channels, resampled (WDL resampler) and encoded as PCM.
    /// </summary>
    public class CConvertedSource
    {
        private readonly BufferedWaveProvider buffered;
        private readonly ISampleProvider samples;
        private readonly int bytesPerSample;
        private float[] floatBuf = new float[0];

        internal CConvertedSource(WaveFormat captureFormat, int sampleRate, int bits, int channels)
        {
            if (sampleRate <= 0)
                throw new ArgumentOutOfRangeException("sampleRate");
            if (channels <= 0)
                throw new ArgumentOutOfRangeException("channels");
            if (bits != 8 && bits != 16 && bits != 24 && bits != 32)
                throw new ArgumentOutOfRangeException("bits");

            buffered = new BufferedWaveProvider(captureFormat.AsStandardWaveFormat());
            buffered.BufferDuration = TimeSpan.FromSeconds(5);
            buffered.DiscardOnBufferOverflow = true;
            buffered.ReadFully = false;

            ISampleProvider sp = buffered.ToSampleProvider();
            if (sp.WaveFormat.Channels != channels)
                sp = new CChannelMapper(sp, channels);
            if (sp.WaveFormat.SampleRate != sampleRate)
                sp = new WdlResamplingSampleProvider(sp, sampleRate);
            samples = sp;
            bytesPerSample = bits / 8;
            WaveFormat = new WaveFormat(sampleRate, bits, channels);
        }

        /// <summary>The output format (PCM).</summary>
        public WaveFormat WaveFormat { get; private set; }

        internal void AddSamples(byte[] buffer, int offset, int count)
        {
            buffered.AddSamples(buffer, offset, count);
        }

        /// <summary>
        /// Reads up to count bytes (whole sample frames) of converted sound; returns the number of
        /// bytes read, 0 when everything captured so far has been read.
        /// </summary>
        public int Read(byte[] buffer, int offset, int count)
        {
            int channels = WaveFormat.Channels;
            int frames = count / (bytesPerSample * channels);
            if (frames <= 0)
                return 0;
            int wanted = frames * channels;
            if (floatBuf.Length < wanted)
                floatBuf = new float[wanted];
            int got = samples.Read(floatBuf, 0, wanted);
            got -= got % channels;
            int p = offset;
            for (int i = 0; i < got; i++)
            {
                float v = floatBuf[i];
                if (v > 1f) v = 1f;
                else if (v < -1f) v = -1f;
                switch (bytesPerSample)
                {
                    case 1:
                        buffer[p++] = (byte)(int)Math.Round(v * 127f + 128f);
                        break;
                    case 2:
                        short s16 = (short)(v * short.MaxValue);
                        buffer[p++] = (byte)s16;
                        buffer[p++] = (byte)(s16 >> 8);
                        break;
                    case 3:
                        int s24 = (int)(v * 8388607f);
                        buffer[p++] = (byte)s24;
                        buffer[p++] = (byte)(s24 >> 8);
                        buffer[p++] = (byte)(s24 >> 16);
                        break;
                    default:
                        int s32 = (int)(v * (double)int.MaxValue);
                        buffer[p++] = (byte)s32;
                        buffer[p++] = (byte)(s32 >> 8);
                        buffer[p++] = (byte)(s32 >> 16);
                        buffer[p++] = (byte)(s32 >> 24);
                        break;
                }
            }
            return p - offset;
        }
    }

    /// <summary>
    /// Changes the number of channels: to mono by averaging all channels, from mono by copying,
    /// otherwise channel n takes source channel n (modulo the source's count).
    /// </summary>
    internal class CChannelMapper : ISampleProvider
    {
        private readonly ISampleProvider source;
        private readonly int inChannels;
        private readonly int outChannels;
        private float[] sourceBuf = new float[0];

        public CChannelMapper(ISampleProvider source, int channels)
        {
            this.source = source;
            inChannels = source.WaveFormat.Channels;
            outChannels = channels;
            WaveFormat = WaveFormat.CreateIeeeFloatWaveFormat(source.WaveFormat.SampleRate, channels);
        }

        public WaveFormat WaveFormat { get; private set; }

        public int Read(float[] buffer, int offset, int count)
        {
            int frames = count / outChannels;
            int need = frames * inChannels;
            if (sourceBuf.Length < need)
                sourceBuf = new float[need];
            int gotFrames = source.Read(sourceBuf, 0, need) / inChannels;
            int p = offset;
            for (int f = 0; f < gotFrames; f++)
            {
                int s = f * inChannels;
                if (outChannels == 1)
                {
                    float sum = 0f;
                    for (int c = 0; c < inChannels; c++)
                        sum += sourceBuf[s + c];
                    buffer[p++] = sum / inChannels;
                }
                else
                {
                    for (int c = 0; c < outChannels; c++)
                        buffer[p++] = sourceBuf[s + (c % inChannels)];
                }
            }
            return gotFrames * outChannels;
        }
    }
}
