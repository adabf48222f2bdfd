using System.Net;

namespace SelmeTro
{
    /// <summary>
    /// 网络播放任务的输出终端
    /// One terminal of a net-play task. The task list shows it as the '/'-joined string
    /// "name/ip/port/id/type/exType/zone", in the same order as the constructor arguments.
    /// </summary>
    public class CNetPlayTerminalList
    {
        public string terminalName;     //终端名称
        public IPAddress ipAdr;         //终端IP地址
        public int port;                //终端端口
        public int eqtNum;              //终端编号
        public int eqtType;             //终端类型
        public int eqtTypeEx;           //终端扩展类型
        public byte selZone;            //分区选择状态

        public CNetPlayTerminalList()
        {
        }

        public CNetPlayTerminalList(string name, IPAddress ip, int port, int num, int type, int typeEx, byte zone)
        {
            this.terminalName = name;
            this.ipAdr = ip;
            this.port = port;
            this.eqtNum = num;
            this.eqtType = type;
            this.eqtTypeEx = typeEx;
            this.selZone = zone;
        }
    }
}
