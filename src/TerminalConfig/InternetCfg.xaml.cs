/*
 * Edits the intercom microphone settings of one terminal, held in a CTerminalInfo buffer: prompt
 * flags, tone and volume sliders, up to four function keys, up to 64 microphone groups, a managed
 * terminal list and the first trigger entry. InitTerminalIntercomMic must run first, because it
 * stores the buffer in tBuf and binds every control, and most handlers then use tBuf without a
 * null check. Sliders and prompt checkboxes change tBuf and send a config command at once.
 * Function keys, groups, the trigger and the terminal manager only change tBuf and raise modified
 * flags, which their apply buttons check before writing XML and sending sync commands. Destination
 * terminals are added in two steps: a handler sets callBackType and raises
 * GetSystTerminalHandlerMsg, and the host then passes the chosen terminals to
 * GetSpecifyTerminalCallback, which routes them by callBackType.
 */
using System;
using System.Linq;
using System.Collections.ObjectModel;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using SelmeTro;
using SelmeTro.Terminal;
using SelmeTro.TermianlEqtInfo;


namespace SelmeTro.TerminalConfig
{
    /// <summary>
    /// InternetCfg.xaml 的交互逻辑
    /// </summary>
    public partial class InternetCfg : Page
    {

        /// <summary>
        /// Communication parameter sub-control; InitTerminalIntercomMic fills it from tBuf and adds
        /// it to spEqtComParam only once.
        /// </summary>
        public TermianlComm tcomp = new TermianlComm();
        /// <summary>
        /// Network attribute sub-control; it is filled from tBuf and hosted in spTerminalNetAtbCtl
        /// the same way as tcomp.
        /// </summary>
        public EqtNetworkAttributes netAtrb = new EqtNetworkAttributes();
        /// <summary>
        /// Terminal buffer being edited; it stays null until InitTerminalIntercomMic runs, and the
        /// slider and selection handlers return early while it is null.
        /// </summary>
        CTerminalInfo tBuf = null;
        /// <summary>
        /// Message type copied from trgCfg[0] during initialisation.
        /// </summary>
        byte msgType = 0;
        /// <summary>
        /// Row index of the function key song list under the mouse while dragging, or -1 when there
        /// is none; DragOver sets it and Drop reads it.
        /// </summary>
        private int fkItemUnderDragCursor = -1;                 //记录集合中鼠标所在的列表行数
        /// <summary>
        /// Row index of the trigger song list under the mouse while dragging, or -1; it plays the
        /// same role as fkItemUnderDragCursor for the trigger list.
        /// </summary>
        private int trgItemUnderDragCursor = -1;  
        /// <summary>
        /// Tree items for the function keys, kept in the same order as tBuf.internetMic.fnKey so
        /// that one index addresses both; every add and remove changes both lists at the same
        /// position.
        /// </summary>
        ObservableCollection<System.Windows.Controls.TreeViewItem> fukey = null;
        /// <summary>
        /// Index of the selected function key in both fukey and fnKey, or -1 when there are no
        /// keys; almost every function key handler indexes fnKey with it.
        /// </summary>
        int curSelFunctionKeyIndex = -1;
        /// <summary>
        /// Tree items for the microphone groups, index-aligned with tBuf.internetMic.micGrp in the
        /// same way fukey is aligned with fnKey.
        /// </summary>
        ObservableCollection<System.Windows.Controls.TreeViewItem> grpCfg = null;
        /// <summary>
        /// Index of the selected group in grpCfg and micGrp, or -1 when there are no groups.
        /// </summary>
        int curSelGrpIndex = -1;

        /// <summary>
        /// Set on a left-button press in the function key song list and cleared on release, on
        /// leave and after each move, so a drag can start only from a press made inside that list.
        /// </summary>
        private bool fkBtnPushFlag = false;
        /// <summary>
        /// Function key data changed since the last apply; btnFnkeyAppCfg_Click sends only when it
        /// is set, and the popup-menu refresh helpers also set it.
        /// </summary>
        private bool fkMfdFlag = false;
        /// <summary>
        /// Group data changed since the last apply; btnMicGrpAppCfg_Click checks it.
        /// </summary>
        private bool grpMdfFlag = false;
        /// <summary>
        /// Trigger tune file list changed; on apply it causes the TUNE_LIST XML write.
        /// </summary>
        private bool trgTuneListMdfFlag = false;
        /// <summary>
        /// Trigger output terminal list changed; on apply it causes the TERMINAL_LIST XML write.
        /// </summary>
        private bool trgTerminalMfdFlag = false;
        /// <summary>
        /// Other trigger list data changed; on apply it forces the trigger config command even when
        /// no field differs.
        /// </summary>
        private bool trgMdfFlag = false;
        /// <summary>
        /// Press flag for the trigger song list, used in the same way as fkBtnPushFlag.
        /// </summary>
        private bool trgBtnPushFlag = false;
        /// <summary>
        /// Chooses the list that UserSelMusicCallBack fills: false for the selected function key's
        /// SD tune list, true for trigger 0's list. It must be set before the selection dialog
        /// opens.
        /// </summary>
        private bool trgGetSdTuneCall = false;
        /// <summary>
        /// Target of the next GetSpecifyTerminalCallback: 0 for function key destinations, 1 for
        /// the selected group, 2 for trigger 0, 3 for the managed terminal list. Each add handler
        /// sets it before raising GetSystTerminalHandlerMsg.
        /// </summary>
        private int callBackType = 0;
        /// <summary>
        /// Managed terminal data changed since the last apply; btnMicManegerTerminalAppCfg_Click
        /// checks it.
        /// </summary>
        private bool mdfManegerQtFlag = false;
         ///<summary>
        /// 获取终端界面更新消息
        /// </summary>
        public event EventHandler GetSystTerminalHandlerMsg;

        /// <summary>
        /// 初始化终端
        /// </summary>
        public InternetCfg()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Loads a terminal into the page and binds every control to it; the page can be reused for
        /// another terminal because sub-controls are added only when their panel is empty and both
        /// trees are cleared. The order is function keys, groups, terminal manager, network
        /// attributes, then trigger.
        /// </summary>
        public void InitTerminalIntercomMic(CTerminalInfo tinfo)
        {
            tBuf = tinfo;

            tcomp.InitCommUI(tBuf);
            if (spEqtComParam.Children.Count == 0)
                spEqtComParam.Children.Add(tcomp);
            // The prompt checkboxes, the terminal-specific tone sliders and the call volume
            // sliders bind to internetMic, while the global tone sliders and the monitor volume
            // bind to tBuf itself.
            checkPagingUp.DataContext = tBuf.internetMic;
            checkPagingDw.DataContext = tBuf.internetMic;
            checkCalling.DataContext = tBuf.internetMic;
            checkCalled.DataContext = tBuf.internetMic;
            checkNotAck.DataContext = tBuf.internetMic;
            checkBusy.DataContext = tBuf.internetMic;
            checkCanelCalling.DataContext = tBuf.internetMic;
            sliderTreblfCtl.DataContext = tBuf;
            sliderBassfCtl.DataContext = tBuf;
            sliderTreblCtl.DataContext = tBuf.internetMic;
            sliderBassCtl.DataContext = tBuf.internetMic;
            sliderIntercomMonitorVolCtl.DataContext = tBuf;
            // Value is set before DataContext. tBuf is already assigned, so the ValueChanged
            // handler sees the same byte value and sends nothing.
            sliderIntercomPCVolCtl.Value = tBuf.internetMic.CallOrPagingMicVolume;
            sliderIntercomPCVolCtl.DataContext = tBuf.internetMic;
            sliderIntercomSpVolCtl.Value = tBuf.internetMic.CallSpVolume;
            sliderIntercomSpVolCtl.DataContext = tBuf.internetMic;
            
             //================function key====
            fukey = new ObservableCollection<TreeViewItem>();
            tvIntercomFnkeyCtl.Items.Clear();
            pmentAddFnkeyCtl.IsEnabled = true;
                // One tree item per stored key, added in stored order so fukey[i] matches
                // fnKey[i].
                foreach (CSystCfgFn tem in tBuf.internetMic.fnKey)
                {
                    TreeViewItem treeItem = CommFunction.GetTreeView(tem.FnName,
                                                   Properties.Settings.Default.strFukey, PSubActiveEnum.TITLE_ITEMS, eDisplayImageSize.IMAGE_SIZE_16);
                    tvIntercomFnkeyCtl.Items.Add(treeItem);
                    fukey.Add(treeItem);

                }
            // When keys exist, the first key is selected and its four lists are bound: SD tune
            // indexes, tune files, output IDs and output terminals.
            if (fukey.Count > 0)
            {
                curSelFunctionKeyIndex = 0;
                fukey[curSelFunctionKeyIndex].IsSelected = true;
                ltviewFnkeySdTuneListCtl.ItemsSource = tBuf.internetMic.fnKey[curSelFunctionKeyIndex].TuneIndexList;
                ltviewFnkeySongListCtl.ItemsSource = tBuf.internetMic.fnKey[curSelFunctionKeyIndex].TuneList;
                ltviewFnkeyOutTICtl.ItemsSource = tBuf.internetMic.fnKey[curSelFunctionKeyIndex].EqtIdList;
                ltviewFnkeyOutTerminalCtl.ItemsSource = tBuf.internetMic.fnKey[curSelFunctionKeyIndex].OutTerminalList;
                //----01--获取音频文件属性-----
                ParseAudioFile(tBuf.internetMic.fnKey[curSelFunctionKeyIndex].TuneList, 0);
                // Four keys is the limit that pmentAddFnkeyCtl_Click enforces, so adding is
                // disabled when the terminal already has four.
                if (fukey.Count == 4)
                    pmentAddFnkeyCtl.IsEnabled = false;
            }
            else
            {
                // With no keys, every list is unbound and rename/remove are disabled, leaving only
                // add.
                curSelFunctionKeyIndex = -1;
                ltviewFnkeySdTuneListCtl.ItemsSource = null;
                ltviewFnkeySongListCtl.ItemsSource = null;
                ltviewFnkeyOutTICtl.ItemsSource = null;
                ltviewFnkeyOutTerminalCtl.ItemsSource = null;
                
                FnkeyPMenuCtl(false);

            }
            // The menu refresh helpers set fkMfdFlag as a side effect, so the flag is cleared
            // after them; otherwise opening a terminal would count as a change.
            TuneOrTuneIndexPopUpMenuEnableCtl();
            TerminalOrEqtIdPopUpMenuEnableCtl();
            BassBufferStateUpUI(curSelFunctionKeyIndex);
            fkMfdFlag = false;
            // Registered with handledEventsToo set to true, because ListView marks
            // MouseLeftButtonDown as handled for its own selection; without this the press flag
            // would never be set and the drag would never start.
            ltviewFnkeySongListCtl.AddHandler(ListView.MouseLeftButtonDownEvent, new MouseButtonEventHandler(ltviewFnkeySongListCtl_MouseLeftButtonDown), true); //监听鼠标左键按下事件

            //======================micGrp===================
            grpCfg = new ObservableCollection<TreeViewItem>();
            tvIntercomMicGrpCtl.Items.Clear();
            foreach (CSystCfgMicGrp tem in tBuf.internetMic.micGrp)
            {
                TreeViewItem treeItem = CommFunction.GetTreeView(tem.GrpName,
                                               Properties.Settings.Default.strTerminalGrp, 
                                               PSubActiveEnum.TITLE_ITEMS, eDisplayImageSize.IMAGE_SIZE_16);
                tvIntercomMicGrpCtl.Items.Add(treeItem);
                grpCfg.Add(treeItem);
            }
            // The first group, if any, becomes current and its terminal ID list is bound.
            if (tBuf.internetMic.micGrp.Count > 0)
            {
                curSelGrpIndex = 0;
                ltviewMicGrpOutTICtl.ItemsSource = tBuf.internetMic.micGrp[curSelGrpIndex].GrpEqtIdList;
            }
            else
            {
                curSelGrpIndex = -1;
                ltviewMicGrpOutTICtl.ItemsSource = null;
            }
            // The group ID list is usable only when at least one group exists.
            ltviewMicGrpOutTICtl.IsEnabled = tBuf.internetMic.micGrp.Count > 0 ? true : false;
            GrpQtPopMenuUICtl();
            GrpEqtIdPopMenuUICtl();
            
            //==================micTmnManager--------
            tbGrpNumber.DataContext = tBuf.internetMic.micTmnMager;
            ltviewMicTerminalIDCfg.ItemsSource = tBuf.internetMic.micTmnMager.tmnMager;
            UpMicTmnMagerUI();
            //============network attribute===============
            netAtrb.InitEqtNetworkAttributesUI(tBuf);
            if (spTerminalNetAtbCtl.Children.Count == 0)
                spTerminalNetAtbCtl.Children.Add(netAtrb);

            //=========intercom Microphone trigger======
            bool flag = (tBuf.trgCfg[0].TrgMode & 0x1) > 0 ? true : false;
            trgEnableCtl.IsChecked = flag;
            flag = (tBuf.trgCfg[0].TrgMode & 0x2) > 0 ? true : false;
            radioBtnEmergencyCtl.IsChecked = !flag;
            radioBtnBusinessCtl.IsChecked = flag;
            flag = (tBuf.trgCfg[0].TrgMode & 0x4) > 0 ? true : false;
            radioBtnActionShortCtl.IsChecked = !flag;
            radioBtnActionOpenCtl.IsChecked = flag;
            flag = (tBuf.trgCfg[0].TrgMode & 0x8) > 0 ? true : false;
            radionBtnToggleCtl.IsChecked = !flag;
            radionBtnMomentaryCtl.IsChecked = flag;
            flag = (tBuf.trgCfg[0].TrgMode & 0x10) > 0 ? true : false;
            radionBtnRelayOpenCtl.IsChecked = flag;
            radionBtnRelayCloseCtl.IsChecked = !flag;
            // Only trgCfg[0] is edited on this page; all trigger fields and lists bind to it.
            trgDelayTimeEdit.DataContext = tBuf.trgCfg[0];
            cbocTrgMsgCtl.DataContext = tBuf.trgCfg[0];
            cboxPlayModeCtl.DataContext = tBuf.trgCfg[0];
            msgType = tBuf.trgCfg[0].MsgType;
            tboxTrgGrpAdrCtl.DataContext = tBuf.trgCfg[0];
            tboxTrgGrpPortCtl.DataContext = tBuf.trgCfg[0];
            tboxMicTrgOutPriCtl.DataContext = tBuf.trgCfg[0];
            tboxMicTrgOutVolCtl.DataContext = tBuf.trgCfg[0];
            ltviewMicTrgSongListCtl.ItemsSource = tBuf.trgCfg[0].TuneList;
            ltviewMicTrgOutTerminalCtl.ItemsSource = tBuf.trgCfg[0].OutTerminalList;
            ltviewMicTrgSdTuneListCtl.ItemsSource = tBuf.trgCfg[0].TuenIndexList;
            ltviewMicTrgOutIdCtl.ItemsSource = tBuf.trgCfg[0].EqtIdList;
            // Visibility follows the message type. The song list gets the same handledEventsToo
            // hook as the function key list so that its drag can start.
            BassUseSelTypeSetCtlUI();
            TrgTuneOrTuneIndexPopUpMenuEnableCtl();
            TrgTerminalOrEqtIndexPopUpMenuEnableCtl();
            ltviewMicTrgSongListCtl.AddHandler(ListView.MouseLeftButtonDownEvent, new MouseButtonEventHandler(ltviewMicTrgSongListCtl_MouseLeftButtonDown), true); //监听鼠标左键按下事件

            // Runs last because it either disables every trigger input or reapplies the
            // message-type layout, overriding states set above.
            TrgCtlEnableOrDisable(trgEnableCtl.IsChecked == true ? true : false);
        }

