namespace SelmeTro
{
    #region 设备类型（各模块的不同命名，数值同 eSysEqtType）
    /// <summary>
    /// 产品型号表（设备类型字节）
    /// </summary>
    public enum eProductIdTable
    {
        /// <summary>
        /// These legacy names map onto eSysEqtType values, and many names share one value.
        /// Enum.ToString on a shared value can return any of those names.
        /// </summary>
        PID_YD9080S     = (int)eSysEqtType.TYPE_INTERCOM_MIC,        //对讲话放
        PID_YD9080SB    = (int)eSysEqtType.TYPE_MICROPHONE,          //远程话放
        PID_AS6880S     = (int)eSysEqtType.TYPE_TERMINAL_AMP,        //终端功放
        PID_BZ7880S     = (int)eSysEqtType.TYPE_SMALLPOX_SPEAKER,    //集成音响
        PID_SA6330N     = (int)eSysEqtType.TYPE_WALL_HANGING_SPEAKER,//壁挂
        PID_DVP8000S    = (int)eSysEqtType.TYPE_INTERCOM_PANEL,      //话放
        PID_DVP6000S    = (int)eSysEqtType.TYPE_FIRE_INTERFACE,      //火灾
        PID_DVP7000S    = (int)eSysEqtType.TYPE_AUDIO_ENCODE,        //编码器
        PID_DVP9000S    = (int)eSysEqtType.TYPE_AUDIO_DECODER,       //解码器
        PID_DVP5000S    = (int)eSysEqtType.TYPE_PHONE_INTERFACE,     //电话接囗
    }

    /// <summary>
    /// 解码器扩展类型（EqtExType）
    /// </summary>
    public enum DVP9000EquipmentType
    {
        DVP_ZONE8       = (int)eSysEqtType.EX_TYPE_DEC_ZONE,         //8分区解码器（带触点输出）
        DVP_FA1         = (int)eSysEqtType.EX_TYPE_DEC_FULL,         //对讲按键解码器
    }

    /// <summary>
    /// 终端列表字符串中的设备类型字段（name/ip/port/id/type/ext/zone 的第4项）
    /// </summary>
    public enum ePTApplicationType
    {
        PT_TALKBACK     = (int)eSysEqtType.TYPE_AUDIO_DECODER,       //解码器
    }

    /// <summary>
    /// 设备扩展类型（EqtExType），解码器部分
    /// </summary>
    public enum eSysEqtExtType
    {
        /// <summary>
        /// SYSTEM_SPK_ANNOUNCE_DT and SYSTEM_CHIEF_FILE have the same value, so one switch cannot
        /// list both as case labels.
        /// </summary>
        SYSTEM_SPK_ANNOUNCE_DT  = (int)eSysEqtType.EX_TYPE_DEC_ZONE,     //8分区解码器
        SYSTEM_CHIEF_FILE       = (int)eSysEqtType.EX_TYPE_DEC_ZONE,     //8分区解码器（带分区选择）
        SYSTEM_SPK_DECODER      = (int)eSysEqtType.EX_TYPE_DEC_SINGLE,   //监听解码器
        SYSTEM_SPK_CALL         = (int)eSysEqtType.EX_TYPE_DEC_FULL,     //对讲解码器
    }

    /// <summary>
    /// 解码器扩展类型（状态包解析）
    /// </summary>
    public enum TEqtExType
    {
        /// <summary>
        /// Extension values 1 to 3 are also main device types (servers 01 to 03). Compare these
        /// only with EqtExType, never with EqtType.
        /// </summary>
        EEqtExType_LDT      = (int)eSysEqtType.EX_TYPE_DEC_ZONE,     //8分区，带触点输出
        EEqtExType_FN       = (int)eSysEqtType.EX_TYPE_DEC_SINGLE,   //监听
        EEqtExType_POINT    = (int)eSysEqtType.EX_TYPE_DEC_FULL,     //对讲按键
    }

    /// <summary>
    /// 扬声器扩展类型
    /// </summary>
    public enum eSPEAKER_EXTYPE
    {
        INTERZONE_EQT   = (int)eSysEqtType.EX_TYPE_DEC_ZONE,         //分区解码器
    }

    /// <summary>
    /// 扩展类型（触发配置）
    /// </summary>
    public enum eTerminalExType
    {
        ET_EXTYPE_2     = (int)eSysEqtType.EX_TYPE_DEC_ZONE,         //8分区解码器
    }

