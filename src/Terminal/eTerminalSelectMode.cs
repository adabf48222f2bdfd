/*
 * Lists three terminal-selection modes numbered 0 to 2, as distinct values rather than combinable
 * flags.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;

namespace SelmeTro.Terminal
{
    /// <summary>
    /// 终端配置模式
    /// </summary>

    public enum eTerminalSelectMode
    {
        SINGLE_SEL          =   0,//ctrl单选模式
        MOUSE_MUL_SEL       =   1,//鼠夹框选中
        KEY_MOUSE_MUL       =   2,//ctrl+鼠标框框选
    }
}
