/*
 * Lets the user pick one of three decoder types and reports the choice when the window closes.
 * Each option click checks only its own control and stores 0, 1 or 2 in a field.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SelmeTro.TerminalConfig
{
    /// <summary>
    /// DecoderTypeSelWd.xaml 的解釋
    /// </summary>
    public partial class DecoderTypeSelWd : Window
    {
        /// <summary>
        /// Selected type code; it stays 0 if no option is clicked, so closing without a choice
        /// reports 0.
        /// </summary>
        int i;
        public DecoderTypeSelWd()
        {
            InitializeComponent();
            
        }
        //解碼器類型
        public event EventHandler GetSelTerminalTypeHandlerMsg;
        private void RetuneSelType(int i)
        {
            if (GetSelTerminalTypeHandlerMsg != null)
            {
                // The code is passed as the boxed sender with null event args, so subscribers must
                // unbox it as int.
                GetSelTerminalTypeHandlerMsg(i, null);
            }
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                this.Close();
            }
        }

        /// <summary>
        /// Reporting here rather than in the OK handler covers Enter, the OK button and any other
        /// close.
        /// </summary>
        private void Window_Closed(object sender, EventArgs e)
        {
            RetuneSelType(i);
        }
        //標準最佳性能解碼器
        private void sdecoder_Click(object sender, RoutedEventArgs e)
        {
            // Clearing the other two keeps exactly one option checked.
            sdecoder.IsChecked = true;
            zsdecoder.IsChecked = false;
            ddecoder.IsChecked = false;
            i = 0;
        }
        //個人，最佳性價比設備
        private void zsdecoder_Click(object sender, RoutedEventArgs e)
        {
            sdecoder.IsChecked = false;
            zsdecoder.IsChecked = true;
            ddecoder.IsChecked = false;
            i = 1;
        }
    //教學校園和監察系統大解碼器
        private void ddecoder_Click(object sender, RoutedEventArgs e)
        {
            sdecoder.IsChecked = false;
            zsdecoder.IsChecked = false;
            ddecoder.IsChecked = true;
            i = 2;
        }

        private void btOk_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }


        
    }
}