    /// <summary>
    /// 终端类型（触发配置）
    /// </summary>
    public enum eTerminalType
    {
        ET_TYPE_AMP         = (int)eSysEqtType.TYPE_TERMINAL_AMP,        //终端功放
        ET_TYPE_IPTERMINAL  = (int)eSysEqtType.TYPE_WALL_HANGING_SPEAKER,//壁挂终端
        ET_TYPE_IPSPEAK     = (int)eSysEqtType.TYPE_AUDIO_DECODER,       //解码器
        /// <summary>
        /// Same value as ET_TYPE_IPSPEAK, so a switch cannot tell the two apart.
        /// </summary>
        ET_TYPE_IPRXBOX     = (int)eSysEqtType.TYPE_AUDIO_DECODER,       //解码器（接收盒）
    }

    /// <summary>
    /// 设备类型（话筒提示音选择）
    /// </summary>
    public enum eEquipmentType
    {
        EQT_INTERNET_MIC    = (int)eSysEqtType.TYPE_INTERCOM_MIC,    //对讲话放
        EQT_REMOTE_MIC      = (int)eSysEqtType.TYPE_MICROPHONE,      //远程话放
    }

    /// <summary>
    /// 设备类型（SD卡文件传送，提示音位置）
    /// </summary>
    public enum eEqtType
    {
        IDU1000         = (int)eSysEqtType.TYPE_INTERCOM_MIC,    //对讲话放，7个提示音位置
        IDU1000_KD      = (int)eSysEqtType.TYPE_MICROPHONE,      //远程话放，7个提示音位置
        IDU1000_DIN     = (int)eSysEqtType.TYPE_INTERCOM_PANEL,  //话放，7个提示音位置
        IDU100MII       = (int)eSysEqtType.TYPE_PHONE_INTERFACE, //电话接囗，9个提示音位置
    }

    /// <summary>
    /// 设备类型（话筒分组）
    /// </summary>
    public enum eUINITComponentType
    {
        IP_CTRL_PC_EQT                  = (int)eSysEqtType.TYPE_INTERCOM_MIC,        //对讲话放
        IP_CTRL_BROADCAST_CONSOLE_EQT   = (int)eSysEqtType.TYPE_MICROPHONE,          //远程话放
        IP_CTRL_IRIS_BASS               = (int)eSysEqtType.TYPE_FIRE_INTERFACE,      //火灾
        IP_CTRL_SPEAKER_EQT             = (int)eSysEqtType.TYPE_AUDIO_DECODER,       //解码器
        IP_CTRL_NETWORK_QT              = (int)eSysEqtType.TYPE_PHONE_INTERFACE,     //电话接囗（网关）
        IP_CTRL_AMPLIFIER_EQT           = (int)eSysEqtType.TYPE_POWER_SEQUENTIAL,    //电源通讯板
    }

    /// <summary>
    /// 终端类型（终端选择窗口过滤，与 EqtType 直接比较）
    /// </summary>
    public static class STATUS
    {
        /// <summary>
        /// Compared with EqtType as plain ints. TERMIANL_DECODER_SIGN is an extension value (3) and
        /// equals TYPE_SYSTEM_SERVER03 as a number, so test it only against EqtExType.
        /// </summary>
        public const int TERMIANL_GB_LC         = (int)eSysEqtType.TYPE_INTERCOM_MIC;       //对讲话放
        public const int TERMIANL_SIP_MC        = (int)eSysEqtType.TYPE_MICROPHONE;         //远程话放
        public const int TERMIANL_8ZONE         = (int)eSysEqtType.TYPE_TERMINAL_AMP;       //终端功放（8分区）
        public const int TERMIANL_SMA           = (int)eSysEqtType.TYPE_SMALLPOX_SPEAKER;   //集成音响
        public const int TERMIANL_EIA_CLOSE     = (int)eSysEqtType.TYPE_WALL_HANGING_SPEAKER;//壁挂
        public const int TERMIANL_SIP_LC        = (int)eSysEqtType.TYPE_INTERCOM_PANEL;     //话放
        public const int TERMIANL_DECODER       = (int)eSysEqtType.TYPE_AUDIO_DECODER;      //解码器
        public const int TERMIANL_SIP_PC        = (int)eSysEqtType.TYPE_PHONE_INTERFACE;    //电话接囗
        public const int TERMIANL_DECODER_SIGN  = (int)eSysEqtType.EX_TYPE_DEC_FULL;        //解码器扩展类型：对讲按键
    }

