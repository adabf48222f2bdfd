/*
 * Reads and writes two hidden files in the application base directory. donotdel.src holds license
 * strings, and startupdet.ftd holds a saved user name and password used to skip the logon screen.
 * SftCopyrightInfoDet reads the license file with BinaryReader and fills the caller's list with
 * the outcome. SetSftCopyrighInfo writes a list with BinaryWriter, so both must use the same
 * length-prefixed string order. NotDisplayLogonInterfaceDet reads the saved logon lines and then
 * deletes the file. SetNotDisplayLogonFlag rewrites that file and limits its access to the current
 * user.
 */
#region NAMESPACE
using System;
using System.Collections.Generic;
using System.IO;
using System.Management;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Windows;
using System.Linq;
#endregion
namespace SelmeTro
{
    /// <summary>
    /// 注册表操作类.
    /// </summary>
    public class CRegOperation
    {
        ///<summary>
        ///获取系统版权信息详细.用于判断软件(使用/授权)期限.将这些用于界面的提示用.
        ///正式注册用户返回字符和注册码.未注册用户返回字符(尝试使用版)和机器码(临时使用3天)
        ///</summary>
        public void SftCopyrightInfoDet(ref List<string> codeAndTime)
        {
            // flag means "treat as unregistered". When it is true, the finally block replaces the
            // list with "nonecode" and the hyphenated machine code.
            var flag = false;
            var cfgFile = (AppDomain.CurrentDomain.BaseDirectory == null ? "c://" : AppDomain.CurrentDomain.BaseDirectory) + "donotdel.src";
            // 防止分离CPU序列号和硬盘的软件,所以将两者结合起来
            string mechanicalcode = CCommAES.GetMechanicalCode().Substring(0, 24); // 机器码
            // A missing license file is created empty and hidden. flag is set so the read is
            // skipped and the caller gets the unregistered result.
            if (!File.Exists(cfgFile))
            {
                var sftDet = File.Create(cfgFile);
                File.SetAttributes(cfgFile, FileAttributes.Hidden);
                var sftDetWr = new BinaryWriter(sftDet);
                sftDetWr.Close();
                flag = true;
            }
            try
            {
                if (!flag)
                {
                    // Record layout: [0] a code, [1] a type. When [1] is not "0", three more
                    // strings follow: [2] encrypted start date, [3] encrypted end date, [4] a
                    // check value. A file too short for these reads throws EndOfStreamException,
                    // which the catch turns into the unregistered result.
                    using (var hashDetRd = new BinaryReader(new FileStream(cfgFile, FileMode.Open)))
                    if (hashDetRd != null)
                    {
                        codeAndTime.Clear();
                        var index = hashDetRd.ReadString();
                        if (index != null)
                            codeAndTime.Add(index);
                        index = hashDetRd.ReadString();
                        if (index != null)
                            codeAndTime.Add(index);
                        // index holds the second string here. The value "0" ends the record at two
                        // entries.
                        if (index != "0")
                        {
                            index = hashDetRd.ReadString();
                            if (index != null)
                                codeAndTime.Add(index);

                            index = hashDetRd.ReadString();
                            if (index != null)
                                codeAndTime.Add(index);

                            index = hashDetRd.ReadString();
                            if (index != null)
                                codeAndTime.Add(index);
                        }
                        hashDetRd.Close();
                        // A record with fewer than two entries is deleted, so the next run
                        // recreates it.
                        if (codeAndTime.Count < 2)
                        {
                            flag = true;
                            File.Delete(cfgFile);
                        }
                        else
                        {
                            // 软件码判断
                            if (codeAndTime[1] == "1")
                            {
                                // The check value [4] must equal the re-encrypted concatenation of
                                // the decrypted dates. If [2] decrypts to S and [3] to E, then [4]
                                // must be AesEncode(S + E).
                                if (CCommAES.AesEncode(CCommAES.AesDecode(codeAndTime[2]) // 起始日期+过期日期+仪器厂家
                                    + CCommAES.AesDecode(codeAndTime[3])) != codeAndTime[4])// 软件码
                                {
                                    codeAndTime.Add("Registration code is invalid, please buy the registration code!");
                                    flag = true;
                                }
                                else
                                {
                                    // 判断过期日期
                                    int enddate, starttime;
                                    // Both dates are yyyyMMdd integers. A failed parse leaves 0.
                                    int.TryParse(CCommAES.AesDecode(codeAndTime[3]), out enddate);
                                    int.TryParse(CCommAES.AesDecode(codeAndTime[2]), out starttime);
                                    int nowdate;
                                    // Formatting as yyyy-MM-dd and removing the hyphens gives a
                                    // yyyyMMdd integer, so plain integer comparison orders dates
                                    // correctly.
                                    int.TryParse(DateTime.Now.ToString("yyyy-MM-dd").Replace("-", ""), out nowdate);
                                    codeAndTime.Clear();
                                    // A date outside the start-to-end window deletes the license
                                    // file, shows the message and falls through to the
                                    // unregistered result.
                                    if (starttime > nowdate || nowdate > enddate)
                                    {
                                        File.Delete(cfgFile);
                                        MessageBox.Show("After the software trial period, please buy the authentic edition!", "Message",
                                            MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                        flag = true;
                                    }
                                    else
                                    {
                                        // Registered result: a marker string plus the end date,
                                        // which the caller can display.
                                        codeAndTime.Add("%&*^registereduser@$%");
                                        codeAndTime.Add(enddate.ToString());
                                    }
                                }
                            }
                            else
                            {
                                // 为确保软硬件结合软件码也经过了AES加密,因此使用AES加密机器码然后将机器码转换成字符串，将字符串反转之后判断两者是否合法
                                byte[] bytes = Convert.FromBase64String(CCommAES.AesEncode(mechanicalcode));
                                // The machine code is AES-encrypted, and the Base64 text is
                                // decoded back to raw cipher bytes. Each byte is then incremented
                                // by one; the increment wraps, so 255 becomes 0.
                                for (var i = 0; i < bytes.Count(); i++)
                                {
                                    bytes[i]++;
                                }
                                // The shifted bytes are read with the system default encoding. The
                                // stored code [0] must match this string exactly.
                                var lastcode = System.Text.Encoding.Default.GetString(bytes);
                                // CCommAES.AesEncode(lastcode) 与读取到的aes加密且编码过的的机器码匹配
                                if (codeAndTime[0] == lastcode)
                                {
                                    codeAndTime.Clear();
                                    codeAndTime.Add("%&*^registereduser@$%");
                                }
                                else
                                {
                                    codeAndTime.Clear();
                                    flag = true;
                                }
                            }
                        }
                    }
                }
                // Returning from the try block still runs finally, so a flag set inside the try
                // block still produces the unregistered result.
                return;
            }
            catch
            {
                // Any exception in reading, Base64 decoding, decryption or indexing gives the
                // unregistered result.
                flag = true;
            }
            finally
            {
                if (flag)
                {
                    codeAndTime.Clear();
                    codeAndTime.Add("nonecode");

                    // Each Insert counts positions in the string already lengthened by the earlier
                    // hyphens. So the 24 characters become four groups of six, for example
                    // "AAAAAA-BBBBBB-CCCCCC-DDDDDD".
                    string cnhdlymd = mechanicalcode.Insert(6, "-").Insert(13, "-").Insert(20, "-");
                    codeAndTime.Add(cnhdlymd);
                }
            }
        }

        /// <summary>
        /// 写入系统版权详细
        /// </summary>
        public void SetSftCopyrighInfo(List<string> codeAndTime)
        {
            // A list with fewer than two entries writes nothing and leaves the file unchanged.
            if (codeAndTime.Count()<2)
            {
                return;
            }
            try
            {
                var cfgFile = (AppDomain.CurrentDomain.BaseDirectory == null ? "c://" : AppDomain.CurrentDomain.BaseDirectory)+ "donotdel.src";
                FileStream fileStream;
                BinaryWriter binaryWr;
                if (!File.Exists(cfgFile))
                {
                    fileStream = File.Create(cfgFile);
                    File.SetAttributes(cfgFile, FileAttributes.Hidden);
                    binaryWr = new BinaryWriter(fileStream);
                }
                else
                {
                    // An existing file is opened without truncation, and writing starts at offset
                    // 0.
                    fileStream = File.Open(cfgFile, FileMode.Open);
                    binaryWr = new BinaryWriter(fileStream);
                }
                if (binaryWr != null)
                {
                    for (var i = 0; i < codeAndTime.Count(); i++)
                    {
                        // Each string is written with a length prefix, in list order, which is the
                        // format SftCopyrightInfoDet reads back with ReadString.
                        binaryWr.Write(codeAndTime[i]);
                    }
                }
                binaryWr.Close();
            }
            catch
            {
            }
        }

        /// <summary>
        /// 取消登陆详细
        /// </summary>
        public void NotDisplayLogonInterfaceDet(ref List<string> userinfo)
        {
            // The list is cleared first, so a missing file leaves the caller with an empty list.
            string logonfilepath = (AppDomain.CurrentDomain.BaseDirectory == null ? "c://" : AppDomain.CurrentDomain.BaseDirectory) + "startupdet.ftd";
            userinfo.Clear();
            if (!File.Exists(logonfilepath))
            {
                return;
            }
            try
            {
                var startup_sr = new StreamReader(logonfilepath);
                if (startup_sr != null)
                {
                    // Reads up to two lines, the user name and then the password, in the order
                    // SetNotDisplayLogonFlag writes them.
                    var s = startup_sr.ReadLine();
                    if (s != null)
                        userinfo.Add(s);
                    s = startup_sr.ReadLine();
                    if (s != null)
                        userinfo.Add(s);
                    startup_sr.Close();
                    if (userinfo.Count == 0)
                    {
                        userinfo.Clear();
                    }
                }
            }
            catch (Exception)
            {
            }
            // The file is deleted after every read, even after a failed one. A saved logon
            // therefore applies only until the next call.
            File.Delete(logonfilepath);
        }

        /// <summary>
        /// 保存不显示登陆界面列表标志.
        /// </summary>
        /// <param name="userInfo">[0]:用户名,[1]:密码</param>
        public void SetNotDisplayLogonFlag(List<string> userInfo)
        {
            try
            {
                // Exactly two entries, user name and password, are required. Any other count
                // returns without writing.
                if (userInfo.Count!=2)
                {
                    return;
                }
                string startupfilepath = (AppDomain.CurrentDomain.BaseDirectory == null ? "c://" : AppDomain.CurrentDomain.BaseDirectory) + "startupdet.ftd";
                if (!File.Exists(startupfilepath))
                {
                    var tmpfile = File.Create(startupfilepath);
                    File.SetAttributes(startupfilepath, FileAttributes.Hidden);
                    tmpfile.Close();
                }
                var startupSecurity = new FileSecurity();
                // Inheritance is turned off and inherited rules are discarded. The only rule left
                // is full control for the current user.
                startupSecurity.SetAccessRuleProtection(true, false);
                startupSecurity.AddAccessRule(new FileSystemAccessRule(WindowsIdentity.GetCurrent().User, FileSystemRights.FullControl, AccessControlType.Allow));
                File.SetAccessControl(startupfilepath, startupSecurity);
                // The Hidden attribute is cleared first because StreamWriter opens the file in
                // create mode, and that fails on a hidden file.
                File.SetAttributes(startupfilepath, FileAttributes.Normal);
                var sw = new StreamWriter(startupfilepath);
                if (sw != null)
                {
                    for (var i = 0; i < userInfo.Count(); i++)
                    {
                        sw.WriteLine(userInfo[i]);
                    }
                    sw.Close();
                }
                // The file is hidden again once both lines are written.
                File.SetAttributes(startupfilepath, FileAttributes.Hidden);
            }
            catch
            {
            }
        }

    }
}
