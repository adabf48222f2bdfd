using System;

namespace SelmeTro
{
    /// <summary>
    /// RTP负载类型（RTP头第2字节的PT值）。
    /// The same number is copied into the start and switch-tune frames ((byte)audio_type), so the
    /// values are wire values: MP3 and WAV match eServerCmd.PT_TYPE_MP3 / PT_TYPE_WAV, PCMU and
    /// PCMA are the static RTP types of RFC 3551. The VOICE_MAIN_SPEAK_* types mark the streams of
    /// timing tasks (file MP3, file WAV, raw capture); no source in the program fixes their
    /// numbers, so they take the next free numbers of the dynamic range after WAV.
    /// </summary>
    public enum RtpPayloadType
    {
        PCMU                    = 0,
        PCMA                    = 8,
        MP3                     = 101,
        WAV                     = 102,
        VOICE_MAIN_SPEAK_MP3    = 103,
        VOICE_MAIN_SPEAK_WAV    = 104,
        VOICE_MAIN_SPEAK_RAW    = 105,
    }

    /// <summary>
    /// RTP打包：12字节RTP头(RFC 3550, 版本2) + 负载数据。
    /// Header: V=2, P=0, X=0, CC=0, M=0, PT; sequence number (16 bit), timestamp (32 bit) and SSRC
    /// (32 bit), all in network byte order. Each instance is one RTP source with its own SSRC.
    /// </summary>
    public class RtpPacket
    {
        public const int RTP_HEADER_LEN = 12;
        private const byte RTP_VERSION = 2;

        private static readonly Random ssrcRandom = new Random();

        /// <summary>
        /// 同步源标识，每个实例随机生成
        /// </summary>
        public uint Ssrc { get; private set; }

        public RtpPacket()
        {
            byte[] b = new byte[4];
            lock (ssrcRandom)
            {
                ssrcRandom.NextBytes(b);
            }
            Ssrc = (uint)(b[0] | (b[1] << 8) | (b[2] << 16) | (b[3] << 24));
        }

        /// <summary>
        /// 生成一个RTP包
        /// </summary>
        /// <param name="payloadType">负载类型</param>
        /// <param name="sequence">包序号（取低16位）</param>
        /// <param name="timestamp">时间戳</param>
        /// <param name="buffer">负载数据</param>
        /// <param name="length">负载长度，0表示只有头</param>
        /// <returns>新数组，长度为 12 + length</returns>
        public byte[] TakekRtpPacket(RtpPayloadType payloadType, int sequence, int timestamp, byte[] buffer, int length)
        {
            if (length < 0)
            {
                length = 0;
            }
            if (length > 0 && (buffer == null || length > buffer.Length))
            {
                throw new ArgumentOutOfRangeException("length");
            }

            byte[] pkt = new byte[RTP_HEADER_LEN + length];

            pkt[0] = (byte)(RTP_VERSION << 6);                 //V=2 P=0 X=0 CC=0
            pkt[1] = (byte)((int)payloadType & 0x7F);           //M=0 PT
            pkt[2] = (byte)(sequence >> 8);
            pkt[3] = (byte)sequence;
            pkt[4] = (byte)(timestamp >> 24);
            pkt[5] = (byte)(timestamp >> 16);
            pkt[6] = (byte)(timestamp >> 8);
            pkt[7] = (byte)timestamp;
            pkt[8] = (byte)(Ssrc >> 24);
            pkt[9] = (byte)(Ssrc >> 16);
            pkt[10] = (byte)(Ssrc >> 8);
            pkt[11] = (byte)Ssrc;

            if (length > 0)
            {
                Buffer.BlockCopy(buffer, 0, pkt, RTP_HEADER_LEN, length);
            }
            return pkt;
        }
    }
}