    /// <summary>
    /// 终端类型（通讯参数界面，与 EqtType 直接比较）
    /// </summary>
    public static class EV_EQT_TYPE
    {
        public const int et_audioPlayer     = (int)eSysEqtType.TYPE_INTERCOM_MIC;           //对讲话放
        public const int et_inputMtr        = (int)eSysEqtType.TYPE_MICROPHONE;             //远程话放
        public const int et_amplifier       = (int)eSysEqtType.TYPE_TERMINAL_AMP;           //终端功放
        public const int et_wallControl     = (int)eSysEqtType.TYPE_WALL_HANGING_SPEAKER;   //壁挂
        public const int et_SafetyControl   = (int)eSysEqtType.TYPE_FIRE_INTERFACE;         //火灾
        public const int et_decoder         = (int)eSysEqtType.TYPE_AUDIO_DECODER;          //解码器
        public const int et_phoneInterface  = (int)eSysEqtType.TYPE_PHONE_INTERFACE;        //电话接囗
    }

    /// <summary>
    /// 扩展类型（通讯参数界面，与 EqtExType 直接比较）
    /// </summary>
    public static class EV_ExtendEqtModeNum
    {
        /// <summary>
        /// These are extension values 1 to 3. Checked against EqtType they would match the server
        /// types 1 to 3 instead.
        /// </summary>
        public const int emn_sdCard         = (int)eSysEqtType.EX_TYPE_DEC_ZONE;    //无SD卡：8分区解码器 / 遥控壁挂
        public const int emn_ipsftconf      = (int)eSysEqtType.EX_TYPE_DEC_SINGLE;  //监听解码器
        public const int emn_aproctrl       = (int)eSysEqtType.EX_TYPE_DEC_FULL;    //对讲按键解码器（不用网络本地优先级）
    }

    /// <summary>
    /// 不可加入终端分组的设备类型（与 EqtType 直接比较）
    /// </summary>
    public static class EEquipType
    {
        public const int ET_INTERCOM_SP         = (int)eSysEqtType.TYPE_INTERCOM_MIC;       //对讲话放
        public const int ET_SINGLESTATION_SRV   = (int)eSysEqtType.TYPE_MICROPHONE;         //远程话放
        public const int ET_INTERCOM_ST         = (int)eSysEqtType.TYPE_INTERCOM_PANEL;     //话放
        public const int ET_BASE_STATION        = (int)eSysEqtType.TYPE_PHONE_INTERFACE;    //电话接囗
    }

    /// <summary>
    /// 可选分区的终端（8分区解码器）
    /// </summary>
    public static class T18_1_SFT_CTL
    {
        /// <summary>
        /// A terminal can select zones only when both match: EqtType 17 and EqtExType 1.
        /// </summary>
        public const int CONST_TML_TYPE     = (int)eSysEqtType.TYPE_AUDIO_DECODER;
        public const int CONST_TML_TYPE_EX  = (int)eSysEqtType.EX_TYPE_DEC_ZONE;
    }

    /// <summary>
    /// 分类常量
    /// </summary>
    public static class SortConst
    {
        /// <summary>
        /// 解码器扩展类型
        /// </summary>
        public enum EQT_T_BD_TP
        {
            EQT_BD_LOG_MIC  = (int)eSysEqtType.EX_TYPE_DEC_ZONE,     //8分区解码器（带分区选择）
        }
    }
    #endregion 设备类型

    #region 配置命令的更新标志（SendEqtCfgCmd 的 up_cfg_flag 位）
    /// <summary>
    /// 解码器配置更新标志
    /// </summary>
    public static class CCmd
    {
        /// <summary>
        /// Bits ORed together into up_cfg_flag. Example: MONITOR | CALL_PARAM = 0x08 | 0x10 = 0x18
        /// updates both groups in one command.
        /// </summary>
        public const int EQT_CTL_FLAG_MONITOR       = 0x08;     //ID、优先级及类型参数（监听/对讲按键）
        public const int EQT_CTL_FLAG_CALL_PARAM    = 0x10;     //音调、音量及呼叫增益
        public const int EQT_CTL_FLAG_CALL_PRI_DLY  = 0x40;     //无音频延时及优先级
    }

    /// <summary>
    /// 通讯参数界面的配置更新标志
    /// </summary>
    public enum TerminalOperateMode
    {
        /// <summary>
        /// Also bits of one flag value. Name plus priority is 0x04 | 0x08 = 0x0C.
        /// </summary>
        tmn_opemd_modiName      = 0x04,     //终端名称
        tmn_opemd_nginSelPri    = 0x08,     //网络本地优先级（类型参数）
    }

