/*
 * Hold configuration and status for each kind of terminal as bindable property bags, one class per
 * kind, each reached from a terminal record. Every property keeps a private backing field and
 * passes that field by reference to the base class's SetField, so change handling lives in one
 * place and no property ever updates another. Raw device codes sit beside derived display strings,
 * per-zone image lists or per-bit booleans. These are separate fields, so whoever stores a raw
 * value must also fill its derived partners. Collections are created empty with their owner, and
 * only CDecoderCfg runs code in its constructor.
 */
using System.Collections.ObjectModel;
using System.Net;

namespace SelmeTro
{
    /// <summary>
    /// 功放终端参数（CTerminalInfo.ampCfg）
    /// </summary>
    public class CAmpCfg : CNotifyObject
    {
        //功放状态
        private byte m_AmpSt;
        /// <summary>
        /// Raw status code as a byte. StrAmpSt below is an independent field, so setting AmpSt
        /// leaves the display text as it was; a writer must set both.
        /// </summary>
        public byte AmpSt { get { return m_AmpSt; } set { SetField(ref m_AmpSt, value); } }
        //功放状态显示
        private string m_StrAmpSt;
        public string StrAmpSt { get { return m_StrAmpSt; } set { SetField(ref m_StrAmpSt, value); } }
        //电源状态
        private int m_PowerSt;
        /// <summary>
        /// PowerSt is an int. Nothing in this class derives StrAcSt or StrDcSt from it.
        /// </summary>
        public int PowerSt { get { return m_PowerSt; } set { SetField(ref m_PowerSt, value); } }
        //交流电源状态显示
        private string m_StrAcSt;
        public string StrAcSt { get { return m_StrAcSt; } set { SetField(ref m_StrAcSt, value); } }
        //直流电源状态显示
        private string m_StrDcSt;
        public string StrDcSt { get { return m_StrDcSt; } set { SetField(ref m_StrDcSt, value); } }
        //分区状态
        private int m_ZoneSt;
        /// <summary>
        /// Zone state is one int with a single display string here. CDecoderCfg instead keeps two
        /// bits per zone and one image per zone.
        /// </summary>
        public int ZoneSt { get { return m_ZoneSt; } set { SetField(ref m_ZoneSt, value); } }
        //分区状态显示
        private string m_StrZoneSt;
        public string StrZoneSt { get { return m_StrZoneSt; } set { SetField(ref m_StrZoneSt, value); } }
        //功放温度
        private sbyte m_Amp_temp;
        /// <summary>
        /// sbyte, so the stored value spans -128..127. A raw wire byte must be cast, which turns
        /// 0xFF into -1.
        /// </summary>
        public sbyte Amp_temp { get { return m_Amp_temp; } set { SetField(ref m_Amp_temp, value); } }
        //功放功率
        private ushort m_Amp_power;
        /// <summary>
        /// ushort, so 0..65535.
        /// </summary>
        public ushort Amp_power { get { return m_Amp_power; } set { SetField(ref m_Amp_power, value); } }
        //网络音源低音
        private byte m_Bass_nvol;
        /// <summary>
        /// Bass_nvol is the only unsigned level in this class; the other nine bass and treble
        /// levels are sbyte. A writer must convert with the matching type.
        /// </summary>
        public byte Bass_nvol { get { return m_Bass_nvol; } set { SetField(ref m_Bass_nvol, value); } }
        //面板话筒低音
        private sbyte m_Bass_pmvol;
        public sbyte Bass_pmvol { get { return m_Bass_pmvol; } set { SetField(ref m_Bass_pmvol, value); } }
        //背景话筒低音
        private sbyte m_Bass_bmvol;
        public sbyte Bass_bmvol { get { return m_Bass_bmvol; } set { SetField(ref m_Bass_bmvol, value); } }
        //线路1低音
        private sbyte m_Bass_l1vol;
        public sbyte Bass_l1vol { get { return m_Bass_l1vol; } set { SetField(ref m_Bass_l1vol, value); } }
        //线路2低音
        private sbyte m_Bass_l2vol;
        public sbyte Bass_l2vol { get { return m_Bass_l2vol; } set { SetField(ref m_Bass_l2vol, value); } }
        //网络音源高音
        private sbyte m_Treb_nvol;
        public sbyte Treb_nvol { get { return m_Treb_nvol; } set { SetField(ref m_Treb_nvol, value); } }
        private sbyte m_Treb_pmvol;
        public sbyte Treb_pmvol { get { return m_Treb_pmvol; } set { SetField(ref m_Treb_pmvol, value); } }
        private sbyte m_Treb_bmvol;
        public sbyte Treb_bmvol { get { return m_Treb_bmvol; } set { SetField(ref m_Treb_bmvol, value); } }
        private sbyte m_Treb_l1vol;
        public sbyte Treb_l1vol { get { return m_Treb_l1vol; } set { SetField(ref m_Treb_l1vol, value); } }
        private sbyte m_Treb_l2vol;
        public sbyte Treb_l2vol { get { return m_Treb_l2vol; } set { SetField(ref m_Treb_l2vol, value); } }
        //无音频延时
        private byte m_CfgNoneAudioDelayPM;
        /// <summary>
        /// One delay per local source. The suffixes PM, BM, L1 and L2 are the same four used by the
        /// bass, treble and priority groups.
        /// </summary>
        public byte CfgNoneAudioDelayPM { get { return m_CfgNoneAudioDelayPM; } set { SetField(ref m_CfgNoneAudioDelayPM, value); } }
        private byte m_CfgNoneAudioDelayBM;
        public byte CfgNoneAudioDelayBM { get { return m_CfgNoneAudioDelayBM; } set { SetField(ref m_CfgNoneAudioDelayBM, value); } }
        private byte m_CfgNoneAudioDelayL1;
        public byte CfgNoneAudioDelayL1 { get { return m_CfgNoneAudioDelayL1; } set { SetField(ref m_CfgNoneAudioDelayL1, value); } }
        private byte m_CfgNoneAudioDelayL2;
        public byte CfgNoneAudioDelayL2 { get { return m_CfgNoneAudioDelayL2; } set { SetField(ref m_CfgNoneAudioDelayL2, value); } }
        //音源优先级
        private byte m_CfgPMicPri;
        /// <summary>
        /// Priorities for the same four sources, held as raw bytes; the setter accepts any value
        /// from 0 to 255.
        /// </summary>
        public byte CfgPMicPri { get { return m_CfgPMicPri; } set { SetField(ref m_CfgPMicPri, value); } }
        private byte m_CfgBMicPri;
        public byte CfgBMicPri { get { return m_CfgBMicPri; } set { SetField(ref m_CfgBMicPri, value); } }
        private byte m_CfgBLine01Pri;
        public byte CfgBLine01Pri { get { return m_CfgBLine01Pri; } set { SetField(ref m_CfgBLine01Pri, value); } }
        private byte m_CfgBLine02Pri;
        public byte CfgBLine02Pri { get { return m_CfgBLine02Pri; } set { SetField(ref m_CfgBLine02Pri, value); } }
        //网络与本地优先级
        private byte m_CfgNetLocalPriCtl;
        /// <summary>
        /// Raw byte with no range applied in this class.
        /// </summary>
        public byte CfgNetLocalPriCtl { get { return m_CfgNetLocalPriCtl; } set { SetField(ref m_CfgNetLocalPriCtl, value); } }
        //分区检测误差范围
        private byte m_CfgZonErrorRange;
        public byte CfgZonErrorRange { get { return m_CfgZonErrorRange; } set { SetField(ref m_CfgZonErrorRange, value); } }
        //功放检测使能
        private bool m_bCfgAmpDetEnable;
        /// <summary>
        /// Both detection switches are plain bools with no mask beside them. CDecoderCfg keeps a
        /// byte mask plus per-bit bools instead.
        /// </summary>
        public bool bCfgAmpDetEnable { get { return m_bCfgAmpDetEnable; } set { SetField(ref m_bCfgAmpDetEnable, value); } }
        //分区检测使能
        private bool m_bCfgZoneDetEnable;
        public bool bCfgZoneDetEnable { get { return m_bCfgZoneDetEnable; } set { SetField(ref m_bCfgZoneDetEnable, value); } }
    }

