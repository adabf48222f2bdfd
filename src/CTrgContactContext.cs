/*
 * Holds the settings of one trigger input of a terminal as a plain property bag with no logic of
 * its own: each private field has a public property whose setter passes the new value through the
 * inherited SetField. Values describe when the trigger fires (mode bits, delay), what it plays
 * (play mode, volume, tune list, SD-card tune indexes, multicast address) and where the audio goes
 * (output terminals, relay and the eight decoder zone outputs). Nothing here checks ranges or
 * keeps related values consistent, so callers that fill or read it must do so.
 */
using System.Collections.ObjectModel;
using System.Net;
using SelmeTro.TermianlEqtInfo;

namespace SelmeTro
{
    /// <summary>
    /// 触发点（短路输入）配置：触发模式、延时、播放方式、曲目与输出终端；也是 CTerminalInfo.trgCfg 的元素
    /// </summary>
    public class CTrgContactContext : CNotifyObject
    {
        //所属终端MAC
        private string m_strMac;
        /// <summary>
        /// MAC of the terminal that owns this trigger point; together with trgPoint it identifies
        /// the input.
        /// </summary>
        public string strMac { get { return m_strMac; } set { SetField(ref m_strMac, value); } }
        //触发点序号
        private int m_trgPoint;
        public int trgPoint { get { return m_trgPoint; } set { SetField(ref m_trgPoint, value); } }
        //触发模式（位标志）
        private int m_TrgMode;
        /// <summary>
        /// Bit field whose bits are named by eTRGMTypeStatus (enable, business type, open/close
        /// action, momentary/continuous, relay type, bias voltage output); several bits can be set
        /// at once.
        /// </summary>
        public int TrgMode { get { return m_TrgMode; } set { SetField(ref m_TrgMode, value); } }
        //触发延时（秒）
        private int m_DelayTime;
        public int DelayTime { get { return m_DelayTime; } set { SetField(ref m_DelayTime, value); } }
        //延时结束时刻（当天秒数）
        private int m_delayEndTime;
        /// <summary>
        /// Seconds since midnight at which the delay ends, e.g. 08:30:00 gives 8*3600 + 30*60 =
        /// 30600.
        /// </summary>
        public int delayEndTime { get { return m_delayEndTime; } set { SetField(ref m_delayEndTime, value); } }
        //消息类型
        private byte m_MsgType;
        public byte MsgType { get { return m_MsgType; } set { SetField(ref m_MsgType, value); } }
        //播放模式（TrgPlayMode）
        private byte m_PlayMode;
        /// <summary>
        /// Compared with the TrgPlayMode constants 0, 1, 3 and 4; 2 is random play.
        /// </summary>
        public byte PlayMode { get { return m_PlayMode; } set { SetField(ref m_PlayMode, value); } }
        //音量
        private byte m_Vol;
        public byte Vol { get { return m_Vol; } set { SetField(ref m_Vol, value); } }
        //组播地址
        private IPAddress m_GrpIP;
        /// <summary>
        /// Null until assigned, since no default address is set here.
        /// </summary>
        public IPAddress GrpIP { get { return m_GrpIP; } set { SetField(ref m_GrpIP, value); } }
        //组播端口
        private int m_GrpPort;
        public int GrpPort { get { return m_GrpPort; } set { SetField(ref m_GrpPort, value); } }
        //网络音频优先级
        private byte m_NetAudioPri;
        public byte NetAudioPri { get { return m_NetAudioPri; } set { SetField(ref m_NetAudioPri, value); } }
        //继电器输出
        private bool m_RelayOutSt;
        public bool RelayOutSt { get { return m_RelayOutSt; } set { SetField(ref m_RelayOutSt, value); } }
        //解码器8分区输出（位掩码）
        private byte m_decoder8ZoneOutputSt;
        /// <summary>
        /// Bit mask of the eight zone outputs; it and the Zone01OutSt..Zone08OutSt flags below are
        /// separate fields, and setting one does not change the other.
        /// </summary>
        public byte decoder8ZoneOutputSt { get { return m_decoder8ZoneOutputSt; } set { SetField(ref m_decoder8ZoneOutputSt, value); } }
        private bool m_Zone01OutSt;
        public bool Zone01OutSt { get { return m_Zone01OutSt; } set { SetField(ref m_Zone01OutSt, value); } }
        private bool m_Zone02OutSt;
        public bool Zone02OutSt { get { return m_Zone02OutSt; } set { SetField(ref m_Zone02OutSt, value); } }
        private bool m_Zone03OutSt;
        public bool Zone03OutSt { get { return m_Zone03OutSt; } set { SetField(ref m_Zone03OutSt, value); } }
        private bool m_Zone04OutSt;
        public bool Zone04OutSt { get { return m_Zone04OutSt; } set { SetField(ref m_Zone04OutSt, value); } }
        private bool m_Zone05OutSt;
        public bool Zone05OutSt { get { return m_Zone05OutSt; } set { SetField(ref m_Zone05OutSt, value); } }
        private bool m_Zone06OutSt;
        public bool Zone06OutSt { get { return m_Zone06OutSt; } set { SetField(ref m_Zone06OutSt, value); } }
        private bool m_Zone07OutSt;
        public bool Zone07OutSt { get { return m_Zone07OutSt; } set { SetField(ref m_Zone07OutSt, value); } }
        private bool m_Zone08OutSt;
        public bool Zone08OutSt { get { return m_Zone08OutSt; } set { SetField(ref m_Zone08OutSt, value); } }
        //选择的终端数量
        private int m_SelEqtIdQt;
        /// <summary>
        /// Stored count, not computed from EqtIdList.Count, so it can differ from the list unless
        /// whoever fills the list also sets it.
        /// </summary>
        public int SelEqtIdQt { get { return m_SelEqtIdQt; } set { SetField(ref m_SelEqtIdQt, value); } }
        //选择的曲目数量
        private int m_SelTuneIndexQt;
        /// <summary>
        /// Likewise stored separately from TuenIndexList.Count.
        /// </summary>
        public int SelTuneIndexQt { get { return m_SelTuneIndexQt; } set { SetField(ref m_SelTuneIndexQt, value); } }
        //已从配置文件读取曲目与终端列表
        private bool m_alreadyUpFlag;
        public bool alreadyUpFlag { get { return m_alreadyUpFlag; } set { SetField(ref m_alreadyUpFlag, value); } }
        //曲目列表
        private ObservableCollection<CAudioFileInfo> m_TuneList = new ObservableCollection<CAudioFileInfo>();
        /// <summary>
        /// The collections start empty rather than null; assigning a new collection through a
        /// setter swaps the instance, and code still holding the old one keeps seeing the old
        /// contents.
        /// </summary>
        public ObservableCollection<CAudioFileInfo> TuneList { get { return m_TuneList; } set { SetField(ref m_TuneList, value); } }
        //输出终端列表
        private ObservableCollection<CGrpEqtInfo> m_OutTerminalList = new ObservableCollection<CGrpEqtInfo>();
        public ObservableCollection<CGrpEqtInfo> OutTerminalList { get { return m_OutTerminalList; } set { SetField(ref m_OutTerminalList, value); } }
        //输出终端编号
        private ObservableCollection<CEqtIndex> m_EqtIdList = new ObservableCollection<CEqtIndex>();
        public ObservableCollection<CEqtIndex> EqtIdList { get { return m_EqtIdList; } set { SetField(ref m_EqtIdList, value); } }
        //终端SD卡曲目序号
        private ObservableCollection<CIntercomTuneIndex> m_TuenIndexList = new ObservableCollection<CIntercomTuneIndex>();
        public ObservableCollection<CIntercomTuneIndex> TuenIndexList { get { return m_TuenIndexList; } set { SetField(ref m_TuenIndexList, value); } }
    }
}