    /// <summary>
    /// 触发配置更新标志
    /// </summary>
    public enum eCMDGetSetType
    {
        eSetInformation         = 0x20,     //触发参数
    }
    #endregion 配置命令的更新标志

    #region 控制命令
    /// <summary>
    /// 终端控制命令（SendSpeicyEqtCtlCmd）
    /// </summary>
    public static class CVspEqtSocket
    {
        public const int SET_VSP_JZQ_LJGD   = 1;                                    //矩阵数量：单个终端
        /// <summary>
        /// A constant cast to byte is checked when compiled, so the eServerCmd value must fit in
        /// 0..255 or this will not build.
        /// </summary>
        public const byte SET_EQT_VOLUME    = (byte)eServerCmd.EQT_VOL_EX_CMD;      //音量
        public const byte SET_EQT_PARAM_FB  = (byte)eServerCmd.EQT_RL_EX_CMD;       //声道选择
    }

    /// <summary>
    /// 网络本地优先级控制（组合框序号）
    /// </summary>
    public enum AMPLIFIER_PRI_CTL
    {
        /// <summary>
        /// These are combo box indexes, so the order of the items in the box must match these
        /// values.
        /// </summary>
        okCtlFromAd5700Touchpad = 0,    //触摸面板
        okCtlFromV54            = 1,    //V54
    }

    /// <summary>
    /// 编码器采样控制方式
    /// </summary>
    public enum AudioEncoderControlMode
    {
        SAMPLING_OFF        = 0,    //禁用
        SAMPLING_AUTO       = 1,    //自动
        SAMPLING_TIMING     = 2,    //定时
    }

    /// <summary>
    /// 触发模式（TrgMode 的位，同 eTrgMode）
    /// </summary>
    public enum eTRGMTypeStatus
    {
        /// <summary>
        /// Each member is one bit of TrgMode. Several can be set at once, so test them with &amp;
        /// and never with ==.
        /// </summary>
        ETrgEn              = (int)eTrgMode.TRG_ENABLE_CFG,          //使能控制
        ETrgBusiniess       = (int)eTrgMode.TRG_BUSINESS_CFG,        //业务类型
        ETrgActionMode      = (int)eTrgMode.TRG_MODE_OPEN_CFG,       //关触发--状态
        ETrgTRGType         = (int)eTrgMode.TRG_TYPE_MOMENTARY_CFG,  //瞬时--持续
        ETrgLinkRelayType   = (int)eTrgMode.TRG_RELAY_CFG_OPEN_ST,   //常闭--常开
        ETrgLinkRelayCtl    = (int)eTrgMode.TRG_24VRELAY_OUT,        //触发偏置电压输出
    }

    /// <summary>
    /// 触发源（组合框序号）
    /// </summary>
    public enum eTRGMsgType
    {
        ETrgMsgSvr          = (int)eTrgMsgType.TRG_SERVER_TYPE,    //服务器
    }

    /// <summary>
    /// 触发回放模式（与 int/byte 的 PlayMode 直接比较；2 为随机）
    /// </summary>
    public static class TrgPlayMode
    {
        /// <summary>
        /// The values are compared directly with a byte or int PlayMode. Value 2 is left out on
        /// purpose because it means random.
        /// </summary>
        public const int SequenceRelease    = 0;    //顺序播放一遍后释放
        public const int Sequence           = 1;    //顺序循环
        public const int SingleRepeat       = 3;    //单曲后结束
        public const int SingleRelease      = 4;    //单曲循环
    }

    /// <summary>
    /// 终端工作状态位（WorkState）
    /// </summary>
    public enum WorkState
    {
        /// <summary>
        /// A bit of WorkState. Test it with (WorkState &amp; 0x02) != 0 because other bits may be
        /// set.
        /// </summary>
        WS_CALL_LKD         = 0x02,     //工作中（呼叫/监听占用）
    }

    /// <summary>
    /// 终端在线状态（EqtState）
    /// </summary>
    public enum eEquipmentState
    {
        EN_TERMINAL_OFFLINE = 0,        //离线
    }

    /// <summary>
    /// 设备编号范围
    /// </summary>
    public enum eEqtNumberRange
    {
        /// <summary>
        /// Device numbers start at 1 because 0 is the address for all devices.
        /// </summary>
        EQT_NUMBER_START    = 1,        //0 表示全部设备
    }

    /// <summary>
    /// 网络点播的分区字节
    /// </summary>
    public enum eTerminalImageState
    {
        T_DEFAULT           = 0x00,     //不分区的终端
        /// <summary>
        /// 0xFF selects every zone, and 0x00 is used for terminals that have no zones.
        /// </summary>
        T_MAX_PW_IMAGE_MAX  = 0xFF,     //全部分区
    }
    #endregion 控制命令

