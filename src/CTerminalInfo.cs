/*
 * Models one network terminal as a bindable object: parameters, states, SD-card file lists,
 * trigger-contact entries and one configuration object per device kind. Every instance carries all
 * the per-type configuration objects whatever its type. The constructors differ only in which
 * scalars they set after the shared constructor fills the trigger list. All setters go through
 * SetField, so bound rows refresh only on a real change. Each collection starts empty except
 * trgCfg, which starts with TRG_CFG_CTN entries.
 */
using System.Collections.ObjectModel;
using System.Net;

namespace SelmeTro
{
    /// <summary>
    /// 终端信息：一台网络终端的参数、状态及各类型的配置，界面列表逐行绑定
    /// </summary>
    public class CTerminalInfo : CNotifyObject
    {
        /// <summary>
        /// Number of trigger entries every terminal holds. A fire interface has up to 32
        /// contacts (FirePanel shows 16 or 32), the other types use entry 0.
        /// </summary>
        public const int TRG_CFG_CTN = 32;          //触发点数量

        /// <summary>
        /// Both other constructors chain here, so every terminal starts with exactly TRG_CFG_CTN
        /// trigger entries; the field initializer has already created the empty list by the time
        /// this body runs.
        /// </summary>
        public CTerminalInfo()
        {
            for (int i = 0; i < TRG_CFG_CTN; i++)
            {
                // Each entry is a separate instance, so editing one contact does not change
                // another.
                m_trgCfg.Add(new CTrgContactContext());
            }
        }

        /// <summary>
        /// New terminal of the given type and extended type; all per-type parts are created.
        /// </summary>
        public CTerminalInfo(eSysEqtType type, eSysEqtType exType)
            : this()
        {
            // The type is stored as int and the extended type as byte; in an unchecked context
            // only the low eight bits of exType are kept.
            m_EqtType = (int)type;
            m_EqtExType = (byte)exType;
        }

        /// <summary>
        /// Terminal built from a group member (name, address, number, type, extended type,
        /// work state, port and selected zones).
        /// </summary>
        public CTerminalInfo(string name, IPAddress ipAdr, int eqtNum, int eqtType, int eqtExType, int workState, ushort port, byte selZone)
            : this()
        {
            // Fields are written directly, so nothing is raised while the object is built; the
            // remaining members keep their defaults, such as a null MAC and masks.
            m_EqtName = name;
            m_EqtIpAdr = ipAdr;
            m_EqtNum = eqtNum;
            m_EqtType = eqtType;
            // The int extended type is narrowed to a byte, so only values 0..255 survive
            // unchanged.
            m_EqtExType = (byte)eqtExType;
            m_WorkState = workState;
            m_EqtPort = port;
            m_SelZone = selZone;
        }

