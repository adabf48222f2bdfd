/*
 * Runs the main window of a WPF tool for networked audio terminals. Startup is gated by a USB key
 * and licence check and then a login dialog. Once loaded, the window builds the terminal, timing,
 * configuration and other pages and swaps them into the central frame according to the user's
 * permission levels. A multicast and a unicast UdpClient are each polled by a listener thread
 * whose event handler checks the header and group bytes, then calls a delegate-table entry chosen
 * by a command byte. Sockets and network parameters live in static CCommParameter, so
 * LoadingNetAdapter must run before StartupSystemServer, and StopSystemServer before any restart.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows;
using System.ComponentModel;
using System.Windows.Media;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Controls;
using System.Diagnostics;
using System.Windows.Threading;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using Odyssey.Controls;
using Forms = System.Windows.Forms;

using SelmeTro.language;
using SelmeTro.DogKey;
using SelmeTro.RegisterWnd;
using SelmeTro.AboutWnd;
using SelmeTro.login;
using SelmeTro.SysCfg;
using SelmeTro.Terminal;
using SelmeTro.ToFactory;
using SelmeTro.Other;
using SelmeTro.WavToMp3;
using SelmeTro.SystemStartupInterface;
using SelmeTro.UserProgramTiming;
using SelmeTro.TerminalConfig;

namespace SelmeTro
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// These event pairs carry each received datagram as a raw byte array. They are raised from
        /// the listener threads, not the UI thread, so every handler attached to them runs on a
        /// listener thread and must marshal to the dispatcher itself before touching controls.
        /// </summary>
        public delegate void DelegateGrpServerRxHandler(byte[] rbuf);//定义委托
        public event DelegateGrpServerRxHandler ServerReceiveProcessHandler;//定义事件
        public delegate void DelegateUdpRxHandler(byte[] rbuf);//定义委托
        public event DelegateUdpRxHandler UdpReceiveProcessHandler;//定义事件
        /// <summary>
        /// GrpReceiveProcessHandler and UdpReceiveProcessHandler are attached in
        /// StartupSystemServer only while they are null, and StopSystemServer sets them back to
        /// null, so a stop followed by a start leaves exactly one subscriber on each.
        /// </summary>
        public delegate void DelegateGrpRxHandler(byte[] rbuf);//定义委托
        public event DelegateGrpRxHandler GrpReceiveProcessHandler;//定义事件

        #region 加密器判断USB详细
        /// <summary>
        /// The key object is created in the constructor and queried again on every USB device
        /// change. A result of 0 from CheckKeyByEncstring_New counts as the key being present, and
        /// any other value as absent or invalid.
        /// </summary>
        SoftKey DogSoftkey = null;
        /// <summary>
        /// The detector is created in the constructor, but it receives window messages only after
        /// MainWind_Loaded adds its hook, which happens only when the key check at startup
        /// succeeded.
        /// </summary>
        UsbDetector usbDetector = null;
        /// <summary>
        /// Set when the key disappears at run time; UserExitSftProcess reads it to skip the exit
        /// confirmation and go straight to cleanup.
        /// </summary>
        bool dogLostFlag = false;

        /// <summary>
        /// Called for both device arrival and removal; the arrival flag is ignored and the key is
        /// simply checked again. A nonzero result shows the lost-key message and shuts the
        /// application down.
        /// </summary>
        void usbDetector_StateChanged(bool arrival)
        {
            int iRet = 0;
            iRet = DogSoftkey.CheckKeyByEncstring_New();
            if (iRet != 0)
            {
                MessageBox.Show(TryFindResource("dog_insererror") as string, TryFindResource("dog_losterrorp") as string, 
                    MessageBoxButton.OK, MessageBoxImage.Hand);
                Application.Current.Shutdown();
                dogLostFlag = true;
                return;
            }
        }
        #endregion

        /// <summary>
        /// Dispatch tables indexed by a command byte in the received packet. GroupRxDataProcess and
        /// UdpRxDataProcess use byte 6, serverDataProcess uses byte 2. The position of each Add in
        /// MainWind_Loaded is the command code, so inserting or reordering entries renumbers every
        /// command after it. For example, a multicast packet with byte 6 equal to 2 reaches the
        /// third entry, TerminalUpdateEqtState.
        /// </summary>
        List<sysServerGroupDataPro> SysServerGroupDataPro = new List<sysServerGroupDataPro>();

        List<sysServerUdpDataPro> SysServerUdpDataPro = new List<sysServerUdpDataPro>();

        List<sysServerDataPro> SysServerDataPro = new List<sysServerDataPro>();
        /// <summary>
        /// Holds the state expander's original header background, captured in MainWind_Loaded
        /// before the selection gradient replaces it. ActiveEpSpecifyItem puts this one brush back
        /// on whichever expander loses the highlight, so all unselected headers end up with the
        /// same background.
        /// </summary>
        private Brush brushBak
        {
            get;
            set;
        }
        /// <summary>
        /// True when no trial end date is shown in the title label; together with
        /// userDogOrReCodeFlag it decides whether the help-register menu offers the registration
        /// dialog.
        /// </summary>
        bool regStateFlag = false;
        /// <summary>
        /// Set by GetUserInputCodeCallback while the advanced-config password dialog is open;
        /// MenuSetAdvanced_Click resets it to false before each dialog, so closing the dialog
        /// without a matching code keeps it false.
        /// </summary>
        bool usercodesure = false;
        /// <summary>
        /// True when the constructor took the branch where the key check failed but the licence
        /// marker matched, false when the key check passed. MainWind_Loaded hooks the USB detector
        /// only when this is false.
        /// </summary>
        bool userDogOrReCodeFlag = false;
        /// <summary>
        /// STA background thread that hosts the startup splash window; it is created only after a
        /// successful login, and MainWind_Loaded closes the splash only when this is non-null.
        /// </summary>
        Thread threadProgressShow = null;
        /// <summary>
        /// RegistrationResultState sets this to false for the result "successfully" and to true for
        /// anything else; the login paths set it from the dialog result. MainWind_Closing runs the
        /// exit prompt only while it is false and cancels the close otherwise.
        /// </summary>
        bool loginExitFlag = false;
        /// <summary>
        /// The display language is loaded first so that every TryFindResource lookup in the login
        /// and registration dialogs below resolves in the chosen language. The licence list then
        /// decides between the login path and the registration path.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
            LoadSystemDisplayLanguage();

            //读取加密锁的有效时间
            List<string> eqtTimingCall = new List<string>();
            // Declared alongside the licence list but not filled or read anywhere in the
            // constructor.
            List<string> eqtTimingPut = new List<string>();
            CRegOperation dsr = new CRegOperation();

            // Fills the licence list. Element 0 is read without a count check, so the call must
            // always return at least one element. Element 1 is read in the registration path, and
            // in the login paths only when Count is above 1.
            dsr.SftCopyrightInfoDet(ref eqtTimingCall);

            // The detector and key object are created before the check so usbDetector_StateChanged
            // can query the key later; the window message hook itself can only be added once the
            // window handle exists in MainWind_Loaded.
            usbDetector = new UsbDetector();
            usbDetector.StateChanged += new UsbStateChangedEventHandler(usbDetector_StateChanged);
            DogSoftkey = new SoftKey();

            // A nonzero return means the key is not usable. In that case the code continues to the
            // login only when element 0 of the licence list equals the fixed marker; otherwise it
            // shows the registration window and ends the application.
            if (DogSoftkey.CheckKeyByEncstring_New() != 0)  //检测加密锁的key_code值
            {
                #region Logon的操作
                if (eqtTimingCall[0] == "%&*^registereduser@$%")
                {
                    try
                    {
                        // NotDisplayLogonInterfaceDet fills this list. An empty result is replaced
                        // by null before it is handed to LoadingUser, and a non-empty one sets
                        // sftRebootRunFlag.
                        List<string> hidleServerMode = new List<string>();
                        dsr.NotDisplayLogonInterfaceDet(ref hidleServerMode);
                        if (hidleServerMode.Count == 0)
                        {
                            hidleServerMode = null;
                        }
                        else
                        {
                            CommFunction.sftRebootRunFlag = true;
                        }

                        // The login dialog decides whether startup continues. Cancel (ShowDialog
                        // returning false) shuts the application down. Success starts the splash
                        // on its own thread, so the splash keeps repainting while this UI thread
                        // is busy building pages in MainWind_Loaded.
                        UserLogin userl = new UserLogin();
                        userl.LoadingUser(CLogonInfo.curUsers, hidleServerMode);
                        if (userl.ShowDialog() == false)
                        {
                            loginExitFlag = true;
                            Application.Current.Shutdown();
                        }
                        else
                        {
                            loginExitFlag = false;
                            // The thread must be STA because it creates a WPF window. It is marked
                            // background so that it cannot keep the process alive once the main
                            // window is gone.
                            threadProgressShow = new Thread(delegate() { ShowProgressBar(); });
                            threadProgressShow.SetApartmentState(ApartmentState.STA);
                            threadProgressShow.IsBackground = true;
                            threadProgressShow.Start();
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failure anywhere in the login is only logged to the application base
                        // directory. Construction then continues and reads curUsers at
                        // CurUserIndex for the title label, so that entry must still be valid.
                        CreateLogFiles errorLog = new CreateLogFiles();
                        errorLog.ErrorLog(AppDomain.CurrentDomain.BaseDirectory, ex.ToString() + " " + ex.StackTrace + "  " + ex.Source);
                    }

                    //窗口的标签
                    labTruakCtl.Content = ((this.TryFindResource("info_logusername") as string) + " " + CLogonInfo.curUsers[CLogonInfo.CurUserIndex].UserName);
                    // A second licence element is appended to the title as the trial limit. For a
                    // list of [marker, X] the label becomes the user name followed by " - <trial
                    // text> < X <end text> >". With a single element no trial is shown and the
                    // software counts as registered.
                    if (eqtTimingCall.Count > 1)     //显示试用版限制时间
                    {
                        labTruakCtl.Content += (" - " + (this.TryFindResource("ck_regtrialver") as string) + " < " + eqtTimingCall[1] + " " + (this.TryFindResource("strUserTryEndT") as string) + " >");  //还可以试用x天
                    }
                    else    //已经注册过就无须再提示
                    {
                        regStateFlag = true;
                    }
                    // Marks the licence path, so the USB detector is not hooked in MainWind_Loaded
                    // and the register menu may still offer registration while regStateFlag is
                    // false.
                    userDogOrReCodeFlag = true;
                    #endregion
                }
                else
                {
                    #region Register的操作
                    // Registration path. RegWnd receives element 1 of the licence list, and its
                    // completion event reports a result string through RegistrationResultState,
                    // which sets loginExitFlag. After the dialog closes, false means success, true
                    // with "tryout" means a trial was granted, and any other result shows the
                    // invalid message and shuts down at once.
                    string registerCode = null;
                    RegWnd wnd = new RegWnd(eqtTimingCall[1]);
                    wnd.RegSuccessfullyCompletedMsg += new EventHandler(delegate(Object evn, EventArgs msg)
                    {
                        registerCode = RegistrationResultState(evn);
                    });
                    wnd.ShowDialog();
                    wnd.RegSuccessfullyCompletedMsg -= new EventHandler(delegate(Object evn, EventArgs msg)
                    {
                        RegistrationResultState(evn);
                    });
                    // Trace: the result "successfully" leaves loginExitFlag false, so the success
                    // message is shown and the flag is then set to true. The restart settings
                    // below are written and the constructor ends with Shutdown.
                    if (loginExitFlag == false)
                    {
                        MessageBox.Show(this.TryFindResource("strUserRegok") as string, this.TryFindResource("pangel_TIPS") as string, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        loginExitFlag = true;
                    }
                    else
                    {
                        // registerCode holds the value returned by RegistrationResultState; only
                        // the literal "tryout" is treated as an accepted trial, and null or any
                        // other text ends the program without changing the auto-run settings.
                        if ((registerCode != null) && (registerCode == "tryout"))
                        {
                            MessageBox.Show(this.TryFindResource("strUserTry") as string, this.TryFindResource("pangel_TIPS") as string, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        }
                        else
                        {
                            MessageBox.Show(this.TryFindResource("strUserRegInfoInval") as string, this.TryFindResource("pangel_TIPS") as string, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            Application.Current.Shutdown();
                            return;
                        }
                    }

                    // Reached after a successful registration or an accepted trial. The auto-run
                    // setting is written to the system config under item 1, and sftAutoResetFlag
                    // is set; MainWind_Closing checks that flag to restart the executable without
                    // prompting.
                    if (loginExitFlag == true)
                    {
                        // autoCtl is created here when no instance exists yet; an existing one has
                        // AutoRun reset to 0 before it is saved.
                        if (CommFunction.autoCtl == null)
                        {
                            CommFunction.autoCtl = new CSysAutoCtl();
                        }
                        else
                        {
                            CommFunction.autoCtl.AutoRun = 0;
                        }
                        XmlOperation.MdfSystemAutoCfgInfo(CommFunction.autoCtl, 1, CommFunction.autoCtl.AutoRun.ToString());
                        CommFunction.sftAutoResetFlag = true;
                    }
                    Application.Current.Shutdown();
                    return;
                    #endregion
                }
            }
            else
            {
                // Key check passed. The login sequence is the same as in the licence path, but the
                // title shows a trial limit only when the marker matches as well, and
                // userDogOrReCodeFlag stays false so the USB detector is hooked later.
                try
                {
                    #region Logon的操作
                    // As in the licence path, an empty list is turned into null before
                    // LoadingUser, and a non-empty one sets sftRebootRunFlag.
                    List<string> hidleServerMode = new List<string>();
                    dsr.NotDisplayLogonInterfaceDet(ref hidleServerMode);
                    if (hidleServerMode.Count == 0)
                    {
                        hidleServerMode = null;
                    }
                    else
                    {
                        CommFunction.sftRebootRunFlag = true;
                    }

                    // Cancel shuts down with loginExitFlag true; success starts the splash thread
                    // that MainWind_Loaded later closes through CommFunction.stwd.
                    UserLogin userl = new UserLogin();
                    userl.LoadingUser(CLogonInfo.curUsers, hidleServerMode);
                    if (userl.ShowDialog() == false)
                    {
                        loginExitFlag = true;
                        Application.Current.Shutdown();
                    }
                    else
                    {
                        loginExitFlag = false;
                        threadProgressShow = new Thread(delegate() { ShowProgressBar(); });
                        threadProgressShow.SetApartmentState(ApartmentState.STA);
                        threadProgressShow.IsBackground = true;
                        threadProgressShow.Start();
                    }

                    #endregion
                }
                catch (Exception ex)
                {
                    // Login failures are logged and construction continues to the title label
                    // below.
                    CreateLogFiles errorLog = new CreateLogFiles();
                    errorLog.ErrorLog(AppDomain.CurrentDomain.BaseDirectory, ex.ToString() + " " + ex.StackTrace + "  " + ex.Source);
                }

                //窗口的标签
                labTruakCtl.Content = ((this.TryFindResource("info_logusername") as string) + " " + CLogonInfo.curUsers[CLogonInfo.CurUserIndex].UserName);
                // Without a licence file the list is ["nonecode", machine code], so only the
                // trial marker with its end date is shown as a trial.
                if (eqtTimingCall.Count > 1 && eqtTimingCall[0] == "%&*^registereduser@$%")     //显示试用版限制时间
                {
                    labTruakCtl.Content += (" - " + (this.TryFindResource("ck_regtrialver") as string) + " < " + eqtTimingCall[1] + " " + (this.TryFindResource("strUserTryEndT") as string) + " >");  //还可以试用x天
                }
                else     //已经注册过就无须再提示
                {
                    // No trial text means the software counts as registered, so the help-register
                    // menu only shows the already-registered notice.
                    regStateFlag = true;
                }
                // False selects the key-present behaviour: MainWind_Loaded registers for USB
                // device notifications, and MenuHelpReg_Click never opens the registration dialog.
                userDogOrReCodeFlag = false;
            }
            //完成数据初始化 与 构造
        }

        #region 试用期或者注册验证后的判断
        /// <summary>
        /// The sender of RegSuccessfullyCompletedMsg is expected to be a string. The literal
        /// "successfully" sets loginExitFlag to false; anything else, including null or a
        /// non-string sender, sets it to true. The string (or null) is returned, for example
        /// "tryout" gives true and "tryout".
        /// </summary>
        private string RegistrationResultState(object strmsg)
        {
            loginExitFlag = ((strmsg as string) == "successfully" ? false : true);
            return strmsg as string;
        }
        #endregion

        #region 程序启动等待界面
        /// <summary>
        /// Runs on threadProgressShow. It stores the splash window in CommFunction.stwd, shows it,
        /// and then pumps a dispatcher loop on this thread. The main thread reaches the splash only
        /// through that static field, and checks it for null each time because this thread may not
        /// have created it yet.
        /// </summary>
        private void ShowProgressBar()
        {
            CommFunction.stwd = new SysStratupInterface();
            CommFunction.stwd.Show();
            System.Windows.Threading.Dispatcher.Run();
        }
        #endregion

        #region 主体界面重新加载通道
        /// <summary>
        /// Handler for the server config page's GetSystTerminalHandlerMsg. The sender object is the
        /// message text; it is appended to the terminal page's info list and the page's context
        /// menu state is refreshed. The call does nothing until the terminal page and its list
        /// exist.
        /// </summary>
        private void OutputInfoToUser(System.Object strMsg)
        {
            if (viewTerminalPage != null)
            {
                if (viewTerminalPage.strInfoDisplay != null)
                {
                    viewTerminalPage.strInfoDisplay.Add(strMsg as string);
                    viewTerminalPage.rightPopMenuEnableControl();
                }
            }
        }

        /// <summary>
        /// Runs startupServer(false) and then startupServer(true). This flips the toolbar buttons,
        /// gSystemServerIsRun and the saved serverSt twice. The sockets and listener threads are
        /// not touched here.
        /// </summary>
        private void ResetServerPort()
        {
            //主体服务器重新启动
            startupServer(false);
            startupServer(true);
        }
        /// <summary>
        /// Wired to the timing page's error event in MainWind_Loaded; it forwards the failing
        /// program state to the terminal page's error list.
        /// </summary>
        private void DisplayTimingErrorInfo(CTimingProgramExeSt runningst)
        {
            viewTerminalPage.ErrorInfoDisplayListBox(runningst);
        }
        /// <summary>
        /// Hands the terminals picked in the selection dialog back to the timing page.
        /// </summary>
        private void GetUserSpecifyTerminal(System.Collections.ObjectModel.ObservableCollection<CTerminalInfo> terminal)
        {
            viewTimingPage.GetSpecifyTerminalCallback(terminal);
        }
        /// <summary>
        /// Opened when the timing page raises GetSystTerminalHandlerMsg. A modal terminal list is
        /// built from the terminal page's list, and the chosen terminals arrive as the sender of
        /// userSelectedTerminalInfoMsg. That sender is cast to
        /// ObservableCollection&lt;CTerminalInfo&gt;, so a sender of another type would throw
        /// inside the dialog's event.
        /// </summary>
        private void SelTerminalCallBack()
        {
            if (viewTerminalPage != null)
            {
                SystemTerminalList termianl = new SystemTerminalList(viewTerminalPage.terminalStList, null, true);
                termianl.userSelectedTerminalInfoMsg += new EventHandler(delegate(Object evn, EventArgs msg)
                {
                    GetUserSpecifyTerminal((ObservableCollection<CTerminalInfo>)evn);
                });
                termianl.ShowDialog();
                termianl.userSelectedTerminalInfoMsg -= new EventHandler(delegate(Object evn, EventArgs msg)
                {
                    GetUserSpecifyTerminal((ObservableCollection<CTerminalInfo>)evn);
                });
            }
        }
        /// <summary>
        /// Copies the chosen adapter's IP address, mask and DNS into the terminal and timing pages
        /// and sets it as the source address of every network play task. It then rebuilds the
        /// server, stopping before starting because the start opens new sockets and threads, and
        /// finally asks the terminals for their configuration again. Without adapters the pages are
        /// left unchanged, and StartupSystemServer does nothing.
        /// </summary>
        private void InitTerminalPageNetParameter()
        {
            //重新给界面赋网卡的参数
            if (CCommParameter.netPar.netCard.adapterInformation.Count > 0)
            {
                // TryParse sets the out field to null when the stored address string is not a
                // valid address, so localIPadr and localIP can end up null here.
                IPAddress.TryParse(CCommParameter.netPar.netCard.adapterInformation[CCommParameter.netPar.chooseAdatpter].ip, out viewTerminalPage.localIPadr);
                viewTerminalPage.localSubMask = CCommParameter.netPar.netCard.adapterInformation[CCommParameter.netPar.chooseAdatpter].mask;
                IPAddress.TryParse(CCommParameter.netPar.netCard.adapterInformation[CCommParameter.netPar.chooseAdatpter].ip, out viewTimingPage.localIP);
                viewTerminalPage.dnsIp = CCommParameter.netPar.netCard.adapterInformation[CCommParameter.netPar.chooseAdatpter].dns1;

                //设置每个RTP通道的源IP地址
                if ((viewTerminalPage.netTaskList != null) && (viewTerminalPage.netTaskList.Count > 0))
                {
                    // Network play tasks keep their own copy of the local address, so each one is
                    // updated to the new adapter.
                    for (int i = 0; i < viewTerminalPage.netTaskList.Count; i++)
                    {
                        viewTerminalPage.netTaskList[i].comParam.localIpAdr = viewTerminalPage.localIPadr;
                    }
                }
            }
            StopSystemServer();
            StartupSystemServer();

            //重新构建后，需要重新获得终端配置参数
            CCommParameter.SendCtlCmd(eGrpCmd.CMD_GET_CFG_CMD, 0);
        }

        /// <summary>
        /// Reports through viewServerCfgpage.taskUsedNetCard what is currently using the network
        /// card. The checks run in order: a running trigger task shows a warning and sets 2, a
        /// running network play task sets 1, and an active timing task sets 1. The first match
        /// returns, and when nothing is running the value is left as it was.
        /// </summary>
        private void DetWorkTask()
        {
            //寻呼界面
            if (viewTerminalPage.runTrg != null && viewTerminalPage.runTrg.exeTrg != null && viewTerminalPage.runTrg.exeTrg.Count > 0)
            {
                for (int i = 0; i < viewTerminalPage.runTrg.exeTrg.Count; i++)
                {
                    if (viewTerminalPage.runTrg.exeTrg[i].DetTrgTaskWorkStatus() == true)
                    {
                        MessageBox.Show(this.TryFindResource("net_card_sel_trgwp") as string, this.TryFindResource("pangel_TIPS") as string, MessageBoxButton.OK, MessageBoxImage.Hand);
                        viewServerCfgpage.taskUsedNetCard = 2;
                        return;
                    }
                }
            }

            //网络任务
            if (viewTerminalPage != null && viewTerminalPage.netTaskList.Count > 0)
            {
                for (int i = 0; i < viewTerminalPage.netTaskList.Count; i++)
                {
                    if (viewTerminalPage.netTaskList[i].rtpPRunningFlag == true)
                    {
                        viewServerCfgpage.taskUsedNetCard = 1;
                        return;
                    }
                }
            }

            //号笛定时任务
            if (viewTimingPage != null && viewTimingPage.TimingWorkTaskDet() == true)
            {
                viewServerCfgpage.taskUsedNetCard = 1;
                return;
            }
        }

        /// <summary>
        /// Raised by the server config page after another adapter is chosen. Running network play
        /// tasks and the timing task are stopped first. An active trigger task shows a warning,
        /// sets taskUsedNetCard to 2 and keeps the old adapter. Otherwise the selection is applied
        /// and the adapter parameters are reloaded, before the pages and server are rebuilt from
        /// them.
        /// </summary>
        private void ReloadingNetCardParamter()
        {
            //寻呼界面
            if (viewTerminalPage != null && viewTerminalPage.netTaskList.Count > 0)
            {
                for (int i = 0; i < viewTerminalPage.netTaskList.Count; i++)
                {
                    if (viewTerminalPage.netTaskList[i].rtpPRunningFlag == true)
                    {
                        // StopAllPlayTask is called once as soon as any task is found running; the
                        // break avoids calling it again for the other running tasks.
                        viewTerminalPage.StopAllPlayTask();
                        break;
                    }
                }
            }

            //号笛定时任务
            if (viewTimingPage != null && viewTimingPage.TimingWorkTaskDet() == true)
            {
                // StopCurTimingTask returns early for a user without the timing-edit level, so for
                // such a user the timing task keeps running while the reload continues.
                StopCurTimingTask();
            }

            //TRG
            if (viewTerminalPage.runTrg != null && viewTerminalPage.runTrg.exeTrg != null && viewTerminalPage.runTrg.exeTrg.Count > 0)
            {
                for (int i = 0; i < viewTerminalPage.runTrg.exeTrg.Count; i++)
                {
                    if (viewTerminalPage.runTrg.exeTrg[i].DetTrgTaskWorkStatus() == true)
                    {
                        MessageBox.Show(this.TryFindResource("net_card_sel_trgwp") as string, this.TryFindResource("pangel_TIPS") as string, MessageBoxButton.OK, MessageBoxImage.Hand);
                        viewServerCfgpage.taskUsedNetCard = 2;
                        return;
                    }
                }
            }

            #region "Task"

            // LoadingNetAdapter takes the adapter index from stored config item 4 rather than from
            // the page, and InitTerminalPageNetParameter reads the CNetParameter that
            // LoadingNetAdapter creates, so the three calls must stay in this order.
            viewServerCfgpage.UsedSelectionNetCard();
            viewServerCfgpage.taskUsedNetCard = 1;  //任务使用网卡
            LoadingNetAdapter();
            InitTerminalPageNetParameter();

            #endregion
        }

        /// <summary>
        /// The assignment is skipped when the terminal page is already shown, so the frame does not
        /// navigate again.
        /// </summary>
        private void ActiveTerminalView()
        {
            if (fram.Content != viewTerminalPage)
            {
                fram.Content = viewTerminalPage;
            }
        }
        #endregion

        /// <summary>
        /// Vertical gradient used as the header background of the selected navigation expander;
        /// ActiveEpSpecifyItem and ExpanderActiveDet compare headers against this exact instance.
        /// </summary>
        LinearGradientBrush leftNepBrushSel = null;
        /// <summary>
        /// Index into epItem of the highlighted expander. It starts at 0, the state expander, and
        /// follows the numeric values of eExpanderItems.
        /// </summary>
        int lastSelPos = 0;
        List<OdcExpander> epItem = null;
        TerminalView viewTerminalPage = null;
        TimingView viewTimingPage = null;
        ServerCfg viewServerCfgpage = null;
        TerminalCfg viewTerminalCfgPage = null;
        /// <summary>
        /// Tracks which configuration page the config section last showed: 0 is the server config
        /// page and 1 is the terminal config page.
        /// </summary>
        int cfgSelViewIndex = 0;
        OtherView viewOtherPage = null;

        /// <summary>
        /// Page construction order matters. The adapter must be loaded before the pages get its IP
        /// address, the timing page before the terminal page that receives it, and both before
        /// InitTerminalPageNetParameter starts the server. Because the dispatch tables are filled
        /// after the listeners start, packets that arrive earlier meet empty tables and are dropped
        /// by the count checks.
        /// </summary>
        private void MainWind_Loaded(object sender, RoutedEventArgs e)
        {
            if (userDogOrReCodeFlag == false)
            {
                // The window handle exists only once the window is loaded, which is why the hook
                // is added here and not in the constructor. The hook passes the window's messages
                // to usbDetector.HwndHandler, and RegisterDeviceNotification asks for
                // device-change messages on that same handle.
                WindowInteropHelper wih = new WindowInteropHelper(this);
                HwndSource hs = HwndSource.FromHwnd(wih.Handle);
                HwndSourceHook hook = new HwndSourceHook(usbDetector.HwndHandler);
                //hook message 
                hs.AddHook(hook);
                usbDetector.RegisterDeviceNotification(wih.Handle);
            }
            InitialTray();

            #region "新增VIEW加载会引发运行闪退加载顺序或锁资源问题"

            LoadingNetAdapter();
            // Runs top to bottom, from StartPoint (0.5, 0) to EndPoint (0.5, 1); the stops are
            // placed by their offsets, with green near both ends and white in the middle band.
            leftNepBrushSel = new LinearGradientBrush();
            leftNepBrushSel.StartPoint = new Point(0.5, 0.0);
            leftNepBrushSel.EndPoint = new Point(0.5, 1);
            leftNepBrushSel.GradientStops.Add(new GradientStop((Color)ColorConverter.ConvertFromString("#FF14B40C"), 0.004));
            leftNepBrushSel.GradientStops.Add(new GradientStop((Color)ColorConverter.ConvertFromString("White"), 1));
            leftNepBrushSel.GradientStops.Add(new GradientStop((Color)ColorConverter.ConvertFromString("#FF10A809"), 0.944));
            leftNepBrushSel.GradientStops.Add(new GradientStop((Color)ColorConverter.ConvertFromString("#FFFFF4F4"), 0.038));
            leftNepBrushSel.GradientStops.Add(new GradientStop((Color)ColorConverter.ConvertFromString("#FF4DC148"), 0.081));
            leftNepBrushSel.GradientStops.Add(new GradientStop((Color)ColorConverter.ConvertFromString("White"), 0.895));

            // The state expander is the selected item at start, matching lastSelPos 0, so its
            // original background is kept as the brush for unselected headers.
            brushBak = epStItemCtl.HeaderBackground;
            epStItemCtl.HeaderBackground = leftNepBrushSel;
            lastSelPos = 0;

            // The timing page is bound to the chosen adapter's IP address, or to the loopback
            // address from the settings when no adapter was found. IPAddress.Parse throws on a
            // malformed string.
            if (CCommParameter.netPar.netCard.adapterInformation.Count > 0)
            {
                viewTimingPage = new TimingView(IPAddress.Parse(CCommParameter.netPar.netCard.adapterInformation[CCommParameter.netPar.chooseAdatpter].ip));
            }
            else
            {
                viewTimingPage = new TimingView(IPAddress.Parse(SelmeTro.Properties.Settings.Default.strLoopAdr));
            }
            viewTimingPage.GetSystTerminalHandlerMsg += new EventHandler(delegate(Object m, EventArgs ev)
            {
                SelTerminalCallBack();
            });

            viewTimingPage.timingProgramErrorInfoHandlerMsg += new TimingView.TimgRunErrorInfo(DisplayTimingErrorInfo);

            // The terminal page receives the same address and a reference to the timing page, so
            // the timing page has to exist first.
            if (CCommParameter.netPar.netCard.adapterInformation.Count > 0)
            {
                viewTerminalPage = new TerminalView(IPAddress.Parse(CCommParameter.netPar.netCard.adapterInformation[CCommParameter.netPar.chooseAdatpter].ip),
                                                        viewTimingPage);
            }
            else
            {
                viewTerminalPage = new TerminalView(IPAddress.Parse(SelmeTro.Properties.Settings.Default.strLoopAdr),
                                                        viewTimingPage);
            }

            // The first call that binds the sockets and starts both listener threads; it needs
            // both pages to be non-null.
            InitTerminalPageNetParameter();
            ActiveTerminalView();
            // Invoke with Send priority runs the delegate synchronously before Loaded continues.
            // The null check covers the case where no splash exists because no splash thread was
            // started or it has not created its window yet.
            this.Dispatcher.Invoke(DispatcherPriority.Send, new ThreadStart(
                delegate
                {
                    if (CommFunction.stwd != null)
                    {
                        CommFunction.stwd.ShowLoadingInfo(" ");
                    }
                }));
            // The server config page talks back only through these events: reload the adapter,
            // detect running work, show a message (the sender is the text), and restart the server
            // state.
            viewServerCfgpage = new ServerCfg();
            viewServerCfgpage.SysCfgReloadNetCardMsg += new EventHandler(delegate(Object m, EventArgs ev)
            {
                ReloadingNetCardParamter();
            });

            //检测网络任务
            viewServerCfgpage.SysCfgTaskWorkDetMsg += new EventHandler(delegate(Object m, EventArgs ev)
            {
                DetWorkTask();
            });

            viewServerCfgpage.GetSystTerminalHandlerMsg += new EventHandler(delegate(Object m, EventArgs ev)
            {
                OutputInfoToUser(m);
            });

            viewServerCfgpage.SysCfgReloadServerPortMsg += new EventHandler(delegate(Object m, EventArgs ev)
            {
                ResetServerPort();
            });

            // Initialisation runs after the events are attached. BassServerModeSetId expects
            // CommFunction.autoCtl to be set already at this point.
            viewServerCfgpage.InitWndParameter();
            CommFunction.autoCtl.BassServerModeSetId();
            viewTerminalCfgPage = new TerminalCfg();
            // Both the terminal config page and the other page share the terminal page's terminal
            // list instead of keeping copies.
            viewTerminalCfgPage.InitEqtCfgWnd(viewTerminalPage.terminalStList);
            viewOtherPage = new OtherView();
            viewOtherPage.InitUIContent(CLogonInfo.curUsers, viewTerminalPage.terminalStList);

            // The list order must match the numeric values of eExpanderItems, because
            // ActiveEpSpecifyItem and ExpanderActiveDet index it with (int)item.
            epItem = new List<OdcExpander>();
            epItem.Add(epStItemCtl);
            epItem.Add(epTimingItemCtl);
            epItem.Add(epSysCfgItemCtl);
            epItem.Add(epOtherItemCtl);


            #region "new add for 系统功能重新划分"
            //组协议
            SysServerGroupDataPro.Add(new sysServerGroupDataPro(viewTerminalPage.TerminalNotifyTriggerInfo));    //Triger事件触发
            // Each Add fixes a command code by its position, counting from 0 at
            // TerminalNotifyTriggerInfo. This heartbeat handler answers code 1, and the last
            // entry, MicTerminalManagerCmd, answers code 13, giving fourteen codes.
            SysServerGroupDataPro.Add(new sysServerGroupDataPro(viewTerminalPage.TerminalTimeLiveUpdate));       //更新终端心跳时间
            SysServerGroupDataPro.Add(new sysServerGroupDataPro(viewTerminalPage.TerminalUpdateEqtState));       //更新终端状态
            SysServerGroupDataPro.Add(new sysServerGroupDataPro(viewTerminalPage.OtherServerTerminalCfgUpdate)); //组播数据
            SysServerGroupDataPro.Add(new sysServerGroupDataPro(viewTerminalPage.OtherEqtCtlCmdUpdate));        //远程升级
            SysServerGroupDataPro.Add(new sysServerGroupDataPro(viewTerminalPage.MdfTerminalVol));               //音量修改
            SysServerGroupDataPro.Add(new sysServerGroupDataPro(viewTerminalPage.CheckZoneImp));                 //区域导入
            SysServerGroupDataPro.Add(new sysServerGroupDataPro(viewTerminalPage.UpdateIntercomRmMicGroupInfo)); //设置通道麦克风群组参数
            SysServerGroupDataPro.Add(new sysServerGroupDataPro(viewTerminalPage.FunctionKeyInfo));              //设置远程SDCard文件，开关设置与功能映射

            SysServerGroupDataPro.Add(new sysServerGroupDataPro(viewTerminalPage.SdCardFilesInfo));              //远程SDCard文件
            SysServerGroupDataPro.Add(new sysServerGroupDataPro(viewTerminalPage.FirmwareUpgrad));               //远程固件升级
            SysServerGroupDataPro.Add(new sysServerGroupDataPro(viewTerminalPage.MdfIdAndIp));                   //远程修改终端 ID 跟 IP地址
            SysServerGroupDataPro.Add(new sysServerGroupDataPro(viewTerminalPage.TerminalTimeingCmd));
            SysServerGroupDataPro.Add(new sysServerGroupDataPro(viewTerminalPage.MicTerminalManagerCmd));



            //单播UDP协议
            SysServerUdpDataPro.Add(new sysServerUdpDataPro(viewTerminalPage.IntercomRmMicGroupInfo));   //区域话筒广播状态消息
            // Unicast codes count from 0 at IntercomRmMicGroupInfo, so this entry is code 1 and
            // MdfIdAndIpAck is code 4; byte 6 of a unicast packet must be below 5 to be handled.
            SysServerUdpDataPro.Add(new sysServerUdpDataPro(viewTerminalPage.IntercomRmFunctionKeyInfo));//区域功能键广播状态消息
            SysServerUdpDataPro.Add(new sysServerUdpDataPro(viewTerminalPage.LoadSdCardAudioInfo));      //远程SDCard文件
            SysServerUdpDataPro.Add(new sysServerUdpDataPro(viewTerminalPage.FirmwareUpgradeAck));       //远程固件升级
            SysServerUdpDataPro.Add(new sysServerUdpDataPro(viewTerminalPage.MdfIdAndIpAck));            //远程修改终端 ID 跟 IP地址

            //服务器主体通讯协议
            SysServerDataPro.Add(new sysServerDataPro(viewTerminalPage.TerminalNotifyTriggerInfo));
            // These twelve entries repeat the first twelve multicast handlers in the same order,
            // so code n selects the same handler in both tables for n below 12.
            SysServerDataPro.Add(new sysServerDataPro(viewTerminalPage.TerminalTimeLiveUpdate));
            SysServerDataPro.Add(new sysServerDataPro(viewTerminalPage.TerminalUpdateEqtState));
            SysServerDataPro.Add(new sysServerDataPro(viewTerminalPage.OtherServerTerminalCfgUpdate));
            SysServerDataPro.Add(new sysServerDataPro(viewTerminalPage.OtherEqtCtlCmdUpdate));
            SysServerDataPro.Add(new sysServerDataPro(viewTerminalPage.MdfTerminalVol));
            SysServerDataPro.Add(new sysServerDataPro(viewTerminalPage.CheckZoneImp));
            SysServerDataPro.Add(new sysServerDataPro(viewTerminalPage.UpdateIntercomRmMicGroupInfo));
            SysServerDataPro.Add(new sysServerDataPro(viewTerminalPage.FunctionKeyInfo));
            SysServerDataPro.Add(new sysServerDataPro(viewTerminalPage.SdCardFilesInfo));
            SysServerDataPro.Add(new sysServerDataPro(viewTerminalPage.FirmwareUpgrad));                //远程升级
            SysServerDataPro.Add(new sysServerDataPro(viewTerminalPage.MdfIdAndIp));                    //远程修改终端 ID 跟 IP地址
            #endregion


            // Terminal online detection starts only after the dispatch tables are filled;
            // ExitThreadClear later stops its thread through threadEqtOnlineDet.
            viewTerminalPage.StartupTerminalOnlineDet();


            // A nonzero display state means the task info panel is visible, so the label offers
            // the matching text.
            if ((int)viewTerminalPage.terminalHightDisaplaySt != 0)
            {
                lbTaskInfoCtl.Content = this.FindResource("timing_taskinfodisplay") as string;
            }

            // The splash is closed only when the login path started its thread; the null check
            // inside covers a splash window that was never created.
            if (threadProgressShow != null)
            {
                this.Dispatcher.Invoke(DispatcherPriority.Send, new ThreadStart(
                delegate
                {
                    if (CommFunction.stwd != null)
                    {
                        CommFunction.stwd.ExitSysStartupProcessBar();
                    }
                }));
            }

            // A user whose LevelUser is 0 loses the file transfer, firmware update, advanced,
            // terminal, factory and language menu entries for the whole session, since nothing in
            // this window enables them again.
            if (CLogonInfo.curUsers[CLogonInfo.CurUserIndex].LevelUser == 0)
            {
                this.AudioFilesTransmitCtl.IsEnabled = false;
                this.termianlSftUpdateCtl.IsEnabled = false;
                this.MenuSetAdvanced.IsEnabled = false;
                this.MenuSetTerminal.IsEnabled = false;
                this.MenuToFactory.IsEnabled = false;
                this.MenuSetLanguage.IsEnabled = false;
            }
            #endregion
        }
        #region "终端View查看"
        /// <summary>
        /// The assignment is skipped when the timing page is already in the frame, so the frame
        /// does not navigate again.
        /// </summary>
        private void TimingViewDetAndActive()
        {
            if (fram.Content != viewTimingPage)
            {
                fram.Content = viewTimingPage;
            }
        }
        #endregion

        #region "加载网卡"
        /// <summary>
        /// Rebuilds CCommParameter.netPar from scratch, closing the multicast socket first because
        /// it belongs to the old parameters. When GetAdapCount returns -1 an error is shown on the
        /// splash and label and written to the log, and the method returns before the group
        /// settings and address offsets are applied. Otherwise the group address and port are read
        /// and the stored adapter index is applied.
        /// </summary>
        public void LoadingNetAdapter()
        {
            if (CCommParameter.netPar != null)
            {
                if (CCommParameter.gGrpFullDuplex != null)
                {
                    CCommParameter.gGrpFullDuplex.Close();
                    CCommParameter.gGrpFullDuplex = null;
                }
                CCommParameter.netPar = null;
            }
            CCommParameter.netPar = new CNetParameter();

            if (CCommParameter.netPar.netCard.GetAdapCount() == -1)
            {
                this.Dispatcher.Invoke(DispatcherPriority.Send, new ThreadStart(
                    delegate
                    {
                        if (CommFunction.stwd != null)
                        {
                            CommFunction.stwd.ShowLoadingInfo(this.TryFindResource("startup_netcarderror") as string);
                        }
                    }));
                labNetLoadingError.Content = (this.TryFindResource("startup_netcarderror") as string);
                CCommParameter.LogInstance.WriteLog("[ " + CLogonInfo.curUsers[CLogonInfo.CurUserIndex].UserName + " ] " + labNetLoadingError.Content);
                return;
            }

            this.Dispatcher.Invoke(DispatcherPriority.Send, new ThreadStart(
                delegate
                {
                    if (CommFunction.stwd != null)
                    {
                        CommFunction.stwd.ShowLoadingInfo(this.TryFindResource("startup_loadingnetcard") as string);
                    }
                }));

            XmlOperation.GetUserInfoGrpIpAndGrpPortCfg();  //获得DXT协议的IP地址和端口号，系统组播

            int usedNetCardIndex = 0;
            XmlOperation.GetUserInfoCfgULAIndex(4, ref usedNetCardIndex);

            CCommParameter.netPar.chooseAdatpter = usedNetCardIndex;
            //存储在服务器组配置文件里面的值可能大于当前网卡个数，现于当前网卡数一致
            if (CCommParameter.netPar.chooseAdatpter >= CCommParameter.netPar.netCard.GetAdapCount())
            {
                CCommParameter.netPar.chooseAdatpter = 0;
            }
            // The work-mode number is added to the third octet of the group address and, below, of
            // the RTP address. For example, a third octet of 10 with sWorkMode 2 becomes 12. The
            // byte cast wraps, so 255 plus 1 gives 0. The four bytes are turned into a dotted
            // string and parsed back into the address.
            byte[] groupIP = CCommParameter.netPar.grpIPAdr.GetAddressBytes();
            groupIP[2] = (byte)((int)groupIP[2] + CommFunction.autoCtl.sWorkMode);
            IPAddress grpIp = null;
            IPAddress.TryParse(groupIP[0].ToString() + "." + groupIP[1].ToString() + "." + groupIP[2].ToString() + "." + groupIP[3].ToString(), out grpIp);
            CCommParameter.netPar.grpIPAdr = grpIp;

            byte[] rtpIP = CCommParameter.netPar.rtpIPAdr.GetAddressBytes();
            rtpIP[2] = (byte)((int)rtpIP[2] + CommFunction.autoCtl.sWorkMode);
            IPAddress rtpIp = null;
            IPAddress.TryParse(rtpIP[0].ToString() + "." + rtpIP[1].ToString() + "." + rtpIP[2].ToString() + "." + rtpIP[3].ToString(), out rtpIp);
            CCommParameter.netPar.rtpIPAdr = rtpIp;
        }
        #endregion

        #region 关闭释放线程
        /// <summary>
        /// Tears down in order: the tray icon, the log zip thread, the help viewer handle, the
        /// network server, the terminal page's threads, DHCP, triggers and play tasks, the timing
        /// thread, the config page, the exit log entry, the splash thread and the USB detector.
        /// Most resources are nulled after release, so a second call skips what is already gone.
        /// </summary>
        void ExitThreadClear()
        {
            if (notifyIcon != null)
            {
                notifyIcon.Dispose();
                notifyIcon = null;
            }

            if (viewOtherPage != null)
            {
                if (viewOtherPage.logOp != null)
                {
                    // The zip thread is stopped only while its run flag is set; Abort followed by
                    // Join waits until the thread has actually ended before the reference is
                    // dropped.
                    if (viewOtherPage.logOp.zipThreadRunFlag == true)
                    {
                        viewOtherPage.logOp.ZipProcessThread.Abort();
                        viewOtherPage.logOp.ZipProcessThread.Join();
                        viewOtherPage.logOp.ZipProcessThread = null;
                        viewOtherPage.logOp.zipThreadRunFlag = false;
                    }
                }
            }

            // Process.Close releases this component's handle on the viewer process; it does not
            // end the viewer itself.
            if (helpDoc != null)
            {
                helpDoc.Close();
                helpDoc = null;
            }

            // The server is stopped before the terminal page is released, because the listener
            // threads call into that page through the dispatch tables.
            StopSystemServer();

            if (viewTerminalPage != null)
            {
                if (viewTerminalPage.threadEqtOnlineDet != null)
                {
                    // The run flag is cleared before Abort so the online detection loop can also
                    // end on its own.
                    viewTerminalPage.threadEqtOnlineDetRunFlag = false;
                    viewTerminalPage.threadEqtOnlineDet.Abort();
                    viewTerminalPage.threadEqtOnlineDet.Join();
                    viewTerminalPage.threadEqtOnlineDet = null;
                }


                if (viewTerminalPage.dhcpServer != null)
                {
                    viewTerminalPage.StartUpDHCPRefreshTimer(false);
                    viewTerminalPage.StopDHCPServer();

                }

                //通道状态
                if (viewTerminalPage.runTrg.exeTrg.Count > 0)
                {
                    for (int i = 0; i < viewTerminalPage.runTrg.exeTrg.Count; i++)
                    {
                        viewTerminalPage.runTrg.exeTrg[i].StopCurRunTask();
                    }
                }

                if (viewTerminalPage.threadEqtGrpKeepLive != null)
                {
                    viewTerminalPage.threadEqtGrpKeepLive.Abort();
                    viewTerminalPage.threadEqtGrpKeepLive.Join();
                    viewTerminalPage.threadEqtGrpKeepLive = null;
                }
                if (viewTerminalPage.netTaskList.Count > 0)
                {
                    viewTerminalPage.StopNetTask();
                }
                viewTerminalPage = null;
            }
            if (viewTimingPage != null)
            {
                viewTimingPage.GetSystTerminalHandlerMsg -= new EventHandler(delegate(Object m, EventArgs ev)
                {
                    SelTerminalCallBack();
                });
                viewTimingPage.timingProgramErrorInfoHandlerMsg -= new TimingView.TimgRunErrorInfo(DisplayTimingErrorInfo);


                viewTimingPage.StopCurTimeThread();
                viewTimingPage = null;
            }
            if (viewServerCfgpage != null)
            {
                viewServerCfgpage.SysCfgReloadNetCardMsg -= new EventHandler(delegate(Object m, EventArgs ev)
                {
                    ReloadingNetCardParamter();
                });

                viewServerCfgpage.SysCfgTaskWorkDetMsg -= new EventHandler(delegate(Object m, EventArgs ev)
                {
                    DetWorkTask();
                });

                viewServerCfgpage.GetSystTerminalHandlerMsg -= new EventHandler(delegate(Object m, EventArgs ev)
                {
                    OutputInfoToUser(m);
                });

                viewServerCfgpage.SysCfgReloadServerPortMsg -= new EventHandler(delegate(Object m, EventArgs ev)
                {
                    ResetServerPort();
                });
                viewServerCfgpage = null;
            }
            // No exit entry is written during an automatic restart, or when logging is disabled.
            if ((CommFunction.sftAutoResetFlag == false) && (CCommParameter.enableRecLogFlag == true))
            {
                //writelog
                CCommParameter.LogInstance.WriteLog("[ " + CLogonInfo.curUsers[CLogonInfo.CurUserIndex].UserName + " ] " + (this.TryFindResource("ck_exitsystem") as string));
            }



            if (threadProgressShow != null)
            {
                threadProgressShow.Abort();
            }

            // Detaching the handler stops usbDetector_StateChanged from running during shutdown
            // when device messages still arrive.
            if (usbDetector != null)
            {
                usbDetector.StateChanged -= new UsbStateChangedEventHandler(usbDetector_StateChanged);
                usbDetector = null;
            }
        }
        #endregion

        #region "用户释放资源"
        /// <summary>
        /// The return value becomes e.Cancel in MainWind_Closing: false lets the window close and
        /// true keeps it open. A lost key skips the question. Yes cleans up and closes, and No
        /// keeps the window open without any cleanup.
        /// </summary>
        bool UserExitSftProcess()
        {
            string querymsg = this.FindResource("menu_exitprompt") as string;
            if (dogLostFlag == true)
            {
                ExitThreadClear();
                return false;
            }
            if (MessageBox.Show(querymsg, this.TryFindResource("pangel_TIPS") as string, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                ExitThreadClear();
                return false;
            }
            return true;
        }
        #endregion

        #region 软件关闭方式修改
        /// <summary>
        /// There are three outcomes. During an automatic restart the window cleans up, clears the
        /// flag and starts a new copy of the executable, and the close goes ahead. In normal
        /// operation (loginExitFlag false) the user is asked. In any other case the close is
        /// cancelled.
        /// </summary>
        private void MainWind_Closing(object sender, CancelEventArgs e)
        {
            if (CommFunction.sftAutoResetFlag == true)   //重启的时候不询问
            {
                ExitThreadClear();
                CommFunction.sftAutoResetFlag = false;
                e.Cancel = false;
                System.Reflection.Assembly curentAssmbly = System.Reflection.Assembly.GetEntryAssembly();
                string workpath = System.IO.Directory.GetCurrentDirectory();
                // The executable path is built from the base directory plus the executing
                // assembly's name and ".exe", so the restart depends on the file name matching the
                // assembly name.
                Process.Start(AppDomain.CurrentDomain.BaseDirectory + System.Reflection.Assembly.GetExecutingAssembly().GetName().Name + ".exe");
                return;
            }

            if (loginExitFlag == false)
            {
                e.Cancel = UserExitSftProcess();
                return;
            }
            e.Cancel = true;
            return;
        }
        #endregion

        #region 主菜单
        private void MenuFileExit_Click(object sender, RoutedEventArgs e)
        {
            // Closing the main window goes through MainWind_Closing, so the exit question and
            // cleanup happen there.
            Application.Current.MainWindow.Close();
        }
        #region 菜单:切换语言

        /// <summary>
        /// The index is used as a bit mask: bit 0 checks the C item and bit 1 checks the E item. So
        /// 1 checks only C, 2 checks only E, and 3 would check both.
        /// </summary>
        private void LanguageServer(int langugeIndex)
        {
            MenuSetLanguageC.IsChecked = ((langugeIndex & 0x1) > 0 ? true : false);
            MenuSetLanguageE.IsChecked = ((langugeIndex & 0x2) > 0 ? true : false);
        }
        /// <summary>
        /// The label holds a copy of a resource string rather than a binding, so after a language
        /// change it has to be reassigned from the freshly loaded resources.
        /// </summary>
        private void SwitchMenuLanguage()
        {
            if ((int)viewTerminalPage.terminalHightDisaplaySt == 0)
            {
                lbTaskInfoCtl.Content = this.FindResource("timing_taskinfohidle") as string;
            }
            else
            {
                lbTaskInfoCtl.Content = this.FindResource("timing_taskinfodisplay") as string;
            }
        }
        /// <summary>
        /// Item 1 of the user config is stored as 1, which LoadSystemDisplayLanguage reads at the
        /// next start to select clanguage again. The log entry uses the menu text in lower case.
        /// </summary>
        private void MenuSetLanguageC_Click(object sender, RoutedEventArgs e)
        {
            LanguageServer(1);

            ComLanguage.CurrentLanguageFile = Properties.Settings.Default.clanguage;
            XmlOperation.MdfUserInfoULACfg(1, 1);

            #region "新增"

            if (CCommParameter.enableRecLogFlag == true)
            {
                //writelog
                CCommParameter.LogInstance.WriteLog("[ " + CLogonInfo.curUsers[CLogonInfo.CurUserIndex].UserName + " ] " + (this.TryFindResource("menu_sel_languageC") as string).ToLower() + ".");
            }
            #endregion
            SwitchMenuLanguage();
        }
        private void MenuSetLanguageE_Click(object sender, RoutedEventArgs e)
        {
            LanguageServer(2);

            ComLanguage.CurrentLanguageFile = Properties.Settings.Default.elanguage;
            // Stores 0 for item 1; at the next start any value other than 1 selects elanguage.
            XmlOperation.MdfUserInfoULACfg(1, 0);
            #region "新增"

            if (CCommParameter.enableRecLogFlag == true)
            {
                //writelog
                CCommParameter.LogInstance.WriteLog("[ " + CLogonInfo.curUsers[CLogonInfo.CurUserIndex].UserName + " ] " + (this.TryFindResource("menu_sel_languageE") as string).ToLower() + ".");
            }
            #endregion
            SwitchMenuLanguage();
        }

        //加载整个MENU的显示名称   菜单:切换语言 END

        private void LoadSystemDisplayLanguage()
        {
            // Reads item 1 of the user config: 1 selects the clanguage file and checks the C item,
            // and any other value selects the elanguage file and checks the E item. If reading
            // throws, the error is logged and the finally block falls back to the E setting. It
            // runs from the constructor right after InitializeComponent, so the menu items already
            // exist.
            bool loadErrorFlag = false;
            try
            {
                int usedLanguageIndex = 0;
                XmlOperation.GetUserInfoCfgULAIndex(1, ref usedLanguageIndex);
                if (usedLanguageIndex == 1)
                {
                    ComLanguage.CurrentLanguageFile = SelmeTro.Properties.Settings.Default.clanguage;
                    LanguageServer(1);
                }
                else
                {
                    ComLanguage.CurrentLanguageFile = SelmeTro.Properties.Settings.Default.elanguage;
                    LanguageServer(2);
                }
            }
            catch (Exception ex)
            {
                CreateLogFiles errorLog = new CreateLogFiles();
                errorLog.ErrorLog(AppDomain.CurrentDomain.BaseDirectory, ex.ToString() + " " + ex.StackTrace + "  " + ex.Source);
                loadErrorFlag = true;
            }
            finally
            {
                if (loadErrorFlag == true)
                {
                    ComLanguage.CurrentLanguageFile = SelmeTro.Properties.Settings.Default.elanguage;
                    MenuSetLanguageC.IsChecked = false;
                    MenuSetLanguageE.IsChecked = true;
                }
            }
        }

        #endregion
        #region "菜单:帮助"
        /// <summary>
        /// When the key is present or the software is already registered, only a notice is shown.
        /// Otherwise the first 24 characters of the machine code get dashes inserted at 6, 13 and
        /// 20. For example, ABCDEFGHIJKLMNOPQRSTUVWX becomes ABCDEF-GHIJKL-MNOPQR-STUVWX. Substring
        /// throws if the code is shorter than 24 characters.
        /// </summary>
        private void MenuHelpReg_Click(object sender, RoutedEventArgs e)
        {
            if (userDogOrReCodeFlag == false || regStateFlag == true)
            {
                MessageBox.Show((this.TryFindResource("tblock_sys_descp") as string) + " - " + this.TryFindResource("sft_alreadyregmsg"), this.TryFindResource("reigster_infor") as string, MessageBoxButton.OK, MessageBoxImage.Asterisk);//软件已经申请授权的提示
            }
            else
            {
                string mechCode = CCommAES.GetMechanicalCode().Substring(0, 24).Insert(6, "-").Insert(13, "-").Insert(20, "-");
                this.TryFindResource("");
                RegWnd wnd = new RegWnd(mechCode);
                wnd.RegSuccessfullyCompletedMsg += new EventHandler(delegate(Object evn, EventArgs msg)
                {
                    RegistrationResultState(evn);
                });
                wnd.ShowDialog();
                wnd.RegSuccessfullyCompletedMsg -= new EventHandler(delegate(Object evn, EventArgs msg)
                {
                    RegistrationResultState(evn);
                });
                // Success cleans up and shuts the application down so the new registration takes
                // effect on the next start. Failure resets loginExitFlag to false so the normal
                // exit prompt still works, and keeps the program running.
                if (loginExitFlag == false)
                {
                    MessageBox.Show(this.TryFindResource("menu_regsftok") as string, this.TryFindResource("pangel_TIPS") as string, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    ExitThreadClear();
                    loginExitFlag = true;
                    Application.Current.Shutdown();
                }
                else
                {
                    loginExitFlag = false;
                    MessageBox.Show(this.TryFindResource("strUserRegInfoInval") as string, this.TryFindResource("pangel_TIPS") as string, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return;
                }
            }
        }
        private void MenuHelpAbout_Click(object sender, RoutedEventArgs e)
        {
            AboutWindos titlesetwindow = new AboutWindos();
            titlesetwindow.ShowDialog();
        }
        #endregion
        #region 高级配置密码获取
        /// <summary>
        /// The entered code must equal the current user's stored code. An empty or null entry is
        /// also accepted when the user has no stored code (null). Any other input leaves
        /// usercodesure unchanged, and it was already reset to false before the dialog.
        /// </summary>
        void GetUserInputCodeCallback(System.Object obj)
        {
            string userTermCode = (obj as string);
            if (userTermCode == CLogonInfo.curUsers[CLogonInfo.CurUserIndex].UserCode)
            {
                usercodesure = true;
            }
            else
            {
                if (((userTermCode == "") || (userTermCode == null)) && (CLogonInfo.curUsers[CLogonInfo.CurUserIndex].UserCode == null))
                {
                    usercodesure = true;
                }
            }
        }
        /// <summary>
        /// The terminal ID configuration opens only after the password dialog has closed with a
        /// matching code. The sender of GetUserCodeHandlerMsg carries the entered text.
        /// </summary>
        private void MenuSetAdvanced_Click(object sender, RoutedEventArgs e)
        {
            //高级配置的密码验证
            usercodesure = false;
            AdvCfgPasswordSure dater = new AdvCfgPasswordSure();
            dater.GetUserCodeHandlerMsg += new EventHandler(delegate(Object m, EventArgs ev)
            {
                GetUserInputCodeCallback(m);
            });
            dater.ShowDialog();
            if (usercodesure == false)
            {
                return;
            }
            EqtIDCfg eidcfg = new EqtIDCfg();
            eidcfg.InitParatmeter(viewTerminalPage.terminalStList);
            eidcfg.ShowDialog();
        }
        #endregion

        #region 菜单:转换工具

        private void MenuTtstoWav_Click(object sender, RoutedEventArgs e)
        {
            TtoTTS window = new TtoTTS();
            window.ShowDialog();
        }

        private void MenuWavToMp3_Click(object sender, RoutedEventArgs e)
        {
            WavConverterToMp3 window = new WavConverterToMp3();
            window.ShowDialog();
        }
        #endregion
        #endregion





        /// <summary>
        /// Overload for the audio transfer window. It opens the same terminal selection list but
        /// passes the result to the given window instead of the timing page.
        /// </summary>
        private void SelTerminalCallBack(AudioFilesTransmit wnd)
        {
            SystemTerminalList termianl = new SystemTerminalList(viewTerminalPage.terminalStList, null, true);

            termianl.userSelectedTerminalInfoMsg += new EventHandler(delegate(Object evn, EventArgs msg)
            {
                GetUserSpecifyTerminal((ObservableCollection<CTerminalInfo>)evn, wnd);
            });
            termianl.ShowDialog();
            termianl.userSelectedTerminalInfoMsg -= new EventHandler(delegate(Object evn, EventArgs msg)
            {
                GetUserSpecifyTerminal((ObservableCollection<CTerminalInfo>)evn, wnd);
            });

        }
        /// <summary>
        /// Does nothing when no window is given; otherwise the selected terminals are passed to the
        /// audio transfer window.
        /// </summary>
        private void GetUserSpecifyTerminal(System.Collections.ObjectModel.ObservableCollection<CTerminalInfo> terminal, AudioFilesTransmit wnd)
        {
            if (wnd != null)
            {
                wnd.GetTerminalInfoCallBack(terminal);
            }
        }
        #region 菜单:工具
        #region 音频文件传输
        /// <summary>
        /// The transfer window asks for terminals through SelTerminalHandlerMsg, which opens the
        /// selection list and sends the choice back to this same window.
        /// </summary>
        private void AudioFilesTransmitCtl_Click(object sender, RoutedEventArgs e)
        {
            AudioFilesTransmit window = new AudioFilesTransmit();
            window.SelTerminalHandlerMsg += new EventHandler(delegate(Object m, EventArgs ev)
            {
                SelTerminalCallBack(window);
            });

            window.ShowDialog();
            window.SelTerminalHandlerMsg -= new EventHandler(delegate(Object m, EventArgs ev)
            {
                SelTerminalCallBack(window);
            });
        }
        #region 固件升级
        private void termianlSftUpdateCtl_Click(object sender, RoutedEventArgs e)
        {
            UpgradeFirmware window = new UpgradeFirmware();
            // The upgrade window receives the shared terminal list of the terminal page.
            window.InitUpgradFirmwareWnd(viewTerminalPage.terminalStList);
            window.ShowDialog();
        }
        #endregion

        #endregion
        #endregion

        #region 菜单:客户端
        private void userAddTermial_Click(object sender, RoutedEventArgs e)
        {
            // The add-terminal window receives both the terminal list and the page, so terminals
            // it adds can be shown on the terminal page.
            if (viewTerminalPage != null)
            {
                AddTestTerminalWnd wTerminal = new AddTestTerminalWnd();
                wTerminal.InitWndUI(viewTerminalPage.terminalStList, viewTerminalPage);
                wTerminal.ShowDialog();
            }
        }
        //用户快捷键添加终端
        private void btnAddTermianl_Click(object sender, RoutedEventArgs e)
        {
            // Opens the terminal config view first (this step includes its permission check), then
            // the add-terminal window.
            btnTerminalCfgCtl_Click(null, null);
            userAddTermial_Click(null, null);
        }
        #endregion
        #region "关于 状态指示灯 开启或者启用服务器功能界面"
        /// <summary>
        /// Works only when at least one adapter exists. The multicast socket is bound to the
        /// adapter IP and the group port, joins the group on that adapter with TTL 128 and loopback
        /// off. The unicast socket is bound to the adapter IP and udpPort. A bind failure only
        /// shows a message, and the listener threads are still started. The server state saved in
        /// serverSt is restored at the end.
        /// </summary>
        void StartupSystemServer()
        {
            this.Dispatcher.Invoke(DispatcherPriority.Send, new ThreadStart(
                delegate
                {
                    if (CommFunction.stwd != null)
                    {
                        CommFunction.stwd.ShowLoadingInfo(this.TryFindResource("startup_loadingnetserver") as string);
                    }
                }));
            if (CCommParameter.netPar.netCard.adapterInformation.Count > 0)
            {
                if (CCommParameter.gGrpFullDuplex != null)
                {
                    //对MSE的组播进行释放
                    CCommParameter.gGrpFullDuplex.Close();
                    CCommParameter.gGrpFullDuplex = null;
                }
                try
                {
                    // grpEP is the multicast destination, set before the bind so the receive
                    // thread has it when the bind fails. The socket itself is bound to the
                    // adapter IP and the group port.
                    CCommParameter.grpEP = new IPEndPoint(CCommParameter.netPar.grpIPAdr, CCommParameter.netPar.grpPort);
                    CCommParameter.gGrpFullDuplex = new UdpClient(AddressFamily.InterNetwork);
                    CCommParameter.localEP = new IPEndPoint(IPAddress.Parse(CCommParameter.netPar.netCard.adapterInformation[CCommParameter.netPar.chooseAdatpter].ip), CCommParameter.netPar.grpPort);
                    CCommParameter.gGrpFullDuplex.Client.Bind(CCommParameter.localEP);

                    //开启组播重用
                    CCommParameter.gGrpFullDuplex.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);

                    // Set the Time-to-Live (TTL) to 128
                    CCommParameter.gGrpFullDuplex.Ttl = (Int16)128;

                    // 当屏蔽掉，在指定端口 通过UdpClient组播
                    CCommParameter.gGrpFullDuplex.MulticastLoopback = false;

                    CCommParameter.gGrpFullDuplex.JoinMulticastGroup(CCommParameter.netPar.grpIPAdr, IPAddress.Parse(CCommParameter.netPar.netCard.adapterInformation[CCommParameter.netPar.chooseAdatpter].ip));
                }
                catch
                {
                    //****lmessage 提示的功能****//
                    MessageBox.Show(this.TryFindResource("port_error_p1") as string + this.TryFindResource("port_gerror_p")
                                    + " ' " + CCommParameter.netPar.grpPort.ToString() + " ' " + this.TryFindResource("port_error_p2"),
                                    this.TryFindResource("operation_errp") as string,
                                    MessageBoxButton.OK, MessageBoxImage.Hand);//加载组播端口失败
                }

                // An existing unicast socket is closed first so that the new bind to the same port
                // does not collide with it.
                if (CCommParameter.udpRx != null)
                {
                    CCommParameter.udpRx.Close();
                    CCommParameter.udpRx = null;
                }

                try
                {
                    //加载新参数
                    CCommParameter.udpRx = new UdpClient(AddressFamily.InterNetwork);
                    CCommParameter.localUdpEP = new IPEndPoint(IPAddress.Parse(CCommParameter.netPar.netCard.adapterInformation[CCommParameter.netPar.chooseAdatpter].ip), CCommParameter.netPar.udpPort);
                    CCommParameter.udpRx.Client.Bind(CCommParameter.localUdpEP);


                }
                catch
                {
                    //****lmessage 提示的功能****//
                    MessageBox.Show(this.TryFindResource("port_error_p1") as string + " ' " + CCommParameter.netPar.udpPort.ToString() + " ' " + this.TryFindResource("port_uerror_p") + this.TryFindResource("port_error_p2"),
                            BaseStrClassHlper.mhead.mBoxInformationMsgName,
                            MessageBoxButton.OK, MessageBoxImage.Hand);//加载单播端口失败
                }
                // Fresh, unsignalled acknowledgement events and an empty transmit list are created
                // on every start, so nothing signalled or queued before a restart is carried over.
                CCommParameter.gUdpAckEvent = new AutoResetEvent(false);
                CCommParameter.gUdpFirmwareAckEvent = new AutoResetEvent(false);
                CCommParameter.gUdpMdfIdAndIpAckEvent = new AutoResetEvent(false);
                CCommParameter.gSynAckEvent = new AutoResetEvent(false);
                CCommParameter.gGrpTxBufList = new List<Byte[]>();
                //*****receive process****//
                //异步服务器组播
                if (null == GrpReceiveProcessHandler)
                    GrpReceiveProcessHandler += new DelegateGrpRxHandler(GroupRxDataProcess);

                // The null checks keep a restart from attaching a second copy of a handler, which
                // would process each datagram twice.
                if (null == UdpReceiveProcessHandler)
                    UdpReceiveProcessHandler += new DelegateUdpRxHandler(UdpRxDataProcess);



                // Each run flag is set before its thread starts so the poll loop does not end at
                // once. The threads are foreground threads, so they keep the process alive until
                // StopSystemServer ends them.
                grpthreadNetTaskRxRuningFlag = true;
                grpthreadNetTaskRx = new Thread(new ThreadStart(delegate() { GrpReListenThread(); }));
                grpthreadNetTaskRx.Start();
                udpthreadNetTaskRxRuningFlag = true;
                udpthreadNetTaskRx = new Thread(new ThreadStart(delegate() { UdpReListenThread(); }));
                udpthreadNetTaskRx.Start();
                // Restores the running or stopped state saved by startupServer, including the
                // toolbar buttons.
                startupServer((CommFunction.autoCtl.serverSt > 0) ? true : false);

            }
        }

        /// <summary>
        /// Listener thread and run flag for the multicast socket; StopSystemServer clears the flag
        /// and then aborts the thread.
        /// </summary>
        Thread grpthreadNetTaskRx;
        bool grpthreadNetTaskRxRuningFlag = false;

        /// <summary>
        /// Listener thread and run flag for the unicast socket; this loop closes the socket itself
        /// when the flag turns false.
        /// </summary>
        Thread udpthreadNetTaskRx;
        bool udpthreadNetTaskRxRuningFlag = false;
        //================Listen Function=================//
        void GrpReListenThread()
        {
            // The loop polls Available instead of blocking in Receive. When no data is waiting,
            // Sleep(0) only yields the time slice, so the loop keeps checking continuously.
            // Receive overwrites receivepoint with the sender's address. Exceptions, including
            // those from the handlers, are logged and the loop keeps running until its flag is
            // cleared.
            IPEndPoint receivepoint = new IPEndPoint(CCommParameter.grpEP.Address, CCommParameter.grpEP.Port);
            while (grpthreadNetTaskRxRuningFlag)
            {
                try
                {
                    if (CCommParameter.gGrpFullDuplex.Available > 0)
                    {
                        Byte[] Recvdata = new Byte[CCommParameter.gGrpFullDuplex.Available];
                        Recvdata = CCommParameter.gGrpFullDuplex.Receive(ref receivepoint);
                        if (GrpReceiveProcessHandler != null)
                        {
                            GrpReceiveProcessHandler(Recvdata);
                        }
                    }
                    else
                    {
                        Thread.Sleep(0);
                    }
                }
                catch (Exception ex)
                {
                    CreateLogFiles errorLog = new CreateLogFiles();
                    errorLog.ErrorLog(AppDomain.CurrentDomain.BaseDirectory, ex.ToString() + " " + ex.StackTrace + "  " + ex.Source);
                }
            }
        }

        //================Listen Function=================//
        void UdpReListenThread()
        {
            // Polls every 2 ms when nothing is waiting. Receive writes the sender's endpoint into
            // the shared CCommParameter.localUdpEP. Handler exceptions are logged, but an
            // exception from the socket itself is not caught inside the loop.
            while (udpthreadNetTaskRxRuningFlag)
            {
                if (CCommParameter.udpRx.Available > 0)
                {
                    Byte[] Recvdata = new Byte[CCommParameter.udpRx.Available];
                    Recvdata = CCommParameter.udpRx.Receive(ref CCommParameter.localUdpEP);
                    if (UdpReceiveProcessHandler != null)
                    {
                        try
                        {
                            UdpReceiveProcessHandler(Recvdata);
                        }
                        catch (Exception ex)
                        {
                            CreateLogFiles errorLog = new CreateLogFiles();
                            errorLog.ErrorLog(AppDomain.CurrentDomain.BaseDirectory, ex.ToString() + " " + ex.StackTrace + "  " + ex.Source);
                        }
                    }
                }
                else
                {
                    Thread.Sleep(2);
                }
            }
            // On a normal end of the loop the unicast socket is closed and cleared here, since
            // StopSystemServer closes only the multicast socket.
            if (CCommParameter.udpRx != null)
            {
                CCommParameter.udpRx.Close();
                CCommParameter.udpRx = null;

            }
        }

        /// <summary>
        /// The run flags are cleared and the thread sleeps 10 ms so the loops can see the flags.
        /// Each thread is then aborted and joined. Finally the multicast socket is closed and all
        /// receive events are set to null, so StartupSystemServer can attach them again.
        /// </summary>
        private void StopSystemServer()
        {
            grpthreadNetTaskRxRuningFlag = false;
            udpthreadNetTaskRxRuningFlag = false;
            //解除该终端上线检测方式，返回至组播
            CCommParameter.gSystemServerIsRun = false;
            Thread.Sleep(10);
            if (grpthreadNetTaskRx != null)
            {
                grpthreadNetTaskRx.Abort();
                grpthreadNetTaskRx.Join();
                grpthreadNetTaskRx = null;
            }
            if (udpthreadNetTaskRx != null)
            {
                udpthreadNetTaskRx.Abort();
                udpthreadNetTaskRx.Join();
                udpthreadNetTaskRx = null;
            }
            // Close releases the group membership, also of a socket whose bind or join failed.
            if (CCommParameter.gGrpFullDuplex != null)
            {
                //对MSE的组播进行释放
                CCommParameter.gGrpFullDuplex.Close();
                CCommParameter.gGrpFullDuplex = null;
            }
            if (GrpReceiveProcessHandler != null)
            {
                GrpReceiveProcessHandler -= new DelegateGrpRxHandler(GroupRxDataProcess);
                GrpReceiveProcessHandler = null;
            }
            if (UdpReceiveProcessHandler != null)
            {
                UdpReceiveProcessHandler -= new DelegateUdpRxHandler(UdpRxDataProcess);
                UdpReceiveProcessHandler = null;
            }
            if (ServerReceiveProcessHandler != null)
            {
                ServerReceiveProcessHandler -= new DelegateGrpServerRxHandler(serverDataProcess);
                ServerReceiveProcessHandler = null;
            }
        }


        /// <summary>
        /// Sets the logical server state only: it toggles the start and stop toolbar buttons, sets
        /// gSystemServerIsRun and saves serverSt (1 or 0) as item 21 of the system config. Sockets
        /// and listener threads stay as they are.
        /// </summary>
        void startupServer(bool startup)
        {

            toolbar_server.IsEnabled = !startup;
            toolbar_serverstop.IsEnabled = startup;
            CCommParameter.gSystemServerIsRun = startup;
            CommFunction.autoCtl.serverSt = (startup ? 1 : 0);
            XmlOperation.MdfSystemAutoCfgInfo(CommFunction.autoCtl, 21, CommFunction.autoCtl.serverSt.ToString());
        }
        private void toolbar_server_Click(object sender, RoutedEventArgs e)
        {
            startupServer(true);
        }
        private void toolbar_serverstop_Click(object sender, RoutedEventArgs e)
        {
            // The server is stopped only after the user confirms.
            if (MessageBox.Show(this.TryFindResource("toolbar_stopserverp") as string, this.TryFindResource("pangel_TIPS") as string,
                                        MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                startupServer(false);
            }

        }

        /****Public DelegateRx and Multicast Rx Process****/
        void GroupRxDataProcess(Byte[] rbuf)
        {
            // Packet rules: at least 7 bytes, bytes 0 and 1 equal to 0x5A 0xA5, type byte 2 of 1,
            // 2 or 4, and group byte 3 accepted when the user sees all terminals, when it is 0, or
            // when it equals serverGrpNumber. Byte 6 then selects the handler. For example, 5A A5
            // 01 00 xx xx 02 calls TerminalUpdateEqtState with the whole buffer. The call runs on
            // the listener thread.
            if ((rbuf == null) || (rbuf.Length < 7))
            {
                return;
            }
            if ((rbuf[0] == 0x5A) &&
                    (rbuf[1] == 0xA5) &&
                    ((rbuf[2] == 1) || (rbuf[2] == 4) || (rbuf[2] == 2)))
            {
                //单个组群发送
                if ((CLogonInfo.curUsers[CLogonInfo.CurUserIndex].AllTerminal == true) || (rbuf[3] == 0) || (rbuf[3] == CCommParameter.serverGrpNumber))
                {
                    if (rbuf[6] < SysServerGroupDataPro.Count)
                    {
                        SysServerGroupDataPro[rbuf[6]](rbuf);
                    }
                }
            }
        }
        void UdpRxDataProcess(Byte[] rbuf)
        {
            // Same header and group rules as the multicast path, but type 2 is not accepted and
            // byte 6 indexes the five-entry unicast table. For example, byte 6 equal to 3 calls
            // FirmwareUpgradeAck.
            if ((rbuf == null) || (rbuf.Length < 7))
            {
                return;
            }
            if ((rbuf[0] == 0x5A) &&
                    (rbuf[1] == 0xA5) &&
                    ((rbuf[2] == 1) || (rbuf[2] == 4)))
            {
                //单个组群发送
                if ((CLogonInfo.curUsers[CLogonInfo.CurUserIndex].AllTerminal == true) || (rbuf[3] == 0) || (rbuf[3] == CCommParameter.serverGrpNumber))
                {
                    if (rbuf[6] < SysServerUdpDataPro.Count)
                    {
                        SysServerUdpDataPro[rbuf[6]](rbuf);
                    }
                }
            }
        }
        void serverDataProcess(Byte[] rbuf)
        {
            // Accepts buffers of at least 3 bytes that start with 39, 114; byte 2 selects the
            // handler from the twelve-entry table, and anything out of range is ignored.
            if ((rbuf == null) || (rbuf.Length < 3))
            {
                return;
            }
            if ((rbuf[0] == 39) && (rbuf[1] == 114)
                    && (rbuf[2] < SysServerDataPro.Count))
            {
                SysServerDataPro[rbuf[2]](rbuf);
            }
        }
        /// <summary>
        /// Every table entry takes the complete received buffer, header included, so each handler
        /// reads its fields at their absolute offsets.
        /// </summary>
        private delegate void sysServerGroupDataPro(Byte[] dbuf);
        private delegate void sysServerUdpDataPro(Byte[] dbuf);
        private delegate void sysServerDataPro(Byte[] dbuf);

        #endregion



        #region "定时任务状态隐藏或者展示"
        private void toolbar_timinginfoctl_Click(object sender, RoutedEventArgs e)
        {
            if (viewTerminalPage != null)
            {
                // The label text is chosen after the toggle, from the new display state.
                viewTerminalPage.ShowOrHidleTaskInfo();
                if ((int)viewTerminalPage.terminalHightDisaplaySt == 0)
                {
                    lbTaskInfoCtl.Content = this.FindResource("timing_taskinfohidle") as string;
                }
                else
                {
                    lbTaskInfoCtl.Content = this.FindResource("timing_taskinfodisplay") as string;
                }
            }
        }
        #endregion
        #region 显示相关指定的资源

        /// <summary>
        /// Moves the highlight: the new item's header gets the gradient and the previous one gets
        /// brushBak back. For example, going from the state item to the timing item colours the
        /// timing header and resets the state header. Selecting the current item again changes
        /// nothing.
        /// </summary>
        private void ActiveEpSpecifyItem(eExpanderItems item)
        {
            if (lastSelPos == (int)item)
            {
                return;
            }
            epItem[(int)item].HeaderBackground = leftNepBrushSel;
            epItem[lastSelPos].HeaderBackground = brushBak;
            lastSelPos = (int)item;
        }
        /// <summary>
        /// The task-info and refresh toolbar buttons apply to the terminal page, so they are
        /// enabled here and disabled by the other sections.
        /// </summary>
        private void epStItemCtl_GotFocus(object sender, RoutedEventArgs e)
        {
            ActiveEpSpecifyItem(eExpanderItems.EP_STATE_CTL);
            toolbar_timinginfoctl.IsEnabled = true;
            toolbar_refresh.IsEnabled = true;
            if (fram.Content != viewTerminalPage)
            {
                ActiveTerminalView();
            }
        }
        private void epTimingItemCtl_GotFocus(object sender, RoutedEventArgs e)
        {
            toolbar_timinginfoctl.IsEnabled = false;
            toolbar_refresh.IsEnabled = false;
            ActiveEpSpecifyItem(eExpanderItems.EP_TIMING);
            TimingViewDetAndActive();
        }

        /// <summary>
        /// Needs LevelServerCfg. The server config page is shown and cfgSelViewIndex is set to 0,
        /// so the config section reopens on this page.
        /// </summary>
        private void btnServerCfgCtl_Click(object sender, RoutedEventArgs e)
        {
            if (CLogonInfo.curUsers[CLogonInfo.CurUserIndex].LevelServerCfg == 0)
            {
                MessageBox.Show(this.TryFindResource("panel_userlowlevelp") as string, this.TryFindResource("panel_logdlgprompt") as string, MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            if (fram.Content != viewServerCfgpage)
            {
                fram.Content = viewServerCfgpage;
                cfgSelViewIndex = 0;
                return;    //显示系统功能
            }
            else
            {
                if (cfgSelViewIndex > 0)
                {
                    cfgSelViewIndex = 0;
                    fram.Content = viewServerCfgpage;//显示系统功能;
                }
            }
        }

        /// <summary>
        /// Needs LevelMdfTerminalCfg. Only the config expander is left open, its header is
        /// highlighted, and the terminal config page is shown with cfgSelViewIndex set to 1.
        /// </summary>
        private void btnTerminalCfgCtl_Click(object sender, RoutedEventArgs e)
        {
            if (CLogonInfo.curUsers[CLogonInfo.CurUserIndex].LevelMdfTerminalCfg == 0)
            {
                MessageBox.Show(this.TryFindResource("panel_userlowlevelp") as string, this.TryFindResource("panel_logdlgprompt") as string, MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            epStItemCtl.IsExpanded = false;
            epTimingItemCtl.IsExpanded = false;
            epSysCfgItemCtl.IsExpanded = true;
            epOtherItemCtl.IsExpanded = false;

            ActiveEpSpecifyItem(eExpanderItems.EP_CFG);
            if (fram.Content != viewTerminalCfgPage)
            {
                fram.Content = viewTerminalCfgPage;
                cfgSelViewIndex = 1;
                return;
            }
            else
            {
                if (cfgSelViewIndex == 0)
                {
                    //主体配置部分
                    cfgSelViewIndex = 1;
                    fram.Content = viewTerminalCfgPage;
                }
            }
        }
        /// <summary>
        /// The permission checked depends on which config page was used last: index 1 checks the
        /// terminal config level and any other index checks the server config level. If neither
        /// config page is showing, the server page is shown unless the index is 1.
        /// </summary>
        private void epSysCfgItemCtl_GotFocus(object sender, RoutedEventArgs e)
        {
            if (((cfgSelViewIndex == 1) ? CLogonInfo.curUsers[CLogonInfo.CurUserIndex].LevelMdfTerminalCfg : CLogonInfo.curUsers[CLogonInfo.CurUserIndex].LevelServerCfg) == 0)
            {
                MessageBox.Show(this.TryFindResource("panel_userlowlevelp") as string, this.TryFindResource("panel_logdlgprompt") as string, MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            ActiveEpSpecifyItem(eExpanderItems.EP_CFG);
            if (fram.Content != viewServerCfgpage && fram.Content != viewTerminalCfgPage)
            {
                if ((cfgSelViewIndex == 0) || (cfgSelViewIndex > 1))
                {
                    fram.Content = viewServerCfgpage;//显示系统功能
                    cfgSelViewIndex = 0;
                }
                else
                {
                    fram.Content = viewTerminalCfgPage;
                }
            }
            toolbar_timinginfoctl.IsEnabled = false;
            toolbar_refresh.IsEnabled = false;
        }
        private void MenuToFactory_Click(object sender, RoutedEventArgs e) //终端恢复默认参数
        {
            // The factory-reset window works on the shared terminal list.
            Factory wnd = new Factory();
            wnd.InitWnd(viewTerminalPage.terminalStList);
            wnd.ShowDialog();
        }
        /// <summary>
        /// Needs LevelEditLog. The other page is brought into the frame, and when DetCurUI(1)
        /// reports true it is switched to that view with SetCurUI(1); for any item whose enum value
        /// is not 0 the click ends there. Otherwise the chosen log action runs, and viewing and
        /// refreshing are logged when logging is enabled.
        /// </summary>
        private void btnLogEditProcess(eLogEditItems item)
        {
            if (CLogonInfo.curUsers[CLogonInfo.CurUserIndex].LevelEditLog == 0)
            {
                MessageBox.Show(this.TryFindResource("panel_userlowlevelp") as string, this.TryFindResource("panel_logdlgprompt") as string, MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            if (fram.Content != viewOtherPage)
            {
                fram.Content = viewOtherPage;
            }
            if (viewOtherPage.DetCurUI(1) == true)
            {
                viewOtherPage.SetCurUI(1);
                if ((int)item != 0)
                {
                    return;
                }
            }
            switch (item)
            {
                case eLogEditItems.LOG_ITEM:
                    {
                        if (CCommParameter.enableRecLogFlag == true)
                        {
                            //writelog
                            CCommParameter.LogInstance.WriteLog("[ " + CLogonInfo.curUsers[CLogonInfo.CurUserIndex].UserName + " ] " + (this.TryFindResource("panel_logSeeMsg") as string));
                        }
                        break;
                    }
                case eLogEditItems.LOG_REFRESH_ITEM:
                    {
                        viewOtherPage.RefreshLog();
                        if (CCommParameter.enableRecLogFlag == true)
                        {
                            //writelog
                            CCommParameter.LogInstance.WriteLog("[ " + CLogonInfo.curUsers[CLogonInfo.CurUserIndex].UserName + " ] " + (this.TryFindResource("panel_logRefresh") as string));
                        }
                        break;
                    }
                case eLogEditItems.LOG_EXPORT_ITEM:
                    {
                        viewOtherPage.ExportLog();
                        break;
                    }
                case eLogEditItems.LOG_DELETE_ITEM:
                    {
                        viewOtherPage.DelSpecifyLogFlies();
                        break;
                    }
                case eLogEditItems.LOG_EMPTY_ITEM:
                    {
                        viewOtherPage.EmptyLogFiles();
                        break;
                    }
            }
        }
        private void btnLogCtl_Click(object sender, RoutedEventArgs e)
        {
            btnLogEditProcess(eLogEditItems.LOG_ITEM);
        }

        private void btnLogFlashCtl_Click(object sender, RoutedEventArgs e)
        {
            btnLogEditProcess(eLogEditItems.LOG_REFRESH_ITEM);
        }
        private void btnLogDelCtl_Click(object sender, RoutedEventArgs e)
        {
            btnLogEditProcess(eLogEditItems.LOG_DELETE_ITEM);
        }
        private void btnLogEmptyCtl_Click(object sender, RoutedEventArgs e)
        {
            btnLogEditProcess(eLogEditItems.LOG_EMPTY_ITEM);
        }
        private void btnLogExportCtl_Click(object sender, RoutedEventArgs e)
        {
            btnLogEditProcess(eLogEditItems.LOG_EXPORT_ITEM);
        }
        /// <summary>
        /// Needs LevelUser. A refused attempt is written to the log even when enableRecLogFlag is
        /// off. The view switching follows the same pattern as the log actions, with view 0 on the
        /// other page.
        /// </summary>
        private void btnUserEditProcess(eEditUser item)
        {
            if (CLogonInfo.curUsers[CLogonInfo.CurUserIndex].LevelUser == 0)
            {
                //writelog
                CCommParameter.LogInstance.WriteLog("[ " + CLogonInfo.curUsers[CLogonInfo.CurUserIndex].UserName + " ] " + (this.TryFindResource("panel_usertryusermanagMsg") as string));

                MessageBox.Show(this.TryFindResource("panel_userlowlevelp") as string, this.TryFindResource("panel_logdlgprompt") as string, MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            if (fram.Content != viewOtherPage)
            {
                fram.Content = viewOtherPage;
            }
            if (viewOtherPage.DetCurUI(0) == true)
            {
                viewOtherPage.SetCurUI(0);
                if ((int)item != 0)
                {
                    return;
                }
            }
            switch (item)
            {
                case eEditUser.USER_ITEM:
                    {
                        if (CCommParameter.enableRecLogFlag == true)
                        {
                            //writelog
                            CCommParameter.LogInstance.WriteLog("[ " + CLogonInfo.curUsers[CLogonInfo.CurUserIndex].UserName + " ] " + (this.TryFindResource("panel_userintousermanagwnd") as string));
                        }
                        break;
                    }
                case eEditUser.USER_MDF_ITEM:
                    {
                        viewOtherPage.EditCurSelUser();
                        break;
                    }
                case eEditUser.USER_ADD_ITEM:
                    {
                        viewOtherPage.AddorSubbUser(true);
                        break;
                    }
                case eEditUser.USER_DEL_ITEM:
                    {
                        viewOtherPage.AddorSubbUser(false);
                        break;
                    }
            }

        }

        private void btnUserManagementCtl_Click(object sender, RoutedEventArgs e)
        {
            btnUserEditProcess(eEditUser.USER_ITEM);

        }
        private void btnEditUser_Click(object sender, RoutedEventArgs e)
        {
            btnUserEditProcess(eEditUser.USER_MDF_ITEM);
        }
        private void btnAddUser_Click(object sender, RoutedEventArgs e)
        {
            btnUserEditProcess(eEditUser.USER_ADD_ITEM);
        }
        private void btnDelUser_Click(object sender, RoutedEventArgs e)
        {
            btnUserEditProcess(eEditUser.USER_DEL_ITEM);
        }

        /// <summary>
        /// The other section is open to users with LevelUser; when DetCurUI reports true for both
        /// views, the page is set to view 0.
        /// </summary>
        private void epOtherItemCtl_GotFocus(object sender, RoutedEventArgs e)
        {
            if (CLogonInfo.curUsers[CLogonInfo.CurUserIndex].LevelUser == 0)
            {
                MessageBox.Show(this.TryFindResource("panel_userlowlevelp") as string, this.TryFindResource("panel_logdlgprompt") as string, MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            ActiveEpSpecifyItem(eExpanderItems.EP_OTHER);
            if (fram.Content != viewOtherPage)
            {
                fram.Content = viewOtherPage;
            }
            if (viewOtherPage.DetCurUI(0) == true && viewOtherPage.DetCurUI(1) == true)
            {
                viewOtherPage.SetCurUI(0);
            }
            toolbar_timinginfoctl.IsEnabled = false;
            toolbar_refresh.IsEnabled = false;
        }
        #endregion

        /// <summary>
        /// Opening one expander collapses the other three, so only one navigation group is open at
        /// a time; the other three handlers do the same for their own item.
        /// </summary>
        private void epStItemCtl_Expanded(object sender, RoutedEventArgs e)
        {
            epTimingItemCtl.IsExpanded = false;
            epSysCfgItemCtl.IsExpanded = false;
            epOtherItemCtl.IsExpanded = false;
        }

        private void epTimingItemCtl_Expanded(object sender, RoutedEventArgs e)
        {
            epStItemCtl.IsExpanded = false;
            epSysCfgItemCtl.IsExpanded = false;
            epOtherItemCtl.IsExpanded = false;
        }

        private void epSysCfgItemCtl_Expanded(object sender, RoutedEventArgs e)
        {
            epStItemCtl.IsExpanded = false;
            epTimingItemCtl.IsExpanded = false;
            epOtherItemCtl.IsExpanded = false;
        }

        private void epOtherItemCtl_Expanded(object sender, RoutedEventArgs e)
        {
            epStItemCtl.IsExpanded = false;
            epTimingItemCtl.IsExpanded = false;
            epSysCfgItemCtl.IsExpanded = false;
        }
        #region 终端状态界面
        /// <summary>
        /// The highlight is compared by reference with the selection gradient, so only a header
        /// that currently carries that exact brush counts as active.
        /// </summary>
        private void ExpanderActiveDet(eExpanderItems items)
        {
            if (epItem[(int)items].HeaderBackground != leftNepBrushSel)
            {
                ActiveEpSpecifyItem(items);
            }
        }
        /// <summary>
        /// Highlights the state section and shows the terminal page before running the requested
        /// operation on it.
        /// </summary>
        private void TermainlStCtlPageOperation(eTerminalOperationType optype)
        {
            ExpanderActiveDet(eExpanderItems.EP_STATE_CTL);
            if (viewTerminalPage != null && fram.Content != viewTerminalPage) fram.Content = viewTerminalPage;
            switch (optype)
            {
                case eTerminalOperationType.CREATE_PLAYER_TASK:
                    viewTerminalPage.CreateNetTask();
                    break;
                case eTerminalOperationType.REMOVE_PLAYER_TASK:
                    viewTerminalPage.DelNetTask(viewTerminalPage.netTaskList.Count);
                    break;
                case eTerminalOperationType.CREATE_GROUP:
                    viewTerminalPage.CreateSystemGroup();
                    break;
                case eTerminalOperationType.REMOVE_GROUP:
                    viewTerminalPage.DelSystemGroup();
                    break;
                case eTerminalOperationType.TERMINAL_VOL_CONTROL:
                    viewTerminalPage.TermimalVolCtl();
                    break;
                case eTerminalOperationType.DEL_ALL_GROUP:
                    viewTerminalPage.DelAllGroup();
                    break;
                case eTerminalOperationType.DEL_ALL_PLAYER_TASK:
                    viewTerminalPage.DelAllPlayTask();
                    break;
            }
        }
        private void btnTerminalVolCtl_Click(object sender, RoutedEventArgs e)
        {
            TermainlStCtlPageOperation(eTerminalOperationType.TERMINAL_VOL_CONTROL);
        }
        private void btnCreateNetTaskCtl_Click(object sender, RoutedEventArgs e)  //增添寻呼任务
        {
            TermainlStCtlPageOperation(eTerminalOperationType.CREATE_PLAYER_TASK);
        }
        /// <summary>
        /// The first click only switches to the terminal page. Once it is showing, the newest
        /// network task, the last in the list, is removed after the LevelCreatePlayer check, with
        /// its task name logged. An empty list only shows a warning.
        /// </summary>
        private void btnDelNetTaskCtl_Click(object sender, RoutedEventArgs e)
        {
            ExpanderActiveDet(eExpanderItems.EP_STATE_CTL);
            if (viewTerminalPage != null)
            {
                if (fram.Content != viewTerminalPage)
                {
                    fram.Content = viewTerminalPage;
                }
                else
                {
                    if (viewTerminalPage.netTaskList.Count > 0)
                    {
                        if (CLogonInfo.curUsers[CLogonInfo.CurUserIndex].LevelCreatePlayer == 0)
                        {
                            MessageBox.Show(this.TryFindResource("panel_userlowlevelp") as string, this.TryFindResource("panel_logdlgprompt") as string, MessageBoxButton.OK, MessageBoxImage.Warning);
                            return;
                        }
                        if (CCommParameter.enableRecLogFlag == true)
                        {
                            //writelog
                            string netpalyLog = "[ " + CLogonInfo.curUsers[CLogonInfo.CurUserIndex].UserName + " ] " + (this.TryFindResource("panel_rmplaytask") as string) + " [ " + (this.TryFindResource("panel_netplaylogname") as string) +
                                                    " = " + viewTerminalPage.netTaskList[viewTerminalPage.netTaskList.Count - 1].comParam.attirbule.taskName + " ]";
                            CCommParameter.LogInstance.WriteLog(netpalyLog);
                        }
                        // A function key's player is handed on itself, so a saved paging task with
                        // the same id is left alone.
                        NetPlayer lastPlayer = viewTerminalPage.netTaskList[viewTerminalPage.netTaskList.Count - 1];
                        viewTerminalPage.DelNetTask(lastPlayer.comParam.attirbule.taskID, lastPlayer.fkPlayParameter != null ? lastPlayer : null);
                        return;
                    }
                    MessageBox.Show(this.TryFindResource("panel_delallplaytaskp") as string, this.TryFindResource("pangel_TIPS") as string, MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
        }
        private void btnDelAllNetTaskCtl_Click(object sender, RoutedEventArgs e)
        {
            TermainlStCtlPageOperation(eTerminalOperationType.DEL_ALL_PLAYER_TASK);
        }
        private void btnCreateGrpCtl_Click(object sender, RoutedEventArgs e)
        {
            TermainlStCtlPageOperation(eTerminalOperationType.CREATE_GROUP);
        }
        private void btnDelGrpCtl_Click(object sender, RoutedEventArgs e)
        {
            TermainlStCtlPageOperation(eTerminalOperationType.REMOVE_GROUP);
        }
        private void btnDelAllGrpCtl_Click(object sender, RoutedEventArgs e)
        {
            TermainlStCtlPageOperation(eTerminalOperationType.DEL_ALL_GROUP);
        }

        #endregion
        #region 定时任务操作 -- 解决重复路由问题
        /// <summary>
        /// Needs LevelEditTimingProgram. When the timing page is not yet showing, the click only
        /// brings it into the frame, and the operation runs on the next click.
        /// </summary>
        private void TimgingProgramCtl(eOperationType otype)
        {
            if (CLogonInfo.curUsers[CLogonInfo.CurUserIndex].LevelEditTimingProgram == 0)
            {
                MessageBox.Show(this.TryFindResource("panel_userlowlevelp") as string, this.TryFindResource("panel_logdlgprompt") as string, MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            if (fram.Content != viewTimingPage)
            {
                fram.Content = viewTimingPage;
                return;
            }
            switch (otype)
            {
                case eOperationType.CREATE_TASK:
                    viewTimingPage.AddTimingTask();
                    break;
                case eOperationType.ADD_PROGRAM:
                    if (viewTimingPage.AddTimingProgram() == true)
                    {
                        viewTimingPage.AddTimingProgram();
                    }
                    break;
                case eOperationType.REMOVE_TASK_OR_PROGRAM:
                    viewTimingPage.SubbTimingTask();
                    break;
                case eOperationType.RUNNING_TIMING:
                    viewTimingPage.ActiveTimging();
                    break;
                case eOperationType.STOP_TIMING:
                    viewTimingPage.StopTimingTask();
                    break;
                case eOperationType.REMOVE_ALL_TIMGING:
                    viewTimingPage.RemoveAllTimingTask();
                    break;
                case eOperationType.IMPORT_TIMING_TASK:
                    viewTimingPage.ImportTimingProgramFromExcel();
                    break;
                case eOperationType.EXPORT_TIMING_TASK:
                    viewTimingPage.ExportTimingProgramToExcel();
                    break;
            }
        }
        /// <summary>
        /// Public, with the same permission check as the toolbar actions; ReloadingNetCardParamter
        /// uses it before changing the adapter.
        /// </summary>
        public void StopCurTimingTask()
        {
            if (CLogonInfo.curUsers[CLogonInfo.CurUserIndex].LevelEditTimingProgram == 0)
            {
                MessageBox.Show(this.TryFindResource("panel_userlowlevelp") as string, this.TryFindResource("panel_logdlgprompt") as string, MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            viewTimingPage.StopTimingTask();
        }

        private void btnAddTaskCtl_Click(object sender, RoutedEventArgs e)
        {
            TimgingProgramCtl(eOperationType.CREATE_TASK);
        }

        private void btnAddProgramCtl_Click(object sender, RoutedEventArgs e)
        {
            TimgingProgramCtl(eOperationType.ADD_PROGRAM);
        }

        private void btnSubbProgramCtl_Click(object sender, RoutedEventArgs e)
        {
            TimgingProgramCtl(eOperationType.REMOVE_TASK_OR_PROGRAM);
        }

        private void btnRunTaskCtl_Click(object sender, RoutedEventArgs e)
        {
            TimgingProgramCtl(eOperationType.RUNNING_TIMING);
        }

        private void btnStopTaskCtl_Click(object sender, RoutedEventArgs e)
        {
            TimgingProgramCtl(eOperationType.STOP_TIMING);
        }

        private void btnImportTaskCtl_Click(object sender, RoutedEventArgs e)
        {
            TimgingProgramCtl(eOperationType.IMPORT_TIMING_TASK);
        }

        private void btnExportTaskCtl_Click(object sender, RoutedEventArgs e)
        {
            TimgingProgramCtl(eOperationType.EXPORT_TIMING_TASK);
        }
        private void btnEmptyTaskCtl_Click(object sender, RoutedEventArgs e)
        {
            TimgingProgramCtl(eOperationType.REMOVE_ALL_TIMGING);
        }

        #endregion

        #region 刷新终端的状态
        private void toolbar_refresh_Click(object sender, RoutedEventArgs e)
        {
            // The refresh is logged before it is started when logging is enabled.
            if (viewTerminalPage != null)
            {
                if (CCommParameter.enableRecLogFlag == true)
                {
                    //writelog
                    CCommParameter.LogInstance.WriteLog("[ " + CLogonInfo.curUsers[CLogonInfo.CurUserIndex].UserName + " ] " + (this.TryFindResource("log_mrsterminal") as string) + ".");
                }
                viewTerminalPage.RefrechTerminalState();
            }
        }

        #endregion

        #region 帮助文档
        /// <summary>
        /// Holds the help viewer process while it is open, and the Exited handler clears it. As
        /// long as it is set, a second click shows the already-open notice instead of starting
        /// another viewer.
        /// </summary>
        Process helpDoc = null;
        private void toolbar_help_Click(object sender, RoutedEventArgs e)
        {
            #region "帮助文档 捕抓"
            bool openFlag = false;
            if (helpDoc == null)
            {
                try
                {
                    // The help folder is created even when the manual file turns out not to exist.
                    if (!Directory.Exists(XmlOperation.helpFolder))
                    {
                        Directory.CreateDirectory(XmlOperation.helpFolder);
                    }
                    helpDoc = new Process();
                    if (File.Exists(SelmeTro.Properties.Settings.Default.streManual))
                    {
                        helpDoc.StartInfo.FileName = SelmeTro.Properties.Settings.Default.streManual;
                        openFlag = true;
                    }
                    //判断是否存在该文档文件
                    if (openFlag == true)
                    {
                        // EnableRaisingEvents must be true for Exited to fire; the event is raised
                        // on a thread-pool thread, where the handler only clears the reference.
                        helpDoc.EnableRaisingEvents = true;
                        helpDoc.Exited += new EventHandler(helpDoc_Exited);
                        helpDoc.Start();
                    }
                }
                catch
                {
                    //不处理 MessageBox显示出错
                }
                if (openFlag == false)
                {
                    MessageBox.Show(this.TryFindResource("help_docflostp") as string,
                            this.TryFindResource("panel_logdlgprompt") as string,
                            MessageBoxButton.OK, MessageBoxImage.Warning);
                    // A process object that was created but never started is dropped, so the next
                    // click tries again.
                    if (helpDoc != null)
                    {
                        helpDoc = null;
                    }
                }
            }
            else
            {
                MessageBox.Show(this.TryFindResource("help_docropenp") as string,
                            this.TryFindResource("panel_logdlgprompt") as string,
                            MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            #endregion

        }
        void helpDoc_Exited(object sender, EventArgs e)
        {
            helpDoc = null;
        }
        #endregion
        #region 更改任务栏,添加托盘及相关事件

        /// <summary>
        /// Minimising hides the window, which also removes it from the taskbar so it stays
        /// reachable only from the tray. The tray menu check marks follow: item 0 is restore and
        /// item 1 is minimise.
        /// </summary>
        void SysTray_StateChanged(System.Object sender, System.EventArgs e)
        {
            if (WindowState == System.Windows.WindowState.Minimized)
            {
                this.Visibility = Visibility.Hidden;
                notifyIcon.ContextMenu.MenuItems[0].Checked = false;
                notifyIcon.ContextMenu.MenuItems[1].Checked = true;
            }

        }

        /// <summary>
        /// A hidden window is brought back maximised and activated, and the check marks are swapped
        /// back.
        /// </summary>
        void normal_Click(System.Object sender, System.EventArgs e)
        {
            if (this.Visibility == Visibility.Hidden)
            {
                this.Visibility = Visibility.Visible;
                WindowState = System.Windows.WindowState.Maximized;
                Activate();
                notifyIcon.ContextMenu.MenuItems[0].Checked = true;
                notifyIcon.ContextMenu.MenuItems[1].Checked = false;
            }
        }

        void minStatus_Click(System.Object sender, System.EventArgs e)
        {

            // Acts only on a maximised window; setting Minimized also raises StateChanged, so
            // SysTray_StateChanged sets the check marks too.
            if (WindowState == System.Windows.WindowState.Maximized)
            {
                this.Visibility = Visibility.Hidden;
                WindowState = System.Windows.WindowState.Minimized;
                notifyIcon.ContextMenu.MenuItems[0].Checked = false;
            }
        }

        void exit_Click(System.Object sender, System.EventArgs e)
        {
            // Goes through MainWind_Closing, so the exit question and cleanup apply as for the
            // menu.
            this.Close();
        }
        #region "鼠标点击在托盘上"
        void notifyIcon_MouseClick(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            // Only a left click restores; the right button opens the context menu instead.
            if (e.Button == Forms.MouseButtons.Left)
            {
                if (this.Visibility == Visibility.Hidden)
                {
                    this.Visibility = Visibility.Visible;
                    WindowState = System.Windows.WindowState.Maximized;

                    notifyIcon.ContextMenu.MenuItems[0].Checked = true;
                    notifyIcon.ContextMenu.MenuItems[1].Checked = false;
                    Activate();//激活窗体
                }
            }
        }
        #endregion

        #endregion

        #region "初始化右下角托盘菜单，以及其相关事件"
        /// <summary>
        /// Any existing icon is disposed first. The icon path is StartupPath joined by plain string
        /// concatenation to a settings value, so that value must begin with a path separator. The
        /// three menu items are created in a fixed order: restore (0), minimise (1) and exit (2).
        /// The other tray handlers refer to them by these positions, so the order must not change.
        /// </summary>
        void InitialTray()
        {
            if (notifyIcon != null)
            {
                notifyIcon.Dispose();
                notifyIcon = null;
            }
            notifyIcon = new Forms.NotifyIcon();
            notifyIcon.BalloonTipText = this.TryFindResource("startup_righticon") as string;
            notifyIcon.Text = this.TryFindResource("tblock_sys_descp") as string;
            notifyIcon.Icon = new System.Drawing.Icon(System.Windows.Forms.Application.StartupPath + SelmeTro.Properties.Settings.Default.strTrayIcon);
            notifyIcon.Visible = false;

            //窗体状态改变时候触发
            notifyIcon.MouseClick += new System.Windows.Forms.MouseEventHandler(notifyIcon_MouseClick);

            notifyIcon.ShowBalloonTip(1000);
            Forms.MenuItem normal = new Forms.MenuItem(this.TryFindResource("win_restor_down") as string);
            normal.Click += new EventHandler(normal_Click);
            Forms.MenuItem minStatus = new Forms.MenuItem(this.TryFindResource("win_minstatus") as string);

            minStatus.Click += new EventHandler(minStatus_Click);
            Forms.MenuItem exit = new Forms.MenuItem(this.TryFindResource("menu_file_exit") as string);
            exit.Click += new EventHandler(exit_Click);
            Forms.MenuItem[] childen = new Forms.MenuItem[] { normal, minStatus, exit };

            notifyIcon.ContextMenu = new Forms.ContextMenu(childen);
            //监听窗体大小改变事件
            StateChanged += new EventHandler(SysTray_StateChanged);

            notifyIcon.ContextMenu.MenuItems[0].Checked = true;
            notifyIcon.Visible = true;
        }
        #endregion
        /// <summary>
        /// Created by InitialTray and disposed in ExitThreadClear; the tray handlers expect it to
        /// be non-null while the window is alive.
        /// </summary>
        Forms.NotifyIcon notifyIcon = null;
    }
}