    /// <summary>
    /// 集成音响参数（CTerminalInfo.smaCfg）
    /// </summary>
    public class CSmaCfg : CNotifyObject
    {
        //低音
        private byte m_Bass_vol;
        /// <summary>
        /// Bass is unsigned and treble signed, the same split used by the other audio classes in
        /// this file.
        /// </summary>
        public byte Bass_vol { get { return m_Bass_vol; } set { SetField(ref m_Bass_vol, value); } }
        //高音
        private sbyte m_Treb_vol;
        public sbyte Treb_vol { get { return m_Treb_vol; } set { SetField(ref m_Treb_vol, value); } }
        //监听配置
        private byte m_MonitrolCfg;
        /// <summary>
        /// The monitoring setting and the monitored terminal id are stored separately.
        /// CDecoderCfg's matching pair is filled by the decoder parser, which reads the id from two
        /// bytes, low byte first.
        /// </summary>
        public byte MonitrolCfg { get { return m_MonitrolCfg; } set { SetField(ref m_MonitrolCfg, value); } }
        //监听的源终端编号
        private int m_SrcMonitrolEqtId;
        public int SrcMonitrolEqtId { get { return m_SrcMonitrolEqtId; } set { SetField(ref m_SrcMonitrolEqtId, value); } }
    }

    /// <summary>
    /// 壁挂音箱参数（CTerminalInfo.wallCfg）
    /// </summary>
    public class CWallCfg : CNotifyObject
    {
        //网络音源低音
        private byte m_Bass_nvol;
        /// <summary>
        /// The suffixes n, m, l and b repeat across bass and treble. Only Bass_nvol is unsigned.
        /// </summary>
        public byte Bass_nvol { get { return m_Bass_nvol; } set { SetField(ref m_Bass_nvol, value); } }
        //话筒低音
        private sbyte m_Bass_mvol;
        public sbyte Bass_mvol { get { return m_Bass_mvol; } set { SetField(ref m_Bass_mvol, value); } }
        //线路低音
        private sbyte m_Bass_lvol;
        public sbyte Bass_lvol { get { return m_Bass_lvol; } set { SetField(ref m_Bass_lvol, value); } }
        //蓝牙低音
        private sbyte m_Bass_bvol;
        public sbyte Bass_bvol { get { return m_Bass_bvol; } set { SetField(ref m_Bass_bvol, value); } }
        //网络音源高音
        private sbyte m_Treb_nvol;
        public sbyte Treb_nvol { get { return m_Treb_nvol; } set { SetField(ref m_Treb_nvol, value); } }
        private sbyte m_Treb_mvol;
        public sbyte Treb_mvol { get { return m_Treb_mvol; } set { SetField(ref m_Treb_mvol, value); } }
        private sbyte m_Treb_lvol;
        public sbyte Treb_lvol { get { return m_Treb_lvol; } set { SetField(ref m_Treb_lvol, value); } }
        private sbyte m_Treb_bvol;
        public sbyte Treb_bvol { get { return m_Treb_bvol; } set { SetField(ref m_Treb_bvol, value); } }
        //无音频延时
        private byte m_Mic_delay;
        /// <summary>
        /// Delays and the priorities below exist only for the m, l and b sources (Mic, Line, Bule);
        /// the network source has neither.
        /// </summary>
        public byte Mic_delay { get { return m_Mic_delay; } set { SetField(ref m_Mic_delay, value); } }
        private byte m_Line_delay;
        public byte Line_delay { get { return m_Line_delay; } set { SetField(ref m_Line_delay, value); } }
        private byte m_Bule_delay;
        public byte Bule_delay { get { return m_Bule_delay; } set { SetField(ref m_Bule_delay, value); } }
        //音源优先级
        private byte m_MicPri;
        public byte MicPri { get { return m_MicPri; } set { SetField(ref m_MicPri, value); } }
        private byte m_LinePri;
        public byte LinePri { get { return m_LinePri; } set { SetField(ref m_LinePri, value); } }
        private byte m_BulePri;
        public byte BulePri { get { return m_BulePri; } set { SetField(ref m_BulePri, value); } }
        //网络与本地优先级
        private byte m_CfgNetLoaclPri;
        /// <summary>
        /// Raw byte with no range applied here. The decoder parser resets CDecoderCfg's similar
        /// CfgNetLocalPriCtl to 0 when it is above 1.
        /// </summary>
        public byte CfgNetLoaclPri { get { return m_CfgNetLoaclPri; } set { SetField(ref m_CfgNetLoaclPri, value); } }
    }

