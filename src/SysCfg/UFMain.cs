/*
 * Declares two bit-flag enums, one for log-file backup choices and one for which main-window
 * panels are displayed. Each member is a single bit, so members OR together into one mask without
 * overlap.
 */
using System.Windows.Media.Animation;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Resources;
using System.Windows.Interop;
using System.Windows.Controls.Primitives;
using SelmeTro.SysCfg;
using System.Windows.Threading;

using System.Diagnostics;   //Process类
using SelmeTro.Other;


namespace SelmeTro.SysCfg
{
    /// <summary>
    /// 日志文件备份
    /// </summary>
    public enum eLogFliesBackup
    {
        LOG_FILES_LARGE_ENABLE_PROMPT = 0x01 << 0,  //占用大量磁盘提示
        LOG_FILES_DEL_IT = 0x01 << 1,               //删除该文件
        LOG_FILES_MORE_THRN_1G = 0x01 << 2,         //日志文件大于1G
    }// 日志文件备份

    /// <summary>
    /// 窗口操作控制
    /// </summary>
    public enum eWndDisplayStCtl
    {
        /// <summary>
        /// With all four panel flags set the mask is 0x0F; mask &amp; ~flag clears one flag without
        /// touching the others.
        /// </summary>
        TERMINL_LIST_DISPLAY_CTL    = 0x01 << 0,//终端列表显示控制
        GROUP_LIST_DISPLAY_CTL      = 0x01 << 1,//分组列表显示控制
        NET_PLAYER_DISPLAY_CTL      = 0x01 << 2,//联网播放显示控制
        EXECUTE_INFO_DISPLAY_CTL    = 0x01 << 3,//执行信息显示控制
    }
}
