namespace SelmeTro
{
    /// <summary>
    /// 远程话筒状态
    /// </summary>
    public enum eRemoteMicUp:int
    {
        /// <summary>
        /// The remote mic uses bits 0 to 4, high to low, so a full mask is 0x1F.
        /// </summary>
        RM_MIC_UP_TRG_FLAG              = 0x01 << 4,    //触发配置更新标志
        RM_MIC_UP_NET_PARAMETER_FLAG    = 0x01 << 3,    //网络参数更新标志
        RM_MIC_UP_LOCAL_NAME_FLAG       = 0x01 << 2,    //对讲机名称更新标志
        RM_MIC_UP_PROMPT_FLAG           = 0x01 << 1,    //语音提示配置更新标志
        RM_MIC_UP_WORK_ST_FLAG          = 0x01 << 0,    //工作状况主动更新标志

    }// 远程话筒状态


    /// <summary>
    /// 多国语言提示配置标志位
    /// </summary>
    public enum ePromptCfgFlag
    {
        /// <summary>
        /// One bit per prompt event, bits 0 to 6, so enabling every prompt gives 0x7F.
        /// </summary>
        MIC_PUSH            = 0x01 << 0,    //对讲机推话筒提示
        MIC_PICKUP          = 0x01 << 1,    //对讲机拾话筒提示
        INTERCOM_CALLING    = 0x01 << 2,    //正在呼叫
        INTERCOM_CALLED     = 0x01 << 3,    //接受呼叫
        INTERCOM_NOT_ACK    = 0x01 << 4,    //无人应答
        INTERCOM_BUSY       = 0x01 << 5,    //正在通话
        INTERCOM_CANCEL     = 0x01 << 6,    //取消呼叫
    }// 多国语言提示配置标志位

}