        /// <summary>
        /// 终端模块输出设置
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void checkPrompt_Click(object sender, RoutedEventArgs e)
        {
            // Rebuilds PromptCfg on each click, one bit per checkbox: paging down 0x01, paging up
            // 0x02, calling 0x04, called 0x08, no answer 0x10, busy 0x20, cancel calling 0x40.
            // Each clear mask removes only its own bit, so bit 0x80 is never touched. For example,
            // 0x03 with paging up unchecked becomes 0x03 & 0xfd = 0x01.
            if (checkPagingDw.IsChecked == true)
            {
                tBuf.internetMic.PromptCfg |= 0x01;
            }
            else
            {
                tBuf.internetMic.PromptCfg &= 0xfe;
            }


            if (checkPagingUp.IsChecked == true)
            {
                tBuf.internetMic.PromptCfg |= 0x02;
            }
            else
            {
                tBuf.internetMic.PromptCfg &= 0xfd;
            }
            if (checkCalling.IsChecked == true)
            {
                tBuf.internetMic.PromptCfg |= 0x04;
            }
            else
            {
                tBuf.internetMic.PromptCfg &= 0xfb;
            }
            if (checkCalled.IsChecked == true)
            {
                tBuf.internetMic.PromptCfg |= 0x08;
            }
            else
            {
                tBuf.internetMic.PromptCfg &= 0xf7;
            }
            if (checkNotAck.IsChecked == true)
            {
                tBuf.internetMic.PromptCfg |= 0x10;
            }
            else
            {
                tBuf.internetMic.PromptCfg &= 0xef;
            }
            if (checkBusy.IsChecked == true)
            {
                tBuf.internetMic.PromptCfg |= 0x20;
            }
            else
            {
                tBuf.internetMic.PromptCfg &= 0xdf;
            }
            

            if (checkCanelCalling.IsChecked == true)
            {
                tBuf.internetMic.PromptCfg |= 0x40;
            }
            else
            {
                tBuf.internetMic.PromptCfg &= 0xbf;
            }
            //sync with server
            CommFunction.SendEqtCfgCmd(tBuf, tBuf.EqtIpAdr, (int)tBuf.EqtPort, 0x08);

        }

 
        /// <summary>
        /// 全域高音设置
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void sliderTreblfCtl_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Ignores events raised before a terminal is loaded.
            if (tBuf == null)
                return;
            // The slider value is truncated to a byte and sent only when the stored value differs,
            // so moving from 3.2 to 3.9 sends nothing while moving to 4.0 sends once.
            if (tBuf.EqTrebf != (byte)sliderTreblfCtl.Value)
            {
                tBuf.EqTrebf = (byte)sliderTreblfCtl.Value;
                CommFunction.SendEqtCfgCmd(tBuf, tBuf.EqtIpAdr, (int)tBuf.EqtPort, 0x10);
            }

        }

