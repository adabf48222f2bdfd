using System;
using System.Runtime.CompilerServices;
using NAudio.CoreAudioApi;
using SelmeTro.Media;

namespace SelmeTro
{
    /// <summary>
    /// 声卡电平表: the peak level of a sound device (an item of CAudioCapRec.CapDevices or
    /// RenderDevices), for the level bar of a capture task.
    /// </summary>
    public class AudioMeterModel
    {
        public AudioMeterModel(CAudioDevice device)
        {
            if (device == null)
                throw new ArgumentNullException("device");
            audioMeterInformation = new CAudioMeterInfo(device);
        }

        public CAudioMeterInfo audioMeterInformation { get; private set; }
    }

    /// <summary>
    /// Peak meter of one device (Windows' IAudioMeterInformation, through NAudio). The device is
    /// opened on first use, on the thread that reads the value (the UI thread).
    /// </summary>
    public class CAudioMeterInfo
    {
        private readonly CAudioDevice device;
        private object meter = null;        // NAudio AudioMeterInformation, kept as object so this class loads without the audio API
        private object meterDevice = null;  // the MMDevice that owns it
        private bool failed = false;

        internal CAudioMeterInfo(CAudioDevice device)
        {
            this.device = device;
        }

        /// <summary>
        /// 峰值: the device's current peak level over all channels, 0..100 (the level bar's range).
        /// 0 when the device cannot be read (e.g. it has been unplugged).
        /// </summary>
        public double PeakValue
        {
            get
            {
                if (failed)
                    return 0;
                try
                {
                    return ReadPeak() * 100.0;
                }
                catch (Exception)
                {
                    failed = true;
                    return 0;
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private double ReadPeak()
        {
            if (meter == null)
            {
                MMDevice dev = CAudioCapRec.OpenDevice(device);
                meterDevice = dev;
                meter = dev.AudioMeterInformation;
            }
            double v = ((AudioMeterInformation)meter).MasterPeakValue;
            if (v < 0) v = 0;
            if (v > 1) v = 1;
            return v;
        }
    }
}
