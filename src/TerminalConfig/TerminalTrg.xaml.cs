/*
 * Drives a WPF panel that edits the first trigger entry, trgCfg[0], of one terminal held in a
 * CTerminalInfo. InitTerminalTrgUI must run first: it stores the terminal in tBuf, fills the
 * trigger message combo box, maps the TrgMode bit flags onto check boxes and radio buttons, binds
 * the text boxes to the entry and sets which controls are enabled. Edits to the tune list, the
 * output terminal list and the zone bits go straight into trgCfg[0] and raise private change
 * flags. btnAppTrgCfg_Click then folds the remaining control states back into the entry, saves
 * changed lists through XmlOperation and sends a set command to the device when a field changed.
 * New output terminals are requested through the GetSystTerminalHandlerMsg event, and the public
 * GetSpecifyTerminalCallback merges a supplied terminal collection into the output list.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using Microsoft.Win32;
using SelmeTro.TermianlEqtInfo;

namespace SelmeTro.TerminalConfig
{
    /// <summary>
    /// TerminalTrg.xaml 的交互逻辑
    /// </summary>
    public partial class TerminalTrg : UserControl
    {
       /// <summary>
       /// Raised by pmenuAddOutputTCtl_Click with a CIntercomDestEqtPar as the sender argument, so
       /// a subscriber reads its parameters from sender, not from the event args; nothing is raised
       /// while no handler is attached.
       /// </summary>
       public event EventHandler GetSystTerminalHandlerMsg; 
        /// <summary>
        /// Terminal being edited, set by InitTerminalTrgUI and used by every handler through
        /// element 0 of its trgCfg, so InitTerminalTrgUI must run before any handler can fire.
        /// </summary>
        private CTerminalInfo tBuf;

        private List<string> trgModeStrList = new List<string>(); 
        private List<Image> trgModeImagList = new List<Image>();

        /// <summary>
        /// Message type as last applied. basseMsgtypeSetCtlEnableSt writes the combo selection into
        /// trgCfg[0].MsgType before apply, so this separate copy is what lets btnAppTrgCfg_Click
        /// see that the trigger source changed.
        /// </summary>
        private byte msgType;//消息类型

        /// <summary>
        /// Zone bit mask copied at initialisation and refreshed on apply; the zone check boxes
        /// change trgCfg[0].decoder8ZoneOutputSt directly, so a difference from this copy is the
        /// only sign of a pending zone change.
        /// </summary>
        private byte zoneDecoderOutSt;//8区解码器输出状态

        //增加拖拽功能
        private int trgItemUnderDragCursor = -1;

        //直流24V触点
        private bool dc24vLinkRelayCfgFlag = false;

        //鼠标长按对列表是否有开始拖拽
        private bool trgBtnPushFlag = false;

        /// <summary>
        /// Set by every tune list add, removal or clear; apply saves the tune list through
        /// XmlOperation while it is set and then clears it. A drag reorder saves at once instead
        /// and leaves this flag alone.
        /// </summary>
        private bool trgTuneListMdfFlag = false; //主叫音乐列表是否有更改

        /// <summary>
        /// Same role for the output terminal list, set by adds, removals, clears and zone updates
        /// made in GetSpecifyTerminalCallback.
        /// </summary>
        private bool trgTerminalMfdFlag = false; //主叫辅助终端列表是否有更改

        /// <summary>
        /// Builds only the XAML tree; no terminal data is shown until InitTerminalTrgUI supplies
        /// one.
        /// </summary>
        public TerminalTrg()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Builds one combo box entry as an image followed by a vertically centred label; imgPatch
        /// is taken as a relative URI for the image source.
        /// </summary>
        private StackPanel AddTrgTypeItem(string displayStr, string imgPatch)
        {
            StackPanel trgTypeItem = new StackPanel();
            trgTypeItem.Orientation = Orientation.Horizontal;
            Image img = new Image();
            img.Source = new BitmapImage(new Uri(imgPatch, System.UriKind.Relative));
            Label lb = new Label();
            lb.Content = displayStr;
            lb.VerticalContentAlignment = System.Windows.VerticalAlignment.Center;
            trgTypeItem.Children.Add(img);
            trgTypeItem.Children.Add(lb);

            return trgTypeItem;
        }

        /// <summary>
        /// Loads tinf into the panel and rebinds every control to its trgCfg[0]; calling it again
        /// replaces tBuf with the new terminal.
        /// </summary>
        public void InitTerminalTrgUI(CTerminalInfo tinf)
        {
            tBuf = tinf;

            //触发模式种类
            cbocTrgMsgCtl.Items.Clear();
            // Item order matters: the selected index is stored as MsgType, so index 0 means no
            // trigger message, 1 the server source, and any later entries are local sources.
            cbocTrgMsgCtl.Items.Add(AddTrgTypeItem(TryFindResource("amp_cfg_eqt_trg_msg_none") as string,SelmeTro.Properties.Settings.Default.strTrgModeNone));
            cbocTrgMsgCtl.Items.Add(AddTrgTypeItem(TryFindResource("amp_cfg_eqt_trg_msg_server") as string,SelmeTro.Properties.Settings.Default.strTrgModeServer));
            // Local audio entries are added only for the listed IP terminal types; other types end
            // up with just the first two entries.
            if ((tBuf.EqtType == (byte)eTerminalType.ET_TYPE_IPTERMINAL) || ((tBuf.EqtType == (byte)eTerminalType.ET_TYPE_AMP) && (tBuf.EqtType != (byte)eTerminalType.ET_TYPE_AMP))
                || (tBuf.EqtType == (byte)eTerminalType.ET_TYPE_IPSPEAK) || (tBuf.EqtType == (byte)eTerminalType.ET_TYPE_IPRXBOX))
            {
                // The zone-capable speaker variant gets a microphone entry ahead of line input, so
                // for it index 2 is microphone and 3 is line, while the other listed types have
                // line input at index 2.
                if ((tBuf.EqtType == (byte)eTerminalType.ET_TYPE_IPSPEAK) && (tBuf.EqtExType == (byte)eTerminalExType.ET_EXTYPE_2))
                    cbocTrgMsgCtl.Items.Add(AddTrgTypeItem(TryFindResource("eqt_cfg_eqt_audio_mic") as string, Properties.Settings.Default.strTrgMicAudio));
                cbocTrgMsgCtl.Items.Add(AddTrgTypeItem(TryFindResource("eqt_trg_msg_localaudio") as string, SelmeTro.Properties.Settings.Default.strTrgModeLine));
            }
            // The stored message type selects the combo item by index, which relies on the item
            // order built above.
            cbocTrgMsgCtl.SelectedIndex = tBuf.trgCfg[0].MsgType;
            // Each TrgMode bit drives a pair of options: a clear bit checks the first and a set
            // bit the second, e.g. with ETrgBusiniess set, business is checked and emergency
            // cleared. The relay pair is the other way round, with a set ETrgLinkRelayType
            // checking relay open. btnAppTrgCfg_Click writes each bit back in the same sense.
            bool enableFlag = ((tBuf.trgCfg[0].TrgMode & (byte)eTRGMTypeStatus.ETrgEn) > 0) ? true : false;
            trgEnableCtl.IsChecked = enableFlag;
            bool businessFlag = ((tBuf.trgCfg[0].TrgMode & (byte)eTRGMTypeStatus.ETrgBusiniess) > 0) ? true : false;
            radioBtnEmergencyCtl.IsChecked = !businessFlag;
            radioBtnBusinessCtl.IsChecked = businessFlag;
            businessFlag = ((tBuf.trgCfg[0].TrgMode & (byte)eTRGMTypeStatus.ETrgActionMode) > 0) ? true : false;
            radioBtnActionShortCtl.IsChecked = !businessFlag;
            radioBtnActionOpenCtl.IsChecked = businessFlag;
            businessFlag = ((tBuf.trgCfg[0].TrgMode & (byte)eTRGMTypeStatus.ETrgTRGType) > 0) ? true : false;
            radionBtnToggleCtl.IsChecked = !businessFlag;
            radionBtnMomentaryCtl.IsChecked = businessFlag;
            businessFlag = ((tBuf.trgCfg[0].TrgMode & (byte)eTRGMTypeStatus.ETrgLinkRelayType) > 0) ? true : false;
            radionBtnRelayOpenCtl.IsChecked = businessFlag;
            radionBtnRelayCloseCtl.IsChecked = !businessFlag;
            // The DC 24V relay option is hidden here; its enabled state is still updated by the
            // relay and enable handlers.
            radionBtn24RelayCtl.Visibility = System.Windows.Visibility.Hidden;
            // Text boxes get trgCfg[0] as DataContext so their XAML bindings read it; apply still
            // compares and parses the text itself before writing values back.
            trgDelayTimeEdit.DataContext = tBuf.trgCfg[0];

            // Baseline for detecting a message type change on apply.
            msgType = tBuf.trgCfg[0].MsgType;

            //回放模式
            cboxPlayModeCtl.SelectedIndex = tBuf.trgCfg[0].PlayMode;

            //主叫地址和端口
            tboxTrgGrpAdrCtl.DataContext = tBuf.trgCfg[0];
            tboxTrgGrpPortCtl.DataContext = tBuf.trgCfg[0];

            //主叫优先级和音量
            tboxTrgOutPriCtl.DataContext = tBuf.trgCfg[0];
            tboxTrgOutVolCtl.DataContext = tBuf.trgCfg[0];

            //音乐列表
            ltviewTrgSongListCtl.ItemsSource = tBuf.trgCfg[0].TuneList;
            //输出终端列表
            ltviewOutTerminalCtl.ItemsSource = tBuf.trgCfg[0].OutTerminalList;

            // Any source other than the server (index 1) disables the network audio fields, and
            // with no trigger message the volume box is disabled too; basseMsgtypeSetCtlEnableSt
            // below recomputes these same controls and also takes the enable box into account.
            if((cbocTrgMsgCtl.SelectedIndex > 1) || (cbocTrgMsgCtl.SelectedIndex == 0))
            {
                cboxPlayModeCtl.IsEnabled = false;
                tboxTrgGrpAdrCtl.IsEnabled = false;
                tboxTrgGrpPortCtl.IsEnabled = false;
                tboxTrgOutPriCtl.IsEnabled = false;
                ltviewTrgSongListCtl.IsEnabled = false;
                ltviewOutTerminalCtl.IsEnabled = false;
                if (cbocTrgMsgCtl.SelectedIndex == 0)
                    tboxTrgOutVolCtl.IsEnabled = false;
            }

            //首次进入右键菜单联动控制
            sPmenuEnableCtl();
            // Context menu remove and clear items start enabled only for lists that already hold
            // entries.
            sPmenuEqtListEnableCtl();

            // Runs after the block above, so its result, which also considers the enable check
            // box, is the one that stands.
            basseMsgtypeSetCtlEnableSt();

            //拖拽开始
            ltviewTrgSongListCtl.AddHandler(ListView.MouseLeftButtonDownEvent, new MouseButtonEventHandler(ltviewTrgSongListCtl_MouseLeftButtonDown), true);

            // Only the zone-capable speaker variant uses the eight zone check boxes; their
            // bindings read trgCfg[0], and their click handlers keep the Zone0nOutSt flags and the
            // bit mask in step.
            if ((tBuf.EqtType == (byte)eTerminalType.ET_TYPE_IPSPEAK) && (tBuf.EqtExType == (byte)eTerminalExType.ET_EXTYPE_2))
            {
                ckZ1Ctl.DataContext = tBuf.trgCfg[0];
                ckZ2Ctl.DataContext = tBuf.trgCfg[0];
                ckZ3Ctl.DataContext = tBuf.trgCfg[0];
                ckZ4Ctl.DataContext = tBuf.trgCfg[0];

                ckZ5Ctl.DataContext = tBuf.trgCfg[0];
                ckZ6Ctl.DataContext = tBuf.trgCfg[0];
                ckZ7Ctl.DataContext = tBuf.trgCfg[0];
                ckZ8Ctl.DataContext = tBuf.trgCfg[0];

                // Copy of the zone mask that apply compares against.
                zoneDecoderOutSt = tBuf.trgCfg[0].decoder8ZoneOutputSt;
                
                //增加广播终端是否显示
                if (cbocTrgMsgCtl.SelectedIndex > 1)
                    ltviewOutTerminalCtl.Visibility = System.Windows.Visibility.Hidden;
                    
                // Sets the all-zones box from the stored mask.
                UpAllSelcBox();
            }
            else
            {
                // Other terminal types have no zone outputs, so the zone selector panel is hidden.
                spOutZoneSelCtl.Visibility = System.Windows.Visibility.Hidden;
            }
        }

        /// <summary>
        /// Sets enabled states from the message type and the enable box, then stores the selection
        /// as trgCfg[0].MsgType. Play mode, group address and port, priority and both lists are
        /// enabled only for the server source with triggering enabled. Volume is enabled in that
        /// case and also for any local source (index above 1) while enabled; e.g. enabled with
        /// index 2 turns volume on and the rest off, and with the enable box cleared all of them
        /// are off.
        /// </summary>
        private void basseMsgtypeSetCtlEnableSt()
        {
            bool alreadyCfgInitFlag = (cbocTrgMsgCtl.SelectedIndex == (int)eTRGMsgType.ETrgMsgSvr) ? true : false;
            if (trgEnableCtl.IsChecked == false)
                alreadyCfgInitFlag = false;

            cboxPlayModeCtl.IsEnabled = alreadyCfgInitFlag;
            tboxTrgGrpAdrCtl.IsEnabled = alreadyCfgInitFlag;
            tboxTrgGrpPortCtl.IsEnabled = alreadyCfgInitFlag;
            tboxTrgOutPriCtl.IsEnabled = alreadyCfgInitFlag;
            ltviewTrgSongListCtl.IsEnabled = alreadyCfgInitFlag;
            ltviewOutTerminalCtl.IsEnabled = alreadyCfgInitFlag;
            if (!alreadyCfgInitFlag)
            {
                if (trgEnableCtl.IsChecked == true)
                {
                    alreadyCfgInitFlag = ((cbocTrgMsgCtl.SelectedIndex > 1) ? true : false);
                }
            }
            tboxTrgOutVolCtl.IsEnabled = alreadyCfgInitFlag;

            // MsgType is written here, not only on apply, which is why apply compares against the
            // msgType field instead.
            tBuf.trgCfg[0].MsgType = (byte)cbocTrgMsgCtl.SelectedIndex;
           
            // For the zone speaker a local source swaps the output terminal list and the audio
            // file panel for the zone selector, and the server or none choice swaps them back.
            if ((tBuf.EqtType == (byte)eTerminalType.ET_TYPE_IPSPEAK) && (tBuf.EqtExType == (byte)eTerminalExType.ET_EXTYPE_2))
            {
                if (cbocTrgMsgCtl.SelectedIndex > 1)
                {
                    this.spOutZoneSelCtl.Visibility = System.Windows.Visibility.Visible;
                    ltviewOutTerminalCtl.Visibility = System.Windows.Visibility.Hidden;
                    spAudioFiles.Visibility = System.Windows.Visibility.Hidden;
                }
                else
                {
                    this.spOutZoneSelCtl.Visibility = System.Windows.Visibility.Hidden;
                    ltviewOutTerminalCtl.Visibility = System.Windows.Visibility.Visible;
                    spAudioFiles.Visibility = System.Windows.Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// Recomputes only when the selection differs from the stored MsgType, which the recompute
        /// then updates, so closing the drop-down on the same item changes nothing.
        /// </summary>
        private void cbocTrgMsgCtl_DropDownClosed(object sender, EventArgs e)
        {
            if (cbocTrgMsgCtl.SelectedIndex != tBuf.trgCfg[0].MsgType)
            {
                basseMsgtypeSetCtlEnableSt();
            }
        }

        /// <summary>
        /// Filters keys through CommFunction.KeyIpAdrInputDet, then on Return or Tab checks the
        /// text against the current GrpIP and moves focus to the port box only when the check
        /// returns true.
        /// </summary>
        private void tboxTrgGrpAdrCtl_KeyDown(object sender, KeyEventArgs e)
        {
            CommFunction.KeyIpAdrInputDet(e);

            if ((e.Key == Key.Return)||(e.Key == Key.Tab))
            {
                if(CommFunction.IpAdrDet(tboxTrgGrpAdrCtl, tBuf.trgCfg[0].GrpIP, this.FindResource("panel_utimevalidaipp") as string))
                {
                    tboxTrgGrpPortCtl.SelectAll();
                    tboxTrgGrpPortCtl.Focus();
                }
            }
        }

        /// <summary>
        /// The same address check runs on focus loss so a value left by mouse navigation is also
        /// checked; its result is not used here.
        /// </summary>
        private void tboxTrgGrpAdrCtl_LostFocus(object sender, RoutedEventArgs e)
        {
            CommFunction.IpAdrDet(tboxTrgGrpAdrCtl, tBuf.trgCfg[0].GrpIP, this.FindResource("panel_utimevalidaipp") as string);
        }

        /// <summary>
        /// Port input follows the same pattern, but no focus move follows the check.
        /// </summary>
        private void tboxTrgGrpPortCtl_KeyDown(object sender, KeyEventArgs e)
        {
            CommFunction.KeyInputSpaceDet(e);

            if ((e.Key == Key.Return) || (e.Key == Key.Tab))
            {
                CommFunction.EqtPortDet(tboxTrgGrpPortCtl, tBuf.trgCfg[0].GrpPort.ToString(), this.FindResource("netplayer_advcfgportError") as string);
            }
        }

        private void tboxTrgGrpPortCtl_LostFocus(object sender, RoutedEventArgs e)
        {
            CommFunction.EqtPortDet(tboxTrgGrpPortCtl, tBuf.trgCfg[0].GrpPort.ToString(), this.FindResource("netplayer_advcfgportError") as string);
        }

        /// <summary>
        /// Priority, volume and delay boxes form a Return/Tab chain: delay leads to priority,
        /// priority to volume and volume back to delay, each step taken only after that box's check
        /// returns true.
        /// </summary>
        private void tboxTrgOutPriCtl_KeyDown(object sender, KeyEventArgs e)
        {
            CommFunction.KeyInputSpaceDet(e);

            if ((e.Key == Key.Return) || (e.Key == Key.Tab))
            {
                if(CommFunction.EqtPriDet(tboxTrgOutPriCtl, tBuf.trgCfg[0].NetAudioPri.ToString(), this.FindResource("panel_uprierrp") as string))
                {
                    tboxTrgOutVolCtl.SelectAll();
                    tboxTrgOutVolCtl.Focus();
                }
            }
        }

        /// <summary>
        /// Focus loss runs the priority check without moving focus.
        /// </summary>
        private void tboxTrgOutPriCtl_LostFocus(object sender, RoutedEventArgs e)
        {
            CommFunction.EqtPriDet(tboxTrgOutPriCtl, tBuf.trgCfg[0].NetAudioPri.ToString(), this.FindResource("panel_uprierrp") as string);
        }

        private void tboxTrgOutVolCtl_KeyDown(object sender, KeyEventArgs e)
        {
            CommFunction.KeyInputSpaceDet(e);

            if ((e.Key == Key.Return) || (e.Key == Key.Tab))
            {
                if (CommFunction.EqtVolDet(tboxTrgOutVolCtl, tBuf.trgCfg[0].Vol.ToString(), this.FindResource("panel_uvolerrp") as string))
                {
                    trgDelayTimeEdit.SelectAll();
                    trgDelayTimeEdit.Focus();
                }
            }
        }

        /// <summary>
        /// Focus loss runs the volume check without moving focus.
        /// </summary>
        private void tboxTrgOutVolCtl_LostFocus(object sender, RoutedEventArgs e)
        {
            CommFunction.EqtVolDet(tboxTrgOutVolCtl, tBuf.trgCfg[0].Vol.ToString(), this.FindResource("panel_uvolerrp") as string);
        }

        /// <summary>
        /// Keeps the two relay contact radio buttons exclusive by hand and enables the DC 24V
        /// option only while relay open is chosen. TrgMode is not touched here; ETrgLinkRelayType
        /// is written on apply.
        /// </summary>
        private void radionBtnRelayOpenCtl_Click(object sender, RoutedEventArgs e)
        {
            radionBtnRelayCloseCtl.IsChecked = (radionBtnRelayOpenCtl.IsChecked == true) ? false : true;
            //当选触发成功常开方式时"在继电器中控制触发偏置电压输出"功能不可用
            radionBtn24RelayCtl.IsEnabled = (radionBtnRelayOpenCtl.IsChecked == true) ? true : false;
        }

        /// <summary>
        /// Mirror of radionBtnRelayOpenCtl_Click for the close button; both derive the 24V enabled
        /// state from the open button.
        /// </summary>
        private void radionBtnRelayCloseCtl_Click(object sender, RoutedEventArgs e)
        {
            radionBtnRelayOpenCtl.IsChecked = (radionBtnRelayCloseCtl.IsChecked == true) ? false : true;
            //当选触发成功常开方式时"在继电器中控制触发偏置电压输出"功能不可用
            radionBtn24RelayCtl.IsEnabled = (radionBtnRelayOpenCtl.IsChecked == true) ? true : false;
        }

        /// <summary>
        /// Unlike the other options, the ETrgLinkRelayCtl bit is written into TrgMode at once, and
        /// dc24vLinkRelayCfgFlag makes apply send the configuration even when no other field
        /// changed.
        /// </summary>
        private void radionBtn24RelayCtl_Click(object sender, RoutedEventArgs e)
        {
            if (radionBtn24RelayCtl.IsChecked == true)
            {
                tBuf.trgCfg[0].TrgMode |= (byte)eTRGMTypeStatus.ETrgLinkRelayCtl;
            }
            else
            {
                tBuf.trgCfg[0].TrgMode &= ~(byte)eTRGMTypeStatus.ETrgLinkRelayCtl;
            }

            // Set on every click, including one that leaves the bit unchanged.
            dc24vLinkRelayCfgFlag = true;
        }

        /// <summary>
        /// Enabling or disabling the trigger refreshes the message-type dependent states and also
        /// sets the delay box and the 24V option, which also needs relay open chosen.
        /// </summary>
        private void trgEnableCtl_Click(object sender, RoutedEventArgs e)
        {
            bool tempChkBoxStatus = (trgEnableCtl.IsChecked == true) ? true : false;

            // basseMsgtypeSetCtlEnableSt on the next line sets play mode again from the source and
            // the enable box, so its value is the one that stands.
            cboxPlayModeCtl.IsEnabled = tempChkBoxStatus;
            this.basseMsgtypeSetCtlEnableSt();
            trgDelayTimeEdit.IsEnabled = tempChkBoxStatus;
            radionBtn24RelayCtl.IsEnabled = ((tempChkBoxStatus == true) && (radionBtnRelayOpenCtl.IsChecked == true)) ? true : false;
        }

        /// <summary>
        /// On Return or Tab with a passing delay check, focus moves to the priority box.
        /// </summary>
        private void trgDelayTimeEdit_KeyDown(object sender, KeyEventArgs e)
        {
            CommFunction.KeyInputSpaceDet(e);

            if ((e.Key == Key.Return) || (e.Key == Key.Tab))
            {
                if(CommFunction.EqtTrgDelayDet(trgDelayTimeEdit, tBuf.trgCfg[0].DelayTime.ToString(), this.FindResource("amp_cfg_eqt_trg_delay_te") as string))
                {
                    tboxTrgOutPriCtl.SelectAll();
                    tboxTrgOutPriCtl.Focus();
                }
            }
        }

        /// <summary>
        /// Focus loss runs the delay check without moving focus.
        /// </summary>
        private void trgDelayTimeEdit_LostFocus(object sender, RoutedEventArgs e)
        {
            CommFunction.EqtTrgDelayDet(trgDelayTimeEdit, tBuf.trgCfg[0].DelayTime.ToString(), this.FindResource("amp_cfg_eqt_trg_delay_te") as string);
        }

        /// <summary>
        /// Collects pending edits from the controls into trgCfg[0], saves changed lists to XML, and
        /// sends one set command when any field or the 24V option changed. Each TrgMode bit is set
        /// or cleared only when it differs from its control, so trgStatusMdfFlag records real
        /// changes; e.g. with ETrgEn clear and the enable box checked, ETrgEn is set and a change
        /// is recorded.
        /// </summary>
        private void btnAppTrgCfg_Click(object sender, RoutedEventArgs e)
        {
            bool trgStatusMdfFlag = false;//目标触发的状态
            //触发器使能禁止
            if (trgEnableCtl.IsChecked == true)
            {
                if ((tBuf.trgCfg[0].TrgMode & (byte)eTRGMTypeStatus.ETrgEn) == 0)
                {
                    tBuf.trgCfg[0].TrgMode |= (byte)eTRGMTypeStatus.ETrgEn;
                    trgStatusMdfFlag = true;
                }
            }
            else if ((tBuf.trgCfg[0].TrgMode & (byte)eTRGMTypeStatus.ETrgEn) > 0)
            {
                tBuf.trgCfg[0].TrgMode &= ~(byte)eTRGMTypeStatus.ETrgEn;
                trgStatusMdfFlag = true;
            }
            //触发器紧急/业务
            if (radioBtnBusinessCtl.IsChecked == true)
            {
                if ((tBuf.trgCfg[0].TrgMode & (byte)eTRGMTypeStatus.ETrgBusiniess) == 0)
                {
                    tBuf.trgCfg[0].TrgMode |= (byte)eTRGMTypeStatus.ETrgBusiniess;
                    trgStatusMdfFlag = true;
                }
            }
            else if((tBuf.trgCfg[0].TrgMode & (byte)eTRGMTypeStatus.ETrgBusiniess) > 0)
            {
                tBuf.trgCfg[0].TrgMode &= ~(byte)eTRGMTypeStatus.ETrgBusiniess;
                trgStatusMdfFlag = true;
            }

            //触发器常短/常开
            if (radioBtnActionOpenCtl.IsChecked == true)
            {
                if ((tBuf.trgCfg[0].TrgMode & (byte)eTRGMTypeStatus.ETrgActionMode) == 0)
                {
                    tBuf.trgCfg[0].TrgMode |= (byte)eTRGMTypeStatus.ETrgActionMode;
                    trgStatusMdfFlag = true;
                }
            }
            else if ((tBuf.trgCfg[0].TrgMode & (byte)eTRGMTypeStatus.ETrgActionMode) > 0)
            {
                tBuf.trgCfg[0].TrgMode &= ~(byte)eTRGMTypeStatus.ETrgActionMode;
                trgStatusMdfFlag = true;
            }

            //触发器瞬时/持续
            if (radionBtnMomentaryCtl.IsChecked == true)
            {
                if ((tBuf.trgCfg[0].TrgMode & (byte)eTRGMTypeStatus.ETrgTRGType) == 0)
                {
                    tBuf.trgCfg[0].TrgMode |= (byte)eTRGMTypeStatus.ETrgTRGType;
                    trgStatusMdfFlag = true;
                }
            }
            else if ((tBuf.trgCfg[0].TrgMode & (byte)eTRGMTypeStatus.ETrgTRGType) > 0)
            {
                tBuf.trgCfg[0].TrgMode &= ~(byte)eTRGMTypeStatus.ETrgTRGType;
                trgStatusMdfFlag = true;
            }
            //触发器中控触点动合/动断功能
            if (radionBtnRelayOpenCtl.IsChecked == true)
            {
                if ((tBuf.trgCfg[0].TrgMode & (byte)eTRGMTypeStatus.ETrgLinkRelayType) == 0)
                {
                    tBuf.trgCfg[0].TrgMode |= (byte)eTRGMTypeStatus.ETrgLinkRelayType;
                    trgStatusMdfFlag = true;
                }
            }
            else if ((tBuf.trgCfg[0].TrgMode & (byte)eTRGMTypeStatus.ETrgLinkRelayType) > 0)
            {
                tBuf.trgCfg[0].TrgMode &= ~(byte)eTRGMTypeStatus.ETrgLinkRelayType;
                trgStatusMdfFlag = true;
            }

            // Text values are compared with the stored value's string form and parsed only on a
            // difference; parsing relies on the text having passed the checks in the key and focus
            // handlers.
            if (trgDelayTimeEdit.Text != tBuf.trgCfg[0].DelayTime.ToString())
            {
                trgStatusMdfFlag = true;
                tBuf.trgCfg[0].DelayTime = Int32.Parse(trgDelayTimeEdit.Text);
            }

            // MsgType already holds the new selection, so the change is detected against msgType,
            // which is then refreshed from trgCfg[0].
            if (msgType != (byte)cbocTrgMsgCtl.SelectedIndex)
            {
                msgType = tBuf.trgCfg[0].MsgType;//保存数据
                trgStatusMdfFlag = true;
            }
            if (tBuf.trgCfg[0].PlayMode != (byte)cboxPlayModeCtl.SelectedIndex)
            {
                trgStatusMdfFlag = true;
                tBuf.trgCfg[0].PlayMode = (byte)cboxPlayModeCtl.SelectedIndex;
            }

            // GrpIP is compared through its string form, so an equal address typed in another form
            // still counts as a change and is parsed again.
            if (tBuf.trgCfg[0].GrpIP.ToString() != tboxTrgGrpAdrCtl.Text)
            {
                trgStatusMdfFlag = true;
                tBuf.trgCfg[0].GrpIP = System.Net.IPAddress.Parse(tboxTrgGrpAdrCtl.Text);
            }

            if (tBuf.trgCfg[0].GrpPort.ToString() != tboxTrgGrpPortCtl.Text)
            {
                trgStatusMdfFlag = true;
                tBuf.trgCfg[0].GrpPort = Int32.Parse(tboxTrgGrpPortCtl.Text);
            }

            if (tBuf.trgCfg[0].NetAudioPri.ToString() != tboxTrgOutPriCtl.Text)
            {
                trgStatusMdfFlag = true;
                tBuf.trgCfg[0].NetAudioPri = byte.Parse(tboxTrgOutPriCtl.Text);
            }

            if (tBuf.trgCfg[0].Vol.ToString() != tboxTrgOutVolCtl.Text)
            {
                trgStatusMdfFlag = true;
                tBuf.trgCfg[0].Vol = byte.Parse(tboxTrgOutVolCtl.Text);
            }

            // Zone edits are already in trgCfg[0]; only the comparison with the saved copy decides
            // whether they count as a change.
            if ((tBuf.EqtType == (byte)eTerminalType.ET_TYPE_IPSPEAK) && (tBuf.EqtExType == (byte)eTerminalExType.ET_EXTYPE_2))
            {
                if (tBuf.trgCfg[0].decoder8ZoneOutputSt != zoneDecoderOutSt)
                {
                    zoneDecoderOutSt = tBuf.trgCfg[0].decoder8ZoneOutputSt;
                    trgStatusMdfFlag = true;
                }
            }

            // Each list is saved to XML only when its own flag is set, independent of whether the
            // device command is sent.
            if (trgTuneListMdfFlag)
                XmlOperation.MdfTrgTuneOrTerminalList(tBuf.EqtMac, 1, tBuf.trgCfg[0].TuneList, tBuf.trgCfg[0].OutTerminalList, eXmlTrgMdfType.TUNE_LIST);
            if(trgTerminalMfdFlag)
                XmlOperation.MdfTrgTuneOrTerminalList(tBuf.EqtMac, 1, tBuf.trgCfg[0].TuneList, tBuf.trgCfg[0].OutTerminalList, eXmlTrgMdfType.TERMINAL_LIST);
       
            //Send Msg
            if (trgStatusMdfFlag || dc24vLinkRelayCfgFlag)
            {
                // One set command carries the whole terminal configuration to the terminal's own
                // address and port.
                CommFunction.SendEqtCfgCmd(tBuf, tBuf.EqtIpAdr, (int)tBuf.EqtPort, (byte)eCMDGetSetType.eSetInformation);
            }
            else if ((trgTuneListMdfFlag == false) && (trgTerminalMfdFlag == false))
            {
                // The no-change notice appears only when neither device fields nor lists changed;
                // a change confined to the lists is saved to XML without a message.
                MessageBox.Show(this.FindResource("cfg_eqt_net_attributes_pp") as string, this.TryFindResource("pangel_TIPS") as string, System.Windows.MessageBoxButton.OK, MessageBoxImage.Information);
            }

            // Flags are cleared after every apply, so a second apply without new edits sends
            // nothing.
            trgTuneListMdfFlag = false;
            trgTerminalMfdFlag = false;
            dc24vLinkRelayCfgFlag = false;
        }

        /// <summary>
        /// Audio file remove and clear menu items are enabled only while the tune list has entries;
        /// called after changes to the list.
        /// </summary>
        private void sPmenuEnableCtl()
        {
            bool musicFileListFlag = (tBuf.trgCfg[0].TuneList.Count > 0) ? true : false;
            pmentAudioFileEmptyCtl.IsEnabled = musicFileListFlag;
            pmentAudioFileRemoveCtl.IsEnabled = musicFileListFlag;
        }

        /// <summary>
        /// Same rule for the output terminal menu items against OutTerminalList.
        /// </summary>
        private void sPmenuEqtListEnableCtl()
        {
            bool eqtLoadListFlag = (tBuf.trgCfg[0].OutTerminalList.Count > 0) ? true : false;
            pmentDelOutputTCtl.IsEnabled = eqtLoadListFlag;
            pmentEmptyCtl.IsEnabled = eqtLoadListFlag;
        }

        /// <summary>
        /// Appends each chosen file as a new CAudioFileInfo holding only its path, then passes the
        /// list and the count taken before the loop to CommFunction.ParseAudioFile; e.g. with 3
        /// tunes already present and 2 files picked it receives 3, the index where the new entries
        /// begin.
        /// </summary>
        private void pmenuAddAudioFileCtl_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog vof = new OpenFileDialog();

            vof.Filter = "audio files |*.mp3;*.wav;";
            vof.Multiselect = true;
            if (vof.ShowDialog() == true)
            {
                int tempCnt = tBuf.trgCfg[0].TuneList.Count;

                foreach (string filename in vof.FileNames)
                {
                    CAudioFileInfo trgMFileRas = new CAudioFileInfo();
                    trgMFileRas.Name = filename;
                    // Set only inside the loop, so cancelling the dialog leaves the list and the
                    // flag untouched.
                    trgTuneListMdfFlag = true;
                    tBuf.trgCfg[0].TuneList.Add(trgMFileRas);
                }

                CommFunction.ParseAudioFile(tBuf.trgCfg[0].TuneList, tempCnt);

                sPmenuEnableCtl();
            }
        }

        /// <summary>
        /// Removes by the selected index, relying on the ListView's ItemsSource being TuneList so
        /// the two indices match; with no selection nothing happens.
        /// </summary>
        private void DelUserSelSong()
        {
            if (ltviewTrgSongListCtl.SelectedIndex != -1)
            {
                tBuf.trgCfg[0].TuneList.RemoveAt(ltviewTrgSongListCtl.SelectedIndex);
                trgTuneListMdfFlag = true;
                sPmenuEnableCtl();
            }
        }

        private void pmentAudioFileRemoveCtl_Click(object sender, RoutedEventArgs e)
        {
            DelUserSelSong();
        }

        /// <summary>
        /// Asks for confirmation before clearing; an empty list returns without asking.
        /// </summary>
        private void pmentAudioFileEmptyCtl_Click(object sender, RoutedEventArgs e)
        {
            if (tBuf.trgCfg[0].TuneList.Count <= 0)
                return;

            if (MessageBox.Show(this.FindResource("terminal_taskturninfop") as string, this.TryFindResource("pangel_TIPS") as string, MessageBoxButton.OKCancel, MessageBoxImage.Question) == MessageBoxResult.OK)
            {
                tBuf.trgCfg[0].TuneList.Clear();
                trgTuneListMdfFlag = true ;
                sPmenuEnableCtl();
            }
        }

        /// <summary>
        /// Double click on a selected tune removes it; with no selection it opens the add dialog
        /// instead, passing null args, which that handler does not read.
        /// </summary>
        private void ltviewTrgSongListCtl_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (ltviewTrgSongListCtl.SelectedIndex != -1)
            {
                tBuf.trgCfg[0].TuneList.RemoveAt(ltviewTrgSongListCtl.SelectedIndex);
                trgTuneListMdfFlag = true;
            }
            else
            {
                pmenuAddAudioFileCtl_Click(sender, null);
            }
        }

        /// <summary>
        /// Only the Delete key removes the selected tune.
        /// </summary>
        private void ltviewTrgSongListCtl_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Delete)
                return;

            DelUserSelSong();
        }

        /// <summary>
        /// Completes a drag reorder: the move happens only when DragOver recorded a target row that
        /// differs from the item's origin. E.g. moving index 1 onto row 4 removes it and inserts it
        /// at 4, so the items from old positions 2 to 4 shift up by one. The new order is written
        /// to XML at once, with null for the terminal list since only tunes are saved.
        /// </summary>
        private void ltviewTrgSongListCtl_Drop(object sender, System.Windows.DragEventArgs e)
        {
            CAudioFileInfo newItem = (e.Data.GetData(typeof(CAudioFileInfo))) as CAudioFileInfo;

            if (newItem == null)
                return;

            // Position of the dragged object among the list items, used both to skip a drop onto
            // itself and to take it out of TuneList.
            int originalItemIndex = ltviewTrgSongListCtl.Items.IndexOf(newItem);

            if (this.trgItemUnderDragCursor == -1) /* 光标没有拖拽到列表项上 */
                return;
            if (this.trgItemUnderDragCursor == originalItemIndex) /* 光标又拖拽回列表项原始位置 */
                return;

            int newItemIndex = this.trgItemUnderDragCursor;

            // The item is read from TuneList before removal so it can be reinserted at the target
            // row.
            CAudioFileInfo removedItem = tBuf.trgCfg[0].TuneList[originalItemIndex];
            tBuf.trgCfg[0].TuneList.RemoveAt(originalItemIndex);
            tBuf.trgCfg[0].TuneList.Insert(newItemIndex, removedItem);

            // Selection follows the moved item.
            ltviewTrgSongListCtl.SelectedIndex = newItemIndex;

            XmlOperation.MdfTrgTuneOrTerminalList(tBuf.EqtMac, 1, tBuf.trgCfg[0].TuneList, null,eXmlTrgMdfType.TUNE_LIST);

        }

        /// <summary>
        /// Recomputes the row under the cursor on each DragOver, resetting to -1 first so leaving
        /// the rows clears the target. Only Move drags are tracked, and the row under the mouse is
        /// also selected as feedback.
        /// </summary>
        private void ltviewTrgSongListCtl_DragOver(object sender, System.Windows.DragEventArgs e)
        {
            trgItemUnderDragCursor = -1; /* 光标没有拖拽到列表项上 */

            if (e.Effects == System.Windows.DragDropEffects.Move)
            {
                for (int index = 0; index < ltviewTrgSongListCtl.Items.Count; index++)
                {
                    ListBoxItem item = CommFunction.GetListViewItem(ltviewTrgSongListCtl, index);
                    if ((item != null) && CommFunction.IsMouseOverListItem(item))
                    {
                        trgItemUnderDragCursor = index;

                        ltviewTrgSongListCtl.SelectedIndex = index;

                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Starts a drag when the left button went down over the list and is still pressed with a
        /// tune selected. DoDragDrop returns only after the drag ends, and the push flag is cleared
        /// on each move, so one press starts at most one drag.
        /// </summary>
        private void ltviewTrgSongListCtl_MouseMove(object sender, MouseEventArgs e)
        {
            if ((trgBtnPushFlag) && (ltviewTrgSongListCtl.SelectedIndex != -1))
            {
                if (e.LeftButton == System.Windows.Input.MouseButtonState.Pressed)
                {
                    CAudioFileInfo newItem = ltviewTrgSongListCtl.SelectedItem as CAudioFileInfo;
                    if (newItem != null)
                        DragDrop.DoDragDrop(ltviewTrgSongListCtl, newItem, DragDropEffects.Move);
                }
            }

            trgBtnPushFlag = false;
        }

        /// <summary>
        /// 释放鼠标左键
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ltviewTrgSongListCtl_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Releasing the button before moving cancels a pending drag.
            trgBtnPushFlag = false;
        }
        /// <summary>
        /// 按下鼠标左键
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ltviewTrgSongListCtl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // This handler is added in InitTerminalTrgUI with handledEventsToo set, because list
            // items mark left button down as handled when they select; without that this flag
            // would never be set.
            trgBtnPushFlag = true;
        }
        /// <summary>
        /// 拖拽过所有App列表项后，释放鼠标左键
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ltviewTrgSongListCtl_MouseLeave(object sender, MouseEventArgs e)
        {
            // Leaving the list also cancels a pending drag.
            trgBtnPushFlag = false;
        }

        /// <summary>
        /// Mirror of the tune list double click for output terminals: no selection asks the
        /// subscriber for terminals, a selection removes that entry and refreshes the menu state.
        /// </summary>
        private void ltviewOutTerminalCtl_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (ltviewOutTerminalCtl.SelectedIndex == -1)
                pmenuAddOutputTCtl_Click(sender, e);
            else
            {
                tBuf.trgCfg[0].OutTerminalList.RemoveAt(ltviewOutTerminalCtl.SelectedIndex);
                trgTerminalMfdFlag = true;
                sPmenuEqtListEnableCtl();
            }
        }

        /// <summary>
        /// Delete forwards to the remove handler, passing the key event as its RoutedEventArgs.
        /// </summary>
        private void ltviewOutTerminalCtl_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Delete)
                return;

            pmentDelOutputTCtl_Click(sender, e);
        }


        /// <summary>
        /// Requests terminals to add by raising the event with a CIntercomDestEqtPar, filter
        /// disabled and carrying this terminal's type, as the sender argument.
        /// </summary>
        private void pmenuAddOutputTCtl_Click(object sender, RoutedEventArgs e)
        {
            if (GetSystTerminalHandlerMsg != null)
            {
                CIntercomDestEqtPar par = new CIntercomDestEqtPar();
                par.enableFilter = false;

                par.eqt_type = tBuf.EqtType;
                this.GetSystTerminalHandlerMsg.Invoke(par, e);
            }
        }

        /// <summary>
        /// Merges the supplied terminals into OutTerminalList, matching item.EqtNum against tID.
        /// Existing entries are never duplicated; for a zone-capable speaker already present only a
        /// changed SelZone is copied in. Unmatched terminals are appended as CGrpEqtInfo. E.g. with
        /// entries 5 and 7 and input 7 and 9, only 9 is added, and 7 is updated only if it is a
        /// zone speaker whose zone choice differs. An empty input returns at once.
        /// </summary>
        public void GetSpecifyTerminalCallback(ObservableCollection<CTerminalInfo> terminal)
        {
            if (terminal.Count <= 0)
                return;

            // Reset for each incoming terminal and set once a matching tID is found.
            bool ckFlag = false;
 
            foreach (var item in terminal)
            {
                ckFlag = false;
                for (int index = 0; index < tBuf.trgCfg[0].OutTerminalList.Count; index++)
                {
                    if (tBuf.trgCfg[0].OutTerminalList[index].tID == item.EqtNum)
                    {
                        // For an existing zone-capable speaker only the zone selection is updated.
                        if((item.EqtType == (byte)eTerminalType.ET_TYPE_IPSPEAK)&&(item.EqtExType == (byte)eTerminalExType.ET_EXTYPE_2)&&(tBuf.trgCfg[0].OutTerminalList[index].ZoneSelStatuse != item.SelZone))
                        {
                            tBuf.trgCfg[0].OutTerminalList[index].ZoneSelStatuse = item.SelZone;
                            trgTerminalMfdFlag = true;
                        }

                        ckFlag = true;
                        break;
                    }
                }

                if (!ckFlag)
                {
                    CGrpEqtInfo tempInfo = new CGrpEqtInfo(item.EqtNum, item.EqtName, item.EqtIpAdr, (int)item.EqtPort, item.EqtType, item.EqtType,item.SelZone);
                    tBuf.trgCfg[0].OutTerminalList.Add(tempInfo);
                    trgTerminalMfdFlag = true;
                    // Menu state is refreshed after each append so remove and clear become usable.
                    sPmenuEqtListEnableCtl();
                }
            }
        }

        /// <summary>
        /// Removes the selected output terminal; with no selection nothing happens.
        /// </summary>
        private void pmentDelOutputTCtl_Click(object sender, RoutedEventArgs e)
        {
            if (ltviewOutTerminalCtl.SelectedIndex != -1)
            {
                tBuf.trgCfg[0].OutTerminalList.RemoveAt(ltviewOutTerminalCtl.SelectedIndex);
                trgTerminalMfdFlag = true;
                sPmenuEqtListEnableCtl();
            }
        }

        /// <summary>
        /// Clears all output terminals after confirmation; an empty list returns without asking.
        /// </summary>
        private void pmentEmptyCtl_Click(object sender, RoutedEventArgs e)
        {
            if (tBuf.trgCfg[0].OutTerminalList.Count <= 0)
                return;
            if (MessageBox.Show(this.FindResource("netplayer_rmallprompt") as string, this.TryFindResource("pangel_TIPS") as string, MessageBoxButton.OKCancel, MessageBoxImage.Question) == MessageBoxResult.OK)
            {
                tBuf.trgCfg[0].OutTerminalList.Clear();
                trgTerminalMfdFlag = true;
                sPmenuEqtListEnableCtl();
            }
        }


        /// <summary>
        /// Checks the all-zones box only when all eight bits are set (0xff); any cleared bit
        /// unchecks it.
        /// </summary>
        private void UpAllSelcBox()
        {
            ckAllZCtl.IsChecked = (tBuf.trgCfg[0].decoder8ZoneOutputSt == 0xff) ? true : false;
        }

        /// <summary>
        /// Each zone box sets its own Zone flag and matching mask bit, zone 1 at 0x01 up to zone 8
        /// at 0x80; unchecking ANDs with the complement, e.g. 0xfe clears only 0x01. The all-zones
        /// box is refreshed afterwards.
        /// </summary>
        private void ckZ1Ctl_Click(object sender, RoutedEventArgs e)
        {
            if (ckZ1Ctl.IsChecked == true)
            {
                tBuf.trgCfg[0].Zone01OutSt = true;
                tBuf.trgCfg[0].decoder8ZoneOutputSt |= 0x01;
            }
            else
            {
                tBuf.trgCfg[0].Zone01OutSt = false;
                tBuf.trgCfg[0].decoder8ZoneOutputSt &= 0xfe;
            }
            UpAllSelcBox();
        }

        /// <summary>
        /// Zone 2 uses bit 0x02, cleared with 0xfd.
        /// </summary>
        private void ckZ2Ctl_Click(object sender, RoutedEventArgs e)
        {
            if (ckZ2Ctl.IsChecked == true)
            {
                tBuf.trgCfg[0].Zone02OutSt = true;
                tBuf.trgCfg[0].decoder8ZoneOutputSt |= 0x02;
            }
            else
            {
                tBuf.trgCfg[0].Zone02OutSt = false;
                tBuf.trgCfg[0].decoder8ZoneOutputSt &= 0xfd;
            }
            UpAllSelcBox();
        }

        /// <summary>
        /// Zone 3 uses bit 0x04, cleared with 0xfb.
        /// </summary>
        private void ckZ3Ctl_Click(object sender, RoutedEventArgs e)
        {
            if (ckZ3Ctl.IsChecked == true)
            {
                tBuf.trgCfg[0].Zone03OutSt = true;
                tBuf.trgCfg[0].decoder8ZoneOutputSt |= 0x04;
            }
            else
            {
                tBuf.trgCfg[0].Zone03OutSt = false;
                tBuf.trgCfg[0].decoder8ZoneOutputSt &= 0xfb;
            }
            UpAllSelcBox();
        }

        /// <summary>
        /// Zone 4 uses bit 0x08, cleared with 0xf7.
        /// </summary>
        private void ckZ4Ctl_Click(object sender, RoutedEventArgs e)
        {
            if (ckZ4Ctl.IsChecked == true)
            {
                tBuf.trgCfg[0].Zone04OutSt = true;
                tBuf.trgCfg[0].decoder8ZoneOutputSt |= 0x08;
            }
            else
            {
                tBuf.trgCfg[0].Zone04OutSt = false;
                tBuf.trgCfg[0].decoder8ZoneOutputSt &= 0xf7;
            }
            UpAllSelcBox();
        }

        /// <summary>
        /// Zone 5 uses bit 0x10, cleared with 0xef.
        /// </summary>
        private void ckZ5Ctl_Click(object sender, RoutedEventArgs e)
        {
            if (ckZ5Ctl.IsChecked == true)
            {
                tBuf.trgCfg[0].Zone05OutSt = true;
                tBuf.trgCfg[0].decoder8ZoneOutputSt |= 0x10;
            }
            else
            {
                tBuf.trgCfg[0].Zone05OutSt = false;
                tBuf.trgCfg[0].decoder8ZoneOutputSt &= 0xef;
            }
            UpAllSelcBox();
        }

        /// <summary>
        /// Zone 6 uses bit 0x20, cleared with 0xdf.
        /// </summary>
        private void ckZ6Ctl_Click(object sender, RoutedEventArgs e)
        {
            if (ckZ6Ctl.IsChecked == true)
            {
                tBuf.trgCfg[0].Zone06OutSt = true;
                tBuf.trgCfg[0].decoder8ZoneOutputSt |= 0x20;
            }
            else
            {
                tBuf.trgCfg[0].Zone06OutSt = false;
                tBuf.trgCfg[0].decoder8ZoneOutputSt &= 0xdf;
            }
            UpAllSelcBox();
        }

        /// <summary>
        /// Zone 7 uses bit 0x40, cleared with 0xbf.
        /// </summary>
        private void ckZ7Ctl_Click(object sender, RoutedEventArgs e)
        {
            if (ckZ7Ctl.IsChecked == true)
            {
                tBuf.trgCfg[0].Zone07OutSt = true;
                tBuf.trgCfg[0].decoder8ZoneOutputSt |= 0x40;
            }
            else
            {
                tBuf.trgCfg[0].Zone07OutSt = false;
                tBuf.trgCfg[0].decoder8ZoneOutputSt &= 0xbf;
            }
            UpAllSelcBox();
        }

        /// <summary>
        /// Zone 8 uses bit 0x80, cleared with 0x7f.
        /// </summary>
        private void ckZ8Ctl_Click(object sender, RoutedEventArgs e)
        {
            if (ckZ8Ctl.IsChecked == true)
            {
                tBuf.trgCfg[0].Zone08OutSt = true;
                tBuf.trgCfg[0].decoder8ZoneOutputSt |= 0x80;
            }
            else
            {
                tBuf.trgCfg[0].Zone08OutSt = false;
                tBuf.trgCfg[0].decoder8ZoneOutputSt &= 0x7f;
            }
            UpAllSelcBox();
        }

        /// <summary>
        /// Sets or clears all eight zones at once, updating the mask, the boxes and the Zone flags;
        /// nothing changes when the mask already is 0xff when checking, or 0x00 when unchecking.
        /// </summary>
        private void ckAllZCtl_Click(object sender, RoutedEventArgs e)
        {
            if (ckAllZCtl.IsChecked == true)
            {
                if (tBuf.trgCfg[0].decoder8ZoneOutputSt != 0xff)
                {
                    tBuf.trgCfg[0].decoder8ZoneOutputSt = 0xff;
                    ckZ1Ctl.IsChecked = true;
                    ckZ2Ctl.IsChecked = true;
                    ckZ3Ctl.IsChecked = true;
                    ckZ4Ctl.IsChecked = true;
                    ckZ5Ctl.IsChecked = true;
                    ckZ6Ctl.IsChecked = true;
                    ckZ7Ctl.IsChecked = true;
                    ckZ8Ctl.IsChecked = true;

                    // Setting IsChecked in code does not raise the boxes' Click handlers, so the
                    // Zone flags are assigned here directly.
                    tBuf.trgCfg[0].Zone01OutSt = true;
                    tBuf.trgCfg[0].Zone02OutSt = true;
                    tBuf.trgCfg[0].Zone03OutSt = true;
                    tBuf.trgCfg[0].Zone04OutSt = true;
                    tBuf.trgCfg[0].Zone05OutSt = true;
                    tBuf.trgCfg[0].Zone06OutSt = true;
                    tBuf.trgCfg[0].Zone07OutSt = true;
                    tBuf.trgCfg[0].Zone08OutSt = true;
                }     
            }
            else
            {
                if (tBuf.trgCfg[0].decoder8ZoneOutputSt != 0x00)
                {
                    tBuf.trgCfg[0].decoder8ZoneOutputSt = 0x00;
                    ckZ1Ctl.IsChecked = false;
                    ckZ2Ctl.IsChecked = false;
                    ckZ3Ctl.IsChecked = false;
                    ckZ4Ctl.IsChecked = false;
                    ckZ5Ctl.IsChecked = false;
                    ckZ6Ctl.IsChecked = false;
                    ckZ7Ctl.IsChecked = false;
                    ckZ8Ctl.IsChecked = false;

                    tBuf.trgCfg[0].Zone01OutSt = false;
                    tBuf.trgCfg[0].Zone02OutSt = false;
                    tBuf.trgCfg[0].Zone03OutSt = false;
                    tBuf.trgCfg[0].Zone04OutSt = false;
                    tBuf.trgCfg[0].Zone05OutSt = false;
                    tBuf.trgCfg[0].Zone06OutSt = false;
                    tBuf.trgCfg[0].Zone07OutSt = false;
                    tBuf.trgCfg[0].Zone08OutSt = false;
                }
            }
        }
    }
}