        /// <summary>
        /// 终端指定高音设置
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void sliderTreblCtl_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (tBuf == null)
                return;
            // The terminal treble is signed, so negative slider values are kept; the cast
            // truncates toward zero, so -2.7 is stored as -2.
            if (tBuf.internetMic.Treb_vol != (sbyte)sliderTreblCtl.Value)
            {
                tBuf.internetMic.Treb_vol = (sbyte)sliderTreblCtl.Value;
                CommFunction.SendEqtCfgCmd(tBuf, tBuf.EqtIpAdr, (int)tBuf.EqtPort, 0x10);
            }
                
        }
        /// <summary>
        /// 全域低音设置
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void sliderBassfCtl_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (tBuf == null)
                return;
            // Same change test as the global treble: the stored value is updated and sent only
            // when the truncated byte differs.
            if (tBuf.EqBassf != (byte)sliderBassfCtl.Value)
            {
                tBuf.EqBassf = (byte)sliderBassfCtl.Value;
                CommFunction.SendEqtCfgCmd(tBuf, tBuf.EqtIpAdr, (int)tBuf.EqtPort, 0x10);
            }
        }
        /// <summary>
        /// 终端指定低音设置
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void sliderBassCtl_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (tBuf == null)
                return;
            // Terminal bass is stored as an unsigned byte, unlike the signed terminal treble.
            if (tBuf.internetMic.Bass_vol !=(byte)sliderBassCtl.Value)
            {
                tBuf.internetMic.Bass_vol = (byte)sliderBassCtl.Value;
                CommFunction.SendEqtCfgCmd(tBuf, tBuf.EqtIpAdr, (int)tBuf.EqtPort, 0x10);
            }
        }

        /// <summary>
        /// 监听音量设置
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void sliderIntercomMonitorVolCtl_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (tBuf == null)
                return;
            // The monitor volume goes out through SendSpeicyEqtCtlCmd with code 0x01 rather than
            // through the config command the other sliders use.
            if (tBuf.EqtVolume != (byte)sliderIntercomMonitorVolCtl.Value)
            {
                tBuf.EqtVolume = (byte)sliderIntercomMonitorVolCtl.Value;
                CommFunction.SendSpeicyEqtCtlCmd(tBuf, 1, null, 0x01);
            }
            
            
        }

        /// <summary>
        /// Call or paging microphone volume, changed and sent only when the truncated byte value
        /// differs from internetMic.CallOrPagingMicVolume.
        /// </summary>
        private void sliderIntercomPCVolCtl_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (tBuf == null)
                return;
            if (tBuf.internetMic.CallOrPagingMicVolume != (byte)sliderIntercomPCVolCtl.Value)
            {
                tBuf.internetMic.CallOrPagingMicVolume = (byte)sliderIntercomPCVolCtl.Value;
                CommFunction.SendEqtCfgCmd(tBuf, tBuf.EqtIpAdr, (int)tBuf.EqtPort, 0x10);
            }        
        }
        /// <summary>
        /// 喊话音量设置
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void sliderIntercomSpVolCtl_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (tBuf == null)
                return;
            // Speaker volume for calls, sent with config code 0x10 when its byte value changes.
            if (tBuf.internetMic.CallSpVolume != (byte)sliderIntercomSpVolCtl.Value)
            {
                tBuf.internetMic.CallSpVolume = (byte)sliderIntercomSpVolCtl.Value;
                CommFunction.SendEqtCfgCmd(tBuf, tBuf.EqtIpAdr, (int)tBuf.EqtPort, 0x10);
            }    //0~10
            
        }

        /// <summary>
        /// //功能键设置
        /// </summary>
        #region function key

        private void SearchCureSelFnkey()
        {
            // Sets curSelFunctionKeyIndex to the first selected tree item. If none is selected, it
            // selects the first item and uses index 0; with no keys the index becomes -1. A byte
            // counter is enough because there are at most four keys.
            if (fukey.Count > 0)
            {
                for (byte i = 0; i < fukey.Count; i++)
                {
                    if (fukey[i].IsSelected)
                    {
                        curSelFunctionKeyIndex = i;
                        return;

                    }
                }

                if (fukey[0].IsSelected == false)
                {
                    fukey[0].IsSelected = true;
                    curSelFunctionKeyIndex = 0; //默认设置第一个
                }
            }
            else
            {
                curSelFunctionKeyIndex = -1;
            }

        }
        /// <summary>
        /// Enables or disables the priority, volume, type and play mode editors together.
        /// </summary>
        private void UiControlCtl(bool enableflag)
        {
            tboxFkPriCtl.IsEnabled = enableflag;
            tboxFkVolCtl.IsEnabled = enableflag;
            cboxFkTypeCtl.IsEnabled = enableflag;
            cboxFkPlayModeCtl.IsEnabled = enableflag;
        }
        /// <summary>
        /// Shows the list pair that matches the key type. Type 0 shows the SD tune index and output
        /// ID lists, type 4 shows the tune file and output terminal lists, and types 1 to 3 show
        /// the SD list disabled and the ID list enabled. Index -1 disables the editors and shows
        /// the SD/ID pair disabled. Types above 4 enable the editors but leave list visibility
        /// unchanged.
        /// </summary>
        private void BassFkeyTypeSelSetList(int index)
        {
           

            if (index != -1)
            {
                
                UiControlCtl(true);
                if (tBuf.internetMic.fnKey[index].FnType == 0)//音乐

                {
                    ltviewFnkeySdTuneListCtl.Visibility = Visibility.Visible;
                    ltviewFnkeySdTuneListCtl.IsEnabled = true;
                    ltviewFnkeyOutTICtl.Visibility = Visibility.Visible;
                    ltviewFnkeyOutTICtl.IsEnabled = true;
                    ltviewFnkeySongListCtl.Visibility = Visibility.Hidden;
                    ltviewFnkeyOutTerminalCtl.Visibility = Visibility.Hidden;
                    
                }

                else if (tBuf.internetMic.fnKey[index].FnType == 4)//组播
                {
                    ltviewFnkeySdTuneListCtl.Visibility = Visibility.Hidden;
                    ltviewFnkeyOutTICtl.Visibility = Visibility.Hidden;
                    ltviewFnkeySongListCtl.Visibility = Visibility.Visible;                         
                    ltviewFnkeySongListCtl.IsEnabled = true;
                    ltviewFnkeyOutTerminalCtl.Visibility = Visibility.Visible;                         
                    ltviewFnkeyOutTerminalCtl.IsEnabled = true;
                }
                else if (tBuf.internetMic.fnKey[index].FnType > 0 && tBuf.internetMic.fnKey[index].FnType < 4)
                {
                    ltviewFnkeySdTuneListCtl.Visibility = Visibility.Visible;
                    ltviewFnkeySdTuneListCtl.IsEnabled = false;
                    ltviewFnkeyOutTICtl.Visibility = Visibility.Visible;
                    ltviewFnkeyOutTICtl.IsEnabled = true;
                    ltviewFnkeySongListCtl.Visibility = Visibility.Hidden;
                    ltviewFnkeyOutTerminalCtl.Visibility = Visibility.Hidden;

                    // Types 1 to 3 lock the play mode, which UiControlCtl(true) had just enabled.
                    cboxFkPlayModeCtl.IsEnabled = false;
                }
            }
            else
            {
                UiControlCtl(false);
                   ltviewFnkeySdTuneListCtl.IsEnabled = false;
                   ltviewFnkeyOutTICtl.IsEnabled = false;

                   ltviewFnkeySdTuneListCtl.Visibility = Visibility.Visible;
                   ltviewFnkeyOutTICtl.Visibility = Visibility.Visible;
                   ltviewFnkeySongListCtl.Visibility = Visibility.Hidden;
                   ltviewFnkeyOutTerminalCtl.Visibility = Visibility.Hidden;
             }
        }
        /// <summary>
        /// 功能键序号改变，同步设置UI
        /// </summary>
        /// <param name="index"></param>
        private void BassBufferStateUpUI(int index)
        {
            // Binds the six editors to the key at index, or unbinds them for -1, then sets list
            // visibility. The multicast address and port editors are enabled only for type 4. This
            // method does not rebind the four lists; BassSelectionFuKeySetUI does that.
            if (index != -1)
            {
                cboxFkTypeCtl.DataContext = tBuf.internetMic.fnKey[index];
                cboxFkPlayModeCtl.DataContext = tBuf.internetMic.fnKey[index];
                tboxFkMulAdrCtl.DataContext = tBuf.internetMic.fnKey[index];
                tboxFkMulPortCtl.DataContext = tBuf.internetMic.fnKey[index];
                tboxFkPriCtl.DataContext = tBuf.internetMic.fnKey[index];
                tboxFkVolCtl.DataContext = tBuf.internetMic.fnKey[index];

                bool editflag = tBuf.internetMic.fnKey[index].FnType == 4 ? true : false;
                tboxFkMulAdrCtl.IsEnabled = editflag;
                tboxFkMulPortCtl.IsEnabled = editflag;
            }
            else
            {
                cboxFkTypeCtl.DataContext = null;
                cboxFkPlayModeCtl.DataContext = null;
                tboxFkMulAdrCtl.DataContext = null;
                tboxFkMulPortCtl.DataContext = null;
                tboxFkPriCtl.DataContext = null;
                tboxFkVolCtl.DataContext = null;
            }
            BassFkeyTypeSelSetList(index);
            if (index != -1)
            {
                // Priority is locked when the type combo is at index 3. This runs after
                // BassFkeyTypeSelSetList, which had re-enabled the priority box.
                if (cboxFkTypeCtl.SelectedIndex == 3)
                    tboxFkPriCtl.IsEnabled = false;
                else
                    tboxFkPriCtl.IsEnabled = true;
            }

        }


        /// <summary>
        /// 弹出菜单操作处理
        /// </summary>
        private void TuneOrTuneIndexPopUpMenuEnableCtl()
        {
             // Enables remove and empty for the SD tune index list and the tune file list
             // according to whether each one has entries. Every call also marks the function keys
             // as modified, so the list edit handlers rely on it to raise fkMfdFlag.
             if ( curSelFunctionKeyIndex != -1)
             {
                 bool flag = tBuf.internetMic.fnKey[curSelFunctionKeyIndex].TuneIndexList.Count > 0 ? true : false;
                 pmentAudioTuneRemoveCtl.IsEnabled = flag;
                 pmentAudioTuneEmptyCtl.IsEnabled = flag;
                 flag = tBuf.internetMic.fnKey[curSelFunctionKeyIndex].TuneList.Count > 0 ? true : false;
                 pmentAudioFileRemoveCtl.IsEnabled = flag;
                 pmentAudioFileEmptyCtl.IsEnabled = flag;
             }
             else
             {
                 pmentAudioTuneRemoveCtl.IsEnabled = false;
                 pmentAudioTuneEmptyCtl.IsEnabled = false;
                 pmentAudioFileRemoveCtl.IsEnabled = false;
                 pmentAudioFileEmptyCtl.IsEnabled = false;
             }
             fkMfdFlag = true;
        }

        /// <summary>
        /// Same enabling for the output ID list and the output terminal list of the selected key;
        /// it also sets fkMfdFlag.
        /// </summary>
        private void TerminalOrEqtIdPopUpMenuEnableCtl()
        {
            if ( curSelFunctionKeyIndex != -1)
            {
                bool flag = tBuf.internetMic.fnKey[curSelFunctionKeyIndex].EqtIdList.Count > 0 ? true : false;
                pmentFnkeyDelOutputTICtl.IsEnabled = flag;
                pmentFnkeyEmptyICtl.IsEnabled = flag;
                flag = tBuf.internetMic.fnKey[curSelFunctionKeyIndex].OutTerminalList.Count > 0 ? true : false;
                pmentFnkeyDelOutputTCtl.IsEnabled = flag;
                pmentFnkeyEmptyCtl.IsEnabled = flag;
            }
            else
            {
                pmentFnkeyDelOutputTICtl.IsEnabled = false;
                pmentFnkeyEmptyICtl.IsEnabled = false;
                pmentFnkeyDelOutputTCtl.IsEnabled = false;
                pmentFnkeyEmptyCtl.IsEnabled = false;
            }
            fkMfdFlag = true;
        }
        
        /// <summary>
        /// 获取新的名字，完成标志位
        /// </summary>
        /// <param name="newName"></param>
        private void GetNewName(object newName)
        {
            // Handles a name from the rename dialog. The tree header is rebuilt as a 16-pixel icon
            // plus a label showing at most 12 characters, while FnName keeps the full text; a
            // 15-character name shows its first 12. A name equal to the stored one changes neither
            // FnName nor fkMfdFlag.
            TreeViewItem tvi = tvIntercomFnkeyCtl.SelectedItem as TreeViewItem;
            tvi.Header = null;
            StackPanel sp = new StackPanel();
            sp.Orientation = Orientation.Horizontal;
            Image im = new Image();
            im.Height = 16;
            im.Source = new BitmapImage(new Uri(SelmeTro.Properties.Settings.Default.strFukey, UriKind.Relative));
            Label lb = new Label();
            string str = newName as string;
            if (str == tBuf.internetMic.fnKey[curSelFunctionKeyIndex].FnName)
                return;
            if (str.Length <= 12)
                lb.Content = str;
            else
                lb.Content = str.Substring(0, 12);
            sp.Children.Add(im);
            sp.Children.Add(lb);
            tvi.Header = sp;
            tBuf.internetMic.fnKey[curSelFunctionKeyIndex].FnName = str;
            fkMfdFlag = true;
        }

        private void RenameProcess()
        {
            // The selection is looked up again first, because GetNewName writes to the key at
            // curSelFunctionKeyIndex.
            SearchCureSelFnkey();
            if (curSelFunctionKeyIndex == -1)
                return;
            // The dialog opens with the current name and runs modally; its ReNameHandlerMsg
            // delivers the new name to GetNewName.
            RenameObj obj = new RenameObj(tBuf.internetMic.fnKey[curSelFunctionKeyIndex].FnName);
            obj.ReNameHandlerMsg += (para, ev) => GetNewName(para);
            obj.ShowDialog();
            obj.ReNameHandlerMsg -= (para, ev) => GetNewName(para);
        }
        private void tvIntercomFnkeyCtl_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            RenameProcess();
        }


        private void pmentFnkeyRenameCtl_Click(object sender, RoutedEventArgs e)
        {
            RenameProcess();
        }
        private void InitNewFunctionKeyParameter(string name)
        {
            // A new key starts enabled, type 0, play mode 0, volume 64 and priority 2, and gets
            // its multicast address and port from the last existing key.
            CSystCfgFn tem = new CSystCfgFn();
            tem.FnEnableState = 1;
            tem.FnName = name;
            tem.FnType = 0;

            tem.FnPlayMode = 0;
            tem.FnVol = 64;
            tem.FnPri = 2;
            if (tBuf.internetMic.fnKey.Count > 0)
            {
                // Reuses the last key's group address, with its port plus 2, e.g. 1005 becomes
                // 1007. A result below 1000 falls back to 1000 + key count + EqtNum; with 2 keys,
                // EqtNum 12 and a last port of 0 this gives 1014.
                tem.FnGIp = tBuf.internetMic.fnKey[tBuf.internetMic.fnKey.Count - 1].FnGIp;
                tem.FnGPort = tBuf.internetMic.fnKey[tBuf.internetMic.fnKey.Count - 1].FnGPort + 2;
                if (tem.FnGPort < 1000)
                    tem.FnGPort = 1000 + tBuf.internetMic.fnKey.Count + tBuf.EqtNum;
            }
            else
            {
                // With no keys, a fixed group address is built from four octets and the port is
                // 1000 + EqtNum, e.g. 1012 for terminal 12. The count is read before Add, so it is
                // 0 here.
                tem.FnGIp = IPAddress.Parse(224.ToString() + "." + 0.ToString() + "." + 8.ToString() + "." + 27.ToString());
                tem.FnGPort = 1000 + tBuf.internetMic.fnKey.Count + tBuf.EqtNum; //数值顺序 使用终端号码+功能键号码
            }
            tBuf.internetMic.fnKey.Add(tem);
        }
        private void FnkeyPMenuCtl(bool edflag)
        {
            // Rename, remove-one and remove-all depend on whether any key exists.
            pmentRemovSpecifyFnkeyCtl.IsEnabled = edflag;
            pmentFnkeyRenameCtl.IsEnabled = edflag;
            pmentRemovAllFnkeyCtl.IsEnabled = edflag;
        }
        private void pmentAddFnkeyCtl_Click(object sender, RoutedEventArgs e)
        {
            // At most four keys. The default name is the localized prefix plus the new position,
            // e.g. "…3" for the third key. The tree item and the stored key are appended together
            // to keep the indices aligned.
            if (fukey.Count < 4)
            {
                string name = (TryFindResource("intercommic_fn_name_cfg") as string) + string.Format("{0}",(fukey.Count+1));
                TreeViewItem treeItem = CommFunction.GetTreeView(name,
                                               Properties.Settings.Default.strFukey, PSubActiveEnum.TITLE_ITEMS, eDisplayImageSize.IMAGE_SIZE_16);
                tvIntercomFnkeyCtl.Items.Add(treeItem);
                fukey.Add(treeItem);
                InitNewFunctionKeyParameter(name);
                // Selecting the new item and then searching the selection makes it current, and
                // BassSelectionFuKeySetUI rebinds all lists and editors to it.
                treeItem.IsSelected = true;
                fkMfdFlag = true;
                SearchCureSelFnkey();
                BassSelectionFuKeySetUI(curSelFunctionKeyIndex);
                if (tBuf.internetMic.fnKey.Count == 1)
                    ltviewFnkeyOutTICtl.ItemsSource = tBuf.internetMic.fnKey[curSelFunctionKeyIndex].EqtIdList;
                
            }
            // Add is disabled once the fourth key exists; the other menus are enabled because at
            // least one key now exists.
            if (fukey.Count == 4)
                pmentAddFnkeyCtl.IsEnabled = false;
            FnkeyPMenuCtl(true);
        }
        private void pmentRemovSpecifyFnkeyCtl_Click(object sender, RoutedEventArgs e)
        {
            // Removes the selected key from the tree, from fnKey and from fukey at the same index
            // so the three stay aligned.
            if (fukey.Count > 0)
            {
                int pos = 0;
                SearchCureSelFnkey();
                pos = curSelFunctionKeyIndex;
                tvIntercomFnkeyCtl.Items.RemoveAt(pos);
                tBuf.internetMic.fnKey.RemoveAt(pos);
                fukey.RemoveAt(curSelFunctionKeyIndex);
                // The index is set to -1 before the last item is selected, so the
                // SelectedItemChanged handler sees a change and rebinds to the new selection.
                curSelFunctionKeyIndex = -1;
                if (fukey.Count > 0)
                    fukey[fukey.Count-1].IsSelected = true;//添加末尾显示为选中模式
                else
                {
                    // When the last key is removed, the lists and editors are unbound explicitly,
                    // because no selection event will do it.
                    curSelFunctionKeyIndex = -1;
                    FnkeyPMenuCtl(false);
                    BassSelectionFuKeySetUI(curSelFunctionKeyIndex);
                }
                // After a removal there are fewer than four keys, so add is enabled again.
                pmentAddFnkeyCtl.IsEnabled = true;
                fkMfdFlag = true;
            }
        }
        private void BassSelectionFuKeySetUI(int index)
        {
            // Binds the four lists and six editors to the key at index, or clears them all for -1,
            // then sets list visibility by type. Unlike BassBufferStateUpUI, it does not change
            // the multicast address and port enabling.
            if (index == -1)//没有选择  设置为空
            {
                cboxFkTypeCtl.DataContext = null;
                cboxFkPlayModeCtl.DataContext = null;
                ltviewFnkeySdTuneListCtl.ItemsSource = null;
                ltviewFnkeySongListCtl.ItemsSource = null;
                ltviewFnkeyOutTICtl.ItemsSource = null;
                ltviewFnkeyOutTerminalCtl.ItemsSource = null;

                tboxFkMulAdrCtl.DataContext = null;
                tboxFkMulPortCtl.DataContext = null;
                tboxFkPriCtl.DataContext = null;
                tboxFkVolCtl.DataContext = null;
            }
            else
            {                
                ltviewFnkeySdTuneListCtl.ItemsSource = tBuf.internetMic.fnKey[index].TuneIndexList;
                ltviewFnkeySongListCtl.ItemsSource = tBuf.internetMic.fnKey[index].TuneList;
                ltviewFnkeyOutTICtl.ItemsSource = tBuf.internetMic.fnKey[index].EqtIdList;
                ltviewFnkeyOutTerminalCtl.ItemsSource = tBuf.internetMic.fnKey[index].OutTerminalList;


                cboxFkTypeCtl.DataContext = tBuf.internetMic.fnKey[index];
                cboxFkPlayModeCtl.DataContext = tBuf.internetMic.fnKey[index];
                tboxFkMulAdrCtl.DataContext = tBuf.internetMic.fnKey[index];
                tboxFkMulPortCtl.DataContext = tBuf.internetMic.fnKey[index];
                tboxFkPriCtl.DataContext = tBuf.internetMic.fnKey[index];
                tboxFkVolCtl.DataContext = tBuf.internetMic.fnKey[index];
            }
            BassFkeyTypeSelSetList(index);

        }
        private void pmentRemovAllFnkeyCtl_Click(object sender, RoutedEventArgs e)
        {
            int pos = 0;
            // pos stays 0, so each pass removes the head of all three collections until fukey is
            // empty.
            while (pos < fukey.Count)
            {
                tvIntercomFnkeyCtl.Items.RemoveAt(pos);
                tBuf.internetMic.fnKey.RemoveAt(pos);
                fukey.RemoveAt(pos);
            }
            // With no keys left, the menus are reset, add is enabled, the selection is -1 and
            // every list and editor is unbound.
            FnkeyPMenuCtl(false);
            pmentAddFnkeyCtl.IsEnabled = true;
            curSelFunctionKeyIndex = -1;
            fkMfdFlag = true;
            BassSelectionFuKeySetUI(curSelFunctionKeyIndex);

        }


        private void tvIntercomFnkeyCtl_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // Selection events that arrive before a terminal is loaded are ignored.
            if (tBuf == null)
                return;
            for (int i = 0; i < fukey.Count; i++)
            {
                if (fukey[i].IsSelected)
                {
                    // Rebinds only when the selected index actually changes, so selecting the
                    // current key again does nothing; the output menus are then refreshed for the
                    // new key.
                    if (curSelFunctionKeyIndex != i)
                    {
                        curSelFunctionKeyIndex = i;
                        BassSelectionFuKeySetUI(curSelFunctionKeyIndex);

                        TerminalOrEqtIdPopUpMenuEnableCtl();
                        break;
                    }
                }
            }

        }
        private void cboxFkTypeCtl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Writes the combo index as FnType only when it differs, so a DataContext swap that
            // sets the same value does not mark the keys as modified. BassBufferStateUpUI then
            // relocks or unlocks the multicast, priority and list controls for the new type.
            if (curSelFunctionKeyIndex != -1 && tBuf.internetMic.fnKey[curSelFunctionKeyIndex].FnType != (byte)cboxFkTypeCtl.SelectedIndex)
            {
                tBuf.internetMic.fnKey[curSelFunctionKeyIndex].FnType = (byte)cboxFkTypeCtl.SelectedIndex;
                fkMfdFlag = true;
                BassBufferStateUpUI(curSelFunctionKeyIndex);
            }
        }
        private void cboxFkPlayModeCtl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Play mode is stored as the combo index, with the same change test as the type.
            if (curSelFunctionKeyIndex != -1 && tBuf.internetMic.fnKey[curSelFunctionKeyIndex].FnPlayMode != (byte)cboxFkPlayModeCtl.SelectedIndex)
            {
                tBuf.internetMic.fnKey[curSelFunctionKeyIndex].FnPlayMode = (byte)cboxFkPlayModeCtl.SelectedIndex;
                fkMfdFlag = true;
            }
        }
        /// <summary>
        /// 带显示SD卡音频回调地址
        /// </summary>
        /// <param name="lv"></param>
        private void UserSelMusicCallBack(ListView lv)
        {
            // Receives the SD files chosen in the selection dialog and adds them to the function
            // key list or to trigger 0's list, depending on trgGetSdTuneCall.
            bool flag = false;
            if (trgGetSdTuneCall == false)
            {
                foreach (CSdFilesInfo info in lv.SelectedItems)
                {
                    flag = true;
                    for (int i = 0; i < tBuf.internetMic.fnKey[curSelFunctionKeyIndex].TuneIndexList.Count; i++)
                    {
                        // A file whose name is already in the list is skipped, so picking it twice
                        // adds only one entry.
                        if (tBuf.internetMic.fnKey[curSelFunctionKeyIndex].TuneIndexList[i].FileName == info.SdFilesName)//判断文件名 能否进行排重处理
                        {
                            flag = false;
                            break;
                        }
                    }
                    if (flag == true)
                    {
                        // The list is capped at 200 entries; reaching the cap stops the whole
                        // loop, so remaining selections are dropped.
                        if (tBuf.internetMic.fnKey[curSelFunctionKeyIndex].TuneIndexList.Count >= 200)
                            break;
                        CIntercomTuneIndex tem = new CIntercomTuneIndex(0);
                        tem.FileName = info.SdFilesName;
                        // TuneIndex is the 1-based position of the file in tBuf.sdFileMusicInfo; a
                        // file at position 4 gets 5. A file not found there keeps the value set by
                        // the constructor.
                        for (int i = 0; i < tBuf.sdFileMusicInfo.Count; i++)
                        {
                            if (tBuf.sdFileMusicInfo[i].SdFilesName == info.SdFilesName)
                            {
                                tem.TuneIndex = (byte)(i + 1);
                                break;
                            }
                        }
                        tBuf.internetMic.fnKey[curSelFunctionKeyIndex].TuneIndexList.Add(tem);
                        fkMfdFlag = true;
                    }
                }
                // Refreshing the menus also sets fkMfdFlag, even when every selected file was a
                // duplicate.
                TuneOrTuneIndexPopUpMenuEnableCtl();
            }
            else
            {

                foreach (CSdFilesInfo info in lv.SelectedItems)
                {
                    flag = true;
                    // Trigger branch: the same duplicate test, 200 cap and TuneIndex rule, applied
                    // to trgCfg[0].TuenIndexList.
                    for (int i = 0; i < tBuf.trgCfg[0].TuenIndexList.Count; i++)
                    {
                        if (tBuf.trgCfg[0].TuenIndexList[i].FileName == info.SdFilesName)//判断文件名 能否进行排重处理
                        {
                            flag = false;
                            break;
                        }
                    }
                    if (flag == true)
                    {
                        if (tBuf.trgCfg[0].TuenIndexList.Count >= 200)
                            break;
                        CIntercomTuneIndex tem = new CIntercomTuneIndex(0);
                        tem.FileName = info.SdFilesName;
                        for (int i = 0; i < tBuf.sdFileMusicInfo.Count; i++)
                        {
                            if (tBuf.sdFileMusicInfo[i].SdFilesName == info.SdFilesName)
                            {
                                tem.TuneIndex = (byte)(i + 1);
                                break;
                            }
                        }
                        tBuf.trgCfg[0].TuenIndexList.Add(tem);
                        trgMdfFlag = true;
                    }
                }
                TrgTuneOrTuneIndexPopUpMenuEnableCtl();
            }
        }
        private void OpenSongSelWndFormTermianl()
        {
            // When no SD file list is cached, the OK flag is cleared and a request is sent to the
            // terminal before the dialog opens.
            if (tBuf.sdFileMusicInfo.Count == 0)
            {
                tBuf.bGetSdCardMusicFilesOK = false;
                CommFunction.GetTerminalSdFielsInfoCmd(tBuf, eServerCmd.GRP_STREAM_STT);
            }
            // The dialog receives the selected key index and reports the chosen files through
            // UseSelMusicHandlerMsg while it runs modally.
            TerminalPromptSelWnd obj = new TerminalPromptSelWnd(tBuf, eServerCmd.GRP_STREAM_STT, curSelFunctionKeyIndex);
            obj.UseSelMusicHandlerMsg += UserSelMusicCallBack;                    //获取选择播放列表
            obj.ShowDialog();
            obj.UseSelMusicHandlerMsg -= UserSelMusicCallBack;                    //获取选择播放列表

        }

        private void ltviewFnkeySdTuneListCtl_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Double-clicking empty space opens the SD selector; double-clicking a row removes
            // that row. trgGetSdTuneCall is cleared first so that the selection goes to the
            // function key list.
            if ( curSelFunctionKeyIndex != -1)
            {
                if (ltviewFnkeySdTuneListCtl.SelectedIndex == -1)
                {
                    trgGetSdTuneCall = false;
                    OpenSongSelWndFormTermianl();
                }
                else //删除该单元
                {
                    tBuf.internetMic.fnKey[curSelFunctionKeyIndex].TuneIndexList.RemoveAt(ltviewFnkeySdTuneListCtl.SelectedIndex);
                    fkMfdFlag = true;
                    TuneOrTuneIndexPopUpMenuEnableCtl();
                }
            }
        }

        private void pmenuAddAudioTuneCtl_Click(object sender, RoutedEventArgs e)
        {
            // Menu add also routes the selection to the function key list.
            if (curSelFunctionKeyIndex != -1)
            {
                trgGetSdTuneCall = false;
                OpenSongSelWndFormTermianl();
            }
        }


        private void pmentAudioTuneRemoveCtl_Click(object sender, RoutedEventArgs e)
        {
            // Removes only when a row and a key are both selected.
            if (ltviewFnkeySdTuneListCtl.SelectedIndex != -1 && curSelFunctionKeyIndex != -1)
            {
                tBuf.internetMic.fnKey[curSelFunctionKeyIndex].TuneIndexList.RemoveAt(ltviewFnkeySdTuneListCtl.SelectedIndex);
                fkMfdFlag = true;
                TuneOrTuneIndexPopUpMenuEnableCtl();
            }
        }
        private void pmentAudioTuneEmptyCtl_Click(object sender, RoutedEventArgs e)
        {
            if (curSelFunctionKeyIndex == -1)
                return;
            bool flag = false;
            int i = 0;
            // i stays 0, so the head entry is removed until the list is empty; the flags change
            // only if something was removed.
            while (i < tBuf.internetMic.fnKey[curSelFunctionKeyIndex].TuneIndexList.Count)
            {
                tBuf.internetMic.fnKey[curSelFunctionKeyIndex].TuneIndexList.RemoveAt(i);
                flag = true;
            }
            if (flag == true)
            {
                fkMfdFlag = true;
                TuneOrTuneIndexPopUpMenuEnableCtl();
            }
        }

        private void ltviewFnkeySdTuneListCtl_KeyDown(object sender, KeyEventArgs e)
        {
            // The Delete key reuses the menu remove.
            if (e.Key == Key.Delete)
            {
                pmentAudioTuneRemoveCtl_Click(sender, e);
            }
        }
        
        #region 文件属性
        /// <summary>
        /// 转换歌曲属性
        /// </summary>
        /// <param name="upr"></param>
        private void ParseAudioFile(ObservableCollection<CAudioFileInfo> upr, int startpos)
        {
            // Fills metadata for tune files from startpos to the end, so callers that append pass
            // the old count and only new entries are read. For example, a list of 3 with 2
            // appended files parses indexes 3 and 4. A null name is skipped, and a folder the
            // shell cannot open gives "xx" in every field.
            for (int i = startpos; i < upr.Count; i++)
            {

                string name1 = upr[i].Name;
                string detail = string.Empty;
                Shell32.ShellClass sh = new Shell32.ShellClass();
                if(name1!=null)
                {
                    Shell32.Folder dir = sh.NameSpace(System.IO.Path.GetDirectoryName(name1));
                    if (dir == null)
                    {
                        upr[i].Size = "xx";
                        upr[i].Type = "xx";
                        upr[i].Artists = "xx";
                        upr[i].Album = "xx";
                        upr[i].TotalPlayTime = "xx";
                        upr[i].BitRate = "xx";
                        upr[i].ProtectedState = "xx";
                    }
                    else
                    {
                        // Shell detail columns are read through the Windows Shell COM objects;
                        // only columns 1, 2, 6, 14, 27, 28 and 29 are fetched, and the switch maps
                        // each one to a field.
                        Shell32.FolderItem item = dir.ParseName(System.IO.Path.GetFileName(name1));
                        for (int j = 0; j < 30; j++)
                        {
                            if (j != 1 && j != 2 && j != 6 && j != 14 && j != 27 && j != 28 && j != 29)
                                continue;
                            detail = dir.GetDetailsOf(item, j);
                            switch (j)
                            {
                                case 1:
                                    upr[i].Size = detail;
                                    break;
                                case 2:
                                    upr[i].Type = detail;
                                    break;
                                case 6:
                                    upr[i].Artists = detail;
                                    break;
                                case 14:
                                    upr[i].Album = detail;
                                    break;
                                case 27:
                                    upr[i].TotalPlayTime = detail;
                                    break;
                                case 28:
                                    upr[i].BitRate = detail;
                                    break;
                                case 29:
                                    upr[i].ProtectedState = detail;
                                    break;
                                default:
                                    break;
                            }

                        }
                    }
                }
            }
        }
        #endregion
        #region  添加的audioFile处理
        private void AddTuneFromServer()
        {
            bool flag = false;
            // Opens a multi-select dialog for mp3 and wav files and appends every chosen path to
            // the selected key's tune file list.
            var dlg = new Microsoft.Win32.OpenFileDialog();
            dlg.Filter = "audio files |*.mp3;*.wav;";
            dlg.Multiselect = true;
            if (dlg.ShowDialog() == true)
            {
                // The old count lets ParseAudioFile read only the new entries.
                int curCount = tBuf.internetMic.fnKey[curSelFunctionKeyIndex].TuneList.Count;
                foreach (string path in dlg.FileNames)
                {
                    CAudioFileInfo tem = new CAudioFileInfo();
                    tem.Name = path;
                    tBuf.internetMic.fnKey[curSelFunctionKeyIndex].TuneList.Add(tem);
                    flag = true;
                }
                if (flag == true)
                {
                    fkMfdFlag = true;
                    ParseAudioFile(tBuf.internetMic.fnKey[curSelFunctionKeyIndex].TuneList, curCount);
                }
            }
        }
        #endregion

        private void ltviewFnkeySongListCtl_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Double-clicking a row removes it and double-clicking empty space adds files; the
            // menu refresh after a removal is what sets fkMfdFlag.
            if (ltviewFnkeySongListCtl.SelectedIndex != -1)
            {
                tBuf.internetMic.fnKey[curSelFunctionKeyIndex].TuneList.RemoveAt(ltviewFnkeySongListCtl.SelectedIndex);
                TuneOrTuneIndexPopUpMenuEnableCtl();
            }
            else
            {
                AddTuneFromServer();
            }
        }

        private void pmenuAddAudioFileCtl_Click(object sender, RoutedEventArgs e)
        {
            AddTuneFromServer();
        }

        private void ltviewFnkeySongListCtl_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Delete)
            {
                // The Delete key reuses the menu remove.
                pmentAudioFileRemoveCtl_Click(sender, e);
            }
        }
        private void pmentAudioFileRemoveCtl_Click(object sender, RoutedEventArgs e)
        {
            // Removes the selected tune file; the menu refresh sets the modified flag.
            if (ltviewFnkeySongListCtl.SelectedIndex != -1)
            {
                tBuf.internetMic.fnKey[curSelFunctionKeyIndex].TuneList.RemoveAt(ltviewFnkeySongListCtl.SelectedIndex);
                TuneOrTuneIndexPopUpMenuEnableCtl();
            }
        }

        private void pmentAudioFileEmptyCtl_Click(object sender, RoutedEventArgs e)
        {
            bool flag = false;
            int i = 0;
            // i stays 0, so the head is removed until the list is empty.
            while (i < tBuf.internetMic.fnKey[curSelFunctionKeyIndex].TuneList.Count)
            {
                tBuf.internetMic.fnKey[curSelFunctionKeyIndex].TuneList.RemoveAt(i);
                flag = true;
            }
            if (flag == true)
            {
                TuneOrTuneIndexPopUpMenuEnableCtl();
            }
        }

        private void ltviewFnkeySongListCtl_Drop(object sender, DragEventArgs e)
        {
            // Only a CAudioFileInfo dragged from this list is accepted; other data is ignored.
            CAudioFileInfo oldItemData = e.Data.GetData(typeof(CAudioFileInfo)) as CAudioFileInfo; // 获取拖拽数据
            if (oldItemData == null)
            {
                return;
            }

            int oldPos = ltviewFnkeySongListCtl.Items.IndexOf(oldItemData);   //获取被拖动的数据索引

            // Nothing happens if DragOver found no row under the cursor or the row is the item's
            // own.
            if (fkItemUnderDragCursor == -1 || fkItemUnderDragCursor == oldPos)     //如果目标坐标未找到或原始坐标与目标坐标一致则退出
                return;
            else
            {

                int newPos = fkItemUnderDragCursor;
                CAudioFileInfo tiems = tBuf.internetMic.fnKey[curSelFunctionKeyIndex].TuneList[oldPos] as CAudioFileInfo;
                // Moves by remove then insert: dragging A (0) onto C (2) in [A,B,C,D] gives
                // [B,C,D] and then [B,C,A,D].
                tBuf.internetMic.fnKey[curSelFunctionKeyIndex].TuneList.RemoveAt(oldPos);
                tBuf.internetMic.fnKey[curSelFunctionKeyIndex].TuneList.Insert(newPos, tiems);
                ltviewFnkeySongListCtl.SelectedIndex = newPos;
                fkMfdFlag = true;
            }
        }

        private void ltviewFnkeySongListCtl_DragOver(object sender, DragEventArgs e)
        {
            // Resets the target each time and then searches, only for move drags, for the row
            // under the mouse; that row is selected as the drop cue.
            fkItemUnderDragCursor = -1;

            if (e.Effects == DragDropEffects.Move)
            {
                for (int i = 0; i < ltviewFnkeySongListCtl.Items.Count; ++i)
                {
                    ListBoxItem listBoxItem = CommFunction.GetListViewItem(ltviewFnkeySongListCtl, i);
                    if (listBoxItem == null)
                    {
                        continue;
                    }

                    if (CommFunction.IsMouseOverListItem(listBoxItem))     //判断对象listbox中的对象，也是ListBoxItem对象，是否处于拖拽鼠标的操作下
                    {
                        fkItemUnderDragCursor = i;
                        ltviewFnkeySongListCtl.SelectedIndex = i;
                        break;
                    }
                }
            }
        }

        private void ltviewFnkeySongListCtl_MouseMove(object sender, MouseEventArgs e)
        {
            // A drag starts only after a press inside the list, with a selected item and the left
            // button still held. DoDragDrop does not return until the drop ends, and the flag is
            // then cleared so one press starts at most one drag.
            if (fkBtnPushFlag == true)
            {
                if (ltviewFnkeySongListCtl.SelectedIndex != -1 && e.LeftButton == MouseButtonState.Pressed)         //进行按键和存在性判断
                {
                    CAudioFileInfo tem = ltviewFnkeySongListCtl.SelectedItem as CAudioFileInfo;                  //获取被拖拽的选择项，通过对象序列化传递
                    if (tem != null)
                    {
                        DragDrop.DoDragDrop(ltviewFnkeySongListCtl, tem, DragDropEffects.Move);//调用拖拽方法，第一个为源数据，第二个为被传递对象，第三个为跟随鼠标应有什么效果
                    }
                }
            }
            fkBtnPushFlag = false;
        }

        private void ltviewFnkeySongListCtl_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            fkBtnPushFlag = false;
        }

        private void ltviewFnkeySongListCtl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            fkBtnPushFlag = true;
        }

        private void ltviewFnkeySongListCtl_MouseLeave(object sender, MouseEventArgs e)
        {
            fkBtnPushFlag = false;
        }
        public void GetSpecifyTerminalCallback(ObservableCollection<CTerminalInfo> terminal)
        {
            // Called by the host with the terminals chosen after GetSystTerminalHandlerMsg;
            // callBackType picks the target list. An empty collection changes nothing.
            if (terminal.Count > 0)
             {
                 foreach (CTerminalInfo tem in terminal)
                 {
                     if ( callBackType==0)//回调类型
                     {
                         // Function key of type index 4: terminals go to OutTerminalList as full
                         // entries. A terminal already listed, or equal to this microphone, is not
                         // added; for an interzone speaker, the matched entry takes the new zone
                         // selection.
                         if (cboxFkTypeCtl.SelectedIndex == 4)
                         {
                             bool tmpflag = false;
                             if (tBuf.internetMic.fnKey[curSelFunctionKeyIndex].OutTerminalList.Count > 0)
                             {
                                 for (int i = 0; i < tBuf.internetMic.fnKey[curSelFunctionKeyIndex].OutTerminalList.Count; i++)
                                 {
                                     if (tBuf.internetMic.fnKey[curSelFunctionKeyIndex].OutTerminalList[i].tID == tem.EqtNum
                                         || tem.EqtNum == tBuf.EqtNum)
                                     {
                                         if (tem.EqtType == (byte)eUINITComponentType.IP_CTRL_SPEAKER_EQT
                                             && tem.EqtExType == (byte)eSPEAKER_EXTYPE.INTERZONE_EQT )
                                         {
                                             if (tBuf.internetMic.fnKey[curSelFunctionKeyIndex].OutTerminalList[i].ZoneSelStatuse != tem.SelZone)
                                             {
                                                 tBuf.internetMic.fnKey[curSelFunctionKeyIndex].OutTerminalList[i].ZoneSelStatuse = tem.SelZone;
                                             }
                                         }
                                         tmpflag = true;
                                         break;
                                     }
                                 }
                                 if (tmpflag == true)
                                     continue;
                             }
                             else if (tem.EqtNum == tBuf.EqtNum)
                                 continue;
                             CGrpEqtInfo tmpTerminal = new CGrpEqtInfo(tem.EqtNum, tem.EqtName,
                                                      tem.EqtIpAdr, (int)tem.EqtPort, tem.EqtType, tem.EqtType,tem.SelZone);
                             tBuf.internetMic.fnKey[curSelFunctionKeyIndex].OutTerminalList.Add(tmpTerminal);
                         }
                         else
                         {
                             // Other key types store only the terminal number and zone in
                             // EqtIdList, with the same duplicate, self and zone-update rules.
                             bool tmpflag = false;
                             if (tBuf.internetMic.fnKey[curSelFunctionKeyIndex].EqtIdList.Count > 0)
                             {
                                 for (int i = 0; i < tBuf.internetMic.fnKey[curSelFunctionKeyIndex].EqtIdList.Count; i++)
                                 {
                                     if (tBuf.internetMic.fnKey[curSelFunctionKeyIndex].EqtIdList[i].EqtIndex == tem.EqtNum
                                         || tem.EqtNum == tBuf.EqtNum)
                                     {
                                         if (tem.EqtType == (byte)eUINITComponentType.IP_CTRL_SPEAKER_EQT
                                             && tem.EqtExType == (byte)eSPEAKER_EXTYPE.INTERZONE_EQT)
                                         {
                                             if (tBuf.internetMic.fnKey[curSelFunctionKeyIndex].EqtIdList[i].EqtOutZoneStatuse != tem.SelZone)
                                             {
                                                 tBuf.internetMic.fnKey[curSelFunctionKeyIndex].EqtIdList[i].EqtOutZoneStatuse = tem.SelZone;
                                             }
                                         }
                                         tmpflag = true;
                                         break;
                                     }
                                 }
                                 if (tmpflag == true)
                                     continue;
                             }
                             else if (tem.EqtNum == tBuf.EqtNum)
                                 continue;
                             // For type index 3 a terminal is added only while the list has at
                             // most one entry, so it ends with at most two. Other types add while
                             // the count is at most 200.
                             if (cboxFkTypeCtl.SelectedIndex == 3)
                             {
                                 if (tBuf.internetMic.fnKey[curSelFunctionKeyIndex].EqtIdList.Count > 1)
                                     continue;
                             }
                             else if (tBuf.internetMic.fnKey[curSelFunctionKeyIndex].EqtIdList.Count > 200)
                                 continue;
                             
                             CEqtIndex tmpTerminal = new CEqtIndex((ushort)tem.EqtNum,tem.SelZone);
                             tBuf.internetMic.fnKey[curSelFunctionKeyIndex].EqtIdList.Add(tmpTerminal);
                         }
                     }
                     else if (callBackType == 1)// group
                     {

                         // Group target: duplicates and this microphone are skipped and interzone
                         // zone selection is updated as above. The group accepts entries while it
                         // has at most 200, and never takes the five excluded device types.
                         bool tmpflag = false;
                         if (tBuf.internetMic.micGrp[curSelGrpIndex].GrpEqtIdList.Count > 0)
                         {
                             for (int i = 0; i < tBuf.internetMic.micGrp[curSelGrpIndex].GrpEqtIdList.Count; i++)
                             {
                                 if (tBuf.internetMic.micGrp[curSelGrpIndex].GrpEqtIdList[i].EqtIndex == (ushort)tem.EqtNum
                                     ||tem.EqtNum==tBuf.EqtNum)
                                 {
                                     if (tem.EqtType == (byte)eUINITComponentType.IP_CTRL_SPEAKER_EQT
                                         && tem.EqtExType == (byte)eSPEAKER_EXTYPE.INTERZONE_EQT)
                                     {
                                         if (tBuf.internetMic.micGrp[curSelGrpIndex].GrpEqtIdList[i].EqtOutZoneStatuse != tem.SelZone)
                                         {
                                             tBuf.internetMic.micGrp[curSelGrpIndex].GrpEqtIdList[i].EqtOutZoneStatuse = tem.SelZone;
                                         }
                                     }
                                     tmpflag = true;
                                     break;
                                 }
                             }
                         }
                         else if (tem.EqtNum == tBuf.EqtNum)
                             tmpflag = true;
                         if (tmpflag == false && tBuf.internetMic.micGrp[curSelGrpIndex].GrpEqtIdList.Count <= 200
                             && tem.EqtType != (byte)eUINITComponentType.IP_CTRL_IRIS_BASS
                             && tem.EqtType != (byte)eUINITComponentType.IP_CTRL_PC_EQT
                             && tem.EqtType != (byte)eUINITComponentType.IP_CTRL_AMPLIFIER_EQT
                             && tem.EqtType != (byte)eUINITComponentType.IP_CTRL_BROADCAST_CONSOLE_EQT
                             && tem.EqtType != (byte)eUINITComponentType.IP_CTRL_NETWORK_QT)
                         {
                             CEqtIndex tmpTerminal = new CEqtIndex((ushort)tem.EqtNum,tem.SelZone);
                             tBuf.internetMic.micGrp[curSelGrpIndex].GrpEqtIdList.Add(tmpTerminal);
                         }
                     }
                     else if ( callBackType==2)
                     {
                         bool tmpflag = false;
                         // Trigger target with message type index 1: terminals go to
                         // OutTerminalList as full entries and set trgTerminalMfdFlag. This branch
                         // checks duplicates by number only.
                         if (cbocTrgMsgCtl.SelectedIndex == 1)
                         {
                             for (int i = 0; i < tBuf.trgCfg[0].OutTerminalList.Count; i++)
                             {
                                 if (tBuf.trgCfg[0].OutTerminalList[i].tID == (ushort)tem.EqtNum)
                                 {
                                     if (tem.EqtType == (byte)eUINITComponentType.IP_CTRL_SPEAKER_EQT
                                         && tem.EqtExType == (byte)eSPEAKER_EXTYPE.INTERZONE_EQT)
                                     {
                                         if (tBuf.trgCfg[0].OutTerminalList[i].ZoneSelStatuse != tem.SelZone)
                                         {
                                             tBuf.trgCfg[0].OutTerminalList[i].ZoneSelStatuse = tem.SelZone;
                                             trgTerminalMfdFlag = true;
                                         }
                                     }
                                     tmpflag = true;
                                     break;
                                 }
                             }
                             if (tmpflag == false && tBuf.trgCfg[0].OutTerminalList.Count <= 200)
                             {
                                 CGrpEqtInfo tmpTerminal = new CGrpEqtInfo(tem.EqtNum, tem.EqtName,
                                                         tem.EqtIpAdr, (int)tem.EqtPort, tem.EqtType, tem.EqtType,tem.SelZone);
                                 tBuf.trgCfg[0].OutTerminalList.Add(tmpTerminal);
                                 trgTerminalMfdFlag = true;
                             }
                         }
                         else
                         {
                             // Other trigger message types: numbers go to EqtIdList with the self
                             // and duplicate checks, and set trgMdfFlag.
                             if (tBuf.trgCfg[0].EqtIdList.Count > 0)
                             {
                                 for (int i = 0; i < tBuf.trgCfg[0].EqtIdList.Count; i++)
                                 {
                                     if (tBuf.trgCfg[0].EqtIdList[i].EqtIndex == (ushort)tem.EqtNum
                                         ||tem.EqtNum==tBuf.EqtNum)
                                     {
                                         if (tem.EqtType == (byte)eUINITComponentType.IP_CTRL_SPEAKER_EQT
                                            && tem.EqtExType == (byte)eSPEAKER_EXTYPE.INTERZONE_EQT)
                                         {
                                             if (tBuf.trgCfg[0].EqtIdList[i].EqtOutZoneStatuse != tem.SelZone)
                                             {
                                                 tBuf.trgCfg[0].EqtIdList[i].EqtOutZoneStatuse = tem.SelZone;
                                                 trgMdfFlag = true;
                                             }
                                         }
                                         tmpflag = true;
                                         break;
                                     }
                                 }
                             }
                             else if (tem.EqtNum == tBuf.EqtNum)
                                 tmpflag = true;
                             if (tmpflag == false && tBuf.trgCfg[0].EqtIdList.Count <= 200)
                             {
                                 CEqtIndex tmpTerminal = new CEqtIndex((ushort)tem.EqtNum,tem.SelZone);
                                 tBuf.trgCfg[0].EqtIdList.Add(tmpTerminal);
                                 trgMdfFlag = true;
                             }
                         }
                     }
                     else if (callBackType == 3)
                     {
                         // Manager target: a number already present, this microphone or a full
                         // list (more than 200) is skipped; new entries get zone value 1 and raise
                         // mdfManegerQtFlag.
                         bool tmpflag = false;
                         for (int i = 0; i < tBuf.internetMic.micTmnMager.tmnMager.Count; i++)
                         {
                             if (tBuf.internetMic.micTmnMager.tmnMager[i].EqtIndex == (ushort)tem.EqtNum)
                             {
                                 tmpflag = true;
                                 break;
                             }
                         }
                         if (tmpflag == false && tem.EqtNum != tBuf.EqtNum && tBuf.internetMic.micTmnMager.tmnMager.Count <= 200)
                         {
                             CEqtIndex tmpTerminal = new CEqtIndex((ushort)tem.EqtNum, 1);
                             tBuf.internetMic.micTmnMager.tmnMager.Add(tmpTerminal);
                             mdfManegerQtFlag = true;
                         }
                     }
                 }
                 // The target's menus or count label are refreshed once, after all terminals are
                 // processed.
                 if (callBackType == 0)
                 {
                     TerminalOrEqtIdPopUpMenuEnableCtl();
                 }
                 else if ( callBackType==1)
                 {
                     GrpQTPopUpMenuEnableCtl();
                 }
                 else if ( callBackType==2)
                 {
                     TrgTerminalOrEqtIndexPopUpMenuEnableCtl();
                 }
                 else if ( callBackType==3)
                 {
                     UpMicTmnMagerUI();
                 }
             }
        }
        #region terminalOrEqid 引用
        
        private void GrpEqtIdPopMenuUICtl()
        {
            // Enables group ID remove and empty when the current group has entries; unlike
            // GrpQTPopUpMenuEnableCtl, it leaves grpMdfFlag alone.
            if (curSelGrpIndex != -1)
            {
                bool flag = tBuf.internetMic.micGrp[curSelGrpIndex].GrpEqtIdList.Count > 0 ? true : false;
                pmentMicGrpDelOutputTICtl.IsEnabled = flag;
                pmentMicGrpEmptyICtl.IsEnabled = flag;
            }
            else
            {
                pmentMicGrpDelOutputTICtl.IsEnabled = false;
                pmentMicGrpEmptyICtl.IsEnabled = false;
            }
        }
        private void GrpQTPopUpMenuEnableCtl()
        {
            // Same enabling as GrpEqtIdPopMenuUICtl, but it also marks the groups as modified,
            // which is how terminals added by the callback count as a change.
            if (curSelGrpIndex != -1)
            {
                bool flag = tBuf.internetMic.micGrp[curSelGrpIndex].GrpEqtIdList.Count > 0 ? true : false;
                pmentMicGrpDelOutputTICtl.IsEnabled = flag;
                pmentMicGrpEmptyICtl.IsEnabled = flag;
                grpMdfFlag = true;
            }
            else
            {
                pmentMicGrpDelOutputTICtl.IsEnabled = false;
                pmentMicGrpEmptyICtl.IsEnabled = false;
            }
        }
        private void ltviewFnkeyOutTICtl_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Empty space asks the host for terminals, with the key destination as target; a row
            // is removed instead.
            if (ltviewFnkeyOutTICtl.SelectedIndex == -1)
            {
                callBackType = 0;
                pmenuFnkeyAddOutputTICtl_Click( sender, null);
            }
            else
            {
                tBuf.internetMic.fnKey[curSelFunctionKeyIndex].EqtIdList.RemoveAt(ltviewFnkeyOutTICtl.SelectedIndex);
                TerminalOrEqtIdPopUpMenuEnableCtl();
            }
        }
        private void ltviewFnkeyOutTICtl_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Delete)
            {
                // After a removal, the last remaining row is selected, so repeated Delete presses
                // keep removing from the end.
                pmentFnkeyDelOutputTICtl_Click(sender, e);
                if (tBuf.internetMic.fnKey[curSelFunctionKeyIndex].EqtIdList.Count > 0)
                    ltviewFnkeyOutTICtl.SelectedIndex = tBuf.internetMic.fnKey[curSelFunctionKeyIndex].EqtIdList.Count - 1;
            }
        }

        private void pmenuFnkeyAddOutputTICtl_Click(object sender, RoutedEventArgs e)
        {
            // The request sets device type 9 and turns the filter on only for key type index 3;
            // the host decides what these select. Without a subscriber, nothing happens.
            if (GetSystTerminalHandlerMsg != null)
            {
                callBackType = 0;
                CIntercomDestEqtPar tem = new CIntercomDestEqtPar();
                tem.eqt_type = 9;
                tem.enableFilter = cboxFkTypeCtl.SelectedIndex == 3 ? true : false;
                GetSystTerminalHandlerMsg(tem, e);
            }
        }
        private void pmentFnkeyDelOutputTICtl_Click(object sender, RoutedEventArgs e)
        {
            if (ltviewFnkeyOutTICtl.SelectedIndex != -1)
            {
                // Removal marks the keys as modified through the menu refresh.
                tBuf.internetMic.fnKey[curSelFunctionKeyIndex].EqtIdList.RemoveAt(ltviewFnkeyOutTICtl.SelectedIndex);
                TerminalOrEqtIdPopUpMenuEnableCtl();
            }
        }
        private void pmentFnkeyEmptyICtl_Click(object sender, RoutedEventArgs e)
        {
            // Clears every output ID of the selected key.
            if (tBuf.internetMic.fnKey[curSelFunctionKeyIndex].EqtIdList.Count > 0)
            {
                tBuf.internetMic.fnKey[curSelFunctionKeyIndex].EqtIdList.Clear();
                TerminalOrEqtIdPopUpMenuEnableCtl();
            }
        }


        private void ltviewFnkeyOutTerminalCtl_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Empty space requests output terminals; a row is removed.
            if (ltviewFnkeyOutTerminalCtl.SelectedIndex == -1)
            {
                pmenuFnkeyAddOutputTCtl_Click(sender, null);
            }
            else
            {
                tBuf.internetMic.fnKey[curSelFunctionKeyIndex].OutTerminalList.RemoveAt(ltviewFnkeyOutTerminalCtl.SelectedIndex);
                TerminalOrEqtIdPopUpMenuEnableCtl();
            }
        }
        private void ltviewFnkeyOutTerminalCtl_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Delete)
            {
                // Passes nulls because the remove handler uses neither argument.
                pmentFnkeyDelOutputTCtl_Click(null, null);
            }
        }

        private void pmenuFnkeyAddOutputTCtl_Click(object sender, RoutedEventArgs e)
        {
            // Same request as the ID list; GetSpecifyTerminalCallback chooses between
            // OutTerminalList and EqtIdList from the type combo.
            callBackType = 0; //清空回调类型
            if (GetSystTerminalHandlerMsg != null)
            {

                CIntercomDestEqtPar tem = new CIntercomDestEqtPar();
                tem.eqt_type = 9;
                tem.enableFilter = cboxFkTypeCtl.SelectedIndex == 3 ? true : false;
                GetSystTerminalHandlerMsg(tem, e);
            }
        }
        private void pmentFnkeyDelOutputTCtl_Click(object sender, RoutedEventArgs e)
        {
            if (ltviewFnkeyOutTerminalCtl.SelectedIndex != -1)
            {
                tBuf.internetMic.fnKey[curSelFunctionKeyIndex].OutTerminalList.RemoveAt(ltviewFnkeyOutTerminalCtl.SelectedIndex);
                TerminalOrEqtIdPopUpMenuEnableCtl();
            }
        }
        private void pmentFnkeyEmptyCtl_Click(object sender, RoutedEventArgs e)
        {
            // Clears every output terminal of the selected key.
            if (tBuf.internetMic.fnKey[curSelFunctionKeyIndex].OutTerminalList.Count > 0)
            {
                tBuf.internetMic.fnKey[curSelFunctionKeyIndex].OutTerminalList.Clear();
                TerminalOrEqtIdPopUpMenuEnableCtl();
            }
        }
        #endregion
        #region function key param Cfg
        private void tboxFkMulAdrCtl_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // KeyIpAdrInputDet screens keys for address entry. On Return or Tab, IpAdrDet checks
            // the text against the stored address; if the check passes, a different text is parsed
            // and stored and focus moves to the port. Focus goes address, port, priority, volume,
            // then back to address.
            CommFunction.KeyIpAdrInputDet(e);
            if (e.Key == Key.Return || e.Key == Key.Tab)
            {
                if (CommFunction.IpAdrDet(tboxFkMulAdrCtl, tBuf.internetMic.fnKey[curSelFunctionKeyIndex].FnGIp, FindResource("panel_uprogrammuladrerror") as string) == true)
                {
                    if (tBuf.internetMic.fnKey[curSelFunctionKeyIndex].FnGIp.ToString() != tboxFkMulAdrCtl.Text)
                    {
                        tBuf.internetMic.fnKey[curSelFunctionKeyIndex].FnGIp = IPAddress.Parse(tboxFkMulAdrCtl.Text);
                        fkMfdFlag = true;
                    }
                    tboxFkMulPortCtl.SelectAll();
                    tboxFkMulPortCtl.Focus();
                }
            }
        }

        private void tboxFkMulAdrCtl_LostFocus(object sender, RoutedEventArgs e)
        {
            // On focus loss the same check runs, and any text that differs from the stored address
            // is parsed into FnGIp.
            CommFunction.IpAdrDet(tboxFkMulAdrCtl, tBuf.internetMic.fnKey[curSelFunctionKeyIndex].FnGIp, FindResource("panel_uprogrammuladrerror") as string);
            if (tBuf.internetMic.fnKey[curSelFunctionKeyIndex].FnGIp.ToString() != tboxFkMulAdrCtl.Text)
            {
                tBuf.internetMic.fnKey[curSelFunctionKeyIndex].FnGIp = IPAddress.Parse(tboxFkMulAdrCtl.Text);
                fkMfdFlag = true;
            }
        }

        private void tboxFkMulPortCtl_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Port input: KeyInputSpaceDet screens the key, EqtPortDet checks the text, and a
            // changed value is stored before focus moves to priority.
            CommFunction.KeyInputSpaceDet(e);
            if (e.Key == Key.Return || e.Key == Key.Tab)
            {
                if (CommFunction.EqtPortDet(tboxFkMulPortCtl, tBuf.internetMic.fnKey[curSelFunctionKeyIndex].FnGPort.ToString(), FindResource("netplayer_advcfgportError") as string) == true)
                {
                    if (tBuf.internetMic.fnKey[curSelFunctionKeyIndex].FnGPort.ToString() != tboxFkMulPortCtl.Text)
                    {
                        tBuf.internetMic.fnKey[curSelFunctionKeyIndex].FnGPort = int.Parse(tboxFkMulPortCtl.Text);
                        fkMfdFlag = true;
                    }
                    tboxFkPriCtl.SelectAll();
                    tboxFkPriCtl.Focus();
                }
            }

        }

        private void tboxFkMulPortCtl_LostFocus(object sender, RoutedEventArgs e)
        {
            // On focus loss a changed port text is parsed with int.Parse after the check.
            CommFunction.EqtPortDet(tboxFkMulPortCtl, tBuf.internetMic.fnKey[curSelFunctionKeyIndex].FnGPort.ToString(), FindResource("netplayer_advcfgportError") as string);
            if (tBuf.internetMic.fnKey[curSelFunctionKeyIndex].FnGPort.ToString() != tboxFkMulPortCtl.Text)
            {
                tBuf.internetMic.fnKey[curSelFunctionKeyIndex].FnGPort = int.Parse(tboxFkMulPortCtl.Text);
                fkMfdFlag = true;
            }
        }

        private void tboxFkPriCtl_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Priority input follows the same pattern, stores the value as a byte and moves focus
            // to volume.
            CommFunction.KeyInputSpaceDet(e);
            if (e.Key == Key.Return || e.Key == Key.Tab)
            {
                if (CommFunction.EqtPriDet(tboxFkPriCtl, tBuf.internetMic.fnKey[curSelFunctionKeyIndex].FnPri.ToString(), FindResource("panel_uprierrp") as string) == true)
                {
                    if (tBuf.internetMic.fnKey[curSelFunctionKeyIndex].FnPri.ToString() != tboxFkPriCtl.Text)
                    {
                        tBuf.internetMic.fnKey[curSelFunctionKeyIndex].FnPri = byte.Parse(tboxFkPriCtl.Text);
                        fkMfdFlag = true;
                    }
                    tboxFkVolCtl.SelectAll();
                    tboxFkVolCtl.Focus();
                }
            }
        }

        private void tboxFkPriCtl_LostFocus(object sender, RoutedEventArgs e)
        {
            // On focus loss a changed priority is parsed as a byte after EqtPriDet.
            CommFunction.EqtPriDet(tboxFkPriCtl, tBuf.internetMic.fnKey[curSelFunctionKeyIndex].FnPri.ToString(), FindResource("panel_uprierrp") as string);
            if (tBuf.internetMic.fnKey[curSelFunctionKeyIndex].FnPri.ToString() != tboxFkPriCtl.Text)
            {
                tBuf.internetMic.fnKey[curSelFunctionKeyIndex].FnPri = byte.Parse(tboxFkPriCtl.Text);
                fkMfdFlag = true;
            }

        }

        private void tboxFkVolCtl_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Volume input stores the value as a byte and moves focus back to the address box,
            // closing the cycle.
            CommFunction.KeyInputSpaceDet(e);
            if (e.Key == Key.Return || e.Key == Key.Tab)
            {
                if (CommFunction.EqtVolDet(tboxFkVolCtl, tBuf.internetMic.fnKey[curSelFunctionKeyIndex].FnVol.ToString(), FindResource("panel_uvolerrp") as string) == true)
                {
                    if (tBuf.internetMic.fnKey[curSelFunctionKeyIndex].FnVol.ToString() != tboxFkVolCtl.Text)
                    {
                        tBuf.internetMic.fnKey[curSelFunctionKeyIndex].FnVol = byte.Parse(tboxFkVolCtl.Text);
                        fkMfdFlag = true;
                    }
                    tboxFkMulAdrCtl.SelectAll();
                    tboxFkMulAdrCtl.Focus();
                }
            }
        }

        private void tboxFkVolCtl_LostFocus(object sender, RoutedEventArgs e)
        {
            // On focus loss a changed volume is parsed as a byte after EqtVolDet.
            CommFunction.EqtVolDet(tboxFkVolCtl, tBuf.internetMic.fnKey[curSelFunctionKeyIndex].FnVol.ToString(), FindResource("panel_uvolerrp") as string);
            if (tBuf.internetMic.fnKey[curSelFunctionKeyIndex].FnVol.ToString() != tboxFkVolCtl.Text)
            {
                tBuf.internetMic.fnKey[curSelFunctionKeyIndex].FnVol = byte.Parse(tboxFkVolCtl.Text);
                fkMfdFlag = true;

            }
        }

        private void btnFnkeyAppCfg_Click(object sender, RoutedEventArgs e)
        {
            // Applies only when fkMfdFlag is set; otherwise it shows the cfg_eqt_net_attributes_pp
            // message.
            if (fkMfdFlag == true)
            {
                //write into file
                if (tBuf.internetMic.fnKey.Count > 0)
                {
                    // For each key, the terminal list and then the tune list are written to XML
                    // under the terminal's MAC and the 1-based key number; with no keys, the
                    // terminal's function key node is deleted.
                    for (int i = 0; i < tBuf.internetMic.fnKey.Count; i++)
                    {
                        XmlOperation.FnKeyMdfTrgTuneOrTerminalList(tBuf.EqtMac, (i + 1).ToString(), tBuf.internetMic.fnKey[i].TuneList, tBuf.internetMic.fnKey[i].OutTerminalList, eXmlTrgMdfType.TERMINAL_LIST);
                        XmlOperation.FnKeyMdfTrgTuneOrTerminalList(tBuf.EqtMac, (i + 1).ToString(), tBuf.internetMic.fnKey[i].TuneList, tBuf.internetMic.fnKey[i].OutTerminalList, eXmlTrgMdfType.TUNE_LIST);
                    }
                }
                else
                {
                    XmlOperation.FnKeyDelSpEqtNode(tBuf.EqtMac);
                }

                //send to server
                for (int i = 0; i < 4; i++)
                {
                    CommFunction.SynEqtFunctionKeyCmd(tBuf, i);
                    System.Threading.Thread.Sleep(50);
                }
                CommFunction.SynEqtFunctionKeyEndCmd(tBuf);
                fkMfdFlag = false;
            }
            else
            {
                MessageBox.Show(FindResource("cfg_eqt_net_attributes_pp") as string, TryFindResource("pangel_TIPS") as string, MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
        }

        #endregion
        #endregion
        #region micGrp
        private void GrpSearchCureSelFnkey()
        {
            // Makes the first selected group current. If none is selected, it selects the first
            // group and uses 0; with no groups it uses -1. A byte counter covers the limit of 64
            // groups.
            if (grpCfg.Count > 0)
            {
                for (byte i = 0; i < grpCfg.Count; i++)
                {
                    if (grpCfg[i].IsSelected)
                    {
                        curSelGrpIndex = (byte)i;
                        return;
                    }
                }

                if (grpCfg[0].IsSelected == false)
                {
                    grpCfg[0].IsSelected = true;
                    curSelGrpIndex = 0; //默认设置第一个
                }
            }
            else
            {
                curSelGrpIndex = -1;
            }

        }

        private void pmentMicGrpDelOutputTICtl_Click(object sender, RoutedEventArgs e)
        {
            // Removes the selected terminal ID from the current group and marks the groups as
            // modified.
            if (ltviewMicGrpOutTICtl.SelectedIndex != -1)
            {
                tBuf.internetMic.micGrp[curSelGrpIndex].GrpEqtIdList.RemoveAt(ltviewMicGrpOutTICtl.SelectedIndex);
                GrpEqtIdPopMenuUICtl();
                grpMdfFlag = true;
            }
        }

        private void pmentMicGrpEmptyICtl_Click(object sender, RoutedEventArgs e)
        {
            // Clears the current group's terminal IDs if it has any.
            if (tBuf.internetMic.micGrp[curSelGrpIndex].GrpEqtIdList.Count > 0)
            {
                tBuf.internetMic.micGrp[curSelGrpIndex].GrpEqtIdList.Clear();
                GrpEqtIdPopMenuUICtl();
                grpMdfFlag = true;
            }
        }

        private void ltviewMicGrpOutTICtl_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Exceptions from either branch are caught and discarded.
            try
            {
                if (ltviewMicGrpOutTICtl.SelectedIndex == -1)
                {
                    // Empty space requests terminals for the current group; a row is removed.
                    callBackType = 1;
                    if (GetSystTerminalHandlerMsg != null)
                    {
                        CIntercomDestEqtPar tem = new CIntercomDestEqtPar();
                        tem.eqt_type = 9;
                        tem.enableFilter = false;
                        GetSystTerminalHandlerMsg(tem, e);
                    }
                }
                else
                {
                    tBuf.internetMic.micGrp[curSelGrpIndex].GrpEqtIdList.RemoveAt(ltviewMicGrpOutTICtl.SelectedIndex);
                    GrpEqtIdPopMenuUICtl();
                    grpMdfFlag = true;
                }
            }
            catch
            { }

        }

        private void ltviewMicGrpOutTICtl_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Delete)
            {
                // After a removal, the last remaining row is selected so Delete keeps working from
                // the end.
                pmentMicGrpDelOutputTICtl_Click(null , null);
                if (tBuf.internetMic.micGrp[curSelGrpIndex].GrpEqtIdList.Count > 0)
                    ltviewMicGrpOutTICtl.SelectedIndex = tBuf.internetMic.micGrp[curSelGrpIndex].GrpEqtIdList.Count - 1;
            }
        }
        private void GroupGetName(object newName)
        {
            // Group version of GetNewName: the icon and a label of at most 12 characters go in the
            // header, the full name goes in GrpName, and an unchanged name leaves GrpName and
            // grpMdfFlag alone.
            TreeViewItem tvi = tvIntercomMicGrpCtl.SelectedItem as TreeViewItem;
            tvi.Header = null;
            StackPanel sp = new StackPanel();
            sp.Orientation = Orientation.Horizontal;
            Image im = new Image();
            im.Height = 16;
            im.Source = new BitmapImage(new Uri(Properties.Settings.Default.strDefaultGrpPatch, UriKind.Relative));
            Label lb = new Label();
            string str = newName as string;
            if (str == tBuf.internetMic.micGrp[curSelGrpIndex].GrpName)
                return;
            if (str.Length <= 12)
                lb.Content = str;
            else
                lb.Content = str.Substring(0, 12);
            sp.Children.Add(im);
            sp.Children.Add(lb);
            tvi.Header = sp;
            tBuf.internetMic.micGrp[curSelGrpIndex].GrpName = str;
            grpMdfFlag = true;
        }
        private void GrpRenameProcess()
        {
            // Finds the current group and opens the rename dialog preloaded with its name;
            // GroupGetName applies the result.
            GrpSearchCureSelFnkey();
            if (curSelGrpIndex == -1)
                return;
            RenameObj obj = new RenameObj(tBuf.internetMic.micGrp[curSelGrpIndex].GrpName);
            obj.ReNameHandlerMsg += (para, ev) => GroupGetName(para);
            obj.ShowDialog();
            obj.ReNameHandlerMsg -= (para, ev) => GroupGetName(para);
        }
        private void tvIntercomMicGrpCtl_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            GrpRenameProcess();
        }

        private void tvIntercomMicGrpCtl_KeyDown(object sender, KeyEventArgs e)
        {
            // Delete on the group tree removes the whole selected group, not one of its terminals.
            if (e.Key == Key.Delete)
            {
                pmentRemovSpecifyMicGrpCtl_Click(sender, null);
            }
        }

        private void tvIntercomMicGrpCtl_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // Rebinds the group ID list only when the selected index changes; the popup menus are
            // not refreshed here.
            if (tBuf == null)
                return;
            for (int i = 0; i < grpCfg.Count; i++)
            {
                if (grpCfg[i].IsSelected)
                {
                    if (curSelGrpIndex != i)
                    {
                        curSelGrpIndex = i;
                        ltviewMicGrpOutTICtl.IsEnabled = true;
                        ltviewMicGrpOutTICtl.ItemsSource = tBuf.internetMic.micGrp[curSelGrpIndex].GrpEqtIdList;
                        break;
                    }
                }
            }
        }

        private void pmenuMicGrpAddOutputTICtl_Click(object sender, RoutedEventArgs e)
        {
            
            // Sets the group as callback target and asks the host for terminals; the menu refresh
            // and modified flag run here whether or not terminals came back.
            callBackType = 1;
            if (GetSystTerminalHandlerMsg != null)
            {
                CIntercomDestEqtPar tem = new CIntercomDestEqtPar();
                tem.eqt_type = 9;
                tem.enableFilter = false;
                GetSystTerminalHandlerMsg(tem, e);
            }
            GrpEqtIdPopMenuUICtl();
            grpMdfFlag = true;
        }

        private void GrpQtPopMenuUICtl()
        {
            // Add is disabled at 64 groups; the other group actions and the ID list need at least
            // one group.
            bool flag = grpCfg.Count > 0 ? true : false;
            pmentAddMicGrpCtl.IsEnabled = grpCfg.Count == 64 ? false : true;
            pmentMicGrpRenameCtl.IsEnabled = flag;
            pmentRemovSpecifyMicGrpCtl.IsEnabled = flag;
            pmentRemovAllMicGrpCtl.IsEnabled = flag;
            ltviewMicGrpOutTICtl.IsEnabled = flag;
        }
        private void GrpInitNewFunctionKeyParameter(string name)
        {
            // A new group starts with the given name and an empty terminal ID list.
            CSystCfgMicGrp tem = new CSystCfgMicGrp();
            tem.GrpName = name;
            tem.GrpEqtIdList = new ObservableCollection<CEqtIndex>();
            tBuf.internetMic.micGrp.Add(tem);
        }
        private void pmentAddMicGrpCtl_Click(object sender, RoutedEventArgs e)
        {
            // Up to 64 groups, named with the localized prefix, a space and the new position, e.g.
            // "… 5". Tree, grpCfg and micGrp are appended together.
            if (grpCfg.Count < 64)
            {
                string name = (TryFindResource("intercommic_default_grp_name") as string) + string.Format(" {0}", (grpCfg.Count + 1));
                TreeViewItem treeItem = CommFunction.GetTreeView(name,
                                               Properties.Settings.Default.strDefaultGrpPatch, PSubActiveEnum.TITLE_ITEMS, eDisplayImageSize.IMAGE_SIZE_16);
                tvIntercomMicGrpCtl.Items.Add(treeItem);
                grpCfg.Add(treeItem);
                GrpInitNewFunctionKeyParameter(name);
                treeItem.IsSelected = true;
                grpMdfFlag = true;
                if (tBuf.internetMic.micGrp.Count == 1)
                {
                    ltviewMicGrpOutTICtl.ItemsSource = tBuf.internetMic.micGrp[curSelGrpIndex].GrpEqtIdList;
                }
                GrpQtPopMenuUICtl();
            }
        }

        private void pmentMicGrpRenameCtl_Click(object sender, RoutedEventArgs e)
        {
            // Makes sure a group is current before renaming.
            GrpSearchCureSelFnkey();
            if (curSelGrpIndex != -1)
                GrpRenameProcess();
        }

        private void pmentRemovSpecifyMicGrpCtl_Click(object sender, RoutedEventArgs e)
        {
            // The selected group is emptied and then removed from micGrp, grpCfg and the tree at
            // one index. The index is set to -1 so that selecting the last group rebinds its list;
            // with no groups left the list is unbound.
            GrpSearchCureSelFnkey();
            if (curSelGrpIndex != -1)
            {

                tBuf.internetMic.micGrp[curSelGrpIndex].GrpEqtIdList.Clear();
                tBuf.internetMic.micGrp.RemoveAt(curSelGrpIndex);
                grpCfg.RemoveAt(curSelGrpIndex);
                tvIntercomMicGrpCtl.Items.RemoveAt(curSelGrpIndex);
                curSelGrpIndex = -1;
                if (grpCfg.Count > 0)
                    grpCfg[grpCfg.Count - 1].IsSelected = true;
                else
                    ltviewMicGrpOutTICtl.ItemsSource = null;
                pmentAddMicGrpCtl.IsEnabled = true;
                grpMdfFlag = true;
                GrpQtPopMenuUICtl();
            }
        }

        private void pmentRemovAllMicGrpCtl_Click(object sender, RoutedEventArgs e)
        {
            int pos = 0;
            // pos stays 0, so the head is removed until no groups remain; GrpQtPopMenuUICtl then
            // disables the list and menus.
            while (pos < grpCfg.Count)
            {
                tvIntercomMicGrpCtl.Items.RemoveAt(pos);
                tBuf.internetMic.micGrp.RemoveAt(pos);
                grpCfg.RemoveAt(pos);
            }
            curSelGrpIndex = -1;
            grpMdfFlag = true;
            GrpQtPopMenuUICtl();
        }

        private void btnMicGrpAppCfg_Click(object sender, RoutedEventArgs e)
        {
            // The flag is cleared before sending. Each group is sent 10 ms apart, then index -1
            // ends the sequence; with no groups, only the end command goes out.
            if (grpMdfFlag)
            {
                grpMdfFlag = false;
                for (int i = 0; i < tBuf.internetMic.micGrp.Count; i++)
                {
                    CommFunction.SynEqtGroupCfgCmd(tBuf, i);
                    System.Threading.Thread.Sleep(10);
                }
                CommFunction.SynEqtGroupCfgCmd(tBuf, -1);//结束命令
            }
            else
            {
                MessageBox.Show(FindResource("cfg_eqt_net_attributes_pp") as string, TryFindResource("pangel_TIPS") as string, MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
        }

        #endregion
        #region  trigger
        private void BassUseSelTypeSetCtlUI()
        {


            // Trigger layout by message type index. Index 1 shows the tune file and output
            // terminal lists and enables the group address and port; other indexes show the SD
            // tune and output ID lists and disable the address and port.
            if (cbocTrgMsgCtl.SelectedIndex == 1)//呼叫组播
            {
                ltviewMicTrgSongListCtl.Visibility = Visibility.Visible;
                ltviewMicTrgOutTerminalCtl.Visibility = Visibility.Visible;
                ltviewMicTrgSongListCtl.IsEnabled = true;
                ltviewMicTrgOutTerminalCtl.IsEnabled = true;
                cboxPlayModeCtl.IsEnabled = true;
                ltviewMicTrgSdTuneListCtl.Visibility = Visibility.Hidden;
                ltviewMicTrgOutIdCtl.Visibility = Visibility.Hidden;
                tboxTrgGrpAdrCtl.IsEnabled = true;
                tboxTrgGrpPortCtl.IsEnabled = true;
            }

            else
            {
                tboxTrgGrpAdrCtl.IsEnabled = false;
                tboxTrgGrpPortCtl.IsEnabled = false;
                ltviewMicTrgSongListCtl.Visibility = Visibility.Hidden;                
                ltviewMicTrgOutTerminalCtl.Visibility = Visibility.Hidden;                
                ltviewMicTrgOutIdCtl.Visibility = Visibility.Visible;
                ltviewMicTrgSdTuneListCtl.Visibility = Visibility.Visible;
                // Indexes 0 and 3 lock the play mode and the SD list, and the ID list is usable
                // only for 3; any other index enables all three.
                if (cbocTrgMsgCtl.SelectedIndex == 3 || cbocTrgMsgCtl.SelectedIndex == 0)//intGrp
                {
                    cboxPlayModeCtl.IsEnabled = false;
                    ltviewMicTrgOutIdCtl.IsEnabled = cbocTrgMsgCtl.SelectedIndex == 3 ? true : false;
                    ltviewMicTrgSdTuneListCtl.IsEnabled = false;
                }
                else
                {
                    cboxPlayModeCtl.IsEnabled = true;
                    ltviewMicTrgOutIdCtl.IsEnabled = true;
                    ltviewMicTrgSdTuneListCtl.IsEnabled = true;
                }
            }
        }
        private void TrgCtlEnableOrDisable(bool enable_or_disable)
        {
            // Disabling locks every trigger input and shows the SD/ID pair disabled. Enabling
            // turns the inputs on and then lets BassUseSelTypeSetCtlUI disable the address and
            // port again when the message type does not use them.
            radioBtnEmergencyCtl.IsEnabled = enable_or_disable;
            radioBtnBusinessCtl.IsEnabled = enable_or_disable;
            radioBtnActionShortCtl.IsEnabled=enable_or_disable;
            radioBtnActionOpenCtl.IsEnabled=enable_or_disable;
            radionBtnToggleCtl.IsEnabled=enable_or_disable;
            radionBtnMomentaryCtl.IsEnabled=enable_or_disable;
            radionBtnRelayOpenCtl.IsEnabled=enable_or_disable;
            radionBtnRelayCloseCtl.IsEnabled=enable_or_disable;
            trgDelayTimeEdit.IsEnabled=enable_or_disable;
            tboxTrgGrpAdrCtl.IsEnabled=enable_or_disable;
            tboxTrgGrpPortCtl.IsEnabled=enable_or_disable;
            tboxMicTrgOutPriCtl.IsEnabled=enable_or_disable;
            tboxMicTrgOutVolCtl.IsEnabled=enable_or_disable;
            cbocTrgMsgCtl.IsEnabled=enable_or_disable;
            if (enable_or_disable == false)
            {
                cboxPlayModeCtl.IsEnabled=enable_or_disable;
                ltviewMicTrgSongListCtl.Visibility=Visibility.Hidden;
                ltviewMicTrgOutTerminalCtl.Visibility=Visibility.Hidden;
                ltviewMicTrgSdTuneListCtl.Visibility=Visibility.Visible;    
                ltviewMicTrgOutIdCtl.Visibility=Visibility.Visible;
                ltviewMicTrgSdTuneListCtl.IsEnabled=false;        
                ltviewMicTrgOutIdCtl.IsEnabled=false;   
            }
            else
                BassUseSelTypeSetCtlUI();
        }
        private void trgEnableCtl_Click(object sender, RoutedEventArgs e)
        {
            // The enable checkbox switches the trigger inputs on and off at once; TrgMode itself
            // changes only on apply.
            TrgCtlEnableOrDisable(trgEnableCtl.IsChecked == true ? true : false);
        }

        private void trgDelayTimeEdit_KeyDown(object sender, KeyEventArgs e)
        {
            // Only checks the delay text and moves focus to the message combo; the value is stored
            // by btnMicAppTrgCfg_Click.
            CommFunction.KeyInputSpaceDet(e);
            if (e.Key == Key.Return || e.Key == Key.Tab)
            {
                 if (CommFunction.EqtTrgDelayDet(trgDelayTimeEdit,tBuf.trgCfg[0].DelayTime.ToString(), FindResource("amp_cfg_eqt_trg_delay_te") as string) == true)
                {
                    cbocTrgMsgCtl.Focus();
                }
            }
        }

        private void trgDelayTimeEdit_LostFocus(object sender, RoutedEventArgs e)
        {
            // Validates the delay on focus loss without storing it.
            CommFunction.EqtTrgDelayDet(trgDelayTimeEdit, tBuf.trgCfg[0].DelayTime.ToString(), FindResource("amp_cfg_eqt_trg_delay_te") as string);
        }

        private void cbocTrgMsgCtl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Relayouts the trigger lists at once when the message type changes; the type is
            // stored on apply.
            BassUseSelTypeSetCtlUI();
        }

        private void cbocTrgMsgCtl_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return || e.Key == Key.Tab)
            {
                // Focus goes to the play mode for message indexes 1 and 2, otherwise straight to
                // the group address.
                if (cbocTrgMsgCtl.SelectedIndex == 1 || cbocTrgMsgCtl.SelectedIndex == 2)
                {
                    cboxPlayModeCtl.Focus();
                }
                else
                {
                    tboxTrgGrpAdrCtl.SelectAll();
                    tboxTrgGrpAdrCtl.Focus();
                }
            }
        }

        private void cboxPlayModeCtl_KeyDown(object sender, KeyEventArgs e)
        {
            // From the play mode, focus moves to the group address.
            if (e.Key == Key.Return || e.Key == Key.Tab)
            {
                    tboxTrgGrpAdrCtl.SelectAll();
                    tboxTrgGrpAdrCtl.Focus();
            }
        }

        private void tboxTrgGrpAdrCtl_KeyDown(object sender, KeyEventArgs e)
        {
            // Checks the trigger group address and moves focus to the port; storing happens on
            // apply.
            CommFunction.KeyIpAdrInputDet(e);
            if (e.Key == Key.Return || e.Key == Key.Tab)
            {
                if (CommFunction.IpAdrDet(tboxTrgGrpAdrCtl, tBuf.trgCfg[0].GrpIP, FindResource("panel_uprogrammuladrerror") as string) == true)
                {
                    
                    tboxTrgGrpPortCtl.SelectAll();
                    tboxTrgGrpPortCtl.Focus();
                }
            }
        }

        private void tboxTrgGrpAdrCtl_LostFocus(object sender, RoutedEventArgs e)
        {
            // Validates the trigger group address on focus loss without storing it.
            CommFunction.IpAdrDet(tboxTrgGrpAdrCtl, tBuf.trgCfg[0].GrpIP, FindResource("panel_uprogrammuladrerror") as string);
        }

        private void tboxTrgGrpPortCtl_KeyDown(object sender, KeyEventArgs e)
        {
            // Port check, then focus moves to priority; focus goes delay, message, play mode,
            // address, port, priority, volume, then back to delay.
            CommFunction.KeyInputSpaceDet(e);
            if (e.Key == Key.Return || e.Key == Key.Tab)
            {
                if (CommFunction.EqtPortDet(tboxTrgGrpPortCtl, tBuf.trgCfg[0].GrpPort.ToString(), FindResource("panel_uporterrp") as string) == true)
                {
                    tboxMicTrgOutPriCtl.SelectAll();
                    tboxMicTrgOutPriCtl.Focus();
                }
            }
        }

        private void tboxTrgGrpPortCtl_LostFocus(object sender, RoutedEventArgs e)
        {
            // Validates the trigger port on focus loss without storing it.
            CommFunction.EqtPortDet(tboxTrgGrpPortCtl, tBuf.trgCfg[0].GrpPort.ToString(), FindResource("panel_uporterrp") as string);
        }

        private void tboxMicTrgOutPriCtl_KeyDown(object sender, KeyEventArgs e)
        {
            // Priority check, then focus moves to volume.
            CommFunction.KeyInputSpaceDet(e);
            if (e.Key == Key.Return || e.Key == Key.Tab)
            {
                if (CommFunction.EqtPriDet(tboxMicTrgOutPriCtl, tBuf.trgCfg[0].NetAudioPri.ToString(), FindResource("panel_uprierrp") as string) == true)
                {
                    tboxMicTrgOutVolCtl.SelectAll();
                    tboxMicTrgOutVolCtl.Focus();
                }
            }
        }

        private void tboxMicTrgOutPriCtl_LostFocus(object sender, RoutedEventArgs e)
        {
            // Validates the trigger priority on focus loss without storing it.
            CommFunction.EqtPriDet(tboxMicTrgOutPriCtl, tBuf.trgCfg[0].NetAudioPri.ToString(), FindResource("panel_uprierrp") as string);
        }

        private void tboxMicTrgOutVolCtl_KeyDown(object sender, KeyEventArgs e)
        {
            // Volume check, then focus returns to the delay box.
            CommFunction.KeyInputSpaceDet(e);
            if (e.Key == Key.Return || e.Key == Key.Tab)
            {
                if (CommFunction.EqtVolDet(tboxMicTrgOutVolCtl, tBuf.trgCfg[0].Vol.ToString(), FindResource("panel_uvolerrp") as string) == true)
                {
                    trgDelayTimeEdit.SelectAll();
                    trgDelayTimeEdit.Focus();
                }
            }
        }

        private void tboxMicTrgOutVolCtl_LostFocus(object sender, RoutedEventArgs e)
        {
            // Validates the trigger volume on focus loss without storing it.
            CommFunction.EqtVolDet(tboxMicTrgOutVolCtl, tBuf.trgCfg[0].Vol.ToString(), FindResource("panel_uvolerrp") as string);
        }
        private void TrgTuneOrTuneIndexPopUpMenuEnableCtl()
        {
                // Enables remove and empty for trigger 0's tune file and SD tune index lists by
                // their counts; unlike the function key version, it sets no flag.
                bool flag = tBuf.trgCfg[0].TuneList.Count > 0 ? true : false;
                pmenMicTrgAudioFileRemoveCtl.IsEnabled = flag;
                pmenMicTrgAudioFileEmptyCtl.IsEnabled = flag;
                flag = tBuf.trgCfg[0].TuenIndexList.Count > 0 ? true : false;
                pmentMicAudioIndexRemoveCtl.IsEnabled = flag;
                pmentMicAudioIndexEmptyCtl.IsEnabled = flag;
        }

        private void TrgTerminalOrEqtIndexPopUpMenuEnableCtl()
        {
             // Enables remove and empty for trigger 0's output terminal and output ID lists by
             // their counts.
             bool flag= tBuf.trgCfg[0].OutTerminalList.Count>0? true : false;
             pmenMicTrgDelOutputTCtl.IsEnabled = flag;
             pmentMicTrgEmptyCtl.IsEnabled = flag;
            flag = tBuf.trgCfg[0].EqtIdList.Count > 0 ? true : false;
            pmentMicTrgDelOutputTICtl.IsEnabled = flag;
            pmentMicTrgEmptyICtl.IsEnabled = flag;
        }
        #region 播放列表获取
        private void TrgAddTuneFromServer()
        {
            // Appends chosen mp3 and wav files to trigger 0's tune list, marks both trigger flags
            // and reads metadata only for the new entries.
            bool flag = false;
            var dlg = new Microsoft.Win32.OpenFileDialog();
            dlg.Filter = "audio files |*.mp3;*.wav;";
            dlg.Multiselect = true;
            if (dlg.ShowDialog() == true)
            {
                int curCount = tBuf.trgCfg[0].TuneList.Count;
                foreach (string path in dlg.FileNames)
                {
                    CAudioFileInfo tem = new CAudioFileInfo();
                    tem.Name = path;
                    tBuf.trgCfg[0].TuneList.Add(tem);
                    flag = true;
                }
                if (flag == true)
                {
                    trgMdfFlag = true;
                    trgTuneListMdfFlag = true;
                    ParseAudioFile(tBuf.trgCfg[0].TuneList, curCount);
                }
            }
        }
        #endregion
        private void ltviewMicTrgSongListCtl_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // A row is removed, which marks only the tune list flag; empty space adds files.
            if (ltviewMicTrgSongListCtl.SelectedIndex != -1)
            {
                tBuf.trgCfg[0].TuneList.RemoveAt(ltviewMicTrgSongListCtl.SelectedIndex);
                trgTuneListMdfFlag = true;
            }
            else
                TrgAddTuneFromServer();
            TrgTuneOrTuneIndexPopUpMenuEnableCtl();
        }

        private void pmenuMicTrgAddAudioFileCtl_Click(object sender, RoutedEventArgs e)
        {
            // Adds tune files from the file dialog, then refreshes the trigger tune menus.
            TrgAddTuneFromServer();
            TrgTuneOrTuneIndexPopUpMenuEnableCtl();
        }

        private void pmenMicTrgAudioFileRemoveCtl_Click(object sender, RoutedEventArgs e)
        {
            // Removing a tune file sets both the tune list flag and trgMdfFlag.
            if (ltviewMicTrgSongListCtl.SelectedIndex != -1)
            {
                tBuf.trgCfg[0].TuneList.RemoveAt(ltviewMicTrgSongListCtl.SelectedIndex);
                trgTuneListMdfFlag = true;
                trgMdfFlag = true;
                TrgTuneOrTuneIndexPopUpMenuEnableCtl();
            }
        }

        private void pmenMicTrgAudioFileEmptyCtl_Click(object sender, RoutedEventArgs e)
        {
            
             // i stays 0, so the head is removed until the list is empty; both flags are set even
             // when the list was already empty.
             int i = 0;
            while (i < tBuf.trgCfg[0].TuneList.Count)
            {
                tBuf.trgCfg[0].TuneList.RemoveAt(i);
            }
            TrgTuneOrTuneIndexPopUpMenuEnableCtl();
            trgMdfFlag = true;         
            trgTuneListMdfFlag = true;
        }

        private void ltviewMicTrgSongListCtl_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Delete)
            {
                // The Delete key reuses the menu remove for the trigger song list.
                pmenMicTrgAudioFileRemoveCtl_Click(sender, e);
            }
        }

        private void ltviewMicTrgSongListCtl_Drop(object sender, DragEventArgs e)
        {
            // Same reorder as the function key list, using trgItemUnderDragCursor and marking both
            // trigger flags.
            CAudioFileInfo oldItemData = e.Data.GetData(typeof(CAudioFileInfo)) as CAudioFileInfo; // 获取拖拽数据
            if (oldItemData == null)
            {
                return;
            }

            int oldPos = ltviewMicTrgSongListCtl.Items.IndexOf(oldItemData);   //获取被拖动的数据索引

            if (trgItemUnderDragCursor == -1 || trgItemUnderDragCursor == oldPos)     //如果目标坐标未找到或原始坐标与目标坐标一致则退出
                return;
            else
            {

                int newPos = trgItemUnderDragCursor;
                CAudioFileInfo tiems = tBuf.trgCfg[0].TuneList[oldPos] as CAudioFileInfo;
                tBuf.trgCfg[0].TuneList.RemoveAt(oldPos);
                tBuf.trgCfg[0].TuneList.Insert(newPos, tiems);
                ltviewMicTrgSongListCtl.SelectedIndex = newPos;
                trgMdfFlag = true;
                trgTuneListMdfFlag = true;
            }
        }

        private void ltviewMicTrgSongListCtl_DragOver(object sender, DragEventArgs e)
        {
            // Finds the trigger row under the mouse during a move drag and selects it as the drop
            // cue.
            trgItemUnderDragCursor = -1;

            if (e.Effects == DragDropEffects.Move)
            {
                for (int i = 0; i < ltviewMicTrgSongListCtl.Items.Count; ++i)
                {
                    ListBoxItem listBoxItem = CommFunction.GetListViewItem(ltviewMicTrgSongListCtl, i);
                    if (listBoxItem == null)
                    {
                        continue;
                    }

                    if (CommFunction.IsMouseOverListItem(listBoxItem))     //判断对象listbox中的对象，也是ListBoxItem对象，是否处于拖拽鼠标的操作下
                    {
                        trgItemUnderDragCursor = i;
                        ltviewMicTrgSongListCtl.SelectedIndex = i;
                        break;
                    }
                }
            }
        }

        private void ltviewMicTrgSongListCtl_MouseMove(object sender, MouseEventArgs e)
        {
            // Starts a move drag of the selected trigger tune only after a press inside the list;
            // the flag is cleared afterwards.
            if (trgBtnPushFlag == true)
            {
                if (ltviewMicTrgSongListCtl.SelectedIndex != -1 && e.LeftButton == MouseButtonState.Pressed)         //进行按键和存在性判断
                {
                    CAudioFileInfo tem = ltviewMicTrgSongListCtl.SelectedItem as CAudioFileInfo;                  //获取被拖拽的选择项，通过对象序列化传递
                    if (tem != null)
                    {
                        DragDrop.DoDragDrop(ltviewMicTrgSongListCtl, tem, DragDropEffects.Move);//调用拖拽方法，第一个为源数据，第二个为被传递对象，第三个为跟随鼠标应有什么效果
                    }
                }
            }
            trgBtnPushFlag = false;
        }

        private void ltviewMicTrgSongListCtl_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            trgBtnPushFlag = false;
        }

        private void ltviewMicTrgSongListCtl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            trgBtnPushFlag = true;
        }

        private void ltviewMicTrgSongListCtl_MouseLeave(object sender, MouseEventArgs e)
        {
            trgBtnPushFlag = false;
        }
        #region TrgSdTune
        #region get sdInfo
        private void TrgOpenSongSelWndFormTermianl()
        {
            // As OpenSongSelWndFormTermianl, but the dialog gets no key index; trgGetSdTuneCall,
            // set by the caller, sends the result to trigger 0.
            if (tBuf.sdFileMusicInfo.Count == 0)
            {
                tBuf.bGetSdCardMusicFilesOK = false;
                CommFunction.GetTerminalSdFielsInfoCmd(tBuf, eServerCmd.GRP_STREAM_STT);
            }
            TerminalPromptSelWnd obj = new TerminalPromptSelWnd(tBuf, eServerCmd.GRP_STREAM_STT);
            obj.UseSelMusicHandlerMsg += UserSelMusicCallBack;                    //获取选择播放列表
            obj.ShowDialog();
            obj.UseSelMusicHandlerMsg -= UserSelMusicCallBack;                    //获取选择播放列表

        }
        #endregion
        #endregion
        private void ltviewMicTrgSdTuneListCtl_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Delete)
            {
                // The Delete key removes the selected SD tune index.
                pmentMicAudioIndexRemoveCtl_Click(sender, e);
            }
        }

        private void ltviewMicTrgSdTuneListCtl_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Empty space opens the SD selector for the trigger; a row is removed and marks
            // trgMdfFlag.
            if (ltviewMicTrgSdTuneListCtl.SelectedIndex == -1)
            {
                trgGetSdTuneCall = true;
                TrgOpenSongSelWndFormTermianl();
            }
            else //删除该单元
            {
                tBuf.trgCfg[0].TuenIndexList.RemoveAt(ltviewMicTrgSdTuneListCtl.SelectedIndex);
                trgMdfFlag = true;
                TrgTuneOrTuneIndexPopUpMenuEnableCtl();
            }
        }

        private void pmenuMicAddAudioIndexCtl_Click(object sender, RoutedEventArgs e)
        {
            // Routes the coming SD selection to the trigger list before opening the dialog.
            trgGetSdTuneCall = true;
            {
                TrgOpenSongSelWndFormTermianl();
            }
        }

        private void pmentMicAudioIndexRemoveCtl_Click(object sender, RoutedEventArgs e)
        {
            // Removes the selected trigger SD tune index and marks trgMdfFlag.
            if (ltviewMicTrgSdTuneListCtl.SelectedIndex != -1)
            {
                tBuf.trgCfg[0].TuenIndexList.RemoveAt(ltviewMicTrgSdTuneListCtl.SelectedIndex);
                TrgTuneOrTuneIndexPopUpMenuEnableCtl();
                trgMdfFlag = true;
            }
        }

        private void pmentMicAudioIndexEmptyCtl_Click(object sender, RoutedEventArgs e)
        {
            // Clears every trigger SD tune index when the list has entries.
            if (tBuf.trgCfg[0].TuenIndexList.Count > 0)
            {
                tBuf.trgCfg[0].TuenIndexList.Clear();
                TrgTuneOrTuneIndexPopUpMenuEnableCtl();
                trgMdfFlag = true;
            }
        }
        #region terminal
        private void ltviewMicTrgOutTerminalCtl_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Empty space requests output terminals for the trigger; a row is removed and marks
            // both trgMdfFlag and trgTerminalMfdFlag.
            if (ltviewMicTrgOutTerminalCtl.SelectedIndex == -1)
            {
                pmenuMicTrgAddOutputTCtl_Click(sender, null);
            }
            else
            {
                tBuf.trgCfg[0].OutTerminalList.RemoveAt(ltviewMicTrgOutTerminalCtl.SelectedIndex);
                trgMdfFlag = true;
                trgTerminalMfdFlag = true;
                TrgTerminalOrEqtIndexPopUpMenuEnableCtl();
            }
        }
        private void ltviewMicTrgOutTerminalCtl_KeyDown(object sender, KeyEventArgs e)
        {
            // Delete removes the selected output terminal with the same flags as the double-click
            // removal.
            if (e.Key != Key.Delete) 
                return;
            if (ltviewMicTrgOutTerminalCtl.SelectedIndex != -1)
            {
                tBuf.trgCfg[0].OutTerminalList.RemoveAt(ltviewMicTrgOutTerminalCtl.SelectedIndex);
                trgMdfFlag = true;
                trgTerminalMfdFlag = true;
                TrgTerminalOrEqtIndexPopUpMenuEnableCtl();
            }
        }

        private void pmenuMicTrgAddOutputTCtl_Click(object sender, RoutedEventArgs e)
        {
            // Target 2: GetSpecifyTerminalCallback chooses between OutTerminalList and EqtIdList
            // from the trigger message combo.
            callBackType = 2;
            if (GetSystTerminalHandlerMsg != null)
            {
                CIntercomDestEqtPar tem = new CIntercomDestEqtPar();
                tem.eqt_type = 9;
                tem.enableFilter = false;
                GetSystTerminalHandlerMsg(tem, e);
            }
        }
        private void pmenMicTrgDelOutputTCtl_Click(object sender, RoutedEventArgs e)
        {
            // Removing an output terminal sets both the general and terminal list flags.
            if (ltviewMicTrgOutTerminalCtl.SelectedIndex != -1)
            {
                tBuf.trgCfg[0].OutTerminalList.RemoveAt(ltviewMicTrgOutTerminalCtl.SelectedIndex);
                trgMdfFlag = true;
                trgTerminalMfdFlag = true;
                TrgTerminalOrEqtIndexPopUpMenuEnableCtl();
            }
        }
        private void pmentMicTrgEmptyCtl_Click(object sender, RoutedEventArgs e)
        {
            {
                bool flag = false;
                int i = 0;
                // i stays 0, so the head is removed until empty; the flags and menus change only
                // when something was removed.
                while (i < tBuf.trgCfg[0].OutTerminalList.Count)
                {
                    tBuf.trgCfg[0].OutTerminalList.RemoveAt(i);
                    flag = true;
                }
                if (flag == true)
                {
                    trgMdfFlag = true;
                    trgTerminalMfdFlag = true;
                    TrgTerminalOrEqtIndexPopUpMenuEnableCtl();
                }
           }
        }
        #endregion

        private void ltviewMicTrgOutIdCtl_KeyDown(object sender, KeyEventArgs e)
        {
            // Passes nulls because the remove handler uses neither argument.
            if (e.Key != Key.Delete) 
                return;
            pmentMicTrgDelOutputTICtl_Click(null, null);
        }

        private void ltviewMicTrgOutIdCtl_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Empty space requests output IDs for the trigger; a row is removed and marks
            // trgMdfFlag.
            if (ltviewMicTrgOutIdCtl.SelectedIndex == -1)
            {
                pmenuMicTrgAddOutputTICtl_Click(sender, null);
            }
            else
            {
                tBuf.trgCfg[0].EqtIdList.RemoveAt(ltviewMicTrgOutIdCtl.SelectedIndex);
                trgMdfFlag = true;

                TrgTerminalOrEqtIndexPopUpMenuEnableCtl();
            }
        }

        private void pmenuMicTrgAddOutputTICtl_Click(object sender, RoutedEventArgs e)
        {
            // Same request as for output terminals; both trigger destination lists use callback
            // target 2.
            callBackType = 2;
            if (GetSystTerminalHandlerMsg != null)
            {
                CIntercomDestEqtPar tem = new CIntercomDestEqtPar();
                tem.eqt_type = 9;
                tem.enableFilter = false;
                GetSystTerminalHandlerMsg(tem, e);
            }
        }

        private void pmentMicTrgDelOutputTICtl_Click(object sender, RoutedEventArgs e)
        {
            // Removes the selected trigger output ID and marks trgMdfFlag.
            if (ltviewMicTrgOutIdCtl.SelectedIndex != -1)
            {
                tBuf.trgCfg[0].EqtIdList.RemoveAt(ltviewMicTrgOutIdCtl.SelectedIndex);
                trgMdfFlag = true;
                TrgTerminalOrEqtIndexPopUpMenuEnableCtl();

            }
        }

        private void pmentMicTrgEmptyICtl_Click(object sender, RoutedEventArgs e)
        {
            // Clears every trigger output ID when the list has entries.
            if (tBuf.trgCfg[0].EqtIdList.Count > 0)
            {
               
                {
                    tBuf.trgCfg[0].EqtIdList.Clear();
                    trgMdfFlag = true;
                    TrgTerminalOrEqtIndexPopUpMenuEnableCtl();
                }
            }
        }

        private void btnMicAppTrgCfg_Click(object sender, RoutedEventArgs e)
        {
            // Copies the form into trgCfg[0]. flag is set only when a TrgMode bit or a field
            // really differs; for example, TrgMode 0x01 with business checked becomes 0x03 and
            // sets flag.
            bool flag = false;
            if (trgEnableCtl.IsChecked == true)
            {
                if ((tBuf.trgCfg[0].TrgMode & 0x1) == 0)
                {
                    tBuf.trgCfg[0].TrgMode |= 0x1;
                    flag = true;
                }
            }
            else
            {
                if ((tBuf.trgCfg[0].TrgMode & 0x1) > 0)
                {
                    tBuf.trgCfg[0].TrgMode &= ~0x1;
                    flag = true;
                }
            }
            // Delay, group address, port, priority and volume are parsed from the text boxes here,
            // because their key handlers only check them.
            if (trgDelayTimeEdit.Text != tBuf.trgCfg[0].DelayTime.ToString())
            {
                flag = true;
                tBuf.trgCfg[0].DelayTime = int.Parse(trgDelayTimeEdit.Text);
            }
            if (radioBtnBusinessCtl.IsChecked == true)
            {
                if ((tBuf.trgCfg[0].TrgMode & 0x2) == 0)
                {
                    tBuf.trgCfg[0].TrgMode |= 0x2;
                    flag = true;
                }
            }
            else
            {
                if ((tBuf.trgCfg[0].TrgMode & 0x2) > 0)
                {
                    tBuf.trgCfg[0].TrgMode &= ~0x2;
                    flag = true;
                }
            }
            if (radioBtnActionOpenCtl.IsChecked == true)
            {
                if ((tBuf.trgCfg[0].TrgMode & 0x4) == 0)
                {
                    tBuf.trgCfg[0].TrgMode |= 0x4;
                    flag = true;
                }
            }
            else
            {
                if ((tBuf.trgCfg[0].TrgMode & 0x4) > 0)
                {
                    tBuf.trgCfg[0].TrgMode &= ~0x4;
                    flag = true;
                }
            }
            if (radionBtnMomentaryCtl.IsChecked == true)
            {
                if ((tBuf.trgCfg[0].TrgMode & 0x8) == 0)
                {
                    tBuf.trgCfg[0].TrgMode |= 0x8;
                    flag = true;
                }
            }
            else
            {
                if ((tBuf.trgCfg[0].TrgMode & 0x8) > 0)
                {
                    tBuf.trgCfg[0].TrgMode &= ~0x8;
                    flag = true;
                }
            }
            if (radionBtnRelayOpenCtl.IsChecked == true)
            {
                if ((tBuf.trgCfg[0].TrgMode & 0x10) == 0)
                {
                    tBuf.trgCfg[0].TrgMode |= 0x10;
                    flag = true;
                }
            }
            else
            {
                if ((tBuf.trgCfg[0].TrgMode & 0x10) > 0)
                {
                    tBuf.trgCfg[0].TrgMode &= ~0x10;
                    flag = true;
                }
            }
            
            // Message type and play mode are stored as combo indexes.
            if (tBuf.trgCfg[0].MsgType != (byte)cbocTrgMsgCtl.SelectedIndex)
            {
                flag = true;
                tBuf.trgCfg[0].MsgType = (byte)cbocTrgMsgCtl.SelectedIndex;
            }
            if (tBuf.trgCfg[0].PlayMode != (byte)cboxPlayModeCtl.SelectedIndex)
            {
                tBuf.trgCfg[0].PlayMode = (byte)cboxPlayModeCtl.SelectedIndex;
                flag = true;
            }

            if (tBuf.trgCfg[0].GrpIP.ToString() != tboxTrgGrpAdrCtl.Text)
            {
                tBuf.trgCfg[0].GrpIP = IPAddress.Parse(tboxTrgGrpAdrCtl.Text);
                flag = true;
            }
            if (tBuf.trgCfg[0].GrpPort.ToString() != tboxTrgGrpPortCtl.Text)
            {
                tBuf.trgCfg[0].GrpPort = int.Parse(tboxTrgGrpPortCtl.Text);
                flag = true;
            }

            
            if (tBuf.trgCfg[0].NetAudioPri.ToString() != tboxMicTrgOutPriCtl.Text)
            {
                tBuf.trgCfg[0].NetAudioPri = byte.Parse(tboxMicTrgOutPriCtl.Text);
                flag = true;
            }

            if (tBuf.trgCfg[0].Vol.ToString() != tboxMicTrgOutVolCtl.Text)
            {
                tBuf.trgCfg[0].Vol = byte.Parse(tboxMicTrgOutVolCtl.Text);
                flag = true;
            }
            // ---------------send-----

            if (trgTuneListMdfFlag == true)
            {
                // The changed lists are written to XML under the MAC with trigger number 1, tune
                // list first.
                XmlOperation.MdfTrgTuneOrTerminalList(tBuf.EqtMac, 1, tBuf.trgCfg[0].TuneList, tBuf.trgCfg[0].OutTerminalList, eXmlTrgMdfType.TUNE_LIST);
            }
            if (trgTerminalMfdFlag == true)
            {
                XmlOperation.MdfTrgTuneOrTerminalList(tBuf.EqtMac, 1, tBuf.trgCfg[0].TuneList, tBuf.trgCfg[0].OutTerminalList, eXmlTrgMdfType.TERMINAL_LIST);
            }
            // The config command with code 0x20 goes out when any field or list changed. The
            // message shows only when nothing at all changed; a change to the XML lists alone
            // writes XML without sending or showing the message. All three flags are then cleared.
            if (flag == true || trgMdfFlag == true)
            {
                CommFunction.SendEqtCfgCmd(tBuf, tBuf.EqtIpAdr, (int)tBuf.EqtPort, 0x20);//发送开始命令
            }
            else if (trgTuneListMdfFlag == false && trgTerminalMfdFlag == false)
                MessageBox.Show(FindResource("cfg_eqt_net_attributes_pp") as string, TryFindResource("pangel_TIPS") as string, MessageBoxButton.OK, MessageBoxImage.Asterisk);
            trgTuneListMdfFlag = false;
            trgTerminalMfdFlag = false;
            trgMdfFlag = false;
        }

        private void btnAECSureCtl_Click(object sender, RoutedEventArgs e)
        {
            // When the terminal has a saved AEC state, the coefficient command is sent only after
            // the user confirms with OK; otherwise it is sent directly.
            bool AecFlag = true;
            if (tBuf.Aec_save_flag == true)
            {
                AecFlag = MessageBox.Show(TryFindResource("eqt_aec_in") as string, TryFindResource("eqt_aec_wn") as string, MessageBoxButton.OKCancel, MessageBoxImage.Asterisk) == MessageBoxResult.OK ? true : false;
            }
            if (AecFlag == true)
            {
                CommFunction.SendAecCoefficientCmd(tBuf);
            }
        }
        #endregion
        #region terminal management
        private void UpMicTmnMagerUI()
        {
            // Remove-all needs at least one entry; add is disabled above 200 entries; the count
            // label is blank for 0.
            pmenuMicRemoveAllTerminalCfg.IsEnabled = ltviewMicTerminalIDCfg.Items.Count > 0 ? true : false;
            pmenuMicAddTerminalCfg.IsEnabled = ltviewMicTerminalIDCfg.Items.Count > 200 ? false : true;
            lbSelCtn.Content = ltviewMicTerminalIDCfg.Items.Count > 0 ? ltviewMicTerminalIDCfg.Items.Count.ToString() : "";
        }
        private void DelSelectionTerminalID()
        {
            // Removes the selected managed terminal, marks the manager as modified and refreshes
            // the menus and count.
            if (ltviewMicTerminalIDCfg.SelectedIndex >= 0)
            {
                tBuf.internetMic.micTmnMager.tmnMager.RemoveAt(ltviewMicTerminalIDCfg.SelectedIndex);
                mdfManegerQtFlag = true;
               UpMicTmnMagerUI();
            }
        }
        private void ltviewMicTerminalIDCfg_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Double-clicking a managed terminal removes it; adding goes through the menu only.
            DelSelectionTerminalID();
        }

        private void ltviewMicTerminalIDCfg_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Delete)
            {
                DelSelectionTerminalID();
            }
        }
        private void tbGrpNumber_KeyDown(object sender, KeyEventArgs e)
        {
            // A changed group number is stored on Return or Tab; text TryParse cannot read, such
            // as "12a", is stored as 0.
            CommFunction.KeyInputSpaceDet(e);
            if (e.Key == Key.Return || e.Key == Key.Tab)
            {
                if ((tBuf.internetMic.micTmnMager.EqtGrpNum).ToString() != tbGrpNumber.Text)
                {
                    int tem = 0;
                    int.TryParse(tbGrpNumber.Text, out tem);
                    tBuf.internetMic.micTmnMager.EqtGrpNum = tem;
                    mdfManegerQtFlag = true;
                }
            }
        }
        private void tbGrpNumber_LostFocus(object sender, RoutedEventArgs e)
        {
            // Same store on focus loss, with unreadable text becoming 0.
            if ((tBuf.internetMic.micTmnMager.EqtGrpNum).ToString() != tbGrpNumber.Text)
            {
                int tem = 0;
                int.TryParse(tbGrpNumber.Text, out tem);
                tBuf.internetMic.micTmnMager.EqtGrpNum = tem;
                mdfManegerQtFlag = true;
            }
        }
        private void pmenuMicAddTerminalCfg_Click(object sender, RoutedEventArgs e)
        {
            // Target 3, with the manager flag set on the request. The modified flag and the menu
            // refresh run here, right after raising the event.
            callBackType = 3;
            if (GetSystTerminalHandlerMsg != null)
            {
                CIntercomDestEqtPar tem = new CIntercomDestEqtPar();
                tem.eqtMangerFlag = true;
                tem.eqt_type = 9;
                tem.enableFilter = false;
                GetSystTerminalHandlerMsg(tem, e);
                mdfManegerQtFlag = true;
                UpMicTmnMagerUI();
            }
        }
        private void pmenuMicDelTerminalCfg_Click(object sender, RoutedEventArgs e)
        {
            DelSelectionTerminalID();
        }

        private void pmenuMicRemoveAllTerminalCfg_Click(object sender, RoutedEventArgs e)
        {
            // Empties the managed terminal list when the shown list has entries.
            if (ltviewMicTerminalIDCfg.Items.Count > 0)
            {
                tBuf.internetMic.micTmnMager.tmnMager.Clear();
                mdfManegerQtFlag = true;
                UpMicTmnMagerUI();
            }
        }
        private void btnMicManegerTerminalAppCfg_Click(object sender, RoutedEventArgs e)
        {

            // Clears the flag, then sends one sync command for the whole managed terminal list.
            if (mdfManegerQtFlag == true)
            {
                mdfManegerQtFlag = false;
                CommFunction.SynMicTerminalManagerCfgCmd(tBuf, eServerCmd.GRP_STREAM_TTS, 0);
            }
            else
            {
                MessageBox.Show(FindResource("cfg_eqt_net_attributes_pp") as string, TryFindResource("pangel_TIPS") as string, MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
        }

        private void epMicTerminalMageCfg_Collapsed(object sender, RoutedEventArgs e)
        {
            // The count label is hidden while the manager section is collapsed and shown again on
            // expand.
            lbSelCtn.Visibility = Visibility.Hidden;
        }

        private void epMicTerminalMageCfg_Expanded(object sender, RoutedEventArgs e)
        {
            lbSelCtn.Visibility = Visibility.Visible;
        }
        #endregion


    }
}
