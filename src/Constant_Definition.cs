using System.Windows;

namespace SelmeTro
{
    public enum eTrgMode            //触发模式
    {
        /// <summary>
        /// Bits 0 to 6 of the trigger mode byte, so a full mask is 0x7F.
        /// </summary>
        TRG_ENABLE_CFG          =   0x01,       //使能控制
        TRG_BUSINESS_CFG        =   0x01 << 1,  //业务类型
        TRG_MODE_OPEN_CFG       =   0x01 << 2,  //关触发--状态
        TRG_TYPE_MOMENTARY_CFG  =   0x01 << 3,  //瞬时--持续
        TRG_RELAY_CFG_OPEN_ST   =   0x01 << 4,  //常闭--常开
        TRG_RELAY_OUT_MODE      =   0x01 << 5,  //输出类型
        TRG_24VRELAY_OUT        =   0x01 << 6,  //外部源

        /// <summary>
        /// These two reuse bits 3 and 2, so they share values with TRG_TYPE_MOMENTARY_CFG and
        /// TRG_MODE_OPEN_CFG and must be read from a different status byte.
        /// </summary>
        TRG_RELAY_ST_OPEN       =   0x01 << 0x03,   //使能联动状态控制
        TRG_ACTION_ST           =   0x01 << 0x02,   //联动触发动作状态控制
    }

    public enum eTrgConst
    {
        /// <summary>
        /// The maximum trigger delay, 300, in the unit given beside it.
        /// </summary>
        TRG_MAX_DELAY_TIME      =   300,    //单位：毫秒

        /// <summary>
        /// The message codes restart at 0 for each device family, so a code is read only together
        /// with its device type.
        /// </summary>
        TRG_MIC_MSG_NONE        =   0   ,   //无消息
        TRG_MIC_MSG_NET         =   1   ,   //网络音源1
        TRG_MIC_MSG_LOCAL_SD    =   2   ,   //本地话放 SD卡
        TRG_MIC_MSG_LOCAL_LINE  =   3   ,   //本地话放 线路

        TRG_RM_MSG_NONE         =   0   ,   //外部话筒 无
        TRG_RM_MSG_NET          =   1   ,   //外部话筒 网络音频
        TRG_RM_MSG_LOCAL_LINE   =   2   ,   //外部话筒 本地线路

        /// <summary>
        /// These amplifier codes 0 to 5 equal the TRG_MSG_* values in eTrgMsgType.
        /// </summary>
        TRG_AMP_MSG_NONE        =   0   ,   //无消息
        TRG_AMP_MSG_NET_AUDIO   =   1   ,   //音频源
        TRG_AMP_MSG_PANEL_MIC   =   2   ,   //本地话放
        TRG_AMP_MSG_REAR_MIC    =   3   ,   //话放MIC
        TRG_AMP_MSG_REAR_LINE01 =   4   ,   //话放线路01
        TRG_AMP_MSG_REAR_LINE02 =   5   ,   //话放线路02

        TRG_SMALLPOS_MSG_NONE   =   0   ,   //音响 无
        TRG_SMALLPOS_MSG_NET    =   1   ,   //音响网络音频

        TRG_WALL_MSG_NONE       =   0   ,   //壁挂 无
        TRG_WALL_MSG_NET        =   1   ,   //壁挂网络音频
        TRG_WALL_MSG_MIC        =   2   ,   //壁挂话放本地外部源MIC
        TRG_WALL_MSG_LINE       =   3   ,   //壁挂话放本地外部源LINE

        TRG_FIRE_MSG_NONE       =   0   ,   //火灾联动 无
        TRG_FIRE_MSG_NET        =   1   ,   //火灾联动 网络
    }

    public enum eTrgMsgType
    {
        /// <summary>
        /// Trigger source codes. Each device family's group restarts at 0.
        /// </summary>
        TRG_MSG_NONE                =   0,           //无消息
        TRG_MSG_NET_AUDIO           =   1,           //音频源
        TRG_MSG_PANEL_MIC           =   2,           //本地话放
        TRG_MSG_REAR_MIC            =   3,           //话放MIC
        TRG_MSG_REAR_LINE01         =   4,           //话放线路01
        TRG_MSG_REAR_LINE02         =   5,          //话放线路02

        MIC_TRG_MSG_NONE            =   0,           //无消息
        MIC_TRG_MSG_NET             =   1,           //网络音源1
        MIC_TRG_MSG_LOCAL_SD        =   2,           //本地话放 SD卡音频
        MIC_TRG_MSG_LOCAL_LINE      =   3,           //本地话放 线路

        RM_TRG_MSG_NONE             =   0,           //无消息
        RM_TRG_MSG_LINE             =   1,           //线路输入
        RM_TRG_MSG_SERVER           =   2,           //服务器1
        /// <summary>
        /// TRG_SERVER_TYPE is 1 and collides with other members set to 1.
        /// </summary>
        TRG_SERVER_TYPE             =   1,           //服务器类型
    }// 触发源枚举类型

    /// <summary>
    /// 触发配置修改类型
    /// </summary>
    public enum eXmlTrgMdfType
    {
        /// <summary>
        /// 0 means the audio list was changed and 1 means the terminal list.
        /// </summary>
        TUNE_LIST                   =   0,           //音频列表
        TYPE_TUNE_LIST              =   TUNE_LIST,
        TERMINAL_LIST               =   1,           //终端列表
    }
}//SelmeTro
