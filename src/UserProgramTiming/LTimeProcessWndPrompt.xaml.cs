/*
 * Runs one of three background jobs behind a progress window: writing timing tasks to an Excel
 * workbook, reading timing tasks back from one, or writing parsed log lines to a sheet. Each Init
 * method stores its inputs in fields, fills the header labels and progress range on the UI thread,
 * then starts a worker thread. The worker reports through SetProgressBar and synchronous
 * Dispatcher.Invoke calls. When the import, the timing export or a log export with logging enabled
 * succeeds, the worker calls the SubThreadCall delegate to close the window; on failure it writes
 * an error log, shows a red message and leaves the window open. Import hands each parsed task and
 * program to subscribers of AddTaskHandlerMsg and AddProgramHandlerMsg.
 */
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using SelmeTro;
using SelmeTro.Other;
using SelmeTro.TermianlEqtInfo;
using SelmeTro.WavToMp3;
using Microsoft.Win32;

namespace SelmeTro.UserProgramTiming
{
    /// <summary>
    /// LTimeProcessWndPrompt.xaml 的交互逻辑
    /// </summary>
    public partial class LTimeProcessWndPrompt : Window
    {
        /// <summary>
        /// Target file for both exports: the timing export and the log export each open an
        /// ExcelOperation on its FileName.
        /// </summary>
        SaveFileDialog                  ltsfd       = null;

        /// <summary>
        /// Tasks whose programs the timing export writes, one main-sheet row per program.
        /// </summary>
        ObservableCollection<CUserTimingTask>           taskTiming      = null;
        /// <summary>
        /// Log file paths given to InitExLogUI, kept as given, including paths that did not exist
        /// when read.
        /// </summary>
        ObservableCollection<String>                            logfiles        = null;
        /// <summary>
        /// Parsed log lines. Created only when null and then appended to, so a second InitExLogUI
        /// call on the same window adds to the lines already held.
        /// </summary>
        ObservableCollection<CLogDisplay>               logFilesContent = null;

        /// <summary>
        /// Count shown in the header: the number of tasks for the timing export, or the number of
        /// log files for the log export.
        /// </summary>
        int                                          totalTaskCtn       = 0;
        /// <summary>
        /// Program count for the timing export or parsed line count for the log export.
        /// InitTimingTaskExportUI adds to it without resetting it, so it starts from zero only on a
        /// new window.
        /// </summary>
        int                                          totalProgramCtn    = 0;
        /// <summary>
        /// Signature of the close callback that each worker receives as its object argument and
        /// casts back before calling.
        /// </summary>
        private delegate void CallBackCloseWndDelegate();
        /// <summary>
        /// Holds SubThreadCall; each Init method sets it before starting its worker.
        /// </summary>
        CallBackCloseWndDelegate                     cbClosedWnd;

        /// <summary>
        /// Worker for the timing export; the worker sets it back to null when it finishes, whether
        /// it succeeds or fails.
        /// </summary>
        Thread texportthread   = null;
        /// <summary>
        /// Worker for the import; the worker clears it only after a successful import.
        /// </summary>
        Thread timportthread   = null;
        /// <summary>
        /// Worker for the log export; the worker clears it on both success and failure.
        /// </summary>
        Thread logExportThread = null;

        /// <summary>
        /// Delegate type used to marshal SetProgressBar onto the UI thread.
        /// </summary>
        private delegate void SetProgressBarHandle(double value);


        /// <summary>
        /// Raised during import once for each change of task name in the first column. The sender
        /// is a new CUserTimingTask with only TaskName set, the event args are null, and handlers
        /// run on the import worker thread.
        /// </summary>
        public event EventHandler AddTaskHandlerMsg;
        /// <summary>
        /// Raised during import once per data row, after all its columns have parsed. The sender is
        /// the same CIXTimingTaskPara on every call, so a handler that keeps the object sees later
        /// rows' values; the success log reads importProgramCtn from it.
        /// </summary>
        public event EventHandler AddProgramHandlerMsg;
        
        /// <summary>
        /// Workbook chosen for import. Its FileName is the file opened and shown, and FileNames[0]
        /// appears in the success log line.
        /// </summary>
        private  OpenFileDialog oPenDlg = null;

