using System;

namespace SelmeTro.Media.Wave.native
{
    /// <summary>
    /// 输出委托
    /// </summary>
    /// <param name="hdrvr"></param>
    /// <param name="uMsg"></param>
    /// <param name="dwUser"></param>
    /// <param name="dwParam1"></param>
    /// <param name="dwParam2"></param>
    internal delegate void waveOutProc(IntPtr hdrvr, int uMsg, int dwUser, int dwParam1, int dwParam2);
    /// <summary>
    /// 输入委托
    /// </summary>
    /// <param name="hdrvr"></param>
    /// <param name="uMsg"></param>
    /// <param name="dwUser"></param>
    /// <param name="dwParam1"></param>
    /// <param name="dwParam2"></param>
    internal delegate void waveInProc(IntPtr hdrvr, int uMsg, int dwUser, int dwParam1, int dwParam2);
}
