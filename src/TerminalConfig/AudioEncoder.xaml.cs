/*
 * public void GetSpecifyTerminalCallback(ObservableCollection<CTerminalInfo> terminal)这个函数虽然跟其他终端页面的相关
 * 函数名不同，但是此函数却是起到相同的作用，是由主页面把操作后终端信息传过回设置页面的函数，因为目前系统对此终端类型的设置
 * 无针对终端实际型号的判断功能（编码器暂时为通用的）的原因命名不同而已。
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Collections.ObjectModel;
using System.Net;

namespace SelmeTro.TerminalConfig
{
    /// <summary>
    /// AudioEncoder.xaml 的交互逻辑
    /// </summary>
    public partial class AudioEncoder : Page
    {
        /// <summary>
        /// Holds the terminal handed to InitParameterAndUpUI. Every handler reads and writes its
        /// encodeCfg, so InitParameterAndUpUI must run before any user handler can fire. Only
        /// sliderMonitorVolCtl_ValueChanged checks it for null.
        /// </summary>
        CTerminalInfo tBuf;
        /// <summary>
        /// Shared common-parameter panel. It is re-initialised with each terminal and placed into
        /// spEqtComParam only once.
        /// </summary>
        public TermianlComm tcomp = new TermianlComm();
        /// <summary>
        /// Network-attribute panel, handled the same way as tcomp: re-initialised on each load and
        /// added to spTerminalNetAtbCtl only once.
        /// </summary>
        public EqtNetworkAttributes netAtrb = new EqtNetworkAttributes();
        /// <summary>
        /// Tells GetNewTime which time the dialog is editing. A value of 1 means the start time and
        /// 2 means the stop time. It is set by the two time buttons just before their dialog opens.
        /// </summary>
        byte whoCallTime;
        /// <summary>
        /// Sent as the sender of GetSystTerminalHandlerMsg. It is rebuilt in InitParameterAndUpUI
        /// with the encoder's EqtType, and enableFilter is set on it just before each raise.
        /// </summary>
        CIntercomDestEqtPar idp;

        //此标志记录主设备参数是否修改，如编码器的，那么在关闭此页面退出之前应提示保存。
        bool samplingParaMdfFlag;

        public AudioEncoder()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Raised with idp as sender and null event args whenever output terminals must be picked.
        /// This happens from the add menu, from a double-click on the list with nothing selected,
        /// and when applying with an empty list and declining select-all.
        /// </summary>
        public event EventHandler GetSystTerminalHandlerMsg;
        //此函数是提供好编码器采集终端设备函数回调
        public void GetSpecifyTerminalCallback(ObservableCollection<CTerminalInfo> terminal)
        {
            // An empty collection changes nothing, and the modified flag is left as it was.
            if (terminal.Count <= 0)
            {
                return;
            }

            bool existFlag;
            // Each incoming terminal is merged into GrpEqtIdList. A terminal already in the list
            // at most gets its zone updated, and a new one is appended.
            foreach (CTerminalInfo itm in terminal)
            {
                existFlag = false;
                CEqtIndex t;
                for (int i = 0; i < tBuf.encodeCfg.GrpEqtIdList.Count; i++)
                {
                    // Entries match on EqtNum cast to UInt16, the same value stored by the
                    // CEqtIndex constructor below.
                    if (tBuf.encodeCfg.GrpEqtIdList[i].EqtIndex == (UInt16)itm.EqtNum)
                    {//这个是在编码器选择终端设备时，如果设备是广告器且有区域输出时当之前无区域信息时更改原有列表的广告器的输出置入原有列表
                        // On an existing entry, only a terminal with EqtType 17 and EqtExType 1
                        // whose SelZone differs gets its stored zone status replaced. Every other
                        // match is left untouched.
                        if (itm.EqtType == 17 && itm.EqtExType == 1 && tBuf.encodeCfg.GrpEqtIdList[i].EqtOutZoneStatuse != itm.SelZone)
                        {
                            tBuf.encodeCfg.GrpEqtIdList[i].EqtOutZoneStatuse = itm.SelZone;
                            SetMdfFlag(true);
                        }
                        // This is set on any match, even without a zone change, so an already
                        // listed terminal is never appended a second time.
                        existFlag = true;
                        break;
                    }
                }

                if (!existFlag)
                {
                    // The encoder's own EqtNum is never added to its own output list.
                    if (itm.EqtNum != tBuf.EqtNum)
                    {
                        // This leaves the whole method, not just the current item, so the
                        // remaining terminals in the collection are dropped too. The list can
                        // still reach 301 entries: at Count 300 the test fails and one more entry
                        // is added, and only at 301 does it return.
                        if (tBuf.encodeCfg.GrpEqtIdList.Count > 300)
                        {
                            return;
                        }

                        t = new CEqtIndex((UInt16)itm.EqtNum, itm.SelZone);
                        tBuf.encodeCfg.GrpEqtIdList.Add(t);
                        SetMdfFlag(true);
                        // Refreshes the delete and empty menu states after each append. The
                        // zone-update path above does not call it because the count is unchanged.
                        sSamplingBasseOutTerminalEnableCtl();
                    }
                }
            }
        }

        /// <summary>
        /// Enables the delete-selected and empty-list menu items only while GrpEqtIdList has at
        /// least one entry. Every handler that changes the list's count calls it afterwards.
        /// </summary>
        private  void sSamplingBasseOutTerminalEnableCtl()
        {
            bool smpOut;
            smpOut = tBuf.encodeCfg.GrpEqtIdList.Count > 0 ? true : false;
            pmentDelOutputTICtl.IsEnabled = smpOut;
            pmentEmptyICtl.IsEnabled = smpOut;
        }

        /// <summary>
        /// Keeps samplingParaMdfFlag and the apply button in step. Passing true enables
        /// btnAppKeyAudioParCfg and false disables it. Field edits pass true, and a successful
        /// apply passes false.
        /// </summary>
        private void SetMdfFlag(bool newFlag)
        {
            samplingParaMdfFlag = newFlag;
            btnAppKeyAudioParCfg.IsEnabled = samplingParaMdfFlag;
        }

        public void InitParameterAndUpUI(CTerminalInfo rmb)
        {
            // viewmode ends up true only for SAMPLING_AUTO. It stays false for the off mode and
            // for any other non-off mode, which are all shown as timing mode.
            bool viewmode = false;
            // From here on every handler edits this terminal's encodeCfg in place.
            tBuf = rmb;
            tcomp.InitCommUI(tBuf);
            // Without this check, reloading the page for another terminal would try to add the
            // same tcomp again. tcomp is re-initialised above either way.
            if (spEqtComParam.Children.Count == 0)
            {
                spEqtComParam.Children.Add(tcomp);
            }

           
            //编码器--采样控制方式
            if (tBuf.encodeCfg.SamplingWorkMode == (byte)AudioEncoderControlMode.SAMPLING_OFF)
            {
                // In off mode the radio buttons are set directly, and the whole parameter panel is
                // disabled.
                radioDisable.IsChecked = true;
                radioAutoMode.IsChecked = false;
                radioTimingMode.IsChecked = false;
                spEncodeParameterCfg.IsEnabled = false;
            }
            else if (tBuf.encodeCfg.SamplingWorkMode > (byte)AudioEncoderControlMode.SAMPLING_OFF)
            {
                radioDisable.IsChecked = false;
                // Any non-off mode other than SAMPLING_AUTO checks the timing radio button.
                viewmode = tBuf.encodeCfg.SamplingWorkMode == (byte)AudioEncoderControlMode.SAMPLING_AUTO ? true : false;
                radioAutoMode.IsChecked = viewmode ? true : false;
                radioTimingMode.IsChecked = viewmode ? false : true;
                spEncodeParameterCfg.IsEnabled = true;
            }
            // The same mapping is used by the radio click handlers: auto hides stackpModeAutoTrg
            // and shows stackpModeTiming, and otherwise the opposite pair is shown.
            stackpModeAutoTrg.Visibility = viewmode ? Visibility.Hidden : Visibility.Visible;
            stackpModeTiming.Visibility = viewmode ? Visibility.Visible : Visibility.Hidden;


            // Builds 18 entries, "3 S" through "20 S". Entry index i stands for i + 3 seconds, so
            // a stored AtoNoSignalDelay of 5 selects index 2. cbNoneSignalTime_DropDownClosed
            // applies the inverse.
            cbNoneSignalTime.Items.Clear();
            for (int i = 3; i < 21; i++)
            {
                cbNoneSignalTime.Items.Add(i.ToString() + " S");
            }
            cbNoneSignalTime.SelectedIndex = tBuf.encodeCfg.AtoNoSignalDelay - 3;

            //采样频率
            tboxSamplingCtl.SelectedIndex = (int)tBuf.encodeCfg.SamplingRate;
            tboxExeModeCtl.DataContext = tBuf.encodeCfg; //这样绑定数据是使组合下来菜单有正常的绑定显示为第一次下拉位置
            // WeekSel is a bit mask. 0x01 goes to the Sunday checkbox, 0x02 to Monday, and so on
            // up to 0x40 for Saturday; 0x80 is not read. For example, 0x3E checks Monday through
            // Friday only. The seven checkbox click handlers use the same bits.
            checboxMonDayCtl.IsChecked = ((tBuf.encodeCfg.WeekSel & 0x02) > 0) ? true : false;
            checboxTuesDayCtl.IsChecked = ((tBuf.encodeCfg.WeekSel & 0x04) > 0) ? true : false;
            checboxWedDayCtl.IsChecked = ((tBuf.encodeCfg.WeekSel & 0x08) > 0) ? true : false;
            checboxThurDayCtl.IsChecked = ((tBuf.encodeCfg.WeekSel & 0x10) > 0) ? true : false;
            checboxFriDayCtl.IsChecked = ((tBuf.encodeCfg.WeekSel & 0x20) > 0) ? true : false;
            checboxSatDayCtl.IsChecked = ((tBuf.encodeCfg.WeekSel & 0x40) > 0) ? true : false;
            checboxSunDayCtl.IsChecked = ((tBuf.encodeCfg.WeekSel & 0x01) > 0) ? true : false;
            //输出音量
            tboxOutVolCtl.DataContext = tBuf.encodeCfg;

            // Execution mode 0 hides the weekday selector and any other value shows it, matching
            // tboxExeModeCtl_DropDownClosed.
            if (tBuf.encodeCfg.TimingExeMode == 0)
            {
                spWeekSelCtl.Visibility = Visibility.Hidden; //如果只是执行一次，那么周选择控件隐藏
            }
            else
            {
                spWeekSelCtl.Visibility = Visibility.Visible;
            }

            tboxSTimeCtl.DataContext = tBuf.encodeCfg;
            tboxStopTimeCtl.DataContext = tBuf.encodeCfg;

            //呼叫增益
            comCallGain.Items.Clear();
            // Builds the entries "1" to "12". Index = gain − 1, so a stored SamplingGain of 4
            // selects index 3. comCallGain_DropDownClosed stores index + 1.
            for (int i = 1; i <= 12; i++)
            {
                comCallGain.Items.Add(i.ToString());
            }
            comCallGain.SelectedIndex = (int)tBuf.encodeCfg.SamplingGain - 1;
            //编码器RTP IP地址
            tboxRtpAdrCtl.DataContext = tBuf.encodeCfg;
            //编码器RTP端口
            tboxRtpPortCtl.DataContext = tBuf.encodeCfg;


            // The list view shows GrpEqtIdList itself. pmentDelOutputTICtl_Click passes the view's
            // SelectedIndex straight to RemoveAt, which relies on the view listing the entries in
            // list order.
            ltviewOutIdCtl.ItemsSource = tBuf.encodeCfg.GrpEqtIdList;
            sSamplingBasseOutTerminalEnableCtl();
            checboxSelAllEqt.IsChecked = tBuf.encodeCfg.SelAllEqtFlag;
            // With select-all on, the explicit list is disabled because it is not used.
            ltviewOutIdCtl.IsEnabled = tBuf.encodeCfg.SelAllEqtFlag ? false : true;

            // rmb here is the same reference just stored in tBuf.
            ckLocalMinotorCheBox.DataContext = rmb.encodeCfg;
            sliderMonitorVolCtl.DataContext = rmb;

            // Same once-only placement as tcomp above.
            netAtrb.InitEqtNetworkAttributesUI(tBuf);
            if (spTerminalNetAtbCtl.Children.Count == 0)
            {
                spTerminalNetAtbCtl.Children.Add(netAtrb);
            }

            // A fresh idp is made on each load, carrying the encoder's type. enableFilter is left
            // for the add paths to set before raising the event.
            idp = new CIntercomDestEqtPar();
            idp.eqt_type = tBuf.EqtType;

        }

        //编码器工作模式
        private void encoderWorkMode(byte visist)
        {
            // Writes the mode and marks the page modified only when the mode actually changes.
            // Re-clicking the current radio button does not enable apply.
            if (visist != tBuf.encodeCfg.SamplingWorkMode)
            {
                tBuf.encodeCfg.SamplingWorkMode = visist;
                SetMdfFlag(true);
            }
        }

        /*工作模式起控模式函数*/
        private void  radioDisable_Click(object sender, RoutedEventArgs e)
        {
            // Only the parameter panel's enabled state changes here. The auto and timing panel
            // visibility is left as it was, and SAMPLING_OFF is written whatever the checked
            // state.
            bool viewmode = (radioDisable.IsChecked == true) ? true : false;
            spEncodeParameterCfg.IsEnabled = (viewmode == true) ? false : true;
            encoderWorkMode((byte)AudioEncoderControlMode.SAMPLING_OFF);
        }
        
        private void radioAutoMode_Click(object sender, RoutedEventArgs e)
        {
            // Mirrors the mapping in InitParameterAndUpUI: auto hides the auto-trigger panel and
            // shows the timing panel.
            bool viewmode = (radioAutoMode.IsChecked == true) ? true : false;
            stackpModeAutoTrg.Visibility = viewmode ? Visibility.Hidden : Visibility.Visible;

            stackpModeTiming.Visibility = viewmode ? Visibility.Visible : Visibility.Hidden;
            spEncodeParameterCfg.IsEnabled = true;
            encoderWorkMode((byte)AudioEncoderControlMode.SAMPLING_AUTO);
        }

        private void radioTimingMode_Click(object sender, RoutedEventArgs e)
        {
            // Timing mode shows the opposite pair of panels to auto mode.
            bool viewmode = (radioTimingMode.IsChecked == true) ? true : false;
            stackpModeTiming.Visibility = viewmode ? Visibility.Hidden : Visibility.Visible;

            stackpModeAutoTrg.Visibility = viewmode ? Visibility.Visible : Visibility.Hidden;
            spEncodeParameterCfg.IsEnabled = true;
            encoderWorkMode((byte)AudioEncoderControlMode.SAMPLING_TIMING);
        }

        //取得调用时间的来源，来自于哪个控件的回调
        private void GetNewTime(object newtimes)
        {
            // Only the first space-separated token is used as the time text. That matches the
            // "time date" string the buttons hand to the dialog.
            string[] strtimes = (newtimes as string).Split(' ');
            if (whoCallTime == 1)
            {
                // The text box is rewritten only when TimeMdfProcess reports a real change. An
                // unchanged or unparsable time leaves the box as it was.
                if (TimeMdfProcess(strtimes[0], true))
                {
                    tboxSTimeCtl.Text = strtimes[0];
                }
            }
            else if (whoCallTime == 2)
            {
                if (TimeMdfProcess(strtimes[0], false))
                {
                    tboxStopTimeCtl.Text = strtimes[0];
                }
            }
        }


        /*启/停控制能力，其实在这两个函数的实现中我认为只要启或者停，那么编码器的模式就应该转跳至一次模式而改于定时模式了。
         * 在逻辑上更为科学合理，不知当初设计没有这样实现的原因何在。*/
        //启动时间
        private void btnMdfSTCtl_Click(object sender, RoutedEventArgs e)
        {
            // The dialog starts from the stored start time text, followed by a space and today's
            // short date in the current culture.
            SetTimingTimeWind tw = new SetTimingTimeWind(tBuf.encodeCfg.StrStrupTime + " " + DateTime.Now.ToShortDateString().ToString(), true);
            tw.timingChangedMsg += (ob, ev) => { GetNewTime(ob); };
            // This must be set before ShowDialog. The dialog is modal, and its timingChangedMsg
            // callback runs GetNewTime while it is still open.
            whoCallTime = 1;
            tw.ShowDialog();
            tw.timingChangedMsg -= (ob, ev) => { GetNewTime(ob); };
        }

        //结束时间
        private void btnMdfStopTCtl_Click(object sender, RoutedEventArgs e)
        {
            // Same as the start button, but seeded with the stored stop time, and whoCallTime 2
            // routes the result to the end-time fields.
            SetTimingTimeWind tw = new SetTimingTimeWind(tBuf.encodeCfg.StrStopTime + " " + DateTime.Now.ToShortDateString().ToString(), true);
            tw.timingChangedMsg += (ob, ev) => { GetNewTime(ob); };
            whoCallTime = 2;
            tw.ShowDialog();
            tw.timingChangedMsg -= (ob, ev) => { GetNewTime(ob); };
        }

        //自动无信号后关闭时间
        private void cbNoneSignalTime_DropDownClosed(object sender, EventArgs e)
        {
            // Index + 3 gives the delay in seconds, for example index 2 becomes 5. It is written
            // and flagged only when it differs from the stored value.
            if ((cbNoneSignalTime.SelectedIndex + 3) != tBuf.encodeCfg.AtoNoSignalDelay)
            {
                tBuf.encodeCfg.AtoNoSignalDelay = (byte)(cbNoneSignalTime.SelectedIndex + 3);
                SetMdfFlag(true);
            }
        }

        //执行选择
        private void tboxExeModeCtl_DropDownClosed(object sender, EventArgs e)
        {
            // The selected index is stored directly as TimingExeMode. Any value above 0 shows the
            // weekday selector.
            if (tboxExeModeCtl.SelectedIndex != tBuf.encodeCfg.TimingExeMode)
            {
                spWeekSelCtl.Visibility = ((tboxExeModeCtl.SelectedIndex > 0) ? Visibility.Visible : Visibility.Hidden);
                tBuf.encodeCfg.TimingExeMode = (byte)tboxExeModeCtl.SelectedIndex;
                SetMdfFlag(true);
            }
        }
        //周一-- 决定要工作的那周某一天类型
        private void checboxMonDayCtl_Click(object sender, RoutedEventArgs e)
        {
            bool checkVal, mountDayVal;
            // The checkbox is compared with bit 0x02 of WeekSel. The mask is written, and apply
            // enabled, only when the two disagree.
            checkVal = checboxMonDayCtl.IsChecked == true ? true : false;
            mountDayVal = (tBuf.encodeCfg.WeekSel & 0x02) > 0 ? true : false;
            if (checkVal != mountDayVal)
            {
                if (checkVal)
                {
                    tBuf.encodeCfg.WeekSel |= 0x02;
                }
                else
                {
                    // ~0x02 is the int -3. Casting that constant to byte does not compile outside
                    // unchecked, and inside it gives 0xFD, which clears only bit 0x02.
                    tBuf.encodeCfg.WeekSel &= unchecked((byte)(~0x02));
                }
                SetMdfFlag(true);
            }
        }

        //周二
        private void checboxTuesDayCtl_Click(object sender, RoutedEventArgs e)
        {
            bool checkVal, mountDayVal;
            checkVal = checboxTuesDayCtl.IsChecked == true ? true : false;
            // Same toggle pattern as Monday, on bit 0x04.
            mountDayVal = (tBuf.encodeCfg.WeekSel & 0x04) > 0 ? true : false;
            if (checkVal != mountDayVal)
            {
                if (checkVal)
                {
                    tBuf.encodeCfg.WeekSel |= 0x04;
                }
                else
                {
                    tBuf.encodeCfg.WeekSel &= unchecked((byte)(~0x04));
                }
                SetMdfFlag(true);
            }
        }

        //周三
        private void checboxWedDayCtl_Click(object sender, RoutedEventArgs e)
        {
            bool checkVal, mountDayVal;
            checkVal = checboxWedDayCtl.IsChecked == true ? true : false;
            // Same toggle pattern, on bit 0x08.
            mountDayVal = (tBuf.encodeCfg.WeekSel & 0x08) > 0 ? true : false;
            if (checkVal != mountDayVal)
            {
                if (checkVal)
                {
                    tBuf.encodeCfg.WeekSel |= 0x08;
                }
                else
                {
                    tBuf.encodeCfg.WeekSel &= unchecked((byte)(~0x08));
                }
                SetMdfFlag(true);
            }
        }

        //周四
        private void checboxThurDayCtl_Click(object sender, RoutedEventArgs e)
        {
            bool checkVal, mountDayVal;
            checkVal = (checboxThurDayCtl.IsChecked == true) ? true : false;
            // Same toggle pattern, on bit 0x10.
            mountDayVal = (tBuf.encodeCfg.WeekSel & 0x10) > 0 ? true : false;
            if (checkVal != mountDayVal)
            {
                if (checkVal)
                {
                    tBuf.encodeCfg.WeekSel |= 0x10;
                }
                else
                {
                    tBuf.encodeCfg.WeekSel &= unchecked((byte)(~0x10));
                }
                SetMdfFlag(true);
            }
        }

        //周五
        private void checboxFriDayCtl_Click(object sender, RoutedEventArgs e)
        {
            bool checkVal, mountDayVal;
            checkVal = checboxFriDayCtl.IsChecked == true ? true : false;
            // Same toggle pattern, on bit 0x20.
            mountDayVal = (tBuf.encodeCfg.WeekSel & 0x20) > 0 ? true : false;
            if (checkVal != mountDayVal)
            {
                if (checkVal)
                {
                    tBuf.encodeCfg.WeekSel |= 0x20;
                }
                else
                {
                    tBuf.encodeCfg.WeekSel &= unchecked((byte)(~0x20));
                }
                SetMdfFlag(true);
            }
        }

        //周六
        private void checboxSatDayCtl_Click(object sender, RoutedEventArgs e)
        {
            bool checkVal, mountDayVal;
            checkVal = checboxSatDayCtl.IsChecked == true ? true : false;
            // Same toggle pattern, on bit 0x40.
            mountDayVal = (tBuf.encodeCfg.WeekSel & 0x40) > 0 ? true : false;
            if (checkVal != mountDayVal)
            {
                if (checkVal)
                {
                    tBuf.encodeCfg.WeekSel |= 0x40;
                }
                else
                {
                    tBuf.encodeCfg.WeekSel &= unchecked((byte)(~0x40));
                }
                SetMdfFlag(true);
            }
        }
        //周日
        private void checboxSunDayCtl_Click(object sender, RoutedEventArgs e)
        {
            bool checkVal, mountDayVal;
            checkVal = checboxSunDayCtl.IsChecked == true ? true : false;
            // Sunday uses the lowest bit, 0x01, not the highest.
            mountDayVal = (tBuf.encodeCfg.WeekSel & 0x01) > 0 ? true : false;
            if (checkVal != mountDayVal)
            {
                if (checkVal)
                {
                    tBuf.encodeCfg.WeekSel |= 0x01;
                }
                else
                {
                    tBuf.encodeCfg.WeekSel &= unchecked((byte)(~0x01));
                }
                SetMdfFlag(true);
            }
        }
        //start stop time modify 
        private bool TimeMdfProcess(string strText, bool startupFlag)// ":" 
        {
            // The text needs exactly three ':'-separated parts, each parsing as a byte (0–255).
            // Hours, minutes and seconds are not range-checked here; GetNewlyTimeValue does that
            // on the text-box paths. Anything else returns false with nothing written.
            string[] strList = strText.Split(':');
            byte strHour, strMins, strSec;
            bool result = false;
            if (strList.Count() == 3 && byte.TryParse(strList[0], out strHour) && byte.TryParse(strList[1], out strMins) && byte.TryParse(strList[2], out strSec))
            {

                // startupFlag picks the Start* fields and StrStrupTime; otherwise the End* fields
                // and StrStopTime are written.
                if (startupFlag)
                {
                    if (tBuf.encodeCfg.StartHour != strHour)
                    {
                        result = true;
                        tBuf.encodeCfg.StartHour = strHour;
                    }
                    if (tBuf.encodeCfg.StartMinute != strMins)
                    {
                        result = true;
                        tBuf.encodeCfg.StartMinute = strMins;
                    }
                    if (tBuf.encodeCfg.StartSecond != strSec)
                    {
                        result = true;
                        tBuf.encodeCfg.StartSecond = strSec;
                    }
                    if (result)
                    {
                        // The display string is rebuilt with two-digit parts. For example, with
                        // stored 08:30:00 and input "8:30:5", only StartSecond changes, and
                        // StrStrupTime becomes "08:30:05".
                        tBuf.encodeCfg.StrStrupTime = tBuf.encodeCfg.StartHour.ToString("D2") + ":" + tBuf.encodeCfg.StartMinute.ToString("D2") + ":" + tBuf.encodeCfg.StartSecond.ToString("D2");
                    }
                }
                else
                {

                    if (tBuf.encodeCfg.EndHour != strHour)
                    {
                        result = true;
                        tBuf.encodeCfg.EndHour = strHour;
                    }
                    if (tBuf.encodeCfg.EndMinute != strMins)
                    {
                        result = true;
                        tBuf.encodeCfg.EndMinute = strMins;
                    }
                    if (tBuf.encodeCfg.EndSecond != strSec)
                    {
                        result = true;
                        tBuf.encodeCfg.EndSecond = strSec;
                    }
                    if (result)
                    {
                        tBuf.encodeCfg.StrStopTime = tBuf.encodeCfg.EndHour.ToString("D2") + ":" + tBuf.encodeCfg.EndMinute.ToString("D2") + ":" + tBuf.encodeCfg.EndSecond.ToString("D2");
                    }
                }
                // Returns true and flags the page only when at least one field really changed. The
                // callers use that to decide whether to rewrite the text box.
                if (result)
                {
                    SetMdfFlag(true);
                }
            }

            return result;
        }
        //check start and stop time value is valid
        private bool TimeValidaDet(string tstr, int space)
        {
            // Returns true when the part is bad: either not an integer, or greater than space. So
            // with a limit of 23, "24" and "ab" are bad while "7" is good. Negative numbers parse
            // and pass here.
            int checkv;
            if (int.TryParse(tstr, out checkv))
            {
                if (checkv > space)//23:59:59
                {
                    return true;
                }
            }
            else
            {
                return true;
            }
            return false;
        }
        //input time value bad
        private bool GetNewlyTimeValue(TextBox obj)
        {
            string[] tx;
            tx = obj.Text.Split(':');
            bool hasvalue = false;
            // hasvalue means "bad text found". Anything other than three ':'-separated parts is
            // bad at once.
            if (tx.Count() != 3)
            {
                hasvalue = true;
            }

            // Stops at the first bad part. The hour is limited to 23 and minutes and seconds to
            // 59, so "12:60:00" fails on its second part.
            for (int i = 0; i < 3; i++)
            {
                if (hasvalue)
                {
                    break;
                }
                hasvalue = TimeValidaDet(tx[i], i == 0 ? 23 : 59);
            }

            if (hasvalue)
            {
                // On bad text, the user is warned, the box is reset to the current time, and the
                // text is selected for retyping. The reset text is not written to the config until
                // it passes validation again.
                MessageBox.Show(this.FindResource("panel_utimevalidap") as string, this.TryFindResource("pangel_TIPS") as string, MessageBoxButton.OK, MessageBoxImage.Warning);
                obj.Text = DateTime.Now.ToString("HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
                obj.SelectAll();
                obj.Focus();
                return false;
            }
            // A negative part such as "-1" passes here, but TimeMdfProcess then fails to parse it
            // as a byte and writes nothing.
            return true;
        }
        //输入时间后，时间在变化点坚睛编码器启动时间
        private void tboxSTimeCtl_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter or Tab validates and commits the start time, then moves focus to the stop box.
            // The LostFocus that follows runs TimeMdfProcess again, which finds nothing changed
            // and returns false.
            if (e.Key == Key.Return || e.Key == Key.Tab)
            {
                if (GetNewlyTimeValue(tboxSTimeCtl))
                {
                    TimeMdfProcess(tboxSTimeCtl.Text, true);
                    tboxStopTimeCtl.Focus();
                }
            }
        }

        private void tboxSTimeCtl_LostFocus(object sender, RoutedEventArgs e)
        {
            // Leaving the box commits a valid start time. Invalid text is replaced by
            // GetNewlyTimeValue instead.
            if (GetNewlyTimeValue(tboxSTimeCtl))
            {
                TimeMdfProcess(tboxSTimeCtl.Text, true);
            }
        }
        //输入时间后，时间在变化点坚睛编码器停止时间
        private void tboxStopTimeCtl_KeyDown(object sender, KeyEventArgs e)
        {
            // Same as the start box, but commits the end time and sends focus back to the start
            // box.
            if (e.Key == Key.Return || e.Key == Key.Tab)
            {
                if (GetNewlyTimeValue(tboxStopTimeCtl))
                {
                    TimeMdfProcess(tboxStopTimeCtl.Text, false);
                    tboxSTimeCtl.Focus();
                }
            }
        }

        private void tboxStopTimeCtl_LostFocus(object sender, RoutedEventArgs e)
        {
            // Leaving the stop box commits a valid end time.
            if (GetNewlyTimeValue(tboxStopTimeCtl))
            {
                TimeMdfProcess(tboxStopTimeCtl.Text, false);
            }
        }


        /*音频编解码器的设置，采样设置完成后才能点击这个按钮，把编码器与外设的帮定连接起来达到使用目。*/
        private void btnAppKeyAudioParCfg_Click(object sender, RoutedEventArgs e)
        {
            // Apply validates the settings, then sends the whole configuration and waits for an
            // acknowledgement. Any failed check returns early without sending, and the modified
            // flag is left as it was.
            bool setSucceed = false;
            int reTrac;
            Int32 ts, te,strt;
            if (tBuf.encodeCfg.SamplingWorkMode == (byte)AudioEncoderControlMode.SAMPLING_TIMING)
            {
                // ts, te and strt hold the start second, minute and hour. Two seconds are added
                // with carry, and the result must come strictly before the end time. So the end
                // must be at least 3 s after the start: start 10:00:30 with end 10:00:32 gives
                // 36032 ≥ 36032 and is rejected, while end 10:00:33 passes.
                ts = tBuf.encodeCfg.StartSecond;
                te = tBuf.encodeCfg.StartMinute;
                strt = tBuf.encodeCfg.StartHour;

                if ((ts + 2) > 59)
                {
                    ts = (ts + 2) % 60;
                    te = te + 1;
                }
                else
                {
                    ts = (ts + 2);
                }
                if (te > 59)
                {
                    te = te % 60;
                    strt += 1;
                }

                // The hour wraps to 0. For example, a start of 23:59:59 becomes 00:00:01, so stime
                // is 1 and almost any end time passes the check.
                if (strt > 23)
                {
                    strt = 0;
                }

                Int32 stime = strt * 3600 + te * 60 + ts;
                Int32 estop = tBuf.encodeCfg.EndHour * 3600 + tBuf.encodeCfg.EndMinute * 60 + tBuf.encodeCfg.EndSecond;

                if (stime >= estop)
                {
                    MessageBox.Show(this.TryFindResource("aecoder_encode_stoptime") as string, this.TryFindResource("pangel_TIPS") as string, MessageBoxButton.OK, MessageBoxImage.Warning);
                    tboxStopTimeCtl.Focus();
                    tboxStopTimeCtl.SelectAll();
                    return;
                }
            }
            // Timing mode also needs at least one weekday bit set. WeekSel is a byte, so <= 0
            // means exactly 0.
            if (tBuf.encodeCfg.SamplingWorkMode == (byte)AudioEncoderControlMode.SAMPLING_TIMING && tBuf.encodeCfg.WeekSel <= 0)
            {
                MessageBox.Show(this.TryFindResource("aecoder_encode_weekser") as string, this.TryFindResource("pangel_TIPS") as string, MessageBoxButton.OK, MessageBoxImage.Warning);
                checboxMonDayCtl.Focus();
                return;
            }

            // The select-all checkbox is read into the config again here, so the check below uses
            // its current state.
            tBuf.encodeCfg.SelAllEqtFlag = checboxSelAllEqt.IsChecked == true ? true : false;
            // An active mode with select-all off and an empty list cannot be sent. Both answers
            // return without sending. Yes switches to select-all and leaves apply enabled, so a
            // second click sends. No opens the terminal picker.
            if (tBuf.encodeCfg.SamplingWorkMode > (byte)AudioEncoderControlMode.SAMPLING_OFF && !tBuf.encodeCfg.SelAllEqtFlag && tBuf.encodeCfg.GrpEqtIdList.Count <= 0)
            {
                if (MessageBox.Show(this.TryFindResource("aecoder_encode_seqt") as string, this.TryFindResource("pangel_TIPS") as string, MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
                {
                    tBuf.encodeCfg.SelAllEqtFlag = true;
                    checboxSelAllEqt.IsChecked = true;
                    SetMdfFlag(true);
                    ltviewOutIdCtl.IsEnabled = false;
                }
                else
                {
                    if (GetSystTerminalHandlerMsg != null)
                    {
                        idp.enableFilter = false;//另个可选择参数
                        GetSystTerminalHandlerMsg(idp, null);
                    }
                }
                return;
            }
            setSucceed = false;
            // Records the target's MAC and type in shared CCommParameter fields before the send.
            // The wait below is on CCommParameter.gSynAckEvent.
            CCommParameter.strSynAckMac = tBuf.EqtMac;
            CCommParameter.synAckEqtType = (byte)tBuf.EqtType;//此是应答设备
            // Up to four attempts. Each one sends the configuration with argument 64, sleeps 5 ms,
            // then waits up to 1000 ms for the acknowledgement. Without an acknowledgement this
            // blocks the UI thread for roughly 4 s.
            reTrac = 4;
            do
            {
                CommFunction.SendEqtCfgCmd(tBuf, tBuf.EqtIpAdr, (int)tBuf.EqtPort, 64);
                System.Threading.Thread.Sleep(5);
                setSucceed = CCommParameter.gSynAckEvent.WaitOne(1000);
                if (setSucceed)
                {
                    break;
                }
            } while (--reTrac > 0);

            // On failure the modified flag keeps its value, so apply stays available for a retry.
            // Success clears it and disables the button.
            if (!setSucceed)
            {
                MessageBox.Show(this.TryFindResource("sys_syn_err_text") as string, this.TryFindResource("pangel_TIPS") as string, MessageBoxButton.OK, MessageBoxImage.Information);
            }
            else
            {
                samplingParaMdfFlag = false;
            }
            SetMdfFlag(samplingParaMdfFlag);
        }

        //采样开启，那么组列表使能的变化
        private void checboxSelAllEqt_Click(object sender, RoutedEventArgs e)
        {
            bool cbx;
            cbx = checboxSelAllEqt.IsChecked == true ? true : false;
            // Written and flagged only on a real change. The explicit list is disabled while
            // select-all is on.
            if (tBuf.encodeCfg.SelAllEqtFlag != cbx)
            {
                tBuf.encodeCfg.SelAllEqtFlag = cbx;
                SetMdfFlag(true);
                ltviewOutIdCtl.IsEnabled = cbx ? false : true;
            }
        }

        private void pmenuAddOutputTICtl_Click(object sender, RoutedEventArgs e)
        {
            if (GetSystTerminalHandlerMsg != null)
            {
                // The picked terminals come back through GetSpecifyTerminalCallback, which merges
                // them into GrpEqtIdList.
                idp.enableFilter = false;
                GetSystTerminalHandlerMsg(idp, null);
            }
        }

        private void pmentDelOutputTICtl_Click(object sender, RoutedEventArgs e)
        {
            // Does nothing without a selection. Otherwise it removes the entry at the list view's
            // selected index.
            if (ltviewOutIdCtl.SelectedIndex != -1)
            {
                tBuf.encodeCfg.GrpEqtIdList.RemoveAt(ltviewOutIdCtl.SelectedIndex);
                SetMdfFlag(true);
                sSamplingBasseOutTerminalEnableCtl();
            }
        }

        private void pmentEmptyICtl_Click(object sender, RoutedEventArgs e)
        {
            // Clearing an already empty list is skipped, so it does not mark the page modified.
            if (tBuf.encodeCfg.GrpEqtIdList.Count > 0)
            {
                tBuf.encodeCfg.GrpEqtIdList.Clear();
                SetMdfFlag(true);
                sSamplingBasseOutTerminalEnableCtl();
            }
        }
        /*编辑器后设备输出位置信息调整函数*/
        private void ltviewOutIdCtl_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Double-clicking a selected row deletes it, and double-clicking with no selection
            // opens the terminal picker.
            if (ltviewOutIdCtl.SelectedIndex != -1)
            {
                pmentDelOutputTICtl_Click(sender, null);
            }
            else
            {
                pmenuAddOutputTICtl_Click(sender, null);
            }
        }

        private void ltviewOutIdCtl_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Delete)
            {
                // Null arguments are passed because the delete handler uses neither sender nor
                // event args.
                pmentDelOutputTICtl_Click(null, null);
            }
        }

        //输出音量
        private bool OutVolProcess()
        {
            bool complete = false;
            // The stored volume is compared as text. With OutVol 50 and text "050", the strings
            // differ, so 50 is parsed, written back and the page is flagged modified.
            if (CommFunction.EqtVolDet(tboxOutVolCtl, tBuf.encodeCfg.OutVol.ToString(), this.FindResource("panel_uvolerrp") as string))
            {
                if (tBuf.encodeCfg.OutVol.ToString() != tboxOutVolCtl.Text)
                {
                    byte eVol;
                    // The parse result is not checked. The write relies on EqtVolDet having
                    // accepted the text.
                    byte.TryParse(tboxOutVolCtl.Text, out eVol);
                    tBuf.encodeCfg.OutVol = eVol;
                    SetMdfFlag(true);
                }
                complete = true;
            }
            return complete;
        }

        private void tboxOutVolCtl_KeyDown(object sender, KeyEventArgs e)
        {
            CommFunction.KeyInputSpaceDet(e);
            // Enter or Tab commits and moves on. The fields cycle volume → RTP address → RTP port
            // → volume.
            if (e.Key == Key.Return || e.Key == Key.Tab)
            {
                if (OutVolProcess())
                {
                    tboxRtpAdrCtl.SelectAll();
                    tboxRtpAdrCtl.Focus();
                }
            }
        }


        private void tboxOutVolCtl_LostFocus(object sender, RoutedEventArgs e)
        {
            OutVolProcess();
        }

        //采样频率
        private void tboxSamplingCtl_DropDownClosed(object sender, EventArgs e)
        {
            // The selected index is stored directly as SamplingRate, the inverse of the
            // SelectedIndex set in InitParameterAndUpUI.
            if (tboxSamplingCtl.SelectedIndex != tBuf.encodeCfg.SamplingRate)
            {
                tBuf.encodeCfg.SamplingRate = (byte)tboxSamplingCtl.SelectedIndex;
                SetMdfFlag(true);
            }
        }

        //增益
        private void comCallGain_DropDownClosed(object sender, EventArgs e)
        {
            // Index + 1 is the gain, so index 0 stores 1 and index 11 stores 12.
            if ((comCallGain.SelectedIndex + 1) != tBuf.encodeCfg.SamplingGain)
            {
                tBuf.encodeCfg.SamplingGain = (byte)(comCallGain.SelectedIndex + 1);
                SetMdfFlag(true);
            }
        }

        private bool processRtpIpAdr()
        {
            bool complete = false;
            // Follows the same validate, compare-as-text and commit pattern as the output volume,
            // using IpAdrDet and the stored RtpIp.
            if (CommFunction.IpAdrDet(tboxRtpAdrCtl, tBuf.encodeCfg.RtpIp, this.FindResource("panel_utimevalidaipp") as string))
            {
                // The comparison uses IPAddress.ToString, so text that parses to the stored
                // address but is written differently still counts as a change.
                if (tBuf.encodeCfg.RtpIp.ToString() != tboxRtpAdrCtl.Text)
                {
                    IPAddress inip;
                    IPAddress.TryParse(tboxRtpAdrCtl.Text, out inip);
                    tBuf.encodeCfg.RtpIp = inip;
                    SetMdfFlag(true);
                }
                complete = true;
            }
            return complete;
        }
        private void tboxRtpAdrCtl_KeyDown(object sender, KeyEventArgs e)
        {
            CommFunction.KeyIpAdrInputDet(e);
            if (e.Key == Key.Return || e.Key == Key.Tab)
            {
                // Moves on to the port box only after a valid address has been committed.
                if (processRtpIpAdr())
                {
                    tboxRtpPortCtl.SelectAll();
                    tboxRtpPortCtl.Focus();
                }
            }
        }

        private void tboxRtpAdrCtl_LostFocus(object sender, RoutedEventArgs e)
        {
            processRtpIpAdr();
        }


        private bool processRtpPort()
        {
            bool complete = false;
            // Same pattern for the RTP port, parsed as an int after EqtPortDet accepts the text.
            if (CommFunction.EqtPortDet(tboxRtpPortCtl, tBuf.encodeCfg.RtpPort.ToString(), this.FindResource("netplayer_advcfgportError") as string))
            {
                if (tBuf.encodeCfg.RtpPort.ToString() != tboxRtpPortCtl.Text)
                {
                    int port;
                    int.TryParse(tboxRtpPortCtl.Text, out port);
                    tBuf.encodeCfg.RtpPort = port;
                    SetMdfFlag(true);
                }
                complete = true;
            }
            return complete;
        }

        private void tboxRtpPortCtl_KeyDown(object sender, KeyEventArgs e)
        {
            CommFunction.KeyInputSpaceDet(e);
            if (e.Key == Key.Return || e.Key == Key.Tab)
            {

                // Moves back to the volume box, closing the Enter/Tab cycle.
                if (processRtpPort())
                {
                    tboxOutVolCtl.SelectAll();
                    tboxOutVolCtl.Focus();
                }
            }
        }
        private void tboxRtpPortCtl_LostFocus(object sender, RoutedEventArgs e)
        {
            processRtpPort();
        }

        //允许编码器本地监听
        private void ckLocalMinotorCheBox_Click(object sender, RoutedEventArgs e)
        {
            // Unlike the other fields, a change here is sent to the device at once, with argument
            // 16. SetMdfFlag is not called, so the apply button is unaffected.
            bool isck = ckLocalMinotorCheBox.IsChecked == true ? true : false;
            if (tBuf.encodeCfg.LocalMointor != isck)
            { 
                tBuf.encodeCfg.LocalMointor = isck;
                CommFunction.SendEqtCfgCmd(tBuf, tBuf.EqtIpAdr, (int)tBuf.EqtPort, 16);
            }
        }

        //监听音量
        private void sliderMonitorVolCtl_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Guards against the event firing before InitParameterAndUpUI has set tBuf.
            if (tBuf == null)
            {
                return;
            }

            // The speaker icon shows the muted image only at exactly 0.
            if (sliderMonitorVolCtl.Value == 0)
            {
                BitmapImage image = new BitmapImage(new Uri("/TerminalConfig/icon/volume_none.ico", UriKind.Relative));
                imageSp.Source = image;
            }
            else
            {
                BitmapImage image = new BitmapImage(new Uri("/TerminalConfig/icon/volume.ico", UriKind.Relative));
                imageSp.Source = image;
            }

            // The slider value is truncated to a byte, so 37.8 becomes 37. A command is sent at
            // once, but only when that byte differs from the stored volume. Moves within the same
            // whole number send nothing.
            if (tBuf.EqtVolume != (byte)sliderMonitorVolCtl.Value)
            {
                tBuf.EqtVolume = (byte)sliderMonitorVolCtl.Value;
                CommFunction.SendSpeicyEqtCtlCmd(tBuf, 1, null, 1);
            }
        }

        private void btnManulCheck_Click(object sender, RoutedEventArgs e)
        {
            // Sends the current local time, formatted by DateTime.ToString in the current culture.
            CommFunction.SynEncoderTimingCmd(DateTime.Now.ToString());
        }
    }
}
