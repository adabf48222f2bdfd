/*
 * Code-behind for a WPF page that lists network terminals, custom terminal groups and net play
 * tasks, and hosts a DHCP server. The constructor stores the local IP address and then runs
 * terminalPage_Loaded. That method sets the grid layout from CommFunction.autoCtl bits, rebuilds
 * net play tasks and groups from XML, reads the DHCP settings and restores the list's selection
 * mode. The group add and remove methods keep the CommFunction.terminalGroup model, the
 * tvSysGroupCtl tree items and the XML nodes in step, addressing all three by the same index. Net
 * play tasks call back into the page through events for terminal picking and duplicate-terminal
 * checks, and the online-detection threads start only when StartupTerminalOnlineDet is called.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Collections.ObjectModel;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Resources;



using System.Management;

using SelmeTro.SelmeTroDHCP;
using SelmeTro.TerminalConfig;
using System.Windows.Threading;
using SelmeTro.Terminal;

namespace SelmeTro
{
    /// <summary>
    /// TerminalView.xaml 的交互逻辑
    /// </summary>
    public partial class TerminalView : Page
    {
        /// <summary>
        /// TimingView passed to the constructor; it is assigned after terminalPage_Loaded returns,
        /// so it is still null during loading.
        /// </summary>
        private TimingView tviewBuf;

        /// <summary>
        /// Set directly only by the first-run branch of loading; otherwise loading calls one of the
        /// SelMode methods.
        /// </summary>
        private eTerminalSelectMode terminalSelMode;

        private byte UserZoneSel;

        private CSelParentOrSubNode UseZoneSelSelinfo;

        /// <summary>
        /// The type 16 item found by the last right-click scan that enabled the local monitor menu
        /// entry.
        /// </summary>
        private CTerminalInfo encoderTemp;

        //节目单播放DLG
        public CTrgProcess runTrg;

        /// <summary>
        /// Visibility states, set to normal at load and switched to hidden when the matching
        /// autoCtl bit is clear.
        /// </summary>
        private eListDspSt terminalDisplaySt;
        private eListDspSt netPlayDisplaySt;
        private eListDspSt groupAndPlayerDisplaySt;
        public eListDspSt terminalHightDisaplaySt;

        /// <summary>
        /// Widths captured from the XAML grid at load, before any column is collapsed, so they hold
        /// the designed widths rather than zero.
        /// </summary>
        public GridLength terminalListWidth;
        public GridLength groupListWidth;
        public GridLength groupListIconWidth;
        public GridLength netPlayListCloseIconWidth;
        public GridLength netPlayListDisHildeIconWidth;
        public GridLength netPlayListWidth;
        //错误信息控件
        public GridLength terminalListHight;       //RowDefinitions[5]
        public GridLength dhcpCtlHight;           //RowDefinitions[2]

        //Error infoObservable
        public ObservableCollection<string> strInfoDisplay = new ObservableCollection<string>();

        /// <summary>
        /// Terminals shown in lstViewEqtInfoList (bound at load) and handed to the terminal picker
        /// dialog opened for net play tasks.
        /// </summary>
        public ObservableCollection<CTerminalInfo> terminalStList = new ObservableCollection<CTerminalInfo>();
        private ObservableCollection<CTerminalInfo> selTerminalBuf;

        private bool treeStartupDropFlag = false;       //启动拽控件开始
        private bool listViewStartupDropFlag = false;
        private bool ownMoveFlag = false;

        private EqtCfgWnd eqtCfg;

        /// <summary>
        /// Used at load by every net play task, the trigger processor and the default DHCP start
        /// address.
        /// </summary>
        public IPAddress localIPadr;

        public Thread threadEqtOnlineDet;
        public bool threadEqtOnlineDetRunFlag = true;

        public Thread threadEqtGrpKeepLive;

        /// <summary>
        /// Set to null at load, then created by StartupDHCPServer when DHCP is enabled.
        /// </summary>
        public CDhcpServer dhcpServer;
        public Thread dhcpThread;
        public DispatcherTimer dhcpRefrashTimer;
        private const int OTCTN_VALUE = 30;
        private bool delayOpenDHCPServerFlag;
        private byte delayOpenDHCPServerCtn;
        public eListDspSt dhcpDisplaySt;
        /// <summary>
        /// First address handed out by DHCP; it defaults to the local address with its last octet
        /// set to 2 and may then be replaced by the saved configuration.
        /// </summary>
        public string dhcpStartIpAdr;
        public bool dhcpEnableFlag = true;
        public bool dhcpServerFlag;
        private const string enableAllNetCardInputIpAdr = "0.0.0.0";
        private const string strLocalServerName = "FTDHCPSFT";
        private const string strFTDMacFlag = "465444";
        public string localSubMask;
        public string dnsIp;
        //任务链表
        public ObservableCollection<NetPlayer> netTaskList = new ObservableCollection<NetPlayer>();

        /// <summary>
        /// Delegates that update terminal state, filled once at load.
        /// </summary>
        private List<eqtStateUdpPro> EqtStateUpPro = new List<eqtStateUdpPro>();

        public TerminalView(IPAddress ipadr, TimingView TimingViewTemp)
        {
            // Must be set before loading, which reads it for every net play task, for the trigger
            // processor and for the DHCP start address.
            this.localIPadr = ipadr;

            InitializeComponent();

            // Loading runs right after InitializeComponent because it reads and resizes the named
            // grid, list and tree controls.
            terminalPage_Loaded();
            tviewBuf = TimingViewTemp;
        }

        private void terminalPage_Loaded()
        {
            terminalDisplaySt = eListDspSt.TERMINALLIST_NORMAL;
            netPlayDisplaySt = eListDspSt.TERMINALLIST_NORMAL;
            terminalHightDisaplaySt = eListDspSt.TERMINALLIST_NORMAL;

            terminalListHight = gdViewTerminalCtl.RowDefinitions[5].Height;
            terminalListWidth = gdViewTerminalCtl.ColumnDefinitions[0].Width;
            groupListWidth = gdViewTerminalCtl.ColumnDefinitions[1].Width;
            groupListIconWidth = gdViewTerminalCtl.ColumnDefinitions[2].Width;
            netPlayListDisHildeIconWidth = gdViewTerminalCtl.ColumnDefinitions[3].Width;
            netPlayListWidth = gdViewTerminalCtl.ColumnDefinitions[4].Width;
            netPlayListCloseIconWidth = gdViewTerminalCtl.ColumnDefinitions[5].Width;

            //终端的显示
            if (CommFunction.autoCtl != null)
            {

                // Bits of terminlaDisplayCtl: a clear 0x4 hides the terminal list (columns 0 to
                // 2); otherwise a clear 0x1 hides columns 1 to 5, else a clear 0x2 hides only the
                // net play columns 3 to 5. Only the first matching case applies. Example: 0x0D has
                // 0x8, 0x4 and 0x1 set and 0x2 clear, so it reaches the third case and collapses
                // columns 3 to 5.
                if ((CommFunction.autoCtl.terminlaDisplayCtl & 0x4) == 0)
                {
                    terminalDisplaySt = eListDspSt.TERMINALLIST_HIDLE;
                    gdViewTerminalCtl.ColumnDefinitions[0].Width = new GridLength(0, GridUnitType.Pixel);
                    gdViewTerminalCtl.ColumnDefinitions[1].Width = new GridLength(0, GridUnitType.Pixel);
                    gdViewTerminalCtl.ColumnDefinitions[2].Width = new GridLength(0, GridUnitType.Pixel);

                    latTerminalListDispCtl.Content = "/Image/hidlelist.ico";
                }
                else if ((CommFunction.autoCtl.terminlaDisplayCtl & 0x01) == 0)//Ⅰ、Ⅱ
                {
                    groupAndPlayerDisplaySt = eListDspSt.TERMINALLIST_HIDLE;
                    gdViewTerminalCtl.ColumnDefinitions[1].Width = new GridLength(0, GridUnitType.Pixel);
                    gdViewTerminalCtl.ColumnDefinitions[2].Width = new GridLength(0, GridUnitType.Pixel);
                    gdViewTerminalCtl.ColumnDefinitions[3].Width = new GridLength(0, GridUnitType.Pixel);
                    gdViewTerminalCtl.ColumnDefinitions[4].Width = new GridLength(0, GridUnitType.Pixel);
                    gdViewTerminalCtl.ColumnDefinitions[5].Width = new GridLength(0, GridUnitType.Pixel);

                    latGroupAndPlayerDispCtl.Content = "/Image/displaylist.ico";
                }
                else if ((CommFunction.autoCtl.terminlaDisplayCtl & 0x02) == 0)
                {
                    groupAndPlayerDisplaySt = eListDspSt.TERMINALLIST_HIDLE;
                    netPlayDisplaySt = eListDspSt.TERMINALLIST_HIDLE;
                    gdViewTerminalCtl.ColumnDefinitions[3].Width = new GridLength(0, GridUnitType.Pixel);
                    gdViewTerminalCtl.ColumnDefinitions[4].Width = new GridLength(0, GridUnitType.Pixel);
                    gdViewTerminalCtl.ColumnDefinitions[5].Width = new GridLength(0, GridUnitType.Pixel);

                    labNetPlayListDispCtl.Content = "/Image/displaylist.ico";
                }

                // Checked apart from the column cases: a clear 0x8 collapses rows 4 and 5 and
                // hides the error list, so 0x07 hides them while 0x0F keeps them.
                if ((CommFunction.autoCtl.terminlaDisplayCtl & 0x08) == 0)
                {
                    terminalHightDisaplaySt = eListDspSt.TERMINALLIST_HIDLE;
                    gdViewTerminalCtl.RowDefinitions[4].Height = new GridLength(0, GridUnitType.Pixel);
                    gdViewTerminalCtl.RowDefinitions[5].Height = new GridLength(0, GridUnitType.Pixel);


                    lboxErrorInfoCtl.Visibility = Visibility.Hidden;
                }
            }

            lboxErrorInfoCtl.ItemsSource = strInfoDisplay;

            //节目单任务list,启动节目单
            int taskNodeCtn = XmlOperation.GetSpecifyNodeCtn(Properties.Settings.Default.strNetPlayTask);

            labTaskCtnCtl.Content = taskNodeCtn.ToString();

            // A count of zero or below creates no tasks; the label above still shows the raw
            // count.
            if (taskNodeCtn > 0)
            {
                // Blank parameter objects are allocated first because GetAllNetPlayNode fills an
                // existing list by ref, one entry per saved node.
                ObservableCollection<CNetPlayTaskParam> netPlayTaskList = new ObservableCollection<CNetPlayTaskParam>();    //加载每个节目单链表;

                //分配空间
                for (int index = 0; index < taskNodeCtn; index++)
                {
                    CNetPlayTaskParam netPlayTask = new CNetPlayTaskParam();
                    netPlayTaskList.Add(netPlayTask);
                }

                XmlOperation.GetAllNetPlayNode(ref netPlayTaskList);

                string strTotal = this.TryFindResource("timingtaske_programnonp") as string + " ' " +
                    taskNodeCtn.ToString() + this.TryFindResource("startup_loadingnetplay") as string + ",";

                for (int i = 0; i < taskNodeCtn; i++)
                {
                    this.Dispatcher.Invoke(new System.Threading.ThreadStart(() =>
                    {
                    }), System.Windows.Threading.DispatcherPriority.Send);

                    // Each NetPlayer raises events back to this page: open the terminal picker,
                    // check for a terminal used by another task, and clear the list selection.
                    NetPlayer tempTask = new NetPlayer(netPlayTaskList[i].attirbule.taskID, netPlayTaskList[i]);
                    tempTask.CallParentOpenTerminalWindMsg += (object value, EventArgs e) =>
                    {
                        CallbackPlayTaskOpenTerminalWind(value);
                    };
                    tempTask.SameEqtDetMsg += (object value, EventArgs e) =>
                    {
                        SmaeEqtAddtoMulNetTaskDet(value);
                    };
                    tempTask.ReleaseTerminalSelMsg += (object value, EventArgs e) =>
                    {
                        CallbackPlayClrTerminalSel();
                    };
                    tempTask.comParam.localIpAdr = localIPadr;
                    // The saved multicast address and port are passed with the task ID through
                    // MultcstAdrProcess and MultcstPortProcess, which write the values used into
                    // the new task's comParam by ref.
                    MultcstAdrProcess(netPlayTaskList[i].attirbule.grpAdr, netPlayTaskList[i].attirbule.taskID, ref tempTask.comParam.attirbule.grpAdr);
                    MultcstPortProcess(netPlayTaskList[i].attirbule.grpPort, netPlayTaskList[i].attirbule.taskID, ref tempTask.comParam.attirbule.grpPort, false);

                    // tempTask is declared inside the loop, so each handler captures its own task
                    // and removes only that task's ID.
                    tempTask.RemoveSpeicyNetTaskMsg += (object value, EventArgs e) =>
                    {
                        RemoveSelSpecifyNetTask(tempTask.comParam.attirbule.taskID);
                    };

                    this.spNetPlayList.Children.Add(tempTask);
                    this.netTaskList.Add(tempTask);

                    // isExpanded above zero shows the task expanded; zero or below shows it
                    // collapsed.
                    if (tempTask.comParam.attirbule.isExpanded > 0)
                    {
                        tempTask.MaxCurWnd(true);
                    }
                    else
                    {
                        tempTask.MixCurWnd(true);
                    }

                    // Initialised only after it has been added to the panel and to netTaskList.
                    tempTask.NetTaskCtl_Loaded(); //节目单的初始化

                }
            }



            //节目单runTrg
            runTrg = new CTrgProcess(localIPadr);

            //DHCP data analysis
            dhcpServer = null;

            if (localIPadr != null)
            {
                byte[] buf = localIPadr.GetAddressBytes();
                buf[3] = 2;
                dhcpStartIpAdr = (buf[0]).ToString() + "." + (buf[1]).ToString() + "." + (buf[2]).ToString() + "." + (buf[3]).ToString();
            }
            else
            {
                dhcpStartIpAdr = "192.168.8.2";
            }

            // The values already set act as defaults; the saved DHCP configuration may overwrite
            // all three by ref.
            XmlOperation.DhcpCfgRead(ref dhcpStartIpAdr, ref dhcpEnableFlag, ref dhcpServerFlag);

            dhcpDisplaySt = eListDspSt.TERMINALLIST_HIDLE;
            chboxDhcpEnableCtl.IsChecked = dhcpEnableFlag;

            if (dhcpEnableFlag == true)
            {//"Reload Server.."
                // The refresh timer is started only together with the server, so neither runs when
                // DHCP is disabled.
                StartupDHCPServer();

                //Automatically Refrash Terminal List Timer
                StartUpDHCPRefreshTimer(dhcpEnableFlag);
            }

            tboxDhcpStartIpCtl.Text = dhcpStartIpAdr;
            // The start address can be edited only while DHCP is disabled.
            tboxDhcpStartIpCtl.IsEnabled = !dhcpEnableFlag;

            // The DHCP settings row height is saved first, then the row starts collapsed, matching
            // dhcpDisplaySt being set to hidden above.
            dhcpCtlHight = gdViewTerminalCtl.RowDefinitions[2].Height;
            gdViewTerminalCtl.RowDefinitions[2].Height = new GridLength(0, GridUnitType.Pixel);

            //DHCP data analysis

            //刷新终端列表
            lstViewEqtInfoList.ItemsSource = null;
            cbTerminalDisplayCtl.SelectedIndex = 0;

            lstViewEqtInfoList.ItemsSource = terminalStList;
            // handledEventsToo is true, so clicks already handled by the ListView items still
            // reach these handlers.
            lstViewEqtInfoList.AddHandler(ListViewItem.MouseLeftButtonDownEvent, new MouseButtonEventHandler(lstViewEqtInfoList_MouseLeftButtonDown), true);
            lstViewEqtInfoList.AddHandler(ListViewItem.MouseLeftButtonUpEvent, new MouseButtonEventHandler(lstViewEqtInfoList_MouseLeftButtonUp), true);

            if (CommFunction.terminalGroup == null)
            {
                CommFunction.terminalGroup = new ObservableCollection<SelmeTro.TermianlEqtInfo.CTerminalGroup>();
            }
            ////组网
            int existGrpNodeCount = XmlOperation.GetSpecifyNodeCtn(Properties.Settings.Default.strUserTGrp);

            // A count of -1 skips group loading; otherwise blank groups are added and
            // ReadAllTerminalGrpNode fills them by ref.
            if (existGrpNodeCount != -1)
            {
                for (int nodeindex = 0; nodeindex < existGrpNodeCount; nodeindex++)
                {
                    SelmeTro.TermianlEqtInfo.CTerminalGroup node = new SelmeTro.TermianlEqtInfo.CTerminalGroup();
                    node.GrpTerminalInfo = new ObservableCollection<SelmeTro.TermianlEqtInfo.CGrpEqtInfo>();
                    CommFunction.terminalGroup.Add(node);
                }

                XmlOperation.ReadAllTerminalGrpNode(ref CommFunction.terminalGroup);


                // One tree item per group, with one child per member terminal, added in list order
                // so tree index and terminalGroup index match; TreeNode keeps the item so later
                // adds and removes reach it.
                for (int nodeOffset = 0; nodeOffset < existGrpNodeCount; nodeOffset++)
                {

                    TreeViewItem tItems = CommFunction.GetTreeView(CommFunction.terminalGroup[nodeOffset].GroupName, Properties.Settings.Default.grpNode, PSubActiveEnum.TITLE_ITEMS, eDisplayImageSize.IMAGE_SIZE_32);

                    for (int terminalIndex = 0; terminalIndex < CommFunction.terminalGroup[nodeOffset].GrpTerminalInfo.Count; terminalIndex++)
                    {
                        tItems.Items.Add(CommFunction.GetTreeView(CommFunction.terminalGroup[nodeOffset].GrpTerminalInfo[terminalIndex].tName, Properties.Settings.Default.grpSubNode, PSubActiveEnum.SUB_TITLE_ITEM, eDisplayImageSize.IMAGE_SIZE_32));
                    }

                    tvSysGroupCtl.Items.Add(tItems);

                    CommFunction.terminalGroup[nodeOffset].TreeNode = tItems;
                }

                //grp node count;
                labGrpCtnCtl.Content = tvSysGroupCtl.Items.Count.ToString();

            }

            // Nineteen handlers, registered in this fixed order.
            EqtStateUpPro.Add(UpdateServerTerminalSt);
            EqtStateUpPro.Add(UpdateServer01TerminalSt);
            EqtStateUpPro.Add(UpdateServer02TerminalSt);
            EqtStateUpPro.Add(UpdateServer03TerminalSt);
            EqtStateUpPro.Add(UpdateServer04TerminalSt);
            EqtStateUpPro.Add(UpdateServer05TerminalSt);
            EqtStateUpPro.Add(UpdateServer06TerminalSt);
            EqtStateUpPro.Add(UpdateServer07TerminalSt);
            EqtStateUpPro.Add(UpdateServer08TerminalSt);
            EqtStateUpPro.Add(UpdateIntercomTerminalSt);
            EqtStateUpPro.Add(UpdateMicTerminalSt);
            EqtStateUpPro.Add(UpdateAmpTerminalSt);
            EqtStateUpPro.Add(UpdateSmallpoxTerminalSt);
            EqtStateUpPro.Add(UpdateWallHangingTerminalSt);
            EqtStateUpPro.Add(UpdateIntercomPanelTerminalSt);
            EqtStateUpPro.Add(UpdateFireAlarmInterface);
            EqtStateUpPro.Add(UpdateAudioEncode);
            EqtStateUpPro.Add(UpdateAudioDecode);
            EqtStateUpPro.Add(UpdatePhoneInterface);
            lbTermalTotalCtl.Content = terminalStList.Count.ToString();

            selTerminalBuf = new ObservableCollection<CTerminalInfo>();

            ////拽事件
            tvSysGroupCtl.AddHandler(TreeViewItem.MouseLeftButtonDownEvent, new MouseButtonEventHandler(tvSysGroupCtl_MouseLeftButtonDown), true);
            // The drag handlers on the group tree also take already-handled events.
            tvSysGroupCtl.AddHandler(TreeViewItem.MouseLeftButtonUpEvent, new MouseButtonEventHandler(tvSysGroupCtl_MouseLeftButtonUp), true);

            //右键菜单弹出
            lstViewEqtInfoList.AddHandler(ListBoxItem.MouseRightButtonDownEvent, new MouseButtonEventHandler(lstViewEqtInfoList_MouseRightButtonDown), true);


            #region MulSel
            //AddTerminalSelWindOperCfgNode
            if (!XmlOperation.FileDetAndCreate(XmlOperation.operationCfgpath))
            {
                // The operation config file was absent: a default node is written and the list
                // starts in keyboard-and-mouse multiple selection, which is
                // SelectionMode.Extended.
                XmlOperation.AddTerminalSelWindOperCfgNode();

                terminalSelMode = eTerminalSelectMode.KEY_MOUSE_MUL;

                pmenuSingleSelModeCtl.IsChecked = false;
                pmentMouseMulSelCtl.IsChecked = false;
                pmentKeyboardMulSelCtl.IsChecked = true;

                this.lstViewEqtInfoList.SelectionMode = SelectionMode.Extended;

                return;
            }
            else
            {
                string readStr = "";
                XmlOperation.GetTerminalSelWindOperCfgNode(XmlOperation.terminalWindSelModeStr, ref readStr);

                // An unrecognised or empty value falls to the default label, which shares the
                // Single case.
                switch (readStr)
                {
                    default:
                    case "Single":
                        this.SelModeMouseSingleSel(false);
                        break;
                    case "Multiple":
                        this.SelModeMouseMulSel(false);
                        break;
                    case "Extended":
                        this.SelModeKeyAndMouseMulSel(false);
                        break;
                }
            }

            #endregion MulSel
        }

        private void lstViewEqtInfoList_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A user whose LevelMdfTerminalCfg is 0 gets the monitor and config entries disabled,
            // and the volume and local monitor entries are left as they were.
            if (CLogonInfo.curUsers[CLogonInfo.CurUserIndex].LevelMdfTerminalCfg == 0)
            {
                pmentMontorCtl.IsEnabled = false;
                pmentCfgCtl.IsEnabled = false;
                return;
            }
            else
            {
                // Config and volume entries need at least one selected terminal.
                pmentCfgCtl.IsEnabled = lstViewEqtInfoList.SelectedIndex >= 0 ? true : false;
                pmenuVolCtl.IsEnabled = lstViewEqtInfoList.SelectedIndex >= 0 ? true : false;

                bool monitrolCtrlFlags = false;
                bool localMonitrolCtrlFlags = false;
                if (lstViewEqtInfoList.SelectedItems.Count > 0)
                {
                    // The scan stops at the first terminal that sets a flag, so at most one flag
                    // ends true. Type 12 counts only if smaCfg.MonitrolCfg is above 0, else the
                    // scan moves on; type 16 enables local monitor; type 17 with EqtExType 2
                    // counts if decoderCfg.MonitrolCfg is above 0. Example: a type 12 with
                    // MonitrolCfg 0 followed by a type 16 leaves monitor disabled and enables
                    // local monitor.
                    foreach (CTerminalInfo item in lstViewEqtInfoList.SelectedItems)
                    {
                        if ((item.EqtType == 12) || (item.EqtType == 17 && item.EqtExType == 2) || item.EqtType == 16)
                        {
                            if (item.EqtType == 12)
                            {
                                if (item.smaCfg.MonitrolCfg <= 0)
                                {
                                    continue;
                                }
                                monitrolCtrlFlags = true;
                                break;
                            }

                            if (item.EqtType == 16)
                            {
                                localMonitrolCtrlFlags = true;
                                // The check mark mirrors this encoder's LocalMointor setting, and
                                // encoderTemp keeps the item.
                                pmentLocalMontorCtl.IsChecked = item.encodeCfg.LocalMointor;
                                encoderTemp = item;
                                break;
                            }

                            if (item.decoderCfg.MonitrolCfg > 0)
                            {
                                monitrolCtrlFlags = true;
                                break;
                            }
                        }
                    }
                }

                pmentMontorCtl.IsEnabled = monitrolCtrlFlags;
                pmentLocalMontorCtl.IsEnabled = localMonitrolCtrlFlags;
            }
        }

        /// <summary>
        /// Runs when a net play task reports a chosen terminal; each other task that already holds
        /// that terminal triggers a prompt. Yes leaves only the inner loop, so a later task holding
        /// the same terminal prompts again. No marks the requesting task (detPara.TaskId) with
        /// alreadyBeingOtherTaskFlag and stops.
        /// </summary>
        private void SmaeEqtAddtoMulNetTaskDet(object obj)
        {
            CSmaeEqtDetParameter detPara = obj as CSmaeEqtDetParameter;
            for (int i = 0; i < netTaskList.Count; i++)
            {
                // The requesting task itself is skipped.
                if (detPara.TaskId != netTaskList[i].comParam.attirbule.taskID)
                {
                    for (int j = 0; j < netTaskList[i].comParam.ternminalList.Count; j++)
                    {
                        if (detPara.selEqtId == netTaskList[i].comParam.ternminalList[j].eqtNum)
                        {
                            if (MessageBox.Show(this.TryFindResource("netplayer_sameeqttoplayer1") as string +
                                " ‘ " + netTaskList[i].comParam.attirbule.taskName + " ’" +
                                this.TryFindResource("netplayer_sameeqttoplayer2"), this.TryFindResource("pangel_TIPS") as string,
                                MessageBoxButton.YesNo, MessageBoxImage.Asterisk) == MessageBoxResult.Yes)
                            {
                                break;
                            }

                            for (int index = 0; index < netTaskList.Count; index++)
                            {
                                if (detPara.TaskId == netTaskList[index].comParam.attirbule.taskID)
                                {
                                    netTaskList[index].alreadyBeingOtherTaskFlag = true;
                                    return;
                                }
                            }
                            return;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Starts the online detection and group keep-alive threads; loading does not call this.
        /// IsBackground is not set, so both are foreground threads.
        /// </summary>
        public void StartupTerminalOnlineDet()
        {
            threadEqtOnlineDet = new Thread(() =>
            {
                TerminalOnlineUpThread();
            });

            threadEqtOnlineDet.Start();

            threadEqtGrpKeepLive = new Thread(() =>
            {
                GroupKeepLiveThread();
            });

            threadEqtGrpKeepLive.Start();
        }

        private void CallbackPlayTaskOpenTerminalWind(object id)
        {
            // id is unboxed as int, so the sender must pass a boxed int; IDs of 0 or less are
            // ignored. For the task with that ID, a modal SystemTerminalList opens over
            // terminalStList and the user's selection is passed to that task's GetUserSelTerminal.
            int index_id = (int)id;

            if (index_id <= 0)
            {
                return;
            }

            for (int i = 0; i < netTaskList.Count; i++)
            {
                if (index_id == netTaskList[i].comParam.attirbule.taskID)
                {
                    SystemTerminalList sysEqtWind = new SystemTerminalList(terminalStList, null, true);

                    sysEqtWind.userSelectedTerminalInfoMsg += (object evn, EventArgs msg) =>
                    {
                        netTaskList[i].GetUserSelTerminal((ObservableCollection<CTerminalInfo>)evn);
                    };

                    // ShowDialog blocks, so i still points at the matching task whenever the
                    // selection callback runs.
                    sysEqtWind.ShowDialog();

                    sysEqtWind.userSelectedTerminalInfoMsg -= (object evn, EventArgs msg) =>
                    {
                        netTaskList[i].GetUserSelTerminal((ObservableCollection<CTerminalInfo>)evn);
                    };
                    break;
                }
            }
        }

        private void CallbackPlayClrTerminalSel()
        {
            // Clears the terminal list selection, skipped when nothing is selected.
            if (lstViewEqtInfoList.SelectedIndex != -1)
            {
                lstViewEqtInfoList.SelectedIndex = -1;
            }
        }

        /* Add TerminalInfo to custom group */
        private void AddSystemTerminalGroupSubNode(SelmeTro.TermianlEqtInfo.CGrpEqtInfo tinfo, int offset)
        {
            // Model list, tree item and XML node are updated for the same group offset, keeping
            // the three in step; offset must be a valid index into terminalGroup.
            CommFunction.terminalGroup[offset].GrpTerminalInfo.Add(tinfo);
            CommFunction.terminalGroup[offset].TreeNode.Items.Add
            (
                CommFunction.GetTreeView(tinfo.tName, Properties.Settings.Default.grpSubNode, PSubActiveEnum.SUB_TITLE_ITEM, eDisplayImageSize.IMAGE_SIZE_32)
            );

            //节点
            XmlOperation.AddTerminalGrpSubNode(tinfo, offset);
        }

        /* Add Group */
        private void AddSystemTerminalGroup()
        {
            // The group joins the shared list before it is named, so the name search below scans
            // the whole list including this entry.
            SelmeTro.TermianlEqtInfo.CTerminalGroup newNode = new SelmeTro.TermianlEqtInfo.CTerminalGroup();

            newNode.GrpTerminalInfo = new ObservableCollection<SelmeTro.TermianlEqtInfo.CGrpEqtInfo>();

            CommFunction.terminalGroup.Add(newNode);
            // The number is the smallest one no group name uses, so names stay unique after a
            // delete (groups are removed by name). The first group is named "GROUP 1".
            int offset = 1;
            while (CommFunction.terminalGroup.Any(x => x.GroupName == "GROUP " + offset.ToString())) { offset++; }

            newNode.GroupName = "GROUP " + offset.ToString();

            //Add groupnamenode to treeview;
            newNode.TreeNode = CommFunction.GetTreeView(newNode.GroupName, Properties.Settings.Default.grpNode, PSubActiveEnum.TITLE_ITEMS, eDisplayImageSize.IMAGE_SIZE_32);
            // Appended at the end, so the item's tree index equals the group's index in
            // terminalGroup.
            tvSysGroupCtl.Items.Add(newNode.TreeNode);

            labGrpCtnCtl.Content = tvSysGroupCtl.Items.Count.ToString();

            // Selecting the new item highlights it in the tree.
            newNode.TreeNode.IsSelected = true;

            //节点
            XmlOperation.AddTerminalGrpNode(newNode);

            // The log line records the current user name and the new group name.
            if (CCommParameter.enableRecLogFlag)
            {
                string str = "[ " + CLogonInfo.curUsers[CLogonInfo.CurUserIndex].UserName + " ] " + this.TryFindResource("panel_createGroup") as string +
                    " [ " + this.TryFindResource("panel_netplaylogname") as string + " = " + newNode.GroupName + " ] ";
                CCommParameter.LogInstance.WriteLog(str);
            }
        }

        public void CreateSystemGroup()
        {
            if (CommFunction.terminalGroup == null)
            {
                CommFunction.terminalGroup = new ObservableCollection<SelmeTro.TermianlEqtInfo.CTerminalGroup>();
            }

            AddSystemTerminalGroup();
        }

        private void RemoveSystemGrpSubNode(int eqtid, int spcifygrpIndex)
        {
            if (CommFunction.terminalGroup.Count == 0 || spcifygrpIndex >= CommFunction.terminalGroup.Count)
            {
                return;
            }

            // count is the member's position, used for both the tree children and GrpTerminalInfo
            // since the two are kept in the same order. Only the first member with this tID is
            // removed; an out-of-range group index returns early and an absent ID changes nothing.
            int count = 0;

            foreach (SelmeTro.TermianlEqtInfo.CGrpEqtInfo element in CommFunction.terminalGroup[spcifygrpIndex].GrpTerminalInfo)
            {
                if (element.tID != eqtid)
                {
                    count++;
                    continue;
                }

                // First remove child node(MUST before terminalGroup[i].GrpTerminalInfo.RemoveAt(n)
                XmlOperation.SubbTerminalGrpSubNode(eqtid.ToString(), spcifygrpIndex);

                CommFunction.terminalGroup[spcifygrpIndex].TreeNode.Items.RemoveAt(count);        //remove children item;
                CommFunction.terminalGroup[spcifygrpIndex].GrpTerminalInfo.RemoveAt(count);

                // Returning right after the removals matters: the foreach enumerator would
                // otherwise move on over a collection that has just changed.
                return;
            }
        }


        private void RemoveSystemGrpNode(string groupName)
        {
            // Removes the first group with this name from the tree and from terminalGroup at the
            // same index i, which relies on both lists being in the same order.
            for (int i = 0; i < CommFunction.terminalGroup.Count; i++)
            {
                if (groupName == CommFunction.terminalGroup[i].GroupName)
                {
                    if (CCommParameter.enableRecLogFlag)
                    {
                        string str = "[ " + CLogonInfo.curUsers[CLogonInfo.CurUserIndex].UserName + " ] " + this.TryFindResource("panel_rmGroup") as string +
                            " [ " + this.TryFindResource("panel_netplaylogname") as string + " = " + groupName + " ] ";
                        CCommParameter.LogInstance.WriteLog(str);
                    }

                    tvSysGroupCtl.Items.RemoveAt(i);
                    labGrpCtnCtl.Content = tvSysGroupCtl.Items.Count.ToString();

                    CommFunction.terminalGroup[i].GrpTerminalInfo = null;
                    CommFunction.terminalGroup.RemoveAt(i);

                    break;
                }
            }

            //节点
            XmlOperation.RemoveTerminalGrpNode(groupName);
        }

        /// <summary>
        /// Deletes the last group in terminalGroup, the most recently added one, by name; with no
        /// groups a warning is shown instead.
        /// </summary>
        public void DelSystemGroup()
        {
            if (CommFunction.terminalGroup == null)
            {
                CommFunction.terminalGroup = new ObservableCollection<SelmeTro.TermianlEqtInfo.CTerminalGroup>();
            }

            if (CommFunction.terminalGroup.Count > 0)
            {
                RemoveSystemGrpNode(CommFunction.terminalGroup[CommFunction.terminalGroup.Count - 1].GroupName);
            }
            else
            {
                MessageBox.Show(this.TryFindResource("terminal_grp") as string, this.TryFindResource("pangel_TIPS") as string,
                    MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }
    }
}
