/*
 * Keeps one process-wide log object that does three jobs: it appends timestamped lines to a daily
 * text file, loads a chosen day's log into an observable list for the UI, and deletes stored log
 * folders. The first getLogInstance call fixes the base folder and file prefix for all later use.
 * WriteLog writes under op_logs, while GetSystemLog and ClearSystemLog work on the logs folder,
 * which holds year-month subfolders of prefix_day files. WriteLog swallows file errors, and the
 * other two record them through CreateLogFiles.
 */
using SelmeTro.WavToMp3;
using System;
using System.Collections.ObjectModel;
using System.Text;
using System.Windows;
using System.IO;

namespace SelmeTro
{
    /// <summary>
    /// 系统日志实例
    /// </summary>
    public class CSystemLog
    {

        /// <summary>
        /// The single shared instance, created lazily by getLogInstance.
        /// </summary>
        private static CSystemLog m_log = null;

        /// <summary>
        /// Holds the full path of the file last written or looked up.
        /// </summary>
        private string m_LogFilePath = "";  //日志文件地址
        /// <summary>
        /// Folder names are appended to this value without a separator, so it must end with one, as
        /// in C:\app\.
        /// </summary>
        private string m_logPath = "";
        private string m_logFilePrefix = "";

        //系统UI界面日志显示列表流
        public ObservableCollection<String> sysLogContent;
        private CSystemLog(string filePath, string logFilePrefix)
        {
            m_logPath = filePath;
            m_logFilePrefix = logFilePrefix;
            sysLogContent = new ObservableCollection<string>();
        }

        public static CSystemLog getLogInstance(string filePath=null, string logFilePrefix="log") 
        {
            if (null == m_log)
            {
                if (filePath == null) 
                {
                    filePath= ((AppDomain.CurrentDomain.BaseDirectory==null)? "c://" : AppDomain.CurrentDomain.BaseDirectory);
                }
                m_log = new CSystemLog(filePath, logFilePrefix);
            }
            return m_log;
        }
        /// <summary>
        /// 写日志操作，日志保存至文件
        /// </summary>
        /// <param name="logstr"></param>
        public void WriteLog(string logstr) 
        {
            // A 24-hour timestamp with seconds; the file name itself uses only the date.
            string logTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");/*输出记录日志的时间*/
            WriteLog(logTime, logstr);
        }
        /// <summary>
        /// 写日志操作，日志保存至文件
        /// </summary>
        /// <param name="logstr"></param>
        public void WriteLog(string logTime, string logstr) 
        {
            try
            { 
                // One file per calendar day, named year-month-day with zero-padded parts.
                string strTime = DateTime.Now.ToString("yyyy-MM-dd") + ".log";
                string strLogPath = m_logPath + "op_logs\\";

                // With an empty time the message is written alone; otherwise the line reads "time,
                // message".
                if (logTime != "")
                { 
                    logTime += ", ";
                }

                    if (!Directory.Exists(strLogPath))
                    {
                        Directory.CreateDirectory(strLogPath);
                    }
                    m_LogFilePath = strLogPath + strTime;//日志文件完整路径
                    //如果此文件不存在则创建， 存在也不做任何操作
                    if (!File.Exists(strLogPath + strTime))
                    {
                        // Create returns an open stream, so it is closed at once to free the file
                        // for the writer below.
                        File.Create(strLogPath + strTime).Close();
                    }

                // Opened in append mode with UTF-8, so earlier lines are kept. The writer is
                // closed after each line, so the file is not held open between calls.
                StreamWriter stream = new StreamWriter(strLogPath + strTime, true, Encoding.UTF8);
                if (null != stream)
                {
                    stream.WriteLine(logTime + logstr);
                    stream.Flush();
                    stream.Close();
                }
              
            }
            catch
            {
            }
        }

        /// <summary>
        /// 获取系统日志记录，读指定日志文件，内容缓存在系统UI界面日志列表中
        /// </summary>
        /// <param name="strY"></param>
        /// <param name="strM"></param>
        /// <param name="strD"></param>
        public void GetSystemLog(string strY = null, string strM = null, string strD = null)
        {           
            try
            {
                // Missing parts default to today's values without zero padding, so month 3 becomes
                // "3". Padded input such as "03" therefore points to a different folder.
                if (null == strY) 
                {
                    strY = DateTime.Now.Year.ToString();
                }
                if (null == strM)
                {
                    strM = DateTime.Now.Month.ToString();
                }
                if (null == strD) 
                {
                    strD = DateTime.Now.Day.ToString();
                }

                string strTime = m_logFilePrefix + "_" + strD + ".log";
                // The resulting path is base\logs\Y-M\prefix_D.log; with the default prefix and
                // day 7, the file is log_7.log in that month's folder.
                string strLogPath = m_logPath + "logs\\" + strY + "-" + strM + "\\";
                if (!Directory.Exists(strLogPath))
                {
                    return;
                }

                m_LogFilePath = strLogPath + strTime;

                //当日无日志，不操作
                if (!File.Exists(m_LogFilePath))
                {
                    return;
                }

                StreamReader reader = new StreamReader(m_LogFilePath, Encoding.UTF8);
                if (null != reader)
                {
                    if (sysLogContent == null)
                    {
                        sysLogContent = new ObservableCollection<string>();
                    }
                    // Lines are added to whatever the list already holds, because nothing clears
                    // it first, so reading the same day twice shows its lines twice.
                    while (true)
                    {
                        string temp = reader.ReadLine();
                        if (null == temp)
                        {
                            break;
                        }
                        sysLogContent.Add(temp);
                    }
                    reader.Close();                    
                }
            }
            catch (Exception msg)
            {
                CreateLogFiles logFile = new CreateLogFiles();
                 logFile.ErrorLog(AppDomain.CurrentDomain.BaseDirectory, msg.ToString() + " " + msg.StackTrace + "  " + msg.Source);
            }
        }

        /// <summary>
        /// DEL_ALL_LOG removes the whole logs folder and empties the on-screen list;
        /// DEL_SPCIFY_YEAR_LOG removes only the folders of the year given in strCalendar.
        /// </summary>
        public void ClearSystemLog(string strCalendar, eLogDeleteType delType)
        {
            try
            {
                // Only the logs tree is touched; files that WriteLog placed under op_logs stay.
                string strLogPath = m_logPath + "logs\\";
                if (!Directory.Exists(strLogPath))
                {
                    return;
                }
                if (eLogDeleteType.DEL_ALL_LOG == delType)
                {
                    Directory.Delete(strLogPath,true);
                    if (sysLogContent != null)
                    {
                        sysLogContent.Clear();
                    }
                }
                else if (eLogDeleteType.DEL_SPCIFY_YEAR_LOG == delType)
                {
                    // Only the year's month folders, logs\year-month\, are removed.
                    foreach (string strMonthPath in Directory.GetDirectories(strLogPath, strCalendar + "-*"))
                    {
                        // The pattern year-* matches every folder whose name starts with the given
                        // text and a hyphen. In this branch sysLogContent is left as it is.
                        Directory.Delete(strMonthPath, true);
                    }
                }
                
            }
            catch (Exception e)
            {
                CreateLogFiles logFile = new CreateLogFiles();
                logFile.ErrorLog(AppDomain.CurrentDomain.BaseDirectory, e.ToString() + " " + e.StackTrace + "  " + e.Source);
            }

        }

    }
}
