/*
 * A dialog that hosts a TimingCtl built from the given time string and flag. OK raises
 * timingChangedMsg with the control's GetCalendar string and then closes the window; Exit closes
 * without raising it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using SelmeTro.UsreTimingControl;

namespace SelmeTro
{
    /// <summary>
    /// SetTimingTimeWind.xaml 的交互逻辑
    /// </summary>
    public partial class SetTimingTimeWind : Window
    {
        TimingCtl timingCtl;
        /// <summary>
        /// 时间修改完毕响应函数
        /// </summary>
        public event EventHandler timingChangedMsg;

        public SetTimingTimeWind(string dhmsstr, bool dayHidleFlag)
        {
            this.InitializeComponent();
            timingCtl = new TimingCtl(dhmsstr, dayHidleFlag);
            stackpTimeCtl.Children.Add(timingCtl);
        }

        /// <summary>
        /// 确定按钮响应
        /// </summary>
        private void btnOkCtl_Click(object sender, RoutedEventArgs e)
        {
            // The string is passed in the sender slot, so handlers must cast sender to string, not
            // to this window.
            String tmpstr = timingCtl.GetCalendar();
            if (timingChangedMsg != null)
                timingChangedMsg(tmpstr, e);

            this.Close();
        }
        /// <summary>
        /// 退出按钮响应
        /// </summary>
        private void btnExitCtl_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
