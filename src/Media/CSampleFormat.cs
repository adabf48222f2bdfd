namespace SelmeTro.Media
{
    /// <summary>
    /// 音频采样格式: 采样率, 位深, 通道数, 每包字节数, 录音使能
    /// A new object holds the defaults that a new net-play task or timing program is saved with
    /// (48000 Hz, 16 bit, 2 channels, 1024-byte packets, no recording); NetTaskAdvCfg offers
    /// 8000/16000/48000 Hz, 8/16 bit, 1/2 channels and 320/640/1024-byte packets.
    /// </summary>
    public class CSampleFormat
    {
        public int samplePreSec = 48000;        //采样率 (Hz)
        public int bitSampleDeep = 16;          //采样位深 (bit)
        public int sampleChannel = 2;           //通道数
        public int samplePktLen = 1024;         //每个RTP包的PCM字节数
        public bool enable_rec_flag = false;    //采集时同时录音到WAV文件
    }
}
