/*
 * Lets the user edit one paging microphone's settings and push them to the device: prompt tones,
 * tone and volume sliders, microphone groups, remote trigger settings and the echo-cancellation
 * coefficients. InitParameterAndUpUI must run first, because it stores the terminal record in tBuf
 * and every handler reads or changes that object. Prompt tones and sliders send a configuration
 * command as soon as they change. Group and trigger edits only raise modification flags until the
 * matching Apply button sends them. Terminal picking goes out through the
 * GetSystTerminalHandlerMsg event, and the picked terminals come back through
 * GetSpecifyTerminalCallback, which uses callBackType to choose the target list.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.IO;
using System.Net;
using Microsoft.Win32;
using SelmeTro;
using SelmeTro.TermianlEqtInfo;
using SelmeTro.Terminal;

namespace SelmeTro.TerminalConfig
{
    /// <summary>
    /// PagingMic.xaml 的交互逻辑
    /// </summary>
    public partial class PagingMic : Page
    {
        /// <summary>
        /// Raised to ask the host for a terminal selection; the sender is a CIntercomDestEqtPar
        /// with eqt_type 10 and enableFilter false, and nothing is sent if no handler is attached.
        /// </summary>
        public event EventHandler GetSystTerminalHandlerMsg;

        /// <summary>
        /// Embedded child control for the common terminal parameters; InitParameterAndUpUI fills it
        /// from tBuf and puts it into spEqtComParam.
        /// </summary>
        public TermianlComm tcomp = new TermianlComm();
        /// <summary>
        /// Embedded child control for network attributes; InitParameterAndUpUI fills it and puts it
        /// into spTerminalNetAtbCtl.
        /// </summary>
        public EqtNetworkAttributes netAtrb = new EqtNetworkAttributes();
        /// <summary>
        /// Terminal record being edited; it stays null until InitParameterAndUpUI runs, which is
        /// why the slider and tree handlers check for null first.
        /// </summary>
        CTerminalInfo tBuf = null;
        Byte msgType = 0;

        /// <summary>
        /// TreeViewItems for the groups, kept in the same order as tvRmMicGrpCtl.Items and
        /// tBuf.rmMic.micGrp, so one index refers to the same group in all three collections.
        /// </summary>
        private ObservableCollection<TreeViewItem> grpCfg;
        /// <summary>
        /// Index of the selected group in grpCfg and micGrp, or -1 when there is none; the member
        /// list and the callback index micGrp with it.
        /// </summary>
        private int curSelGrpIndex;
        /// <summary>
        /// Set by any group edit; btnMicGrpAppCfg_Click sends the groups only while it is true and
        /// then clears it.
        /// </summary>
        private Boolean grpMdfFlag;
        /// <summary>
        /// Marks a change to the trigger tune file list; on apply this writes the list to XML but
        /// does not send the device command by itself.
        /// </summary>
        private Boolean trgTuneListMdfFlag = false;
        /// <summary>
        /// Marks a change to the trigger output terminal list; on apply this writes that list to
        /// XML.
        /// </summary>
        private Boolean trgTerminalMfdFlag = false;
        /// <summary>
        /// Marks a change to trigger data that the device command carries; on apply this forces the
        /// command to be sent.
        /// </summary>
        private Boolean trgMdfFlag = false;
        /// <summary>
        /// Set on left button down over the song list and cleared on button up, leave or the next
        /// mouse move, so a drag starts only on the first move after a press.
        /// </summary>
        private Boolean trgBtnPushFlag = false;
        /// <summary>
        /// Selects the target list for GetSpecifyTerminalCallback: 0 is the selected group's member
        /// list and 1 is a trigger output list; each add action sets it before raising the event.
        /// </summary>
        private int callBackType = 0;
        /// <summary>
        /// Index of the song list row under the cursor during a drag, or -1; DragOver sets it and
        /// Drop reads it.
        /// </summary>
        private int trgItemUnderDragCursor = -1;

        public PagingMic()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Binds every control to the given terminal and rebuilds the group tree and trigger lists;
        /// call it before any handler runs, and call it again to switch to another terminal.
        /// </summary>
        public void InitParameterAndUpUI(CTerminalInfo tinfo)
        {
            this.tBuf = tinfo;

            tcomp.InitCommUI(tBuf);
            // The child controls are created once with the page, so they are added only on the
            // first call and refilled on later calls.
            if (this.spEqtComParam.Children.Count == 0)
            {
                this.spEqtComParam.Children.Add(tcomp);
            }

			#region 寻呼话筒音量参数
            // The prompt checkboxes bind to rmMic; checkPrompt_Click packs their states into
            // rmMic.PromptCfg.
            this.checkPagingUp.DataContext = tBuf.rmMic;
            this.checkPagingDw.DataContext = tBuf.rmMic;
            this.checkCalling.DataContext = tBuf.rmMic;
            this.checkCalled.DataContext = tBuf.rmMic;
            this.checkNotAck.DataContext = tBuf.rmMic;
            this.checkBusy.DataContext = tBuf.rmMic;
            this.checkCanelCalling.DataContext = tBuf.rmMic;
            // The tone frequency sliders and the monitor volume bind to the terminal record, while
            // the tone level and call volume sliders bind to rmMic, matching the objects their
            // handlers change.
            this.sliderTreblfCtl.DataContext = tBuf;
            this.sliderBassfCtl.DataContext = tBuf;
            this.sliderTreblCtl.DataContext = tBuf.rmMic;
            this.sliderBassCtl.DataContext = tBuf.rmMic;
            this.sliderIntercomMonitorVolCtl.DataContext = tBuf;
            // The ValueChanged handlers send only when the slider differs from the stored value,
            // so setting the slider to the stored volume here sends nothing.
            this.sliderIntercomPCVolCtl.Value = tBuf.rmMic.CallOrPagingMicVolume;
            this.sliderIntercomPCVolCtl.DataContext = tBuf.rmMic;
            this.sliderIntercomSpVolCtl.Value = tBuf.rmMic.CallSpVolume;
            this.sliderIntercomSpVolCtl.DataContext = tBuf.rmMic;
			#endregion

			#region 话筒组
            // Tree and grpCfg are rebuilt in step from rmMic.micGrp so the shared index rule
            // holds; each item shows the group name with the strTerminalGrp image.
            grpCfg = new ObservableCollection<TreeViewItem>();
            tvRmMicGrpCtl.Items.Clear();
            foreach (CSystCfgMicGrp it in tBuf.rmMic.micGrp)
            {
                TreeViewItem myItem = CommFunction.GetTreeView(it.GrpName, Properties.Settings.Default.strTerminalGrp, PSubActiveEnum.TITLE_ITEMS, eDisplayImageSize.IMAGE_SIZE_16);
                tvRmMicGrpCtl.Items.Add(myItem);
                grpCfg.Add(myItem);
            }

            // The first group is selected and its members are shown when groups exist; with none,
            // curSelGrpIndex is -1 and the member list is left empty and disabled.
            if (tBuf.rmMic.micGrp.Count > 0)
            {
                curSelGrpIndex = 0;
                ltviewMicGrpOutTICtl.ItemsSource = tBuf.rmMic.micGrp[curSelGrpIndex].GrpEqtIdList;
            }
            else
            {
                curSelGrpIndex = -1;
                ltviewMicGrpOutTICtl.ItemsSource = null;
            }
            ltviewMicGrpOutTICtl.IsEnabled = (tBuf.rmMic.micGrp.Count > 0);
            // Menu states depend on grpCfg and curSelGrpIndex, so they are refreshed only after
            // both are set.
            GrpQtPopMenuUICtl();
            GrpEqtIdPopMenuUICtl();
			#endregion

            netAtrb.InitEqtNetworkAttributesUI(tBuf);
            if (this.spTerminalNetAtbCtl.Children.Count == 0)
            {
                this.spTerminalNetAtbCtl.Children.Add(netAtrb);
            }

			#region 远程触发设置
            // TrgMode is a bit set read here and written back by btnMicAppTrgCfg_Click; for
            // example 0x05 gives enabled, emergency, open action, toggle and relay close.
            Boolean flagbuf = (tBuf.trgCfg[0].TrgMode & 0x01) > 0 ? true : false; // 使能之当前状态
            trgEnableCtl.IsChecked = flagbuf;

            flagbuf = (tBuf.trgCfg[0].TrgMode & 0x02) > 0 ? true : false; // 业务优先属性
            // Each clear bit checks the first radio button of its pair; for bit 0x02, a clear bit
            // means emergency and a set bit means business.
            radioBtnEmergencyCtl.IsChecked = !flagbuf;
            radioBtnBusinessCtl.IsChecked = flagbuf;

            flagbuf = (tBuf.trgCfg[0].TrgMode & 0x04) > 0 ? true : false; // 动作类型属性
            radioBtnActionShortCtl.IsChecked = !flagbuf;
            radioBtnActionOpenCtl.IsChecked = flagbuf;

            flagbuf = (tBuf.trgCfg[0].TrgMode & 0x08) > 0 ? true : false; // 操作属性
            radionBtnToggleCtl.IsChecked = !flagbuf;
            radionBtnMomentaryCtl.IsChecked = flagbuf;

            flagbuf = (tBuf.trgCfg[0].TrgMode & 0x10) > 0 ? true : false; // 继电属性
            radionBtnRelayOpenCtl.IsChecked = flagbuf;
            radionBtnRelayCloseCtl.IsChecked = !flagbuf;

            trgDelayTimeEdit.DataContext = tBuf.trgCfg[0];
            cbocTrgMsgCtl.DataContext = tBuf.trgCfg[0];
            cboxPlayModeCtl.DataContext = tBuf.trgCfg[0];

            // Holds the trigger message type as read at load time.
            msgType = tBuf.trgCfg[0].MsgType;

            tboxTrgGrpAdrCtl.DataContext = tBuf.trgCfg[0];
            tboxTrgGrpPortCtl.DataContext = tBuf.trgCfg[0];
            tboxMicTrgOutPriCtl.DataContext = tBuf.trgCfg[0];
            tboxMicTrgOutVolCtl.DataContext = tBuf.trgCfg[0];
            // Song and output-terminal lists belong to message type 1, and the SD tune index and
            // output ID lists belong to the other types; BassUseSelTypeSetCtlUI picks which pair
            // is shown.
            this.ltviewMicTrgSongListCtl.ItemsSource = tBuf.trgCfg[0].TuneList;
            this.ltviewMicTrgOutTerminalCtl.ItemsSource = tBuf.trgCfg[0].OutTerminalList;

            this.ltviewMicTrgSdTuneListCtl.ItemsSource = tBuf.trgCfg[0].TuenIndexList;
            this.ltviewMicTrgOutIdCtl.ItemsSource = tBuf.trgCfg[0].EqtIdList;
            // Visibility follows the message-type combo, then the trigger menus are set from list
            // counts, and TrgCtlEnableOrDisable applies the enable checkbox last so a disabled
            // trigger wins over the type layout.
            BassUseSelTypeSetCtlUI();
            TrgTuneOrTuneIndexPopUpMenuEnableCtl();
            TrgTerminalOrEqtIndexPopUpMenuEnableCtl();
            // Passing true for handledEventsToo lets this handler run even after the ListView has
            // handled the click for selection; it arms the drag flag.
            this.ltviewMicTrgSongListCtl.AddHandler(ListView.MouseLeftButtonDownEvent, new MouseButtonEventHandler(ltviewMicTrgSongListCtl_MouseLeftButtonDown), true);

            TrgCtlEnableOrDisable(trgEnableCtl.IsChecked == true ? true : false);
			#endregion
        }

        #region 话筒参数
        /// <summary>
        /// Packs the seven prompt checkboxes into bits 0x01 to 0x40 of rmMic.PromptCfg, then sends
        /// the configuration with code 8.
        /// </summary>
        private void checkPrompt_Click(object sender, RoutedEventArgs e)
        {
            if (this.checkPagingDw.IsChecked == true)
            {
                // Each checkbox ORs in its bit when checked and ANDs with the inverse mask when
                // not; for example PromptCfg 0x03 with paging-down cleared becomes 0x03 & 0xfe =
                // 0x02.
                tBuf.rmMic.PromptCfg |= 0x01;
            }
            else
            {
                tBuf.rmMic.PromptCfg &= 0xfe;
            }

            if (this.checkPagingUp.IsChecked == true)
            {
                tBuf.rmMic.PromptCfg |= 0x02;
            }
            else
            {
                tBuf.rmMic.PromptCfg &= 0xfd;
            }

            if (this.checkCalling.IsChecked == true)
            {
                tBuf.rmMic.PromptCfg |= 0x04;
            }
            else
            {
                tBuf.rmMic.PromptCfg &= 0xfb;
            }

            if (this.checkCalled.IsChecked == true)
            {
                tBuf.rmMic.PromptCfg |= 0x08;
            }
            else
            {
                tBuf.rmMic.PromptCfg &= 0xf7;
            }

            if (this.checkNotAck.IsChecked == true)
            {
                tBuf.rmMic.PromptCfg |= 0x10;
            }
            else
            {
                tBuf.rmMic.PromptCfg &= 0xef;
            }

            if (this.checkBusy.IsChecked == true)
            {
                tBuf.rmMic.PromptCfg |= 0x20;
            }
            else
            {
                tBuf.rmMic.PromptCfg &= 0xdf;
            }

            if (this.checkCanelCalling.IsChecked == true)
            {
                tBuf.rmMic.PromptCfg |= 0x40;
            }
            else
            {
                tBuf.rmMic.PromptCfg &= 0xbf;
            }

            // The whole byte is rebuilt on each click, so every prompt bit is sent from the
            // checkboxes' current state, not only the one that changed.
            CommFunction.SendEqtCfgCmd(tBuf, tBuf.EqtIpAdr, (int)tBuf.EqtPort, 8);

        }
        
        #endregion


        #region 音量调节参数
        /// <summary>
        /// ValueChanged can fire while the XAML sets the slider's first value, before tBuf exists,
        /// so the handler returns early then.
        /// </summary>
        private void sliderTreblfCtl_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if(tBuf == null)
            {
                return;
            }

            // Sends code 16 only when the truncated byte value really changes, so small drags
            // inside the same integer do not repeat the command.
            if (tBuf.EqTrebf != (byte)sliderTreblfCtl.Value)
            {
                tBuf.EqTrebf = (byte)sliderTreblfCtl.Value;
                CommFunction.SendEqtCfgCmd(tBuf, tBuf.EqtIpAdr, (int)tBuf.EqtPort, 16);
            }       
        }

        private void sliderTreblCtl_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (tBuf == null)
            {
                return;
            }

            // Treble level is cast to sbyte so a negative slider value keeps its sign, for example
            // -3.0 gives -3, while the other levels are cast to byte.
            if (tBuf.rmMic.Treb_vol != (sbyte)sliderTreblCtl.Value)
            {
                tBuf.rmMic.Treb_vol = (sbyte)sliderTreblCtl.Value;
                CommFunction.SendEqtCfgCmd(tBuf, tBuf.EqtIpAdr, (int)tBuf.EqtPort, 16);
            }
        }

        private void sliderBassfCtl_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (tBuf == null)
            {
                return;
            }

            if (tBuf.EqBassf != (byte)sliderBassfCtl.Value)
            {
                tBuf.EqBassf = (byte)sliderBassfCtl.Value;
                CommFunction.SendEqtCfgCmd(tBuf, tBuf.EqtIpAdr, (int)tBuf.EqtPort, 16);
            }
        }

        private void sliderBassCtl_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (tBuf == null)
            {
                return;
            }

            if (tBuf.rmMic.Bass_vol != (byte)sliderBassCtl.Value)
            {
                tBuf.rmMic.Bass_vol = (byte)sliderBassCtl.Value;
                CommFunction.SendEqtCfgCmd(tBuf, tBuf.EqtIpAdr, (int)tBuf.EqtPort, 16);
            }
        }

        #region 对讲
        /// <summary>
        /// The monitor volume is a terminal-level value sent through SendSpeicyEqtCtlCmd, not
        /// through the code 16 configuration command the other sliders use.
        /// </summary>
        private void sliderIntercomMonitorVolCtl_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (tBuf == null)
            {
                return;
            }

            if (tBuf.EqtVolume != (byte)sliderIntercomMonitorVolCtl.Value)
            {
                tBuf.EqtVolume = (byte)sliderIntercomMonitorVolCtl.Value;
                CommFunction.SendSpeicyEqtCtlCmd(tBuf, 1, null, 1);
            }
        }
        private void sliderIntercomPCVolCtl_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (tBuf == null)
            {
                return;
            }

            if (tBuf.rmMic.CallOrPagingMicVolume != (byte)sliderIntercomPCVolCtl.Value)
            {
                tBuf.rmMic.CallOrPagingMicVolume = (byte)sliderIntercomPCVolCtl.Value;
                CommFunction.SendEqtCfgCmd(tBuf, tBuf.EqtIpAdr, (int)tBuf.EqtPort, 16);
            }
        }
        private void sliderIntercomSpVolCtl_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (tBuf == null)
            {
                return;
            }

            if (tBuf.rmMic.CallSpVolume != (byte)sliderIntercomSpVolCtl.Value)
            {
                tBuf.rmMic.CallSpVolume = (byte)sliderIntercomSpVolCtl.Value;
                CommFunction.SendEqtCfgCmd(tBuf, tBuf.EqtIpAdr, (int)tBuf.EqtPort, 16);
            }
        }
        #endregion
        #endregion

        #region 话筒组
        /// <summary>
        /// Finds the selected tree item and stores its index; if none is selected it selects the
        /// first group and uses 0, and with no groups it sets -1.
        /// </summary>
        void GrpSearchCureSelFnkey()
        {
            if (grpCfg.Count > 0)
            {
                for (byte i = 0; i < grpCfg.Count; i++)
                {
                    if (grpCfg[i].IsSelected == true)
                    {
                        curSelGrpIndex = i;
                        return;
                    }
                }

                // Selecting an item raises SelectedItemChanged, so the member list gets rebound to
                // group 0 there as well.
                grpCfg[0].IsSelected = true;
                curSelGrpIndex = 0;
            }
            else
            {
                curSelGrpIndex = -1;
            }
        }

        /// <summary>
        /// Removes the selected member from the current group and refreshes the member menus; this
        /// needs a valid curSelGrpIndex, which the list only has while it is enabled.
        /// </summary>
        private void pmentMicGrpDelOutputTICtl_Click(object sender, RoutedEventArgs e)
        {
            if (ltviewMicGrpOutTICtl.SelectedIndex != -1)
            {
                tBuf.rmMic.micGrp[curSelGrpIndex].GrpEqtIdList.RemoveAt(ltviewMicGrpOutTICtl.SelectedIndex);
                GrpEqtIdPopMenuUICtl();
                grpMdfFlag = true;
            }
        }
        /// <summary>
        /// Clears every member of the current group; an empty group is left as it is and no change
        /// is flagged.
        /// </summary>
        private void pmentMicGrpEmptyICtl_Click(object sender, RoutedEventArgs e)
        {
            if (tBuf.rmMic.micGrp[curSelGrpIndex].GrpEqtIdList.Count > 0)
            {
                tBuf.rmMic.micGrp[curSelGrpIndex].GrpEqtIdList.Clear();
                GrpEqtIdPopMenuUICtl();
                grpMdfFlag = true;
            }
        }

        /// <summary>
        /// Double-click on empty space asks the host for terminals to add to the group;
        /// double-click on a row removes that member. Exceptions from either path are swallowed.
        /// </summary>
        private void ltviewMicGrpOutTICtl_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (ltviewMicGrpOutTICtl.SelectedIndex == -1)
                {
                    // Set before raising the event so the returning terminals go into the group
                    // member list.
                    callBackType = 0;   //掌咪组内
                    if (GetSystTerminalHandlerMsg != null)
                    {
                        CIntercomDestEqtPar buf = new CIntercomDestEqtPar();
                        buf.eqt_type = 10;
                        buf.enableFilter = false;
                        GetSystTerminalHandlerMsg(buf, e);
                    }
                }
                else
                {
                    tBuf.rmMic.micGrp[curSelGrpIndex].GrpEqtIdList.RemoveAt(ltviewMicGrpOutTICtl.SelectedIndex);
                    GrpEqtIdPopMenuUICtl();
                    grpMdfFlag = true;
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Delete removes the selected member and then selects the last remaining one, so pressing
        /// Delete again keeps removing entries until the group is empty.
        /// </summary>
        private void ltviewMicGrpOutTICtl_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Delete)
            {
                pmentMicGrpDelOutputTICtl_Click(null, null);

                if (tBuf.rmMic.micGrp[curSelGrpIndex].GrpEqtIdList.Count > 0)
                {
                    ltviewMicGrpOutTICtl.SelectedIndex = (tBuf.rmMic.micGrp[curSelGrpIndex].GrpEqtIdList.Count - 1);
                }
            }
        }

        /// <summary>
        /// Rename callback: it ignores an unchanged name, rebuilds the selected tree item's header
        /// with the default group image and a label, and stores the full name on the group.
        /// </summary>
        void GroupGetName(object newName)
        {
            string name = newName as string;
            if(name == tBuf.rmMic.micGrp[curSelGrpIndex].GrpName)
            {
                return;
            }

            // The header is cleared and rebuilt from a new StackPanel, not edited in place.
            TreeViewItem item = tvRmMicGrpCtl.SelectedItem as TreeViewItem;
            item.Header = null;

            StackPanel sp = new StackPanel();
            sp.Orientation = Orientation.Horizontal;

            Image im = new Image();
            im.Height = 16;
            im.Source = new BitmapImage(new Uri(Properties.Settings.Default.strDefaultGrpPatch, UriKind.Relative));

            Label lb = new Label();

            // The label shows at most 12 characters while GrpName keeps the full text; for example
            // "Lobby speakers north" shows as "Lobby speake".
            if (name.Length <= 12)
            {
                lb.Content = name;
            }
            else
            {
                lb.Content = name.Substring(0, 12);
            }

            sp.Children.Add(im);
            sp.Children.Add(lb);

            item.Header = sp;
            tBuf.rmMic.micGrp[curSelGrpIndex].GrpName = name;

            grpMdfFlag = true;

        }

        /// <summary>
        /// Settles the selection, then opens the modal rename dialog seeded with the current name;
        /// the dialog's ReNameHandlerMsg passes the new name to GroupGetName.
        /// </summary>
        void GrpRenameProcess()
        {
            GrpSearchCureSelFnkey();
            if (curSelGrpIndex == -1)
            {
                return;
            }

            RenameObj win = new RenameObj(tBuf.rmMic.micGrp[curSelGrpIndex].GrpName);
            win.ReNameHandlerMsg += new EventHandler(delegate(Object para, EventArgs ev)
            {
                GroupGetName(para);
            });
            // ShowDialog blocks until the dialog closes, so any rename has already been applied
            // when it returns.
            win.ShowDialog();
            win.ReNameHandlerMsg -= new EventHandler(delegate(Object para, EventArgs ev)
            {
                GroupGetName(para);
            });
        }

        /// <summary>
        /// Double-clicking the group tree renames the selected group.
        /// </summary>
        private void tvIntercomMicGrpCtl_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            GrpRenameProcess();
        }

        /// <summary>
        /// Delete in the tree removes the selected group through the same path as the context menu.
        /// </summary>
        private void tvIntercomMicGrpCtl_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Delete)
            {
                pmentRemovSpecifyMicGrpCtl_Click(sender, null);
            }
        }

        /// <summary>
        /// Only a change of selected index rebinds the member list, so reselecting the same group
        /// does not rebind it.
        /// </summary>
        private void tvIntercomMicGrpCtl_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (tBuf == null)
            {
                return;
            }

            // grpCfg matches the tree's item order, so the position of the selected item is also
            // its index in micGrp.
            for (int i = 0; i < grpCfg.Count; i++)
            {
                if (grpCfg[i].IsSelected == true)
                {
                    if (curSelGrpIndex != i)
                    {
                        curSelGrpIndex = i;
                        ltviewMicGrpOutTICtl.IsEnabled = true;
                        ltviewMicGrpOutTICtl.ItemsSource = tBuf.rmMic.micGrp[curSelGrpIndex].GrpEqtIdList;
                    }
                    return;
                }
            }
        }

        /// <summary>
        /// The delete and empty member items are enabled only when a group is selected and has at
        /// least one member.
        /// </summary>
        void GrpEqtIdPopMenuUICtl()
        {
            if (curSelGrpIndex != -1)
            {
                Boolean IsEnabled = (tBuf.rmMic.micGrp[curSelGrpIndex].GrpEqtIdList.Count > 0) ? true : false;
                pmentMicGrpDelOutputTICtl.IsEnabled = IsEnabled;
                pmentMicGrpEmptyICtl.IsEnabled = IsEnabled;
            }
            else
            {
                pmentMicGrpDelOutputTICtl.IsEnabled = false;
                pmentMicGrpEmptyICtl.IsEnabled = false;
            }
        }

        /// <summary>
        /// Raises the terminal request for the group member list; the members arrive later through
        /// GetSpecifyTerminalCallback with callBackType 0.
        /// </summary>
        private void pmenuMicGrpAddOutputTICtl_Click(object sender, RoutedEventArgs e)
        {
            callBackType = 0;   //掌咪组内
            if (GetSystTerminalHandlerMsg != null)
            {
                CIntercomDestEqtPar buf = new CIntercomDestEqtPar();
                buf.eqt_type = 10;
                buf.enableFilter = false;
                GetSystTerminalHandlerMsg(buf, e);
            }
            // Sets grpMdfFlag even when no terminal is returned, so a later apply still sends the
            // groups.
            GrpEqtIdPopMenuUICtl();
            grpMdfFlag = true;
        }

        /// <summary>
        /// Adding is disabled at 64 groups, and rename, remove, remove all and the member list are
        /// enabled only while at least one group exists.
        /// </summary>
        void GrpQtPopMenuUICtl()
        {
            Boolean IsEnabled = (grpCfg.Count > 0) ? true : false;
            pmentAddMicGrpCtl.IsEnabled = ((grpCfg.Count == 64) ? false : true);
            pmentMicGrpRenameCtl.IsEnabled = IsEnabled;
            pmentRemovSpecifyMicGrpCtl.IsEnabled = IsEnabled;
            pmentRemovAllMicGrpCtl.IsEnabled = IsEnabled;
            ltviewMicGrpOutTICtl.IsEnabled = IsEnabled;
        }

        /// <summary>
        /// Appends a group with the given name and an empty member collection to rmMic.micGrp, so
        /// later code can index it right away.
        /// </summary>
        void GrpInitNewFunctionKeyParameter(string name)
        {
            CSystCfgMicGrp subitem = new CSystCfgMicGrp();
            subitem.GrpName = name;
            subitem.GrpEqtIdList = new ObservableCollection<CEqtIndex>();
            tBuf.rmMic.micGrp.Add(subitem);
        }

        /// <summary>
        /// Adds a group named from the default-name resource plus its ordinal, for example the
        /// third group gets the resource text followed by " 3", and selects it.
        /// </summary>
        private void pmentAddMicGrpCtl_Click(object sender, RoutedEventArgs e)
        {
            if (grpCfg.Count < 64)
            {
                string grpName = (this.TryFindResource("intercommic_default_grp_name") as String) + string.Format(" {0}", (grpCfg.Count + 1));
                TreeViewItem item = CommFunction.GetTreeView(grpName, Properties.Settings.Default.strDefaultGrpPatch, PSubActiveEnum.TITLE_ITEMS, eDisplayImageSize.IMAGE_SIZE_16);

                tvRmMicGrpCtl.Items.Add(item);
                grpCfg.Add(item);

                // The data entry is added before the item is selected, because selecting it raises
                // SelectedItemChanged, which indexes micGrp at the new position.
                GrpInitNewFunctionKeyParameter(grpName);

                item.IsSelected = true;
                grpMdfFlag = true;

                // The first group needs an explicit rebind, since the member list had no source
                // while no group existed.
                if (tBuf.rmMic.micGrp.Count == 1)
                {
                    ltviewMicGrpOutTICtl.ItemsSource = tBuf.rmMic.micGrp[curSelGrpIndex].GrpEqtIdList;
                }
                GrpQtPopMenuUICtl();

            }
        }

        /// <summary>
        /// Renames the selected group, falling back to the first one when nothing is selected.
        /// </summary>
        private void pmentMicGrpRenameCtl_Click(object sender, RoutedEventArgs e)
        {
            GrpSearchCureSelFnkey();
            if (curSelGrpIndex != -1)
            {
                GrpRenameProcess();
            }
        }

        /// <summary>
        /// Removes the selected group at the same index from micGrp, grpCfg and the tree, keeping
        /// the three in step.
        /// </summary>
        private void pmentRemovSpecifyMicGrpCtl_Click(object sender, RoutedEventArgs e)
        {
            GrpSearchCureSelFnkey();

            if (curSelGrpIndex != -1)
            {
                tBuf.rmMic.micGrp[curSelGrpIndex].GrpEqtIdList.Clear();
                tBuf.rmMic.micGrp.RemoveAt(curSelGrpIndex);
                grpCfg.RemoveAt(curSelGrpIndex);
                tvRmMicGrpCtl.Items.RemoveAt(curSelGrpIndex);
                // Resetting to -1 before selecting the last group makes SelectedItemChanged see a
                // new index and rebind the member list; for example, removing index 1 of 3 then
                // selects index 1, the former third group.
                curSelGrpIndex = -1;

                if (grpCfg.Count > 0)
                {
                    grpCfg[grpCfg.Count - 1].IsSelected = true;
                }
                pmentAddMicGrpCtl.IsEnabled = true;
                grpMdfFlag = true;
                GrpQtPopMenuUICtl();
            }
        }

        /// <summary>
        /// Removes index 0 from the tree, micGrp and grpCfg until grpCfg is empty, then marks no
        /// selection and disables the group menus.
        /// </summary>
        private void pmentRemovAllMicGrpCtl_Click(object sender, RoutedEventArgs e)
        {
            int i = 0;
            while (i < grpCfg.Count)
            {
                tvRmMicGrpCtl.Items.RemoveAt(i);
                tBuf.rmMic.micGrp.RemoveAt(i);
                grpCfg.RemoveAt(i);
            }
            curSelGrpIndex = -1;
            grpMdfFlag = true;
            GrpQtPopMenuUICtl();
        }

        /// <summary>
        /// When groups changed, sends one group command per group index, then one final call with
        /// -1; otherwise shows the nothing-changed notice.
        /// </summary>
        private void btnMicGrpAppCfg_Click(object sender, RoutedEventArgs e)
        {
            if (grpMdfFlag == true)
            {
                // The flag is cleared before sending, so a second click with no new edits shows
                // the notice.
                grpMdfFlag = false;

                for (int i = 0; i < tBuf.rmMic.micGrp.Count; i++)
                {
                    CommFunction.SynEqtGroupCfgCmd(tBuf, i);
                    // A 10 ms pause separates consecutive group commands.
                    System.Threading.Thread.Sleep(10);
                }
                CommFunction.SynEqtGroupCfgCmd(tBuf, -1);
            }
            else
            {
                MessageBox.Show(this.FindResource("cfg_eqt_net_attributes_pp") as String, this.TryFindResource("pangel_TIPS") as String, MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
        }

        #endregion

        #region 触发窗口相关
        /// <summary>
        /// Dialog callback for SD card tunes: adds each selected file not already in TuenIndexList,
        /// up to 200 entries, and stops adding at the limit.
        /// </summary>
        void UserSelMusicCallBack(ListView lv)
        {
            Boolean flag;
            foreach (CSdFilesInfo subit in lv.SelectedItems)
            {
                flag = true;
                // Duplicates are found by file name, so choosing an already listed tune adds
                // nothing.
                for (int i = 0; i < tBuf.trgCfg[0].TuenIndexList.Count; i++)
                {
                    if (tBuf.trgCfg[0].TuenIndexList[i].FileName == subit.SdFilesName)
                    {
                        flag = false;
                        break;
                    }
                }

                if (flag == true)
                {
                    if (tBuf.trgCfg[0].TuenIndexList.Count < 200)
                    {
                        CIntercomTuneIndex itemip = new CIntercomTuneIndex(0);
                        itemip.FileName = subit.SdFilesName;
                        // TuneIndex is the file's 1-based position in the terminal's SD file list;
                        // for example the third file gets 3. Without a match it keeps the value
                        // the constructor set.
                        for (int i = 0; i < tBuf.sdFileMusicInfo.Count; i++)
                        {
                            if (tBuf.sdFileMusicInfo[i].SdFilesName == subit.SdFilesName)
                            {
                                itemip.TuneIndex = (byte)(i + 1);
                                break;
                            }
                        }
                        tBuf.trgCfg[0].TuenIndexList.Add(itemip);
                        trgMdfFlag = true;
                    }
                    else
                    {
                        break;
                    }
                }
            }
            TrgTuneOrTuneIndexPopUpMenuEnableCtl();
        }
        #endregion

        #region 远程触发
        /// <summary>
        /// Fills the shell detail fields for each audio entry from startpos on, so only newly
        /// appended files are parsed and earlier entries keep their values.
        /// </summary>
        void ParseAudioFile(ObservableCollection<CAudioFileInfo> upr, int startpos)
        {
            for (int i = startpos; i < upr.Count; i++)
            {
                string openfilename = upr[i].Name;
                string statebuf = string.Empty;
                Shell32.ShellClass shellobj = new Shell32.ShellClass();

                if(openfilename != null)
                {
                    Shell32.Folder shfoload = shellobj.NameSpace(System.IO.Path.GetDirectoryName(openfilename));

                    // When the folder cannot be opened, every detail field is set to "xx" and the
                    // loop moves to the next file.
                    if(shfoload == null)
                    {
                        upr[i].Size = "xx";
                        upr[i].Type = "xx";
                        upr[i].Artists = "xx";
                        upr[i].Album = "xx";
                        upr[i].TotalPlayTime = "xx";
                        upr[i].BitRate = "xx";
                        upr[i].ProtectedState = "xx";
                        
                        continue;
                    }

                    Shell32.FolderItem shellItem = shfoload.ParseName(System.IO.Path.GetFileName(openfilename));
                    // Only shell detail columns 1, 2, 6, 14, 27, 28 and 29 are read; each maps to
                    // one field in the switch, and the other column numbers are skipped.
                    for (int j = 0; j < 30; j++)
                    {
                        if (j == 1 || j == 2 || j == 6 || j == 14 || j == 27 || j == 28 || j == 29)
                        {
                            statebuf = shfoload.GetDetailsOf(shellItem, j);
                            switch (j)
                            {
                                case 1:
                                    upr[i].Size = statebuf;
                                    break;
                                case 2:
                                    upr[i].Type = statebuf;
                                    break;
                                case 6:
                                    upr[i].Artists = statebuf;
                                    break;
                                case 14:
                                    upr[i].Album = statebuf;
                                    break;
                                case 27:
                                    upr[i].TotalPlayTime = statebuf;
                                    break;
                                case 28:
                                    upr[i].BitRate = statebuf;
                                    break;
                                case 29:
                                    upr[i].ProtectedState = statebuf;
                                    break;
                                default:
                                    break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Lays out the trigger lists by message type: type 1 shows the song and output-terminal
        /// lists and enables the group address and port; other types show the SD tune index and
        /// output ID lists instead.
        /// </summary>
        void BassUseSelTypeSetCtlUI()
        {
            if (cbocTrgMsgCtl.SelectedIndex == 1)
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

                // Types 0 and 3 disable play mode and the SD tune index list, and type 3 alone
                // keeps the output ID list enabled; other types enable all three.
                if (cbocTrgMsgCtl.SelectedIndex == 3 || cbocTrgMsgCtl.SelectedIndex == 0)
                {
                    cboxPlayModeCtl.IsEnabled = false;

                    ltviewMicTrgOutIdCtl.IsEnabled = (cbocTrgMsgCtl.SelectedIndex == 3 ? true : false);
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

        /// <summary>
        /// Enables or disables the trigger fields; when disabled, the SD tune index and output ID
        /// lists stay visible but disabled, and the song lists are hidden.
        /// </summary>
        void TrgCtlEnableOrDisable(Boolean enable_or_disable)
        {
            this.radioBtnEmergencyCtl.IsEnabled = enable_or_disable;
            this.radioBtnBusinessCtl.IsEnabled = enable_or_disable;
            this.radioBtnActionShortCtl.IsEnabled = enable_or_disable;
            this.radioBtnActionOpenCtl.IsEnabled = enable_or_disable;
            this.radionBtnToggleCtl.IsEnabled = enable_or_disable;
            this.radionBtnMomentaryCtl.IsEnabled = enable_or_disable;
            this.radionBtnRelayOpenCtl.IsEnabled = enable_or_disable;
            this.radionBtnRelayCloseCtl.IsEnabled = enable_or_disable;
            this.trgDelayTimeEdit.IsEnabled = enable_or_disable;
            this.tboxTrgGrpAdrCtl.IsEnabled = enable_or_disable;
            this.tboxTrgGrpPortCtl.IsEnabled = enable_or_disable;
            this.tboxMicTrgOutPriCtl.IsEnabled = enable_or_disable;
            this.tboxMicTrgOutVolCtl.IsEnabled = enable_or_disable;
            this.cbocTrgMsgCtl.IsEnabled = enable_or_disable;

            if (enable_or_disable == false)
            {
                this.cboxPlayModeCtl.IsEnabled = enable_or_disable;
                this.ltviewMicTrgSongListCtl.Visibility = Visibility.Hidden;
                this.ltviewMicTrgOutTerminalCtl.Visibility = Visibility.Hidden;
                this.ltviewMicTrgSdTuneListCtl.Visibility = Visibility.Visible;
                this.ltviewMicTrgOutIdCtl.Visibility = Visibility.Visible;
                this.ltviewMicTrgSdTuneListCtl.IsEnabled = false;
                this.ltviewMicTrgOutIdCtl.IsEnabled = false;
            }
            else
            {
                // When enabled, the message-type layout is applied last and can disable the group
                // address and port again for types other than 1.
                BassUseSelTypeSetCtlUI();
            }
        }



        /// <summary>
        /// The enable checkbox only changes which controls are active; TrgMode bit 0x01 changes
        /// only on apply.
        /// </summary>
        private void trgEnableCtl_Click(object sender, RoutedEventArgs e)
        {
            TrgCtlEnableOrDisable(trgEnableCtl.IsChecked == true ? true : false);
        }

        /// <summary>
        /// Return or Tab validates the delay, passing the stored delay as text and an error message
        /// resource, and moves focus to the message type only when the check returns true.
        /// </summary>
        private void trgDelayTimeEdit_KeyDown(object sender, KeyEventArgs e)
        {
            CommFunction.KeyInputSpaceDet(e);
            if (e.Key == Key.Return || e.Key == Key.Tab)
            {
                if (CommFunction.EqtTrgDelayDet(trgDelayTimeEdit, tBuf.trgCfg[0].DelayTime.ToString(), this.FindResource("amp_cfg_eqt_trg_delay_te") as String))
                {
                    cbocTrgMsgCtl.Focus();
                }
            }
        }

        private void trgDelayTimeEdit_LostFocus(object sender, RoutedEventArgs e)
        {
            CommFunction.EqtTrgDelayDet(trgDelayTimeEdit, tBuf.trgCfg[0].DelayTime.ToString(), this.FindResource("amp_cfg_eqt_trg_delay_te") as String);
        }

        /// <summary>
        /// Changing the message type relays the trigger lists out at once; MsgType itself is saved
        /// on apply.
        /// </summary>
        private void cbocTrgMsgCtl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            BassUseSelTypeSetCtlUI();
        }

        /// <summary>
        /// Focus chain: message types 1 and 2 go to play mode and the rest skip to the group
        /// address, because play mode is disabled for types 0 and 3.
        /// </summary>
        private void cbocTrgMsgCtl_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return || e.Key == Key.Tab)
            {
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

        /// <summary>
        /// Play mode goes on to the group address with its text selected.
        /// </summary>
        private void cboxPlayModeCtl_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return || e.Key == Key.Tab)
            {
                tboxTrgGrpAdrCtl.SelectAll();
                tboxTrgGrpAdrCtl.Focus();
            }

        }

        /// <summary>
        /// Address keys are filtered by KeyIpAdrInputDet; Return or Tab moves to the port only when
        /// IpAdrDet accepts the text.
        /// </summary>
        private void tboxTrgGrpAdrCtl_KeyDown(object sender, KeyEventArgs e)
        {
            CommFunction.KeyIpAdrInputDet(e);
            if (e.Key == Key.Return || e.Key == Key.Tab)
            {
                if (CommFunction.IpAdrDet(tboxTrgGrpAdrCtl, tBuf.trgCfg[0].GrpIP, this.FindResource("panel_uprogrammuladrerror") as String))
                {
                    tboxTrgGrpPortCtl.SelectAll();
                    tboxTrgGrpPortCtl.Focus();
                }
            }
        }

        private void tboxTrgGrpAdrCtl_LostFocus(object sender, RoutedEventArgs e)
        {
            CommFunction.IpAdrDet(tboxTrgGrpAdrCtl, tBuf.trgCfg[0].GrpIP, this.FindResource("panel_uprogrammuladrerror") as String);
        }

        /// <summary>
        /// The port moves on to the priority field once EqtPortDet accepts it.
        /// </summary>
        private void tboxTrgGrpPortCtl_KeyDown(object sender, KeyEventArgs e)
        {
            CommFunction.KeyInputSpaceDet(e);
            if (e.Key == Key.Return || e.Key == Key.Tab)
            {
                if (CommFunction.EqtPortDet(tboxTrgGrpPortCtl, tBuf.trgCfg[0].GrpPort.ToString(), this.FindResource("panel_uporterrp") as String))
                {
                    tboxMicTrgOutPriCtl.SelectAll();
                    tboxMicTrgOutPriCtl.Focus();
                }
            }
        }

        private void tboxTrgGrpPortCtl_LostFocus(object sender, RoutedEventArgs e)
        {
            CommFunction.EqtPortDet(tboxTrgGrpPortCtl, tBuf.trgCfg[0].GrpPort.ToString(), this.FindResource("panel_uporterrp") as String);
        }

        /// <summary>
        /// The priority moves on to the volume field once EqtPriDet accepts it.
        /// </summary>
        private void tboxMicTrgOutPriCtl_KeyDown(object sender, KeyEventArgs e)
        {
            CommFunction.KeyInputSpaceDet(e);
            if (e.Key == Key.Return || e.Key == Key.Tab)
            {
                if (CommFunction.EqtPriDet(tboxMicTrgOutPriCtl, tBuf.trgCfg[0].NetAudioPri.ToString(), this.FindResource("panel_uprierrp") as String))
                {
                    tboxMicTrgOutVolCtl.SelectAll();
                    tboxMicTrgOutVolCtl.Focus();
                }
            }
        }

        private void tboxMicTrgOutPriCtl_LostFocus(object sender, RoutedEventArgs e)
        {
            CommFunction.EqtPriDet(tboxMicTrgOutPriCtl, tBuf.trgCfg[0].NetAudioPri.ToString(), this.FindResource("panel_uprierrp") as String);
        }

        /// <summary>
        /// The volume wraps back to the delay field, closing the keyboard cycle through the trigger
        /// fields.
        /// </summary>
        private void tboxMicTrgOutVolCtl_KeyDown(object sender, KeyEventArgs e)
        {
            CommFunction.KeyInputSpaceDet(e);
            if (e.Key == Key.Return || e.Key == Key.Tab)
            {
                if (CommFunction.EqtVolDet(tboxMicTrgOutVolCtl, tBuf.trgCfg[0].Vol.ToString(), this.FindResource("panel_uvolerrp") as String))
                {
                    trgDelayTimeEdit.SelectAll();
                    trgDelayTimeEdit.Focus();
                }
            }
        }

        private void tboxMicTrgOutVolCtl_LostFocus(object sender, RoutedEventArgs e)
        {
            CommFunction.EqtVolDet(tboxMicTrgOutVolCtl, tBuf.trgCfg[0].Vol.ToString(), this.FindResource("panel_uvolerrp") as String);
        }

        /// <summary>
        /// Enables remove and empty for the tune file list and the SD tune index list, each by its
        /// own count.
        /// </summary>
        void TrgTuneOrTuneIndexPopUpMenuEnableCtl()
        {
            Boolean buf = (tBuf.trgCfg[0].TuneList.Count > 0 ? true : false);
            pmenMicTrgAudioFileRemoveCtl.IsEnabled = buf;
            pmenMicTrgAudioFileEmptyCtl.IsEnabled = buf;

            buf = ((tBuf.trgCfg[0].TuenIndexList.Count > 0) ? true : false);
            pmentMicAudioIndexRemoveCtl.IsEnabled = buf;
            pmentMicAudioIndexEmptyCtl.IsEnabled = buf;
        }
        /// <summary>
        /// Enables remove and empty for the output-terminal list and the output ID list, each by
        /// its own count.
        /// </summary>
        void TrgTerminalOrEqtIndexPopUpMenuEnableCtl()
        {
            Boolean buf = ((tBuf.trgCfg[0].OutTerminalList.Count > 0) ? true : false);
            pmenMicTrgDelOutputTCtl.IsEnabled = buf;
            pmentMicTrgEmptyCtl.IsEnabled = buf;

            buf = ((tBuf.trgCfg[0].EqtIdList.Count > 0) ? true : false);
            pmentMicTrgDelOutputTICtl.IsEnabled = buf;
            pmentMicTrgEmptyICtl.IsEnabled = buf;
        }

        /// <summary>
        /// Lets the user pick several .mp3 or .wav files, appends each one to TuneList, and parses
        /// shell details for the appended entries only.
        /// </summary>
        void TrgAddTuneFromServer()
        {
            Boolean flag = false;
            OpenFileDialog openfile = new OpenFileDialog();
            openfile.Filter = "audio files |*.mp3;*.wav;";
            openfile.Multiselect = true;

            if (openfile.ShowDialog() == true)
            {
                // The count before appending is the first new index, so ParseAudioFile skips
                // entries already parsed; for example with 4 tunes and 2 picked, parsing starts at
                // index 4.
                int tall_backBeg = tBuf.trgCfg[0].TuneList.Count;
                foreach (string upr in openfile.FileNames)
                {
                    CAudioFileInfo tuneInfo = new CAudioFileInfo();
                    tuneInfo.Name = upr;
                    tBuf.trgCfg[0].TuneList.Add(tuneInfo);
                    flag = true;
                }

                if (flag == true)
                {
                    trgMdfFlag = true;
                    trgTuneListMdfFlag = true;
                    ParseAudioFile(tBuf.trgCfg[0].TuneList, tall_backBeg);  //解析曲目属性
                }
            }
        }

        /// <summary>
        /// Double-click on a row removes that tune, and on empty space opens the file picker.
        /// </summary>
        private void ltviewMicTrgSongListCtl_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (ltviewMicTrgSongListCtl.SelectedIndex != -1)
            {
                tBuf.trgCfg[0].TuneList.RemoveAt(ltviewMicTrgSongListCtl.SelectedIndex);
                trgTuneListMdfFlag = true;
            }
            else
            {
                TrgAddTuneFromServer();
            }
            TrgTuneOrTuneIndexPopUpMenuEnableCtl();
        }

        private void pmenuMicTrgAddAudioFileCtl_Click(object sender, RoutedEventArgs e)
        {
            TrgAddTuneFromServer();
            TrgTuneOrTuneIndexPopUpMenuEnableCtl();
        }

        private void pmenMicTrgAudioFileRemoveCtl_Click(object sender, RoutedEventArgs e)
        {
            if (ltviewMicTrgSongListCtl.SelectedIndex != -1)
            {
                tBuf.trgCfg[0].TuneList.RemoveAt(ltviewMicTrgSongListCtl.SelectedIndex);
                trgTuneListMdfFlag = true;
                trgMdfFlag = true;
                TrgTuneOrTuneIndexPopUpMenuEnableCtl();
            }
        }

        /// <summary>
        /// Removes index 0 until TuneList is empty, and flags both the list and the trigger as
        /// changed even if it was already empty.
        /// </summary>
        private void pmenMicTrgAudioFileEmptyCtl_Click(object sender, RoutedEventArgs e)
        {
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
                pmenMicTrgAudioFileRemoveCtl_Click(sender, e);
            }

        }

        /// <summary>
        /// Finishes a drag reorder: the dragged tune is moved to the row recorded by DragOver;
        /// dropping with no target row, or onto its own row, does nothing.
        /// </summary>
        private void ltviewMicTrgSongListCtl_Drop(object sender, DragEventArgs e)
        {
            CAudioFileInfo subItem = e.Data.GetData(typeof(CAudioFileInfo)) as CAudioFileInfo;
            if (subItem == null)
            {
                return;
            }

            // The source index comes from the dragged object's position in the list, not from the
            // current selection, which DragOver has already moved.
            int myIndex = ltviewMicTrgSongListCtl.Items.IndexOf(subItem);
            if (trgItemUnderDragCursor == -1 || trgItemUnderDragCursor == myIndex)
            {
                return;
            }

            // Remove then insert at the target index; for example [A,B,C,D] with A dropped on row
            // 2 becomes [B,C,A,D].
            int itemUnderDragCursor = trgItemUnderDragCursor;
            CAudioFileInfo citem = tBuf.trgCfg[0].TuneList[myIndex];
            tBuf.trgCfg[0].TuneList.RemoveAt(myIndex);
            tBuf.trgCfg[0].TuneList.Insert(itemUnderDragCursor, citem);

            ltviewMicTrgSongListCtl.SelectedIndex = itemUnderDragCursor;
            trgMdfFlag = true;
            trgTuneListMdfFlag = true;
        }

        /// <summary>
        /// During a move drag, records and selects the first realized row under the mouse; with no
        /// row under it the target stays -1 and a drop is ignored.
        /// </summary>
        private void ltviewMicTrgSongListCtl_DragOver(object sender, DragEventArgs e)
        {
            trgItemUnderDragCursor = -1;
            if (e.Effects == DragDropEffects.Move)
            {
                for (int i = 0; i < ltviewMicTrgSongListCtl.Items.Count; ++i)
                {
                    ListBoxItem myListBoxItem = CommFunction.GetListViewItem(this.ltviewMicTrgSongListCtl, i);
                    if (myListBoxItem != null && CommFunction.IsMouseOverListItem(myListBoxItem))
                    {
                        trgItemUnderDragCursor = i;
                        ltviewMicTrgSongListCtl.SelectedIndex = i;
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Starts a move drag of the selected tune only on the first mouse move after a left press;
        /// the flag is then cleared, so one press starts at most one drag.
        /// </summary>
        private void ltviewMicTrgSongListCtl_MouseMove(object sender, MouseEventArgs e)
        {
            if (trgBtnPushFlag && ltviewMicTrgSongListCtl.SelectedIndex != -1)
            {
                if (e.LeftButton == MouseButtonState.Pressed)
                {
                    CAudioFileInfo data = ltviewMicTrgSongListCtl.SelectedItem as CAudioFileInfo;
                    if (data != null)
                    {
                        // DoDragDrop blocks until the drop or cancel, and DragOver and Drop run
                        // during this call.
                        DragDrop.DoDragDrop(ltviewMicTrgSongListCtl, data, DragDropEffects.Move);
                    }
                }
            }
            trgBtnPushFlag = false;
        }

        private void ltviewMicTrgSongListCtl_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            trgBtnPushFlag = false;
        }

        /// <summary>
        /// Arms the drag; it is registered with handledEventsToo in InitParameterAndUpUI so it runs
        /// despite the ListView's own handling.
        /// </summary>
        private void ltviewMicTrgSongListCtl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            trgBtnPushFlag = true;
        }

        private void ltviewMicTrgSongListCtl_MouseLeave(object sender, MouseEventArgs e)
        {
            trgBtnPushFlag = false;
        }

        /// <summary>
        /// Same member-menu update as GrpEqtIdPopMenuUICtl, but it also sets grpMdfFlag; the
        /// callback uses it after adding a member.
        /// </summary>
        private void GrpQTPopUpMenuEnableCtl()
        {
            if(curSelGrpIndex != -1)
            {
                Boolean buf = (tBuf.rmMic.micGrp[curSelGrpIndex].GrpEqtIdList.Count > 0 ? true : false);
                pmentMicGrpDelOutputTICtl.IsEnabled = buf;
                pmentMicGrpEmptyICtl.IsEnabled = buf;
                grpMdfFlag = true;
            }
            else
            {
                pmentMicGrpDelOutputTICtl.IsEnabled = false;
                pmentMicGrpEmptyICtl.IsEnabled = false;
            }
        }
        /// <summary>
        /// Adds the returned terminals to the list chosen by callBackType: 0 targets the current
        /// group's members, and 1 targets either the trigger's output terminals (message type 1) or
        /// its output IDs (other types).
        /// </summary>
        public void GetSpecifyTerminalCallback(ObservableCollection<CTerminalInfo> terminal)
        {
            // An empty selection changes nothing.
            if (terminal.Count <= 0)
            {
                return;
            }

            Boolean flag;
            foreach (CTerminalInfo upr in terminal)
            {
                if (callBackType == 0) //掌咪监听组
                {
                    flag = false;
                    if (tBuf.rmMic.micGrp[curSelGrpIndex].GrpEqtIdList.Count > 0)
                    {
                        for (int i = 0; i < tBuf.rmMic.micGrp[curSelGrpIndex].GrpEqtIdList.Count; i++)
                        {
                            // A terminal counts as already present when its number is in the list
                            // or it is this microphone itself, so the microphone never becomes a
                            // member of its own group.
                            if (tBuf.rmMic.micGrp[curSelGrpIndex].GrpEqtIdList[i].EqtIndex == (UInt16)upr.EqtNum || upr.EqtNum == tBuf.EqtNum)
                            {
                                // For an existing entry, only terminals of type 17 with ex-type 1
                                // have their selected zone updated, and the group is flagged only
                                // when the zone differs.
                                if (upr.EqtType == 17 && upr.EqtExType == 1)
                                {
                                    if (tBuf.rmMic.micGrp[curSelGrpIndex].GrpEqtIdList[i].EqtOutZoneStatuse != upr.SelZone)
                                    {
                                        tBuf.rmMic.micGrp[curSelGrpIndex].GrpEqtIdList[i].EqtOutZoneStatuse = upr.SelZone;
                                        grpMdfFlag = true;
                                    }
                                }
                                flag = true;
                                break;
                            }
                        }
                    }
                    else
                    {
                        if (upr.EqtNum == tBuf.EqtNum)
                        {
                            flag = true;
                        }
                    }

                    // New members are added only while the list holds at most 200 entries, and
                    // terminals of types 9, 10, 15, 18 and 19 are skipped.
                    if (flag == false) 
                    {
                        if (tBuf.rmMic.micGrp[curSelGrpIndex].GrpEqtIdList.Count <= 200)
                        {
                            if (upr.EqtType != 9 &&
                                upr.EqtType != 10 &&
                                upr.EqtType != 15 &&
                                upr.EqtType != 18 &&
                                upr.EqtType != 19)
                            {
                                CEqtIndex citem = new CEqtIndex((UInt16)upr.EqtNum, upr.SelZone);
                                tBuf.rmMic.micGrp[curSelGrpIndex].GrpEqtIdList.Add(citem);
                                GrpQTPopUpMenuEnableCtl();
                            }
                        }
                    }
                }
                else if (callBackType == 1) //远程触发的输出端口和输出ID 
                {
                    // Message type 1 matches existing output terminals by tID alone, so unlike the
                    // ID list it does not exclude this microphone.
                    flag = false;
                    if (cbocTrgMsgCtl.SelectedIndex == 1)
                    {
                        for (int i = 0; i < tBuf.trgCfg[0].OutTerminalList.Count; i++)
                        {
                            if (tBuf.trgCfg[0].OutTerminalList[i].tID == (UInt16)upr.EqtNum)
                            {
                                if (upr.EqtType == 17 && upr.EqtExType == 1)
                                {
                                    if (tBuf.trgCfg[0].OutTerminalList[i].ZoneSelStatuse != upr.SelZone)
                                    {
                                        tBuf.trgCfg[0].OutTerminalList[i].ZoneSelStatuse = upr.SelZone;
                                        trgMdfFlag = true;
                                        trgTerminalMfdFlag = true;
                                    }
                                }
                                flag = true;
                                break;
                            }
                        }

                        // Adding an output terminal flags only the terminal list, which is saved
                        // to XML on apply and does not by itself force the device command.
                        if (flag == false && tBuf.trgCfg[0].OutTerminalList.Count <= 200)
                        {
                            CGrpEqtInfo eqtInfo = new CGrpEqtInfo(upr.EqtNum, upr.EqtName, upr.EqtIpAdr, (int)upr.EqtPort, upr.EqtType, upr.EqtType, upr.SelZone);
                            tBuf.trgCfg[0].OutTerminalList.Add(eqtInfo);

                            trgTerminalMfdFlag = true;
                            TrgTerminalOrEqtIndexPopUpMenuEnableCtl();
                        }
                    }
                    else
                    {
                        // The output ID list uses the same rules as group members: this microphone
                        // counts as present, and zone updates apply only to type 17 with ex-type
                        // 1.
                        if (tBuf.trgCfg[0].EqtIdList.Count > 0)
                        {
                            for (int i = 0; i < tBuf.trgCfg[0].EqtIdList.Count; i++)
                            {
                                if (tBuf.trgCfg[0].EqtIdList[i].EqtIndex == (UInt16)upr.EqtNum || upr.EqtNum == tBuf.EqtNum)
                                {
                                    if (upr.EqtType == 17 && upr.EqtExType == 1)
                                    {
                                        if (tBuf.trgCfg[0].EqtIdList[i].EqtOutZoneStatuse != upr.SelZone)
                                        {
                                            tBuf.trgCfg[0].EqtIdList[i].EqtOutZoneStatuse = upr.SelZone;
                                            trgMdfFlag = true;
                                        }
                                    }
                                    flag = true;
                                    break;
                                }
                            }
                        }
                        else
                        {
                            if (upr.EqtNum == tBuf.EqtNum)
                            {
                                flag = true;
                            }
                        }

                        // Adding an ID flags trgMdfFlag, so the device command is sent on the next
                        // apply.
                        if (flag == false && tBuf.trgCfg[0].EqtIdList.Count <= 200)
                        {
                            CEqtIndex citem = new CEqtIndex((UInt16)upr.EqtNum, upr.SelZone);
                            tBuf.trgCfg[0].EqtIdList.Add(citem);
                            trgMdfFlag = true;
                            TrgTerminalOrEqtIndexPopUpMenuEnableCtl();
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Opens the SD tune picker; with no cached SD file list it first clears the ready flag and
        /// requests the list from the terminal, then shows the dialog, whose selection comes back
        /// through UserSelMusicCallBack.
        /// </summary>
        void TrgOpenSongSelWndFormTermianl()
        {
            if (tBuf.sdFileMusicInfo.Count == 0)
            {
                tBuf.bGetSdCardMusicFilesOK = false;
                CommFunction.GetTerminalSdFielsInfoCmd(tBuf, eServerCmd.GRP_STREAM_STT);
            }

            TerminalPromptSelWnd win = new TerminalPromptSelWnd(tBuf, eServerCmd.GRP_STREAM_STT);
            // The callback runs while the modal dialog is open, so the list is already updated
            // when ShowDialog returns.
            win.UseSelMusicHandlerMsg += new TerminalPromptSelWnd.UserSelMusickMsg(UserSelMusicCallBack);
            win.ShowDialog();
            win.UseSelMusicHandlerMsg -= new TerminalPromptSelWnd.UserSelMusickMsg(UserSelMusicCallBack);
        }

        private void ltviewMicTrgSdTuneListCtl_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Delete)
            {
                pmentMicAudioIndexRemoveCtl_Click(sender, e);
            }
        }

        /// <summary>
        /// Double-click on empty space opens the SD tune picker, and on a row removes that tune
        /// index.
        /// </summary>
        private void ltviewMicTrgSdTuneListCtl_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (ltviewMicTrgSdTuneListCtl.SelectedIndex == -1)
            {
                TrgOpenSongSelWndFormTermianl();
            }
            else
            {
                tBuf.trgCfg[0].TuenIndexList.RemoveAt(ltviewMicTrgSdTuneListCtl.SelectedIndex);
                trgMdfFlag = true;
                TrgTuneOrTuneIndexPopUpMenuEnableCtl();
            }
        }

        /// <summary>
        /// The menu add opens the same SD tune picker as a double-click on empty space.
        /// </summary>
        private void pmenuMicAddAudioIndexCtl_Click(object sender, RoutedEventArgs e)
        {
            TrgOpenSongSelWndFormTermianl();
        }

        /// <summary>
        /// Removes the selected SD tune index and marks the trigger changed; with nothing selected
        /// it does nothing.
        /// </summary>
        private void pmentMicAudioIndexRemoveCtl_Click(object sender, RoutedEventArgs e)
        {
            if (ltviewMicTrgSdTuneListCtl.SelectedIndex != -1)
            {
                tBuf.trgCfg[0].TuenIndexList.RemoveAt(ltviewMicTrgSdTuneListCtl.SelectedIndex);
                TrgTuneOrTuneIndexPopUpMenuEnableCtl();
                trgMdfFlag = true;
            }
        }

        /// <summary>
        /// Clears the SD tune index list, but only flags a change when it held entries.
        /// </summary>
        private void pmentMicAudioIndexEmptyCtl_Click(object sender, RoutedEventArgs e)
        {
            if (tBuf.trgCfg[0].TuenIndexList.Count > 0)
            {
                tBuf.trgCfg[0].TuenIndexList.Clear();
                TrgTuneOrTuneIndexPopUpMenuEnableCtl();
                trgMdfFlag = true;
            }
        }

        /// <summary>
        /// Double-click on empty space requests terminals through the add handler, and on a row
        /// removes that output terminal.
        /// </summary>
        private void ltviewMicTrgOutTerminalCtl_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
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

        /// <summary>
        /// Removes the selected output terminal and flags both the trigger and the terminal list
        /// for the XML save.
        /// </summary>
        void DelSelTerminal()
        {
            if (ltviewMicTrgOutTerminalCtl.SelectedIndex != -1)
            {
                tBuf.trgCfg[0].OutTerminalList.RemoveAt(ltviewMicTrgOutTerminalCtl.SelectedIndex);
                trgMdfFlag = true;
                trgTerminalMfdFlag = true;
                TrgTerminalOrEqtIndexPopUpMenuEnableCtl();
            }
        }

        private void ltviewMicTrgOutTerminalCtl_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Delete)
            {
                return;
            }

            DelSelTerminal();
        }

        /// <summary>
        /// Sets callBackType 1 and asks the host for terminals; the callback puts them into the
        /// output-terminal list or the ID list depending on the message type at that moment.
        /// </summary>
        private void pmenuMicTrgAddOutputTCtl_Click(object sender, RoutedEventArgs e)
        {
            callBackType = 1;   //拉取终端
            if (GetSystTerminalHandlerMsg != null)
            {
                CIntercomDestEqtPar buf = new CIntercomDestEqtPar();
                buf.eqt_type = 10;
                buf.enableFilter = false;
                GetSystTerminalHandlerMsg(buf, e);
            }
        }

        private void pmenMicTrgDelOutputTCtl_Click(object sender, RoutedEventArgs e)
        {
            DelSelTerminal();
        }

        /// <summary>
        /// Empties the output-terminal list and flags changes only when something was removed.
        /// </summary>
        private void pmentMicTrgEmptyCtl_Click(object sender, RoutedEventArgs e)
        {
            Boolean revFlag = false;
            int i = 0;
            while (i < tBuf.trgCfg[0].OutTerminalList.Count)
            {
                tBuf.trgCfg[0].OutTerminalList.RemoveAt(i);
                revFlag = true;
            }

            if (revFlag == true)
            {
                trgMdfFlag = true;
                trgTerminalMfdFlag = true;
                TrgTerminalOrEqtIndexPopUpMenuEnableCtl();
            }
        }

        /// <summary>
        /// Delete removes the selected output ID.
        /// </summary>
        private void ltviewMicTrgOutIdCtl_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Delete)
            {
                return;
            }
            pmentMicTrgDelOutputTICtl_Click(null, null);
        }

        /// <summary>
        /// Double-click on empty space requests terminals, and on a row removes that output ID.
        /// </summary>
        private void ltviewMicTrgOutIdCtl_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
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

        /// <summary>
        /// Same request as the output-terminal add; the message type selected when the callback
        /// runs decides which list receives the terminals.
        /// </summary>
        private void pmenuMicTrgAddOutputTICtl_Click(object sender, RoutedEventArgs e)
        {
            callBackType = 1;   //拉取终端
            if (GetSystTerminalHandlerMsg != null)
            {
                CIntercomDestEqtPar buf = new CIntercomDestEqtPar();
                buf.eqt_type = 10;
                buf.enableFilter = false;
                GetSystTerminalHandlerMsg(buf, e);
            }
        }

        private void pmentMicTrgDelOutputTICtl_Click(object sender, RoutedEventArgs e)
        {
            if (ltviewMicTrgOutIdCtl.SelectedIndex != -1)
            {
                tBuf.trgCfg[0].EqtIdList.RemoveAt(ltviewMicTrgOutIdCtl.SelectedIndex);
                trgMdfFlag = true;
                TrgTerminalOrEqtIndexPopUpMenuEnableCtl();
            }
        }

        private void pmentMicTrgEmptyICtl_Click(object sender, RoutedEventArgs e)
        {
            if (tBuf.trgCfg[0].EqtIdList.Count > 0)
            {
                tBuf.trgCfg[0].EqtIdList.Clear();
                trgMdfFlag = true;
                TrgTerminalOrEqtIndexPopUpMenuEnableCtl();
            }
        }

        /// <summary>
        /// Copies every trigger field into trgCfg[0], setting flag on each real change; it saves
        /// the changed lists to XML, sends code 32 when fields or trgMdfFlag changed, and then
        /// resets all three flags.
        /// </summary>
        private void btnMicAppTrgCfg_Click(object sender, RoutedEventArgs e)
        {
            Boolean flag = false;

            // Each TrgMode bit is written only when it differs from the control, so an unchanged
            // bit does not set flag.
            if (trgEnableCtl.IsChecked == true)
            {
                if ((tBuf.trgCfg[0].TrgMode & 0x01) == 0)
                {
                    tBuf.trgCfg[0].TrgMode |= 0x01;
                    flag = true;
                }
            }
            else
            {
                if ((tBuf.trgCfg[0].TrgMode & 0x01) > 0)
                {
                    tBuf.trgCfg[0].TrgMode &= ~0x01;
                    flag = true;
                }
            }

            // Text fields are compared as strings with the stored value's ToString and parsed only
            // when they differ; this relies on the earlier validators having accepted the text.
            if (trgDelayTimeEdit.Text != tBuf.trgCfg[0].DelayTime.ToString())
            {
                flag = true;
                tBuf.trgCfg[0].DelayTime = int.Parse(this.trgDelayTimeEdit.Text);
            }

            // Bits 0x02, 0x04, 0x08 and 0x10 follow the second radio button of each pair,
            // mirroring how InitParameterAndUpUI read them.
            if (radioBtnBusinessCtl.IsChecked == true)
            {
                if ((tBuf.trgCfg[0].TrgMode & 0x02) == 0)
                {
                    tBuf.trgCfg[0].TrgMode |= 0x02;
                    flag = true;
                }
            }
            else
            {
                if ((tBuf.trgCfg[0].TrgMode & 0x02) > 0)
                {
                    tBuf.trgCfg[0].TrgMode &= ~0x02;
                    flag = true;
                }
            }

            if (radioBtnActionOpenCtl.IsChecked == true)
            {
                if ((tBuf.trgCfg[0].TrgMode & 0x04) == 0)
                {
                    tBuf.trgCfg[0].TrgMode |= 0x04;
                    flag = true;
                }
            }
            else
            {
                if ((tBuf.trgCfg[0].TrgMode & 0x04) > 0)
                {
                    tBuf.trgCfg[0].TrgMode &= ~0x04;
                    flag = true;
                }
            }

            if (radionBtnMomentaryCtl.IsChecked == true)
            {
                if ((tBuf.trgCfg[0].TrgMode & 0x08) == 0)
                {
                    tBuf.trgCfg[0].TrgMode |= 0x08;
                    flag = true;
                }
            }
            else
            {
                if ((tBuf.trgCfg[0].TrgMode & 0x08) > 0)
                {
                    tBuf.trgCfg[0].TrgMode &= ~0x08;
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

            // The combo's selected index is stored directly as MsgType, so the item order must
            // match the message type numbers.
            if (tBuf.trgCfg[0].MsgType != (byte)cbocTrgMsgCtl.SelectedIndex)
            {
                flag = true;
                tBuf.trgCfg[0].MsgType = (byte)cbocTrgMsgCtl.SelectedIndex;
            }

            if ((byte)cboxPlayModeCtl.SelectedIndex != tBuf.trgCfg[0].PlayMode)
            {
                tBuf.trgCfg[0].PlayMode = (byte)cboxPlayModeCtl.SelectedIndex;
                flag = true;
            }

            // The group address is compared with IPAddress.ToString and stored as a parsed
            // IPAddress.
            if (tboxTrgGrpAdrCtl.Text != tBuf.trgCfg[0].GrpIP.ToString())
            {
                tBuf.trgCfg[0].GrpIP = IPAddress.Parse(this.tboxTrgGrpAdrCtl.Text);
                flag = true;
            }

            if (tboxTrgGrpPortCtl.Text != tBuf.trgCfg[0].GrpPort.ToString())
            {
                tBuf.trgCfg[0].GrpPort = int.Parse(this.tboxTrgGrpPortCtl.Text);
                flag = true;
            }

            if (tboxMicTrgOutPriCtl.Text != tBuf.trgCfg[0].NetAudioPri.ToString())
            {
                tBuf.trgCfg[0].NetAudioPri = byte.Parse(tboxMicTrgOutPriCtl.Text);
                flag = true;
            }

            if (tboxMicTrgOutVolCtl.Text != tBuf.trgCfg[0].Vol.ToString())
            {
                tBuf.trgCfg[0].Vol = byte.Parse(this.tboxMicTrgOutVolCtl.Text);
                flag = true;
            }

            // The list XML files are written whenever their flags are set, independent of whether
            // the device command is sent.
            if(trgTuneListMdfFlag == true)
            {
                XmlOperation.MdfTrgTuneOrTerminalList(tBuf.EqtMac, 1, tBuf.trgCfg[0].TuneList, tBuf.trgCfg[0].OutTerminalList, eXmlTrgMdfType.TUNE_LIST);
            }

            if(trgTerminalMfdFlag == true)
            {
                XmlOperation.MdfTrgTuneOrTerminalList(tBuf.EqtMac, 1, tBuf.trgCfg[0].TuneList, tBuf.trgCfg[0].OutTerminalList, eXmlTrgMdfType.TERMINAL_LIST);
            }

            // For example, if only a tune was removed by double-click, just trgTuneListMdfFlag is
            // set: the XML is written, no command is sent and no notice is shown.
            if (flag == true || trgMdfFlag == true)
            {
                CommFunction.SendEqtCfgCmd(tBuf, tBuf.EqtIpAdr, (int)tBuf.EqtPort, 32);
            }
            else
            {
                // The nothing-changed notice appears only when no field, trigger data or list
                // changed.
                if (trgTuneListMdfFlag == false && trgTerminalMfdFlag == false)
                {
                    MessageBox.Show(this.FindResource("cfg_eqt_net_attributes_pp") as String, this.TryFindResource("pangel_TIPS") as String, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
            }

            // All flags are reset after each apply, so the next apply reports only new edits.
            trgTuneListMdfFlag = false;
            trgTerminalMfdFlag = false;
            trgMdfFlag = false;
        }
        #endregion

        /// <summary>
        /// Sends the echo-cancellation coefficients; when the terminal's Aec_save_flag is set, the
        /// user must confirm with OK first, and otherwise they are sent directly.
        /// </summary>
        private void btnAECSureCtl_Click(object sender, RoutedEventArgs e)
        {
            Boolean revflag = true;

            if (tBuf.Aec_save_flag == true)
            {

                if (MessageBox.Show(this.TryFindResource("eqt_aec_in") as String, this.TryFindResource("eqt_aec_wn") as String, MessageBoxButton.OKCancel, MessageBoxImage.Asterisk) == MessageBoxResult.OK)
                {
                    revflag = true;
                }
                else
                {
                    revflag = false;
                }
            }

            if (revflag == true)
            {
                CommFunction.SendAecCoefficientCmd(tBuf);
            }
        }
    }
}
