/*
 * A WPF page that edits one terminal's amplifier and audio settings and pushes each change to the
 * device. InitTerminalAmp must run first. It stores the CTerminalInfo, points every control's
 * DataContext at it or at its ampCfg, hosts three child controls, and sets the initial volume icon
 * and detection-indicator visibility. After that, each slider, combo box, check box and delay text
 * box handler writes the new value into that same shared object and then calls CommFunction to
 * send it. Most handlers use SendEqtCfgCmd with the terminal's IP and port; volume and channel use
 * SendSpeicyEqtCtlCmd.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace SelmeTro.TerminalConfig
{
    /// <summary>
    /// AmpCfg.xaml 的交互逻辑
    /// </summary>
    public partial class AmpCfg : Page
    {
        /// <summary>
        /// The terminal being edited, set only by InitTerminalAmp and shared by every handler,
        /// which reads it for comparisons and writes new values into it before sending. It stays
        /// null until InitTerminalAmp runs, so handlers that test it do nothing for events raised
        /// before then.
        /// </summary>
        private CTerminalInfo tBuf;
        /// <summary>
        /// These three child controls are created once per page and reused; each InitTerminalAmp
        /// call re-initializes them with the new terminal instead of creating new ones.
        /// </summary>
        public TermianlComm tcomp = new TermianlComm();
        public EqtNetworkAttributes netAtrb = new EqtNetworkAttributes();
        public TerminalTrg ttrg = new TerminalTrg();
        //============================================================
        public AmpCfg()
        {
            InitializeComponent();
        }
        //============================================================
        public void InitTerminalAmp(CTerminalInfo tinfo)
        {
            tBuf = tinfo;
            // The child is initialized with the new terminal before it is hosted, so it already
            // shows that terminal's values when it first appears.
            tcomp.InitCommUI(tBuf);
            // The empty-panel test makes repeated InitTerminalAmp calls add the child only once;
            // adding an element that already has a parent panel again would make WPF throw.
            if (spEqtComParam.Children.Count == 0)
            {
                spEqtComParam.Children.Add(tcomp);
            }
            //--------------------------
            tboxCurWorkAudioCtl.DataContext = tBuf;
            //运放
            sliderNetBassCtl.DataContext = tBuf.ampCfg;			//net bass
            // These controls bind to the nested ampCfg object, not to tBuf, so their XAML binding
            // paths are relative to ampCfg; the change handlers below compare against and write
            // the same ampCfg fields.
            sliderNetTreblCtl.DataContext = tBuf.ampCfg;		//net treble
            tboxPanelMicDelayCtl.DataContext = tBuf.ampCfg;		//PanelMic延时
            sliderPanelMicBassCtl.DataContext = tBuf.ampCfg;		//PanelMic  Bass,
            sliderPanelMicTrebleCtl.DataContext = tBuf.ampCfg;	//PanelMic  Treble,
            tboxRearMicDelayCtl.DataContext = tBuf.ampCfg;		//BackMic    延时
            sliderRearMicBassCtl.DataContext = tBuf.ampCfg;		//BackMic   Bass
            sliderRearMicTreblCtl.DataContext = tBuf.ampCfg;	//BackMic   Treble
            rearLine01DelayCtl.DataContext = tBuf.ampCfg;		//背夹1延时
            sliderReraLine01BassCtl.DataContext = tBuf.ampCfg;	//背夹1 bass,
            sliderTreblRearLine01Ctl.DataContext = tBuf.ampCfg;	//背夹1 Treble,
            rearLine02DelayCtl.DataContext = tBuf.ampCfg;		//背夹2延时
            sliderRearLine2BassCtl.DataContext = tBuf.ampCfg;		//背夹2 Bass,
            sliderLine02TreblCtl.DataContext = tBuf.ampCfg;		//背夹2 Treble,
            cbPMicPriCtl.DataContext = tBuf.ampCfg;			//面板麦克优先信号
            cbBMicPriCtl.DataContext = tBuf.ampCfg;			//背面麦克优先信号
            cbLine01PriCtl.DataContext = tBuf.ampCfg;		//背面线路1优先信号
            cbLine02PriCtl.DataContext = tBuf.ampCfg;		//背面线路2优先信号

            // Channel and output volume bind to the terminal object itself, and their handlers
            // send through SendSpeicyEqtCtlCmd rather than SendEqtCfgCmd.
            cbChannelCtl.DataContext = tBuf;//工作声道
            // The icon is chosen here from the stored volume because the slider handler only runs
            // when the slider value actually changes; for example, a stored volume of 0 shows
            // volume_none.ico even if the slider never moves.
            if (tBuf.EqtVolume == 0)
            {
                // Same relative resource paths as in sliderOutputVolCtl_ValueChanged; the two
                // places must stay in step.
                BitmapImage b = new BitmapImage(new Uri("/TerminalConfig/icon/volume_none.ico", UriKind.Relative));
                imageVolIconCtl.Source = b;
            }
            else
            {
                BitmapImage b = new BitmapImage(new Uri("/TerminalConfig/icon/volume.ico", UriKind.Relative));
                imageVolIconCtl.Source = b;
            }
            sliderOutputVolCtl.DataContext = tBuf;  //输出音量

            //-------------------------------------
            netAtrb.InitEqtNetworkAttributesUI(tBuf);
            // Same add-once rule as the communication panel above, applied to the network
            // attributes child.
            if (spTerminalNetAtbCtl.Children.Count == 0)
            {
                spTerminalNetAtbCtl.Children.Add(netAtrb);
            }
            //----------------------------
            ttrg.InitTerminalTrgUI(tBuf);
            // Same add-once rule for the trigger configuration child.
            if (spTerminalTrgCfg.Children.Count == 0)
            {
                spTerminalTrgCfg.Children.Add(ttrg);
            }
            //--------------------------
            //电源状态
            imagAcPowerSt.DataContext = tBuf.ampCfg;
            imagDcCtl.DataContext = tBuf.ampCfg;
            lableAmpTempCtl.DataContext = tBuf.ampCfg;
            chAmpDetEnableCtl.DataContext = tBuf.ampCfg;
            // Visibility of the amp status image and link label follows the stored detection flag;
            // chAmpDetEnableCtl_Click applies the identical mapping when the user toggles it.
            if (tBuf.ampCfg.bCfgAmpDetEnable == false)
            {
                imageAmpStCtl.Visibility = System.Windows.Visibility.Hidden;
                lablinkFlag.Visibility = System.Windows.Visibility.Hidden;
            }
            else
            {
                imageAmpStCtl.Visibility = System.Windows.Visibility.Visible;
                lablinkFlag.Visibility = System.Windows.Visibility.Visible;
            }
            lableAmpPowerCtl.DataContext = tBuf.ampCfg;
            imageAmpStCtl.DataContext = tBuf.ampCfg;
            imageZoneSt.DataContext = tBuf.ampCfg;
            ckZoneDetEnable.DataContext = tBuf.ampCfg;//功放设备区检测配置
            // This combo box is handled on DropDownClosed rather than SelectionChanged, so its
            // value is committed only when the list closes.
            cboxErrorSpaceSelCtl.DataContext = tBuf.ampCfg;
        }
        //============================================================
        private bool eqtNoneSingnaDelay(TextBox tbox, byte index)
        {
            if ((tbox.Text != null) && (tbox.Text != ""))
            {
                int curScopVal;
                // Short-circuiting means the range tests only see a successfully parsed value; the
                // 0..100 bound also makes the later byte cast lossless.
                if (!int.TryParse(tbox.Text, out curScopVal) || curScopVal < 0 || curScopVal > 100)
                {
                    MessageBox.Show(TryFindResource("cfg_eqt_audio_delay_p") as string, TryFindResource("pangel_TIPS") as string, MessageBoxButton.OK, MessageBoxImage.Error);
                    // On rejection the box is reset to the currently stored field, so the screen
                    // never keeps a value the device did not receive.
                    if (index == 0)
                    {
                        tbox.Text = tBuf.ampCfg.CfgNoneAudioDelayPM.ToString();
                    }
                    else if (index == 1)
                    {
                        tbox.Text = tBuf.ampCfg.CfgNoneAudioDelayBM.ToString();
                    }
                    else if (index == 2)
                    {
                        tbox.Text = tBuf.ampCfg.CfgNoneAudioDelayL1.ToString();
                    }
                    else
                    {
                        tbox.Text = tBuf.ampCfg.CfgNoneAudioDelayL2.ToString();
                    }

                    return false;
                }

                // The value is written into ampCfg before sending, because SendEqtCfgCmd receives
                // the whole terminal object and sends what it holds.
                if (index == 0)
                {
                    tBuf.ampCfg.CfgNoneAudioDelayPM = (byte)curScopVal;
                }
                else if (index == 1)
                {
                    tBuf.ampCfg.CfgNoneAudioDelayBM = (byte)curScopVal;
                }
                else if (index == 2)
                {
                    tBuf.ampCfg.CfgNoneAudioDelayL1 = (byte)curScopVal;
                }
                else
                {
                    tBuf.ampCfg.CfgNoneAudioDelayL2 = (byte)curScopVal;
                }
                // Unlike the slider handlers there is no comparison with the old value, so every
                // call with valid text sends, using code 64 rather than the 16 used by the audio
                // sliders.
                CommFunction.SendEqtCfgCmd(tBuf, tBuf.EqtIpAdr, (int)tBuf.EqtPort, 64);
            }
            else
            {
                // Clearing the box is treated as cancel: the stored value comes back and nothing
                // is sent.
                if (index == 0)
                {
                    tbox.Text = tBuf.ampCfg.CfgNoneAudioDelayPM.ToString();
                }
                else if (index == 1)
                {
                    tbox.Text = tBuf.ampCfg.CfgNoneAudioDelayBM.ToString();
                }
                else if (index == 2)
                {
                    tbox.Text = tBuf.ampCfg.CfgNoneAudioDelayL1.ToString();
                }
                else
                {
                    tbox.Text = tBuf.ampCfg.CfgNoneAudioDelayL2.ToString();
                }

                return false;
            }

            return true;
        }
        //============================================================
        private void sliderNetBassCtl_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (tBuf != null)
            {
                // Compares before writing so that binding refreshes do not resend the same
                // value to the device.
                if (tBuf.ampCfg.Bass_nvol != (byte)sliderNetBassCtl.Value)
                {
                    // Casting the double slider value to byte truncates toward zero; with a stored
                    // 2, moving the slider to 2.6 gives 2, so nothing is sent until it reaches 3.
                    tBuf.ampCfg.Bass_nvol = (byte)sliderNetBassCtl.Value;
                    CommFunction.SendEqtCfgCmd(tBuf, tBuf.EqtIpAdr, (int)tBuf.EqtPort, 16);
                }
            }
        }
        //============================================================
        private void sliderTreblCtl_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (tBuf != null)
            {
                // Treble is cast to sbyte, so negative slider positions keep their sign; for
                // example -3.7 becomes -3.
                if (tBuf.ampCfg.Treb_nvol != (sbyte)sliderNetTreblCtl.Value)
                {
                    tBuf.ampCfg.Treb_nvol = (sbyte)sliderNetTreblCtl.Value;
                    CommFunction.SendEqtCfgCmd(tBuf, tBuf.EqtIpAdr, (int)tBuf.EqtPort, 16);
                }
            }
        }
        //============================================================
        private void tboxPanelMicDelayCtl_KeyDown(object sender, KeyEventArgs e)
        {
            // KeyInputSpaceDet runs for every key before the Enter/Tab test, so it also sees keys
            // that do not commit.
            CommFunction.KeyInputSpaceDet(e);
            if (e.Key == Key.Enter || e.Key == Key.Tab)
            {
                if (eqtNoneSingnaDelay(tboxPanelMicDelayCtl, 0))
                {
                    // SelectAll before Focus so the next box's content is selected and typing
                    // replaces it.
                    tboxRearMicDelayCtl.SelectAll();
                    tboxRearMicDelayCtl.Focus();
                }
            }
        }
        //============================================================
        private void tboxPanelMicDelayCtl_LostFocus(object sender, RoutedEventArgs e)
        {
            // Commits when focus leaves by other means, such as a mouse click; the result is
            // ignored because a failed commit has already restored the text.
            eqtNoneSingnaDelay(tboxPanelMicDelayCtl, 0);
        }
        //============================================================
        private void sliderPanelMicBassCtl_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (tBuf != null)
            {
                // Panel mic bass uses an sbyte cast, so its range may go below zero, unlike net
                // bass, which uses byte.
                if (tBuf.ampCfg.Bass_pmvol != (sbyte)sliderPanelMicBassCtl.Value)
                {
                    tBuf.ampCfg.Bass_pmvol = (sbyte)sliderPanelMicBassCtl.Value;
                    CommFunction.SendEqtCfgCmd(tBuf, tBuf.EqtIpAdr, (int)tBuf.EqtPort, 16);
                }
            }
        }
        //============================================================
        private void sliderPanelMicTrebleCtl_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (tBuf != null)
            {
                if (tBuf.ampCfg.Treb_pmvol != (sbyte)sliderPanelMicTrebleCtl.Value)
                {
                    tBuf.ampCfg.Treb_pmvol = (sbyte)sliderPanelMicTrebleCtl.Value;
                    CommFunction.SendEqtCfgCmd(tBuf, tBuf.EqtIpAdr, (int)tBuf.EqtPort, 16);
                }
            }
        }
        //============================================================
        private void tboxRearMicDelayCtl_KeyDown(object sender, KeyEventArgs e)
        {
            CommFunction.KeyInputSpaceDet(e);
            if (e.Key == Key.Enter || e.Key == Key.Tab)
            {
                if (eqtNoneSingnaDelay(tboxRearMicDelayCtl, 1))
                {
                    rearLine01DelayCtl.SelectAll();
                    rearLine01DelayCtl.Focus();
                }
            }
        }
        //============================================================
        private void tboxRearMicDelayCtl_LostFocus(object sender, RoutedEventArgs e)
        {
            eqtNoneSingnaDelay(tboxRearMicDelayCtl, 1);
        }
        //============================================================
        private void sliderRearMicBassCtl_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (tBuf != null)
            {
                if (tBuf.ampCfg.Bass_bmvol != (sbyte)sliderRearMicBassCtl.Value)
                {
                    tBuf.ampCfg.Bass_bmvol = (sbyte)sliderRearMicBassCtl.Value;
                    CommFunction.SendEqtCfgCmd(tBuf, tBuf.EqtIpAdr, (int)tBuf.EqtPort, 16);
                }
            }
        }
        //============================================================
        private void sliderRearMicTreblCtl_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (tBuf != null)
            {
                if (tBuf.ampCfg.Treb_bmvol != (sbyte)sliderRearMicTreblCtl.Value)
                {
                    tBuf.ampCfg.Treb_bmvol = (sbyte)sliderRearMicTreblCtl.Value;
                    CommFunction.SendEqtCfgCmd(tBuf, tBuf.EqtIpAdr, (int)tBuf.EqtPort, 16);
                }
            }
        }
        //============================================================
        private void rearLine01DelayCtl_KeyDown(object sender, KeyEventArgs e)
        {
            CommFunction.KeyInputSpaceDet(e);
            if (e.Key == Key.Enter || e.Key == Key.Tab)
            {
                if (eqtNoneSingnaDelay(rearLine01DelayCtl, 2))
                {
                    rearLine02DelayCtl.SelectAll();
                    rearLine02DelayCtl.Focus();
                }
            }
        }
        //============================================================
        private void rearLine01DelayCtl_LostFocus(object sender, RoutedEventArgs e)
        {
            eqtNoneSingnaDelay(rearLine01DelayCtl, 2);
        }
        //============================================================
        private void sliderReraLine01BassCtl_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (tBuf != null)
            {
                if (tBuf.ampCfg.Bass_l1vol != (sbyte)sliderReraLine01BassCtl.Value)
                {
                    tBuf.ampCfg.Bass_l1vol = (sbyte)sliderReraLine01BassCtl.Value;
                    CommFunction.SendEqtCfgCmd(tBuf, tBuf.EqtIpAdr, (int)tBuf.EqtPort, 16);
                }
            }
        }
        //============================================================
        private void sliderTreblRearLine01Ctl_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (tBuf != null)
            {
                if (tBuf.ampCfg.Treb_l1vol != (sbyte)sliderTreblRearLine01Ctl.Value)
                {
                    tBuf.ampCfg.Treb_l1vol = (sbyte)sliderTreblRearLine01Ctl.Value;
                    CommFunction.SendEqtCfgCmd(tBuf, tBuf.EqtIpAdr, (int)tBuf.EqtPort, 16);
                }
            }
        }
        //============================================================
        private void rearLine02DelayCtl_KeyDown(object sender, KeyEventArgs e)
        {
            CommFunction.KeyInputSpaceDet(e);
            if (e.Key == Key.Enter || e.Key == Key.Tab)
            {
                if (eqtNoneSingnaDelay(rearLine02DelayCtl, 3))
                {
                    tboxPanelMicDelayCtl.SelectAll();
                    tboxPanelMicDelayCtl.Focus();
                }
            }
        }
        //============================================================
        private void rearLine02DelayCtl_LostFocus(object sender, RoutedEventArgs e)
        {
            eqtNoneSingnaDelay(rearLine02DelayCtl, 3);
        }
        //============================================================
        private void sliderRearLine2BassCtl_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (tBuf != null)
            {
                if (tBuf.ampCfg.Bass_l2vol != (sbyte)sliderRearLine2BassCtl.Value)
                {
                    tBuf.ampCfg.Bass_l2vol = (sbyte)sliderRearLine2BassCtl.Value;
                    CommFunction.SendEqtCfgCmd(tBuf, tBuf.EqtIpAdr, (int)tBuf.EqtPort, 16);
                }
            }
        }
        //============================================================
        private void sliderLine02TreblCtl_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (tBuf != null)
            {
                if (tBuf.ampCfg.Treb_l2vol != (sbyte)sliderLine02TreblCtl.Value)
                {
                    tBuf.ampCfg.Treb_l2vol = (sbyte)sliderLine02TreblCtl.Value;
                    CommFunction.SendEqtCfgCmd(tBuf, tBuf.EqtIpAdr, (int)tBuf.EqtPort, 16);
                }
            }
        }
        //============================================================
        private void sliderOutputVolCtl_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (tBuf != null)
            {
                // The icon is refreshed before the comparison, so it tracks the slider even when
                // no command is sent.
                if (sliderOutputVolCtl.Value == 0)
                {
                    BitmapImage b = new BitmapImage(new Uri("/TerminalConfig/icon/volume_none.ico", UriKind.Relative));
                    imageVolIconCtl.Source = b;
                }
                else
                {
                    BitmapImage b = new BitmapImage(new Uri("/TerminalConfig/icon/volume.ico", UriKind.Relative));
                    imageVolIconCtl.Source = b;
                }
                // Output volume is a field of the terminal itself, not of ampCfg, and goes to the
                // device through SendSpeicyEqtCtlCmd with last argument 1; the channel handler
                // uses 2.
                if (tBuf.EqtVolume != (byte)sliderOutputVolCtl.Value)
                {
                    tBuf.EqtVolume = (byte)sliderOutputVolCtl.Value;
                    CommFunction.SendSpeicyEqtCtlCmd(tBuf, 1, null, 1);
                }
            }
        }
        //============================================================
        private void cbPMicPriCtl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (tBuf != null)
            {
                // When nothing is selected, SelectedIndex is -1, and the unchecked cast turns it
                // into 255, which differs from any stored index and would be sent.
                if (tBuf.ampCfg.CfgPMicPri != (byte)cbPMicPriCtl.SelectedIndex)
                {
                    // The priority combo box handlers all follow the same rule: store the index,
                    // then send with code 16 only when it changed.
                    tBuf.ampCfg.CfgPMicPri = (byte)cbPMicPriCtl.SelectedIndex;
                    CommFunction.SendEqtCfgCmd(tBuf, tBuf.EqtIpAdr, (int)tBuf.EqtPort, 16);
                }
            }
        }
        //============================================================
        private void cbBMicPriCtl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (tBuf != null)
            {
                if (tBuf.ampCfg.CfgBMicPri != (byte)cbBMicPriCtl.SelectedIndex)
                {
                    tBuf.ampCfg.CfgBMicPri = (byte)cbBMicPriCtl.SelectedIndex;
                    CommFunction.SendEqtCfgCmd(tBuf, tBuf.EqtIpAdr, (int)tBuf.EqtPort, 16);
                }
            }
        }
        //============================================================
        private void cbLine01PriCtl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (tBuf != null)
            {
                if (tBuf.ampCfg.CfgBLine01Pri != (byte)cbLine01PriCtl.SelectedIndex)
                {
                    tBuf.ampCfg.CfgBLine01Pri = (byte)cbLine01PriCtl.SelectedIndex;
                    CommFunction.SendEqtCfgCmd(tBuf, tBuf.EqtIpAdr, (int)tBuf.EqtPort, 16);
                }
            }
        }
        //============================================================
        private void cbLine02PriCtl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (tBuf != null)
            {
                if (tBuf.ampCfg.CfgBLine02Pri != (byte)cbLine02PriCtl.SelectedIndex)
                {
                    tBuf.ampCfg.CfgBLine02Pri = (byte)cbLine02PriCtl.SelectedIndex;
                    CommFunction.SendEqtCfgCmd(tBuf, tBuf.EqtIpAdr, (int)tBuf.EqtPort, 16);
                }
            }
        }
        //============================================================
        private void btnCbZoneCtl_Click(object sender, RoutedEventArgs e)
        {
            // Sends through the overload that takes flags instead of an address; IsChecked == true
            // treats both an unchecked and an indeterminate check box as false.
            CommFunction.SendEqtCfgCmd(tBuf, checkAllEqtCtl.IsChecked == true, true);
        }
        //============================================================
        private void chAmpDetEnableCtl_Click(object sender, RoutedEventArgs e)
        {
            // The flag, the indicator visibility and the send stay together so the screen matches
            // what was sent; code 8 is sent on every click, even if the state did not change.
            if (chAmpDetEnableCtl.IsChecked == true)
            {
                tBuf.ampCfg.bCfgAmpDetEnable = true;
                imageAmpStCtl.Visibility = Visibility.Visible;
                lablinkFlag.Visibility = Visibility.Visible;
            }
            else
            {
                tBuf.ampCfg.bCfgAmpDetEnable = false;
                imageAmpStCtl.Visibility = Visibility.Hidden;
                lablinkFlag.Visibility = Visibility.Hidden;
            }
            CommFunction.SendEqtCfgCmd(tBuf, tBuf.EqtIpAdr, (int)tBuf.EqtPort, 8);
        }
        //============================================================
        private void ckZoneDetEnable_Click(object sender, RoutedEventArgs e)
        {
            // Same pattern as amp detection but with no indicator to update; code 8 again.
            if (ckZoneDetEnable.IsChecked == true)
            {
                tBuf.ampCfg.bCfgZoneDetEnable = true;
            }
            else
            {
                tBuf.ampCfg.bCfgZoneDetEnable = false;
            }
            CommFunction.SendEqtCfgCmd(tBuf, tBuf.EqtIpAdr, (int)tBuf.EqtPort, 8);
        }
        //============================================================
        private void cbChannelCtl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (tBuf != null)
            {
                // The channel index is stored on the terminal object, not on ampCfg; a cleared
                // selection of -1 casts to 255 as with the priority boxes.
                if (tBuf.CfgChSel != (byte)cbChannelCtl.SelectedIndex)
                {
                    tBuf.CfgChSel = (byte)cbChannelCtl.SelectedIndex;
                    CommFunction.SendSpeicyEqtCtlCmd(tBuf, 1, null, 2);
                }
            }
        }
        //============================================================
        private void cboxErrorSpaceSelCtl_DropDownClosed(object sender, EventArgs e)
        {
            // DropDownClosed also fires when the list is closed without choosing a new item, so
            // this comparison is what stops a resend in that case.
            if (tBuf.ampCfg.CfgZonErrorRange != (byte)cboxErrorSpaceSelCtl.SelectedIndex)
            {
                tBuf.ampCfg.CfgZonErrorRange = (byte)cboxErrorSpaceSelCtl.SelectedIndex;
                // Uses the same flag-based overload as btnCbZoneCtl_Click, with the second flag
                // false instead of true, and the all-devices check box deciding the first flag.
                CommFunction.SendEqtCfgCmd(tBuf, checkAllEqtCtl.IsChecked == true, false);
            }
        }
        //============================================================
    }
}
