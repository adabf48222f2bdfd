using System.Windows;
using System.Windows.Controls;
using SelmeTro.UserProgramTiming;



namespace SelmeTro.UserProgramTiming
{
    /// <summary>
    /// 终端播放模式
    /// </summary>
    public enum eTimeTunePlayMode
    {
        /// <summary>
        /// These values match eNePlayMode 0 to 4 one for one.
        /// </summary>
        LIST_PLAY       = 0x00,  //列表播放
        ORDER_PLAY      = 0x01,  //顺序播放
        ONE_REPEAT_PLAY = 0x02,   //单曲循环播放
        ONE_SINGLE_PLAY = 0x03,    //单曲播放
        RANDOM_PLAY     = 0x04,    //随机播放
    }
    /// <summary>
    /// 任务单元播放状态
    /// </summary>
    public enum ProgramExeStEnum
    {
        /// <summary>
        /// 0 to 2 name the reason a program cannot run. 3 is stopped and 4 is running.
        /// </summary>
        PROGRAM_NONE_DEV        =   0,      //无可用设备
        PROGRAM_NONE_TUNE       =   1,      //无可用素材
        PROGRAM_NONE_TERMINAL   =   2,      //无终端
        PROGRAM_STOP            =   3,      //无任务
        PROGRAM_RUNNING         =   4,      //执行任务
    }
}
