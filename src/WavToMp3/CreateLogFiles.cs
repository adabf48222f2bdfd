/*
 * Appends timestamped error messages to error.log in a folder given by the caller, opening and
 * closing the file on each call.
 */
using System;
using System.IO;
using System.Text;

namespace SelmeTro.WavToMp3
{
    /// <summary>
    /// 错误日志：异常信息追加到指定目录下的 error.log
    /// </summary>
    public class CreateLogFiles
    {
        public void ErrorLog(string sPathName, string sErrMsg)
        {
            try
            {
                // Append mode adds to an existing log, and write errors are swallowed so logging
                // cannot throw to the caller.
                using (StreamWriter sw = new StreamWriter(Path.Combine(sPathName, "error.log"), true, Encoding.UTF8))
                {
                    sw.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + ", " + sErrMsg);
                }
            }
            catch
            {
            }
        }
    }
}
