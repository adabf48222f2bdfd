/*
 * Maps the terminal kinds used in monitor settings onto the system equipment type codes, so a
 * value can be cast to and from eSysEqtType; MONITOR_TERMINAL alone carries its own literal value.
 */
namespace SelmeTro.Terminal
{
    /// <summary>
    /// 终端类型（监听设置），MONITOR_TERMINAL 为配置更新标志
    /// </summary>
    public enum eTerminalEqpType
    {
        MONITOR_TERMINAL    = 0x08,                                     //更新标志：ID、优先级及监听参数
        SMA_ENCODER         = (int)eSysEqtType.TYPE_SMALLPOX_SPEAKER,   //集成音响
        ENCODER             = (int)eSysEqtType.TYPE_AUDIO_ENCODE,       //编码器（同时为更新标志 0x10：音量及本地监听）
        AD_BOARD            = (int)eSysEqtType.TYPE_AUDIO_DECODER,      //解码器
        PHONE_INTERCEPT     = (int)eSysEqtType.TYPE_PHONE_INTERFACE,    //电话接囗
    }
}