        /// <summary>
        /// Only builds the XAML; one of the three Init methods must be called before the window
        /// does any work.
        /// </summary>
        public LTimeProcessWndPrompt()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Starts the timing export unless no task holds a program. The progress maximum is
        /// programs plus one because the worker steps once after the main sheet and once per
        /// program: tasks with 3 and 2 programs give a maximum of 6, with the bar at 1 after the
        /// main sheet and at 2 to 6 after each program.
        /// </summary>
        public bool InitTimingTaskExportUI(SaveFileDialog sfd, ObservableCollection<CUserTimingTask> tp)
        {
            taskTiming = tp;
            ltsfd = sfd;

            lbWndTypeCtl.Content = TryFindResource("timingtaske_extimingtask") as string;
            // LINQ Count over the collection; the task count only appears in the header text.
            totalTaskCtn = tp.Count();

            foreach (CUserTimingTask tt in taskTiming)
            {
                totalProgramCtn += tt.TimingTask.Count();
            }
            // Tasks with no programs also land here. The window is closed before returning false,
            // so the caller must not use it afterwards.
            if (0 == totalProgramCtn)
            {
                MessageBox.Show(TryFindResource("timingtaske_programnoneerrorp") as string, TryFindResource("pangel_TIPS") as string, MessageBoxButton.OK,
                                     MessageBoxImage.Asterisk);
                this.Close();
                return false;
            }
            // Header text joined from resource strings and the two counts.
            lbTotalTaskProgramText.Content = " ' " + totalTaskCtn.ToString() + " ' " + TryFindResource("timingtaske_programnonp1") + ", " +  TryFindResource("timingtaske_programnonp") + " ' " + totalProgramCtn.ToString() + " ' "+ TryFindResource("timingtaske_programnonp2") + " ...";
            progressbDisplay.Maximum = totalProgramCtn+1;
            progressbDisplay.Minimum = 0;

            cbClosedWnd = SubThreadCall;
            // A fresh window has no worker yet. Interrupt on an earlier worker takes effect only
            // when that thread blocks, waits or sleeps; it does not stop it at once.
            if (texportthread != null)
            {
                texportthread.Interrupt();
            }
            // The lambda passes the close delegate as a plain object; the worker casts it back to
            // CallBackCloseWndDelegate.
            texportthread = new Thread(() => { TimingExportThread(cbClosedWnd); });
            texportthread.Start();
            return true;
        }

        /// <summary>
        /// Starts the import worker. No maximum is set here because the row count is only known
        /// once the worker has read the sheet, and any failure is reported inside the window rather
        /// than to the caller.
        /// </summary>
        public void InitImportTimingTaskUI(OpenFileDialog opdl, ObservableCollection<CUserTimingTask> tp)
        {
            taskTiming = tp;
            oPenDlg = opdl;

            lbWndTypeCtl.Content = TryFindResource("timingtaske_importtimingtask") as string;
            // Shows the chosen file path while the worker analyses it.
            lbTotalTaskProgramText.Content = TryFindResource("timingtaske_importfilsanalyzed") as string + " ' " + oPenDlg.FileName + " ' ...";
            progressbDisplay.Minimum = 0;

            cbClosedWnd = SubThreadCall;
            if (timportthread != null)
            {
                timportthread.Interrupt();
            }
            timportthread = new Thread(() => { TimingImportThread(cbClosedWnd); });
            timportthread.Start();
        }

        /// <summary>
        /// Reads every log file on the calling thread before the worker starts, so large logs delay
        /// the window here, not in the worker.
        /// </summary>
        public void InitExLogUI(SaveFileDialog sfd, ObservableCollection<string> logFullFiles)
        {
            logfiles = logFullFiles;
            ltsfd    = sfd;

            lbWndTypeCtl.Content = TryFindResource("timingtaske_exsyslog") as string;

            // Counts every path given, including ones skipped below because the file is missing.
            totalTaskCtn = logFullFiles.Count;


            if (logFilesContent == null)
            {
                logFilesContent = new ObservableCollection<CLogDisplay>();
            }

            foreach (string logfilename in logFullFiles)
            {
                // A missing file is skipped silently; it stays in the file count shown in the
                // header.
                if (System.IO.File.Exists(logfilename) == false)
                {
                    continue;
                }

                // Each file is read as UTF-8, one line at a time, and disposed after its last
                // line.
                using (System.IO.StreamReader readLogWav = new System.IO.StreamReader(logfilename, Encoding.UTF8))
                {
                    String logwavLine;

                    while ((logwavLine = readLogWav.ReadLine()) != null)
                    {
                        CLogDisplay tempToLog = new CLogDisplay();
                        // The first comma splits time from content and anything after a second
                        // comma is dropped: "t1,started,extra" gives time "t1" and content
                        // "started". Lines without a comma are skipped.
                        String[] tempLogToVal = logwavLine.Split(',');
                        if (tempLogToVal.Count() > 1)
                        {
                            tempToLog.StrLogTime = tempLogToVal[0];
                            tempToLog.StrLogContent = tempLogToVal[1];
                            logFilesContent.Add(tempToLog);
                        }
                    }
                }
            }
            // Includes lines kept from any earlier call, since the collection is not cleared.
            totalProgramCtn = logFilesContent.Count();
            lbTotalTaskProgramText.Content = TryFindResource("panel_logexitemsP") as string +" ' " + totalTaskCtn.ToString() + " ' " +  TryFindResource("panel_logsfile") + " ' , ' " + totalProgramCtn.ToString() + " ' " + TryFindResource("panel_logexitemsrP") + " ...";
            // The label starts at 1 before the worker writes its first row.
            lbCurProcessTaskProgramText.Content = TryFindResource("timingtaske_programnonp3") as string + " ' 1 ' ...";

            // Maximum equals the line count; the worker sets 1 to N, so the bar fills on the last
            // line. With no lines the maximum is 0.
            progressbDisplay.Maximum = totalProgramCtn;
            progressbDisplay.Minimum = 0;

            cbClosedWnd = SubThreadCall;
            if (logExportThread != null)
            {
                logExportThread.Interrupt();
            }
            logExportThread = new Thread(() => { LogExportThread(cbClosedWnd); });
            logExportThread.Start();
        }


        /// <summary>
        /// Workers can call this directly: off the UI thread it re-enters itself through
        /// Dispatcher.Invoke, which waits until the UI thread has set the value.
        /// </summary>
        private void SetProgressBar(double value)
        {
            if (this.Dispatcher.Thread != System.Threading.Thread.CurrentThread)
            {
                this.Dispatcher.Invoke(new SetProgressBarHandle(SetProgressBar), value);
            }
            else
            {
                progressbDisplay.Value = value;
            }
        }

       