    #region 接收包
    /// <summary>
    /// 音频流 RTCP 包头
    /// </summary>
    public enum eBcastGrpCmdHead
    {
        CMD_STREAM_HEAD_H   = (int)eServerCmd.AUDIO_STREAM_HEAD_MARK1,   //0x5A
        CMD_STREAM_HEAD_L   = (int)eServerCmd.AUDIO_STREAM_HEAD_MARK2,   //0xA5
    }

    /// <summary>
    /// 终端状态包子命令（字节7）
    /// </summary>
    public enum ePrtclType
    {
        TCP_UDP_HEART       = (int)eServerCmd.EX_GRP_PI_GRP_INFO_CMD,    //电话接囗分组信息
    }

    /// <summary>
    /// 终端返回的子命令（字节7）
    /// </summary>
    public enum eCmdType
    {
        MODFY_ID_AND_IP         = (int)eServerCmd.MDF_ID_AND_IP_ACK,         //修改ID及IP应答
        RESET_AMP               = (int)eServerCmd.FNKEY_EX_EXE_CMD,          //功能键执行
        GET_FUN_PARAMETER       = (int)eServerCmd.UDP_RETURN_GROUP_INFO_CMD, //话筒分组信息
        Function_Key            = (int)eServerCmd.GRP_RETURN_FNKEY_INFO_CMD, //功能键信息
        Firmware_Upgrade_Ack    = (int)eServerCmd.GRP_FIRMWARE_ACK_CMD,      //固件升级应答
    }

    /// <summary>
    /// 返回包字节位置
    /// </summary>
    public enum ePakSite
    {
        /// <summary>
        /// Byte offsets in a returned packet: 7 is the subcommand, 8 the device type, 9 to 14 the
        /// MAC and 15 the key index. Reading cmdSubType therefore needs a packet of at least 16
        /// bytes.
        /// </summary>
        cmdType         = 7,    //子命令
        subCmd          = 8,    //设备类型
        cmdSubType      = 15,   //功能键序号（MAC之后）
    }

    /// <summary>
    /// 返回包中 MAC 地址的字节位置
    /// </summary>
    public enum MicSite
    {
        /// <summary>
        /// The six MAC bytes are contiguous and in order, from right after subCmd (8) up to
        /// cmdSubType (15).
        /// </summary>
        id_mac_one      = 9,
        id_mac_two      = 10,
        id_mac_three    = 11,
        id_mac_four     = 12,
        id_mac_five     = 13,
        id_mac_six      = 14,
    }
    #endregion 接收包

    #region 界面
    /// <summary>
    /// 树节点类型
    /// </summary>
    public enum PSubActiveEnum
    {
        TITLE_ITEMS     = 0,            //组节点
        /// <summary>
        /// An alias of TITLE_ITEMS with the same value 0, so a switch cannot list both.
        /// </summary>
        Group           = TITLE_ITEMS,  //组节点（按 size 设置图标高度）
        SUB_TITLE_ITEM  = 1,            //子节点
        TITLE_ACTIVE    = 2,            //活动
        TITLE_NORMAL    = 3,            //正常
    }

    /// <summary>
    /// 树节点图标高度
    /// </summary>
    public enum eDisplayImageSize
    {
        /// <summary>
        /// The value is the icon height in pixels and is used as the number itself.
        /// </summary>
        IMAGE_SIZE_16   = 16,
        IMAGE_SIZE_32   = 32,
    }

    /// <summary>
    /// 左侧导航项（顺序同 MainWindow 的 epItem）
    /// </summary>
    public enum eExpanderItems
    {
        /// <summary>
        /// The order must match MainWindow's epItem. Reordering only one of them breaks the match.
        /// </summary>
        EP_STATE_CTL    = 0,    //状态控制
        EP_TIMING       = 1,    //定时
        EP_CFG          = 2,    //配置
        EP_OTHER        = 3,    //其他
    }

    /// <summary>
    /// 用户编辑菜单项
    /// </summary>
    public enum eEditUser
    {
        /// <summary>
        /// Menu item indexes in menu order.
        /// </summary>
        USER_ITEM       = 0,    //用户管理
        USER_MDF_ITEM   = 1,    //修改
        USER_ADD_ITEM   = 2,    //添加
        USER_DEL_ITEM   = 3,    //删除
    }
    #endregion 界面
}
