using System.Net;

namespace SelmeTro.TermianlEqtInfo
{
    /// <summary>
    /// 分组/输出列表中的终端信息
    /// Rows of this class are shown in ListViews ({Binding tID}, {Binding tName}, {Binding tIP},
    /// {Binding ZoneSelStatuse}) and the zone selection is changed while shown, so every member is
    /// a property that raises PropertyChanged.
    /// </summary>
    public class CGrpEqtInfo : CNotifyObject
    {
        private int _tID;
        private string _tName;
        private IPAddress _tIP;
        private int _tPort;
        private int _tType;
        private int _ExtType;
        private byte _ZoneSelStatuse;

        /// <summary>
        /// 终端编号
        /// </summary>
        public int tID
        {
            get { return _tID; }
            set { _tID = value; OnPropertyChanged("tID"); }
        }

        /// <summary>
        /// 终端名称
        /// </summary>
        public string tName
        {
            get { return _tName; }
            set { _tName = value; OnPropertyChanged("tName"); }
        }

        /// <summary>
        /// 终端IP地址
        /// </summary>
        public IPAddress tIP
        {
            get { return _tIP; }
            set { _tIP = value; OnPropertyChanged("tIP"); }
        }

        /// <summary>
        /// 终端UDP端口 (int: the XML layer parses it with int.Parse; senders cast it to ushort)
        /// </summary>
        public int tPort
        {
            get { return _tPort; }
            set { _tPort = value; OnPropertyChanged("tPort"); }
        }

        /// <summary>
        /// 终端类型
        /// </summary>
        public int tType
        {
            get { return _tType; }
            set { _tType = value; OnPropertyChanged("tType"); }
        }

        /// <summary>
        /// 终端扩展类型
        /// </summary>
        public int ExtType
        {
            get { return _ExtType; }
            set { _ExtType = value; OnPropertyChanged("ExtType"); }
        }

        /// <summary>
        /// 分区选择状态, one bit per zone (bit 0 = zone 1 ... bit 7 = zone 8)
        /// </summary>
        public byte ZoneSelStatuse
        {
            get { return _ZoneSelStatuse; }
            set { _ZoneSelStatuse = value; OnPropertyChanged("ZoneSelStatuse"); }
        }

        public CGrpEqtInfo()
        {
        }

        /// <summary>
        /// Argument order: id, name, IP, port, type, extended type, zone selection.
        /// </summary>
        public CGrpEqtInfo(int id, string name, IPAddress ip, int port, int type, int extType, byte zoneSel)
        {
            _tID = id;
            _tName = name;
            _tIP = ip;
            _tPort = port;
            _tType = type;
            _ExtType = extType;
            _ZoneSelStatuse = zoneSel;
        }

        /// <summary>
        /// 复制本对象的内容到目标对象 (this is the source, dst receives every member)
        /// </summary>
        /// <param name="dst">目标对象</param>
        public void TerminalEqtInfoCopy(CGrpEqtInfo dst)
        {
            if (dst == null || dst == this)
            {
                return;
            }
            dst.tID = tID;
            dst.tName = tName;
            dst.tIP = tIP;
            dst.tPort = tPort;
            dst.tType = tType;
            dst.ExtType = ExtType;
            dst.ZoneSelStatuse = ZoneSelStatuse;
        }
    }
}
