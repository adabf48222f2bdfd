using System.Windows;

namespace SelmeTro.Other
{
    /// <summary>
    /// 固件下载窗口高度
    /// </summary>
    public enum eBinDnWndHight
    {
        /// <summary>
        /// Window heights in WPF device-independent units.
        /// </summary>
        WND_NORMAL_HIGHT = 85,

    }// 固件下载窗口高度

    /// <summary>
    /// 音频文件窗口高度
    /// </summary>
    public enum eAudioFilesWndHight
    {
        /// <summary>
        /// The window grows from 463 to 705 while a task runs, an increase of 242.
        /// </summary>
        AUDIO_FILES_WND_NORMAL_HIGHT    =   463,
        AUDIO_FILES_WND_RUN_HIGHT       =   705,
    }// 音频文件窗口高度
}