        //终端编号
        private int m_EqtNum;
        public int EqtNum { get { return m_EqtNum; } set { SetField(ref m_EqtNum, value); } }
        //终端名称
        private string m_EqtName;
        public string EqtName { get { return m_EqtName; } set { SetField(ref m_EqtName, value); } }
        //设备类型（eSysEqtType）
        private int m_EqtType;
        public int EqtType { get { return m_EqtType; } set { SetField(ref m_EqtType, value); } }
        //设备扩展类型
        private byte m_EqtExType;
        public byte EqtExType { get { return m_EqtExType; } set { SetField(ref m_EqtExType, value); } }
        //设备类型名称
        private string m_StrEqtType;
        /// <summary>
        /// Set independently of EqtType; nothing in this class keeps the name in step with the
        /// number.
        /// </summary>
        public string StrEqtType { get { return m_StrEqtType; } set { SetField(ref m_StrEqtType, value); } }
        //MAC地址，"aa:bb:cc:dd:ee:ff"
        private string m_EqtMac;
        public string EqtMac { get { return m_EqtMac; } set { SetField(ref m_EqtMac, value); } }
        //IP地址
        private IPAddress m_EqtIpAdr;
        /// <summary>
        /// IPAddress equality is by address, so re-assigning the same address in a new instance
        /// raises no change.
        /// </summary>
        public IPAddress EqtIpAdr { get { return m_EqtIpAdr; } set { SetField(ref m_EqtIpAdr, value); } }
        //端口
        private ushort m_EqtPort;
        /// <summary>
        /// The terminal's own port fits 0..65535 by type, while the group port below is an int with
        /// no range.
        /// </summary>
        public ushort EqtPort { get { return m_EqtPort; } set { SetField(ref m_EqtPort, value); } }
        //子网掩码
        private IPAddress m_EqtSubMask;
        public IPAddress EqtSubMask { get { return m_EqtSubMask; } set { SetField(ref m_EqtSubMask, value); } }
        //网关
        private IPAddress m_EqtGatway;
        public IPAddress EqtGatway { get { return m_EqtGatway; } set { SetField(ref m_EqtGatway, value); } }
        //所在组地址
        private IPAddress m_EqtGrpAdr;
        public IPAddress EqtGrpAdr { get { return m_EqtGrpAdr; } set { SetField(ref m_EqtGrpAdr, value); } }
        //所在组端口
        private int m_EqtGrpPort;
        public int EqtGrpPort { get { return m_EqtGrpPort; } set { SetField(ref m_EqtGrpPort, value); } }
        //音量
        private byte m_EqtVolume;
        /// <summary>
        /// Volume, bass and treble are bytes, so they hold 0..255; any narrower device range is not
        /// checked here.
        /// </summary>
        public byte EqtVolume { get { return m_EqtVolume; } set { SetField(ref m_EqtVolume, value); } }
        //低音
        private byte m_EqBassf;
        public byte EqBassf { get { return m_EqBassf; } set { SetField(ref m_EqBassf, value); } }
        //高音
        private byte m_EqTrebf;
        public byte EqTrebf { get { return m_EqTrebf; } set { SetField(ref m_EqTrebf, value); } }
        //优先级
        private int m_EqtPriority;
        public int EqtPriority { get { return m_EqtPriority; } set { SetField(ref m_EqtPriority, value); } }
        //在线检测周期
        private byte m_EqtLifeTime;
        public byte EqtLifeTime { get { return m_EqtLifeTime; } set { SetField(ref m_EqtLifeTime, value); } }
        //通道选择
        private byte m_CfgChSel;
        public byte CfgChSel { get { return m_CfgChSel; } set { SetField(ref m_CfgChSel, value); } }
        //DHCP控制
        private byte m_CfgDHCPCtl;
        public byte CfgDHCPCtl { get { return m_CfgDHCPCtl; } set { SetField(ref m_CfgDHCPCtl, value); } }
        //DHCP保存
        private byte m_CfgDHCPSave;
        public byte CfgDHCPSave { get { return m_CfgDHCPSave; } set { SetField(ref m_CfgDHCPSave, value); } }
        //服务器选择
        private byte m_CfgServerSel;
        public byte CfgServerSel { get { return m_CfgServerSel; } set { SetField(ref m_CfgServerSel, value); } }
        //选择的分区（位掩码）
        private byte m_SelZone;
        /// <summary>
        /// A byte holds eight zone bits.
        /// </summary>
        public byte SelZone { get { return m_SelZone; } set { SetField(ref m_SelZone, value); } }
        //在线状态
        private ushort m_EqtState;
        public ushort EqtState { get { return m_EqtState; } set { SetField(ref m_EqtState, value); } }
        //在线状态显示（图片路径）
        private string m_EqtStateStr;
        /// <summary>
        /// The image path is a separate property; changing EqtState does not update it here.
        /// </summary>
        public string EqtStateStr { get { return m_EqtStateStr; } set { SetField(ref m_EqtStateStr, value); } }
        //工作状态（位标志）
        private int m_WorkState;
        /// <summary>
        /// Several flags can be set at once, so compare single bits rather than the whole value.
        /// </summary>
        public int WorkState { get { return m_WorkState; } set { SetField(ref m_WorkState, value); } }
        //音频工作状态显示
        private string m_StrWorkAudio;
        public string StrWorkAudio { get { return m_StrWorkAudio; } set { SetField(ref m_StrWorkAudio, value); } }
        //SD卡状态显示
        private string m_SdcardState;
        public string SdcardState { get { return m_SdcardState; } set { SetField(ref m_SdcardState, value); } }
        //在线检测计数
        private int m_EqtCtn;
        /// <summary>
        /// A plain counter; this class never resets or increments it.
        /// </summary>
        public int EqtCtn { get { return m_EqtCtn; } set { SetField(ref m_EqtCtn, value); } }
        //监听终端编号
        private int m_MonitorEqtId;
        public int MonitorEqtId { get { return m_MonitorEqtId; } set { SetField(ref m_MonitorEqtId, value); } }
        //话筒分组编号
        private int m_MicGrpId;
        public int MicGrpId { get { return m_MicGrpId; } set { SetField(ref m_MicGrpId, value); } }
        //用户分组编号
        private byte m_UserGrpId;
        public byte UserGrpId { get { return m_UserGrpId; } set { SetField(ref m_UserGrpId, value); } }
        //固件版本
        private string m_VerInfo;
        public string VerInfo { get { return m_VerInfo; } set { SetField(ref m_VerInfo, value); } }
        //MCU ID
        private string m_McuID;
        public string McuID { get { return m_McuID; } set { SetField(ref m_McuID, value); } }
        //回声消除参数保存标志
        private bool m_Aec_save_flag;
        public bool Aec_save_flag { get { return m_Aec_save_flag; } set { SetField(ref m_Aec_save_flag, value); } }
        //只读（不可修改配置）
        private bool m_readOnlyFlag;
        public bool readOnlyFlag { get { return m_readOnlyFlag; } set { SetField(ref m_readOnlyFlag, value); } }
        //SD卡音乐文件列表读取完成
        private bool m_bGetSdCardMusicFilesOK;
        /// <summary>
        /// Set apart from the file lists; filling sdFileMusicInfo does not set this flag here.
        /// </summary>
        public bool bGetSdCardMusicFilesOK { get { return m_bGetSdCardMusicFilesOK; } set { SetField(ref m_bGetSdCardMusicFilesOK, value); } }
        //SD卡提示音文件列表读取完成
        private bool m_bGetSdCardPromptFilesOK;
        public bool bGetSdCardPromptFilesOK { get { return m_bGetSdCardPromptFilesOK; } set { SetField(ref m_bGetSdCardPromptFilesOK, value); } }
        //SD卡音乐文件
        private ObservableCollection<CSdFilesInfo> m_sdFileMusicInfo = new ObservableCollection<CSdFilesInfo>();
        /// <summary>
        /// The setter swaps the whole list; adding to the current list is reported by the
        /// collection itself.
        /// </summary>
        public ObservableCollection<CSdFilesInfo> sdFileMusicInfo { get { return m_sdFileMusicInfo; } set { SetField(ref m_sdFileMusicInfo, value); } }
        //SD卡提示音文件
        private ObservableCollection<CSdFilesInfo> m_sdFilePromptInfo = new ObservableCollection<CSdFilesInfo>();
        public ObservableCollection<CSdFilesInfo> sdFilePromptInfo { get { return m_sdFilePromptInfo; } set { SetField(ref m_sdFilePromptInfo, value); } }
        //触发点配置
        private ObservableCollection<CTrgContactContext> m_trgCfg = new ObservableCollection<CTrgContactContext>();
        /// <summary>
        /// Only the constructor guarantees TRG_CFG_CTN entries; a list assigned later may hold any
        /// number, and index 0 may be absent.
        /// </summary>
        public ObservableCollection<CTrgContactContext> trgCfg { get { return m_trgCfg; } set { SetField(ref m_trgCfg, value); } }
        //功放参数
        private CAmpCfg m_ampCfg = new CAmpCfg();
        /// <summary>
        /// Created for every terminal, whatever its type, so these members are never null unless
        /// assigned null later.
        /// </summary>
        public CAmpCfg ampCfg { get { return m_ampCfg; } set { SetField(ref m_ampCfg, value); } }
        //集成音响参数
        private CSmaCfg m_smaCfg = new CSmaCfg();
        public CSmaCfg smaCfg { get { return m_smaCfg; } set { SetField(ref m_smaCfg, value); } }
        //壁挂参数
        private CWallCfg m_wallCfg = new CWallCfg();
        public CWallCfg wallCfg { get { return m_wallCfg; } set { SetField(ref m_wallCfg, value); } }
        //对讲话放参数
        private CInternetMicCfg m_internetMic = new CInternetMicCfg();
        public CInternetMicCfg internetMic { get { return m_internetMic; } set { SetField(ref m_internetMic, value); } }
        //远程话放参数
        private CMicCfg m_rmMic = new CMicCfg();
        public CMicCfg rmMic { get { return m_rmMic; } set { SetField(ref m_rmMic, value); } }
        //话放面板参数
        private CPanelCfg m_panelCfg = new CPanelCfg();
        public CPanelCfg panelCfg { get { return m_panelCfg; } set { SetField(ref m_panelCfg, value); } }
        //火灾接口参数
        private CFaCfg m_faCfg = new CFaCfg();
        public CFaCfg faCfg { get { return m_faCfg; } set { SetField(ref m_faCfg, value); } }
        //编码器参数
        private CEncodeCfg m_encodeCfg = new CEncodeCfg();
        public CEncodeCfg encodeCfg { get { return m_encodeCfg; } set { SetField(ref m_encodeCfg, value); } }
        //解码器参数
        private CDecoderCfg m_decoderCfg = new CDecoderCfg();
        public CDecoderCfg decoderCfg { get { return m_decoderCfg; } set { SetField(ref m_decoderCfg, value); } }
        //电话接口参数
        private CPhoneInterfaceCfg m_phoneInterfce = new CPhoneInterfaceCfg();
        public CPhoneInterfaceCfg phoneInterfce { get { return m_phoneInterfce; } set { SetField(ref m_phoneInterfce, value); } }
    }
}