        /// <summary>
        /// The workers' close callback. Invoke with Send priority runs Close on the UI thread, and
        /// the worker waits until it returns.
        /// </summary>
        void SubThreadCall()
        {
            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Send, (ThreadStart)delegate()
            {
                this.Close();
            });
        }


        /// <summary>
        /// Reads the main sheet twice: the first pass counts tasks by changes in column 0, and the
        /// second parses every row into a program. Rows of one task must be adjacent, since task
        /// names A, B, A count as three tasks and raise AddTaskHandlerMsg three times. Any
        /// exception ends the import with the red message.
        /// </summary>
        void TimingImportThread(object obj)
        {
            // Number of task-name changes, used only for the header text.
            int taskCtn       = 0;
            // Number shown on the label and bar; it leads the rows parsed by one.
            int cur_p_ctn     = 1;
            // One-based row number handed to subscribers in the parameter object.
            int programIndex  = 1;
            // Set from the row count; it appears in the header and in the success log line.
            int total_program = 0;
            bool errFlag      = false;
            // A single parameter object sent with every AddProgramHandlerMsg call.
            CIXTimingTaskPara  iXParam = new CIXTimingTaskPara();
                 
            // The workbook is disposed when the using block ends, after the catch has run.
            using (ExcelOperation eHelper = new ExcelOperation(oPenDlg.FileName))
            {
                try
                {
                    // Reads the main sheet whose name comes from the same resource the export
                    // uses, with the same true argument.
                    System.Data.DataTable dt = eHelper.ExcelToDataTable(TryFindResource("timingtaske_sheetn") as string, true);
                    
                    // The column count must equal the header list length; otherwise the throw is
                    // caught below and the import ends with the red message.
                    if (dt.Columns.Count != XmlOperation.strExcelTimingContextTableH.Count())
                    {
                        throw new InvalidOperationException(TryFindResource("timingtaske_importfileformalerr") as string);
                    }

                    // Starts as null, so the first row always counts as a new task.
                    string tmepTaskName = null;

                    //The total task_Count
                    foreach (DataRow dr in dt.Rows)
                    {
                        string tempTaskName = dr[0].ToString(); 
                        if (tempTaskName != tmepTaskName)
                        {
                            tmepTaskName = tempTaskName;
                            taskCtn++;
                        }
                    }

                    //Get the Total program Count
                    total_program  = dt.Rows.Count;
                    

                    // Labels and maximum are set on the UI thread; Send priority makes Invoke wait
                    // until they are set.
                    this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Send, (ThreadStart)delegate()
                    {
                        lbTotalTaskProgramText.Content = " ' " + taskCtn.ToString() + " ' " + TryFindResource("timingtaske_programnonp1") + ", " + TryFindResource("timingtaske_programnonp") + " ' " + total_program.ToString() + " ' " + TryFindResource("timingtaske_programnonp2") + " ...";
                        lbCurProcessTaskProgramText.Content = TryFindResource("timingtaske_programnonp4") as string + " ' 1 ' ... ";
                        // The maximum equals the row count and the bar shows the number of the
                        // program being read, so with 5 rows it shows 1 of 5 before any row is read.
                        progressbDisplay.Maximum = dt.Rows.Count;
                    });
                    
                    // Shows 1 before any row is parsed; after row k is parsed the bar and label
                    // show k + 1.
                    SetProgressBar(cur_p_ctn);
                    cur_p_ctn++;
                    // Reset so the second pass detects task changes from the first row again.
                    tmepTaskName = null;

                    //One by One to get every program for a time-task
                    foreach (DataRow dr in dt.Rows)
                    {
                        // A change in column 0 sends a new task to subscribers before any of its
                        // programs.
                        string tempTaskName = dr[0].ToString(); 
                        //Add the task ..............
                       if (tempTaskName != tmepTaskName)
                       {
                          tmepTaskName = tempTaskName;
                           //Add the Task TO the whole current program
                           CUserTimingTask tempUTK = new CUserTimingTask();
                           tempUTK.TaskName = tmepTaskName;

                           // With no subscriber the task is dropped, though its rows are still
                           // parsed.
                           if (AddTaskHandlerMsg != null)
                           {
                               AddTaskHandlerMsg.Invoke(tempUTK, null);
                           }
                        }                  

                        //Initialization the Timing Task
                        CUserTimingContext tempUTC = new CUserTimingContext();
                        // Each row gets a new context object, linked into the shared parameter
                        // object before its columns are parsed.
                        iXParam.utC = tempUTC;
                        iXParam.taskName = tmepTaskName;
                        iXParam.fileName = oPenDlg.FileName;
                        // iXParam is one shared object reused for every row; only utC, taskName,
                        // fileName and programIndex change between rows.
                        iXParam.programIndex = programIndex++;

                        // Column 0 is the task name handled above, so parsing starts at column 1;
                        // the case numbers match the export's column order.
                        int iCount = dr.ItemArray.Count();
                        for (int ilumn = 1; ilumn < iCount; ilumn++)
                        {
                            // Stays true unless a TryParse fails or the header does not match.
                            // Convert errors in the start time column throw instead, which reaches
                            // the same catch.
                            bool chkErrFlag = true;
                            // Each column's header must equal the resource text for that position,
                            // so a sheet whose headers came from different resource text is
                            // rejected.
                            if (dt.Columns[ilumn].ColumnName == TryFindResource(XmlOperation.strExcelTimingContextTableH[ilumn]) as string)
                            {
                                int intTemp;
                                switch (ilumn)
                                {
                                    case 1:
                                        tempUTC.ProgramName = dr[ilumn].ToString();
                                        break;
                                    case 2:
                                        // TryParse sets the flag: text that is not an integer
                                        // leaves ExeMode unset and fails the row below.
                                        if (!(chkErrFlag = Int32.TryParse(dr[ilumn].ToString(), out intTemp)))
                                        {
                                            break;
                                        }
                                        tempUTC.ExeMode = intTemp;
                                        break;
                                    case 3:
                                        tempUTC.StrStartupTime = dr[ilumn].ToString();
                                        // The start time is kept as text and also converted to
                                        // seconds: "08:30:15" gives 8 × 3600 + 30 × 60 + 15 =
                                        // 30615.
                                        string[] tempStartTime = tempUTC.StrStartupTime.Split(':');
                                        // Text without exactly three parts, such as "08:30", keeps
                                        // only the string; StartupTime stays unset and no error is
                                        // raised.
                                        if (tempStartTime.Count() != 3)
                                        {
                                            break;
                                        }
                                        // Convert.ToInt32 throws FormatException for a part that
                                        // is not a number, which ends the import through the
                                        // catch.
                                        tempUTC.StartupTime = Convert.ToInt32(tempStartTime[0]) * 3600 + Convert.ToInt32(tempStartTime[1]) * 60 + Convert.ToInt32(tempStartTime[2]);
                                        break;
                                    case 4:
                                        if (!(chkErrFlag = Int32.TryParse(dr[ilumn].ToString(), out intTemp)))
                                        {
                                            break;
                                        }
                                        tempUTC.StopTimeFlag = intTemp;
                                        break;
                                    case 5:
                                        // The stop time is kept as text only; no seconds value is
                                        // computed for it.
                                        tempUTC.StrStopTime = dr[ilumn].ToString();
                                        break;
                                    case 6:
                                        if (!(chkErrFlag = Int32.TryParse(dr[ilumn].ToString(), out intTemp)))
                                        {
                                            break;
                                        }
                                        tempUTC.SIndex = intTemp;
                                        break;
                                    case 7:
                                        if (!(chkErrFlag = Int32.TryParse(dr[ilumn].ToString(), out intTemp)))
                                        {
                                            break;
                                        }
                                        tempUTC.SourceDevDscIndex = intTemp;
                                        break;
                                    case 8:
                                        if (!(chkErrFlag = Int32.TryParse(dr[ilumn].ToString(), out intTemp)))
                                        {
                                            break;
                                        }
                                        tempUTC.PlayMode = intTemp;
                                        break;
                                    case 9:
                                        IPAddress tempIP;
                                        // The group address must parse as an IP address, or the
                                        // row fails.
                                        if (!(chkErrFlag = IPAddress.TryParse(dr[ilumn].ToString(), out tempIP)))
                                        {
                                            break;
                                        }
                                        tempUTC.GrpIP = tempIP;
                                        break;
                                    case 10:
                                        if (!(chkErrFlag = Int32.TryParse(dr[ilumn].ToString(), out intTemp)))
                                        {
                                            break;
                                        }
                                        tempUTC.GrpPort = intTemp;
                                        break;
                                    case 11:
                                        if (!(chkErrFlag = Int32.TryParse(dr[ilumn].ToString(), out intTemp)))
                                        {
                                            break;
                                        }
                                        tempUTC.fmt.samplePreSec = intTemp;
                                        break;
                                    case 12:
                                        if (!(chkErrFlag = Int32.TryParse(dr[ilumn].ToString(), out intTemp)))
                                        {
                                            break;
                                        }
                                        tempUTC.fmt.bitSampleDeep = intTemp;
                                        break;
                                    case 13:
                                        if (!(chkErrFlag = Int32.TryParse(dr[ilumn].ToString(), out intTemp)))
                                        {
                                            break;
                                        }
                                        tempUTC.AudioPri = intTemp;
                                        break;
                                    case 14:
                                        if (!(chkErrFlag = Int32.TryParse(dr[ilumn].ToString(), out intTemp)))
                                        {
                                            break;
                                        }
                                        // Values above 255 are not rejected; in the default
                                        // unchecked context the byte cast keeps the low 8 bits, so
                                        // 300 becomes 44.
                                        tempUTC.Vol = (byte)intTemp;
                                        break;
                                    case 15:
                                        // Column 15 holds the name of a song sheet that the export
                                        // wrote; that sheet is read from the same workbook.
                                        DataTable exSonglist = new DataTable();
                                        exSonglist = eHelper.ExcelToDataTable(dr[ilumn].ToString(), true);
                                        // A null result means no songs for this program and no
                                        // error.
                                        if (exSonglist == null)
                                        {
                                            break;
                                        }
                                        // A song sheet with the wrong column count fails the whole
                                        // import.
                                        if ( (exSonglist.Columns.Count != XmlOperation.strExcelTimingTuneTableH.Count() ) )
                                        {
                                            throw new InvalidOperationException(TryFindResource("timingtaske_importfileformalerr") as string);
                                        }
                                        foreach (DataRow dr1 in exSonglist.Rows)
                                        {
                                            CAudioFileInfo tempAudio = new CAudioFileInfo();
                                            // Column 0 of the song sheet is the running number the
                                            // export writes, so reading starts at column 1; each
                                            // matching column writes Name, so the last one wins.
                                            for (int iCount1 = dr1.ItemArray.Count(), ilumn1 = 1; ilumn1 < iCount1; ilumn1++)
                                            {
                                                if (exSonglist.Columns[ilumn1].ColumnName == TryFindResource(XmlOperation.strExcelTimingTuneTableH[ilumn1]) as string)
                                                {
                                                    tempAudio.Name = dr1[ilumn1].ToString();                                                    
                                                }
                                                else
                                                {
                                                    throw new InvalidOperationException(TryFindResource("timingtaske_importfileformalerr") as string);
                                                }
                                            }
                                            // One entry per song-sheet row, in sheet order.
                                            tempUTC.PlaySongList.Add(tempAudio);
                                        }
                                        break;
                                    case 16:
                                        DataTable exTerminal = new DataTable();
                                        // Column 16 holds the name of a terminal sheet, read the
                                        // same way as the song sheet.
                                        exTerminal = eHelper.ExcelToDataTable(dr[ilumn].ToString(), true);
                                        if (exTerminal == null)
                                        {
                                            break;
                                        }
                                        if (exTerminal.Columns.Count !=  XmlOperation.strExcelTimingTerminalTableH.Count() )
                                        {
                                            throw new InvalidOperationException(TryFindResource("timingtaske_importfileformalerr") as string);
                                        }
                                        foreach (DataRow dr1 in exTerminal.Rows)
                                        {
                                            CGrpEqtInfo tempEqtInfo = new CGrpEqtInfo();
                                            // Columns 1 to 6 map to name, address, ID, type,
                                            // extension type and zone status, in the order the
                                            // export writes them.
                                            for (int iCount1 = dr1.ItemArray.Count(), ilumn1 = 1; ilumn1 < iCount1; ilumn1++)
                                            {
                                                if (exTerminal.Columns[ilumn1].ColumnName == TryFindResource(XmlOperation.strExcelTimingTerminalTableH[ilumn1]) as string)
                                                {
                                                    switch (ilumn1)
                                                    {
                                                        case 1:
                                                            tempEqtInfo.tName = dr1[ilumn1].ToString();
                                                            break;
                                                        case 2:
                                                            IPAddress tempTerminalIP;
                                                            // Parse results in this inner loop land in
                                                            // chkErrFlag, which is tested only after column 16
                                                            // has been fully processed.
                                                            if (!(chkErrFlag = IPAddress.TryParse(dr1[ilumn1].ToString(), out tempTerminalIP)))
                                                            {
                                                                break;
                                                            }
                                                            tempEqtInfo.tIP = tempTerminalIP;
                                                            break;
                                                        case 3:
                                                            if (!(chkErrFlag = Int32.TryParse(dr1[ilumn1].ToString(), out intTemp)))
                                                            {
                                                                break;
                                                            }
                                                            tempEqtInfo.tID = intTemp;
                                                            break;
                                                        case 4:
                                                            if (!(chkErrFlag = Int32.TryParse(dr1[ilumn1].ToString(), out intTemp)))
                                                            {
                                                                break;
                                                            }
                                                            tempEqtInfo.tType = intTemp;
                                                            break;
                                                        case 5:
                                                            if (!(chkErrFlag = Int32.TryParse(dr1[ilumn1].ToString(), out intTemp)))
                                                            {
                                                                break;
                                                            }
                                                            tempEqtInfo.ExtType = intTemp;
                                                            break;
                                                        case 6:
                                                            if (!(chkErrFlag = Int32.TryParse(dr1[ilumn1].ToString(), out intTemp)))
                                                            {
                                                                break;
                                                            }
                                                            // Same byte cast as the volume column: values above
                                                            // 255 keep only their low 8 bits.
                                                            tempEqtInfo.ZoneSelStatuse = (byte)intTemp;
                                                            break;
                                                        // Columns beyond the sixth are ignored when their
                                                        // header matches.
                                                        default:
                                                            break;
                                                    }
                                                }
                                                else
                                                {
                                                    throw new InvalidOperationException(TryFindResource("timingtaske_importfileformalerr") as string);
                                                }
                                            }
                                            tempUTC.OutTerminalList.Add(tempEqtInfo);
                                        }
                                        break;
                                    default:
                                        break;
                                }
                            }
                            else
                            {
                                // A header mismatch in the main sheet is an error even when the
                                // cell itself is valid.
                                chkErrFlag = false;
                            }

                            // Aborts the whole import. Tasks and rows raised before the bad row
                            // have already reached subscribers and are not taken back.
                            if (chkErrFlag == false)
                            {
                                throw new InvalidOperationException(TryFindResource("timingtaske_importfileformalerr") as string);
                            }
                        }

                        //Invoke the action Add the Program
                        if (AddProgramHandlerMsg != null)
                        {
                            // Raised only after every column of the row has passed.
                            AddProgramHandlerMsg.Invoke(iXParam, null);
                        }

                        SetProgressBar(cur_p_ctn);
                        // Invoke waits for the UI thread, so the label reads cur_p_ctn before the
                        // increment below.
                        this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Send, (ThreadStart)delegate()
                        {
                            lbCurProcessTaskProgramText.Content = TryFindResource("timingtaske_programnonp4") as string + " ' " + cur_p_ctn.ToString() + " ' ...";
                        });
                        cur_p_ctn++;
                    }
                }
                catch (Exception ex)
                {
                    //program error
                    cur_p_ctn--;

                    //Write Log For Error
                    errFlag = true;
                    // The exception text, stack and source go to an error log under the
                    // application base directory.
                    CreateLogFiles clfslogs = new CreateLogFiles();
                    clfslogs.ErrorLog(System.AppDomain.CurrentDomain.BaseDirectory, ex.ToString() + " " + ex.StackTrace + "  " + ex.Source);

                }
            }
                   
            // On failure the window stays open with the red message and timportthread keeps its
            // reference.
            if(errFlag == true )
            {
                this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Send, (ThreadStart)delegate()
                {
                    lbCurProcessTaskProgramText.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("Red"));
                    lbCurProcessTaskProgramText.HorizontalAlignment = HorizontalAlignment.Center;
                    lbCurProcessTaskProgramText.Content = TryFindResource("timingtaske_exporterror") as string;
                });
            }
            else
            {
                // The success entry is written only when logging is on, under the name of the
                // current user.
                if (CCommParameter.enableRecLogFlag)
                {
                    CCommParameter.LogInstance.WriteLog("[ " + CLogonInfo.curUsers[CLogonInfo.CurUserIndex].UserName + " ] " + TryFindResource("panel_importprogramp") + " => ' " + oPenDlg.FileNames[0] + " ' " + TryFindResource("timingtaske_programnonp") + " ' " + total_program + " ' " + TryFindResource("timingtaske_importokinfo") + " ' " + iXParam.importProgramCtn.ToString() + " '.");                  
                }

                (obj as CallBackCloseWndDelegate)();
                // Cleared only after the close callback has returned.
                timportthread = null;
            }
        }

        

        /// <summary>
        /// Writes the program sheet first, then a song sheet and a terminal sheet for each program
        /// that has any. On success it shows the green message for one second and closes; on error
        /// it keeps the window open with the red message.
        /// </summary>
        public void TimingExportThread(object obj)
        {
            // The workbook at the save path is opened here and disposed at the end of the using
            // block.
            using (ExcelOperation eHelper = new ExcelOperation(ltsfd.FileName))
            {
                bool errFlag = false;
                try
                {
                    // Counts steps: 1 for the main sheet, then one per program, matching the
                    // maximum set in InitTimingTaskExportUI.
                    int cur_p_ctn = 1;

                    this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Send, (ThreadStart)delegate()
                    {
                        lbCurProcessTaskProgramText.Content = TryFindResource("timingtaske_programnonp3") as string  + " ' 1 ' ... ";
                    });

                    // The file is opened before any sheet is added.
                    eHelper.OpenExcelFile(true);

                    int ilumn;
                    DataTable dt = new DataTable();
                    
                    //Add "Programe Message"
                    for (ilumn = 0; ilumn < XmlOperation.strExcelTimingContextTableH.Count(); ilumn++)
                    {
                        // Every column is a string column, so all values below are converted to
                        // text.
                        dt.Columns.Add(TryFindResource(XmlOperation.strExcelTimingContextTableH[ilumn]) as string, System.Type.GetType("System.String"));
                    }

                    // One-based task number used in song and terminal sheet names.
                    int i = 1;
                    foreach (CUserTimingTask tt in taskTiming)
                    {
                        for (ilumn = 0; ilumn < tt.TimingTask.Count(); ilumn++)
                        {
                            // Seventeen values in the order the import's cases 0 to 16 read. The
                            // last two are sheet names, the prefix plus task and program numbers,
                            // so task 2, program 3 gives the prefix plus "2-3"; an empty list
                            // writes "no".
                            dt.Rows.Add(tt.TaskName,
                                                tt.TimingTask[ilumn].ProgramName,
                                                tt.TimingTask[ilumn].ExeMode.ToString(),
                                                tt.TimingTask[ilumn].StrStartupTime,
                                                tt.TimingTask[ilumn].StopTimeFlag.ToString(),
                                                tt.TimingTask[ilumn].StrStopTime,
                                                tt.TimingTask[ilumn].SIndex.ToString(),
                                                tt.TimingTask[ilumn].SourceDevDscIndex.ToString(),
                                                tt.TimingTask[ilumn].PlayMode.ToString(),
                                                tt.TimingTask[ilumn].GrpIP.ToString(),
                                                tt.TimingTask[ilumn].GrpPort.ToString(),
                                                tt.TimingTask[ilumn].fmt.samplePreSec.ToString(),
                                                tt.TimingTask[ilumn].fmt.bitSampleDeep.ToString(),
                                                tt.TimingTask[ilumn].AudioPri.ToString(),
                                                tt.TimingTask[ilumn].Vol.ToString(),
                                                tt.TimingTask[ilumn].PlaySongList.Count() > 0 ? (TryFindResource("timingtaske_htitletls") as string + i.ToString() + "-" + (ilumn+1).ToString()) : "no",
                                                tt.TimingTask[ilumn].OutTerminalList.Count() > 0 ? (TryFindResource("timingtaske_htitletlt") as string + i.ToString() + "-" + (ilumn+1).ToString()) : "no"
                                                );
                        }
                        // Advances once per task, so program numbers restart at 1 in each task.
                        ++i;
                    }

                    // Writes the main sheet, passing the two sheet-name prefixes as well.
                    eHelper.AddSheetAndContext(dt, TryFindResource("timingtaske_sheetn") as string, TryFindResource("timingtaske_htitletls") as string, TryFindResource("timingtaske_htitletlt") as string);
            
                    // First step: the main sheet is done.
                    SetProgressBar(cur_p_ctn);
                    cur_p_ctn++;

                    this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Send, (ThreadStart)delegate()
                    {
                        lbCurProcessTaskProgramText.Content = TryFindResource("timingtaske_programnonp3") as string + " ' " + cur_p_ctn.ToString() + " ' ...";
                    });
 
                    //Save the Task
                    i = 1;
                    // Same loop order as above, so i and ilumn rebuild the exact sheet names
                    // written into the main sheet.
                    foreach (CUserTimingTask tt in taskTiming)
                    {
                        for (ilumn = 0; ilumn < tt.TimingTask.Count(); ilumn++)
                        {
                            //Save the Song-Naem list for every programe
                            if (tt.TimingTask[ilumn].PlaySongList.Count() > 0)
                            {
                                // One song sheet per program that has songs.
                                DataTable dtSonglist = new DataTable();

                                for (int ilumn1 = 0; ilumn1 < XmlOperation.strExcelTimingTuneTableH.Count(); ilumn1++)                                
                                {
                                    dtSonglist.Columns.Add(TryFindResource(XmlOperation.strExcelTimingTuneTableH[ilumn1]) as string, System.Type.GetType("System.String"));
                                }

                                for (int ilumn1 = 0; ilumn1 < tt.TimingTask[ilumn].PlaySongList.Count(); ilumn1++)
                                {
                                    // Running number and song name; the import skips the number in
                                    // column 0.
                                    dtSonglist.Rows.Add((ilumn1 + 1).ToString(),  tt.TimingTask[ilumn].PlaySongList[ilumn1].Name);
                                }
                                eHelper.AddSheetAndWSongTerminal(dtSonglist, TryFindResource("timingtaske_htitletls") as string + i + "-" + (ilumn + 1) , false);
                            }

                            if (tt.TimingTask[ilumn].OutTerminalList.Count() > 0)
                            {
                                // One terminal sheet per program that has output terminals.
                                DataTable tmTerminal = new DataTable();

                                for (int ilumn1 = 0; ilumn1 < XmlOperation.strExcelTimingTerminalTableH.Count(); ilumn1++)
                                {
                                    tmTerminal.Columns.Add(TryFindResource(XmlOperation.strExcelTimingTerminalTableH[ilumn1]) as string, System.Type.GetType("System.String"));
                                }

                                for (int ilumn1 = 0; ilumn1 < tt.TimingTask[ilumn].OutTerminalList.Count(); ilumn1++)
                                {
                                    // Number, then name, address, ID, type, extension type and
                                    // zone status, the order the import reads in columns 1 to 6.
                                    tmTerminal.Rows.Add((ilumn1 + 1).ToString(),
                                                                    tt.TimingTask[ilumn].OutTerminalList[ilumn1].tName,
                                                                    tt.TimingTask[ilumn].OutTerminalList[ilumn1].tIP.ToString(),
                                                                    tt.TimingTask[ilumn].OutTerminalList[ilumn1].tID.ToString(),
                                                                    tt.TimingTask[ilumn].OutTerminalList[ilumn1].tType.ToString(),
                                                                    tt.TimingTask[ilumn].OutTerminalList[ilumn1].ExtType.ToString(),
                                                                    tt.TimingTask[ilumn].OutTerminalList[ilumn1].ZoneSelStatuse .ToString()
                                                                       );
                                }
                                // Same naming as the song sheet but with the terminal prefix, so
                                // the two names differ even for the same program.
                                eHelper.AddSheetAndWSongTerminal(tmTerminal, TryFindResource("timingtaske_htitletlt") as string + i + "-" + (ilumn+1) , true);
                            }


                            // Steps once per program, including programs that got no extra sheets.
                            SetProgressBar(cur_p_ctn);
                            cur_p_ctn++;
                            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Send, (ThreadStart)delegate()
                            {
                                lbCurProcessTaskProgramText.Content = TryFindResource("timingtaske_programnonp3") as string  + " ' " + cur_p_ctn.ToString() + " ' ...";
                            });
                        }
                        ++i;
                    }
                    // Saving inside the try lets a failed save show the export error.
                    eHelper.CloseExcelFile();
                }
                catch (Exception ex)
                {
                    errFlag = true;
                    CreateLogFiles clflogs = new CreateLogFiles();
                    clflogs.ErrorLog(System.AppDomain.CurrentDomain.BaseDirectory, ex.ToString() + " " + ex.StackTrace + "  " + ex.Source);
                }
                finally
                {
                    // After a failure while building, this saves what was written and closes the
                    // workbook; after the save above it does nothing.
                    eHelper.CloseExcelFile();
                }

                // The success entry names the file path and the current user and is written only
                // when logging is on.
                if (false == errFlag)
                {
                    if (CCommParameter.enableRecLogFlag)
                        CCommParameter.LogInstance.WriteLog(" [ " + CLogonInfo.curUsers[CLogonInfo.CurUserIndex].UserName + " ] " + TryFindResource("panel_exportprogramp") + " => < " + ltsfd.FileName + " >. ");
                    this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Send, (ThreadStart)delegate()
                    {
                        lbCurProcessTaskProgramText.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("Green"));
                        lbCurProcessTaskProgramText.HorizontalAlignment = HorizontalAlignment.Center;
                        lbCurProcessTaskProgramText.Content = TryFindResource("timingtaske_exportok") as string;
                    });
                    Thread.Sleep(1000);
                }
                else
                {
                    this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Send, (ThreadStart)delegate()
                    {
                        lbCurProcessTaskProgramText.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("Red"));
                        lbCurProcessTaskProgramText.HorizontalAlignment = HorizontalAlignment.Center;
                        lbCurProcessTaskProgramText.Content = TryFindResource("timingtaske_exporterror") as string;
                    });
                    // Failure clears the field and returns before the close callback, so the red
                    // message stays visible.
                    texportthread = null;
                    return;
                }

                (obj as CallBackCloseWndDelegate)();
                // Cleared after the close callback returns.
                texportthread = null;
            }
        }

        /// <summary>
        /// Builds one sheet with a row for each parsed log line, then writes it with AddLogToExcel.
        /// A failure shows the export error and leaves the window open, as the timing export does.
        /// </summary>
        public void LogExportThread(object obj)
        {
            // Opens the same save path used by the timing export, for a separate job.
            using (ExcelOperation eHelper = new ExcelOperation(ltsfd.FileName))
            {
                bool errFlag = false;
                try
                {
                    // Step shown on bar and label, one per log line.
                    int cur_p_ctn = 1;
                    int ilumn = 0;;
                    DataTable dt = new DataTable();
  
                    //Add "Programe Message"
                    for (ilumn = 0; ilumn < XmlOperation.strExcelSysLogTableH.Count(); ilumn++)
                    {
                        // One string column per header in the log header list; each row fills the
                        // first two.
                        dt.Columns.Add(TryFindResource(XmlOperation.strExcelSysLogTableH[ilumn]) as string, System.Type.GetType("System.String"));
                    }

                    // Iterates the lines parsed in InitExLogUI, which must not change while this
                    // runs.
                    foreach (CLogDisplay logl in logFilesContent)
                    {
                        // Time then content, the two fields split from each line.
                        dt.Rows.Add(logl.StrLogTime,logl.StrLogContent);

                        // Bar goes 1 to N with N lines, matching the maximum set in InitExLogUI.
                        SetProgressBar(cur_p_ctn);
                        cur_p_ctn++;

                        this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Send, (ThreadStart)delegate()
                        {
                            lbCurProcessTaskProgramText.Content = TryFindResource("timingtaske_programnonp3") as string + " ' " + cur_p_ctn.ToString() + " ' ...";
                        });
                    }
                    // The whole table is written in one call after all rows are built, so the bar
                    // is full before the write starts.
                    eHelper.AddLogToExcel(dt, TryFindResource("panel_logexitem") as string);
                }
                catch (Exception ex)
                {
                    // The same error log as the other jobs; the red message follows below.
                    errFlag = true;
                    CreateLogFiles clflogs = new CreateLogFiles();
                    clflogs.ErrorLog(System.AppDomain.CurrentDomain.BaseDirectory, ex.ToString() + " " + ex.StackTrace + "  " + ex.Source);
                }

                // When logging is off, no message is shown and the window closes at once.
                if (CCommParameter.enableRecLogFlag && (false == errFlag))
                {
                    // The entry names the user and file, then the green message shows for one
                    // second.
                    CCommParameter.LogInstance.WriteLog(" [ " + CLogonInfo.curUsers[CLogonInfo.CurUserIndex].UserName + " ] " + TryFindResource("panel_exsyslog") + " => < " + ltsfd.FileName + " >. ");
                    this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Send, (ThreadStart)delegate()
                    {
                        lbCurProcessTaskProgramText.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("Green"));
                        lbCurProcessTaskProgramText.HorizontalAlignment = HorizontalAlignment.Center;
                        lbCurProcessTaskProgramText.Content = TryFindResource("panel_exsyslogok") as string;
                    });
                    Thread.Sleep(1000);
                }
                else if (errFlag)
                {
                    // Failure leaves the window open with the export error message.
                    this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Send, (ThreadStart)delegate()
                    {
                        lbCurProcessTaskProgramText.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("Red"));
                        lbCurProcessTaskProgramText.HorizontalAlignment = HorizontalAlignment.Center;
                        lbCurProcessTaskProgramText.Content = TryFindResource("timingtaske_exporterror") as string;
                    });
                    // Cleared before returning, so the exit button has no worker to interrupt.
                    logExportThread = null;
                    return;
                }

                (obj as CallBackCloseWndDelegate)();
                // Cleared after the close callback returns.
                logExportThread = null;
            }
        }

        /// <summary>
        /// Interrupts any worker still referenced, then closes at once without waiting. Interrupt
        /// takes effect only when a worker next blocks, waits or sleeps.
        /// </summary>
        private void btnExitCtl_Click(object sender, RoutedEventArgs e)
        {
            if (texportthread != null)
            {
                texportthread.Interrupt();
            }

            if (timportthread != null)
            {
                timportthread.Interrupt();
            }

            if (logExportThread != null)
            {
                logExportThread.Interrupt();
            }
            this.Close();
        }

    }
}
