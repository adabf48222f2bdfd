/*
 * Shows a volume slider for one terminal and reports every slider change to subscribers as a
 * CEqtVolCtlBuf carrying the terminal number, the all-terminals checkbox state and the new volume.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Media;
using Microsoft.Win32;



namespace SelmeTro.TerminalConfig
{
    //终端控制面板
    public class CEqtVolCtlBuf
    {
        public Int32 eqtID;
        public bool allEqtFlag;
        public byte curVolValue;

        #region 构造函数
        public CEqtVolCtlBuf()
        {
        }
        #endregion

    }

    /// <summary>
    /// 音量控制窗口
    /// </summary>
    public partial class VolumeCtlWnd : Window
    {

        CTerminalInfo termianlBuf;
        //声明事件
        public event EventHandler EqtVolumeCtlHandlerMsg; 
                
        public VolumeCtlWnd(CTerminalInfo tmbf)
        {
            this.InitializeComponent();
   			
            // Must be set before the slider value, because setting the slider can fire the change
            // handler, which reads this buffer.
            this.termianlBuf = tmbf;
            this.sliderOutputVolCtl.Value = this.termianlBuf.EqtVolume;

            eqtVolumeCtlWndCtl.Title = "' " + this.termianlBuf.EqtName + " ' " + this.TryFindResource("panel_titlevol");
        }

        private void sliderOutputVolCtl_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            CEqtVolCtlBuf obj = new CEqtVolCtlBuf();
            obj.allEqtFlag = this.checkboxAllEqtVolCtl.IsChecked == true;
            // The cast truncates, so a slider value of 37.8 becomes 37.
            obj.curVolValue = (byte)this.sliderOutputVolCtl.Value;
            obj.eqtID = this.termianlBuf.EqtNum;

            if (EqtVolumeCtlHandlerMsg != null)
            {
                // Subscribers receive the buffer as the sender, and the event arguments are null.
                EqtVolumeCtlHandlerMsg(obj, null);
            }
        }
    }
}
