/*
 * A WPF page for a call panel terminal's settings: the custom key mode and its destination
 * terminal IDs, treble and bass, volumes, communication and network attributes, and one trigger
 * input's playback setup. InitParameterAndUpUI must run first; it stores the terminal in tBuf and
 * binds the controls, and every handler then reads or changes tBuf.panelCfg and tBuf.trgCfg[0].
 * Slider moves are sent to the device at once, while key and trigger settings are compared with
 * tBuf and sent only by their apply buttons. Terminal picking goes out through
 * GetSystTerminalHandlerMsg, and results come back through GetSpecifyTerminalCallback, which uses
 * emcBusinessTrgOutIdCall to know which button asked. Tune and output terminal list edits set
 * dirty flags that the trigger apply button writes to XML and then clears.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SelmeTro;
using System.Windows.Controls.Primitives;
using System.Net;
using System.Collections.ObjectModel;
using SelmeTro.TermianlEqtInfo;
using Microsoft.Win32;

namespace SelmeTro.TerminalConfig
{
    /// <summary>
    /// CallPanel.xaml 的交互逻辑
    /// </summary>
    public partial class CallPanel : Page
    {
        /// <summary>
        /// Communication parameter sub-page; InitParameterAndUpUI loads it with tBuf and hosts it
        /// in spEqtComParam.
        /// </summary>
        public TermianlComm tcomp = new TermianlComm();
        /// <summary>
        /// Terminal being edited; it stays null until InitParameterAndUpUI runs, which is why the
        /// slider handlers return early on null (ValueChanged can fire while the XAML loads).
        /// </summary>
        public CTerminalInfo tBuf;
        
        //网络属性
        public EqtNetworkAttributes netAtrb = new EqtNetworkAttributes();
        /// <summary>
        /// Records which picker request is pending: 0 fills the emergency destination box, 1 the
        /// business destination box, 2 adds to the trigger output list. The start value 0xff
        /// matches no branch in GetSpecifyTerminalCallback, so results arriving then are ignored.
        /// </summary>
        byte emcBusinessTrgOutIdCall = 0xff;

        /// <summary>
        /// Picker request sent as the sender of GetSystTerminalHandlerMsg; InitParameterAndUpUI
        /// creates it with eqt_type 14, and each picker button clears enableFilter before raising
        /// the event.
        /// </summary>
        CIntercomDestEqtPar idp = null;
        /// <summary>
        /// Raised by the three picker buttons after they set emcBusinessTrgOutIdCall; nothing is
        /// raised when there is no subscriber.
        /// </summary>
        public event EventHandler GetSystTerminalHandlerMsg;

        private void sBasseTuneEnableCtl()
        {
            // Remove and empty menu items for tunes are enabled only while trigger 0 has at least
            // one tune; call this after every change to TuneList.
            bool tmpFlag = tBuf.trgCfg[0].TuneList.Count > 0 ? true : false;
            pmenTrgAudioFileRemoveCtl.IsEnabled = tmpFlag;
            pmenTrgAudioFileEmptyCtl.IsEnabled = tmpFlag;

        }

        private void sBasseOutTerminalEnableCtl()
        {
            // Same rule for the output terminal list: delete and empty are enabled only while it
            // has entries.
            bool tmpFlag = tBuf.trgCfg[0].OutTerminalList.Count > 0 ? true : false;
            pmenTrgDelOutputTCtl.IsEnabled = tmpFlag;
            pmentTrgEmptyCtl.IsEnabled = tmpFlag;
        }


        //触发信息类型状态控制
        private void sTrgMsgTypeCtlEnableCtl()
        {
            // Playback fields can be edited only when a message type above index 0 is chosen and
            // the trigger is enabled; for example index 2 with the trigger unchecked disables all
            // seven controls.
            bool tmpFlag = cbocTrgMsgCtl.SelectedIndex > 0 ? true : false;
            if (tmpFlag == true)
            {
                // IsChecked is a nullable bool, so only an explicit false disables here; a null
                // state leaves the controls enabled.
                if (trgEnableCtl.IsChecked == false) tmpFlag = false;
            }

            cboxPlayModeCtl.IsEnabled = tmpFlag;
            tboxTrgGrpAdrCtl.IsEnabled = tmpFlag;
            tboxTrgGrpPortCtl.IsEnabled = tmpFlag;
            tboxTrgOutVolCtl.IsEnabled = tmpFlag;
            tboxTrgOutPriCtl.IsEnabled = tmpFlag;
            ltviewTrgSongListCtl.IsEnabled = tmpFlag;
            ltviewTrgOutTerminalCtl.IsEnabled = tmpFlag;
        }

        
        //获得终端回调函数
        public void GetSpecifyTerminalCallback(ObservableCollection<CTerminalInfo> terminal)
        {
            // An empty result set changes nothing.
            if (terminal.Count > 0)
            {
                bool isExistFlag = false;

                foreach (var tbuf in terminal)         
                {
                    // Modes 0 and 1 take the first terminal whose number differs from this panel's
                    // own, so a panel never gets itself as a destination; the break ignores every
                    // later terminal.
                    if (emcBusinessTrgOutIdCall <= 1)                   
                    {
                        if (tbuf.EqtNum != tBuf.EqtNum)
                        {
                            if (emcBusinessTrgOutIdCall == 0)                            
                            {
                                // Only the text box changes here; btnAppKeyAudioParCfg_Click
                                // parses it into EmcDestEqtId.
                                texBoxCustom01.Text = tbuf.EqtNum.ToString(); 
                            }
                            else
                            {
                                texBoxCustom02.Text = tbuf.EqtNum.ToString(); 

                            }
                            break;
                        }
                    }
                    else if (emcBusinessTrgOutIdCall == 2)
                    {
                        // Mode 2 merges every returned terminal into the output list; the flag is
                        // reset for each terminal before the list is searched for its number.
                        isExistFlag = false;
                        for (int i = 0; i < tBuf.trgCfg[0].OutTerminalList.Count; i++)
                        {
                            if (tBuf.trgCfg[0].OutTerminalList[i].tID == tbuf.EqtNum)
                            {
                                // For a terminal already in the list, only type 17 with the
                                // EQT_BD_LOG_MIC subtype gets its zone selection refreshed; any
                                // other existing entry is left as it is.
                                if (tbuf.EqtType == 17 && tbuf.EqtExType == (int)SortConst.EQT_T_BD_TP.EQT_BD_LOG_MIC)
                                {
                                    if (tBuf.trgCfg[0].OutTerminalList[i].ZoneSelStatuse != tbuf.SelZone)
                                    {
                                        tBuf.trgCfg[0].OutTerminalList[i].ZoneSelStatuse = tbuf.SelZone;
                                        // Marks the output list dirty so the trigger apply button
                                        // writes it to XML.
                                        trgOutTerminalMdfFlag = true;
                                    }
                                }
                                isExistFlag = true;
                                break;
                            }
                        }
                        if (!isExistFlag)
                        {
                            // A new entry is appended only while the list holds 200 entries or
                            // fewer; otherwise the terminal is dropped without a message.
                            if (tBuf.trgCfg[0].OutTerminalList.Count <= 200)
                            {
                                // The list entry copies name, IP, port, number, zone selection and
                                // type from the returned terminal.
                                CGrpEqtInfo tTmp = new CGrpEqtInfo(); 
                                tTmp.tName = tbuf.EqtName;
                                tTmp.tIP = tbuf.EqtIpAdr;
                                tTmp.tPort = tbuf.EqtPort;    
                                tTmp.tID = tbuf.EqtNum;
                                tTmp.ZoneSelStatuse = tbuf.SelZone;    
                                tTmp.tType = tbuf.EqtType;

                                tBuf.trgCfg[0].OutTerminalList.Add(tTmp);
                                trgOutTerminalMdfFlag = true;
                                // Re-enables the delete and empty menu items now that the list is
                                // non-empty.
                                sBasseOutTerminalEnableCtl();
                            }
                        }
                    }
                }
            }
        }
 

        public CallPanel()
        {
            InitializeComponent();
        }

        //界面参数初始化
        public void InitParameterAndUpUI(CTerminalInfo cp)
        {
            // Reused below to decode each trigger mode bit in turn.
            bool tmpFlag = false;
            tBuf = cp;
            // A fresh picker request is built on each initialisation, always asking for equipment
            // type 14.
            idp = new CIntercomDestEqtPar();    
            idp.eqt_type = 14;
            //通信参数显示
            tcomp.InitCommUI(tBuf);

            //通信参数控制
            if (spEqtComParam.Children.Count == 0)
            {
                // The guard stops the sub-page being added a second time when this method runs
                // again for another terminal; WPF does not allow the same element to be added
                // twice as a child.
                spEqtComParam.Children.Add(tcomp);
            }

            //应急或一般，告警确认或一般……
            bool custMode = false;
            // Both destination boxes bind to panelCfg, the object the key apply button updates.
            texBoxCustom01.DataContext = tBuf.panelCfg;
            texBoxCustom02.DataContext = tBuf.panelCfg;

            // CustomKeyWorkMode 0 means business key mode, which shows the second destination box
            // and its picker button; any other value selects alarm acknowledge mode and hides
            // them.
            if (tBuf.panelCfg.CustomKeyWorkMode == 0)
            {
                radioCustBusinessBtn.IsChecked = true;
                custMode = true;
            }
            else
            {
                radioCustAckAlarm.IsChecked = true;
            }

            // Hidden rather than Collapsed, so the layout keeps its space when the box is not
            // shown.
            texBoxCustom02.Visibility = (custMode) ? Visibility.Visible : Visibility.Hidden;
            btnSelBusinessDetEqt.Visibility = (custMode) ? Visibility.Visible : Visibility.Hidden;
            

            //均衡处理
            sliderTreblfCtl.DataContext = tBuf;
            // Frequency sliders bind to the terminal itself, while level sliders bind to panelCfg,
            // matching the fields their handlers compare against.
            sliderTreblCtl.DataContext = tBuf.panelCfg;

            sliderBassfCtl.DataContext = tBuf;
            sliderBassCtl.DataContext = tBuf.panelCfg;

            //音量【监听，主、备用广播，紧急音量】
            sliderMonitorVolCtl.DataContext = tBuf;
            // Value is set from the stored gain before binding; because the two are equal, the
            // ValueChanged handler finds no difference and sends no command.
            sliderVolCtl.Value = tBuf.panelCfg.CallPagingOrMicGain;
            sliderVolCtl.DataContext = tBuf.panelCfg;

            //紧急音量
            sliderSpVolCtl.Value = tBuf.panelCfg.CallSpGain;
            sliderSpVolCtl.DataContext = tBuf.panelCfg;

       //网络属性参数
            netAtrb.InitEqtNetworkAttributesUI(tBuf);

            // Same guard as for the communication sub-page, so repeated initialisation reuses the
            // hosted control.
            if (spTerminalNetAtbCtl.Children.Count == 0)
            {
                spTerminalNetAtbCtl.Children.Add(netAtrb);
            }

       /******************触发******************/
             tmpFlag = ((tBuf.trgCfg[0].TrgMode & (1 << 0)) > 0) ? true : false;
             // TrgMode bits: 0 enabled, 1 business (else emergency), 2 open action (else short), 3
             // momentary (else toggle), 4 relay open (else close). For example 0x05 gives enabled,
             // emergency, open action, toggle and relay close.
             trgEnableCtl.IsChecked = tmpFlag;
             tmpFlag = ((tBuf.trgCfg[0].TrgMode & (1 << 1)) > 0) ? true : false;
             radioBtnEmergencyCtl.IsChecked = !tmpFlag;
             radioBtnBusinessCtl.IsChecked = tmpFlag;
             tmpFlag = ((tBuf.trgCfg[0].TrgMode & (1 << 2)) > 0) ? true : false;
             radioBtnActionShortCtl.IsChecked = !tmpFlag;
             radioBtnActionOpenCtl.IsChecked = tmpFlag;
             tmpFlag = ((tBuf.trgCfg[0].TrgMode & (1 << 3)) > 0) ? true : false;
             radionBtnToggleCtl.IsChecked = !tmpFlag;
             radionBtnMomentaryCtl.IsChecked = tmpFlag;
             tmpFlag = ((tBuf.trgCfg[0].TrgMode & (1 << 4)) > 0) ? true : false;
             radionBtnRelayOpenCtl.IsChecked = tmpFlag;
             radionBtnRelayCloseCtl.IsChecked = !tmpFlag;
            /****************播放信息*****************/
             trgDelayTimeEdit.Text = tBuf.trgCfg[0].DelayTime.ToString();
             // MsgType and PlayMode are used directly as combo box indexes.
             cbocTrgMsgCtl.SelectedIndex = tBuf.trgCfg[0].MsgType;
             cboxPlayModeCtl.SelectedIndex = tBuf.trgCfg[0].PlayMode;
             // The four text boxes bind to trigger 0; btnAppTrgCfg_Click later compares their text
             // with the same object's values.
             tboxTrgGrpAdrCtl.DataContext = tBuf.trgCfg[0];
             tboxTrgGrpPortCtl.DataContext = tBuf.trgCfg[0];
             tboxTrgOutPriCtl.DataContext = tBuf.trgCfg[0];
             tboxTrgOutVolCtl.DataContext = tBuf.trgCfg[0];

             // The lists show tBuf's own collections, so handlers edit those collections rather
             // than the ListView items.
             ltviewTrgSongListCtl.ItemsSource = tBuf.trgCfg[0].TuneList;
             ltviewTrgOutTerminalCtl.ItemsSource = tBuf.trgCfg[0].OutTerminalList;
            /*******************按钮使能控制*************/
             sBasseTuneEnableCtl();
             sBasseOutTerminalEnableCtl();

             // Runs after both the enable check box and the message type are loaded, because its
             // result depends on both.
             sTrgMsgTypeCtlEnableCtl();
             
             // handledEventsToo is true so the press is still seen when a list item has already
             // handled it for selection; this is what arms trgBtnPushFlag for dragging.
             ltviewTrgSongListCtl.AddHandler(ListViewItem.MouseLeftButtonDownEvent, new MouseButtonEventHandler(sltviewTrgSongListCtl_MouseLeftButtonDown), true);

        }


        //紧急按钮两个选择项
        private void radioCustBusinessBtn_Click(object sender, RoutedEventArgs e)
        {
            // Only visibility changes here; the mode itself is stored by
            // btnAppKeyAudioParCfg_Click.
            bool custMode = radioCustBusinessBtn.IsChecked == true ? true : false;
            texBoxCustom02.Visibility = (custMode) ? Visibility.Visible : Visibility.Hidden;
            btnSelBusinessDetEqt.Visibility = (custMode) ? Visibility.Visible : Visibility.Hidden;
        }
        private void radioCustAckAlarm_Click(object sender, RoutedEventArgs e)
        {
            if (radioCustAckAlarm.IsChecked == true)
            {
                texBoxCustom02.Visibility = Visibility.Hidden;
                btnSelBusinessDetEqt.Visibility = Visibility.Hidden;
            }
        }
 
 
        //紧急自动呼叫终端
        private void btnSelEmcDetEqt_Click(object sender, RoutedEventArgs e)
        {
            // Mode 0 routes the picked terminal into texBoxCustom01; the mode is set only when the
            // event has a subscriber.
            if (this.GetSystTerminalHandlerMsg != null)
            {
                emcBusinessTrgOutIdCall = 0;
                idp.enableFilter = false;

                this.GetSystTerminalHandlerMsg(idp, e);
            }
        }

        private void btnSelBusinessDetEqt_Click(object sender, RoutedEventArgs e)
        {
            if (this.GetSystTerminalHandlerMsg != null)
            {
                // Mode 1 routes the picked terminal into texBoxCustom02.
                emcBusinessTrgOutIdCall = 1;
                idp.enableFilter = false;

                this.GetSystTerminalHandlerMsg(idp, e);
            }
        }

        /// <summary>
        /// Returns the parsed byte when the text differs from cur_val, else -1; for example "12"
        /// against 10 gives 12, "10" against 10 gives -1, and empty text gives -1.
        /// </summary>
        private int EquivalenceDetection(TextBox tbox, byte cur_val)
        {
            if (tbox.Text != "")
            {
                byte tmp = byte.Parse(tbox.Text);
                if (tmp != cur_val)
                {
                    return tmp;
                }
                else
                {
                    return -1;
                }
            }
            else
            {
                return -1;
            }
        }
        
        //紧急确认亮碎报警提示音
        private void btnAppKeyAudioParCfg_Click(object sender, RoutedEventArgs e)
        {
            bool cfgFlag = false;
            int tmpData; 

            // Empty or non-numeric text is stored as ID 0; for example "abc" becomes 0.
            if(!int.TryParse(texBoxCustom01.Text,out tmpData))
            {
                tmpData = 0;
            }
            if (tBuf.panelCfg.EmcDestEqtId != tmpData)
            {
                tBuf.panelCfg.EmcDestEqtId = tmpData;
                cfgFlag = true; 
            }
            // tmpData is reused to hold the key mode: 0 for business, 1 for alarm acknowledge.
            if (radioCustBusinessBtn.IsChecked == true)
            {
                tmpData = 0;
            }
            if (radioCustAckAlarm.IsChecked == true)
            {
                tmpData = 1;
            }
            if ((byte)tmpData != tBuf.panelCfg.CustomKeyWorkMode)
            {
                tBuf.panelCfg.CustomKeyWorkMode = (byte)tmpData;
                cfgFlag = true; 
            }
            // The business destination is read only in business mode; in acknowledge mode
            // BusinessDestEqtId keeps its old value.
            if (tmpData == 0)
            {
                if (!int.TryParse(texBoxCustom02.Text, out tmpData))
                {
                    tmpData = 0;
                }
                if (tBuf.panelCfg.BusinessDestEqtId != tmpData)
                {
                    tBuf.panelCfg.BusinessDestEqtId = tmpData;
                    cfgFlag = true; 
                }
            }   
     

          // One configuration command with code 8 is sent if any of the three values changed;
          // otherwise a warning from resources is shown and nothing is sent.
          if (cfgFlag)
          {
              CommFunction.SendEqtCfgCmd(tBuf, tBuf.EqtIpAdr, tBuf.EqtPort, 8);
          }
          else
          {
              MessageBox.Show(this.FindResource("cfg_eqt_net_attributes_pp") as string, this.TryFindResource("pangel_TIPS") as string, MessageBoxButton.OK, MessageBoxImage.Warning); 
          }

        }
        
        //高低音控制
        private void sliderTreblfCtl_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Each slider handler follows one pattern: compare the value, truncated to a byte,
            // with the stored field and send code 16 only when it differs. Moving from 3.2 to 3.9
            // truncates to 3 both times and sends nothing.
            if (tBuf == null)
                return;

            if (tBuf.EqTrebf != (byte)sliderTreblfCtl.Value)
            {
                tBuf.EqTrebf = (byte)sliderTreblfCtl.Value;
                CommFunction.SendEqtCfgCmd(tBuf, tBuf.EqtIpAdr, tBuf.EqtPort, 16);
            }
        }

        private void sliderTreblCtl_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (tBuf == null)
                return;
            // Treble level uses sbyte so negative settings are kept; casting truncates toward
            // zero, so -5.7 becomes -5.
            if (tBuf.panelCfg.Treb_vol != (sbyte)sliderTreblCtl.Value)
            {
                tBuf.panelCfg.Treb_vol = (sbyte)sliderTreblCtl.Value;
                    CommFunction.SendEqtCfgCmd(tBuf, tBuf.EqtIpAdr, tBuf.EqtPort, 16); 
            }
        }

        private void sliderBassfCtl_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (tBuf == null)
                return;

            if (tBuf.EqBassf != (byte)sliderBassfCtl.Value)
            {
                tBuf.EqBassf = (byte)sliderBassfCtl.Value;
                CommFunction.SendEqtCfgCmd(tBuf, tBuf.EqtIpAdr, tBuf.EqtPort, 16);
            }
        }

        private void sliderBassCtl_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (tBuf == null)
                return;

            if (tBuf.panelCfg.Bass_vol != (byte)sliderBassCtl.Value)
            {
                tBuf.panelCfg.Bass_vol = (byte)sliderBassCtl.Value;
                CommFunction.SendEqtCfgCmd(tBuf, tBuf.EqtIpAdr, tBuf.EqtPort, 16);
            }
        }


        //音量设置
        private void sliderMonitorVolCtl_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (tBuf == null)
                return;

            // Monitor volume goes out through SendSpeicyEqtCtlCmd rather than the code 16
            // configuration command the other sliders use.
            if (tBuf.EqtVolume != (byte)sliderMonitorVolCtl.Value)
            {
                tBuf.EqtVolume = (byte)sliderMonitorVolCtl.Value;
                CommFunction.SendSpeicyEqtCtlCmd(tBuf, 1, null, 1);         
            }
          
        }

        private void sliderVolCtl_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (tBuf == null)
                return;
            if (tBuf.panelCfg.CallPagingOrMicGain != (byte)sliderVolCtl.Value)
            {
                tBuf.panelCfg.CallPagingOrMicGain = (byte)sliderVolCtl.Value;
                CommFunction.SendEqtCfgCmd(tBuf, tBuf.EqtIpAdr, tBuf.EqtPort, 16); 
            }
        }

        private void sliderSpVolCtl_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (tBuf == null)
                return;
            if (tBuf.panelCfg.CallSpGain != (byte)sliderSpVolCtl.Value)
            {
                tBuf.panelCfg.CallSpGain = (byte)sliderSpVolCtl.Value;
                CommFunction.SendEqtCfgCmd(tBuf, tBuf.EqtIpAdr, tBuf.EqtPort, 16); 
            }
        }