    /// <summary>
    /// 话放参数：远程话放（CTerminalInfo.rmMic），对讲话放在此基础上加终端管理
    /// </summary>
    public class CMicCfg : CNotifyObject
    {
        //提示音配置
        private byte m_PromptCfg;
        /// <summary>
        /// Raw prompt setting. The bools that follow are separate state flags, each set on its own;
        /// this class does not stop several being true at once.
        /// </summary>
        public byte PromptCfg { get { return m_PromptCfg; } set { SetField(ref m_PromptCfg, value); } }
        //状态：寻呼提示
        private bool m_PagingPromptPush;
        /// <summary>
        /// Push and pickup prompt flags are independent bools.
        /// </summary>
        public bool PagingPromptPush { get { return m_PagingPromptPush; } set { SetField(ref m_PagingPromptPush, value); } }
        private bool m_PagingPromptPickup;
        public bool PagingPromptPickup { get { return m_PagingPromptPickup; } set { SetField(ref m_PagingPromptPickup, value); } }
        //状态：呼叫中
        private bool m_Calling;
        public bool Calling { get { return m_Calling; } set { SetField(ref m_Calling, value); } }
        //状态：被呼叫
        private bool m_Called;
        public bool Called { get { return m_Called; } set { SetField(ref m_Called, value); } }
        //状态：呼叫无应答
        private bool m_CallNotAck;
        public bool CallNotAck { get { return m_CallNotAck; } set { SetField(ref m_CallNotAck, value); } }
        //状态：对方忙
        private bool m_CallBusy;
        public bool CallBusy { get { return m_CallBusy; } set { SetField(ref m_CallBusy, value); } }
        //状态：呼叫取消
        private bool m_CallingCanel;
        public bool CallingCanel { get { return m_CallingCanel; } set { SetField(ref m_CallingCanel, value); } }
        //低音
        private byte m_Bass_vol;
        public byte Bass_vol { get { return m_Bass_vol; } set { SetField(ref m_Bass_vol, value); } }
        //高音
        private sbyte m_Treb_vol;
        public sbyte Treb_vol { get { return m_Treb_vol; } set { SetField(ref m_Treb_vol, value); } }
        //呼叫/寻呼话筒音量
        private byte m_CallOrPagingMicVolume;
        /// <summary>
        /// Volumes and gains in this class are bytes, 0..255, with no clamping.
        /// </summary>
        public byte CallOrPagingMicVolume { get { return m_CallOrPagingMicVolume; } set { SetField(ref m_CallOrPagingMicVolume, value); } }
        //通话扬声器音量
        private byte m_CallSpVolume;
        public byte CallSpVolume { get { return m_CallSpVolume; } set { SetField(ref m_CallSpVolume, value); } }
        //功能键
        private ObservableCollection<CSystCfgFn> m_fnKey = new ObservableCollection<CSystCfgFn>();
        /// <summary>
        /// Created empty with the object, so it is non-null unless a caller assigns null. Assigning
        /// a new collection replaces the instance, and code still holding the old reference keeps
        /// seeing the old items.
        /// </summary>
        public ObservableCollection<CSystCfgFn> fnKey { get { return m_fnKey; } set { SetField(ref m_fnKey, value); } }
        //话筒分组
        private ObservableCollection<CSystCfgMicGrp> m_micGrp = new ObservableCollection<CSystCfgMicGrp>();
        /// <summary>
        /// Same lifetime rules as fnKey.
        /// </summary>
        public ObservableCollection<CSystCfgMicGrp> micGrp { get { return m_micGrp; } set { SetField(ref m_micGrp, value); } }
    }

    /// <summary>
    /// 对讲话放参数（CTerminalInfo.internetMic）
    /// </summary>
    public class CInternetMicCfg : CMicCfg
    {
        //管理的终端
        private CMicTmnMager m_micTmnMager = new CMicTmnMager();
        /// <summary>
        /// Adds the managed-terminal record to every inherited CMicCfg property. It is created
        /// eagerly, so micTmnMager.tmnMager can be used on a new object without a null check.
        /// </summary>
        public CMicTmnMager micTmnMager { get { return m_micTmnMager; } set { SetField(ref m_micTmnMager, value); } }
    }

