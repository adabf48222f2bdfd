namespace SelmeTro
{
    /// <summary>
    /// 日志显示列表中的一行: 时间, 内容
    /// </summary>
    public class CLogDisplay
    {
        /// <summary>
        /// 日志时间
        /// </summary>
        public string StrLogTime { get; set; }

        /// <summary>
        /// 日志内容
        /// </summary>
        public string StrLogContent { get; set; }
    }
}
