/*
 * Shows a window listing equipment names. The constructor loads the XAML layout, then InitUI
 * titles the window with a resource string plus the item count and fills the list box.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace SelmeTro.SysCfg
{
    /// <summary>
    /// ErrorEqtList.xaml 的交互逻辑
    /// </summary>
    public partial class ErrorEqtList : Window
    {
        public ErrorEqtList()
        {
            this.InitializeComponent();
           
        }
        /// <summary>
        /// 初始化错误设备列表
        /// </summary>
        /// <param name="eqtlist">设备列表</param>
        public void InitUI(List<string> eqtlist)
        {
            // If the resource is missing, the cast gives null and the title reads " [ 3 ] " for
            // three items.
            wndErrorEqtList.Title = (TryFindResource("panel_mdferroreqtlisttext") as string) + " [ " + eqtlist.Count.ToString() + " ] ";
            //添加列表设备项
            foreach (var item in eqtlist)
            {
                // Items are appended, so a second InitUI call duplicates entries.
                lboxErrorTerminalList.Items.Add(item);
            }
        }
    }
}
