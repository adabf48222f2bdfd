namespace SelmeTro
{
    /// <summary>
    /// 火灾接口状态
    /// </summary>
    public enum eFirePanel:int
    {
        /// <summary>
        /// Bits 0 to 3 are update flags to be ORed together, for example 0x01|0x04 = 0x05 means
        /// interface state and work parameters changed.
        /// </summary>
        FIRE_INTERFACE_ST_FLAG      = 0x01 << 0,       //接口状态更新标志
        FIRE_ALRE_ST_FLAG           = 0x01 << 1,       //报警状态更新标志
        FIRE_WORK_PARAMETER_FLAG    = 0x01 << 2,       //工作参数更新标志
        FIRE_WORK_TRG_CFG_FLAG      = 0x01 << 3,       //触发配置更新标志
        /// <summary>
        /// These two values are channel counts, not flags, so never OR them with the update bits:
        /// 16 equals 0x10 and 32 equals 0x20, which sit just above the flag bits.
        /// </summary>
        FIRE_PANEL_CH16_QT          = 16,              //16通道
        FIRE_PANEL_CH32_QT          = 32,              //32通道
    }// 火灾接口状态

    /// <summary>
    /// 壁挂终端状态
    /// </summary>
    public enum eHangingUpFlag:int
    {
        /// <summary>
        /// Each flag holds one bit, bits 0 to 5, so a full update mask is 0x3F.
        /// </summary>
        HANGING_UP_WORK_ST_FLAG         = 0x01 << 0,   //工作状况主动更新标志
        HANGING_UP_NET_PARAMETER_FLAG   = 0x01 << 1,   //网络参数更新标志
        HANGING_UP_EQT_NAME_FLAG        = 0x01 << 2,   //终端名称更新标志
        HANGING_UP_EQT_WORK_MODE_FLAG   = 0x01 << 3,   //工作模式更新标志
        HANGING_UP_LOCAL_VTB_VOL_FLAG   = 0x01 << 4,   //本地音量更新标志
        HANGING_UP_EQT_TRG_CFG_FLAG     = 0x01 << 5,   //触发配置更新标志
    }// 壁挂终端状态

    /// <summary>
    /// 对讲话筒功能键类型
    /// </summary>
    public enum eIntercomMicFnType:int
    {
        /// <summary>
        /// Values 0 to 4 are key types. INTERCOM_SD_TUNE_MAX_QT is a count limit that shares this
        /// enum and is never a key type.
        /// </summary>
        FK_LOCAL_SD                 = 0,               //本地SD卡
        FK_LINE_AUDIO               = 1,               //线路音频
        FK_PAGING                   = 2,               //寻呼
        FK_CALL                     = 3,               //呼叫
        FK_SERVER                   = 4,               //服务器
        /// <summary>
        /// Upper limit on SD card audio entries, 200.
        /// </summary>
        INTERCOM_SD_TUNE_MAX_QT     = 200,             //SD卡音频最大数目
    }// 对讲话筒功能键类型

    /// <summary>
    /// 对讲话筒状态
    /// </summary>
    public enum eIntercomMicUp:int
    {
        /// <summary>
        /// The bit order here runs from high to low, the reverse of the other update enums. The
        /// full mask for bits 0 to 7 is 0xFF.
        /// </summary>
        MIC_UP_GRP_FLAG             = 0x01 << 7,       //组网状态
        MIC_UP_TRG_FLAG             = 0x01 << 6,       //触发配置更新标志
        MIC_UP_LIFE_TIME_FLAG       = 0x01 << 5,       //组网使能配置更新标志
        MIC_UP_NET_PARAMETER_FLAG   = 0x01 << 4,       //网络参数更新标志
        MIC_UP_LOCAL_VTB_FLAG       = 0x01 << 3,       //本地音量更新标志
        MIC_UP_LOCAL_NAME_FLAG      = 0x01 << 2,       //本地对讲机名称更新标志
        MIC_UP_MODE_FLAG            = 0x01 << 1,       //本地工作模式更新标志
        MIC_UP_WORK_ST_FLAG         = 0x01 << 0,       //工作状况主动更新标志

    }// 对讲话筒状态

    /// <summary>
    /// 对讲话筒工作模式（按位读写）
    /// </summary>
    public enum eIntercomMicMode:int
    {
        //录音源
        REC_SOURCE_LINE		    = 0x01,			   //0：选择MIC 1：线路选择	
		//支持多国语言
        RUN_LANGUAGE_CH		    = 0x01,			   //0：英语    1：中文
        //DHCP节能模式
       DHCP_POWER_SAVE          = 0x01,			   //0：正常    1：节能模式
       //DHCP是否开启控制寄存器
       DHCP_CTL_DISABLE         = 0x01,		       //0：开启    1：禁用
        //Server端模式
       SERVER_MODE_ENABLE       = 0x01,		       //0：Server服务器禁用，接收主Server服务器参数设置   1：Server服务器启动设置
    }// 对讲话筒工作模式

    public enum eIntercomPanel
    {
        /// <summary>
        /// Bits 0 to 5 mark which panel parameter groups changed, so a full mask is 0x3F.
        /// </summary>
        INTERCOM_PANEL_WORK_ST_FLAG = 0x01 << 0,    //工作状况主动更新标志
        INTERCOM_PANEL_NET_PARAMETER_FLAG = 0x01 << 1,  //网络参数更新标志
        INTERCOM_PANEL_EQT_NAME_FLAG = 0x01 << 2,       //对讲装置名称更新标志
        INTERCOM_PANEL_CALL_PARAMETER_FLAG = 0x01 << 3,//呼叫状态参数更新标志
        INTERCOM_PANEL_VBT_FLAG = 0x01 << 4,            //音量参数
        INTERCOM_PANEL_TRG_FLAG = 0x01 << 5,            //触发参数
    }

    public enum ePhoneIUp
    {
        /// <summary>
        /// Bits 0 to 4 are update flags. The members from PI_MAX_GRP_CTN down are size limits that
        /// share this enum.
        /// </summary>
        PI_UP_NET_PARAMETER_FLAG = 0x01 << 0,       //网络参数更新标志
        PI_UP_LOCAL_VTB_VOL_FLAG = 0x01 << 1,       //本地音量更新标志
        PI_UP_EQT_NAME_FLAG = 0x01 << 2,            //终端名称更新标志
        PI_UP_MUL_CFG_FLAG = 0x01 << 3,             //倍频发送更新标志
        PI_UP_WORK_ST_FLAG = 0x01 << 4,             //工作状况主动更新标志

        /// <summary>
        /// PI_MAX_GRP_CTN is 6, which is 0b110, so it overlaps flag bits 1 and 2 and must not be
        /// tested as a flag.
        /// </summary>
        PI_MAX_GRP_CTN              = 6,                //最大分组数
        PI_GRP_MAX_EQT_SEL_CTN      = 200,              //单组装置最大值
        /// <summary>
        /// Lengths for user code, phone number and group number fields: 4, 12 and 12.
        /// </summary>
        PI_USER_CODE_LEN            = 4,                //用户代码
        PI_PHONE_NUMBER_LEN         = 12,               //电话号码
        PI_GROUP_MAX_LEN            = 12,               //最大组号
    }

    /// <summary>
    /// 远程话筒功能键类型
    /// </summary>
    public enum eRmFnType:int
    {
        /// <summary>
        /// Remote mic key types run from 0, while eIntercomMicFnType uses other numbers for the
        /// same names, so never cast between the two enums.
        /// </summary>
        FK_PAGING                   = 0,               //寻呼
        FK_SD                       = 1,               //SD卡
        FK_LINE_AUDIO               = 2,               //线路音频
        FK_SERVER                   = 3,               //服务器
        /// <summary>
        /// Up to 12 function keys, each with an audio index below 200.
        /// </summary>
        MAX_FN_QT                   = 12,              //功能键最大数目
        MAX_FN_TUNE_INDEX_QT        = 200,             //功能键音频索引最大数目
    }// 远程话筒功能键类型

    /// <summary>
    /// 集成音响状态
    /// </summary>
    public enum eSmaUpFlag:int
    {
        /// <summary>
        /// Two update bits, 0x01 and 0x02.
        /// </summary>
        SMA_UP_WORK_ST              = 0x01 << 0,       //工作状况主动更新标志
        EQT_CFG_FLAG                = 0x01 << 1,       //设备配置更新标志
    }// 集成音响状态

    /// <summary>
    /// 设备在线离线判断
    /// </summary>
    public enum eOnOffline:int
    {
        /// <summary>
        /// Count of offline ticks, 6, kept as an enum value so it can be used as an integer
        /// constant.
        /// </summary>
        EQPMENT_OFFLINE_CTN         = 6,               //离线计数
    }
}
