/*
 * Groups, as plain public fields with no logic, a CTerminalInfo, an index, rates, a name, a byte
 * buffer with its length, counters and an eServerCmd value.
 */
namespace SelmeTro.Other
{
    using System.Diagnostics.Eventing.Reader;

    public class CFilesTransmitPara
    {
        public CTerminalInfo tun;
        public int cur_tun_index;
        public int bit_rate;
        public int play_time;
        public string name;
        public byte[] buffer;
        public int len;
        public byte fileCtn;
        public byte alreadyDwFilesCtn;
        public int pktCtn;
        public byte musicOrPromptFloder;
        public eServerCmd cmdType;
    }
}
