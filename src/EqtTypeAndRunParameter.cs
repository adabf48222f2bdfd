/*
 * Defines numeric codes for device kinds and for system run-parameter entries. eSysEqtType mixes
 * three code sets in one enum: main types 0 to 20, short aliases that reuse those values, and
 * extended-type codes that restart at 0 and so coincide with the server type numbers.
 */
using System.Windows;

namespace SelmeTro
{
    /// <summary>
    /// 设备类型
    /// </summary>
    public enum eSysEqtType
    {
        /// <summary>
        /// EX_TYPE_ members reuse 0 to 3, so Enum.GetName or ToString on a value such as 1 may
        /// return TYPE_SYSTEM_SERVER01 or an EX_TYPE_ name, and a switch cannot use both names as
        /// case labels.
        /// </summary>
        TYPE_SYSTEM_SERVER          = 0,        //主服务器
        TYPE_SYSTEM_SERVER01        = 1,        //服务器01
        TYPE_SYSTEM_SERVER02        = 2,        //服务器02
        TYPE_SYSTEM_SERVER03        = 3,        //服务器03
        TYPE_SYSTEM_SERVER04        = 4,        //服务器04
        TYPE_SYSTEM_SERVER05        = 5,        //服务器05
        TYPE_SYSTEM_SERVER06        = 6,        //服务器06
        TYPE_SYSTEM_SERVER07        = 7,        //服务器07
        TYPE_SYSTEM_SERVER08        = 8,        //服务器08
        TYPE_INTERCOM_MIC           = 9,        //对讲话放
        TYPE_MICROPHONE             = 10,       //远程话放
        TYPE_TERMINAL_AMP           = 11,       //终端功放
        TYPE_SMALLPOX_SPEAKER       = 12,       //集成音响
        TYPE_WALL_HANGING_SPEAKER   = 13,       //壁挂
        TYPE_INTERCOM_PANEL         = 14,       //话放
        TYPE_FIRE_INTERFACE         = 15,       //火灾
        TYPE_AUDIO_ENCODE           = 16,       //编码器
        TYPE_AUDIO_DECODER          = 17,       //解码器
        TYPE_PHONE_INTERFACE        = 18,       //电话接囗（网关接囗）
        TYPE_POWER_SEQUENTIAL       = 19,       //电源通讯板
        TYPE_UNDEFINE_EQT           = 20,    //未知设备

        //设备类型别名（TerminalView 使用）
        SYSTEM_AMP                  = TYPE_TERMINAL_AMP,
        SYS_TYPE_SMA_B              = TYPE_SMALLPOX_SPEAKER,
        SYSTEM_CHIEF_F              = TYPE_FIRE_INTERFACE,
        SYSTEM_EN                   = TYPE_AUDIO_ENCODE,
        SYSTEM_SPK                  = TYPE_AUDIO_DECODER,
        SYSTEM_TEL                  = TYPE_PHONE_INTERFACE,
        /// <summary>
        /// SYSTEM_MAX equals 19, so any bound taken from it stops before TYPE_UNDEFINE_EQT at 20.
        /// </summary>
        SYSTEM_MAX                  = TYPE_POWER_SEQUENTIAL,    //最大的设备类型
        Amp                         = TYPE_TERMINAL_AMP,
        Min                         = TYPE_SMALLPOX_SPEAKER,
        Enc                         = TYPE_AUDIO_ENCODE,
        Dec                         = TYPE_AUDIO_DECODER,
        Phone                       = TYPE_PHONE_INTERFACE,

        //设备类型扩展分类
        EX_TYPE_MAIN_TYPE           =   0,  //主设备类型，默认
        //壁挂相关扩展类型，参考最新的EX_TYPE_WALL_HANGING_**
        EX_TYPE_WALL_HANGING        =   1,  //壁挂
        EX_TYPE_WALL_HORN           =   2,  //壁挂喇叭
        EX_TYPE_YIZHU               =   3,  //壁挂扬声器

        //设备类型扩展分类2，主要针对壁挂类型机种，标记是可输入播放的终端，或者只用于播放的终端
        EX_TYPE_WALL_HANGING_NORMAL     = 0,    //普通壁挂
        /// <summary>
        /// Each extended set restarts its numbering, so the value 1 alone cannot tell
        /// EX_TYPE_WALL_HANGING, EX_TYPE_WALL_HANGING_DECODE and EX_TYPE_DEC_ZONE apart.
        /// </summary>
        EX_TYPE_WALL_HANGING_DECODE     = 1,    //智能解码器

        //设备类型扩展分类3，主要针对壁挂类型机种，标记解码器类型以及分区信息
        EX_TYPE_DEC_ZONE                = 1,       //16分区
        EX_TYPE_DEC_SINGLE              = 2,       //单区
        EX_TYPE_DEC_FULL                = 3,      //全信道IP解码
    }

    /// <summary>
    /// 系统运行参数项
    /// </summary>
    public enum eSysRunparameter
    {
        /// <summary>
        /// Entries run consecutively from 0 to 5, giving six distinct keys with no gaps.
        /// </summary>
        LAST_SEL_USER       =   0,  //上次登录用户名
        USER_LANGUGE        =   1,  //界面语言
        GROUP_IP            =   2,  //组播地址
        GROUP_PORT          =   3,  //端囗号码
        SEL_ADAP_INDEX      =   4,  //选择的网络适配器
        LOG_REC             =   5,  //LOG日志记录
    }

}