    /// <summary>
    /// 对讲话放管理的终端（CTerminalInfo.internetMic.micTmnMager）
    /// </summary>
    public class CMicTmnMager : CNotifyObject
    {
        //组号
        private int m_EqtGrpNum;
        /// <summary>
        /// The group number is stored beside the list; nothing here keeps the two consistent.
        /// </summary>
        public int EqtGrpNum { get { return m_EqtGrpNum; } set { SetField(ref m_EqtGrpNum, value); } }
        //终端列表
        private ObservableCollection<CEqtIndex> m_tmnMager = new ObservableCollection<CEqtIndex>();
        /// <summary>
        /// Starts empty and is replaced only through the setter.
        /// </summary>
        public ObservableCollection<CEqtIndex> tmnMager { get { return m_tmnMager; } set { SetField(ref m_tmnMager, value); } }
    }

    /// <summary>
    /// 话放面板参数（CTerminalInfo.panelCfg）
    /// </summary>
    public class CPanelCfg : CNotifyObject
    {
        //低音
        private byte m_Bass_vol;
        public byte Bass_vol { get { return m_Bass_vol; } set { SetField(ref m_Bass_vol, value); } }
        //高音
        private sbyte m_Treb_vol;
        public sbyte Treb_vol { get { return m_Treb_vol; } set { SetField(ref m_Treb_vol, value); } }
        //呼叫/寻呼话筒增益
        private byte m_CallPagingOrMicGain;
        /// <summary>
        /// Byte gains, 0..255.
        /// </summary>
        public byte CallPagingOrMicGain { get { return m_CallPagingOrMicGain; } set { SetField(ref m_CallPagingOrMicGain, value); } }
        //通话扬声器增益
        private byte m_CallSpGain;
        public byte CallSpGain { get { return m_CallSpGain; } set { SetField(ref m_CallSpGain, value); } }
        //RTP组播地址
        private IPAddress m_RtpIp;
        /// <summary>
        /// Holds a reference that is null until assigned. The parsers in this program compare such
        /// address fields with null before calling ToString on them.
        /// </summary>
        public IPAddress RtpIp { get { return m_RtpIp; } set { SetField(ref m_RtpIp, value); } }
        //RTP端口
        private int m_RtpPort;
        /// <summary>
        /// Stored as an int, although a port fits in 0..65535.
        /// </summary>
        public int RtpPort { get { return m_RtpPort; } set { SetField(ref m_RtpPort, value); } }
        //紧急键目标终端
        private int m_EmcDestEqtId;
        /// <summary>
        /// Target ids are stored as ints; the class does not check that they exist.
        /// </summary>
        public int EmcDestEqtId { get { return m_EmcDestEqtId; } set { SetField(ref m_EmcDestEqtId, value); } }
        //业务键目标终端
        private int m_BusinessDestEqtId;
        public int BusinessDestEqtId { get { return m_BusinessDestEqtId; } set { SetField(ref m_BusinessDestEqtId, value); } }
        //自定义键工作模式
        private byte m_CustomKeyWorkMode;
        /// <summary>
        /// Raw mode byte, stored unchanged.
        /// </summary>
        public byte CustomKeyWorkMode { get { return m_CustomKeyWorkMode; } set { SetField(ref m_CustomKeyWorkMode, value); } }
    }

    /// <summary>
    /// 火灾接口参数（CTerminalInfo.faCfg）
    /// </summary>
    public class CFaCfg : CNotifyObject
    {
        //火灾接口状态
        private int m_fireInterfaceSt;
        /// <summary>
        /// Raw interface state as an int.
        /// </summary>
        public int fireInterfaceSt { get { return m_fireInterfaceSt; } set { SetField(ref m_fireInterfaceSt, value); } }
        //通道数量
        private byte m_fireChCtn;
        /// <summary>
        /// The channel count and the image list below are independent. The list starts empty and is
        /// not resized when fireChCtn changes.
        /// </summary>
        public byte fireChCtn { get { return m_fireChCtn; } set { SetField(ref m_fireChCtn, value); } }
        //各通道状态图片
        private ObservableCollection<CImgPatch> m_strFireChSt = new ObservableCollection<CImgPatch>();
        public ObservableCollection<CImgPatch> strFireChSt { get { return m_strFireChSt; } set { SetField(ref m_strFireChSt, value); } }
    }

