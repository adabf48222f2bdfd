/*
 * Code-behind for a WPF page that edits and runs timing tasks. Each task holds an ordered list of
 * programs, and each program has start and stop times, a sound source, volume, priority, output
 * terminals and play files. Tasks live in timingTask and are mirrored in the tree view, where each
 * program is a child node at the same index as in its task's TimingTask list. Every edit updates
 * the model, then the tree, then the store through XmlOperation. The shared treeSelItem cursor,
 * refreshed from the tree by LookforSelTaskOrProgram, tells the handlers which task and program to
 * act on. At most one task is active: StartupTask marks it and hands its programs to
 * timingProcess, and ProExeStatusRetun writes the run status reported back onto the matching
 * program.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.IO;
using System.Collections.ObjectModel;
using SelmeTro.Terminal;
using System.Net;
using SelmeTro.UserProgramTiming;
using System.Windows.Threading;
using System.Windows.Media.TextFormatting;
using SelmeTro.TermianlEqtInfo;
using SelmeTro;
using System.Threading;
using System.Security.Cryptography;

namespace SelmeTro
{
    /// <summary>
    /// TimingView.xaml 的交互逻辑TimingTaskInfo
    /// </summary>
    public partial class TimingView : Page
    {
        /// <summary>
        /// Each task in this collection owns a TreeNode whose child items must stay in the same
        /// order as its TimingTask list. Removal, selection, drag reordering and the store writes
        /// all address a program by the same index in both.
        /// </summary>
        public ObservableCollection<CUserTimingTask> timingTask;
        /// <summary>
        /// Seconds added to a new program's start time to get its default stop time. For example, a
        /// start of 10:15:00 gives a stop of 10:15:05.
        /// </summary>
        private readonly int autoTimeAddinc = 5;
        /// <summary>
        /// Selection cursor shared by almost every handler: pPos is the task index, subPos the
        /// program index, and pFlag or subFlag says which kind of tree row is selected.
        /// LookforSelTaskOrProgram refreshes it from the tree, but many edit handlers read it as
        /// last stored, so it has to match the row the panel shows before an edit is written.
        /// </summary>
        private CSelParentOrSubNode treeSelItem;
        /// <summary>
        /// Index of the active task, or -1 when none is active. RemoveTimingTask shifts it down
        /// when an earlier task is removed, so it keeps naming the same task.
        /// </summary>
        private int curExeTimingTask = -1;
        /// <summary>
        /// Mirrors whether the start and stop filter boxes are visible. It is set only by
        /// FilterControlDisplaCtl and lets the filter handler skip redundant show or hide calls.
        /// </summary>
        private bool timeContextFilterDisplayFlag = false;
        /// <summary>
        /// Tells GetNewTime which box the time dialog was opened for: 1 is the program start, 2 the
        /// program stop, 3 the filter start and 4 the filter stop. It is set just before each
        /// dialog is shown.
        /// </summary>
        private int whoCallTime = 0;
        /// <summary>
        /// Tree node of the task last made active. ActiveTimgingTaskCtl restores its normal header
        /// through this field when the task is stopped, and the stop and status checks treat a null
        /// value as no task running.
        /// </summary>
        private TreeViewItem oldTreeItem = null;
        public IPAddress localIP;
        /// <summary>
        /// Run-status error messages, indexed in ProExeStatusRetun by the numeric value of the
        /// reported status.
        /// </summary>
        private List<string> errorPrompt;
        /// <summary>
        /// Set by the program list's selection handler just before it selects the matching tree
        /// node. The tree's SelectedItemChanged handler then skips that one event instead of
        /// clearing the list selection and refreshing twice.
        /// </summary>
        private bool timingListChangedEventFlag = false;
        /// <summary>
        /// True only between a left press on the song list and the next mouse move, release or
        /// leave. A drag can start only on that first move.
        /// </summary>
        private bool timeBtnPushFlag = false;
        /// <summary>
        /// Runs the active task's programs and reports each program's state back through
        /// ProExeStatusRetun.
        /// </summary>
        public ProgramProcess timingProcess;
        /// <summary>
        /// Row index under the cursor during a move drag over the song list, or -1 when there is no
        /// row. Drop reads it as the target position.
        /// </summary>
        private int timeItemUnderDragCursor = -1;
        /// <summary>
        /// Raised when the user asks to add output terminals. Nothing happens when no handler is
        /// attached.
        /// </summary>
        public event EventHandler GetSystTerminalHandlerMsg;
        /// <summary>
        /// Display names of the capture devices. GetCapsInAndOutDev replaces this with a new
        /// collection, so any combo box still bound to the old one must be rebound.
        /// </summary>
        public ObservableCollection<string> audioEqtDevInDsc;
        /// <summary>
        /// Display names of the render devices, rebuilt the same way as the capture list.
        /// </summary>
        public ObservableCollection<string> audioEqtDevOutDsc;
        public delegate void TimgRunErrorInfo(CTimingProgramExeSt st);
        /// <summary>
        /// Receives each matched run-status report, but only while
        /// CommFunction.autoCtl.ShowTimingExeInfo is above zero.
        /// </summary>
        public event TimgRunErrorInfo timingProgramErrorInfoHandlerMsg;
        /// <summary>
        /// Whether the attribute panel is visible. AttribuleWidthControl keeps it in step so the
        /// selection handlers only toggle the panel when its state must change.
        /// </summary>
        private bool showFlag=false;
        /// <summary>
        /// Designed heights of edit-grid rows 3 and 4, captured once at start-up.
        /// AttribuleHightControl later applies them to rows 4 and 5.
        /// </summary>
        GridLength[] tpHight;

        private void timingviewLoaded()
        {
            // Registered with handledEventsToo set to true so the press still reaches this page
            // after the list's own items have handled it. The drag start in
            // lviewProgramSourceCtl_MouseMove depends on the flag this handler sets.
            lviewProgramSourceCtl.AddHandler(Page.MouseLeftButtonDownEvent, new MouseButtonEventHandler(lviewProgramSourceCtl_MouseLeftButtonDown), true);
        }

        public TimingView(IPAddress ipadr)
        {
            InitializeComponent();
            
            localIP = ipadr;

            // InitTimingAttribule reads localIP when it creates timingProcess and hands it the
            // active task, so the address must be stored before this call.
            InitTimingAttribule();

            
            // The right-button handlers are also added with handledEventsToo, so the context menu
            // items are re-enabled or disabled on every right press even when the controls handle
            // the press themselves.
            lstViewTaskProgramInfoList.AddHandler(Page.MouseRightButtonDownEvent, new MouseButtonEventHandler(lstViewEqtInfoList_MouseRightButtonDown), true);
            tvTTListCtl.AddHandler(Page.MouseRightButtonDownEvent, new MouseButtonEventHandler(tvTTListCtl_MouseRightButtonDown), true);
            timingviewLoaded();
           
        }

        #region attribuleContext
        private void AttribuleWidthControl(bool show)
        {
            // Hidden rather than collapsed, so the panel keeps its space in the layout while it is
            // not shown.
            gridAttributeCtl.Visibility = show == true ? Visibility.Visible : Visibility.Hidden;
            showFlag = show;
        }

        private void AttribuleHightControl(bool terminal, bool audiodev)
        {
            // A device source disables the file list, gives row 4 its stored height and collapses
            // row 5. Any other source collapses row 4 and gives row 5 its height.
            if (audiodev)
            {
                
                lviewProgramSourceCtl.IsEnabled = false;
                grodAttrobiteEditCtl.RowDefinitions[4].Height = tpHight[0];
                grodAttrobiteEditCtl.RowDefinitions[5].Height = new GridLength(0, GridUnitType.Pixel);
            }
            else
            {
                
                lviewProgramSourceCtl.IsEnabled = true;
                grodAttrobiteEditCtl.RowDefinitions[4].Height = new GridLength(0, GridUnitType.Pixel);
                grodAttrobiteEditCtl.RowDefinitions[5].Height = tpHight[1];
            }
        }

        private void GetCapsInAndOutDev()
        {
            if (audioEqtDevInDsc != null)
            {
                audioEqtDevInDsc = null;
            }

            audioEqtDevInDsc = new ObservableCollection<string>();
            Media.CAudioCapRec.getInputDevice();
            string adevTemp;
            // Device names not ending in ')' get "  ..." appended, and those ending in ')' are
            // kept as they are. For example, "Line In" becomes "Line In  ..." and "Microphone
            // (USB)" stays unchanged.
            foreach (var item in Media.CAudioCapRec.CapDevices)
            {
                char []temp=item.FriendlyName.ToCharArray();
                if (temp[temp.Length - 1] != ')')
                {
                    adevTemp = item.FriendlyName + "  ...";
                }
                else
                {
                    adevTemp = item.FriendlyName;
                }
                audioEqtDevInDsc.Add(adevTemp);
            }

            if (audioEqtDevOutDsc != null)
            {
                audioEqtDevOutDsc = null;
            }
            audioEqtDevOutDsc = new ObservableCollection<string>();
            Media.CAudioCapRec.getOutputDevice();
            // Render devices follow the same naming rule as the capture list above.
            foreach (var item in Media.CAudioCapRec.RenderDevices)
            {
                char[] temp = item.FriendlyName.ToCharArray();
                if (temp[temp.Length - 1] != ')')
                {
                    adevTemp = item.FriendlyName + "  ...";
                }
                else
                {
                    adevTemp = item.FriendlyName;
                }
                audioEqtDevOutDsc.Add(adevTemp);
            }
        }

        private void InitTimingAttribule()
        {
            int taskctn, i;
            // The task collection and the cursor are created first because SetProgramList and the
            // load loop below both read them.
            timingTask = new ObservableCollection<CUserTimingTask>();

            treeSelItem = new CSelParentOrSubNode();
            // Device lists are built before any program is shown, since UpdateUI binds and clamps
            // against them.
            GetCapsInAndOutDev();

            tpHight = new GridLength[2];
            // Captured before AttribuleHightControl below sets row 4 to zero; read after that
            // call, row 4's designed height would be lost.
            tpHight[0] = grodAttrobiteEditCtl.RowDefinitions[3].Height;
            tpHight[1] = grodAttrobiteEditCtl.RowDefinitions[4].Height;

            AttribuleWidthControl(false);
            AttribuleHightControl(false,false);
            // No tasks are loaded yet, so index 0 is past the end, and this only clears the
            // program list and both counters.
            SetProgramList(0);
            FilterControlDisplaCtl(false);
            whoCallTime = 0;


            // A count of -1 from XmlOperation means no task data was read, and the tree stays
            // empty.
            taskctn = XmlOperation.GetTimingTaskCtn();
            if (taskctn != -1)
            {
                // Empty task objects are created first so GetTimingTaskContext can fill them in
                // place through the reference.
                for (i = 0; i < taskctn; i++)
                {
                    CUserTimingTask newctn = new CUserTimingTask();
                    timingTask.Add(newctn);
                }
                XmlOperation.GetTimingTaskContext(ref timingTask);
                string strTotal = this.TryFindResource("timingtaske_programnonp") as string+" ' " + taskctn.ToString()+this.TryFindResource("timingtaske_programnonp1")+",";
                for (i = 0; i < taskctn; i++)
                {
                    // The loading text is pushed at Send priority through the page's dispatcher
                    // while each task is built, so the progress display names the task being
                    // loaded.
                    this.Dispatcher.Invoke(DispatcherPriority.Send, (ThreadStart)(() =>
                    {
                        if (CommFunction.stwd != null)
                        {
                            CommFunction.stwd.ShowLoadingInfo(strTotal+this.TryFindResource("timingtaske_programnonp") as string+" ' " + (i + 1).ToString() + " ' ...");
                        }
                    }));
                    // Each task gets its tree node here. Its programs are appended below in list
                    // order, so tree item j always belongs to program j.
                    TreeViewItem newTreeItem = CommFunction.GetTreeView(timingTask[i].TaskName, Properties.Settings.Default.strDfTIconPath, PSubActiveEnum.TITLE_ITEMS, eDisplayImageSize.IMAGE_SIZE_32);
                    timingTask[i].TreeNode = newTreeItem;
                    tvTTListCtl.Items.Add(timingTask[i].TreeNode);

                    for (int j = 0; j < timingTask[i].TimingTask.Count; j++)
                    {
                        timingTask[i].TreeNode.Items.Add(CommFunction.GetTreeView(timingTask[i].TimingTask[j].ProgramName, Properties.Settings.Default.strDfSTIconPath, PSubActiveEnum.SUB_TITLE_ITEM, eDisplayImageSize.IMAGE_SIZE_32));
                        // Reads each play file's shell details and adds the file durations to the
                        // program's TotalPlayTime.
                        ParseAudioFile(timingTask[i].TimingTask[j], 0, false);
                        // Start time in seconds since midnight. For example, "08:30:15" gives
                        // 8*3600 + 30*60 + 15 = 30615, and TimeMdfProcess sorts programs by this
                        // value. Text not in three parts leaves the stored value unchanged.
                        string[] temp = timingTask[i].TimingTask[j].StrStartupTime.Split(':');
                        if (temp.Count() == 3)
                        {
                            timingTask[i].TimingTask[j].StartupTime = (int.Parse(temp[0]) * 3600 + int.Parse(temp[1]) * 60 + int.Parse(temp[2]));
                        }
                    }

                    // The node is selected first because ActiveTimgingTaskCtl with TITLE_ACTIVE
                    // restyles the tree's selected item. If several tasks are stored as active,
                    // the last one becomes curExeTimingTask.
                    if (timingTask[i].TaskStatus > 0)
                    {
                        timingTask[i].TreeNode.IsSelected = true;
                        oldTreeItem = ActiveTimgingTaskCtl(i, PSubActiveEnum.TITLE_ACTIVE);
                        curExeTimingTask = i;
                    }
                }
            }

            errorPrompt = new List<string>();
            // Takes the first three entries of XmlOperation.strMsg; ProExeStatusRetun indexes into
            // this list.
            for (i = 0; i < 3; i++)
            {
                errorPrompt.Add(XmlOperation.strMsg[i]);
            }

            // Created after the tasks are loaded so an active task's programs can be handed over
            // straight away.
            timingProcess = new ProgramProcess(localIP);
            timingProcess.exeStatusHandlerMsg += new ProgramProcess.ProgramExeStHandlerCallBackMsg(ProExeStatusRetun);

            // Scheduling resumes at load only for a task stored as active.
            if (curExeTimingTask != -1)
            {
                timingProcess.UpdateTimgingProgram(timingTask[curExeTimingTask].TimingTask, localIP);
            }

           
        }

        public void ExtendCtl()
        {
            if (timingTask.Count == 0)
            {
                return;
            }

            // If any task node is collapsed, all nodes are expanded; only when every node is
            // already expanded are they all collapsed. For example, three tasks with one collapsed
            // give taskCtn 1, so extendFlag is false and every node is set expanded.
            int taskCtn = 0;
            bool extendFlag = true;
            foreach (CUserTimingTask item in timingTask)
            {
                if (item.TreeNode.IsExpanded == false)
                {
                    taskCtn++;
                }
            }

            if (taskCtn > 0)
            {
                extendFlag = false;
            }

            taskCtn = 0;
            foreach (CUserTimingTask item in timingTask)
            {
                timingTask[taskCtn].TreeNode.IsExpanded = !extendFlag;
                taskCtn++;
            }
        }

        private void pmenuExtendCtl_Click(object sender, RoutedEventArgs e)
        {
            ExtendCtl();
        }

        public void AddTimingTask()
        {
            CUserTimingTask newTask = new CUserTimingTask();
            // The candidate id starts at count + 1. Each clash raises it and restarts the scan at
            // index 0 (i = -1, then i++), so the final id differs from every existing one. For
            // example, with ids 1 and 3 the candidate 3 clashes and 4 is used.
            newTask.TaskId = timingTask.Count + 1;
            for (int i = 0; i < timingTask.Count; i++)
            {
                if (timingTask[i].TaskId == newTask.TaskId)
                {                 
                    newTask.TaskId++;
                    i = -1;
                }
            }
            // The default name is the localized task prefix followed by the chosen id.
            newTask.TaskName = this.TryFindResource("panel_task") as string + newTask.TaskId.ToString();
            newTask.TreeNode = CommFunction.GetTreeView(newTask.TaskName, Properties.Settings.Default.strDfTIconPath, PSubActiveEnum.TITLE_ITEMS, eDisplayImageSize.IMAGE_SIZE_32);

            timingTask.Add(newTask);
            tvTTListCtl.Items.Add(newTask.TreeNode);

            // Selecting the node raises the tree's SelectedItemChanged, which refreshes
            // treeSelItem, the panel and the program list.
            newTask.TreeNode.IsSelected = true;

            // The store is written after the model and the tree, and the new task is keyed there
            // by name and id.
            XmlOperation.AddTimingTask(newTask.TaskName, newTask.TaskId);
            // A log entry naming the signed-in user is written only when log recording is on.
            if (CCommParameter.enableRecLogFlag)
            {
                string log = "[ " + CLogonInfo.curUsers[CLogonInfo.CurUserIndex].UserName + " ] " + this.TryFindResource("panel_timingAddTaskMsg") as string;
                CCommParameter.LogInstance.WriteLog(log);
            }
        }

        private void pmentAddTTskCtl_Click(object sender, RoutedEventArgs e)
        {
            AddTimingTask();
        }

        private bool LookforSelTaskOrProgram(ref CSelParentOrSubNode paramiter)
        {
            // Returns false only when there are no tasks; otherwise it always returns true. When
            // no row is selected, the scan runs off the end and leaves pPos equal to the task
            // count with both flags false, so callers compare pPos with the count for that case.
            if (timingTask == null || timingTask.Count == 0)
            {
                return false;
            }

            paramiter.pPos = 0;
            paramiter.pFlag = false;
            paramiter.subPos = 0;
            paramiter.subFlag = false;

            // Each task's program rows are checked before the task row itself. A selected program
            // gives pPos = task index and subPos = row index within that task.
            foreach (var item in timingTask)
            {
                paramiter.subPos = 0;
                foreach (TreeViewItem subItem in item.TreeNode.Items)
                {
                    if (subItem.IsSelected == true)
                    {
                        paramiter.subFlag = true;
                        break;
                    }
                    paramiter.subPos++;
                }

                if (paramiter.subFlag == true)
                {
                    break;
                }

                if (item.TreeNode.IsSelected == true)
                {
                    paramiter.pFlag = true;
                    // A selected task row leaves subPos at 0, so code that reads the program at
                    // subPos while a task row is selected gets that task's first program.
                    paramiter.subPos = 0;
                    break;
                }
                paramiter.pPos++;
            }
            return true;
        }

        private void AutoAddTimingProgramTime(ref string srct,int addinc)
        {
            // Expects "HH:mm:ss" text. Each part that does not parse as an integer falls back to
            // 8.
            string[] topt=srct.Split(':');
            int hour, min, second;
            if (!int.TryParse(topt[0], out hour))
            {
                hour = 8;
            }

            if (!int.TryParse(topt[1], out min))
            {
                min = 8;
            }

            if (!int.TryParse(topt[2], out second))
            {
                second = 8;
            }

            // At most one carry is made per unit. Seconds wrap with % 60 and add one minute,
            // minutes past 59 become 0 and add one hour, and hours past 23 become 0. For example,
            // "23:59:58" plus 5 gives 63 seconds, which become 3 with minute 60 → 0 and hour 24 →
            // 0, so the result is "00:00:03".
            second = second + addinc;
            if (second > 59)
            {
                second = second % 60;
                min++;
                if (min > 59)
                {
                    min = 0;
                    hour++;
                    if (hour > 23)
                    {
                        hour = 0;
                    }
                }
            }
            

            // Single digits get a leading zero so the result keeps the "HH:mm:ss" form that the
            // rest of the page splits on ':'.
            string hourstr="", minstr="", secondstr="";
            if (hour < 10)
            {
                hourstr = "0";
            }
            if (min < 10)
            {
                minstr = "0";
            }
            if (second < 10)
            {
                secondstr = "0";
            }

            srct = hourstr + hour.ToString() + ":" + minstr + min.ToString() + ":" + secondstr + second.ToString();
        }

        private int AutoAddGrpPort(int Port,int index)
        {
            // The Port argument is only used for a task's first program. Later programs get the
            // last program's group port plus 4, for example 25000, 25004, 25008, and a result
            // beyond 65535 becomes 1001.
            int portctn=timingTask[index].TimingTask.Count;
            if (portctn == 0)
            {
                return Port;
            }
            else
            {
                Port = timingTask[index].TimingTask[portctn - 1].GrpPort + 4;
                if (Port > 65535)
                {
                    Port = 1001;
                }
            }
            return Port;
        }

        private uint ConvertIpToUint(string IPAddr)
        {
            IPAddress ipadr = null;
            IPAddress.TryParse(IPAddr, out ipadr);
            byte[] dstAdr = ipadr.GetAddressBytes();
            return (uint)((dstAdr[0] << 24) + (dstAdr[1] << 16) + (dstAdr[2] << 8) + dstAdr[3]);
        }

        private IPAddress AutoAddGrpIp(string ip, int index)
        {
            uint a;
            
            // Steps from the given address for a task's first program; otherwise it steps from the
            // group address of the task's last program.
            int grpipctn=timingTask[index].TimingTask.Count;
            if (grpipctn == 0)
            {
                a = ConvertIpToUint(ip);
            }
            else
            {
                a = ConvertIpToUint(timingTask[index].TimingTask[grpipctn - 1].GrpIP.ToString());
            }

            do
            {
                a++;
            } while (a <= 0xDFFFFFFF || a >= 0xF0000000);

            // Bytes are unpacked most significant first. The second byte also has
            // CommFunction.autoCtl.sWorkMode added before truncation to a byte.
            byte[] tipadr = new byte[4]{ 0,0,0,(byte)a};
            tipadr[2] = (byte)(a >> 8);
            tipadr[1] = (byte)((a >> 16) + CommFunction.autoCtl.sWorkMode);
            tipadr[0] = (byte)(a >> 24);
         

            return new IPAddress(tipadr);
        }

        private void SetDefaultProgramPrarameter(ref CUserTimingContext upr,int tindex,int ctn)
        {
            // The start time is the current time in invariant "HH:mm:ss" form, and the stop time
            // is that plus autoTimeAddinc seconds.
            upr.StrStartupTime = System.DateTime.Now.ToString("HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
            string sotptime = upr.StrStartupTime;
            AutoAddTimingProgramTime(ref sotptime, autoTimeAddinc);
            upr.StrStopTime = sotptime;

            // Uses the same seconds-since-midnight conversion as loading, so a new program sorts
            // correctly by start time.
            string[] stemp = upr.StrStartupTime.Split(':');
            if (stemp.Count() == 3)
            {
                upr.StartupTime = (int.Parse(stemp[0]) * 3600 + int.Parse(stemp[1]) * 60 + int.Parse(stemp[2]));
            }
            upr.SIndex = 0;
            upr.FilePosition = 0;
            IPAddress tempIp;
            // Each address and port falls back to a fixed literal when its setting does not parse.
            if (!IPAddress.TryParse(Properties.Settings.Default.strTDTIp, out tempIp))
            {
                tempIp = IPAddress.Parse("192.168.8.88");
            }
            upr.TIpAdr = tempIp;
            int sndPort;
            if (!int.TryParse(Properties.Settings.Default.strTDTp, out sndPort))
            {
                sndPort = 8888;
            }
            upr.TPort = sndPort;
            upr.SourceDevDscIndex = 0;
            // Index-coded defaults: execution mode 2, no weekdays selected and play mode 0, with
            // source 0 (the file list) set just above.
            upr.ExeMode = 2;
            upr.WeekSel = 0;
            upr.PlayMode = 0;
            if(!IPAddress.TryParse(Properties.Settings.Default.strNRtpIPAdr, out tempIp))
            {
                tempIp=IPAddress.Parse("227.0.7.27");
            }
            upr.GrpIP = tempIp; 
            if (!int.TryParse(Properties.Settings.Default.strTTGPort, out sndPort))
            {
                sndPort = 25000;
            }
            // The base group port is shifted by the server group number times UserRtpPortAdd, then
            // AutoAddGrpPort moves past the task's last program.
            sndPort += CCommParameter.serverGrpNumber * CCommParameter.UserRtpPortAdd;
            upr.GrpPort = AutoAddGrpPort(sndPort,tindex);                  
            upr.AudioPri = CommFunction.timing_startup_pri;
            upr.Vol = 80;
            // A new program starts with no play files and no output terminals.
            upr.PlaySongList.Clear();
            upr.OutTerminalList.Clear();
        }

        private void ParseAudioFile(CUserTimingContext upr, int startpos,bool bandingflag)
        {
            // Only entries from startpos on are read, because the durations found are added to
            // upr.TotalPlayTime. Starting at the first newly added file keeps earlier songs from
            // being counted twice.
            for (int i = startpos; i < upr.PlaySongList.Count; i++)
            {
                string name = upr.PlaySongList[i].Name;
                string details = string.Empty;
                // A Shell32 shell object reads the details columns that the shell shows for the
                // file's folder.
                Shell32.ShellClass sh = new Shell32.ShellClass();
                if (name != null)
                {
                    //get the directory to the file
                    //eg name="c:\music\play.mp3"
                    Shell32.Folder dir =
                    sh.NameSpace(System.IO.Path.GetDirectoryName(name));
                    // When the folder cannot be opened, every detail is set to "xx" and the song
                    // adds nothing to the total.
                    if (dir == null)
                    {
                        upr.PlaySongList[i].Size = "xx";
                        upr.PlaySongList[i].Type = "xx";
                        upr.PlaySongList[i].Artists = "xx";
                        upr.PlaySongList[i].Album = "xx";
                        upr.PlaySongList[i].TotalPlayTime = "xx";
                        upr.PlaySongList[i].BitRate = "xx";
                        upr.PlaySongList[i].ProtectedState = "xx";
                        continue;
                    }

                    Shell32.FolderItem f = dir.ParseName(System.IO.Path.GetFileName(name));
                     
                    for (int j = 0; j < 30; j++)  //30 properties are enough
                    {
                        //get extened properties
                        if (j == 1 || j == 2 || j == 6 || j == 14 || j == 27 || j == 28 || j == 29)
                        {
                            // Columns 1, 2, 6, 14, 27, 28 and 29 are copied into size, type,
                            // artists, album, play time, bit rate and protected state. The other
                            // columns from 0 to 29 are skipped.
                            details = dir.GetDetailsOf(f, j);
                            switch (j)
                            {
                                case 1:
                                    upr.PlaySongList[i].Size = details;
                                    break;
                                case 2:
                                    upr.PlaySongList[i].Type = details;
                                    break;
                                case 6:
                                    upr.PlaySongList[i].Artists = details;
                                    break;
                                case 14:
                                    upr.PlaySongList[i].Album = details;
                                    break;
                                case 27:
                                    upr.PlaySongList[i].TotalPlayTime = details;
                                    // A play time in three ':' parts adds its seconds to the
                                    // total; for example, "00:03:25" adds 205. Any other form adds
                                    // nothing.
                                    string[] temp = details.Split(':');
                                    if (temp.Count() == 3)
                                    {
                                        upr.TotalPlayTime += (int.Parse(temp[0]) * 3600 + int.Parse(temp[1]) * 60 + int.Parse(temp[2]));
                                    }                                 
                                    break;
                                case 28:
                                    upr.PlaySongList[i].BitRate = details;
                                    break;
                                case 29:
                                    upr.PlaySongList[i].ProtectedState = details;
                                    break;
                            }
                        }
                    }
                    
                }
                
               
            }

            // When bandingflag is set, the song list is rebound to this program's files.
            if (bandingflag)
            {
                lviewProgramSourceCtl.ItemsSource = upr.PlaySongList;
            }
           
        }

        /// <summary>
        /// Pushes one program's fields into the edit panel. The combo boxes are set without their
        /// SelectionChanged handlers, which write into the program selected in the tree, and that
        /// can be another one (a program just added or imported).
        /// </summary>
        private void UpdateUI(CUserTimingContext upr)
        {
            cboxSoundSrcCtl.SelectionChanged -= cboxSoundSrcCtl_SelectionChanged;
            cboxInDevListCtl.SelectionChanged -= cboxInDevListCtl_SelectionChanged;
            tboxPorgramExeModeCtl.SelectionChanged -= tboxPorgramExeModeCtl_SelectionChanged;
            tboxPorgramPlayModeCtl.SelectionChanged -= tboxPorgramPlayModeCtl_SelectionChanged;
            tboxPorgramNameCtl.Text = upr.ProgramName;
            tboxPorgramSTimeCtl.Text = upr.StrStartupTime;
            cboxSoundSrcCtl.SelectedIndex = upr.SIndex;
            // Source 1 binds the capture-device list; sources 0 and 2 both bind the render-device
            // list.
            if (upr.SIndex == 1)
            {
                cboxInDevListCtl.ItemsSource = audioEqtDevInDsc;
                // SourceDevDscIndex is clamped into the current device list: too high becomes the last
                // index, -1 becomes 0, and an empty list gives -1.
                if (audioEqtDevInDsc.Count > 0)
                {
                    if (upr.SourceDevDscIndex >= audioEqtDevInDsc.Count)
                    {
                        upr.SourceDevDscIndex = audioEqtDevInDsc.Count - 1;
                    }
                    else if (upr.SourceDevDscIndex == -1)
                    {
                        upr.SourceDevDscIndex = 0;
                    }
                }
                else
                {
                    upr.SourceDevDscIndex = -1;
                }

            }
            else
            {
                cboxInDevListCtl.ItemsSource = audioEqtDevOutDsc;
                if (audioEqtDevOutDsc.Count > 0)
                {
                    if (upr.SourceDevDscIndex >= audioEqtDevOutDsc.Count)
                    {
                        upr.SourceDevDscIndex = audioEqtDevOutDsc.Count - 1;
                    }
                    else if (upr.SourceDevDscIndex == -1)
                    {
                        upr.SourceDevDscIndex = 0;
                    }
                }
                else
                {
                    upr.SourceDevDscIndex = -1;
                }

            }
            // Shows the clamped device index; a value of -1 leaves no device selected.
            cboxInDevListCtl.SelectedIndex = upr.SourceDevDscIndex;
            tboxStopTimeCtl.Text = upr.StrStopTime;
            ckboxStopTimeEnalbeCtl.IsChecked = upr.StopTimeFlag==1?true:false;
            
            // The row layout follows the source: source 0 shows the file rows, and any other
            // source shows the device rows.
            if (cboxSoundSrcCtl.SelectedIndex == 0)
            {
                AttribuleHightControl(true, false);
            }
            else
            {
                AttribuleHightControl(false, true);
            }

            tboxPorgramExeModeCtl.SelectedIndex = upr.ExeMode;
            // Weekday boxes are set from WeekSel only for execution mode 3, with bit 0 for Sunday
            // through bit 6 for Saturday. For example, WeekSel 34 (bits 1 and 5) checks Monday and
            // Friday.
            if (upr.ExeMode == 3)
            {
                checboxSunDayCtl.IsChecked = ((upr.WeekSel & (1 << 0)) > 0)? true:false;
                checboxMonDayCtl.IsChecked = ((upr.WeekSel & (1 << 1)) > 0)? true : false;
                checboxTuesDayCtl.IsChecked =((upr.WeekSel & (1 << 2)) > 0)? true : false;
                checboxWedDayCtl.IsChecked = ((upr.WeekSel & (1 << 3)) > 0)? true : false;
                checboxThurDayCtl.IsChecked = ((upr.WeekSel & (1 << 4)) > 0) ? true : false;
                checboxFriDayCtl.IsChecked = ((upr.WeekSel & (1 << 5)) > 0) ? true : false;
                checboxSatDayCtl.IsChecked = ((upr.WeekSel & (1 << 6)) > 0) ? true : false; 
            }
            tboxPorgramPlayModeCtl.SelectedIndex = upr.PlayMode;
            // Handlers are attached again only after every combo box holds the new program's
            // values.
            cboxSoundSrcCtl.SelectionChanged += cboxSoundSrcCtl_SelectionChanged;
            cboxInDevListCtl.SelectionChanged += cboxInDevListCtl_SelectionChanged;
            tboxPorgramExeModeCtl.SelectionChanged += tboxPorgramExeModeCtl_SelectionChanged;
            tboxPorgramPlayModeCtl.SelectionChanged += tboxPorgramPlayModeCtl_SelectionChanged;
            tboxProgramAudioPriCtl.Text = upr.AudioPri.ToString();
            tboxProgramVolCtl.Text = upr.Vol.ToString();
            // The slider's handler writes to the store on every change, so it is detached while
            // the slider is set to the program's volume.
            sderVolueCtl.ValueChanged -= sderVolueCtl_ValueChanged;
            sderVolueCtl.Value = upr.Vol;
            sderVolueCtl.ValueChanged += sderVolueCtl_ValueChanged;
            // Only source 0 shows and binds the file list; every other source clears and disables
            // it.
            if (upr.SIndex == 0)
            {
                lviewProgramSourceCtl.ItemsSource = upr.PlaySongList;
            }
            else
            {
                lviewProgramSourceCtl.ItemsSource = null;
                lviewProgramSourceCtl.IsEnabled = false;
            }
            lviewProgramDstEqtCtl.ItemsSource = upr.OutTerminalList;
            WeekSelControl(tboxPorgramExeModeCtl.SelectedIndex == 3);

            // Total play seconds shown as hh:mm:ss; for example, 3725 gives "01:02:05".
            lbTotalPlayTime.Content=string.Format("{0:D2}:{1:D2}:{2:D2}", upr.TotalPlayTime / 3600, (upr.TotalPlayTime / 60) % 60, upr.TotalPlayTime % 60);
        }

        private void AddTimingProgram(int indextask)
        {
            string newtaskname;
            // The default name is the localized program prefix followed by the new program's
            // 1-based position in the task.
            newtaskname = this.TryFindResource("panel_tprogram") as string + (timingTask[indextask].TimingTask.Count + 1).ToString();
            // The tree item is appended at the same position the program takes in TimingTask
            // below, keeping the two lists aligned.
            timingTask[indextask].TreeNode.Items.Add(CommFunction.GetTreeView(newtaskname, Properties.Settings.Default.strDfSTIconPath, PSubActiveEnum.SUB_TITLE_ITEM, eDisplayImageSize.IMAGE_SIZE_32));

            CUserTimingContext upr = new CUserTimingContext();

            upr.ProgramName = newtaskname;
            // Defaults are filled before the program is added, because the group port is derived
            // from the task's current last program.
            SetDefaultProgramPrarameter(ref upr, indextask, timingTask[indextask].TimingTask.Count);

            timingTask[indextask].TimingTask.Add(upr);

            // The panel is filled directly from the new program; the caller then selects its tree
            // row.
            UpdateUI(upr);

            timingTask[indextask].TreeNode.IsExpanded = true;
           
            // The program is stored under the task's TaskId, not its position.
            XmlOperation.AddTimingProgram(upr, timingTask[indextask].TaskId);
            if (CCommParameter.enableRecLogFlag)
            {
                string log = "[ " + CLogonInfo.curUsers[CLogonInfo.CurUserIndex].UserName + " ] " + this.TryFindResource("panel_timingAddProgramMsg") as string;
                CCommParameter.LogInstance.WriteLog(log);
            }
        }

        public bool AddTimingProgram()
        {
            if (timingTask == null)
            {
                return false;
            }

            // With no tasks, the user is offered a new task instead. Only that path returns true;
            // adding a program returns false.
            if (timingTask.Count == 0 && MessageBox.Show(this.FindResource("panel_erraddprogramp") as string, this.FindResource("pangel_TIPS") as string, MessageBoxButton.OKCancel, MessageBoxImage.Warning) == MessageBoxResult.OK)
            {
                AddTimingTask();
                return true;
            }

            if (!LookforSelTaskOrProgram(ref treeSelItem))
            {
                return false;
            }
            // pPos equal to the count means no row is selected, so the user is told where a
            // program can be added.
            if (treeSelItem.pPos >= timingTask.Count)
            {
                MessageBox.Show(this.FindResource("panel_addprogramposerrorp") as string, this.FindResource("pangel_TIPS") as string, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return false;
            }
            // Programs cannot be added to the active task (status 1).
            if (timingTask[treeSelItem.pPos].TaskStatus == 1)
            {
                MessageBox.Show(this.FindResource("panel_ueditruntaskp") as string, this.FindResource("pangel_TIPS") as string, MessageBoxButton.OK, MessageBoxImage.Warning);
                return false;
            }

            if (treeSelItem.pPos >= timingTask.Count)
            {
                return false;
            }

            if (timingTask.Count > 0)
            {
                if (treeSelItem.subFlag == false && treeSelItem.pFlag == false)
                {
                    treeSelItem.subFlag = true;
                    treeSelItem.pPos = timingTask.Count - 1;
                }
                // The new program is the task's last item, and selecting its tree row below makes
                // the tree handler refresh the panel.
                AddTimingProgram(treeSelItem.pPos);

                (timingTask[treeSelItem.pPos].TreeNode.Items[timingTask[treeSelItem.pPos].TimingTask.Count - 1] as TreeViewItem).IsSelected = true;
            }
            else
            {
                MessageBox.Show(this.FindResource("panel_uprogramnone") as string, this.FindResource("pangel_TIPS") as string, MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
            return false;
        }

        private void pmentAddProgramCtl_Click(object sender, RoutedEventArgs e)
        {
            AddTimingProgram();
        }

        private void RemoveTimingTask(int id)
        {
            if (timingTask.Count > 0)
            {
                for (int i = 0; i < timingTask.Count; i++)
                {
                    // The task is matched by TaskId. The store entry and the log entry are written
                    // first, while the task's name and data still exist.
                    if (id == timingTask[i].TaskId)
                    {
                        XmlOperation.SubbTimingTask(id);
                        if (CCommParameter.enableRecLogFlag)
                        {
                            string log = "[ " + CLogonInfo.curUsers[CLogonInfo.CurUserIndex].UserName + " ] " + this.TryFindResource("panel_timingdelTaskMsg") as string + " < " + timingTask[i].TaskName + " >";
                            CCommParameter.LogInstance.WriteLog(log);
                        }
                        timingTask[i].TimingTask = null;
                        // The model and the tree are removed at the same index, since tasks and
                        // top-level tree items share their order.
                        timingTask.RemoveAt(i);
                        tvTTListCtl.Items.RemoveAt(i);
                        // Keeps curExeTimingTask on the same task after an earlier one is removed.
                        // For example, removing index 0 while task 2 is active makes it 1.
                        if (i < curExeTimingTask)
                        {
                            curExeTimingTask--;
                        }

                        // Selection moves to the last task, so the tree handler refreshes the
                        // panels. With no tasks left, the list and counters are cleared here.
                        if (timingTask.Count > 0)
                        {
                            timingTask[timingTask.Count - 1].TreeNode.IsSelected = true;
                        }
                        else
                        {
                            lstViewTaskProgramInfoList.ItemsSource = null;
                            lbProgramTerminalCtnCtl.Content = "0";
                            lbProgramSongCtnCtl.Content = "0";
                        }
                        break;
                    }
                }
            }

            // Hides the attribute panel once no tasks remain.
            if (timingTask.Count <= 0)
            {
                AttribuleWidthControl(false);
            }
        }

        private void SetNextSelectionItem(int taskindex)
        {
            // After a removal the selection goes, in this order, to the same task's last program,
            // the previous task's last program, or the last program of the last task that has any.
            // Each chosen task is expanded first so its row can be selected.
            if (timingTask[taskindex].TimingTask.Count > 0)
            {
                (timingTask[taskindex].TreeNode.Items[timingTask[taskindex].TimingTask.Count - 1] as TreeViewItem).IsSelected = true;
            }
            else if (timingTask.Count > 0)
            {
                if (taskindex > 0)
                {
                    int cur = taskindex - 1;
                    if (timingTask[cur].TimingTask.Count > 0)
                    {
                        TreeViewItem node = timingTask[cur].TreeNode.Items[timingTask[cur].TimingTask.Count - 1] as TreeViewItem;
                        if (timingTask[cur].TreeNode.IsExpanded == false)
                        {
                            timingTask[cur].TreeNode.IsExpanded = true;
                        }
                        node.IsSelected = true;
                        return;
                    }
                }

                for (int i = timingTask.Count - 1; i >= 0; i--)
                {
                    if (timingTask[i].TimingTask.Count > 0)
                    {
                        TreeViewItem node = timingTask[i].TreeNode.Items[timingTask[i].TimingTask.Count - 1] as TreeViewItem;
                        if (timingTask[i].TreeNode.IsExpanded == false)
                        {
                            timingTask[i].TreeNode.IsExpanded = true;
                        }
                        node.IsSelected = true;
                        break;
                    }
                }
            }
        }

        private void RemoveTimingProgram(string name, int spcifyTaskIndex)
        {
            int ctn = 0;

            if (spcifyTaskIndex >= timingTask.Count)
            {
                return;
            }

            // Removes the first program with the given name; ctn is its index in both the tree
            // items and TimingTask.
            foreach (CUserTimingContext item in timingTask[spcifyTaskIndex].TimingTask)
            {
                if (item.ProgramName == name)
                {
                    if (CCommParameter.enableRecLogFlag)
                    {
                        string log = "[ " + CLogonInfo.curUsers[CLogonInfo.CurUserIndex].UserName + " ] " + this.TryFindResource("panel_timingdelProgramMsg") as string + " < " + name + " >";
                        CCommParameter.LogInstance.WriteLog(log);
                    }
                    // The store entry is addressed by program name and task position.
                    XmlOperation.RemoveTimingProgramAttribute(name, spcifyTaskIndex);
                    timingTask[spcifyTaskIndex].TreeNode.Items.RemoveAt(ctn);
                    timingTask[spcifyTaskIndex].TimingTask.RemoveAt(ctn);

                    SetNextSelectionItem(spcifyTaskIndex);

                    // Leaves the foreach right after removing, since the enumerator of a changed
                    // collection throws on its next step.
                    break;
                }
                ctn++;
            }
        }

        private void pmentRemovProgramCtl_Click(object sender, RoutedEventArgs e)
        {
            // The cursor is refreshed from the tree first. With nothing selected, pPos equals the
            // count and nothing is removed.
            if (timingTask == null || !LookforSelTaskOrProgram(ref treeSelItem) || treeSelItem.pPos >= timingTask.Count)
            {
                return;
            }
            if (timingTask[treeSelItem.pPos].TaskStatus == 1)
            {
                MessageBox.Show(this.FindResource("panel_ueditruntaskp") as string, this.TryFindResource("pangel_TIPS") as string, MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // A selected task row removes the whole task; a program row removes only that program.
            if (treeSelItem.pFlag == true)
            {
                RemoveTimingTask(timingTask[treeSelItem.pPos].TaskId);
            }
            else if (treeSelItem.subFlag == true)
            {
                RemoveTimingProgram(timingTask[treeSelItem.pPos].TimingTask[treeSelItem.subPos].ProgramName, treeSelItem.pPos);
            }
        }

        public void SubbTimingTask()
        {
            if (timingTask.Count > 0)
            {
                // Uses the cursor as last stored, without refreshing it. When neither a task nor a
                // program is marked, the last task that is not active is removed.
                if (treeSelItem.pFlag == true || treeSelItem.subFlag == true)
                {
                    if (timingTask[treeSelItem.pPos].TaskStatus == 1)
                    {
                        MessageBox.Show(this.FindResource("panel_ueditruntaskp") as string, this.TryFindResource("pangel_TIPS") as string, MessageBoxButton.OK, MessageBoxImage.Warning);
                        return;
                    }

                    if (treeSelItem.pFlag == true)
                    {
                        RemoveTimingTask(timingTask[treeSelItem.pPos].TaskId);
                    }
                    else if (treeSelItem.subFlag == true)
                    {
                        RemoveTimingProgram(timingTask[treeSelItem.pPos].TimingTask[treeSelItem.subPos].ProgramName, treeSelItem.pPos);
                    }
                }
                else
                {
                    for (int i = timingTask.Count - 1; i >= 0; i--)
                    {
                        if (timingTask[i].TaskStatus != 1)
                        {
                            RemoveTimingTask(timingTask[i].TaskId);
                            break;
                        }
                    }
                }
            }
            else
            {
                MessageBox.Show(this.FindResource("terminal_ttp") as string, this.TryFindResource("pangel_TIPS") as String, MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        public void RemoveAllTimingTask()
        {
            if (timingTask.Count > 0)
            {
                if (MessageBox.Show(this.FindResource("panel_uprogramdelalltp") as string, this.TryFindResource("pangel_TIPS") as String, MessageBoxButton.OKCancel, MessageBoxImage.Warning) == MessageBoxResult.OK)
                {
                    int i = 0;
                    // Each removal restarts the scan at 0, because RemoveTimingTask shifts later
                    // tasks down. Tasks whose status is not 0 are kept.
                    while (i < timingTask.Count)
                    {
                        if (timingTask[i].TaskStatus == 0)
                        {
                            RemoveTimingTask(timingTask[i].TaskId);
                            i = 0;
                        }
                        else
                        {
                            i++;
                        }

                    }
                }

                if (timingTask.Count > 0)
                {
                    // After the sweep, the active task is taken to be at index 0, and its programs
                    // are shown in the list.
                    if (curExeTimingTask != -1)
                    {
                        curExeTimingTask = 0;
                        lstViewTaskProgramInfoList.ItemsSource = timingTask[curExeTimingTask].TimingTask;
                    }
                }
                else
                {
                    lstViewTaskProgramInfoList.ItemsSource = null;
                }
            }
            else
            {
                MessageBox.Show(this.TryFindResource("panel_timtasknonep") as string, this.TryFindResource("pangel_TIPS") as String, MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        private void pmentRemovAllCtl_Click(object sender, RoutedEventArgs e)
        {
            // The selected task's status is checked before anything is removed.
            if (timingTask[treeSelItem.pPos].TaskStatus == 1)
            {
                MessageBox.Show(this.FindResource("panel_ueditruntaskp") as string, "", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            RemoveAllTimingTask();
        }

        private bool FindSameName(string name, int taskpos, bool pareatflag)
        {
            // Returns true when the name is already taken: among task names when pareatflag is
            // set, otherwise among the program names of the task at taskpos.
            if (pareatflag == true)
            {
                for (int i = 0; i < timingTask.Count; i++)
                {
                    if (timingTask[i].TaskName == name)
                    {
                        return true;
                    }
                }
                return false;
            }
            else
            {
                for (int i = 0; i < timingTask[taskpos].TimingTask.Count; i++)
                {
                    if (timingTask[taskpos].TimingTask[i].ProgramName == name)
                    {
                        return true;
                    }
                }
            }

            return false;

        }

        private void GetNewTaskName(object name)
        {
            string newname = name as string;

            // An unchanged name does nothing, and a taken name is refused with a message.
            if (newname != timingTask[treeSelItem.pPos].TaskName)
            {
                if (!FindSameName(newname, 0, true))
                {
                    // The selected row's header is rebuilt as an icon plus a label, the same
                    // layout ActiveTimgingTaskCtl builds for task rows.
                    TreeViewItem node = tvTTListCtl.SelectedItem as TreeViewItem;
                    node.Header = null;

                    StackPanel sp = new StackPanel();
                    sp.Orientation = Orientation.Horizontal;

                    Image newimage = new Image();
                    newimage.Source = new BitmapImage(new Uri(Properties.Settings.Default.strDfTIconPath, UriKind.Relative));

                    Label lb = new Label();
                    lb.Content = newname;

                    sp.Children.Add(newimage);
                    sp.Children.Add(lb);

                    node.Header = sp;
                    // The store is renamed before the model, because it looks the task up by its
                    // old name.
                    XmlOperation.MdfTimingTimingTaskName(timingTask[treeSelItem.pPos].TaskName, newname);
                    timingTask[treeSelItem.pPos].TaskName = newname;
                }
                else
                {
                    MessageBox.Show(this.FindResource("terminal_tasknameerrorp") as string, this.TryFindResource("pangel_TIPS") as string, MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        private void pmentRenameCtl_Click(object sender, RoutedEventArgs e)
        {
            if (timingTask[treeSelItem.pPos].TaskStatus == 1)
            {
                MessageBox.Show(this.FindResource("panel_ueditruntaskp") as string, this.TryFindResource("pangel_TIPS") as String, MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // Only task rows can be renamed. The dialog's callback passes the new name to
            // GetNewTaskName while the dialog is open.
            if (treeSelItem.pFlag == true)
            {

                RenameObj new_term_name_obj = new RenameObj(timingTask[treeSelItem.pPos].TaskName);
                new_term_name_obj.ReNameHandlerMsg += new EventHandler(delegate(object para, EventArgs ev)
                {
                    GetNewTaskName(para);
                });
                new_term_name_obj.ShowDialog();
                new_term_name_obj.ReNameHandlerMsg -= new EventHandler(delegate(object para, EventArgs ev)
                {
                    GetNewTaskName(para);
                });
            }
        }

        private int NameValidateDetAndProcess()
        {
            // Returns 1 on success or when there is nothing to do, and -1 when nothing is selected
            // or the name is taken.
            if (timingTask == null)
            {
                return -1;
            }

            if (!LookforSelTaskOrProgram(ref treeSelItem))
            {                
                return -1;
            }

            // Only a program row takes a new name from the name box. The model, the tree header
            // and the store are all updated together.
            if (treeSelItem.subFlag == true)
            {
                if (timingTask[treeSelItem.pPos].TimingTask[treeSelItem.subPos].ProgramName != tboxPorgramNameCtl.Text)
                {
                    if (!FindSameName(tboxPorgramNameCtl.Text, treeSelItem.pPos, false))
                    {
                        timingTask[treeSelItem.pPos].TimingTask[treeSelItem.subPos].ProgramName = tboxPorgramNameCtl.Text;

                        TreeViewItem node = tvTTListCtl.SelectedItem as TreeViewItem;
                        node.Header = null;

                        StackPanel sp = new StackPanel();
                        sp.Orientation = Orientation.Horizontal;

                        Image newimage = new Image();
                        newimage.Source = new BitmapImage(new Uri(Properties.Settings.Default.strDfSTIconPath, UriKind.Relative));

                        Label lb = new Label();
                        string newname = tboxPorgramNameCtl.Text;
                        lb.Content = newname;

                        sp.Children.Add(newimage);
                        sp.Children.Add(lb);

                        node.Header = sp;
                        XmlOperation.MdfTimingProgramAttribute(XmlOperation.npTPAttirbue[0], tboxPorgramNameCtl.Text, treeSelItem.pPos, treeSelItem.subPos);
                        return 1;
                    }
                    else
                    {
                        // A taken name is refused, and the box reverts to the stored name.
                        MessageBox.Show(this.FindResource("terminal_tasknameerrorp") as string, "", MessageBoxButton.OK, MessageBoxImage.Error);
                        tboxPorgramNameCtl.Text = timingTask[treeSelItem.pPos].TimingTask[treeSelItem.subPos].ProgramName;
                        return -1;
                    }
                }
            }
            return 1;
        }

        private void tboxPorgramNameCtl_LostFocus(object sender, RoutedEventArgs e)
        {
            // On refusal, focus stays in the name box with its text selected.
            if (NameValidateDetAndProcess() == -1) 
            {
                tboxPorgramNameCtl.SelectAll();
                tboxPorgramNameCtl.Focus();
            }  
        }

        private void tboxPorgramNameCtl_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter or Tab commits the name; on success, focus moves on to the start-time box.
            if (e.Key == Key.Return || e.Key == Key.Tab)
            {
                if (NameValidateDetAndProcess() == -1)
                {

                    tboxPorgramNameCtl.SelectAll();
                    tboxPorgramNameCtl.Focus();
                }
                else
                {
                    tboxPorgramSTimeCtl.SelectAll();
                    tboxPorgramSTimeCtl.Focus();
                }
            }
        }


        private bool TimeValidaDet(string tstr, int space)
        {
            // Returns true for an invalid part: text that is not an integer, or a value above
            // space. For example, "24" is invalid with space 23, while "23" is valid.
            int ret;
            if (int.TryParse(tstr, out ret))
            {
                if (ret > space)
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

        private bool GetNewlyTimeValue(TextBox obj)
        {
            string[] str=obj.Text.Split(':');
            bool timeerrflag = false;

            // Needs exactly three ':'-separated parts, with the hour up to 23 and the minute and
            // second up to 59.
            if (str.Count() != 3)
            {
                timeerrflag = true;
            }

            // The loop stops at the first bad part.
            for (int i = 0; i < 3; i++)
            {
                if (timeerrflag == true)
                {
                    break;
                }

                if (i == 0)
                {
                    timeerrflag = TimeValidaDet(str[i],23);
                }
                else
                {
                    timeerrflag = TimeValidaDet(str[i],59);
                }
            }

            // On error the box is reset to the current time and keeps focus, and false tells
            // callers to write nothing. For example, "12:61:00" fails on the minute.
            if (timeerrflag == true)
            {
                MessageBox.Show(this.FindResource("panel_utimevalidap") as string, this.TryFindResource("pangel_TIPS") as string, MessageBoxButton.OK, MessageBoxImage.Warning);
                obj.Text = System.DateTime.Now.ToString("HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
                obj.SelectAll();
                obj.Focus();
                return false;
            }

            return true;
        }

        private void TimeMdfProcess()
        {
            // The seconds value is updated before the text compare, so the copy made below sorts
            // by the new start time.
            string[] stemp = tboxPorgramSTimeCtl.Text.Split(':');
            if (stemp.Count() == 3)
            {
                timingTask[treeSelItem.pPos].TimingTask[treeSelItem.subPos].StartupTime = (int.Parse(stemp[0]) * 3600 + int.Parse(stemp[1]) * 60 + int.Parse(stemp[2]));
            }
            if (timingTask[treeSelItem.pPos].TimingTask.Count > 0)
            {
                // A changed start time moves the program: its values are copied into a new object,
                // the old entry is removed from the list and tree, and the copy is inserted before
                // the first program starting strictly later. For example, with starts 08:00, 09:00
                // and 10:00, moving the first to 09:30 inserts it at index 1. An equal start goes
                // after existing ones.
                if (timingTask[treeSelItem.pPos].TimingTask[treeSelItem.subPos].StrStartupTime != tboxPorgramSTimeCtl.Text)
                {

                    bool setok = false;
                    timingTask[treeSelItem.pPos].TimingTask[treeSelItem.subPos].StrStartupTime = tboxPorgramSTimeCtl.Text;
                    CUserTimingContext temp = new CUserTimingContext();
                    // The copy replaces the original object in the list, and its name is kept for
                    // the new tree row.
                    timingTask[treeSelItem.pPos].TimingTask[treeSelItem.subPos].UserTimingContextCopye(temp);
                    string progarName = temp.ProgramName;

                    timingTask[treeSelItem.pPos].TimingTask.RemoveAt(treeSelItem.subPos);
                    timingTask[treeSelItem.pPos].TreeNode.Items.RemoveAt(treeSelItem.subPos);
                    int insertPos = 0;

                    for (insertPos = 0; insertPos < timingTask[treeSelItem.pPos].TimingTask.Count; insertPos++)
                    {
                        if (temp.StartupTime < timingTask[treeSelItem.pPos].TimingTask[insertPos].StartupTime)
                        {
                            timingTask[treeSelItem.pPos].TimingTask.Insert(insertPos, temp);
                            timingTask[treeSelItem.pPos].TreeNode.Items.Insert(insertPos, CommFunction.GetTreeView(progarName, Properties.Settings.Default.strDfSTIconPath, PSubActiveEnum.SUB_TITLE_ITEM, eDisplayImageSize.IMAGE_SIZE_32));
                            (timingTask[treeSelItem.pPos].TreeNode.Items[insertPos] as TreeViewItem).IsSelected = true;
                            setok = true;
                            break;
                        }
                    }

                    // With no later start, the program goes to the end of both lists.
                    if (insertPos == timingTask[treeSelItem.pPos].TimingTask.Count)
                    {
                        timingTask[treeSelItem.pPos].TimingTask.Add(temp);
                        timingTask[treeSelItem.pPos].TreeNode.Items.Add(CommFunction.GetTreeView(progarName, Properties.Settings.Default.strDfSTIconPath, PSubActiveEnum.SUB_TITLE_ITEM, eDisplayImageSize.IMAGE_SIZE_32));
                        (timingTask[treeSelItem.pPos].TreeNode.Items[insertPos] as TreeViewItem).IsSelected = true;
                        setok = true;
                    }

                    // All of the task's programs are removed from the store by name and added back
                    // in list order, so the stored order matches the new sorted order.
                    if (setok == true)
                    {
                        for (insertPos = 0; insertPos < timingTask[treeSelItem.pPos].TimingTask.Count; insertPos++)
                        {
                            XmlOperation.RemoveTimingProgramAttribute(timingTask[treeSelItem.pPos].TimingTask[insertPos].ProgramName, treeSelItem.pPos);
                        }

                        for (insertPos = 0; insertPos < timingTask[treeSelItem.pPos].TimingTask.Count; insertPos++)
                        {
                            XmlOperation.AddTimingProgram(timingTask[treeSelItem.pPos].TimingTask[insertPos], timingTask[treeSelItem.pPos].TaskId);
                        }
                        UpdateUI(timingTask[treeSelItem.pPos].TimingTask[treeSelItem.subPos]);
                    }
                }
                else
                {
                    // Unchanged text only rewrites the start-time attribute.
                    timingTask[treeSelItem.pPos].TimingTask[treeSelItem.subPos].StrStartupTime = tboxPorgramSTimeCtl.Text;
                    XmlOperation.MdfTimingProgramAttribute(XmlOperation.npTPAttirbue[1], tboxPorgramSTimeCtl.Text, treeSelItem.pPos, treeSelItem.subPos);
                }
            }
        }

        private void tboxPorgramSTimeCtl_LostFocus(object sender, RoutedEventArgs e)
        {
            if (GetNewlyTimeValue(tboxPorgramSTimeCtl) == true)
            {
                TimeMdfProcess();
            }
        }

        private void tboxPorgramSTimeCtl_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter or Tab validates and applies the start time, then moves focus to the stop-time
            // checkbox.
            if (e.Key == Key.Return || e.Key == Key.Tab)
            {
                if (GetNewlyTimeValue(tboxPorgramSTimeCtl) == true)
                {
                    TimeMdfProcess();
                    ckboxStopTimeEnalbeCtl.Focus();
                }
            }
        }

        private void btnMdfSTCtl_Click(object sender, RoutedEventArgs e)
        {
           
            // The dialog gets the stored start time and today's date, separated by a space.
            SetTimingTimeWind timgingTimegWnd = new SetTimingTimeWind(timingTask[treeSelItem.pPos].TimingTask[treeSelItem.subPos].StrStartupTime + " " + DateTime.Now.ToShortDateString().ToString(), true);

            timgingTimegWnd.timingChangedMsg += new EventHandler(delegate(object ob, EventArgs ev)
            {
                GetNewTime(ob);
            });
            // whoCallTime 1 routes the dialog's result to the start-time box.
            whoCallTime = 1;
            timgingTimegWnd.ShowDialog();
            timgingTimegWnd.timingChangedMsg -= new EventHandler(delegate(object ob, EventArgs ev)
            {
                GetNewTime(ob);
            });
            tboxPorgramSTimeCtl.SelectAll();
            tboxPorgramSTimeCtl.Focus();
        }

        private void GetNewTime(object newtimes)
        {
            // The dialog's result is "time date"; only the part before the first space is used.
            string[] stime = (newtimes as string).Split(' ');                                    
            if (whoCallTime == 1)
            {
                // A new start time goes through TimeMdfProcess so the program is re-sorted. A stop
                // time is written directly, and cases 3 and 4 only fill the filter boxes.
                tboxPorgramSTimeCtl.Text = stime[0];
                TimeMdfProcess();
            }
            else if (whoCallTime == 2)
            {
                tboxStopTimeCtl.Text = stime[0];
                timingTask[treeSelItem.pPos].TimingTask[treeSelItem.subPos].StrStopTime = stime[0];
                XmlOperation.MdfTimingProgramAttribute(XmlOperation.npTPAttirbue[2], stime[0], treeSelItem.pPos, treeSelItem.subPos);
            }
            else if (whoCallTime == 3)
            {
                tboxStartTimeCtl.Text = stime[0];
            }
            else if (whoCallTime == 4)
            {
                tboxStopTimeSelCtl.Text = stime[0];
            }
        }

        private bool DataValideDetecton()
        {
            if (timingTask == null)
            {
                return false;
            }
            // Refreshes the cursor and checks that both indexes are in range. With a task row
            // selected, subPos is 0, so the check passes whenever that task has at least one
            // program.
            if (!LookforSelTaskOrProgram(ref treeSelItem))
            {                
                return false;
            }

            if (treeSelItem.pPos >=timingTask.Count || treeSelItem.subPos >= timingTask[treeSelItem.pPos].TimingTask.Count)
            {
                return false;
            }

            return true;
        }

        private void cboxSoundSrcCtl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (DataValideDetecton() == false)
            {
                return;
            }

            // Returns early when the box only shows the stored value.
            if (timingTask[treeSelItem.pPos].TimingTask[treeSelItem.subPos].SIndex == cboxSoundSrcCtl.SelectedIndex)
            {
                return;
            }

            // The source index is stored first: 0 shows the file list, 1 binds the capture devices
            // and 2 the render devices.
            timingTask[treeSelItem.pPos].TimingTask[treeSelItem.subPos].SIndex = cboxSoundSrcCtl.SelectedIndex;
            if (cboxSoundSrcCtl.SelectedIndex == 0)
            {
                // The row layout only changes when a program row is selected.
                if (treeSelItem.subFlag == true)
                {
                    AttribuleHightControl(true, false);
                }
            }
            else if (cboxSoundSrcCtl.SelectedIndex == 1)
            {
                cboxInDevListCtl.ItemsSource = audioEqtDevInDsc;
                // Keeps the device selection in range for the newly bound list, using the same
                // rule UpdateUI applies to the stored index.
                if (audioEqtDevInDsc.Count > 0)
                {
                    if (cboxInDevListCtl.SelectedIndex >= audioEqtDevInDsc.Count)
                    {
                        cboxInDevListCtl.SelectedIndex = audioEqtDevInDsc.Count - 1;
                    }
                    else if (cboxInDevListCtl.SelectedIndex == -1)
                    {
                        cboxInDevListCtl.SelectedIndex = 0;
                    }
                }
                else
                {
                    cboxInDevListCtl.SelectedIndex = -1;
                }
                if (treeSelItem.subFlag == true)
                {
                    AttribuleHightControl(false, true);
                }
            }
            else
            {
                cboxInDevListCtl.ItemsSource = audioEqtDevOutDsc;
                if (audioEqtDevOutDsc.Count > 0)
                {
                    if (cboxInDevListCtl.SelectedIndex >= audioEqtDevOutDsc.Count)
                    {
                        cboxInDevListCtl.SelectedIndex = audioEqtDevOutDsc.Count - 1;
                    }
                    else if (cboxInDevListCtl.SelectedIndex == -1)
                    {
                        cboxInDevListCtl.SelectedIndex = 0;
                    }
                }
                else
                {
                    cboxInDevListCtl.SelectedIndex = -1;
                }

                if (treeSelItem.subFlag == true)
                {
                    AttribuleHightControl(false, true);
                }
            }

            // The file list is bound only for source 0.
            if (timingTask[treeSelItem.pPos].TimingTask[treeSelItem.subPos].SIndex > 0)
            {
                lviewProgramSourceCtl.ItemsSource = null;
            }
            else
            {
                lviewProgramSourceCtl.ItemsSource = timingTask[treeSelItem.pPos].TimingTask[treeSelItem.subPos].PlaySongList;
            }
            XmlOperation.MdfTimingProgramAttribute(XmlOperation.npTPAttirbue[3], cboxSoundSrcCtl.SelectedIndex.ToString(), treeSelItem.pPos, treeSelItem.subPos);

        }

        public void GetSpecifyTerminalCallback(ObservableCollection<CTerminalInfo> terminal)
        {
            // An empty selection of terminals changes nothing.
            if (terminal.Count <= 0)
            {
                return;
            }
            bool getterminalflag = false;

            bool setexist;

            // Terminals whose address is already in the program's output list are skipped, so
            // picking the same terminal again adds nothing.
            foreach (var item in terminal)
            {
                setexist = false;
                for (int i = 0; i < timingTask[treeSelItem.pPos].TimingTask[treeSelItem.subPos].OutTerminalList.Count; i++)
                {
                    if (timingTask[treeSelItem.pPos].TimingTask[treeSelItem.subPos].OutTerminalList[i].tIP == item.EqtIpAdr)
                    {
                        setexist = true;

                        break;
                    }
                }

                if (setexist)
                {
                    continue;
                }

                // Each new terminal is converted into the program's own terminal record before it
                // is added.
                CGrpEqtInfo newterm = new CGrpEqtInfo(item.EqtNum, item.EqtName, item.EqtIpAdr, (int)item.EqtPort, item.EqtType, item.EqtExType, item.SelZone);

                timingTask[treeSelItem.pPos].TimingTask[treeSelItem.subPos].OutTerminalList.Add(newterm);
                getterminalflag = true;
                lbProgramTerminalCtnCtl.Content = timingTask[treeSelItem.pPos].TimingTask[treeSelItem.subPos].OutTerminalList.Count.ToString();
            }

            // The whole terminal list is written once, and only when something was added,
            // addressed by TaskId and program position.
            if (getterminalflag == true)
            {                             
                XmlOperation.MdfTimingProgramAttributeTerminal(timingTask[treeSelItem.pPos].TimingTask[treeSelItem.subPos].OutTerminalList, timingTask[treeSelItem.pPos].TaskId, treeSelItem.subPos);
            }
        }

        /// <summary>
        /// After re-enumeration the combo box is bound to the new list in use, and the device
        /// selection is kept in range for it.
        /// </summary>
        private void btnReflashAudioDevCtl_Click(object sender, RoutedEventArgs e)
        {
            // The old selection is read before re-enumeration replaces the device lists.
            int devIndex = cboxInDevListCtl.SelectedIndex;
            GetCapsInAndOutDev();

            if (cboxSoundSrcCtl.SelectedIndex == 1)
            {
                cboxInDevListCtl.ItemsSource = audioEqtDevInDsc;
                // Keeps the old index in range. For example, old index 3 with two devices gives
                // Math.Min(3, 1) = 1; with no devices, Count - 1 is -1 and the else branch sets 0.
                cboxInDevListCtl.SelectedIndex = Math.Min(devIndex, audioEqtDevInDsc.Count - 1);
                if (audioEqtDevInDsc.Count > 0)
                {
                    if (cboxInDevListCtl.SelectedIndex >= audioEqtDevInDsc.Count)
                    {
                        cboxInDevListCtl.SelectedIndex = audioEqtDevInDsc.Count - 1;
                    }
                }
                else
                {
                    cboxInDevListCtl.SelectedIndex = 0;
                }
            }
            else if (cboxSoundSrcCtl.SelectedIndex == 2)
            {
                cboxInDevListCtl.ItemsSource = audioEqtDevOutDsc;
                cboxInDevListCtl.SelectedIndex = Math.Min(devIndex, audioEqtDevOutDsc.Count - 1);
                if (audioEqtDevOutDsc.Count > 0)
                {
                    if (cboxInDevListCtl.SelectedIndex >= audioEqtDevOutDsc.Count)
                    {
                        cboxInDevListCtl.SelectedIndex = audioEqtDevOutDsc.Count - 1;
                    }
                }
                else
                {
                    cboxInDevListCtl.SelectedIndex = 0;
                }
            }

        }

        private void cboxInDevListCtl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (DataValideDetecton() == false)
            {
                return;
            }
            // Nothing is saved while the list in use is empty. Otherwise only a changed index is
            // written to the model and the store.
            if (cboxSoundSrcCtl.SelectedIndex == 2 && audioEqtDevOutDsc.Count == 0)
            {
                return;
            }

            if (cboxSoundSrcCtl.SelectedIndex == 1 && audioEqtDevInDsc.Count == 0)
            {
                return;
            }

            if (cboxInDevListCtl.SelectedIndex != timingTask[treeSelItem.pPos].TimingTask[treeSelItem.subPos].SourceDevDscIndex)
            {
                timingTask[treeSelItem.pPos].TimingTask[treeSelItem.subPos].SourceDevDscIndex = cboxInDevListCtl.SelectedIndex;
                XmlOperation.MdfTimingProgramAttribute(XmlOperation.npTPAttirbue[7], cboxInDevListCtl.SelectedIndex.ToString(), treeSelItem.pPos, treeSelItem.subPos);
            }
           
        }

        private void tboxStopTimeCtl_LostFocus(object sender, RoutedEventArgs e)
        {
            // Valid text is saved to the model and the store. Invalid text is reset by
            // GetNewlyTimeValue, and nothing is written.
            if (GetNewlyTimeValue(tboxStopTimeCtl) == true)
            {
                timingTask[treeSelItem.pPos].TimingTask[treeSelItem.subPos].StrStopTime=tboxStopTimeCtl.Text;
                XmlOperation.MdfTimingProgramAttribute(XmlOperation.npTPAttirbue[2], tboxStopTimeCtl.Text, treeSelItem.pPos, treeSelItem.subPos);
            }
        }

        private void tboxStopTimeCtl_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return || e.Key == Key.Tab)
            {
                if (GetNewlyTimeValue(tboxStopTimeCtl) == true)
                {
                    timingTask[treeSelItem.pPos].TimingTask[treeSelItem.subPos].StrStopTime = tboxStopTimeCtl.Text;
                    XmlOperation.MdfTimingProgramAttribute(XmlOperation.npTPAttirbue[2], tboxStopTimeCtl.Text, treeSelItem.pPos, treeSelItem.subPos);
                }
            }
        }

        private void btnMdfStopTCtl_Click(object sender, RoutedEventArgs e)
        {
            SetTimingTimeWind timgingTimegWnd = new SetTimingTimeWind(timingTask[treeSelItem.pPos].TimingTask[treeSelItem.subPos].StrStopTime + " " + DateTime.Now.ToShortDateString().ToString(), true);

            timgingTimegWnd.timingChangedMsg += new EventHandler(delegate(object ob, EventArgs ev)
            {
                GetNewTime(ob);
            });
            // whoCallTime 2 routes the dialog's result to the stop-time box, the model and the
            // store.
            whoCallTime = 2;
            timgingTimegWnd.ShowDialog();
            timgingTimegWnd.timingChangedMsg -= new EventHandler(delegate(object ob, EventArgs ev)
            {
                GetNewTime(ob);
            });
            tboxStopTimeCtl.SelectAll();
            tboxStopTimeCtl.Focus();
        }

        private void WeekSelControl(bool show)
        {
            checboxMonDayCtl.Visibility = show == true ? Visibility.Visible : Visibility.Hidden;
            checboxTuesDayCtl.Visibility = show == true ? Visibility.Visible : Visibility.Hidden;
            checboxWedDayCtl.Visibility = show == true ? Visibility.Visible : Visibility.Hidden;
            checboxThurDayCtl.Visibility = show == true ? Visibility.Visible : Visibility.Hidden;
            checboxFriDayCtl.Visibility = show == true ? Visibility.Visible : Visibility.Hidden;
            checboxSatDayCtl.Visibility = show == true ? Visibility.Visible : Visibility.Hidden;
            checboxSunDayCtl.Visibility = show == true ? Visibility.Visible : Visibility.Hidden;
            lbMonDayCtl.Visibility = show == true ? Visibility.Visible : Visibility.Hidden;
            this.lbTuesDayCtl.Visibility = show == true ? Visibility.Visible : Visibility.Hidden;
            lbWedDayCtl.Visibility = show == true ? Visibility.Visible : Visibility.Hidden;
            lbThurDayCtl.Visibility = show == true ? Visibility.Visible : Visibility.Hidden;
            lbFriDayCtl.Visibility = show == true ? Visibility.Visible : Visibility.Hidden;
            lbSatDayCtl.Visibility = show == true ? Visibility.Visible : Visibility.Hidden;
            lbSunDayCtl.Visibility = show == true ? Visibility.Visible : Visibility.Hidden;
        }

        private void ProgramTimesSetCtlControl(bool enableflag)
        {
            // Both time boxes and their dialog buttons are enabled or disabled together.
            tboxPorgramSTimeCtl.IsEnabled=enableflag;
            btnMdfSTCtl.IsEnabled=enableflag;
            tboxStopTimeCtl.IsEnabled=enableflag;
            btnMdfStopTCtl.IsEnabled = enableflag;            
        }

        private void tboxPorgramExeModeCtl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (DataValideDetecton() == false)
            {
                return;
            }

            // Only a real change is stored. Mode 3 shows the weekday boxes, and mode 0 disables
            // the time controls.
            if (timingTask[treeSelItem.pPos].TimingTask[treeSelItem.subPos].ExeMode != tboxPorgramExeModeCtl.SelectedIndex)
            {
                timingTask[treeSelItem.pPos].TimingTask[treeSelItem.subPos].ExeMode = tboxPorgramExeModeCtl.SelectedIndex;
                WeekSelControl(tboxPorgramExeModeCtl.SelectedIndex == 3);
                ProgramTimesSetCtlControl(tboxPorgramExeModeCtl.SelectedIndex != 0);
                XmlOperation.MdfTimingProgramAttribute(XmlOperation.npTPAttirbue[8], tboxPorgramExeModeCtl.SelectedIndex.ToString(), treeSelItem.pPos, treeSelItem.subPos);
            }
        }

        private void tboxPorgramPlayModeCtl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (DataValideDetecton() == false)
            {
                return;
            }
        

            // The play mode is saved only for a program row, so selecting a task row does not
            // write into its first program.
            if (treeSelItem.subFlag == true && timingTask[treeSelItem.pPos].TimingTask[treeSelItem.subPos].PlayMode != tboxPorgramPlayModeCtl.SelectedIndex)
            {
                timingTask[treeSelItem.pPos].TimingTask[treeSelItem.subPos].PlayMode = tboxPorgramPlayModeCtl.SelectedIndex;
                XmlOperation.MdfTimingProgramAttribute(XmlOperation.npTPAttirbue[10], tboxPorgramPlayModeCtl.SelectedIndex.ToString(), treeSelItem.pPos, treeSelItem.subPos);
            }
        }

        private void WeekDaySelChangedSave(int pos, bool setflag)
        {
            // Sets or clears bit pos of WeekSel and stores the whole mask. For example, WeekSel 2
            // (Monday) with Friday checked (pos 5) becomes 2 | 32 = 34, and unchecking Monday then
            // leaves 32.
            if (setflag == true)
            {
                timingTask[treeSelItem.pPos].TimingTask[treeSelItem.subPos].WeekSel |= (byte)(1 << pos);
            }
            else
            {
                timingTask[treeSelItem.pPos].TimingTask[treeSelItem.subPos].WeekSel &= (byte)~(1 << pos);
            }

            XmlOperation.MdfTimingProgramAttribute(XmlOperation.npTPAttirbue[9], timingTask[treeSelItem.pPos].TimingTask[treeSelItem.subPos].WeekSel.ToString(), treeSelItem.pPos, treeSelItem.subPos);
        }

        private void checboxMonDayCtl_Click(object sender, RoutedEventArgs e)
        {
            WeekDaySelChangedSave(1, checboxMonDayCtl.IsChecked == true ? true : false);
        }

        private void checboxTuesDayCtl_Click(object sender, RoutedEventArgs e)
        {
            WeekDaySelChangedSave(2, checboxTuesDayCtl.IsChecked == true ? true : false);
        }

        private void checboxWedDayCtl_Click(object sender, RoutedEventArgs e)
        {
            WeekDaySelChangedSave(3, checboxWedDayCtl.IsChecked == true ? true : false);
        }

        private void checboxThurDayCtl_Click(object sender, RoutedEventArgs e)
        {
            WeekDaySelChangedSave(4, checboxThurDayCtl.IsChecked == true ? true : false);
        }

        private void checboxFriDayCtl_Click(object sender, RoutedEventArgs e)
        {
            WeekDaySelChangedSave(5, checboxFriDayCtl.IsChecked == true ? true : false);
        }

        private void checboxSatDayCtl_Click(object sender, RoutedEventArgs e)
        {
            WeekDaySelChangedSave(6, checboxSatDayCtl.IsChecked == true ? true : false);
        }

        private void checboxSunDayCtl_Click(object sender, RoutedEventArgs e)
        {
            // Sunday uses bit 0, matching the bit order UpdateUI reads.
            WeekDaySelChangedSave(0, checboxSunDayCtl.IsChecked == true ? true : false);
        }

        private bool ProgramAudioPriProcess()
        {
            int pri;
            bool paramiterIsErr = false;

            if (int.TryParse(tboxProgramAudioPriCtl.Text, out pri))
            {
                // The priority must lie between 0 and 255. A value outside that range puts the
                // stored one back in the box and is reported.
                if (pri > 255||pri<0)//0-255
                {              
                    tboxProgramAudioPriCtl.Text = timingTask[treeSelItem.pPos].TimingTask[treeSelItem.subPos].AudioPri.ToString();
                    paramiterIsErr = true;
                }
            }

            if (paramiterIsErr == true)
            {
                MessageBox.Show(this.FindResource("panel_uprierrp") as string, this.TryFindResource("pangel_TIPS") as string, MessageBoxButton.OK, MessageBoxImage.Error);
                tboxProgramAudioPriCtl.SelectAll();
                tboxProgramAudioPriCtl.Focus();
                return false;
            }

            // Returns true only when a new priority was stored, and only then does the Enter or
            // Tab handler move focus to the volume box.
            if (timingTask[treeSelItem.pPos].TimingTask[treeSelItem.subPos].AudioPri != pri)
            {
                timingTask[treeSelItem.pPos].TimingTask[treeSelItem.subPos].AudioPri = pri;
                XmlOperation.MdfTimingProgramAttribute(XmlOperation.npTPAttirbue[13], pri.ToString(), treeSelItem.pPos, treeSelItem.subPos);
                return true;
            }
            return false;
        }

        private void tboxProgramAudioPriCtl_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return || e.Key == Key.Tab)
            {
                if (ProgramAudioPriProcess() == true)
                {
                    tboxProgramVolCtl.SelectAll();
                    tboxProgramVolCtl.Focus();
                }
            }
        }

        private void tboxProgramAudioPriCtl_LostFocus(object sender, RoutedEventArgs e)
        {
            ProgramAudioPriProcess();            
        }

        private bool ProgramVolProcess()
        {
            int temp;
            // The volume must parse and lie between 0 and 100. A valid value returns true even
            // when unchanged; invalid input restores the stored volume and keeps focus.
            if (int.TryParse(tboxProgramVolCtl.Text, out temp)&&temp<=100&&temp>=0)
            {
                if (timingTask[treeSelItem.pPos].TimingTask[treeSelItem.subPos].Vol != temp)
                {
                    timingTask[treeSelItem.pPos].TimingTask[treeSelItem.subPos].Vol = temp;
                    XmlOperation.MdfTimingProgramAttribute(XmlOperation.npTPAttirbue[14], temp.ToString(), treeSelItem.pPos, treeSelItem.subPos);
                }
            }
            else
            {
                MessageBox.Show(this.FindResource("panel_uvolerrp") as string, this.TryFindResource("pangel_TIPS") as string, MessageBoxButton.OK, MessageBoxImage.Error);
                tboxProgramVolCtl.Text = timingTask[treeSelItem.pPos].TimingTask[treeSelItem.subPos].Vol.ToString();
                tboxProgramVolCtl.SelectAll();
                tboxProgramVolCtl.Focus();
                return false;
            }
            return true;
        }

        private void tboxProgramVolCtl_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return || e.Key == Key.Tab)
            {
                ProgramVolProcess();
            }
        }

        private void tboxProgramVolCtl_LostFocus(object sender, RoutedEventArgs e)
        {
            ProgramVolProcess();
        }

        private void SetProgramList(int specifytask)
        {
            // An out-of-range task index clears the list and both counters. At start-up with no
            // tasks, index 0 takes this path.
            if (specifytask >= timingTask.Count)
            {
                lstViewTaskProgramInfoList.ItemsSource = null;
                lbProgramTerminalCtnCtl.Content = "0";
                lbProgramSongCtnCtl.Content = "0";
                return;
            }

            lstViewTaskProgramInfoList.ItemsSource = timingTask[specifytask].TimingTask;

            // The counters come from the cursor's program, not from specifytask.
            if (treeSelItem.subPos < timingTask[treeSelItem.pPos].TimingTask.Count)
            {
                lbProgramTerminalCtnCtl.Content = timingTask[treeSelItem.pPos].TimingTask[treeSelItem.subPos].OutTerminalList.Count.ToString();
                lbProgramSongCtnCtl.Content = timingTask[treeSelItem.pPos].TimingTask[treeSelItem.subPos].PlaySongList.Count.ToString();
            }
            else
            {
                lbProgramTerminalCtnCtl.Content = "0";
                lbProgramSongCtnCtl.Content = "0";
            }

        }

        private void LowLeveOperaterCtl()
        {
            // Users whose LevelCreatePlayer is 0 get every editing control disabled. This runs
            // after the selection handlers enable controls, so it has the last word.
            if (CLogonInfo.curUsers[CLogonInfo.CurUserIndex].LevelCreatePlayer == 0)
            {
                pmenuAddAudioFileCtl.IsEnabled = false;
                pmentAudioFileRemoveCtl.IsEnabled = false;
                pmentAudioFileEmptyCtl.IsEnabled = false;
                pmenuAddOutputTCtl.IsEnabled = false;
                pmentDelOutputTCtl.IsEnabled = false;
                pmentEmptyCtl.IsEnabled = false;
                pmenuExecuteCtl.IsEnabled = false;
                pmenuStopCtl.IsEnabled = false;
                tboxPorgramNameCtl.IsEnabled = false;
                tboxPorgramExeModeCtl.IsEnabled = false;
                spWeekSelCtl.IsEnabled = false;
                tboxPorgramSTimeCtl.IsEnabled = false;
                btnMdfSTCtl.IsEnabled = false;
                tboxStopTimeCtl.IsEnabled = false;
                btnMdfStopTCtl.IsEnabled = false;
                cboxSoundSrcCtl.IsEnabled = false;
                cboxInDevListCtl.IsEnabled = false;
                btnReflashAudioDevCtl.IsEnabled = false;
                tboxPorgramPlayModeCtl.IsEnabled = false;
                tboxProgramAudioPriCtl.IsEnabled = false;
                btnMdfSampleParameter.IsEnabled = false;
                tboxProgramVolCtl.IsEnabled = false;
            }
        }

        private void tvTTListCtl_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (timingTask == null)
            {
                return;
            }

            // Skips the single event raised when the program list selected this tree row itself.
            if (timingListChangedEventFlag == true)
            {
                timingListChangedEventFlag = false;
                return;
            }

            if (!LookforSelTaskOrProgram(ref treeSelItem) || treeSelItem.pPos >= timingTask.Count)
            {               
                return;
            }
            // Clears the program list's selection so it does not point at a different program than
            // the tree.
            lstViewTaskProgramInfoList.SelectedIndex = -1;
            if (treeSelItem.subFlag == true)
            {
                if (showFlag == false)
                {
                    AttribuleWidthControl(true);
                }
                // Editing is enabled unless the program belongs to the active task.
                EditCtlEnableControl(!(curExeTimingTask == treeSelItem.pPos));
                UpdateUI(timingTask[treeSelItem.pPos].TimingTask[treeSelItem.subPos]);
            }
            else
            {
                // A task row hides the attribute panel.
                if (showFlag==true)
                {
                    AttribuleWidthControl(false);
                }
                
            }
            SetProgramList(treeSelItem.pPos);
            LowLeveOperaterCtl();
        }

        private void lstViewTaskProgramInfoList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (lstViewTaskProgramInfoList.SelectedIndex != -1)
            {
                timingListChangedEventFlag = true;                
                treeSelItem.pFlag = false;
                treeSelItem.subFlag = true;
                // The list may show a filtered view, so the program is looked up in the task's
                // full list.
                treeSelItem.subPos = timingTask[treeSelItem.pPos].TimingTask.IndexOf(lstViewTaskProgramInfoList.SelectedItem as CUserTimingContext);

                // The tree row is expanded and selected so the tree shows the same program. Any
                // exception raised during this sync is caught and ignored.
                try
                {
                    timingTask[treeSelItem.pPos].TreeNode.IsExpanded = true;
                    (timingTask[treeSelItem.pPos].TreeNode.Items[treeSelItem.subPos] as TreeViewItem).IsSelected = true;
                    if (showFlag == false)
                    {
                        AttribuleWidthControl(true);
                    }
                    
                    UpdateUI(timingTask[treeSelItem.pPos].TimingTask[treeSelItem.subPos]);
                    EditCtlEnableControl(!(curExeTimingTask == treeSelItem.pPos));
                    SetProgramList(treeSelItem.pPos);
                    LowLeveOperaterCtl();
                }
                catch
                {
                }
            }
        }

        private void tvTaskPopMenuEnableCtl(bool enable_flag)
        {
            // Menu state when no row is selected: only adding a task, plus removing all tasks when
            // enable_flag is set.
            pmentAddTTskCtl.IsEnabled = true;
            pmentAddProgramCtl.IsEnabled = false;
            pmentCopyTTskCtl.IsEnabled = false;
            pmentRenameCtl.IsEnabled = false;
            pmentActiveCtl.IsEnabled = false;
            pmentStopRunCtl.IsEnabled = false;
            pmentRemovProgramCtl.IsEnabled = false;
            pmentRemovAllCtl.IsEnabled = enable_flag;
        }

        private void tvTTListCtl_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Uses the cursor as stored by the last selection. pPos at or past the count means no
            // row is selected.
            if (treeSelItem.pPos >= timingTask.Count)
            {
                tvTaskPopMenuEnableCtl(false);
                pmenuExtendCtl.IsEnabled = false;
                return;
            }

            if (timingTask.Count > 0)
            {
                pmenuExtendCtl.IsEnabled = true;
            }

            // Users whose LevelCreatePlayer is 0 get every tree menu item disabled.
            if (CLogonInfo.curUsers[CLogonInfo.CurUserIndex].LevelCreatePlayer == 0)
            {
                pmenuExtendCtl.IsEnabled = false;
                pmentAddTTskCtl.IsEnabled = false;
                pmentAddProgramCtl.IsEnabled = false;
                pmentCopyTTskCtl.IsEnabled = false;
                pmentRenameCtl.IsEnabled = false;
                pmentActiveCtl.IsEnabled = false;
                pmentStopRunCtl.IsEnabled = false;
                pmentRemovProgramCtl.IsEnabled = false;
                pmentRemovAllCtl.IsEnabled = false;
                return;
            }

            // Program row: adding and copying are allowed, and activate or stop follows the task's
            // status.
            if (treeSelItem.subFlag == true)
            {
                pmentAddTTskCtl.IsEnabled = false;
                pmentAddProgramCtl.IsEnabled = true;
                pmentCopyTTskCtl.IsEnabled = true;
                pmentRenameCtl.IsEnabled = false;
                pmentActiveCtl.IsEnabled = (timingTask[treeSelItem.pPos].TaskStatus == 1 ? false : true);
                pmentStopRunCtl.IsEnabled = (timingTask[treeSelItem.pPos].TaskStatus == 1 ? true : false);
                pmentRemovProgramCtl.IsEnabled = false;
            }
            else if (treeSelItem.pFlag == true)
            {
                pmentAddTTskCtl.IsEnabled = true;
                pmentAddProgramCtl.IsEnabled = true;
                pmentCopyTTskCtl.IsEnabled = true;
                pmentRenameCtl.IsEnabled = true;
                // Active task: it can be stopped, renamed or copied, and tasks or programs can be
                // added, but removal is off.
                if (timingTask[treeSelItem.pPos].TaskStatus == 1)
                {
                    pmentActiveCtl.IsEnabled = false;
                    pmentStopRunCtl.IsEnabled = true;
                    pmentRemovProgramCtl.IsEnabled = false;
                    pmentRemovAllCtl.IsEnabled = false;
                    return;
                }
                else
                {
                    // An idle task can be activated, or have rows removed, only when it has
                    // programs.
                    if (timingTask[treeSelItem.pPos].TimingTask.Count > 0)
                    {
                        pmentActiveCtl.IsEnabled = true;
                        pmentRemovProgramCtl.IsEnabled = true;
                    }
                    else
                    {
                        pmentRemovProgramCtl.IsEnabled = false;
                        pmentActiveCtl.IsEnabled = false;
                    }
                }

                pmentStopRunCtl.IsEnabled = false;
                pmentRemovAllCtl.IsEnabled = true;
            }
            else
            {
                tvTaskPopMenuEnableCtl(true);
            }
        }

        private void tvTTListCtl_KeyDown(object sender, KeyEventArgs e)
        {
            // Delete follows the same rules as the remove menu item: refresh the cursor, refuse
            // for the active task, then remove the task or the program.
            if (e.Key == Key.Delete)
            {
                if (timingTask == null || !LookforSelTaskOrProgram(ref treeSelItem) || treeSelItem.pPos >= timingTask.Count)
                {
                    return;
                }

                if (timingTask[treeSelItem.pPos].TaskStatus == 1)
                {
                    MessageBox.Show(this.FindResource("panel_ueditruntaskp") as string, this.TryFindResource("pangel_TIPS") as string, MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }


                if (treeSelItem.pFlag == true)
                {
                    RemoveTimingTask(timingTask[treeSelItem.pPos].TaskId);
                }
                else if (treeSelItem.subFlag == true)
                {
                    RemoveTimingProgram(timingTask[treeSelItem.pPos].TimingTask[treeSelItem.subPos].ProgramName, treeSelItem.pPos);
                }
            }
        }

        private void pmenuAddAudioFileCtl_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog saveFileDialog1 = new Microsoft.Win32.OpenFileDialog();
            saveFileDialog1.Filter = "audio files |*.mp3;*.wav;";
            saveFileDialog1.Multiselect = true;

            if (saveFileDialog1.ShowDialog() == true)
            {
                // Index of the first new file, so ParseAudioFile reads and totals only the files
                // just added.
                int tempctn = timingTask[treeSelItem.pPos].TimingTask[treeSelItem.subPos].PlaySongList.Count;
                foreach (string filename in saveFileDialog1.FileNames)
                {
                    CAudioFileInfo song = new CAudioFileInfo();
                    song.Name = filename;
                    timingTask[treeSelItem.pPos].TimingTask[treeSelItem.subPos].PlaySongList.Add(song);
                }
                

                ParseAudioFile(timingTask[treeSelItem.pPos].TimingTask[treeSelItem.subPos], tempctn, true);
                lbProgramSongCtnCtl.Content = timingTask[treeSelItem.pPos].TimingTask[treeSelItem.subPos].PlaySongList.Count.ToString();
                lbTotalPlayTime.Content = string.Format("{0:D2}:{1:D2}:{2:D2}", timingTask[treeSelItem.pPos].TimingTask[treeSelItem.subPos].TotalPlayTime / 3600, (timingTask[treeSelItem.pPos].TimingTask[treeSelItem.subPos].TotalPlayTime / 60) % 60, timingTask[treeSelItem.pPos].TimingTask[treeSelItem.subPos].TotalPlayTime % 60);
                // The whole play list is written back to the store.
                XmlOperation.MdfTimingProgramAttributeTune(timingTask[treeSelItem.pPos].TimingTask[treeSelItem.subPos].PlaySongList, timingTask[treeSelItem.pPos].TaskId, treeSelItem.subPos); 
            }
        }

        private void lviewProgramSourceCtl_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (CLogonInfo.curUsers[CLogonInfo.CurUserIndex].LevelCreatePlayer == 0)
            {
                return;
            }

            // Double-click on a song removes it and subtracts its duration. Double-click with no
            // selection opens the add-files dialog instead.
            if (lviewProgramSourceCtl.SelectedIndex != -1)
            {
                // The song's play time in three parts is subtracted; for example, "00:03:25"
                // subtracts 205 seconds.
                string[] temp = timingTask[treeSelItem.pPos].TimingTask[treeSelItem.subPos].PlaySongList[lviewProgramSourceCtl.SelectedIndex].TotalPlayTime.Split(':');
                if (temp.Count() == 3)
                {
                    int plsecond = (int.Parse(temp[0]) * 3600 + int.Parse(temp[1]) * 60 + int.Parse(temp[2]));
                    timingTask[treeSelItem.pPos].TimingTask[treeSelItem.subPos].TotalPlayTime -= plsecond;
                    lbTotalPlayTime.Content = string.Format("{0:D2}:{1:D2}:{2:D2}", timingTask[treeSelItem.pPos].TimingTask[treeSelItem.subPos].TotalPlayTime / 3600, (timingTask[treeSelItem.pPos].TimingTask[treeSelItem.subPos].TotalPlayTime / 60) % 60, timingTask[treeSelItem.pPos].TimingTask[treeSelItem.subPos].TotalPlayTime % 60);
                }

                timingTask[treeSelItem.pPos].TimingTask[treeSelItem.subPos].PlaySongList.RemoveAt(lviewProgramSourceCtl.SelectedIndex);
                lbProgramSongCtnCtl.Content = timingTask[treeSelItem.pPos].TimingTask[treeSelItem.subPos].PlaySongList.Count.ToString();
                XmlOperation.MdfTimingProgramAttributeTune(timingTask[treeSelItem.pPos].TimingTask[treeSelItem.subPos].PlaySongList, timingTask[treeSelItem.pPos].TaskId, treeSelItem.subPos);
            }
            else
            {
                pmenuAddAudioFileCtl_Click(null, null);
            }
        }

        private void DelUserSelSong()
        {
            bool delok = false;
            // Names are copied out first, because removing songs changes SelectedItems while it
            // would still be enumerated.
            List<string> delitem = new List<string>();
            foreach (CAudioFileInfo item in lviewProgramSourceCtl.SelectedItems)
            {
                delitem.Add(item.Name);
            }

            foreach (string item in delitem)
            {
                // For each name, the first matching song is removed and its duration subtracted.
                // The store is written once at the end.
                for (int j = 0; j < timingTask[treeSelItem.pPos].TimingTask[treeSelItem.subPos].PlaySongList.Count; j++)
                {
                    if (item == timingTask[treeSelItem.pPos].TimingTask[treeSelItem.subPos].PlaySongList[j].Name)
                    {
                        string[] temp = timingTask[treeSelItem.pPos].TimingTask[treeSelItem.subPos].PlaySongList[j].TotalPlayTime.Split(':');
                        if (temp.Count() == 3)
                        {
                            int plsecond = (int.Parse(temp[0]) * 3600 + int.Parse(temp[1]) * 60 + int.Parse(temp[2]));
                            timingTask[treeSelItem.pPos].TimingTask[treeSelItem.subPos].TotalPlayTime -= plsecond;
                            lbTotalPlayTime.Content = string.Format("{0:D2}:{1:D2}:{2:D2}", timingTask[treeSelItem.pPos].TimingTask[treeSelItem.subPos].TotalPlayTime / 3600, (timingTask[treeSelItem.pPos].TimingTask[treeSelItem.subPos].TotalPlayTime / 60) % 60, timingTask[treeSelItem.pPos].TimingTask[treeSelItem.subPos].TotalPlayTime % 60);
                        }
                        timingTask[treeSelItem.pPos].TimingTask[treeSelItem.subPos].PlaySongList.RemoveAt(j);

                        delok = true;
                        break;
                    }
                }
            }

            if (delok == true)
            {
                lbProgramSongCtnCtl.Content = timingTask[treeSelItem.pPos].TimingTask[treeSelItem.subPos].PlaySongList.Count.ToString();
                XmlOperation.MdfTimingProgramAttributeTune(timingTask[treeSelItem.pPos].TimingTask[treeSelItem.subPos].PlaySongList, timingTask[treeSelItem.pPos].TaskId, treeSelItem.subPos);
            }
        }

        private void pmentAudioFileRemoveCtl_Click(object sender, RoutedEventArgs e)
        {
            DelUserSelSong();
        }

        private void pmentAudioFileEmptyCtl_Click(object sender, RoutedEventArgs e)
        {
            if (timingTask[treeSelItem.pPos].TimingTask[treeSelItem.subPos].PlaySongList.Count <= 0)
            {
                return;
            }

            // After confirmation, the list, the counter and the total are reset together.
            if (MessageBox.Show(this.FindResource("terminal_taskturninfop") as string, this.TryFindResource("pangel_TIPS") as String, MessageBoxButton.OKCancel, MessageBoxImage.Question) == MessageBoxResult.OK)
            {
                if (timingTask[treeSelItem.pPos].TimingTask[treeSelItem.subPos].PlaySongList.Count > 0)
                {
                    timingTask[treeSelItem.pPos].TimingTask[treeSelItem.subPos].PlaySongList.Clear();
                    lbProgramSongCtnCtl.Content = "0";
                    lbTotalPlayTime.Content = "00:00:00";
                    timingTask[treeSelItem.pPos].TimingTask[treeSelItem.subPos].TotalPlayTime = 0;
                    XmlOperation.MdfTimingProgramAttributeTune(timingTask[treeSelItem.pPos].TimingTask[treeSelItem.subPos].PlaySongList, timingTask[treeSelItem.pPos].TaskId, treeSelItem.subPos);
                }
            }
        }

        private void lviewProgramSourceCtl_KeyDown(object sender, KeyEventArgs e)
        {
            if (CLogonInfo.curUsers[CLogonInfo.CurUserIndex].LevelCreatePlayer == 0)
            {
                return;
            }
            if (e.Key == Key.Delete)
            {
                DelUserSelSong();
            }           
        }

        private void pmenuAddOutputTCtl_Click(object sender, RoutedEventArgs e)
        {
            // Handler invoked with this menu's sender and arguments.
            if (GetSystTerminalHandlerMsg != null)
            {
                GetSystTerminalHandlerMsg.Invoke(sender, e);
            }
        }

        private void DelUserSelTerminal()
        {
            bool delok = false;
            // Selected terminals are copied first. Each then removes the first terminal in the
            // program with the same address.
            List<CGrpEqtInfo> delitem = new List<CGrpEqtInfo>();
            foreach (CGrpEqtInfo item in lviewProgramDstEqtCtl.SelectedItems)
            {
                delitem.Add(item);
            }

            foreach (CGrpEqtInfo item in delitem)
            {
                for (int j = 0; j < timingTask[treeSelItem.pPos].TimingTask[treeSelItem.subPos].OutTerminalList.Count; j++)
                {
                    if (item.tIP == timingTask[treeSelItem.pPos].TimingTask[treeSelItem.subPos].OutTerminalList[j].tIP)
                    {
                        timingTask[treeSelItem.pPos].TimingTask[treeSelItem.subPos].OutTerminalList.RemoveAt(j);
                        delok = true;
                        break;
                    }
                }
            }

            if (delok == true)
            {
                lbProgramTerminalCtnCtl.Content = timingTask[treeSelItem.pPos].TimingTask[treeSelItem.subPos].OutTerminalList.Count.ToString();
                XmlOperation.MdfTimingProgramAttributeTerminal(timingTask[treeSelItem.pPos].TimingTask[treeSelItem.subPos].OutTerminalList, timingTask[treeSelItem.pPos].TaskId, treeSelItem.subPos);
            }
        }

        private void pmentDelOutputTCtl_Click(object sender, RoutedEventArgs e)
        {
            DelUserSelTerminal();
        }

        private void pmentEmptyCtl_Click(object sender, RoutedEventArgs e)
        {
            if (timingTask[treeSelItem.pPos].TimingTask[treeSelItem.subPos].OutTerminalList.Count <= 0)
            {
                return;
            }

            if (MessageBox.Show(this.FindResource("netplayer_rmallprompt") as string, this.TryFindResource("pangel_TIPS") as String, MessageBoxButton.OKCancel, MessageBoxImage.Question) == MessageBoxResult.OK)
            {
                int i = 0;
                // Removing at index 0 until the count drops to 0 empties the list; i stays 0.
                while (i < timingTask[treeSelItem.pPos].TimingTask[treeSelItem.subPos].OutTerminalList.Count)
                {
                    timingTask[treeSelItem.pPos].TimingTask[treeSelItem.subPos].OutTerminalList.RemoveAt(i);
                }
                lbProgramTerminalCtnCtl.Content = "0";
                XmlOperation.MdfTimingProgramAttributeTerminal(timingTask[treeSelItem.pPos].TimingTask[treeSelItem.subPos].OutTerminalList, timingTask[treeSelItem.pPos].TaskId, treeSelItem.subPos);
            }
        }

        private void lviewProgramDstEqtCtl_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Gated by LevelEditTimingProgram rather than LevelCreatePlayer.
            if (CLogonInfo.curUsers[CLogonInfo.CurUserIndex].LevelEditTimingProgram == 0)
            {
                return;
            }
            // Double-click removes the clicked terminal. With no selection, the add-terminal event
            // is raised instead.
            if (lviewProgramDstEqtCtl.SelectedIndex != -1)
            {
                timingTask[treeSelItem.pPos].TimingTask[treeSelItem.subPos].OutTerminalList.RemoveAt(lviewProgramDstEqtCtl.SelectedIndex);
                lbProgramTerminalCtnCtl.Content = timingTask[treeSelItem.pPos].TimingTask[treeSelItem.subPos].OutTerminalList.Count.ToString();
                XmlOperation.MdfTimingProgramAttributeTerminal(timingTask[treeSelItem.pPos].TimingTask[treeSelItem.subPos].OutTerminalList, timingTask[treeSelItem.pPos].TaskId, treeSelItem.subPos);
            }
            else
            {
                pmenuAddOutputTCtl_Click(sender, e);
            }
        }

        private void lviewProgramDstEqtCtl_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Delete)
            {
                DelUserSelTerminal();
            }
        }

        private void pmentCopyTTskCtl_Click(object sender, RoutedEventArgs e)
        {
            if (timingTask[treeSelItem.pPos].TaskStatus == 1)
            {
                MessageBox.Show(this.FindResource("panel_ueditruntaskp") as string, this.TryFindResource("pangel_TIPS") as String, MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // A task row copies the whole task; a program row copies one program.
            if (treeSelItem.pFlag == true)
            {
                CUserTimingTask newTask = new CUserTimingTask();
                // The task's data is copied into the new object, including its TaskId, which is
                // made unique below.
                timingTask[treeSelItem.pPos].UserTimingTaskCopy(newTask);

                // Same unique-id rule as AddTimingTask, starting from the copied id. For example,
                // copying id 2 among ids 1, 2 and 3 gives 4.
                for (int i = 0; i < timingTask.Count; i++)
                {
                    if (timingTask[i].TaskId == newTask.TaskId)
                    {
                        newTask.TaskId++;
                        i = -1;
                    }
                }

                // The copy's name is the localized copy prefix followed by the source task's name.
                string copyName = this.FindResource("panel_upnewtt") as string + newTask.TaskName;
                newTask.TaskName = copyName;
                newTask.TreeNode = CommFunction.GetTreeView(newTask.TaskName, Properties.Settings.Default.strDfTIconPath, PSubActiveEnum.TITLE_ITEMS, eDisplayImageSize.IMAGE_SIZE_32);

                timingTask.Add(newTask);

                // The store gets the task first, then each program in order.
                XmlOperation.AddTimingTask(newTask.TaskName, newTask.TaskId);
                if (CCommParameter.enableRecLogFlag)
                {
                    string log1 = " [ " + CLogonInfo.curUsers[CLogonInfo.CurUserIndex].UserName + " ] " + this.TryFindResource("panel_timingCopyTaskMsg") as string;
                    CCommParameter.LogInstance.WriteLog(log1);
                }

                if (newTask.TimingTask.Count > 0)
                {
                    for (int i = 0; i < newTask.TimingTask.Count; i++)
                    {
                        // Each copied program takes the source program's name at the same index
                        // with the prefix. UpdateUI leaves the panel showing the last copy.
                        string newname = this.FindResource("panel_upnewtt") as string + timingTask[treeSelItem.pPos].TimingTask[i].ProgramName;
                        newTask.TimingTask[i].ProgramName = newname;
                        newTask.TreeNode.Items.Add(CommFunction.GetTreeView(newname, Properties.Settings.Default.strDfSTIconPath, PSubActiveEnum.SUB_TITLE_ITEM, eDisplayImageSize.IMAGE_SIZE_32));
                        UpdateUI(newTask.TimingTask[i]);
                        XmlOperation.AddTimingProgram(newTask.TimingTask[i], newTask.TaskId);
                    }
                }

                // The node is added to the tree only after all its children.
                tvTTListCtl.Items.Add( newTask.TreeNode);

                if (newTask.TimingTask.Count > 0)
                {
                    newTask.TreeNode.IsExpanded = true;
                    newTask.TreeNode.IsSelected = true;
                }
            }
            else if (treeSelItem.subFlag == true)
            {
                if (treeSelItem.pPos >= timingTask.Count)
                {
                    return;
                }

                if (timingTask.Count > 0)
                {

                    // A program copy is named with strDfPName before the source name and appended
                    // at the end of the task without re-sorting by start time.
                    string newname = Properties.Settings.Default.strDfPName + timingTask[treeSelItem.pPos].TimingTask[treeSelItem.subPos].ProgramName;
                    timingTask[treeSelItem.pPos].TreeNode.Items.Add(CommFunction.GetTreeView(newname, Properties.Settings.Default.strDfSTIconPath, PSubActiveEnum.SUB_TITLE_ITEM, eDisplayImageSize.IMAGE_SIZE_32));
                    CUserTimingContext newprogram = new CUserTimingContext();
                    timingTask[treeSelItem.pPos].TimingTask[treeSelItem.subPos].UserTimingContextCopye(newprogram);
                    newprogram.ProgramName = newname;
                    timingTask[treeSelItem.pPos].TimingTask.Add(newprogram);
                    UpdateUI(newprogram);
                    timingTask[treeSelItem.pPos].TreeNode.IsExpanded = true;
                    timingTask[treeSelItem.pPos].TreeNode.IsSelected = true;

                    XmlOperation.AddTimingProgram(newprogram, timingTask[treeSelItem.pPos].TaskId);

                    (timingTask[treeSelItem.pPos].TreeNode.Items[timingTask[treeSelItem.pPos].TimingTask.Count - 1] as TreeViewItem).IsSelected = true;
                    if (CCommParameter.enableRecLogFlag)
                    {
                        string log1 = " [ " + CLogonInfo.curUsers[CLogonInfo.CurUserIndex].UserName + " ] " + this.TryFindResource("panel_timingCopyProgramMsg") as string;
                        CCommParameter.LogInstance.WriteLog(log1);
                    }
                }

            }
        }

        private void FilterControlDisplaCtl(bool show)
        {
            if (show == true)
            {
                lbStartTimeCtl.Visibility = System.Windows.Visibility.Visible;
                tboxStartTimeCtl.Visibility = System.Windows.Visibility.Visible;
                btnStartTimeSelCtl.Visibility = System.Windows.Visibility.Visible;
                lbStopTimeCtl.Visibility = System.Windows.Visibility.Visible;
                tboxStopTimeSelCtl.Visibility = System.Windows.Visibility.Visible;
                btnStopTimeSelCtl.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                lbStartTimeCtl.Visibility = System.Windows.Visibility.Hidden;
                tboxStartTimeCtl.Visibility = System.Windows.Visibility.Hidden;
                btnStartTimeSelCtl.Visibility = System.Windows.Visibility.Hidden;
                lbStopTimeCtl.Visibility = System.Windows.Visibility.Hidden;
                tboxStopTimeSelCtl.Visibility = System.Windows.Visibility.Hidden;
                btnStopTimeSelCtl.Visibility = System.Windows.Visibility.Hidden;
            }
            timeContextFilterDisplayFlag = show;
        }

        private int FromTimesGetSec(string[] strtime)
        {
            // Parts that do not parse count as 0. For example, "01:02:03" gives 3723; the caller
            // must pass three parts.
            int hour, min, second;
            int.TryParse(strtime[0], out hour);
            int.TryParse(strtime[1], out min);
            hour = hour * 3600 + min * 60;

            int.TryParse(strtime[2], out second);
            hour += second;
            return hour;
        }

        private void TimesFilter()
        {
            string[] stimes = tboxStartTimeCtl.Text.Split(':');
            string[] timpt = tboxStopTimeSelCtl.Text.Split(':');

            // Both bounds need three parts; their ranges are checked by the handlers that call
            // this.
            if (stimes.Count() != 3 || timpt.Count() != 3)
            {
                MessageBox.Show(this.FindResource("panel_utimevalidap") as string, this.TryFindResource("pangel_TIPS") as string, MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            int stime = FromTimesGetSec(stimes);
            int toptime = FromTimesGetSec(timpt);

            // Keeps programs whose start lies in the inclusive range; for example, 08:00:00 to
            // 09:00:00 keeps a program starting at exactly 09:00:00. The query is deferred and
            // runs against the task's list whenever the view enumerates it, and reversed bounds
            // give an empty list.
            var list = from r in timingTask[treeSelItem.pPos].TimingTask where FromTimesGetSec(r.StrStartupTime.Split(':')) >= stime && FromTimesGetSec(r.StrStartupTime.Split(':')) <= toptime select r;

            lstViewTaskProgramInfoList.ItemsSource = list;
        }

        private void tboxProgramFilterCtl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (timingTask == null)
            {
                return;
            }
            if (timingTask.Count > 0)
            {
                // The filter boxes are shown first, then hidden again for every mode except the
                // time range.
                if (timeContextFilterDisplayFlag == false)
                {
                    FilterControlDisplaCtl(true);
                }

                // Index 0 shows all programs and 1 filters by the start-time range.
                if (tboxProgramFilterCtl.SelectedIndex == 0)
                {
                    lstViewTaskProgramInfoList.ItemsSource = timingTask[treeSelItem.pPos].TimingTask;
                    FilterControlDisplaCtl(false);
                    return;
                }
                else if (tboxProgramFilterCtl.SelectedIndex == 1)
                {
                    TimesFilter();
                    return;
                }
                else
                {
                    // Indexes 2 and up show programs whose ExeMode equals the index minus 2; for
                    // example, index 4 shows mode 2.
                    int selIndex = tboxProgramFilterCtl.SelectedIndex - 2;
                    var list = from r in timingTask[treeSelItem.pPos].TimingTask where r.ExeMode == selIndex select r;
                    lstViewTaskProgramInfoList.ItemsSource = list;
                 }

                if (timeContextFilterDisplayFlag == true)
                {
                    FilterControlDisplaCtl(false);
                }
            }
            else
            {
                FilterControlDisplaCtl(false);
            }
        }

        private void tboxStartTimeCtl_LostFocus(object sender, RoutedEventArgs e)
        {
            // A valid bound re-runs the filter at once.
            if (GetNewlyTimeValue(tboxStartTimeCtl) == true)
            {
                TimesFilter();
            }
        }

        private void tboxStopTimeSelCtl_LostFocus(object sender, RoutedEventArgs e)
        {
            if (GetNewlyTimeValue(tboxStopTimeSelCtl) == true)
            {
                TimesFilter();
            }
        }

        private void tboxStartTimeCtl_KeyDown(object sender, KeyEventArgs e)
        {
            // After filtering, Enter moves focus to the other bound box.
            if (e.Key == Key.Return )
            {
                if (GetNewlyTimeValue(tboxStartTimeCtl) == true)
                {
                    TimesFilter();
                    tboxStopTimeSelCtl.SelectAll();
                    tboxStopTimeSelCtl.Focus();
                }
            }
        }

        private void tboxStopTimeSelCtl_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                if (GetNewlyTimeValue(tboxStopTimeSelCtl) == true)
                {
                    TimesFilter();
                    tboxStartTimeCtl.SelectAll();
                    tboxStartTimeCtl.Focus();
                }
            }
        }

        private string StartupOrStopTimeFilter(TextBox obj)
        {
            string[] str = obj.Text.Split(':');
            // Returns the box's text when it is a valid time, otherwise "00:00:00", as the
            // dialog's starting time.
            string time = "00:00:00";
            if (str.Count() == 3)
            {
                for (int i = 0; i < 3; i++)
                {
                    if (TimeValidaDet(str[i], i == 0 ? 23 : 59) == true)
                    {
                        return time;
                    }
                }
                time = obj.Text;
            }
            return time;
        }

        private void btnStartTimeSelCtl_Click(object sender, RoutedEventArgs e)
        {
            SetTimingTimeWind timgingTimegWnd = new SetTimingTimeWind(StartupOrStopTimeFilter(tboxStartTimeCtl) + " " + DateTime.Now.ToShortDateString().ToString(), true);

            timgingTimegWnd.timingChangedMsg += new EventHandler(delegate(object ob, EventArgs ev)
            {
                GetNewTime(ob);
            });
            // whoCallTime 3 sends the dialog's result to the filter start box.
            whoCallTime = 3;
            timgingTimegWnd.ShowDialog();
            timgingTimegWnd.timingChangedMsg -= new EventHandler(delegate(object ob, EventArgs ev)
            {
                GetNewTime(ob);
            });
            // The filter is re-run after the dialog closes, whether or not a new time was picked.
            TimesFilter();
            tboxStartTimeCtl.SelectAll();
            tboxStartTimeCtl.Focus();
        }

        private void btnStopTimeSelCtl_Click(object sender, RoutedEventArgs e)
        {
            SetTimingTimeWind timgingTimegWnd = new SetTimingTimeWind(StartupOrStopTimeFilter(tboxStopTimeSelCtl) + " " + DateTime.Now.ToShortDateString().ToString(), true);

            timgingTimegWnd.timingChangedMsg += new EventHandler(delegate(object ob, EventArgs ev)
            {
                GetNewTime(ob);
            });
            whoCallTime = 4;
            timgingTimegWnd.ShowDialog();
            timgingTimegWnd.timingChangedMsg -= new EventHandler(delegate(object ob, EventArgs ev)
            {
                GetNewTime(ob);
            });
            TimesFilter();
            tboxStopTimeSelCtl.SelectAll();
            tboxStopTimeSelCtl.Focus();
        }

        private TreeViewItem ActiveTimgingTaskCtl(int taskindex, PSubActiveEnum activeicon)
        {
            TreeViewItem node;
            // TITLE_NORMAL restores the node held in oldTreeItem. Any other value styles the
            // tree's currently selected item, so callers select the task row first.
            if (activeicon == PSubActiveEnum.TITLE_NORMAL)
            {
                node = oldTreeItem;
            }
            else
            {
                node = tvTTListCtl.SelectedItem as TreeViewItem;
            }
            node.Header = null;

            StackPanel sp = new StackPanel();
            sp.Orientation = Orientation.Horizontal;

            Image newimage = new Image();
            // An active header gets the 32-high current-task icon and a black-weight label; a
            // normal header gets the default icon.
            if (activeicon == PSubActiveEnum.TITLE_ACTIVE)
            {
                newimage.Height = 32;
                newimage.Source = new BitmapImage(new Uri(Properties.Settings.Default.strCurExeTask, UriKind.Relative));
            }
            else
            {
                newimage.Source = new BitmapImage(new Uri(Properties.Settings.Default.strDfTIconPath, UriKind.Relative));
            }

            Label lb = new Label();
            lb.Content = timingTask[taskindex].TaskName;
            if (activeicon == PSubActiveEnum.TITLE_ACTIVE)
            {
                lb.FontWeight = FontWeights.Black;
            }

            sp.Children.Add(newimage);
            sp.Children.Add(lb);

            // Callers keep the returned node in oldTreeItem so it can be restored later.
            node.Header = sp;

            return node;
        }

        private void sderVolueCtl_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (treeSelItem.pPos >= timingTask.Count)
            {
                return;
            }
            // Every slider step is written to the model and the store. UpdateUI detaches this
            // handler while it sets the slider.
            timingTask[treeSelItem.pPos].TimingTask[treeSelItem.subPos].Vol = (int)(sderVolueCtl.Value);
            XmlOperation.MdfTimingProgramAttribute(XmlOperation.npTPAttirbue[14], ((int)(sderVolueCtl.Value)).ToString(), treeSelItem.pPos, treeSelItem.subPos);
        }

        private void EditCtlEnableControl(bool enablectl)
        {
            sderVolueCtl.IsEnabled = enablectl;
            btnMdfSampleParameter.IsEnabled = enablectl;
            tboxPorgramNameCtl.IsEnabled = enablectl;
            tboxPorgramSTimeCtl.IsEnabled = enablectl;
            btnMdfSTCtl.IsEnabled = enablectl;
            cboxSoundSrcCtl.IsEnabled = enablectl;
            cboxInDevListCtl.IsEnabled = enablectl;
            tboxStopTimeCtl.IsEnabled = enablectl;
            btnMdfStopTCtl.IsEnabled = enablectl;
            tboxPorgramExeModeCtl.IsEnabled = enablectl;
            checboxMonDayCtl.IsEnabled = enablectl;
            checboxTuesDayCtl.IsEnabled = enablectl;
            checboxWedDayCtl.IsEnabled = enablectl;
            checboxThurDayCtl.IsEnabled = enablectl;
            checboxFriDayCtl.IsEnabled = enablectl;
            checboxSatDayCtl.IsEnabled = enablectl;
            checboxSunDayCtl.IsEnabled = enablectl;
            tboxPorgramPlayModeCtl.IsEnabled = enablectl;
            tboxProgramAudioPriCtl.IsEnabled = enablectl;
            tboxProgramVolCtl.IsEnabled = enablectl;
            // The song list is enabled only when editing is allowed and the source is not 1.
            lviewProgramSourceCtl.IsEnabled = enablectl == false ? false : (timingTask[treeSelItem.pPos].TimingTask[treeSelItem.subPos].SIndex == 1 ? false : true);
            lviewProgramDstEqtCtl.IsEnabled = enablectl;

            // The stop-time checkbox mirrors StopTimeFlag. Its time box and button are enabled
            // only when editing is allowed and the flag is 1.
            ckboxStopTimeEnalbeCtl.IsChecked = (timingTask[treeSelItem.pPos].TimingTask[treeSelItem.subPos].StopTimeFlag == 1 ? true : false);
            ckboxStopTimeEnalbeCtl.IsEnabled = enablectl;
            if (enablectl && timingTask[treeSelItem.pPos].TimingTask[treeSelItem.subPos].StopTimeFlag == 1)
            {
                tboxStopTimeCtl.IsEnabled = true;
                btnMdfStopTCtl.IsEnabled = true;
            }
            else
            {
                tboxStopTimeCtl.IsEnabled = false;
                btnMdfStopTCtl.IsEnabled = false;
            }
        }

        private void lstViewEqtInfoList_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (CLogonInfo.curUsers[CLogonInfo.CurUserIndex].LevelCreatePlayer == 0)
            {
                pmenuExecuteCtl.IsEnabled = false;
                pmenuStopCtl.IsEnabled = false;
                return;
            }
            // Execute is offered for a stopped program and stop for a running one; with no
            // selection, both are off.
            if (lstViewTaskProgramInfoList.SelectedIndex != -1)
            {
                if ((lstViewTaskProgramInfoList.SelectedItem as CUserTimingContext).RunningFlag == 1)
                {
                    pmenuExecuteCtl.IsEnabled = false;
                    pmenuStopCtl.IsEnabled = true;
                    return;
                }
                else
                {
                    pmenuExecuteCtl.IsEnabled = true;
                    pmenuStopCtl.IsEnabled = false;
                }
            }
            else
            {
                pmenuExecuteCtl.IsEnabled = false;
                pmenuStopCtl.IsEnabled = false;
            }
        }

        private bool StopCurrentRunningProgram()
        {
            // Returns false when it stopped the active task and true when no task was active;
            // StopTimingTask uses this as "needs prompt".
            bool returnStopFlag = true;
            if ((object)oldTreeItem != null && curExeTimingTask != -1 && curExeTimingTask < timingTask.Count)
            {
                // The header is restored first, then the status, the store and the process are
                // stopped, editing is re-enabled and curExeTimingTask is cleared.
                ActiveTimgingTaskCtl(curExeTimingTask, PSubActiveEnum.TITLE_NORMAL);
                timingTask[curExeTimingTask].TaskStatus = 0;
                XmlOperation.MdfTimingTaskActiveState(0, timingTask[curExeTimingTask].TaskId);
                pmentActiveCtl.IsEnabled = true;
                pmentStopRunCtl.IsEnabled = false;
                if (timingProcess != null)
                {
                    timingProcess.StopCurRunningProgram();
                }
                EditCtlEnableControl(true);
                curExeTimingTask = -1;
                returnStopFlag = false;
            }
            return returnStopFlag;
        }

        public void StopCurTimeThread()
        {
            // Clears only the status and stops the process; the tree, the menus and the store are
            // left as they are.
            if ((object)oldTreeItem != null && curExeTimingTask != -1 && curExeTimingTask < timingTask.Count)
            {
                timingTask[curExeTimingTask].TaskStatus = 0;
                if (timingProcess != null)
                {
                    timingProcess.StopCurRunningProgram();
                }
            }
        }

        private void StartupTask()
        {
            // A program row moves the selection to its task row, because ActiveTimgingTaskCtl
            // styles the selected item.
            if (treeSelItem.pFlag == false)
            {
                timingTask[treeSelItem.pPos].TreeNode.IsExpanded = true;
                timingTask[treeSelItem.pPos].TreeNode.IsSelected = true;
                treeSelItem.pFlag = true;
                treeSelItem.subFlag = false;
            }

            oldTreeItem = ActiveTimgingTaskCtl(treeSelItem.pPos, PSubActiveEnum.TITLE_ACTIVE);
            XmlOperation.MdfTimingTaskActiveState(1, timingTask[treeSelItem.pPos].TaskId);
            timingTask[treeSelItem.pPos].TaskStatus = 1;
            pmentActiveCtl.IsEnabled = false;
            pmentStopRunCtl.IsEnabled = true;
            // The active task's programs are handed to timingProcess, and editing is locked for
            // them.
            curExeTimingTask = treeSelItem.pPos;

            if (timingProcess != null)
            {
                timingProcess.UpdateTimgingProgram(timingTask[curExeTimingTask].TimingTask, localIP);
            }
            EditCtlEnableControl(false);
        }

        public void ActiveTimging()//Execute timing 
        {
            // No tasks at all: the user is offered a new task with a first program.
            if (!LookforSelTaskOrProgram(ref treeSelItem) || timingTask.Count == 0)
            {
                if (MessageBox.Show(this.TryFindResource("panel_nonetimtaskerunp") as string, this.TryFindResource("pangel_TIPS") as String, MessageBoxButton.OKCancel, MessageBoxImage.Warning) == MessageBoxResult.OK)
                {
                    AddTimingTask();
                    AddTimingProgram();
                }
                return;
            }

            // No selected row leaves pPos at the count, so the last task is used.
            if (treeSelItem.pPos >= timingTask.Count)
            {
                treeSelItem.pPos = timingTask.Count - 1;
            }

            // Any active task is stopped before the new one starts, so at most one task is active.
            StopCurrentRunningProgram();

            // A task without programs is not started, and both menu items are turned off.
            if (timingTask[treeSelItem.pPos].TimingTask.Count > 0)
            {
                StartupTask();
            }
            else
            {
                curExeTimingTask = -1;
                pmentActiveCtl.IsEnabled = false;
                pmentStopRunCtl.IsEnabled = false;
                MessageBox.Show(this.FindResource("panel_uprogramanone") as string, "", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        private void pmentActiveCtl_Click(object sender, RoutedEventArgs e)
        {
            ActiveTimging();
        }

        public void StopTimingTask()
        {
            bool needPrompt = false;
            // With no row selected, or nothing active to stop, the user is told no task is
            // running.
            if (!LookforSelTaskOrProgram(ref treeSelItem)||treeSelItem.pPos >= timingTask.Count)
            {
                needPrompt = true;
            }

            if (needPrompt == false)
            {
                needPrompt = StopCurrentRunningProgram();
            }

            if (needPrompt == true)
            {
                MessageBox.Show(this.TryFindResource("panel_nonetimtaskrunp") as string, this.TryFindResource("pangel_TIPS") as String, MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        private void pmentStopRunCtl_Click(object sender, RoutedEventArgs e)
        {
            StopTimingTask();
        }

        private void PlaySpecifyProgramCtl()
        {
            if (lstViewTaskProgramInfoList.SelectedIndex == -1)
            {
                return;
            }

            CUserTimingContext prTemp = lstViewTaskProgramInfoList.SelectedItem as CUserTimingContext;
            if (timingProcess != null)
            {

                // For a stopped program with no active task, the user is asked first, and a yes
                // starts the task at the cursor before the program runs.
                if (prTemp.RunningFlag == 0)
                {
                    bool runflag = true;
                    if (curExeTimingTask == -1)
                    {
                        if (MessageBox.Show(this.FindResource("panel_updnotrunp") as string, "", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                        {
                            runflag = false;
                        }
                        else
                        {
                            StartupTask();
                        }
                    }
                    if (runflag == true)
                    {
                        // Refused when the network parameters list no adapter.
                        if (CCommParameter.netPar.netCard.adapterInformation.Count == 0)
                        {
                            MessageBox.Show(this.TryFindResource("startup_invalidateneterr") as string, this.TryFindResource("operation_errp") as string, MessageBoxButton.OK, MessageBoxImage.Error);
                            return;
                        }
                         timingProcess.ExecuteSpeicfyProgaram(prTemp, localIP);
                         if (CCommParameter.enableRecLogFlag)
                            {
                                string log = "[ " + prTemp.ProgramName + " ] " + this.TryFindResource("panel_tpmstop") as string + " " + this.TryFindResource("panel_tpexe") as string;
                                CCommParameter.LogInstance.WriteLog(log);
                            }
                    }
                }
                else
                {
                    // A running program is stopped, and the stop menu item is enabled.
                    if (!pmentStopRunCtl.IsEnabled)
                    {
                        pmentStopRunCtl.IsEnabled = true;
                    }
                    timingProcess.StopSpecifyProgram(prTemp);
                    if (CCommParameter.enableRecLogFlag)
                    {
                        string log = "[ " + prTemp.ProgramName + " ] " + this.TryFindResource("panel_tpmstop") as string + " " + this.TryFindResource("panel_tpstop") as string;
                        CCommParameter.LogInstance.WriteLog(log);
                    }
                }
            }
        }

        private void lstViewTaskProgramInfoList_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (CLogonInfo.curUsers[CLogonInfo.CurUserIndex].LevelEditTimingProgram == 0)
            {
                return;
            }
            PlaySpecifyProgramCtl();
        }

        private void pmenuExecuteCtl_Click(object sender, RoutedEventArgs e)
        {
            PlaySpecifyProgramCtl();
        }

        private void pmenuStopCtl_Click(object sender, RoutedEventArgs e)
        {
            if (lstViewTaskProgramInfoList.SelectedIndex == -1)
            {
                return;
            }

            CUserTimingContext prTemp = lstViewTaskProgramInfoList.SelectedItem as CUserTimingContext;
            // Only a running program is stopped.
            if (timingProcess != null && prTemp.RunningFlag == 1)
            {
                timingProcess.StopSpecifyProgram(prTemp);
            }
        }

        private void ProExeStatusRetun(CTimingProgramExeSt runningst)
        {
            int pos = 0;
            // Reports are ignored unless a task is active.
            if ((curExeTimingTask == -1) || (curExeTimingTask >= timingTask.Count))
            {
                return;
            }

            // The report is matched by program name within the active task; pos is that program's
            // index.
            foreach (var item in timingTask[curExeTimingTask].TimingTask)
            {
                if (item.ProgramName == runningst.programName)
                {
                    // Running sets the flag to 1 and shows the running icon.
                    if (runningst.pesE == ProgramExeStEnum.PROGRAM_RUNNING)
                    {
                        timingTask[curExeTimingTask].TimingTask[pos].RunningFlag = 1;
                        timingTask[curExeTimingTask].TimingTask[pos].ExeStStr = Properties.Settings.Default.strDfSTIconPPath;
                    }
                    else
                    {
                        // States other than running or stop are errors. They are logged with their
                        // message and shown in a box when manualOrAutoProgram is above zero; every
                        // non-running state clears the flag and restores the icon.
                        if (runningst.pesE != ProgramExeStEnum.PROGRAM_STOP)
                        {
                            CCommParameter.LogInstance.WriteLog("[ " + CLogonInfo.curUsers[CLogonInfo.CurUserIndex].UserName + " ] " + this.TryFindResource("panel_runtimingerrorp") + " " + this.TryFindResource(errorPrompt[(int)runningst.pesE]));

                            if (runningst.manualOrAutoProgram > 0)
                            {
                                MessageBox.Show(this.TryFindResource(errorPrompt[(int)runningst.pesE]) as string, this.TryFindResource("pangel_TIPS") as String, MessageBoxButton.OK, MessageBoxImage.Error);
                            }
                        }
                        timingTask[curExeTimingTask].TimingTask[pos].RunningFlag = 0;
                        timingTask[curExeTimingTask].TimingTask[pos].ExeStStr = Properties.Settings.Default.strDfSTIconPath;
                    }

                    if (timingProgramErrorInfoHandlerMsg != null && CommFunction.autoCtl.ShowTimingExeInfo > 0)
                    {
                        timingProgramErrorInfoHandlerMsg(runningst);
                    }
                    break;
                }
                pos++;
            }
        }

        #endregion

        #region  播音文件拖动

        private ListBoxItem GetListViewItem(int index)
        {
            // Returns null until the list has generated its item containers.
            if (lviewProgramSourceCtl.ItemContainerGenerator.Status != GeneratorStatus.ContainersGenerated)
            {
                return null;
            }
            return lviewProgramSourceCtl.ItemContainerGenerator.ContainerFromIndex(index) as ListBoxItem;
        }

        private Boolean IsMouseOverListItem(Visual target)
        {
            // The item's bounds and the mouse position are both taken relative to the item.
            Rect bounds = VisualTreeHelper.GetDescendantBounds(target);
            Point mousePos = MouseUtilities.GetMousePosition(target);
            return bounds.Contains(mousePos);
        }

        private void lviewProgramSourceCtl_DragOver(object sender, DragEventArgs e)
        {
            timeItemUnderDragCursor = -1;
            // Only move drags look for a target, and the row under the cursor becomes selected.
            if (e.Effects == DragDropEffects.Move)
            {
                for (int i = 0; i < lviewProgramSourceCtl.Items.Count; ++i)
                {
                    ListBoxItem item = GetListViewItem(i);
                    if (item != null && IsMouseOverListItem(item))
                    {
                        timeItemUnderDragCursor = i;
                        lviewProgramSourceCtl.SelectedIndex = i;
                        break;
                    }
                }
            }
        }

        private void lviewProgramSourceCtl_Drop(object sender, DragEventArgs e)
        {
            CAudioFileInfo data = (CAudioFileInfo)e.Data.GetData(typeof(CAudioFileInfo));
            if (data == null)
            {
                return;
            }

            // The dragged song's index is found by identity in the list.
            int lastNub = lviewProgramSourceCtl.Items.IndexOf(data);
            // No target, or a drop on the same row, changes nothing.
            if ((this.timeItemUnderDragCursor == -1) || (this.timeItemUnderDragCursor == lastNub))
            {
                return;
            }

            // For example, with songs A, B, C, D and A dropped on row 2: removing index 0 leaves
            // B, C, D, and inserting at 2 gives B, C, A, D.
            int curNub = this.timeItemUnderDragCursor;
            CAudioFileInfo data1 = timingTask[treeSelItem.pPos].TimingTask[treeSelItem.subPos].PlaySongList[lastNub];
            timingTask[treeSelItem.pPos].TimingTask[treeSelItem.subPos].PlaySongList.RemoveAt(lastNub);
            timingTask[treeSelItem.pPos].TimingTask[treeSelItem.subPos].PlaySongList.Insert(curNub, data1);
            lviewProgramSourceCtl.SelectedIndex = curNub;
            // The reordered play list is written back to the store.
            XmlOperation.MdfTimingProgramAttributeTune(timingTask[treeSelItem.pPos].TimingTask[treeSelItem.subPos].PlaySongList, timingTask[treeSelItem.pPos].TaskId, treeSelItem.subPos);
        }

        private void lviewProgramSourceCtl_MouseMove(object sender, MouseEventArgs e)
        {
            // A drag starts only on the first move after a press inside the list with a song
            // selected. The flag is cleared after any move, so later moves do not start another
            // drag.
            if (timeBtnPushFlag)
            {
                if ((lviewProgramSourceCtl.SelectedIndex != -1) && (e.LeftButton == MouseButtonState.Pressed))
                {
                    CAudioFileInfo data = lviewProgramSourceCtl.SelectedItem as CAudioFileInfo;
                    if (data != null)
                    {
                        DragDrop.DoDragDrop(lviewProgramSourceCtl, data, DragDropEffects.Move);
                    }
                }
            }
            timeBtnPushFlag = false;
        }

        private void lviewProgramSourceCtl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            timeBtnPushFlag = true;
        }

        private void lviewProgramSourceCtl_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            timeBtnPushFlag = false;
        }

        private void lviewProgramSourceCtl_MouseLeave(object sender, MouseEventArgs e)
        {
            timeBtnPushFlag = false;
        }

        #endregion

        private void ckboxStopTimeEnalbeCtl_Click(object sender, RoutedEventArgs e)
        {
            int stopflag = 0;
            // The checkbox enables the stop-time box and button and stores flag 1 or 0.
            tboxStopTimeCtl.IsEnabled = (bool)ckboxStopTimeEnalbeCtl.IsChecked;
            btnMdfStopTCtl.IsEnabled = (bool)ckboxStopTimeEnalbeCtl.IsChecked;
            if ((bool)ckboxStopTimeEnalbeCtl.IsChecked)
            {
                stopflag = 1;               
            }
            else
            {
                stopflag=0;                
            }           
            timingTask[treeSelItem.pPos].TimingTask[treeSelItem.subPos].StopTimeFlag = stopflag;
            XmlOperation.MdfTimingProgramAttribute(XmlOperation.npTPAttirbue[20], stopflag.ToString(), treeSelItem.pPos, treeSelItem.subPos);
        }

        private void btnMdfSampleParameter_Click(object sender, RoutedEventArgs e)
        {
            NetTaskAdvCfg advcfg = new NetTaskAdvCfg(new IPEndPoint(timingTask[treeSelItem.pPos].TimingTask[treeSelItem.subPos].GrpIP, timingTask[treeSelItem.pPos].TimingTask[treeSelItem.subPos].GrpPort), timingTask[treeSelItem.pPos].TimingTask[treeSelItem.subPos].fmt);

            // The callback copies the group address, the port and the sample format from the
            // dialog when it reports a change, parsing the dialog's text.
            advcfg.userMdfMulParaMsg += new EventHandler(delegate(object msg, EventArgs evn)
                {
                    timingTask[treeSelItem.pPos].TimingTask[treeSelItem.subPos].GrpIP = IPAddress.Parse(advcfg.tboxMulAdr.Text);
                    timingTask[treeSelItem.pPos].TimingTask[treeSelItem.subPos].GrpPort = int.Parse(advcfg.tboxMulPort.Text);
                    timingTask[treeSelItem.pPos].TimingTask[treeSelItem.subPos].fmt.samplePreSec = advcfg.sampleFormat.samplePreSec;
                    timingTask[treeSelItem.pPos].TimingTask[treeSelItem.subPos].fmt.bitSampleDeep = advcfg.sampleFormat.bitSampleDeep;
                    timingTask[treeSelItem.pPos].TimingTask[treeSelItem.subPos].fmt.sampleChannel = advcfg.sampleFormat.sampleChannel;
                    timingTask[treeSelItem.pPos].TimingTask[treeSelItem.subPos].fmt.samplePktLen = advcfg.sampleFormat.samplePktLen;
                    timingTask[treeSelItem.pPos].TimingTask[treeSelItem.subPos].fmt.enable_rec_flag = advcfg.sampleFormat.enable_rec_flag;
                });
          
            // After the dialog closes, all seven attributes are written, whether or not the
            // callback ran.
            advcfg.ShowDialog();
            XmlOperation.MdfTimingProgramAttribute(XmlOperation.npTPAttirbue[11], timingTask[treeSelItem.pPos].TimingTask[treeSelItem.subPos].GrpIP.ToString(), treeSelItem.pPos, treeSelItem.subPos);
            XmlOperation.MdfTimingProgramAttribute(XmlOperation.npTPAttirbue[12], timingTask[treeSelItem.pPos].TimingTask[treeSelItem.subPos].GrpPort.ToString(), treeSelItem.pPos, treeSelItem.subPos);
            XmlOperation.MdfTimingProgramAttribute(XmlOperation.npTPAttirbue[21], timingTask[treeSelItem.pPos].TimingTask[treeSelItem.subPos].fmt.samplePreSec.ToString(), treeSelItem.pPos, treeSelItem.subPos);
            XmlOperation.MdfTimingProgramAttribute(XmlOperation.npTPAttirbue[22], timingTask[treeSelItem.pPos].TimingTask[treeSelItem.subPos].fmt.bitSampleDeep.ToString(), treeSelItem.pPos, treeSelItem.subPos);
            XmlOperation.MdfTimingProgramAttribute(XmlOperation.npTPAttirbue[23], timingTask[treeSelItem.pPos].TimingTask[treeSelItem.subPos].fmt.sampleChannel.ToString(), treeSelItem.pPos, treeSelItem.subPos);
            XmlOperation.MdfTimingProgramAttribute(XmlOperation.npTPAttirbue[24], timingTask[treeSelItem.pPos].TimingTask[treeSelItem.subPos].fmt.samplePktLen.ToString(), treeSelItem.pPos, treeSelItem.subPos);
            XmlOperation.MdfTimingProgramAttribute(XmlOperation.npTPAttirbue[26], (timingTask[treeSelItem.pPos].TimingTask[treeSelItem.subPos].fmt.enable_rec_flag?1:0).ToString(), treeSelItem.pPos, treeSelItem.subPos);         
        }

        public void RunTimingDet(int id)
        {
            // The check is only passed on while an active task passes TimingWorkTaskDet.
            if (curExeTimingTask >= 0 &&TimingWorkTaskDet() == true)
            {
                timingProcess.DetCurTimingIncludeSpecifyId(id);
            }
        }

        public bool TimingWorkTaskDet()
        {
            // True only when the index is valid, the node is stored, the process exists and the
            // task's status is above 0.
            if (curExeTimingTask >= 0 && (object)oldTreeItem != null && timingProcess != null && curExeTimingTask < timingTask.Count && timingTask[curExeTimingTask].TaskStatus > 0)
            {
                return true;
            }
            return false;
        }

        public void ExportTimingProgramToExcel()
        {
            // With no tasks, the user is told there is nothing to export.
            if (timingTask.Count == 0)
            {
                MessageBox.Show(this.TryFindResource("panel_importprogramnonep") as string, this.TryFindResource("pangel_TIPS") as string, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
            Microsoft.Win32.SaveFileDialog saveFileDialog1 = new Microsoft.Win32.SaveFileDialog();
            saveFileDialog1.Filter = "xls files (*.xlsx)|*.xlsx|(*.xls)|*.xls";
            saveFileDialog1.Title = "Save to a xls file.";
            saveFileDialog1.FileName = this.TryFindResource("timingtaske_exfname") as string;
            // FilterIndex is 1-based, so 2 preselects the "*.xls" entry.
            saveFileDialog1.FilterIndex = 2;
            saveFileDialog1.RestoreDirectory = true;
            if (saveFileDialog1.ShowDialog() == true)
            {
                LTimeProcessWndPrompt ltpwp = new LTimeProcessWndPrompt();
                if (ltpwp.InitTimingTaskExportUI(saveFileDialog1, timingTask))
                {
                    ltpwp.ShowDialog();
                }
            }
        }

        private void ImportCallAddTimgingTask(object obj)
        {
            CUserTimingTask newT = obj as CUserTimingTask;
            try
            {
                // Same unique-id rule as AddTimingTask.
                newT.TaskId = timingTask.Count + 1;
                for (int i = 0; i < timingTask.Count; i++)
                {
                    if (timingTask[i].TaskId == newT.TaskId)
                    {
                        newT.TaskId++;
                        i = -1;
                    }
                }

                // An unnamed task gets the default name plus its id. A task whose name already
                // exists is skipped without a message.
                if (newT.TaskName == null)
                {
                    newT.TaskName = Properties.Settings.Default.strDfTName + newT.TaskId.ToString();
                }
                else
                {
                    for (int i = 0; i < timingTask.Count; i++)
                    {
                        if (timingTask[i].TaskName == newT.TaskName)
                        {
                            return;
                        }
                    }
                }

                // Model and tree changes go through the page's dispatcher at Send priority, and
                // the store is written afterwards.
                this.Dispatcher.Invoke(DispatcherPriority.Send, (ThreadStart)(() =>
                {
                    newT.TreeNode = CommFunction.GetTreeView(newT.TaskName, Properties.Settings.Default.strDfTIconPath, PSubActiveEnum.TITLE_ITEMS, eDisplayImageSize.IMAGE_SIZE_32);
                    timingTask.Add(newT);

                    tvTTListCtl.Items.Add(newT.TreeNode);

                    newT.TreeNode.IsSelected = true;
                }));
                XmlOperation.AddTimingTask(newT.TaskName, newT.TaskId);
            }
            catch
            {
                throw;
            }
        }

        private bool ImportTimeDetError(string time)
        {
            // Returns true for a bad time: not three parts, or an hour above 23, a minute above 59
            // or a second above 59. Parts that do not parse count as 0; for example, "25:00:00" is
            // bad.
            string[] stemp = time.Split(':');
            if (stemp.Count() != 3)
            {
                return true;
            }
            else
            {
                int hour, min, second;
                int.TryParse(stemp[0], out hour);
                int.TryParse(stemp[1], out min);
                int.TryParse(stemp[2], out second);
                if (hour > 23 || min > 59 || second > 59)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Validates one imported program and adds it to the task of its own name. Rows failing a
        /// check are logged and skipped.
        /// </summary>
        private void ImportCallAddProgram(ref object obj)
        {
            CIXTimingTaskPara nprogram = obj as CIXTimingTaskPara;
            bool isRightData = true;
            string logmsg;
            // The log line starts with the user, the file and the row index; the failing field's
            // name is appended below.
            logmsg = logmsg = "[ " + CLogonInfo.curUsers[CLogonInfo.CurUserIndex].UserName + " ] " + this.TryFindResource("panel_importprogramp") + " ' " + nprogram.fileName + " ' -> ' " + nprogram.programIndex.ToString() + " ' => [ ";
            
            // The task of the program's name. The selection is pointed at it only when the
            // program is added, so the edit calls below and the XML write use that task, and a
            // refused or repeated row leaves the selection as it was.
            int taskPos = timingTask.Count - 1;
            // When no later task matches, the search stops at index 0 without comparing it, so the
            // first task takes the program.
            while (taskPos > 0 && timingTask[taskPos].TaskName != nprogram.taskName)
            {
                taskPos--;
            }

            // Nothing is imported while there are no tasks.
            if (timingTask.Count > 0)
            {
                // Checks run in order and stop at the first failure: start time, stop time when
                // StopTimeFlag is above 0, ExeMode up to 3, SIndex up to 2, PlayMode up to 4,
                // group address, group port, sample rate, bit depth and volume up to 100.
                if (nprogram.utC.StrStartupTime == null || ImportTimeDetError(nprogram.utC.StrStartupTime))
                {
                    logmsg += (this.TryFindResource("timingtaske_htitlest") as string).ToLower();
                    isRightData = false;
                }

                if (isRightData && nprogram.utC.StopTimeFlag > 0 && ImportTimeDetError(nprogram.utC.StrStopTime))
                {
                    logmsg += (this.TryFindResource("timingtaske_htitlestpt") as string).ToLower();
                    isRightData = false;
                }

                if (isRightData && nprogram.utC.ExeMode > 3)
                {
                    logmsg += (this.TryFindResource("timingtaske_htitleem") as string).ToLower();
                    isRightData = false;
                }

                if (isRightData && nprogram.utC.SIndex > 2)
                {
                    logmsg += (this.TryFindResource("timingtaske_htitleas") as string).ToLower();
                    isRightData = false;
                }

                if (isRightData && nprogram.utC.PlayMode > 4)
                {
                    logmsg += (this.TryFindResource("timingtaske_htitlepm") as string).ToLower();
                    isRightData = false;
                }

                // Every row, valid or not, gets the loop-back address setting and port 1127 as its
                // target.
                nprogram.utC.TIpAdr = IPAddress.Parse(Properties.Settings.Default.strLoopAdr);
                nprogram.utC.TPort = 1127;
                IPAddress chkIpa;
                if (isRightData && !IPAddress.TryParse(nprogram.utC.GrpIP.ToString(), out chkIpa))
                {
                    logmsg += (this.TryFindResource("timingtaske_htitlemip") as string).ToLower();
                    isRightData = false;
                }

                if (isRightData)
                {
                    int val;
                    if (!int.TryParse(nprogram.utC.GrpPort.ToString(), out val))
                    {
                        logmsg += (this.TryFindResource("timingtaske_htitlemport") as string).ToLower();
                        isRightData = false;
                    }
                }

                // Only sample rates of 8000, 16000 and 48000 are accepted.
                if (isRightData && nprogram.utC.fmt.samplePreSec != 8000 &&
                    nprogram.utC.fmt.samplePreSec != 16000 &&
                    nprogram.utC.fmt.samplePreSec != 48000)
                {
                    logmsg += (this.TryFindResource("netPlayAdvSampleCfgFe") as string).ToLower();
                    isRightData = false;
                }

                // Only bit depths of 8 and 16 are accepted.
                if (isRightData && nprogram.utC.fmt.bitSampleDeep != 8 &&
                    nprogram.utC.fmt.bitSampleDeep != 16)
                {
                    logmsg += (this.TryFindResource("netPlayAdvSampleCfgBW") as string).ToLower();
                    isRightData = false;
                }

                if (isRightData && nprogram.utC.Vol > 100)
                {
                    logmsg += (this.TryFindResource("timingtaske_htitlevol") as string).ToLower();
                    isRightData = false;
                }
                // A refused row is logged with its failing field and skipped.
                if (!isRightData)
                {
                    CCommParameter.LogInstance.WriteLog(logmsg + " ] " + this.TryFindResource("timingtaske_importverr") + ".");
                    return;
                }
                // A program whose name already exists in the task is skipped silently.
                foreach (var item in timingTask[taskPos].TimingTask)
                {
                    if (item.ProgramName == nprogram.utC.ProgramName)
                    {
                        return;
                    }
                }
                treeSelItem.pPos = taskPos;
                treeSelItem.pFlag = true;
                treeSelItem.subPos = 0;
                treeSelItem.subFlag = false;
                // Through the dispatcher: tree item, model, panel, file durations, store and
                // finally selection of the new row, which keeps tree and list aligned.
                this.Dispatcher.Invoke(DispatcherPriority.Send, (ThreadStart)(() =>
                {
                    timingTask[treeSelItem.pPos].TreeNode.Items.Add(CommFunction.GetTreeView(nprogram.utC.ProgramName, Properties.Settings.Default.strDfSTIconPath, PSubActiveEnum.SUB_TITLE_ITEM, eDisplayImageSize.IMAGE_SIZE_32));
                    timingTask[treeSelItem.pPos].TimingTask.Add(nprogram.utC);
                    UpdateUI(nprogram.utC);
                    timingTask[treeSelItem.pPos].TreeNode.IsExpanded = true;
                    ParseAudioFile(nprogram.utC, 0, true);
                    lbProgramSongCtnCtl.Content = nprogram.utC.PlaySongList.Count.ToString();

                    lbTotalPlayTime.Content = string.Format("{0:D2}:{1:D2}:{2:D2}", nprogram.utC.TotalPlayTime / 3600, (nprogram.utC.TotalPlayTime / 60) % 60, nprogram.utC.TotalPlayTime % 60);

                    XmlOperation.AddTimingProgram(nprogram.utC, timingTask[treeSelItem.pPos].TaskId);
                    (timingTask[treeSelItem.pPos].TreeNode.Items[timingTask[treeSelItem.pPos].TimingTask.Count - 1] as TreeViewItem).IsSelected = true;
                }));
                // Counts the programs added, on the object passed in.
                nprogram.importProgramCtn++;
            }
        }

        public void ImportTimingProgramFromExcel()
        {
            List<string> importInfoList = new List<string>();

            Microsoft.Win32.OpenFileDialog op = new Microsoft.Win32.OpenFileDialog();
            op.Filter = "timing |*.xlsx;*.xls;";
            if (op.ShowDialog() == true)
            {
                LTimeProcessWndPrompt ltpwp = new LTimeProcessWndPrompt();
                // The dialog reads the file. While it is open, its two callbacks add each task and
                // each program through the methods above.
                ltpwp.InitImportTimingTaskUI(op, timingTask);
                ltpwp.AddTaskHandlerMsg += new EventHandler(delegate(object m, EventArgs ev)
                {
                    ImportCallAddTimgingTask(m);
                });
                ltpwp.AddProgramHandlerMsg += new EventHandler(delegate(object m, EventArgs ev)
                {
                    ImportCallAddProgram(ref m);
                });
                ltpwp.ShowDialog();
                ltpwp.AddTaskHandlerMsg -= new EventHandler(delegate(object m, EventArgs ev)
                {
                    ImportCallAddTimgingTask(m);
                });
                ltpwp.AddProgramHandlerMsg -= new EventHandler(delegate(object m, EventArgs ev)
                {
                    ImportCallAddProgram(ref m);
                });
            }
        }
    }
}
