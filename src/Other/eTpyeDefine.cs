/*
 * Device types and extended types for terminal icons in user management, each member taking its
 * number from an eSysEqtType member so the two stay equal. eTpyeDefine gives a terminal's main
 * type; eSpeaker, eSwitchPanel and eDecoder give the extended type read alongside a speaker,
 * wall-panel or decoder main type.
 */
namespace SelmeTro.Other
{
    /// <summary>
    /// 设备类型（用户管理中的终端图标，数值同 eSysEqtType）
    /// </summary>
    public enum eTpyeDefine
    {
        /// <summary>
        /// The casts copy whatever number eSysEqtType holds, so renumbering there changes these
        /// too; member names here and there differ, so match types by value.
        /// </summary>
        TYPE_INTERCOM           = (int)eSysEqtType.TYPE_INTERCOM_MIC,           //对讲话放
        TYPE_PM300_BOX          = (int)eSysEqtType.TYPE_MICROPHONE,             //远程话放
        TYPE_SWITCH_LTER        = (int)eSysEqtType.TYPE_TERMINAL_AMP,           //终端功放（机柜）
        TYPE_SPEAKER            = (int)eSysEqtType.TYPE_SMALLPOX_SPEAKER,       //集成音响
        TYPE_SWITCH_PANEL       = (int)eSysEqtType.TYPE_WALL_HANGING_SPEAKER,   //壁挂
        TYPE_INTERCOM_PANEL     = (int)eSysEqtType.TYPE_INTERCOM_PANEL,         //话放
        TYPE_FIRE_INTERFACE     = (int)eSysEqtType.TYPE_FIRE_INTERFACE,         //火灾
        TYPE_ENCODER            = (int)eSysEqtType.TYPE_AUDIO_ENCODE,           //编码器
        TYPE_DECODER            = (int)eSysEqtType.TYPE_AUDIO_DECODER,          //解码器
        TYPE_PHONE              = (int)eSysEqtType.TYPE_PHONE_INTERFACE,        //电话接囗
        TYPE_POWER_M            = (int)eSysEqtType.TYPE_POWER_SEQUENTIAL,       //电源通讯板
    }

    /// <summary>
    /// 集成音响扩展类型
    /// </summary>
    public enum eSpeaker
    {
        /// <summary>
        /// TYPE_SPEAKER_TAPCEL and eDecoder.TYPE_DECODER both use EX_TYPE_MAIN_TYPE and so share a
        /// number; an extended type only means something next to its main type.
        /// </summary>
        TYPE_SPEAKER_TAPCEL     = (int)eSysEqtType.EX_TYPE_MAIN_TYPE,   //吸顶
        TYPE_SPEAKER_WHSPEAKER  = (int)eSysEqtType.EX_TYPE_WALL_HANGING,//壁挂
        TYPE_SPEAKER_HORN       = (int)eSysEqtType.EX_TYPE_WALL_HORN,   //喇叭
        TYPE_SPEAKER_YIZHU      = (int)eSysEqtType.EX_TYPE_YIZHU,       //音柱
    }

    /// <summary>
    /// 壁挂扩展类型
    /// </summary>
    public enum eSwitchPanel
    {
        TYPE_SWITCH_PANEL_MULT  = (int)eSysEqtType.EX_TYPE_WALL_HANGING_DECODE,    //扩展类型1
    }

    /// <summary>
    /// 解码器扩展类型
    /// </summary>
    public enum eDecoder
    {
        TYPE_DECODER                    = (int)eSysEqtType.EX_TYPE_MAIN_TYPE,   //解码器
        TYPE_DECODER_MIDDLEWAREZ        = (int)eSysEqtType.EX_TYPE_DEC_ZONE,    //8分区解码器
        TYPE_DECODER_CAPACITY_1200W     = (int)eSysEqtType.EX_TYPE_DEC_SINGLE,  //监听解码器
        TYPE_DECODER_CAPACITY_1200W_2   = (int)eSysEqtType.EX_TYPE_DEC_FULL,    //对讲按键解码器
    }
}
