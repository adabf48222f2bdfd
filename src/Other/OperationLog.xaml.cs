/*
 * Lists the .log files in the op_logs folder beside the executable and shows the lines of the
 * chosen file as time and content pairs. The user can filter the list by month, delete one file,
 * delete all files, refresh or export. LoadingLogsFiles fills the two name lists that every other
 * handler reads, so the constructor runs it before InitUICtl. When the folder grows past a
 * configured size in megabytes, LoadingLogsFiles starts a background thread that may zip the
 * folder into a backup path and then deletes the folder's files. The delete handlers remove
 * entries from the lists by matching file names.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.IO;
using Odyssey;
using System.Collections.ObjectModel;
using Microsoft.Win32;
using System.Threading;
using SelmeTro.SysCfg;
using SelmeTro.UserProgramTiming;
using SelmeTro.Other.Zip;

namespace SelmeTro.Other
{
	/// <summary>
	/// OperationLog.xaml 的交互逻辑
	/// </summary>
	public partial class OperationLog : Page
	{        
        /// <summary>
        /// logFiles holds the names shown in the list box (only the picked month's while the date
        /// filter is on) and logFullFiles the full paths of all log files, so a shown name is
        /// looked up in logFullFiles by its file name.
        /// </summary>
        public ObservableCollection<string> logFiles;
        public ObservableCollection<string> logFullFiles;
        /// <summary>
        /// Holds the rows of the content list view, one for each line that has a comma. The same
        /// collection is cleared and refilled rather than replaced, so the list view that has it as
        /// ItemsSource sees every change.
        /// </summary>
        public ObservableCollection<CLogDisplay> logFilesContent;

        /// <summary>
        /// Holds the backup thread while it runs; the thread sets this field back to null itself
        /// when it finishes.
        /// </summary>
        public Thread ZipProcessThread = null;
        /// <summary>
        /// Is true from the start of ZipLogFliesProcessThread until its finally block runs.
        /// </summary>
        public bool zipThreadRunFlag = false;

		public OperationLog()
		{
			this.InitializeComponent();
            // LoadingLogsFiles creates the collections before anything in it can throw, so
            // InitUICtl can read logFiles.Count even when the folder is missing.
            LoadingLogsFiles();
            InitUICtl();
		}     

        private bool IsLogFile(string ext)
        {
            // The extension is lower-cased before the comparison, so .LOG and .Log also match; an
            // empty extension never matches.
            string[] a = { ".log" };
            return a.Contains(ext.ToLower());
        }
        /// <summary>
        /// 加载日志文件
        /// </summary>
        public void LoadingLogsFiles()
        {
            // Adds up the bytes of every file in the folder, not only the .log files, and is
            // converted to megabytes further down.
            double fileSize = 0;
            try
            {
                // Each collection is created once and reused on refresh, so the bindings set on
                // earlier loads keep pointing at the same objects.
                if (logFiles == null)
                {
                    logFiles = new ObservableCollection<string>();
                }
                if (logFullFiles == null)
                {
                    logFullFiles = new ObservableCollection<string>();
                }
                if (logFilesContent == null)
                {
                    logFilesContent = new ObservableCollection<CLogDisplay>();
                }
                // GetFiles throws when op_logs is missing. The empty catch then returns before the
                // lists are cleared, so their earlier contents stay shown.
                string filePath = AppDomain.CurrentDomain.BaseDirectory + "op_logs\\";
                string[] vs = Directory.GetFiles(filePath);

                logFullFiles.Clear();
                logFiles.Clear();

                foreach (string v in vs)
                {
                    string extname = Path.GetExtension(v);
                    if (IsLogFile(extname))
                    {
                        logFullFiles.Add(v);
                        logFiles.Add(Path.GetFileName(v));
                    }
                }
                lbLogFiles.ItemsSource = logFiles;
                lvLogContentCtl.ItemsSource = logFilesContent;

                //判断日志文件文件大小，当前支持的量，大于就压缩备份.       
                DirectoryInfo path = new DirectoryInfo(filePath);
                // This GetFiles call has no pattern, so every file in the folder counts toward the
                // size, including files left out of the list.
                foreach (var fileinfo in path.GetFiles())        
                    fileSize += fileinfo.Length;  
                // For example, 3,145,728 bytes gives 3145728 / 1024 / 1024 = 3.0; the division is
                // done in double, so fractions are kept.
                fileSize = fileSize / 1024 / 1024;
                // Bit 0 of logFilesBackAndClrCtl enables the handling, and bits 4 to 7 pick the
                // limit from logFilesSize. For example, a control value of 0x23 selects index 2.
                if ((CommFunction.autoCtl.logFilesBackAndClrCtl & 0x1) > 0 && fileSize > XmlOperation.logFilesSize[((CommFunction.autoCtl.logFilesBackAndClrCtl >> 4) & 0x0f)])  //如果大于设定值(MB)就打包转储.
                {
                    // Clearing the field only drops the reference, and an earlier thread that is
                    // still running keeps going.
                    if (ZipProcessThread != null)
                      ZipProcessThread = null;
                    // The lambda captures filePath, so the thread works on the same folder that
                    // was just listed.
                    ZipProcessThread = new Thread(() => ZipLogFliesProcessThread(filePath));
                    ZipProcessThread.Start();
                }                
            }
            catch
            {
            }
        }        
        /// <summary>
        /// Runs off the UI thread and touches no controls. Errors are swallowed, and the finally
        /// block resets the shared fields either way.
        /// </summary>
        private void ZipLogFliesProcessThread(object path)
        {
            try
            {
                this.zipThreadRunFlag = true;

                string strPath = path as string;
                // An unset backup path falls back to back_logs beside the executable, and that
                // fallback is written back into the shared settings.
                if (CommFunction.autoCtl.strBackupPath == null || CommFunction.autoCtl.strBackupPath == "")
                {
                    CommFunction.autoCtl.strBackupPath = AppDomain.CurrentDomain.BaseDirectory + "back_logs\\";
                }

                // When bit 1 of logFilesBackAndClrCtl is clear, the files are zipped first; when
                // it is set, they are deleted without a backup.
                if ((CommFunction.autoCtl.logFilesBackAndClrCtl&0x02) == 0)  // 打包备份-是
                {
                    ZipClass zipc = new ZipClass();
                    if (!Directory.Exists(CommFunction.autoCtl.strBackupPath))
                    {
                        Directory.CreateDirectory(CommFunction.autoCtl.strBackupPath);
                    }
                    // The timestamp runs down to seconds, so each backup gets its own name; the
                    // format string begins with an underscore, so two underscores follow log_bak.
                    string zipFileName = CommFunction.autoCtl.strBackupPath + ("\\log_bak_" + DateTime.Now.ToString("_yyyy-MM-dd_HH-mm-ss") + ".zip");
                    zipc.ZipFile(strPath, zipFileName);
                }
                // Runs whether or not a zip was made. If zipping throws, the catch skips this step
                // and the logs stay in place.
                ZipClass.DeleteFolderFiles(strPath);
            }
            catch
            {
            }
            finally
            {
                this.zipThreadRunFlag = false;
                this.ZipProcessThread = null;
            }
        }

        /// <summary>
        /// Turns both delete menu items on or off together. Turning them off also empties the shown
        /// content, since no file is then left to show.
        /// </summary>
        private void PopMenuEnableCtl(bool enableFlag)
        {
            pmenuLogDelCtl.IsEnabled = enableFlag;
            pmenuLogEmptCtl.IsEnabled = enableFlag;
            if (!enableFlag)
            {
                logFilesContent.Clear();
            }
        }
        public void InitUICtl()
        {
            // The two branches cover every count, so the menu state always matches whether any
            // file is listed.
            if (logFiles.Count == 0)
            {
                PopMenuEnableCtl(false);
            }
            else if (logFiles.Count > 0)
            {
                PopMenuEnableCtl(true);
            }
        }

        private void lbLogFiles_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (lbLogFiles.SelectedIndex == -1)
                return;
            // Finds the full path by file name, because the list box index only matches
            // logFullFiles when no month filter is active.
            string fullFile = logFullFiles.First(v => Path.GetFileName(v) == logFiles[lbLogFiles.SelectedIndex]);
            if (!File.Exists(fullFile))
                return;
            // The file is read as UTF-8, one line per row.
            StreamReader cFileObject = new StreamReader(fullFile, System.Text.Encoding.UTF8);
            logFilesContent.Clear();
            if (cFileObject != null)
            {
                //如果文件末尾未到，则继续执行..直到到达文件末尾.
                while (true)
                {
                    string cStr = cFileObject.ReadLine();
                    if (cStr == null)
                        break;
                    CLogDisplay log = new CLogDisplay();
                    // Only the first two comma fields are used: for "a,b,c" the time is "a" and
                    // the content is "b". A line with no comma is skipped.
                    string[] strv = cStr.Split(',');
                    if (strv.Count() > 1)
                    {
                        log.StrLogTime = strv[0];
                        log.StrLogContent = strv[1];
                        logFilesContent.Add(log);
                    }
                }
                cFileObject.Close();
            }            
        }
        /// <summary>
        /// 	 * 过滤方式:时间段方式，所选中日期
        /// </summary>
        private void checkboxFilterCtl_Click(object sender, RoutedEventArgs e)
        {
            // The date picker is locked while the filter is on with a date, so the month cannot
            // change under an active filter; with no date picked it stays open to pick one.
            dpTimeFilterCtl.IsEnabled = !(checkboxFilterCtl.IsChecked == true && dpTimeFilterCtl.Text != "");

            if (checkboxFilterCtl.IsChecked == true)
            {
                // With no date picked the filter cannot run yet. Answering Yes only shows and
                // focuses the picker, and the list stays as it was.
                if (dpTimeFilterCtl.Text == "")
                {
                    if (System.Windows.MessageBox.Show(this.TryFindResource("panel_filterseldate") as string, null, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                    {
                        dpTimeFilterCtl.Visibility = Visibility.Visible;
                        dpTimeFilterCtl.Focus();
                    }
                }
                else
                {
                    logFiles.Clear();
                    string strSetDate;
                    // Only the year and month of the picked date take part in the match.
                    DateTime stime = Convert.ToDateTime(dpTimeFilterCtl.Text);
                    strSetDate = stime.ToString("yyyy-MM");
                    foreach (string v in logFullFiles)
                    {
                        string extname = Path.GetExtension(v);
                        if (IsLogFile(extname))
                        {
                            // The first two dash-separated parts of the file name form the key, so
                            // a name like "AAAA-BB-rest.log" gives "AAAA-BB".
                            string[] strv1 = Path.GetFileName(v).Split('-');
                            string strDate1 = strv1[0] + "-" + strv1[1];

                            if (strSetDate == strDate1)
                            {
                                logFiles.Add(Path.GetFileName(v));
                            }
                        }
                    }                   
                    if (logFiles.Count == 0)
                    {
                        logFilesContent.Clear();
                    }
                    else
                    {
                        // Selecting the first match raises SelectionChanged, which loads that
                        // file's lines.
                        lbLogFiles.SelectedIndex = 0;
                    }
                }
            }
            else
            {
                // Unchecking the filter rebuilds the full name list from logFullFiles without
                // reading the folder again.
                logFiles.Clear();
                foreach (string v in logFullFiles)
                {
                    string extname = Path.GetExtension(v);
                    if (IsLogFile(extname))
                    {
                        logFiles.Add(Path.GetFileName(v));
                    }
                }
            }
            // The menu items are only updated for users whose LevelEditLog is above zero; for
            // other users they keep their current state.
            if (CLogonInfo.curUsers[CLogonInfo.CurUserIndex].LevelEditLog > 0)
                PopMenuEnableCtl(logFiles.Count>0? true : false);
        }

        private void pmenuLogReflashCtl_Click(object sender, RoutedEventArgs e)
        {
            LoadingLogsFiles();
            InitUICtl();
        }

        public void DelSelectionLog()
        {
            if (lbLogFiles.SelectedIndex != -1)
            {
                if (System.Windows.MessageBox.Show(this.TryFindResource("panel_logdelsure") as string, this.TryFindResource("panel_logdlgprompt") as string, MessageBoxButton.YesNo, MessageBoxImage.Exclamation) == MessageBoxResult.Yes)
                {
                    // Maps the selected name back to its index in logFullFiles, which can differ
                    // from the list box index while the month filter is on.
                    int fullIndex = logFullFiles.ToList().FindIndex(v => Path.GetFileName(v) == logFiles[lbLogFiles.SelectedIndex]);
                    // If the file is already gone from disk, nothing is removed and its entry
                    // stays listed.
                    if (File.Exists(logFullFiles[fullIndex]))
                    {
                        // The name is saved before removal so it can be written into the operation
                        // log.
                        string log = logFiles[lbLogFiles.SelectedIndex];
                        // The file is deleted first, then its entry is removed from both lists.
                        File.Delete(logFullFiles[fullIndex]);
                        logFullFiles.RemoveAt(fullIndex);
                        // SelectedIndex still points at the deleted entry at this point, because
                        // only logFullFiles has changed so far.
                        logFiles.RemoveAt(lbLogFiles.SelectedIndex);
                        if (logFiles.Count == 0)
                        {
                            PopMenuEnableCtl(false);
                        }
                        //记录删除日志操作
                        if (CCommParameter.enableRecLogFlag)
                            CCommParameter.LogInstance.WriteLog("[ " + (CLogonInfo.curUsers[CLogonInfo.CurUserIndex].UserName) + " ] " + this.TryFindResource("panel_logdeleteCMsg") + " '" + log + " '.");
                    }
                }
            }
            else
            {
                System.Windows.MessageBox.Show(this.TryFindResource("panel_logDelNoneP") as string, this.TryFindResource("pangel_TIPS") as string, MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
        }

        private void pmenuLogDelCtl_Click(object sender, RoutedEventArgs e)
        {
            this.DelSelectionLog();
        }
        public void LogEmpt()
        {
            if (logFullFiles.Count > 0)
            {
                if (System.Windows.MessageBox.Show(this.TryFindResource("panel_logdelsure") as string, this.TryFindResource("panel_logdlgprompt") as string, MessageBoxButton.YesNo, MessageBoxImage.Exclamation) == MessageBoxResult.Yes)
                {
                    // The index only moves past files that are missing from disk. Each deleted
                    // entry is removed in place, so the next one shifts down to i; for example,
                    // three existing files are all deleted while i stays 0.
                    for (int i = 0; i < logFullFiles.Count; )
                    {
                        if (File.Exists(logFullFiles[i]))
                        {
                            File.Delete(logFullFiles[i]);
                            logFullFiles.RemoveAt(i);
                        }
                        else
                        {
                            i++;
                        }
                    }
                    // logFiles is cleared completely, even though entries for files missing from
                    // disk stay in logFullFiles.
                    logFiles.Clear();
                    //记录清空日志操作
                    if (CCommParameter.enableRecLogFlag)
                        CCommParameter.LogInstance.WriteLog("[ " + (CLogonInfo.curUsers[CLogonInfo.CurUserIndex].UserName) + " ] " + this.TryFindResource("panel_logdeleteClearMsg"));
                    // Disabling the menu items also clears the shown content.
                    PopMenuEnableCtl(false);                  
                }
            }
            else
            {
                System.Windows.MessageBox.Show(this.TryFindResource("panel_logDelAllNoneP") as string, this.TryFindResource("pangel_TIPS") as string, MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
        }

        private void pmenuLogEmptCtl_Click(object sender, RoutedEventArgs e)
        {
            LogEmpt();
        }
        public void ExportLogRecord()
        {
            // An empty list triggers one reload before giving up, so files written since the last
            // load can still be exported.
            if (logFullFiles.Count == 0)  //无日志文件.
            {
                LoadingLogsFiles();
                if (logFullFiles.Count == 0)
                {
                    System.Windows.MessageBox.Show(this.TryFindResource("panel_logexnoneP") as string, this.TryFindResource("pangel_TIPS") as string, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return;
                }
            }
            SaveFileDialog saveDialog = new SaveFileDialog();
            // FilterIndex counts from 1, so the value 2 preselects the .xls entry.
            saveDialog.Filter = "xls files (*.xlsx)|*.xlsx|(*.xls)|*.xls";
            saveDialog.Title = "Save to a xls file.";
            saveDialog.FilterIndex = 2;
            saveDialog.RestoreDirectory = true;

            if (saveDialog.ShowDialog() == true)
            {
                LTimeProcessWndPrompt m_LProcessPrompt = new LTimeProcessWndPrompt();
                // The prompt gets logFullFiles rather than logFiles, so the month filter does not
                // narrow what it receives.
                m_LProcessPrompt.InitExLogUI(saveDialog, logFullFiles);
                m_LProcessPrompt.ShowDialog();
            }            
        }
	}
}
