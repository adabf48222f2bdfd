/*
 * Edits the settings of one decoder terminal on a WPF page and sends each change to the device.
 * InitTerminalDecodrUI must run first. It stores the terminal and the shared terminal list, binds
 * the controls to the terminal and its decoderCfg, and shows or hides grid rows and panels based
 * on EqtExType and the monitor setting. After that, each handler compares a control's value with
 * the stored one, writes it into the terminal object and sends a command through CommFunction.
 * Monitor pairing also updates a partner terminal in the shared list. Intercom edits build up in
 * intercomMdfFlag until the apply button sends them.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Net;
using System.Collections.ObjectModel;
using SelmeTro.Terminal;
using System.Threading;

namespace SelmeTro.TerminalConfig
{
    /// <summary>
    /// 解码器配置类
    /// </summary>
    public partial class NetDecoder : Page
    {
        /// <summary>
        /// InitTerminalDecodrUI sets this to the terminal being edited. Before that it is null, so
        /// the slider and channel handlers return early; the other handlers assume it is set.
        /// </summary>
        private CTerminalInfo tBuf = null;//终端设备信息变量缓冲区    
        /// <summary>
        /// Searched by EqtNum to find the partner terminal when monitor pairing changes, and handed
        /// to the terminal selection dialog.
        /// </summary>
        private ObservableCollection<CTerminalInfo> sysTerminalList = null;///参加网络的解码器终端列表
        /// <summary>
        /// Set by the ack checkbox, the group address and port boxes, and GetCallIdCallBack.
        /// btnAppKeyAudioParCfg_Click clears it when it sends; while it is false, that button only
        /// shows a message.
        /// </summary>
        private bool intercomMdfFlag = false;
        /// <summary>
        /// A new one is created only when InitTerminalDecodrUI runs for EqtExType 3. It is passed
        /// as the sender of GetCallIdHandlerMsg.
        /// </summary>
        private CIntercomDestEqtPar idp = null;

        /// <summary>
        /// Raised by btnSelCallEqtIdEqt_Click with idp as the sender; nothing happens if no handler
        /// is attached. GetCallIdCallBack is the public method that applies a chosen terminal list
        /// back to fnKey.
        /// </summary>
        public event EventHandler GetCallIdHandlerMsg;
        /// <summary>
        /// The three child pages are created once per NetDecoder. InitTerminalDecodrUI
        /// re-initializes them for each terminal and adds them to their panels only while the
        /// panels are empty.
        /// </summary>
        public TermianlComm tcomp = new TermianlComm();
        public EqtNetworkAttributes netAtrb = new EqtNetworkAttributes();
        public TerminalTrg ttrg = new TerminalTrg();

        public NetDecoder()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Must run before any handler, and can run again on the same page for another terminal. It
        /// first undoes what an earlier terminal type hid, then applies the rules for this type,
        /// then sets binding contexts and child pages.
        /// </summary>
        public void InitTerminalDecodrUI(CTerminalInfo tinfo, ObservableCollection<CTerminalInfo> stermlist)
        {
            tBuf = tinfo;
            sysTerminalList = stermlist;
            // A page reused for another terminal first shows again what an earlier type hid; the
            // rows are Auto in the XAML.
            this.spEqtWorkModeCtl.Visibility = Visibility.Visible;
            spMonitrolEqtIdCfg.Visibility = Visibility.Visible;
            this.epTrgDispalyCtl.Visibility = Visibility.Visible;
            // Row 1 is zeroed again later unless EqtExType is 2, row 4 unless it is 3, and row 7
            // unless it is 1.
            this.gridDecCfgStCtl.RowDefinitions[1].Height = GridLength.Auto;
            this.gridDecCfgStCtl.RowDefinitions[4].Height = GridLength.Auto;
            this.gridDecCfgStCtl.RowDefinitions[7].Height = GridLength.Auto;
            // In this grid, row 7 follows EqtExType 3 and row 8 follows EqtExType 1, mirroring
            // rows 4 and 7 of gridDecCfgStCtl.
            gdFullDisplayCtl.RowDefinitions[7].Height = GridLength.Auto;
            gdFullDisplayCtl.RowDefinitions[8].Height = GridLength.Auto;

            //控制解码器只有扩为2时才能配置音频输出与选择输出
            if (tBuf.EqtExType != 2)//如果此解码器类型为非双声道解码器，则disableset
            {
                this.spEqtWorkModeCtl.Visibility = Visibility.Collapsed;
                // Both the panel and its row are hidden, so the row takes no height.
                this.gridDecCfgStCtl.RowDefinitions[1].Height = new GridLength(0, GridUnitType.Pixel);
            }
            cbWorkModeCtl.DataContext = tBuf.decoderCfg;
            texBoxMonitorEqtId.DataContext = tBuf.decoderCfg;
            // MonitrolCfg 0 hides the monitor terminal ID panel and shows the trigger expander;
            // any other value swaps them. This matches what cbWorkModeCtl_DropDownClosed does when
            // the mode changes.
            if (tBuf.decoderCfg.MonitrolCfg == 0)
            {
                spMonitrolEqtIdCfg.Visibility = Visibility.Collapsed;
            }
            else
            {
                this.epTrgDispalyCtl.Visibility = Visibility.Collapsed;
                // The expander is also closed, so it does not reappear expanded when it is shown
                // again.
                epTrgDispalyCtl.IsExpanded = false;
            }
            // Adding the same element to a second parent throws in WPF, so on reuse only
            // InitCommUI runs and the existing child stays in place.
            tcomp.InitCommUI(tBuf);
            if (spEqtComParam.Children.Count == 0)
            {
                spEqtComParam.Children.Add(tcomp);
            }
            // The frequency sliders bind to the terminal itself, the level sliders to decoderCfg.
            // Their ValueChanged handlers write to these same objects and send CALL_PARAM.
            sliderTreblfCtl.DataContext = tBuf;
            sliderBassfCtl.DataContext = tBuf;
            sliderTreblCtl.DataContext = tBuf.decoderCfg;
            sliderBassCtl.DataContext = tBuf.decoderCfg;
            sliderSingleOutputVolCtl.DataContext = tBuf;
            tboxSCurWorkAudioCtl.DataContext = tBuf;
            if (tBuf.EqtExType == 2)
            {
                cbSChannelCtl.DataContext = tBuf;
            }
            // Set for every type, not only type 2, so the combo always starts at the stored
            // CfgChSel. cbSChannelCtl_DropDownClosed sends only when the index differs from it.
            cbSChannelCtl.SelectedIndex = tBuf.CfgChSel;

           
            if (tBuf.EqtExType != 3)
            {
                gdFullDisplayCtl.RowDefinitions[7].Height = new GridLength(0, GridUnitType.Pixel);
            }
            if (tBuf.EqtExType != 3)
            {
                this.gridDecCfgStCtl.RowDefinitions[4].Height = new GridLength(0, GridUnitType.Pixel);
            }
            else
            {
                // Filled in only for type 3 and passed out through GetCallIdHandlerMsg; the
                // equipment type is copied from this terminal.
                idp = new CIntercomDestEqtPar();
                idp.eqt_type = tBuf.EqtType;
                idp.enableFilter = true;
                idp.callIdCall = 1;

                // These controls bind to fnKey, the same object that chboxAckCtl_Click,
                // GetNewValue, GetNewPort and GetCallIdCallBack modify.
                chboxAckCtl.DataContext = tBuf.decoderCfg.fnKey;
                texBoxEqtId.DataContext = tBuf.decoderCfg.fnKey;
                tboxCallGrpAdr.DataContext = tBuf.decoderCfg.fnKey;
                tboxCallGrpPort.DataContext = tBuf.decoderCfg.fnKey;
            }

            // Same reuse pattern as tcomp: re-initialize with the new terminal, and add the child
            // only the first time.
            netAtrb.InitEqtNetworkAttributesUI(tBuf);
            if (spTerminalNetAtbCtl.Children.Count == 0)
            {
                spTerminalNetAtbCtl.Children.Add(netAtrb);
            }
            ttrg.InitTerminalTrgUI(tBuf);
            if (spTerminalTrgCfg.Children.Count == 0)
            {
                spTerminalTrgCfg.Children.Add(ttrg);
            }

            // Any type other than 1 gets gridDecCfgStCtl row 7 and gdFullDisplayCtl row 8 set to
            // zero height. Only type 1 reaches the else branch, which binds the priority, delay
            // and amplifier controls.
            if (tBuf.EqtExType != 1)//如果此解码器类型为RAD型解码器，则显示配置界面出入口并使能
            {
                //控制RAD的出入口是否显示
                this.gridDecCfgStCtl.RowDefinitions[7].Height = new GridLength(0, GridUnitType.Pixel);
                gdFullDisplayCtl.RowDefinitions[8].Height = new GridLength(0, GridUnitType.Pixel);
            }
            else
            {
                tboxMicDelayCtl.DataContext = tBuf.decoderCfg;
                lineDelayCtl.DataContext = tBuf.decoderCfg;
                cbMicPriCtl.DataContext = tBuf.decoderCfg;
                cbLinePriCtl.DataContext = tBuf.decoderCfg;
                checkboxHostDetEnable.DataContext = tBuf.decoderCfg;
                strHostAmpSt.DataContext = tBuf.decoderCfg;
                checkoxSpareAmpCfgEnable.DataContext = tBuf.decoderCfg;
                checkboxSpareAmpDetEnable.DataContext = tBuf.decoderCfg;
                imagSpareAmpSt.DataContext = tBuf.decoderCfg;
                //控制5060功放页面是否可用
                if (tBuf.decoderCfg.CfgHostAmpDet)
                {
                    SpareAmp.Visibility = Visibility.Visible;
                }
                else
                {
                    SpareAmp.Visibility = Visibility.Hidden;
                }
                // checkoxSpareAmpCfgEnable_Click keeps this in step with the checkbox after
                // loading.
                this.spSpareAmpSt.IsEnabled = tBuf.decoderCfg.CfgSpareAmp;
                //为集成vsp的终端客户端做适配
                BitmapImage myBitmapImage = null;
                // Chosen from the stored EqtVolume and shown in imageSingleVolIconCtl. The slider
                // handler updates a different image, imgOutVol.
                if (tBuf.EqtVolume == 0)//终端音量为0的话，则显示静音图标
                {
                    myBitmapImage = new BitmapImage();
                    myBitmapImage.BeginInit();
                    myBitmapImage.UriSource = new Uri(@"/TerminalConfig/icon/volume_none.ico", UriKind.Relative);
                    myBitmapImage.EndInit();
                    imageSingleVolIconCtl.Source = myBitmapImage;
                }
                else
                {
                    myBitmapImage = new BitmapImage();
                    myBitmapImage.BeginInit();
                    myBitmapImage.UriSource = new Uri(@"/TerminalConfig/icon/volume.ico", UriKind.Relative);
                    myBitmapImage.EndInit();
                    imageSingleVolIconCtl.Source = myBitmapImage;
                }

            }
            // The zone checkboxes are bound for every type, but exEqtZoneOutStCtl below shows them
            // only for type 1.
            ckZ1Ctl.DataContext = tBuf.decoderCfg;
            ckZ2Ctl.DataContext = tBuf.decoderCfg;
            ckZ3Ctl.DataContext = tBuf.decoderCfg;
            ckZ4Ctl.DataContext = tBuf.decoderCfg;
            ckZ5Ctl.DataContext = tBuf.decoderCfg;
            ckZ6Ctl.DataContext = tBuf.decoderCfg;
            ckZ7Ctl.DataContext = tBuf.decoderCfg;
            ckZ8Ctl.DataContext = tBuf.decoderCfg;
            ckAllZ8Ctl.DataContext = tBuf.decoderCfg;
            if (tBuf.EqtExType != 1)
            {
                // Hidden keeps the expander's space in the layout, whereas the rows above are
                // removed by zero height.
                this.exEqtZoneOutStCtl.Visibility = Visibility.Hidden;
            }
            else
            {
                this.exEqtZoneOutStCtl.Visibility = Visibility.Visible;//如果此解码器类型为RAD型解码器，则显示配置界面出入口并使能
            }

        }

        #region 配置解码器的工作方式
        /// <summary>
        /// Changes the work mode only when the chosen index differs from MonitrolCfg. While the
        /// call-locked work state bit is set, it refuses, warns and puts the old index back.
        /// Otherwise it stores the mode, unlinks the source terminal when switching to 0, swaps the
        /// panels, sets the status text and sends this terminal's MONITOR config.
        /// </summary>
        private void cbWorkModeCtl_DropDownClosed(object sender, EventArgs e)
        {
            // In an unchecked context the byte cast turns a SelectedIndex of -1 (no selection)
            // into 255, which then counts as a differing mode.
            if ((byte)cbWorkModeCtl.SelectedIndex != tBuf.decoderCfg.MonitrolCfg)
            {
                // Tests the WS_CALL_LKD bit in WorkState; any set bit blocks the change.
                if ((tBuf.WorkState & (byte)WorkState.WS_CALL_LKD) > 0)
                {
                    MessageBox.Show(this.TryFindResource("cfg_eqt_monitor_cftm") as string, 
                        this.TryFindResource("pangel_TIPS") as string, MessageBoxButton.OK, MessageBoxImage.Warning);
                    cbWorkModeCtl.SelectedIndex = tBuf.decoderCfg.MonitrolCfg;
                    return;
                }
                tBuf.decoderCfg.MonitrolCfg = (byte)cbWorkModeCtl.SelectedIndex;
                if (tBuf.decoderCfg.MonitrolCfg == 0)
                {
                    // A SrcMonitrolEqtId above 0 names the linked source terminal. Both its
                    // MonitorEqtId and this SrcMonitrolEqtId are cleared only if a terminal with
                    // that EqtNum is found in the shared list.
                    if (tBuf.decoderCfg.SrcMonitrolEqtId > 0)
                    {
                        foreach (CTerminalInfo terminal in sysTerminalList)
                        {
                            if (terminal.EqtNum == tBuf.decoderCfg.SrcMonitrolEqtId)
                            {
                                terminal.MonitorEqtId = 0;
                                tBuf.decoderCfg.SrcMonitrolEqtId = 0;
                                //配置主机
                                for (byte rtimes = 2; rtimes > 0; rtimes--)
                                {
                                    CommFunction.SendEqtCfgCmd(terminal,
                                        terminal.EqtIpAdr, terminal.EqtPort, CCmd.EQT_CTL_FLAG_MONITOR);
                                }
                                // Stops at the first terminal with a matching EqtNum; any later
                                // duplicates are left unchanged.
                                break;
                            }
                        }
                    }
                    spMonitrolEqtIdCfg.Visibility = Visibility.Collapsed;
                    epTrgDispalyCtl.Visibility = Visibility.Visible;
                    if ((tBuf.WorkState & (byte)WorkState.WS_CALL_LKD) > 0)
                    {
                        tBuf.EqtStateStr = Properties.Settings.Default.strTerminalWork;
                    }
                    else
                    {
                        tBuf.EqtStateStr = Properties.Settings.Default.strTerminalOnline;
                    }

                }
                else
                {
                    spMonitrolEqtIdCfg.Visibility = Visibility.Visible;
                    epTrgDispalyCtl.Visibility = Visibility.Collapsed;
                    epTrgDispalyCtl.IsExpanded = false;
                    if ((tBuf.WorkState & (byte)WorkState.WS_CALL_LKD) > 0)
                    {
                        tBuf.EqtStateStr = Properties.Settings.Default.strMonitroActive;
                    }
                    else
                    {
                        tBuf.EqtStateStr = Properties.Settings.Default.strMonitroNormal;
                    }
                }
                // Sent after the partner in mode 0, so the former source terminal is reconfigured
                // before this one.
                for (byte rtimes = 2; rtimes > 0; rtimes--)
                {
                    CommFunction.SendEqtCfgCmd(tBuf, tBuf.EqtIpAdr, tBuf.EqtPort, CCmd.EQT_CTL_FLAG_MONITOR);
                }
            }
        }

        /// <summary>
        /// ShowDialog blocks until the dialog closes, so a selection made in the dialog reaches
        /// SetMonitorTerminalCallback before this method returns.
        /// </summary>
        private void btnSelMonitorTerminalId_Click(object sender, RoutedEventArgs e)
        {
            SystemTerminalList setListDialog = new SystemTerminalList(sysTerminalList, true);
            setListDialog.userSelectedTerminalInfoMsg += (object evn, EventArgs msg) => {
                // The dialog's sender is cast directly to the selected terminal collection; any
                // other sender type throws InvalidCastException.
                this.SetMonitorTerminalCallback((ObservableCollection<CTerminalInfo>)evn);
            };
            setListDialog.ShowDialog();
            setListDialog.userSelectedTerminalInfoMsg -= (object evn, EventArgs msg) => {
                this.SetMonitorTerminalCallback((ObservableCollection<CTerminalInfo>)evn);
            };
        }

        /// <summary>
        /// Applies the first selected terminal that is neither the current source nor this terminal
        /// itself. Example: EqtNum 3, SrcMonitrolEqtId 5, selection [3, 5, 7]. Items 3 and 5 are
        /// skipped and 7 is chosen. Terminal 5 gets MonitorEqtId 0 and is sent; SrcMonitrolEqtId
        /// becomes 7; terminal 7 gets MonitorEqtId 3. If every item is skipped, nothing changes.
        /// </summary>
        private void SetMonitorTerminalCallback(ObservableCollection<CTerminalInfo> terminal)
        {
            if (terminal.Count <= 0)
            {
                return;
            }
            foreach (CTerminalInfo item in terminal)
            {
                if ((tBuf.decoderCfg.SrcMonitrolEqtId != item.EqtNum) && (tBuf.EqtNum != item.EqtNum))
                {
                    // Unlinks the previous source first, so a source terminal never keeps pointing
                    // at this decoder after a new one is chosen.
                    if (tBuf.decoderCfg.SrcMonitrolEqtId > 0)
                    {
                        foreach (CTerminalInfo iitem in sysTerminalList)
                        {
                            if (iitem.EqtNum == tBuf.decoderCfg.SrcMonitrolEqtId)
                            {
                                iitem.MonitorEqtId = 0;
                                for (byte rtimes = 2; rtimes > 0; rtimes--)
                                {
                                    CommFunction.SendEqtCfgCmd(iitem,
                                        iitem.EqtIpAdr, iitem.EqtPort, CCmd.EQT_CTL_FLAG_MONITOR);
                                }
                                break;
                            }
                        }
                    }
                    tBuf.decoderCfg.SrcMonitrolEqtId = item.EqtNum;
                    item.MonitorEqtId = tBuf.EqtNum;//解码器副机方式时，此值为0 
            //先配置自己，再配置主机
                    for (byte rtimes = 2; rtimes > 0; rtimes--)
                    {
                        CommFunction.SendEqtCfgCmd(tBuf, tBuf.EqtIpAdr, tBuf.EqtPort, CCmd.EQT_CTL_FLAG_MONITOR);
                    }
                    // Blocks the calling UI thread for 20 ms between this terminal's two sends and
                    // the new source's two sends.
                    Thread.Sleep(20);
                    for (byte rtimes = 2; rtimes > 0; rtimes--)
                    {
                        CommFunction.SendEqtCfgCmd(item,
                            item.EqtIpAdr, item.EqtPort, CCmd.EQT_CTL_FLAG_MONITOR);
                    }
                    // Only one terminal is applied, even when the dialog returns several.
                    break;
                }

            }
        }
        #endregion

        #region 配置解码器的音频功能
        //音调调节
        private void sliderTreblfCtl_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Guards against change events that arrive before InitTerminalDecodrUI has set tBuf.
            if (tBuf == null)
            {
                return;
            }
            // The byte cast truncates, so sending happens only when the whole-number part changes.
            // Dragging from 7.1 to 7.9 sends nothing; reaching 8.0 sends once.
            if (tBuf.EqTrebf != (byte)sliderTreblfCtl.Value)
            {
                tBuf.EqTrebf = (byte)sliderTreblfCtl.Value;//调节范围为0-10
                CommFunction.SendEqtCfgCmd(tBuf, tBuf.EqtIpAdr, tBuf.EqtPort, CCmd.EQT_CTL_FLAG_CALL_PARAM);
            }
        }
        //音量调节
        private void sliderTreblCtl_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (tBuf == null)
            {
                return;
            }
            // Uses a signed cast, so negative slider positions are kept. Truncation goes toward
            // zero: -3.6 is stored as -3.
            if (tBuf.decoderCfg.Treb_nvol != (sbyte)sliderTreblCtl.Value)
            {
                tBuf.decoderCfg.Treb_nvol = (sbyte)sliderTreblCtl.Value;//调节范围为：-127到+127
                CommFunction.SendEqtCfgCmd(tBuf, tBuf.EqtIpAdr, tBuf.EqtPort, CCmd.EQT_CTL_FLAG_CALL_PARAM);
            }
        }
        //低音调节
        private void sliderBassfCtl_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (tBuf == null)
            {
                return;
            }
            // Same compare, store and send pattern as the treble frequency slider, with the
            // CALL_PARAM flag.
            if (tBuf.EqBassf != (byte)sliderBassfCtl.Value)
            {
                tBuf.EqBassf = (byte)sliderBassfCtl.Value;//调节范围为0-10
                CommFunction.SendEqtCfgCmd(tBuf, tBuf.EqtIpAdr, tBuf.EqtPort, CCmd.EQT_CTL_FLAG_CALL_PARAM);
            }
        }
        //低音量调节
        private void sliderBassCtl_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (tBuf == null)
            {
                return;
            }
            // Same pattern again, this time through a byte cast into decoderCfg.
            if (tBuf.decoderCfg.Bass_nvol != (byte)sliderBassCtl.Value)
            {
                tBuf.decoderCfg.Bass_nvol = (byte)sliderBassCtl.Value;//调节范围为0-10
                CommFunction.SendEqtCfgCmd(tBuf, tBuf.EqtIpAdr, tBuf.EqtPort, CCmd.EQT_CTL_FLAG_CALL_PARAM);
            }
        }
        //解码器输出的调节
        private void sliderSingleOutputVolCtl_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Updates the icon on every value change, even when the stored byte stays the same.
            if (tBuf == null)
            {
                return;
            }
            //为集成vsp的终端客户端做适配
            BitmapImage myBitmapImage = null;
            if (sliderSingleOutputVolCtl.Value == 0)//终端音量为0的话，则显示静音图标
            {
                myBitmapImage = new BitmapImage();
                myBitmapImage.BeginInit();
                myBitmapImage.UriSource = new Uri(@"/TerminalConfig/icon/volume_none.ico", UriKind.Relative);
                myBitmapImage.EndInit();
                imgOutVol.Source = myBitmapImage;
            }
            else
            {
                myBitmapImage = new BitmapImage();
                myBitmapImage.BeginInit();
                myBitmapImage.UriSource = new Uri(@"/TerminalConfig/icon/volume.ico", UriKind.Relative);
                myBitmapImage.EndInit();
                imgOutVol.Source = myBitmapImage;
            }

            // Unlike the equalizer sliders, volume goes out through SendSpeicyEqtCtlCmd with
            // SET_EQT_VOLUME rather than a CCmd config flag.
            if (tBuf.EqtVolume != (byte)sliderSingleOutputVolCtl.Value)
            {               
                tBuf.EqtVolume = (byte)sliderSingleOutputVolCtl.Value;//调节范围为0-31即0到100%
                CommFunction.SendSpeicyEqtCtlCmd(tBuf, CVspEqtSocket.SET_VSP_JZQ_LJGD, null, CVspEqtSocket.SET_EQT_VOLUME);
            }
        }
        //选择输出声道
        private void cbSChannelCtl_DropDownClosed(object sender, EventArgs e)
        {
            if (tBuf == null)
            {
                return;
            }
            // A SelectedIndex of -1 becomes 255 through the byte cast. The change is sent with
            // SET_EQT_PARAM_FB.
            if (tBuf.CfgChSel != (byte)cbSChannelCtl.SelectedIndex)
            {
                tBuf.CfgChSel = (byte)cbSChannelCtl.SelectedIndex;//配置单声道选择的左左右右输出为本通道输出
                CommFunction.SendSpeicyEqtCtlCmd(tBuf, CVspEqtSocket.SET_VSP_JZQ_LJGD, null, CVspEqtSocket.SET_EQT_PARAM_FB);
            }
        }
        //回声抑制参数保存获取
        private void btnAECSureCtl_Click(object sender, RoutedEventArgs e)
        {
            // Asks for confirmation only when Aec_save_flag is set. Any answer other than OK,
            // including closing the box, stops the send. This handler has no null check on tBuf.
            bool needcontinue = true;
            if (tBuf.Aec_save_flag)
            {
                needcontinue = MessageBox.Show(this.TryFindResource("eqt_aec_in") as string,
                    this.TryFindResource("eqt_aec_wn") as string,
                    MessageBoxButton.OKCancel, MessageBoxImage.Asterisk) == MessageBoxResult.OK ? true : false;
            }
            if (needcontinue)
            {
                CommFunction.SendAecCoefficientCmd(tBuf);
            }
        }

        //解码器的呼叫输出音量调节
        private void sliderVolCtl_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (tBuf == null)
            {
                return;
            }
            // The call gain and the conference gain below use the same SET_EQT_VOLUME command as
            // the output volume slider.
            if (tBuf.decoderCfg.CallGain != (byte)sliderVolCtl.Value)
            {
                tBuf.decoderCfg.CallGain = (byte)sliderVolCtl.Value;//调节范围为0-31即0到100%
                CommFunction.SendSpeicyEqtCtlCmd(tBuf, CVspEqtSocket.SET_VSP_JZQ_LJGD, null, CVspEqtSocket.SET_EQT_VOLUME);
            }
        }
        //解码器的会议输出音量调节
        private void sliderSpVolCtl_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (tBuf == null)
            {
                return;
            }
            if (tBuf.decoderCfg.CallSpGain != (byte)sliderSpVolCtl.Value)
            {
                tBuf.decoderCfg.CallSpGain = (byte)sliderSpVolCtl.Value;//调节范围为0-31即0到100%
                CommFunction.SendSpeicyEqtCtlCmd(tBuf, CVspEqtSocket.SET_VSP_JZQ_LJGD, null, CVspEqtSocket.SET_EQT_VOLUME);
            }
        }
        #endregion
        #region 配置解码器的对讲目的设备
        /// <summary>
        /// Uses only the first terminal in the list, and ignores it if it is this terminal. It only
        /// stores SelEqtId and marks the intercom data changed; btnAppKeyAudioParCfg_Click does the
        /// sending.
        /// </summary>
        public void GetCallIdCallBack(ObservableCollection<CTerminalInfo> terminal)
        {
            if (terminal.Count <= 0)
            {
                return;
            }
            if (terminal[0].EqtNum != tBuf.EqtNum)
            {
                tBuf.decoderCfg.fnKey.SelEqtId = terminal[0].EqtNum;
                intercomMdfFlag = true;
            }
        }
        /// <summary>
        /// Only raises GetCallIdHandlerMsg with idp; any result comes back through
        /// GetCallIdCallBack.
        /// </summary>
        private void btnSelCallEqtIdEqt_Click(object sender, RoutedEventArgs e)
        {
            if (GetCallIdHandlerMsg != null)
            {
                GetCallIdHandlerMsg(idp, e);
            }
            return;
        }
        private void chboxAckCtl_Click(object sender, RoutedEventArgs e)
        {
            // An indeterminate (null) IsChecked counts as false.
            bool nv = chboxAckCtl.IsChecked == true ? true : false;
            if (nv != tBuf.decoderCfg.fnKey.AckCtlFlag)
            {
                tBuf.decoderCfg.fnKey.AckCtlFlag = nv;
                intercomMdfFlag = true;
            }
        }

        /// <summary>
        /// Commits the group address only after IpAdrDet accepts the text. A null stored address or
        /// differing text replaces it and marks the intercom data changed. IPAddress.Parse throws
        /// FormatException on text it cannot read.
        /// </summary>
        private void GetNewValue(bool setFoce)
        {
            if (CommFunction.IpAdrDet(tboxCallGrpAdr, tBuf.decoderCfg.fnKey.GrpIpAdr,
                FindResource("panel_uprogrammuladrerror") as string))
            {
                if ((tBuf.decoderCfg.fnKey.GrpIpAdr == null) || 
                    (tboxCallGrpAdr.Text != tBuf.decoderCfg.fnKey.GrpIpAdr.ToString()))
                {
                    tBuf.decoderCfg.fnKey.GrpIpAdr = IPAddress.Parse(tboxCallGrpAdr.Text);
                    intercomMdfFlag = true;
                }
                // The Enter/Tab path passes true and moves focus to the port box. The LostFocus
                // path passes false, so focus is not pulled back.
                if (setFoce)
                {
                    tboxCallGrpPort.SelectAll();
                    tboxCallGrpPort.Focus();
                }
            }
        }

        private void tboxCallGrpAdr_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Every key goes through KeyIpAdrInputDet first; only Return and Tab commit the value.
            CommFunction.KeyIpAdrInputDet(e);
            if ((e.Key == System.Windows.Input.Key.Return) ||
                (e.Key == System.Windows.Input.Key.Tab))
            {
                this.GetNewValue(true);
            }
        }

        private void tboxCallGrpAdr_LostFocus(object sender, RoutedEventArgs e)
        {
            this.GetNewValue(false);
        }

        /// <summary>
        /// Same commit rule for the group port. ushort.Parse throws on text that is not a number
        /// from 0 to 65535, so it relies on EqtPortDet having accepted the text.
        /// </summary>
        private void GetNewPort(bool setFoce)
        {
            if (CommFunction.EqtPortDet(tboxCallGrpPort,
                tBuf.decoderCfg.fnKey.GrpPort.ToString(), FindResource("panel_uporterrp") as string))
            {
                if (tboxCallGrpPort.Text != tBuf.decoderCfg.fnKey.GrpPort.ToString())
                {
                    tBuf.decoderCfg.fnKey.GrpPort = ushort.Parse(tboxCallGrpPort.Text);
                    intercomMdfFlag = true;
                }
                // Sends focus back to the address box, so Enter in either box moves to the other
                // one.
                if (setFoce)
                {
                    tboxCallGrpAdr.SelectAll();
                    tboxCallGrpAdr.Focus();
                }
            }
        }

        private void tboxCallGrpPort_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            CommFunction.KeyInputSpaceDet(e);
            if ((e.Key == System.Windows.Input.Key.Return) ||
                (e.Key == System.Windows.Input.Key.Tab))
            {
                // KeyInputSpaceDet runs before the commit check, as in the delay boxes.
                this.GetNewPort(true);
            }
        }

        private void tboxCallGrpPort_LostFocus(object sender, RoutedEventArgs e)
        {
            this.GetNewPort(false);
        }

        /// <summary>
        /// Sends all pending intercom edits in one MONITOR command, sent once rather than twice,
        /// and clears the flag first. With no pending edit it shows a message and sends nothing.
        /// </summary>
        private void btnAppKeyAudioParCfg_Click(object sender, RoutedEventArgs e)
        {
            if (intercomMdfFlag)
            {
                intercomMdfFlag = false;
                CommFunction.SendEqtCfgCmd(tBuf, tBuf.EqtIpAdr, tBuf.EqtPort, CCmd.EQT_CTL_FLAG_MONITOR);
            }
            else
            {
                MessageBox.Show(FindResource("cfg_eqt_net_attributes_pp") as string,
                    this.TryFindResource("pangel_TIPS") as string, MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
        }
        #endregion
        #region MARK: 解码器的功放状态监测
        /// <summary>
        /// Changes only visibility; the stored detection flag changes when btnEqtMdlCfgCtl_Click
        /// runs.
        /// </summary>
        private void checkboxHostDetEnable_Click(object sender, RoutedEventArgs e)
        {
            if (checkboxHostDetEnable.IsChecked == true)
            {
                SpareAmp.Visibility = Visibility.Visible;
            }
            else
            {
                SpareAmp.Visibility = Visibility.Hidden;
            }
        }
        /// <summary>
        /// Like the host checkbox, this only affects the UI until btnEqtMdlCfgCtl_Click stores it.
        /// </summary>
        private void checkoxSpareAmpCfgEnable_Click(object sender, RoutedEventArgs e)
        {
            spSpareAmpSt.IsEnabled = (checkoxSpareAmpCfgEnable.IsChecked == true) ? true : false;
        }

        /// <summary>
        /// Compares each of the three amplifier checkboxes with its stored flag. Host detection
        /// maps to bit 0 of CfgAmpDet and spare detection to bit 1; spare amp enable has no bit
        /// there. Example: CfgAmpDet 0x03 with host detection unchecked gives 0x03 &amp; 0xFE =
        /// 0x02. One MONITOR command is sent if anything changed; otherwise a message is shown.
        /// </summary>
        private void btnEqtMdlCfgCtl_Click(object sender, RoutedEventArgs e)
        {
            bool inner_save_flag = false;
            if (checkboxHostDetEnable.IsChecked == true)
            {
                if (tBuf.decoderCfg.CfgHostAmpDet == false)
                {
                    tBuf.decoderCfg.CfgHostAmpDet = true;
                    tBuf.decoderCfg.CfgAmpDet |= 1;
                    inner_save_flag = true;
                }
            }
            else
            {
                if (tBuf.decoderCfg.CfgHostAmpDet == true)
                {
                    tBuf.decoderCfg.CfgHostAmpDet = false;
                    tBuf.decoderCfg.CfgAmpDet &= 0xFE;
                    inner_save_flag = true;
                }
            }
            if (checkoxSpareAmpCfgEnable.IsChecked == true)
            {
                if (tBuf.decoderCfg.CfgSpareAmp == false)
                {
                    tBuf.decoderCfg.CfgSpareAmp = true;
                    inner_save_flag = true;
                }
            }
            else
            {
                if (tBuf.decoderCfg.CfgSpareAmp == true)
                {
                    tBuf.decoderCfg.CfgSpareAmp = false;
                    inner_save_flag = true;
                }
            }
            if (checkboxSpareAmpDetEnable.IsChecked == true)
            {
                if (tBuf.decoderCfg.CfgSpareAmpDet == false)
                {
                    tBuf.decoderCfg.CfgSpareAmpDet = true;
                    tBuf.decoderCfg.CfgAmpDet |= 2;
                    inner_save_flag = true;
                }
            }
            else
            {
                if (tBuf.decoderCfg.CfgSpareAmpDet == true)
                {
                    tBuf.decoderCfg.CfgSpareAmpDet = false;
                    tBuf.decoderCfg.CfgAmpDet &= 0xFD;
                    inner_save_flag = true;
                }
            }
            if (inner_save_flag == true)
            {
                CommFunction.SendEqtCfgCmd(tBuf,
                    tBuf.EqtIpAdr, tBuf.EqtPort, CCmd.EQT_CTL_FLAG_MONITOR);
            }
            else
            {
                MessageBox.Show(FindResource("cfg_eqt_net_attributes_pp") as string,
                    this.TryFindResource("pangel_TIPS") as string, MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
            inner_save_flag = false;
        }
        #endregion
        #region MARK:解码器放区输出设置
        /// <summary>
        /// ZoneRelayAll is true exactly when all eight relay bits are set. Every zone handler calls
        /// this after changing its bit and passes true, so the zone config is sent each time.
        /// </summary>
        private void BassZoneOutputSetAllSel(bool txDataFlag)
        {
            tBuf.decoderCfg.ZoneRelayAll = tBuf.decoderCfg.ZoneRelayOutput == 0xFF ? true : false;
            if (txDataFlag)
            {
                CommFunction.SendDZoneEqtCfgCmd(tBuf);
            }
        }
        /// <summary>
        /// Zone 1 is bit 0: OR 0x01 sets it and AND 0xFE clears it. The bool flag and the mask bit
        /// are always changed together.
        /// </summary>
        private void ckZ1Ctl_Click(object sender, RoutedEventArgs e)
        {
            if (ckZ1Ctl.IsChecked == true)
            {
                tBuf.decoderCfg.ZoneRelay01Out = true;
                tBuf.decoderCfg.ZoneRelayOutput |= 0x01;
            }
            else
            {
                tBuf.decoderCfg.ZoneRelay01Out = false;
                tBuf.decoderCfg.ZoneRelayOutput &= 0xFE;
            }
            this.BassZoneOutputSetAllSel(true);
        }

        /// <summary>
        /// Zone 2 is bit 1, set with 0x02 and cleared with 0xFD.
        /// </summary>
        private void ckZ2Ctl_Click(object sender, RoutedEventArgs e)
        {
            if (ckZ2Ctl.IsChecked == true)
            {
                tBuf.decoderCfg.ZoneRelay02Out = true;
                tBuf.decoderCfg.ZoneRelayOutput |= 0x02;
            }
            else
            {
                tBuf.decoderCfg.ZoneRelay02Out = false;
                tBuf.decoderCfg.ZoneRelayOutput &= 0xFD;
            }
            this.BassZoneOutputSetAllSel(true);
        }

        /// <summary>
        /// Zone 3 is bit 2, set with 0x04 and cleared with 0xFB.
        /// </summary>
        private void ckZ3Ctl_Click(object sender, RoutedEventArgs e)
        {
            if (ckZ3Ctl.IsChecked == true)
            {
                tBuf.decoderCfg.ZoneRelay03Out = true;
                tBuf.decoderCfg.ZoneRelayOutput |= 0x04;
            }
            else
            {
                tBuf.decoderCfg.ZoneRelay03Out = false;
                tBuf.decoderCfg.ZoneRelayOutput &= 0xFB;
            }
            this.BassZoneOutputSetAllSel(true);
        }

        /// <summary>
        /// Zone 4 is bit 3, set with 0x08 and cleared with 0xF7.
        /// </summary>
        private void ckZ4Ctl_Click(object sender, RoutedEventArgs e)
        {
            if (ckZ4Ctl.IsChecked == true)
            {
                tBuf.decoderCfg.ZoneRelay04Out = true;
                tBuf.decoderCfg.ZoneRelayOutput |= 0x08;
            }
            else
            {
                tBuf.decoderCfg.ZoneRelay04Out = false;
                tBuf.decoderCfg.ZoneRelayOutput &= 0xF7;
            }
            this.BassZoneOutputSetAllSel(true);
        }

        /// <summary>
        /// Zone 5 is bit 4, set with 0x10 and cleared with 0xEF.
        /// </summary>
        private void ckZ5Ctl_Click(object sender, RoutedEventArgs e)
        {
            if (ckZ5Ctl.IsChecked == true)
            {
                tBuf.decoderCfg.ZoneRelay05Out = true;
                tBuf.decoderCfg.ZoneRelayOutput |= 0x10;
            }
            else
            {
                tBuf.decoderCfg.ZoneRelay05Out = false;
                tBuf.decoderCfg.ZoneRelayOutput &= 0xEF;
            }
            this.BassZoneOutputSetAllSel(true);
        }

        /// <summary>
        /// Zone 6 is bit 5, set with 0x20 and cleared with 0xDF.
        /// </summary>
        private void ckZ6Ctl_Click(object sender, RoutedEventArgs e)
        {
            if (ckZ6Ctl.IsChecked == true)
            {
                tBuf.decoderCfg.ZoneRelay06Out = true;
                tBuf.decoderCfg.ZoneRelayOutput |= 0x20;
            }
            else
            {
                tBuf.decoderCfg.ZoneRelay06Out = false;
                tBuf.decoderCfg.ZoneRelayOutput &= 0xDF;
            }
            this.BassZoneOutputSetAllSel(true);
        }

        /// <summary>
        /// Zone 7 is bit 6, set with 0x40 and cleared with 0xBF.
        /// </summary>
        private void ckZ7Ctl_Click(object sender, RoutedEventArgs e)
        {
            if (ckZ7Ctl.IsChecked == true)
            {
                tBuf.decoderCfg.ZoneRelay07Out = true;
                tBuf.decoderCfg.ZoneRelayOutput |= 0x40;
            }
            else
            {
                tBuf.decoderCfg.ZoneRelay07Out = false;
                tBuf.decoderCfg.ZoneRelayOutput &= 0xBF;
            }
            this.BassZoneOutputSetAllSel(true);
        }

        /// <summary>
        /// Zone 8 is bit 7. Example: mask 0x7F | 0x80 = 0xFF turns ZoneRelayAll on; clearing it
        /// again with 0x7F gives 0x7F and turns it off.
        /// </summary>
        private void ckZ8Ctl_Click(object sender, RoutedEventArgs e)
        {
            if (ckZ8Ctl.IsChecked == true)
            {
                tBuf.decoderCfg.ZoneRelay08Out = true;
                tBuf.decoderCfg.ZoneRelayOutput |= 0x80;
            }
            else
            {
                tBuf.decoderCfg.ZoneRelay08Out = false;
                tBuf.decoderCfg.ZoneRelayOutput &= 0x7F;
            }
            this.BassZoneOutputSetAllSel(true);
        }

        /// <summary>
        /// Checking "all" sets the mask to 0xFF and all eight flags unless the mask is already
        /// 0xFF. Unchecking clears them only when the mask is exactly 0xFF, so a partial mask such
        /// as 0x0F is left as it is.
        /// </summary>
        private void ckAllZCtl_Click(object sender, RoutedEventArgs e)
        {
            if (ckAllZ8Ctl.IsChecked == true)
            {
                if (tBuf.decoderCfg.ZoneRelayOutput != 0xFF)
                {
                    tBuf.decoderCfg.ZoneRelayOutput = 0xFF;
                    tBuf.decoderCfg.ZoneRelayAll = true;
                    tBuf.decoderCfg.ZoneRelay01Out = true;
                    tBuf.decoderCfg.ZoneRelay02Out = true;
                    tBuf.decoderCfg.ZoneRelay03Out = true;
                    tBuf.decoderCfg.ZoneRelay04Out = true;
                    tBuf.decoderCfg.ZoneRelay05Out = true;
                    tBuf.decoderCfg.ZoneRelay06Out = true;
                    tBuf.decoderCfg.ZoneRelay07Out = true;
                    tBuf.decoderCfg.ZoneRelay08Out = true;
                }
            }
            else
            {
                if (tBuf.decoderCfg.ZoneRelayOutput == 0xFF)
                {
                    tBuf.decoderCfg.ZoneRelayOutput = 0;
                    tBuf.decoderCfg.ZoneRelayAll = false;
                    tBuf.decoderCfg.ZoneRelay01Out = false;
                    tBuf.decoderCfg.ZoneRelay02Out = false;
                    tBuf.decoderCfg.ZoneRelay03Out = false;
                    tBuf.decoderCfg.ZoneRelay04Out = false;
                    tBuf.decoderCfg.ZoneRelay05Out = false;
                    tBuf.decoderCfg.ZoneRelay06Out = false;
                    tBuf.decoderCfg.ZoneRelay07Out = false;
                    tBuf.decoderCfg.ZoneRelay08Out = false;
                }
            }
            // Sent on every click, including when neither branch changed anything.
            CommFunction.SendDZoneEqtCfgCmd(tBuf);
        }
        #endregion
        
        #region MARK: 解码器:音频优先级与延时
        
        /// <summary>
        /// Validates and applies a silence delay typed into tbox; index 0 targets the mic delay,
        /// any other value the line delay. Accepts 0 to 100, sends EQT_CTL_FLAG_CALL_PRI_DLY on
        /// success and returns true. An empty box or an out-of-range number restores the stored
        /// value and returns false. Text that is not an integer is treated like an out-of-range
        /// number, because the KeyDown filter does not reject letters.
        /// </summary>
        private bool eqtNoneSingnaDelay(System.Windows.Controls.TextBox tbox, byte index)
        {
            if (tbox.Text != null && tbox.Text != "")
            {
                int a;
                // Example: "42" is stored and sent; "150", "-1" or "abc" shows the error and
                // restores the stored delay.
                if (!Int32.TryParse(tbox.Text, out a))
                {
                    a = -1;
                }
                if (a < 0 || a > 100)
                {
                    MessageBox.Show(this.TryFindResource("cfg_eqt_audio_delay_p") as string,
                        "DecoderCfg-807", MessageBoxButton.OK, MessageBoxImage.Error);
                    if (index == 0)
                    {
                        tbox.Text = tBuf.decoderCfg.NoneMicAudioDelay.ToString();
                    }
                    else
                    {
                        tbox.Text = tBuf.decoderCfg.NoneLineAudioDelay.ToString();
                    }
                    return false;
                }
                if (index == 0)
                {
                    tBuf.decoderCfg.NoneMicAudioDelay = (byte)a;
                }
                else
                {
                    tBuf.decoderCfg.NoneLineAudioDelay = (byte)a;
                }
                // There is no comparison with the stored delay, so every valid commit sends,
                // including an unchanged value.
                CommFunction.SendEqtCfgCmd(tBuf,
                    tBuf.EqtIpAdr, tBuf.EqtPort, CCmd.EQT_CTL_FLAG_CALL_PRI_DLY);
            }
            else
            {
                if (index == 0)
                {
                    tbox.Text = tBuf.decoderCfg.NoneMicAudioDelay.ToString();
                }
                else
                {
                    tbox.Text = tBuf.decoderCfg.NoneLineAudioDelay.ToString();
                }
                return false;
            }
            return true;
        }
        
        //静默时间ms
        private void tboxMicDelayCtl_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // On a valid value, the text is selected again and focus stays in the box. On a
            // rejected value, the stored delay has already been written back.
            CommFunction.KeyInputSpaceDet(e);
            if ((e.Key == System.Windows.Input.Key.Return) ||
                (e.Key == System.Windows.Input.Key.Tab))
            {
                if (this.eqtNoneSingnaDelay(tboxMicDelayCtl, 0) == true)
                {
                    tboxMicDelayCtl.SelectAll();
                    tboxMicDelayCtl.Focus();
                }
            }
        }
        private void tboxMicDelayCtl_LostFocus(object sender, RoutedEventArgs e)
        {
            // Leaving the box validates again, so a delay committed with Enter is sent a second
            // time when focus leaves.
            this.eqtNoneSingnaDelay(tboxMicDelayCtl, 0);
        }
        private void cbMicPriCtl_DropDownClosed(object sender, EventArgs e)
        {
            // Mic priority commits when the dropdown closes; a SelectedIndex of -1 becomes 255
            // through the byte cast.
            if (tBuf.decoderCfg.MicAudioPri != (byte)cbMicPriCtl.SelectedIndex)
            {
                tBuf.decoderCfg.MicAudioPri = (byte)cbMicPriCtl.SelectedIndex;
                CommFunction.SendEqtCfgCmd(tBuf, 
                    tBuf.EqtIpAdr, tBuf.EqtPort, CCmd.EQT_CTL_FLAG_CALL_PRI_DLY);
            }
        }
        //静默时间ms
        private void lineDelayCtl_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            CommFunction.KeyInputSpaceDet(e);
            if ((e.Key == System.Windows.Input.Key.Return) ||
                (e.Key == System.Windows.Input.Key.Tab))
            {
                // Index 1 routes the value to NoneLineAudioDelay.
                if (this.eqtNoneSingnaDelay(lineDelayCtl, 1) == true)
                {
                    lineDelayCtl.SelectAll();
                    lineDelayCtl.Focus();
                }
            }
        }
        private void lineDelayCtl_LostFocus(object sender, RoutedEventArgs e)
        {
            this.eqtNoneSingnaDelay(lineDelayCtl, 1);
        }
        /// <summary>
        /// Unlike mic priority, line priority commits on SelectionChanged. That can also fire when
        /// a binding sets the index, but nothing is sent while the index equals LineAudioPri.
        /// </summary>
        private void cbLinePriCtl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (tBuf.decoderCfg.LineAudioPri != (byte)cbLinePriCtl.SelectedIndex)
            {
                tBuf.decoderCfg.LineAudioPri = (byte)cbLinePriCtl.SelectedIndex;
                CommFunction.SendEqtCfgCmd(tBuf, 
                    tBuf.EqtIpAdr, tBuf.EqtPort, CCmd.EQT_CTL_FLAG_CALL_PRI_DLY);
            }
        }
        
        #endregion
    }
}