    /// <summary>
    /// 编码器参数（CTerminalInfo.encodeCfg）
    /// </summary>
    public class CEncodeCfg : CNotifyObject
    {
        //采集工作模式（AudioEncoderControlMode）
        private byte m_SamplingWorkMode;
        public byte SamplingWorkMode { get { return m_SamplingWorkMode; } set { SetField(ref m_SamplingWorkMode, value); } }
        //自动模式无信号延时
        private byte m_AtoNoSignalDelay;
        /// <summary>
        /// The encoder parser keeps this within 3..20. A reported 1 is stored and then raised to 3;
        /// a reported 30 is lowered to 20.
        /// </summary>
        public byte AtoNoSignalDelay { get { return m_AtoNoSignalDelay; } set { SetField(ref m_AtoNoSignalDelay, value); } }
        //定时执行方式
        private byte m_TimingExeMode;
        public byte TimingExeMode { get { return m_TimingExeMode; } set { SetField(ref m_TimingExeMode, value); } }
        //星期选择（位掩码）
        private byte m_WeekSel;
        public byte WeekSel { get { return m_WeekSel; } set { SetField(ref m_WeekSel, value); } }
        //定时开始时间
        private byte m_StartHour;
        /// <summary>
        /// Start hour, minute and second arrive as separate bytes. The parser caps the hour at 23
        /// and the minute and second at 59, then rebuilds StrStrupTime from them.
        /// </summary>
        public byte StartHour { get { return m_StartHour; } set { SetField(ref m_StartHour, value); } }
        private byte m_StartMinute;
        public byte StartMinute { get { return m_StartMinute; } set { SetField(ref m_StartMinute, value); } }
        private byte m_StartSecond;
        public byte StartSecond { get { return m_StartSecond; } set { SetField(ref m_StartSecond, value); } }
        //定时结束时间
        private byte m_EndHour;
        /// <summary>
        /// End time parts get the same caps and feed StrStopTime.
        /// </summary>
        public byte EndHour { get { return m_EndHour; } set { SetField(ref m_EndHour, value); } }
        private byte m_EndMinute;
        public byte EndMinute { get { return m_EndMinute; } set { SetField(ref m_EndMinute, value); } }
        private byte m_EndSecond;
        public byte EndSecond { get { return m_EndSecond; } set { SetField(ref m_EndSecond, value); } }
        //开始时间显示
        private string m_StrStrupTime;
        /// <summary>
        /// Zero-padded HH:MM:SS text built by the parser from the three start fields; for example
        /// 7, 5 and 0 give 07:05:00. It is not recomputed when those fields are set any other way.
        /// </summary>
        public string StrStrupTime { get { return m_StrStrupTime; } set { SetField(ref m_StrStrupTime, value); } }
        //结束时间显示
        private string m_StrStopTime;
        /// <summary>
        /// Built the same way from EndHour, EndMinute and EndSecond.
        /// </summary>
        public string StrStopTime { get { return m_StrStopTime; } set { SetField(ref m_StrStopTime, value); } }
        //RTP组播地址
        private IPAddress m_RtpIp;
        /// <summary>
        /// Null on a new object. The parser builds a dotted address from four bytes and parses it
        /// only when this is null or its text differs.
        /// </summary>
        public IPAddress RtpIp { get { return m_RtpIp; } set { SetField(ref m_RtpIp, value); } }
        //RTP端口
        private int m_RtpPort;
        /// <summary>
        /// Stored as an int, but the parser only stores a two-byte little-endian value, 0..65535.
        /// Bytes 0x90 0x1F give 8080.
        /// </summary>
        public int RtpPort { get { return m_RtpPort; } set { SetField(ref m_RtpPort, value); } }
        //采样率
        private byte m_SamplingRate;
        public byte SamplingRate { get { return m_SamplingRate; } set { SetField(ref m_SamplingRate, value); } }
        //采样增益
        private byte m_SamplingGain;
        /// <summary>
        /// The parser never stores 0 here; a reported 0 becomes 1.
        /// </summary>
        public byte SamplingGain { get { return m_SamplingGain; } set { SetField(ref m_SamplingGain, value); } }
        //编码格式
        private byte m_EncodeFormat;
        public byte EncodeFormat { get { return m_EncodeFormat; } set { SetField(ref m_EncodeFormat, value); } }
        //输出音量
        private byte m_OutVol;
        public byte OutVol { get { return m_OutVol; } set { SetField(ref m_OutVol, value); } }
        //输出到所有终端
        private bool m_SelAllEqtFlag;
        /// <summary>
        /// True for any nonzero byte. The parser rebuilds GrpEqtIdList whatever this flag says.
        /// </summary>
        public bool SelAllEqtFlag { get { return m_SelAllEqtFlag; } set { SetField(ref m_SelAllEqtFlag, value); } }
        //本地监听
        private bool m_LocalMointor;
        /// <summary>
        /// True for any nonzero byte.
        /// </summary>
        public bool LocalMointor { get { return m_LocalMointor; } set { SetField(ref m_LocalMointor, value); } }
        //输出终端
        private ObservableCollection<CEqtIndex> m_GrpEqtIdList = new ObservableCollection<CEqtIndex>();
        /// <summary>
        /// Cleared and refilled in place by the parser on each report carrying its section. The
        /// collection instance stays the same, so existing references see the new items.
        /// </summary>
        public ObservableCollection<CEqtIndex> GrpEqtIdList { get { return m_GrpEqtIdList; } set { SetField(ref m_GrpEqtIdList, value); } }
    }

    /// <summary>
    /// 解码器参数（CTerminalInfo.decoderCfg）
    /// </summary>
    public class CDecoderCfg : CNotifyObject
    {
        /// <summary>
        /// Number of zones whose state a decoder reports (8 zones, 2 bits each in ZoneSt).
        /// </summary>
        public const int ZONE_CTN = 8;              //分区数量

        /// <summary>
        /// strZoneSt is created here rather than at its declaration so the list can be pre-filled
        /// with ZONE_CTN entries. The parser indexes it 0..7, so all eight entries must already
        /// exist.
        /// </summary>
        public CDecoderCfg()
        {
            // ZoneSt starts at 0 (all zones normal); the pictures start the same, and a status
            // report only rewrites them when ZoneSt changes.
            m_strZoneSt = new ObservableCollection<CImgPatch>();
            for (int i = 0; i < ZONE_CTN; i++)
            {
                // Each zone gets its own CImgPatch, so the parser can change one zone's path
                // without touching the others.
                CImgPatch img = new CImgPatch();
                img.StrImgPath = global::SelmeTro.Properties.Settings.Default.strZoneNormal;
                m_strZoneSt.Add(img);
            }
        }