/********************触发******************/
        private void trgEnableCtl_Click(object sender, RoutedEventArgs e)
        {
            // Enabling or disabling the trigger updates the playback field states at once; TrgMode
            // changes only on apply.
            sTrgMsgTypeCtlEnableCtl();
        }

        private void trgDelayTimeEdit_KeyDown(object sender, KeyEventArgs e)
        {
            // Keys pass through KeyInputSpaceDet first; Return or Tab then runs EqtTrgDelayDet
            // with the stored delay text, and focus moves on only when it accepts the input.
            CommFunction.KeyInputSpaceDet(e);
            if (e.Key == Key.Return || e.Key == Key.Tab)
            {
                if (CommFunction.EqtTrgDelayDet(trgDelayTimeEdit, tBuf.trgCfg[0].DelayTime.ToString(), FindResource("amp_cfg_eqt_trg_delay_te") as string))
                {
                    cbocTrgMsgCtl.Focus();
                }
            }
        }

        private void trgDelayTimeEdit_LostFocus(object sender, RoutedEventArgs e)
        {
            // Leaving the box by mouse runs the same check as Return or Tab.
            CommFunction.EqtTrgDelayDet(trgDelayTimeEdit, tBuf.trgCfg[0].DelayTime.ToString(), FindResource("amp_cfg_eqt_trg_delay_te") as string);
        }


        //触发信息类型
        private void cbocTrgMsgCtl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A changed message type recomputes which playback fields are editable.
            sTrgMsgTypeCtlEnableCtl(); 
        }

        private void tboxTrgGrpAdrCtl_KeyDown(object sender, KeyEventArgs e)
        {
            // Accepted entries move focus along the chain address, port, priority, volume, delay,
            // then the message type box, with the next box's text selected.
            CommFunction.KeyIpAdrInputDet(e);
            if (e.Key == Key.Return || e.Key == Key.Tab)
            {
                if (CommFunction.IpAdrDet(tboxTrgGrpAdrCtl, tBuf.trgCfg[0].GrpIP, FindResource("panel_utimevalidaipp") as string))
                {
                    tboxTrgGrpPortCtl.SelectAll();
                    tboxTrgGrpPortCtl.Focus();
                }
            }
        }

        private void tboxTrgGrpAdrCtl_LostFocus(object sender, RoutedEventArgs e)
        {
            CommFunction.IpAdrDet(tboxTrgGrpAdrCtl, tBuf.trgCfg[0].GrpIP, FindResource("panel_utimevalidaipp") as string); 
        }

        private void tboxTrgGrpPortCtl_KeyDown(object sender, KeyEventArgs e)
        {
            // Port check; on success focus moves to the priority box.
            CommFunction.KeyInputSpaceDet(e);
            if (e.Key == Key.Return || e.Key == Key.Tab)
            {
                if (CommFunction.EqtPortDet(tboxTrgGrpPortCtl, tBuf.trgCfg[0].GrpPort.ToString(), FindResource("netplayer_advcfgportError") as string))
                {
                    tboxTrgOutPriCtl.SelectAll();
                    tboxTrgOutPriCtl.Focus();
                }
            }
        }

        private void tboxTrgGrpPortCtl_LostFocus(object sender, RoutedEventArgs e)
        {
            CommFunction.EqtPortDet(tboxTrgGrpPortCtl, tBuf.trgCfg[0].GrpPort.ToString(), FindResource("netplayer_advcfgportError") as string);
        }

        private void tboxTrgOutPriCtl_KeyDown(object sender, KeyEventArgs e)
        {
            // Priority check; on success focus moves to the volume box.
            CommFunction.KeyInputSpaceDet(e);
            if (e.Key == Key.Return || e.Key == Key.Tab)
            {
                if (CommFunction.EqtPriDet(tboxTrgOutPriCtl, tBuf.trgCfg[0].NetAudioPri.ToString(), FindResource("panel_uprierrp") as string))
                {
                    tboxTrgOutVolCtl.SelectAll();
                    tboxTrgOutVolCtl.Focus();
                }
            }
        }

        private void tboxTrgOutPriCtl_LostFocus(object sender, RoutedEventArgs e)
        {
            CommFunction.EqtPriDet(tboxTrgOutPriCtl, tBuf.trgCfg[0].NetAudioPri.ToString(), FindResource("panel_uprierrp") as string);
        }

        private void tboxTrgOutVolCtl_KeyDown(object sender, KeyEventArgs e)
        {
            // Volume check; on success focus moves to the delay box.
            CommFunction.KeyInputSpaceDet(e);
            if (e.Key == Key.Return || e.Key == Key.Tab)
            {
                if (CommFunction.EqtVolDet(tboxTrgOutVolCtl, tBuf.trgCfg[0].Vol.ToString(), FindResource("panel_uvolerrp") as string))
                {
                    trgDelayTimeEdit.SelectAll();
                    trgDelayTimeEdit.Focus();
                }
            }
        }

        private void tboxTrgOutVolCtl_LostFocus(object sender, RoutedEventArgs e)
        {
            CommFunction.EqtVolDet(tboxTrgOutVolCtl, tBuf.trgCfg[0].Vol.ToString(), FindResource("panel_uvolerrp") as string); 
        }


		/// <summary>
		/// Index of the tune row under the cursor during a drag, or -1 when there is none; DragOver
		/// sets it and Drop reads it.
		/// </summary>
		private int trgItemUnderDragCursor = -1;
        /////////////////////////DoubleClick start////////////////////////////
        private void ltviewTrgSongListCtl_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Double-clicking with a row selected removes that tune; with nothing selected it
            // opens the add-file dialog.
            if (ltviewTrgSongListCtl.SelectedIndex != -1)
            {
                tBuf.trgCfg[0].TuneList.RemoveAt(ltviewTrgSongListCtl.SelectedIndex);
                trgTuneListMdfFlag = true;
                sBasseTuneEnableCtl();
            }
            else
            {
                pmenuTrgAddAudioFileCtl_Click(sender, null);
            }
        }


        private void pmenuTrgAddAudioFileCtl_Click(object sender, RoutedEventArgs e)
        {
            // Multi-select dialog limited to mp3 and wav files.
            OpenFileDialog aboutBox = new OpenFileDialog();
            aboutBox.Filter = "audio files |*.mp3;*.wav;";
            aboutBox.Multiselect = true;
            
            if (aboutBox.ShowDialog() == true)
            {
                // Index of the first appended entry, so ParseAudioFile handles only the new files;
                // with 3 tunes present and 2 chosen, it starts at 3.
                int startFlag = tBuf.trgCfg[0].TuneList.Count; 
                foreach (string temp in aboutBox.FileNames)
                {
                    CAudioFileInfo tmpCAudio = new CAudioFileInfo();
                    tmpCAudio.Name = temp;
                    trgTuneListMdfFlag = true; 
                    tBuf.trgCfg[0].TuneList.Add(tmpCAudio);
                }

                CommFunction.ParseAudioFile(tBuf.trgCfg[0].TuneList, startFlag);
                sBasseTuneEnableCtl();
            }
        }

        private void pmenTrgAudioFileRemoveCtl_Click(object sender, RoutedEventArgs e)
        {
            if (ltviewTrgSongListCtl.SelectedIndex != -1)
            {
                tBuf.trgCfg[0].TuneList.RemoveAt(ltviewTrgSongListCtl.SelectedIndex);
                sBasseTuneEnableCtl();
                trgTuneListMdfFlag = true;
            }
        }

        private void pmenTrgAudioFileEmptyCtl_Click(object sender, RoutedEventArgs e)
        {
            // Emptying an already empty list does not mark it dirty.
            if (tBuf.trgCfg[0].TuneList.Count > 0)
            {
                tBuf.trgCfg[0].TuneList.Clear();
                sBasseTuneEnableCtl();
                trgTuneListMdfFlag = true;
            }
        }

        private void ltviewTrgSongListCtl_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Delete)
            {
                // The Delete key removes the selected tune.
                pmenTrgAudioFileRemoveCtl_Click(sender, e);
            }
        }

        /////音乐文件排序start///////
        //DragAndDrop
        private void ltviewTrgSongListCtl_Drop(object sender, DragEventArgs e)
        {
            // Only CAudioFileInfo payloads, as started by the MouseMove handler, are accepted;
            // desIndex is the dragged tune's current position.
            CAudioFileInfo draggedTune = (CAudioFileInfo)e.Data.GetData(typeof(CAudioFileInfo));
            if (draggedTune == null)
            {
                return;
            }        
            int desIndex = ltviewTrgSongListCtl.Items.IndexOf(draggedTune);

            // Nothing happens when no row was under the cursor or the tune was dropped on itself.
            if(trgItemUnderDragCursor == -1 || trgItemUnderDragCursor == desIndex)
            {
                return;
            }
            int tagIndex = trgItemUnderDragCursor;

            // Remove then insert: dragging A from A,B,C,D onto D (3) gives B,C,D,A; dragging D
            // onto B (1) gives A,D,B,C.
            CAudioFileInfo tempTune = tBuf.trgCfg[0].TuneList[desIndex];
            tBuf.trgCfg[0].TuneList.RemoveAt(desIndex);

            tBuf.trgCfg[0].TuneList.Insert(tagIndex, tempTune);

            ltviewTrgSongListCtl.SelectedIndex = tagIndex;

            // Unlike other list edits, a reorder is written to XML immediately and sets no dirty
            // flag.
            XmlOperation.MdfTrgTuneOrTerminalList(tBuf.EqtMac,1, tBuf.trgCfg[0].TuneList, null, eXmlTrgMdfType.TUNE_LIST);
        }


        private void ltviewTrgSongListCtl_DragOver(object sender, DragEventArgs e)
        {
            // Reset on each DragOver; only Move drags are tracked, and the first row under the
            // mouse wins and is selected as feedback.
            trgItemUnderDragCursor = -1;

            if(e.Effects == DragDropEffects.Move)
            {
                for (int i = 0; i < ltviewTrgSongListCtl.Items.Count; i++)
                {
                    ListBoxItem listBoxItem = CommFunction.GetListViewItem(ltviewTrgSongListCtl, i);
                    if(listBoxItem != null && CommFunction.IsMouseOverListItem(listBoxItem))
                    {
                        trgItemUnderDragCursor = i;
                        ltviewTrgSongListCtl.SelectedIndex = i;
                        return;
                    }
                }
            }
        }

        private void ltviewTrgSongListCtl_MouseMove(object sender, MouseEventArgs e)
        {
            // A drag starts only after a press on the list, with a tune selected and the left
            // button still down. DoDragDrop blocks until the drop ends, and the flag is then
            // cleared, so one press starts at most one drag.
            if (trgBtnPushFlag && ltviewTrgSongListCtl.SelectedIndex != -1 && e.LeftButton == MouseButtonState.Pressed)
            {
                CAudioFileInfo audioInfo = ltviewTrgSongListCtl.SelectedItem as CAudioFileInfo;
                if (audioInfo != null)
                {
                    DragDrop.DoDragDrop(ltviewTrgSongListCtl, audioInfo, DragDropEffects.Move);
                }
            }
            trgBtnPushFlag = false;
        }

        /// <summary>
        /// Drag arming flag: set on mouse down, cleared on button up, mouse leave and after every
        /// mouse move.
        /// </summary>
        private bool trgBtnPushFlag = false; 
        private void ltviewTrgSongListCtl_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            trgBtnPushFlag = false; 
        }

        private void sltviewTrgSongListCtl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            trgBtnPushFlag = true; 
        }
        private void ltviewTrgSongListCtl_MouseLeave(object sender, MouseEventArgs e)
        {
            trgBtnPushFlag = false; 
        }



        /////音乐文件排序end///////

        private void ltviewTrgOutTerminalCtl_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Double-click adds terminals when none is selected, otherwise deletes the selected
            // one.
            if (ltviewTrgOutTerminalCtl.SelectedIndex == -1)
            {
                pmenuTrgAddOutputTCtl_Click(sender, null);
            }
            else
            {
                pmenTrgDelOutputTCtl_Click(sender, null);
            }
        }

        private void ltviewTrgOutTerminalCtl_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Delete)
            {
                return;
            }
            pmenTrgDelOutputTCtl_Click(null, null);
        }

        private void pmenuTrgAddOutputTCtl_Click(object sender, RoutedEventArgs e)
        {
            // Mode 2 is set even when no subscriber exists, unlike the two destination buttons.
            emcBusinessTrgOutIdCall = 2;
            if (this.GetSystTerminalHandlerMsg != null)
            {
                idp.enableFilter = false;

                this.GetSystTerminalHandlerMsg(idp, e);
            }
        }

        private void pmenTrgDelOutputTCtl_Click(object sender, RoutedEventArgs e)
        {
            if (ltviewTrgOutTerminalCtl.SelectedIndex != -1)
            {
                // Removes by list position, which matches OutTerminalList because the ListView
                // shows that collection.
                tBuf.trgCfg[0].OutTerminalList.RemoveAt(ltviewTrgOutTerminalCtl.SelectedIndex);
                trgOutTerminalMdfFlag = true;
                sBasseOutTerminalEnableCtl();
            }
        }

        /// <summary>
        /// Dirty flags for the two trigger lists; list edits set them and btnAppTrgCfg_Click writes
        /// the lists to XML and clears them.
        /// </summary>
        bool trgTuneListMdfFlag = false;
        bool trgOutTerminalMdfFlag = false;    
        private void pmentTrgEmptyCtl_Click(object sender, RoutedEventArgs e)
        {
            if (tBuf.trgCfg[0].OutTerminalList.Count > 0)
            {
                tBuf.trgCfg[0].OutTerminalList.Clear();
                trgOutTerminalMdfFlag = true;
                sBasseOutTerminalEnableCtl();
            }
        }

        private void btnAppTrgCfg_Click(object sender, RoutedEventArgs e)
        {
            // Every control is compared with trigger 0, changes are written into it, and a single
            // code 32 command is sent if anything differed.
            bool cfgFlag = false;

            if (trgEnableCtl.IsChecked == true)
            {
                // Each bit is set or cleared only when it differs; for example TrgMode 0x05 with
                // business checked becomes 0x07 and marks a change.
                if ((tBuf.trgCfg[0].TrgMode & (byte)1) == 0)
                {
                    tBuf.trgCfg[0].TrgMode |= (byte)1;
                    cfgFlag = true;
                }
            }
            else if ((tBuf.trgCfg[0].TrgMode & (byte)1) > 0)
            {
                // unchecked is needed because ~(1 << 0) is the int -2, which cannot be cast to
                // byte as a constant without it; the mask becomes 0xFE.
                tBuf.trgCfg[0].TrgMode &= unchecked((byte)(~(1 << 0)));
                cfgFlag = true;
            }

            // Delay, address, port, priority and volume are compared as text with the stored
            // values, then parsed.
            if (trgDelayTimeEdit.Text != tBuf.trgCfg[0].DelayTime.ToString())
            {
                cfgFlag = true; 
                tBuf.trgCfg[0].DelayTime = int.Parse(trgDelayTimeEdit.Text);
            }


            if (radioBtnBusinessCtl.IsChecked == true)
            {
                if ((tBuf.trgCfg[0].TrgMode & (byte)(1 << 1)) == 0)
                {
                    tBuf.trgCfg[0].TrgMode |= (byte)(1 << 1);
                    cfgFlag = true;
                }
            }
            else if ((tBuf.trgCfg[0].TrgMode & (byte)(1 << 1)) > 0)
            {
                tBuf.trgCfg[0].TrgMode &= unchecked((byte)(~(1 << 1)));
                cfgFlag = true;
            }



            if (radioBtnActionOpenCtl.IsChecked == true)
            {
                if ((tBuf.trgCfg[0].TrgMode & (byte)(1 << 2)) == 0)
                {
                    tBuf.trgCfg[0].TrgMode |= (byte)(1 << 2);
                    cfgFlag = true;
                }
            }
            else if ((tBuf.trgCfg[0].TrgMode & (byte)(1 << 2)) > 0)
            {
                tBuf.trgCfg[0].TrgMode &= unchecked((byte)(~(1 << 2)));
                cfgFlag = true;
            }


            if (radionBtnMomentaryCtl.IsChecked == true)
            {
                if ((tBuf.trgCfg[0].TrgMode & (byte)(1 << 3)) == 0)
                {
                    tBuf.trgCfg[0].TrgMode |= (byte)(1 << 3);
                    cfgFlag = true;
                }
            }
            else if ((tBuf.trgCfg[0].TrgMode & (byte)(1 << 3)) > 0)
            {
                tBuf.trgCfg[0].TrgMode &= unchecked((byte)(~(1 << 3)));
                cfgFlag = true;
            }


            if (radionBtnRelayOpenCtl.IsChecked == true)
            {
                if ((tBuf.trgCfg[0].TrgMode & (byte)(1 << 4)) == 0)
                {
                    tBuf.trgCfg[0].TrgMode |= (byte)(1 << 4);
                    cfgFlag = true;
                }
            }
            else if ((tBuf.trgCfg[0].TrgMode & (byte)(1 << 4)) > 0)
            {
                tBuf.trgCfg[0].TrgMode &= unchecked((byte)(~(1 << 4)));
                cfgFlag = true;
            }

            if (tBuf.trgCfg[0].MsgType != (byte)cbocTrgMsgCtl.SelectedIndex)
            {
                cfgFlag = true;
                tBuf.trgCfg[0].MsgType = (byte)cbocTrgMsgCtl.SelectedIndex;
            }
            
            if( (byte)cboxPlayModeCtl.SelectedIndex != tBuf.trgCfg[0].PlayMode)
            {
                tBuf.trgCfg[0].PlayMode = (byte)cboxPlayModeCtl.SelectedIndex;
                cfgFlag = true;
            }
          
            if (tboxTrgGrpAdrCtl.Text != tBuf.trgCfg[0].GrpIP.ToString())
            {
                tBuf.trgCfg[0].GrpIP = IPAddress.Parse(tboxTrgGrpAdrCtl.Text);
                cfgFlag = true;
            }

            if (tboxTrgGrpPortCtl.Text != tBuf.trgCfg[0].GrpPort.ToString())
            {
                tBuf.trgCfg[0].GrpPort = int.Parse(tboxTrgGrpPortCtl.Text);
                cfgFlag = true;
            }

            if (tboxTrgOutPriCtl.Text != tBuf.trgCfg[0].NetAudioPri.ToString())
            {
                tBuf.trgCfg[0].NetAudioPri = byte.Parse(tboxTrgOutPriCtl.Text);
                cfgFlag = true;
            }

            if (tboxTrgOutVolCtl.Text != tBuf.trgCfg[0].Vol.ToString())
            {
                tBuf.trgCfg[0].Vol = byte.Parse(tboxTrgOutVolCtl.Text);
                cfgFlag = true;
            }
          
            // The tune and terminal lists are saved by separate calls, chosen by their own flags.
            if (trgTuneListMdfFlag)
            {
                XmlOperation.MdfTrgTuneOrTerminalList(tBuf.EqtMac, 1, tBuf.trgCfg[0].TuneList, tBuf.trgCfg[0].OutTerminalList, eXmlTrgMdfType.TUNE_LIST);            
            }
            if (trgOutTerminalMdfFlag)
            {
                XmlOperation.MdfTrgTuneOrTerminalList(tBuf.EqtMac, 1, tBuf.trgCfg[0].TuneList, tBuf.trgCfg[0].OutTerminalList, eXmlTrgMdfType.TERMINAL_LIST);
            }

            // The no-change message appears only when neither the settings nor the lists changed;
            // list-only edits are saved to XML without a device command.
            if (cfgFlag)
            {
                CommFunction.SendEqtCfgCmd(tBuf, tBuf.EqtIpAdr, tBuf.EqtPort, 32);      
            }
            else if (!trgTuneListMdfFlag && !trgOutTerminalMdfFlag)
            {
                MessageBox.Show(this.FindResource("cfg_eqt_net_attributes_pp") as string, this.TryFindResource("pangel_TIPS") as string, MessageBoxButton.OK, MessageBoxImage.Information);
            }

            // Both flags are cleared after every apply, whatever was sent.
            trgTuneListMdfFlag = false;
            trgOutTerminalMdfFlag = false;
        }

        private void btnAECSureCtl_Click(object sender, RoutedEventArgs e)
        {
            bool sureFlag = true;

            // When Aec_save_flag is set the user must confirm, and Cancel skips sending; otherwise
            // the coefficient command is sent without asking.
            if (tBuf.Aec_save_flag)
            {
                if (MessageBox.Show(this.TryFindResource("eqt_aec_in") as string,
                    this.TryFindResource("eqt_aec_wn") as string,
                    MessageBoxButton.OKCancel, MessageBoxImage.Asterisk) == MessageBoxResult.OK)
                {
                    sureFlag = true;
                }
                else
                {
                    sureFlag = false;
                }
            }

            if (sureFlag)
            {
                CommFunction.SendAecCoefficientCmd(tBuf);
            }
        }
     
  }
}
