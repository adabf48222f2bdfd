/*
 * Supplies shared message-box caption text from the current language resources through the static
 * mhead instance. The caption is looked up again on each read, so it follows a language switch
 * made by replacing the application's merged language dictionary.
 */
using System.Windows;

///////////////////////////////////////////////////////////////////////////////////////////////////
// * 功能: 公共字符串辅助类
// * 描述：提供消息框标题等公共字符串，文字取自当前语言字典
///////////////////////////////////////////////////////////////////////////////////////////////////
namespace SelmeTro.language
{
    public static class BaseStrClassHlper
    {
        /// <summary>
        /// 消息框标题字符串
        /// </summary>
        public static readonly CMessageBoxHead mhead = new CMessageBoxHead();

        public class CMessageBoxHead
        {
            /// <summary>
            /// 信息提示框标题，取当前语言的 "pangel_TIPS"，语言字典未载入时为 "Information"
            /// </summary>
            public string mBoxInformationMsgName
            {
                get
                {
                    string name = null;
                    // Without a running WPF application there are no resources to search, so the
                    // fallback caption is returned.
                    if (Application.Current != null)
                    {
                        name = Application.Current.TryFindResource("pangel_TIPS") as string;
                    }
                    return name ?? "Information";
                }
            }
        }
    }
}