        //功放状态
        private int m_AmpSt;
        /// <summary>
        /// Raw amplifier bits. The parser maps bit 0 to StrHostAmpSt and bit 1 to StrSpareAmpSt: a
        /// set bit selects the strAmpStF setting and a clear bit strAmpStNormal. For example, 0x02
        /// gives host normal and spare strAmpStF.
        /// </summary>
        public int AmpSt { get { return m_AmpSt; } set { SetField(ref m_AmpSt, value); } }
        //主功放状态显示
        private string m_StrHostAmpSt;
        public string StrHostAmpSt { get { return m_StrHostAmpSt; } set { SetField(ref m_StrHostAmpSt, value); } }
        //备用功放状态显示
        private string m_StrSpareAmpSt;
        public string StrSpareAmpSt { get { return m_StrSpareAmpSt; } set { SetField(ref m_StrSpareAmpSt, value); } }
        //电源状态
        private int m_PowerSt;
        /// <summary>
        /// Power bits read the opposite way. Bit 0 set selects strAcPowerNormal and clear selects
        /// strAcPowerError. Bit 1 set selects strDcPowerOk and clear selects strDcPowerN.
        /// </summary>
        public int PowerSt { get { return m_PowerSt; } set { SetField(ref m_PowerSt, value); } }
        //电源状态显示
        private string m_StrAcPowerSt;
        public string StrAcPowerSt { get { return m_StrAcPowerSt; } set { SetField(ref m_StrAcPowerSt, value); } }
        //直流电源状态显示
        private string m_StrDcPowerSt;
        public string StrDcPowerSt { get { return m_StrDcPowerSt; } set { SetField(ref m_StrDcPowerSt, value); } }
        //分区状态，每区2位
        private ushort m_ZoneSt;
        /// <summary>
        /// Zone i uses bits 2i and 2i+1, so eight zones fill all 16 bits. A value of 2 shows
        /// strZoneOpen, 1 shows strZoneShort, and 0 or 3 show strZoneNormal. For example, 0x0009
        /// marks the first zone short and the second open.
        /// </summary>
        public ushort ZoneSt { get { return m_ZoneSt; } set { SetField(ref m_ZoneSt, value); } }
        //各分区状态图片
        private ObservableCollection<CImgPatch> m_strZoneSt;
        /// <summary>
        /// Index i matches zone i in ZoneSt. The parser rewrites only StrImgPath on the existing
        /// entries, and only when the path differs.
        /// </summary>
        public ObservableCollection<CImgPatch> strZoneSt { get { return m_strZoneSt; } set { SetField(ref m_strZoneSt, value); } }
        //网络音源低音
        private byte m_Bass_nvol;
        /// <summary>
        /// Bass_nvol is unsigned, while the five other levels in this group are sbyte. The parser
        /// casts wire bytes for those five, so 0xFE is stored as -2.
        /// </summary>
        public byte Bass_nvol { get { return m_Bass_nvol; } set { SetField(ref m_Bass_nvol, value); } }
        //话筒低音
        private sbyte m_Bass_mvol;
        public sbyte Bass_mvol { get { return m_Bass_mvol; } set { SetField(ref m_Bass_mvol, value); } }
        //线路低音
        private sbyte m_Bass_lvol;
        public sbyte Bass_lvol { get { return m_Bass_lvol; } set { SetField(ref m_Bass_lvol, value); } }
        //网络音源高音
        private sbyte m_Treb_nvol;
        public sbyte Treb_nvol { get { return m_Treb_nvol; } set { SetField(ref m_Treb_nvol, value); } }
        private sbyte m_Treb_mvol;
        public sbyte Treb_mvol { get { return m_Treb_mvol; } set { SetField(ref m_Treb_mvol, value); } }
        private sbyte m_Treb_lvol;
        public sbyte Treb_lvol { get { return m_Treb_lvol; } set { SetField(ref m_Treb_lvol, value); } }
        //通话增益
        private byte m_CallGain;
        public byte CallGain { get { return m_CallGain; } set { SetField(ref m_CallGain, value); } }
        //通话扬声器增益
        private byte m_CallSpGain;
        public byte CallSpGain { get { return m_CallSpGain; } set { SetField(ref m_CallSpGain, value); } }
        //功放检测配置（位标志）
        private byte m_CfgAmpDet;
        /// <summary>
        /// Raw mask. When it changes, the parser sets CfgHostAmpDet from bit 0 and CfgSpareAmpDet
        /// from bit 1. The bools are never written back into the mask here.
        /// </summary>
        public byte CfgAmpDet { get { return m_CfgAmpDet; } set { SetField(ref m_CfgAmpDet, value); } }
        //主功放检测
        private bool m_CfgHostAmpDet;
        public bool CfgHostAmpDet { get { return m_CfgHostAmpDet; } set { SetField(ref m_CfgHostAmpDet, value); } }
        //备用功放
        private bool m_CfgSpareAmp;
        /// <summary>
        /// Filled from its own wire byte, true for any nonzero value, and not from CfgAmpDet.
        /// </summary>
        public bool CfgSpareAmp { get { return m_CfgSpareAmp; } set { SetField(ref m_CfgSpareAmp, value); } }
        //备用功放检测
        private bool m_CfgSpareAmpDet;
        public bool CfgSpareAmpDet { get { return m_CfgSpareAmpDet; } set { SetField(ref m_CfgSpareAmpDet, value); } }
        //阻抗误差
        private byte m_CfgImpError;
        /// <summary>
        /// The parser caps this at 5.
        /// </summary>
        public byte CfgImpError { get { return m_CfgImpError; } set { SetField(ref m_CfgImpError, value); } }
        //网络与本地优先级
        private byte m_CfgNetLocalPriCtl;
        /// <summary>
        /// The parser resets any value above 1 to 0, so reports only ever leave 0 or 1 here.
        /// </summary>
        public byte CfgNetLocalPriCtl { get { return m_CfgNetLocalPriCtl; } set { SetField(ref m_CfgNetLocalPriCtl, value); } }
        //分区配置（位掩码）
        private byte m_CfgZone;
        /// <summary>
        /// Bit 0 feeds Zone01Cfg and so on up to bit 7 for Zone08Cfg. The parser resets all eight
        /// bools whenever this mask changes; for example, 0x05 turns on zones 01 and 03 only.
        /// </summary>
        public byte CfgZone { get { return m_CfgZone; } set { SetField(ref m_CfgZone, value); } }
        private bool m_Zone01Cfg;
        public bool Zone01Cfg { get { return m_Zone01Cfg; } set { SetField(ref m_Zone01Cfg, value); } }
        private bool m_Zone02Cfg;
        public bool Zone02Cfg { get { return m_Zone02Cfg; } set { SetField(ref m_Zone02Cfg, value); } }
        private bool m_Zone03Cfg;
        public bool Zone03Cfg { get { return m_Zone03Cfg; } set { SetField(ref m_Zone03Cfg, value); } }
        private bool m_Zone04Cfg;
        public bool Zone04Cfg { get { return m_Zone04Cfg; } set { SetField(ref m_Zone04Cfg, value); } }
        private bool m_Zone05Cfg;
        public bool Zone05Cfg { get { return m_Zone05Cfg; } set { SetField(ref m_Zone05Cfg, value); } }
        private bool m_Zone06Cfg;
        public bool Zone06Cfg { get { return m_Zone06Cfg; } set { SetField(ref m_Zone06Cfg, value); } }
        private bool m_Zone07Cfg;
        public bool Zone07Cfg { get { return m_Zone07Cfg; } set { SetField(ref m_Zone07Cfg, value); } }
        private bool m_Zone08Cfg;
        public bool Zone08Cfg { get { return m_Zone08Cfg; } set { SetField(ref m_Zone08Cfg, value); } }
        //分区检测开关（位掩码）
        private byte m_CfgZoneDetSw;
        /// <summary>
        /// Same bit layout as CfgZone, feeding Zone01DetCtl through Zone08DetCtl.
        /// </summary>
        public byte CfgZoneDetSw { get { return m_CfgZoneDetSw; } set { SetField(ref m_CfgZoneDetSw, value); } }
        private bool m_Zone01DetCtl;
        public bool Zone01DetCtl { get { return m_Zone01DetCtl; } set { SetField(ref m_Zone01DetCtl, value); } }
        private bool m_Zone02DetCtl;
        public bool Zone02DetCtl { get { return m_Zone02DetCtl; } set { SetField(ref m_Zone02DetCtl, value); } }
        private bool m_Zone03DetCtl;
        public bool Zone03DetCtl { get { return m_Zone03DetCtl; } set { SetField(ref m_Zone03DetCtl, value); } }
        private bool m_Zone04DetCtl;
        public bool Zone04DetCtl { get { return m_Zone04DetCtl; } set { SetField(ref m_Zone04DetCtl, value); } }
        private bool m_Zone05DetCtl;
        public bool Zone05DetCtl { get { return m_Zone05DetCtl; } set { SetField(ref m_Zone05DetCtl, value); } }
        private bool m_Zone06DetCtl;
        public bool Zone06DetCtl { get { return m_Zone06DetCtl; } set { SetField(ref m_Zone06DetCtl, value); } }
        private bool m_Zone07DetCtl;
        public bool Zone07DetCtl { get { return m_Zone07DetCtl; } set { SetField(ref m_Zone07DetCtl, value); } }
        private bool m_Zone08DetCtl;
        public bool Zone08DetCtl { get { return m_Zone08DetCtl; } set { SetField(ref m_Zone08DetCtl, value); } }
        //分区继电器输出（位掩码）
        private byte m_ZoneRelayOutput;
        /// <summary>
        /// Bits 0..7 feed ZoneRelay01Out through ZoneRelay08Out. ZoneRelayAll is true only for
        /// 0xFF, so 0x7F sets seven outputs and leaves ZoneRelayAll false.
        /// </summary>
        public byte ZoneRelayOutput { get { return m_ZoneRelayOutput; } set { SetField(ref m_ZoneRelayOutput, value); } }
        private bool m_ZoneRelayAll;
        public bool ZoneRelayAll { get { return m_ZoneRelayAll; } set { SetField(ref m_ZoneRelayAll, value); } }
        private bool m_ZoneRelay01Out;
        public bool ZoneRelay01Out { get { return m_ZoneRelay01Out; } set { SetField(ref m_ZoneRelay01Out, value); } }
        private bool m_ZoneRelay02Out;
        public bool ZoneRelay02Out { get { return m_ZoneRelay02Out; } set { SetField(ref m_ZoneRelay02Out, value); } }
        private bool m_ZoneRelay03Out;
        public bool ZoneRelay03Out { get { return m_ZoneRelay03Out; } set { SetField(ref m_ZoneRelay03Out, value); } }
        private bool m_ZoneRelay04Out;
        public bool ZoneRelay04Out { get { return m_ZoneRelay04Out; } set { SetField(ref m_ZoneRelay04Out, value); } }
        private bool m_ZoneRelay05Out;
        public bool ZoneRelay05Out { get { return m_ZoneRelay05Out; } set { SetField(ref m_ZoneRelay05Out, value); } }
        private bool m_ZoneRelay06Out;
        public bool ZoneRelay06Out { get { return m_ZoneRelay06Out; } set { SetField(ref m_ZoneRelay06Out, value); } }
        private bool m_ZoneRelay07Out;
        public bool ZoneRelay07Out { get { return m_ZoneRelay07Out; } set { SetField(ref m_ZoneRelay07Out, value); } }
        private bool m_ZoneRelay08Out;
        public bool ZoneRelay08Out { get { return m_ZoneRelay08Out; } set { SetField(ref m_ZoneRelay08Out, value); } }
        //话筒优先级
        private byte m_MicAudioPri;
        /// <summary>
        /// Priorities and the no-audio delays below are stored exactly as reported, with no range
        /// applied.
        /// </summary>
        public byte MicAudioPri { get { return m_MicAudioPri; } set { SetField(ref m_MicAudioPri, value); } }
        //线路优先级
        private byte m_LineAudioPri;
        public byte LineAudioPri { get { return m_LineAudioPri; } set { SetField(ref m_LineAudioPri, value); } }
        //话筒无音频延时
        private byte m_NoneMicAudioDelay;
        public byte NoneMicAudioDelay { get { return m_NoneMicAudioDelay; } set { SetField(ref m_NoneMicAudioDelay, value); } }
        //线路无音频延时
        private byte m_NoneLineAudioDelay;
        public byte NoneLineAudioDelay { get { return m_NoneLineAudioDelay; } set { SetField(ref m_NoneLineAudioDelay, value); } }
        //监听配置
        private byte m_MonitrolCfg;
        /// <summary>
        /// When the parser sees a changed, nonzero value for an FN-type decoder, it also sets the
        /// terminal's EqtStateStr from WorkState bit 0x02.
        /// </summary>
        public byte MonitrolCfg { get { return m_MonitrolCfg; } set { SetField(ref m_MonitrolCfg, value); } }
        //监听的源终端编号
        private int m_SrcMonitrolEqtId;
        /// <summary>
        /// Filled from two bytes, low byte first, so 0..65535.
        /// </summary>
        public int SrcMonitrolEqtId { get { return m_SrcMonitrolEqtId; } set { SetField(ref m_SrcMonitrolEqtId, value); } }
        //功能键
        private CDecoderFnKey m_fnKey = new CDecoderFnKey();
        /// <summary>
        /// Created with its owner. The parser fills its fields only for POINT-type decoders.
        /// </summary>
        public CDecoderFnKey fnKey { get { return m_fnKey; } set { SetField(ref m_fnKey, value); } }
    }

