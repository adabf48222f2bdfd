/*
 * Password prompt: pressing Enter in the password box or clicking the confirm button hands the
 * typed text to the GetUserCodeHandlerMsg subscribers and then closes the window. Closing the
 * window any other way reports nothing.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SelmeTro.SysCfg
{
    /// <summary>
    /// AdvCfgPasswordSure.xaml 的交互逻辑
    /// </summary>
    public partial class AdvCfgPasswordSure : Window
    {
        public event EventHandler GetUserCodeHandlerMsg;

        public AdvCfgPasswordSure()
        {
            InitializeComponent();

            tboxUserCodeCtl.Focus();
        }

        private void CodeComply()
        {
            if (GetUserCodeHandlerMsg != null)
            {
                // The password is passed as the event's sender argument, with null event args, so
                // subscribers must read it from sender.
                GetUserCodeHandlerMsg(tboxUserCodeCtl.Password, null);
            }

            this.Close();
        }

        private void tboxUserCodeCtl_KeyDown(object sender, KeyEventArgs e)
        {
            CommFunction.KeyInputSpaceDet(e);

            if (e.Key == Key.Enter)
            {
                CodeComply();
            }
        }

        private void btn_sure_Click(object sender, RoutedEventArgs e)
        {
            CodeComply();
        }
    }
}