    /// <summary>
    /// 解码器功能键（CTerminalInfo.decoderCfg.fnKey）
    /// </summary>
    public class CDecoderFnKey : CNotifyObject
    {
        //应答控制
        private bool m_AckCtlFlag;
        public bool AckCtlFlag { get { return m_AckCtlFlag; } set { SetField(ref m_AckCtlFlag, value); } }
        //目标终端编号
        private int m_SelEqtId;
        /// <summary>
        /// Read from two bytes, low byte first.
        /// </summary>
        public int SelEqtId { get { return m_SelEqtId; } set { SetField(ref m_SelEqtId, value); } }
        //组播地址
        private IPAddress m_GrpIpAdr;
        /// <summary>
        /// Null until the first report. The parser parses a new address only when this is null or
        /// its text differs.
        /// </summary>
        public IPAddress GrpIpAdr { get { return m_GrpIpAdr; } set { SetField(ref m_GrpIpAdr, value); } }
        //组播端口
        private ushort m_GrpPort;
        /// <summary>
        /// ushort port, 0..65535, read little-endian.
        /// </summary>
        public ushort GrpPort { get { return m_GrpPort; } set { SetField(ref m_GrpPort, value); } }
    }

    /// <summary>
    /// 电话接口参数（CTerminalInfo.phoneInterfce）
    /// </summary>
    public class CPhoneInterfaceCfg : CNotifyObject
    {
        //用户号码
        private string m_StrUserCode;
        /// <summary>
        /// String fields start null; nothing in this class sets defaults.
        /// </summary>
        public string StrUserCode { get { return m_StrUserCode; } set { SetField(ref m_StrUserCode, value); } }
        //求助电话
        private string m_StrHelpPhone;
        public string StrHelpPhone { get { return m_StrHelpPhone; } set { SetField(ref m_StrHelpPhone, value); } }
        //电话线路状态显示
        private string m_PstnLineState;
        public string PstnLineState { get { return m_PstnLineState; } set { SetField(ref m_PstnLineState, value); } }
        //振铃次数
        private byte m_BuzzTimes;
        public byte BuzzTimes { get { return m_BuzzTimes; } set { SetField(ref m_BuzzTimes, value); } }
        //RTP地址
        private IPAddress m_RtpAdr;
        /// <summary>
        /// Null until assigned.
        /// </summary>
        public IPAddress RtpAdr { get { return m_RtpAdr; } set { SetField(ref m_RtpAdr, value); } }
        //RTP端口
        private int m_RtpPort;
        /// <summary>
        /// RTP and RTCP ports are separate ints; no relation between them is enforced.
        /// </summary>
        public int RtpPort { get { return m_RtpPort; } set { SetField(ref m_RtpPort, value); } }
        //RTCP端口
        private int m_RtcpPort;
        public int RtcpPort { get { return m_RtcpPort; } set { SetField(ref m_RtcpPort, value); } }
        //采样率
        private byte m_Sampling;
        public byte Sampling { get { return m_Sampling; } set { SetField(ref m_Sampling, value); } }
        //低音
        private byte m_Bass_vol;
        public byte Bass_vol { get { return m_Bass_vol; } set { SetField(ref m_Bass_vol, value); } }
        //高音
        private sbyte m_Treb_vol;
        /// <summary>
        /// Bass is unsigned and treble signed, as in the other audio classes.
        /// </summary>
        public sbyte Treb_vol { get { return m_Treb_vol; } set { SetField(ref m_Treb_vol, value); } }
        //通话增益
        private byte m_CallGain;
        public byte CallGain { get { return m_CallGain; } set { SetField(ref m_CallGain, value); } }
        //终端音量
        private byte m_TerminalVol;
        public byte TerminalVol { get { return m_TerminalVol; } set { SetField(ref m_TerminalVol, value); } }
        //分组参数
        private ObservableCollection<CSystCfgPIGrp> m_GrpParam = new ObservableCollection<CSystCfgPIGrp>();
        /// <summary>
        /// Created empty. Replacing it through the setter swaps the instance.
        /// </summary>
        public ObservableCollection<CSystCfgPIGrp> GrpParam { get { return m_GrpParam; } set { SetField(ref m_GrpParam, value); } }
    }
}
