/*
 * Static helpers shared by the WPF screens and the network layer: key and text-box input checks
 * that put back the previous value and show a message on bad input, start-up registry control,
 * reading audio file details through the Windows Shell, and a family of packet builders for
 * terminals. Most builders fill a byte array that starts with the same two fixed bytes, a zero,
 * CCommParameter.serverGrpNumber, two zeros and a command-group byte. They then append fields with
 * multi-byte numbers in little-endian order and send the array to CCommParameter.grpEP over
 * CCommParameter.gGrpFullDuplex, usually twice, ignoring send errors. Each builder first adds up
 * the exact length of the sections it will write, so the size sum and the write sequence must
 * change together. autoCtl and getInfoTerminal carry state between callers, and autoCtl must be
 * assigned before any method that reads serverID or writes AutoRun.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Net;
using System.Net.Sockets;
using SelmeTro.SysCfg;
using System.Collections.ObjectModel;
using SelmeTro.Other;
using SelmeTro.SystemStartupInterface;
using System.Management;
using Shell32;
using SelmeTro.WavToMp3;
using SelmeTro.TermianlEqtInfo;
using System.Text.RegularExpressions;
using System.Reflection;
using Microsoft.Win32;


namespace SelmeTro
{
    public class CommFunction
    {
        /// <summary>
        /// lifeTimeCtn is 6000 and lifeTimeCtnMax is 600000, written as products; both are plain
        /// shared ints that any caller can change.
        /// </summary>
        public static int lifeTimeCtn = 1000*6;
        public static int lifeTimeCtnMax = 60 * 10 * 1000;
        public static int e_pkt_delay = 500;
        /// <summary>
        /// Set by GetTerminalSdFielsInfoCmd to the terminal whose SD-card file list was last
        /// requested. Each new request replaces it, so only one terminal is held at a time.
        /// </summary>
        public static CTerminalInfo getInfoTerminal = null;

        public static byte stream_type = 8;//RTCP包中标志字节的位置（RTCP_MARK 或 STOP_MARK）
        /// <summary>
        /// A packet shorter than stream_min_len (12) cannot hold a byte at stream_offset (11),
        /// because 12 bytes is the first length that has index 11.
        /// </summary>
        public static byte stream_offset = 11;
        public static byte stream_min_len = 12;

        public static byte stream_l_pkt_ctn = 4;
        public static byte stream_h_pkt_ctn = 25;

        /// <summary>
        /// Shared auto-start settings. AotuLoginCfg writes AutoRun into it, and the TTS trigger and
        /// switch-tune packets read serverID from it, so it must be set before any of those run.
        /// </summary>
        public static CSysAutoCtl autoCtl = null;
        public static byte dhcpRefresh = 0;
        public static byte timing_startup_pri = 200;
        public static byte netPlayPri = 201;//网络点播优先级

        //系统启动界面获取内部数据
        // No "= null": the initializer makes the type initializer load the window type (WPF).
        public static SysStratupInterface stwd;
        public static bool sftAutoResetFlag = false;//上位机定时重启功能
        public static bool sftRebootRunFlag = false;//上位机重启运行中标志位

        public static bool notDisplayUserLogonInterfaceFlag = false;//是否弹出登录菜单

        public static ObservableCollection<CTerminalGroup> terminalGroup = null;

        /// <summary>
        /// Builds a collapsed tree node whose header is a horizontal panel holding an image and a
        /// label. Only nodes under the Group parent get a fixed image height, taken from the
        /// numeric value of size; other images keep their natural height. The image path is used as
        /// a relative URI, so an absolute path makes the Uri constructor throw before the node is
        /// returned.
        /// </summary>
        public static TreeViewItem GetTreeView(string text, string imagePath, PSubActiveEnum pareat, eDisplayImageSize size)
        {
            TreeViewItem itm = new TreeViewItem { IsExpanded = false };
            StackPanel sp = new StackPanel();
            sp.Orientation = Orientation.Horizontal;
            Image img = new Image();
            if (pareat  ==  PSubActiveEnum.Group)
            {
                img.Height =  (int)size;
            }
            img.Source = new BitmapImage(new Uri(imagePath, UriKind.Relative));
            Label lbl = new Label();
            lbl.Content = text;
            lbl.VerticalContentAlignment = System.Windows.VerticalAlignment.Center;
            sp.Children.Add(img);
            sp.Children.Add(lbl);

            itm.Header = sp;

            return itm;
        }

        //获取当前列表框选中项Item
        public static ListBoxItem GetListViewItem(ListView lbi, int index)
        {
             // Containers exist only after the generator reaches ContainersGenerated, so calls
             // made before the list is laid out get null. ContainerFromIndex also returns null for
             // an index without a realized container. The as-cast succeeds for list rows because
             // ListViewItem derives from ListBoxItem.
             if (lbi.ItemContainerGenerator.Status !=GeneratorStatus.ContainersGenerated)
            {
               return null; 
            }

            return lbi.ItemContainerGenerator.ContainerFromIndex(index) as ListBoxItem;
        }

        //鼠标是否在列表区域
        public static bool IsMouseOverListItem(Visual target)
        {
            // GetDescendantBounds measures target and all its visual children in target's own
            // coordinate space, so the mouse point has to be in that same space for Contains to
            // mean anything. Empty bounds contain no point, which gives false.
            Rect bounds = VisualTreeHelper.GetDescendantBounds(target);

            return bounds.Contains(MouseUtilities.GetMousePosition(target));
        }

        //IP地址检查
        public static bool IpAdrValidDet(string strip)
        {
            string[] strdata;
            int tint;

            strdata = strip.Split(new char[] { '.' });
            if (strdata.Count() != 4)
            {
                return false;
            }

            foreach (string str in strdata)
            {
                if (!int.TryParse(str, out tint))
                {
                    return false;
                }
            }

            return true;
        }

        //IP地址输入检查
        public static void KeyIpAdrInputDet(System.Windows.Input.KeyEventArgs e)
        {
            //非数字，不相应按键时
            if ((((e.Key >= Key.D0) && (e.Key <= Key.D9)) ||
                   ((e.Key >= Key.NumPad0) && (e.Key <= Key.NumPad9)) ||
                   (e.Key == Key.Back) || (e.Key == Key.Left) ||
                   (e.Key == Key.Decimal) || (e.Key == Key.Right)))
            {
                // An allowed key pressed with any modifier held, such as Shift+1, is swallowed as
                // well, so the shifted symbols on the digit row cannot be typed.
                if (e.KeyboardDevice.Modifiers != ModifierKeys.None)
                {
                    e.Handled = true;
                }
            }
            else
            {
                // Every other key is swallowed. Dots are allowed only through the keypad Decimal
                // key, so the main-row period key is blocked.
                e.Handled = true;
            }
        }

        //终端寿命输入
        public static bool EqtInputRangeLiveTimeDet(System.Windows.Controls.TextBox tbox, CTerminalInfo tif, int min, int max)
        {
             // The text is parsed as a byte, so non-numeric text or a value above 255 throws and
             // lands in the catch, which puts back the stored value and returns false. A parsed
             // value outside min..max (both inclusive) returns false but leaves the typed text in
             // the box.
             if (tbox.Text != "")
             {
                 try
                 {
                     byte ctl = byte.Parse(tbox.Text);
                     if (ctl < min || ctl > max)
                     {
                         return false;
                     }
                     // Only a changed value is stored and sent with flag 8. That section also
                     // carries the number, priority and DHCP bytes, so those current values are
                     // resent with it.
                     if (tif.EqtLifeTime != ctl)
                     {
                         tif.EqtLifeTime = ctl;
                         SendEqtCfgCmd(tif, tif.EqtIpAdr, tif.EqtPort, 8);
                     }
                 }
                 catch
                 {
                     tbox.Text = tif.EqtLifeTime.ToString();
                     return false;
                 }
             }
             else
             {
                 // Empty input puts back the stored life time and still counts as valid, with
                 // nothing sent.
                 tbox.Text = tif.EqtLifeTime.ToString();
             }
            return true;
        }

        //终端ID范围输入
        public static bool EqtInputRangeEqtIdDet(System.Windows.Controls.TextBox tbox, CTerminalInfo tif, int min, int max)
        { 
            if (tbox.Text != "")
			{
                try
                {
                    int id = int.Parse(tbox.Text);
                    // The lower bound is exclusive and the upper one inclusive: with min 0 and max
                    // 999, "0" is rejected and "999" accepted. An out-of-range number returns
                    // false without restoring the text. Text that does not parse or overflows an
                    // int goes to the catch, which puts back EqtNum.
                    if (id <= min || id > max)
			        {
				        return false;
			        }

                    if (tif.EqtNum != id )
			        {
				        tif.EqtNum = id;
                        // The whole flag-8 section goes out, so the terminal also receives the
                        // current priority, life time and DHCP bytes along with the new number.
                        SendEqtCfgCmd(tif, tif.EqtIpAdr, tif.EqtPort, 8);
			        }
                }
                catch
                {
                    tbox.Text = tif.EqtNum.ToString();
                    return false;
                }
                
			} 
            else
			{
				tbox.Text = tif.EqtNum.ToString();
			}

            return true;
        }

        //终端优先级范围输入
        public static bool EqtInputRangePriDet(System.Windows.Controls.TextBox tbox, CTerminalInfo tif, int min, int max)
        {
            if (tbox.Text != "")
            {
                try
                {
                    int pri = int.Parse(tbox.Text);
                    // Same bounds rule as the ID check: min is exclusive and max inclusive. Bad
                    // text puts back EqtPriority through the catch.
                    if (pri <= min || pri > max)
                    {
                        return false;
                    }

                    if (tif.EqtPriority != pri)
                    {
                        tif.EqtPriority = pri;
                        SendEqtCfgCmd(tif, tif.EqtIpAdr, tif.EqtPort, 8);
                    }
                }
                catch
                {
                    tbox.Text = tif.EqtPriority.ToString();
                    return false;
                }

            }
            else
            {
                tbox.Text = tif.EqtPriority.ToString();
            }

            return true;
        }


        //纯符号输入检查
        public static void KeyInputSpaceDet(System.Windows.Input.KeyEventArgs e)
        {
            if ((((e.Key >= Key.D0) && (e.Key <= Key.D9)) || ((e.Key >= Key.NumPad0) && (e.Key <= Key.NumPad9)) ||
                 (e.Key == Key.Back) || (e.Key == Key.Left) || (e.Key == Key.Right)))
            {
                // Unlike KeyIpAdrInputDet, a digit, Back, Left or Right pressed with a modifier is
                // not swallowed here: Handled is set to false and the key goes on to normal
                // handling. The keypad Decimal key is not in the allowed set.
                if (e.KeyboardDevice.Modifiers != ModifierKeys.None)
                {
                    e.Handled = false;
                }
            }
            else
            {
                e.Handled = true;
            }
        }

        public static int GetEqtId(string eqtinfo)
        {
            int EqtNum;
            int UpDataProType;
            int EqtDevType;
            byte modelSupport = 0;

            // Fields are split on '/', and indexes 3 to 5 are always read, so a string with fewer
            // than six fields throws IndexOutOfRangeException. A field that does not parse reads
            // as 0.
            string[] eqtInfo = eqtinfo.Split('/');

            if (!int.TryParse(eqtInfo[3], out EqtNum))
            {
                EqtNum = 0;
            }

            if (!int.TryParse(eqtInfo[4], out UpDataProType))
            {
                EqtNum = 0;
            }

            if (!int.TryParse(eqtInfo[5], out EqtDevType))
            {
                EqtDevType = 0;
            }

            //（只针对解码器）
            if (UpDataProType == (int)ePTApplicationType.PT_TALKBACK && EqtDevType == (int)DVP9000EquipmentType.DVP_ZONE8)
            {
                if (!byte.TryParse(eqtInfo[6], out modelSupport))
                {
                    modelSupport = 0;
                }

                // For this device pair the seventh field is packed above the number. Fields 3 = 12
                // and 6 = 5 give 12 | (5 << 16) = 327692, so the plain number sits in the low 16
                // bits and the model byte in bits 16 to 23. The seventh field is read only in this
                // case, so shorter strings work for other devices.
                EqtNum = EqtNum | (modelSupport << 16);
            }

            return EqtNum;
        }

        /// <summary>
        /// Fills the detail fields of each list entry from startpos to the end through the Shell32
        /// COM object. For each file the folder is opened with NameSpace and the item is located
        /// with ParseName; GetDetailsOf then returns the text of the given detail column. A null
        /// name leaves the entry unchanged, and a folder that cannot be opened sets every field to
        /// "xx".
        /// </summary>
        public static void ParseAudioFile(ObservableCollection<CAudioFileInfo> tList, int startpos)
        {
            for (int i = startpos; i < tList.Count; i++)
            {
                //媒体时长
                string name = tList[i].Name;

                string stringResult = string.Empty;
                ShellClass shell = new ShellClass();
                if (name != null)
                {
                    Folder dir = shell.NameSpace(Path.GetDirectoryName(name));
                    if (dir == null)
                    {
                        tList[i].Size = "xx";
                        tList[i].Type = "xx";
                        tList[i].Artists = "xx";
                        tList[i].Album = "xx";
                        tList[i].TotalPlayTime = "xx";
                        tList[i].BitRate = "xx";
                        tList[i].ProtectedState = "xx";
                        continue;
                    }
                    FolderItem file = dir.ParseName(Path.GetFileName(name));

                    // Only the seven listed column indexes are read; the loop runs to 30 and skips
                    // the rest. Adding a column means adding its index both to this test and to
                    // the switch below.
                    for (int j = 0; j < 30; j++)
                    {
                        if (j == 1 || j == 2 || j == 6 || j == 14 || j == 27 || j == 28 || j == 29)
                        {
                            stringResult = dir.GetDetailsOf(file, j);//文件属性名 
                        }
                        else
                        {
                            continue;
                        }

                        switch (j)
                        {
                            case 1://size
                                tList[i].Size = stringResult;
                                break;
                            case 2://Type
                                tList[i].Type = stringResult;
                                break;
                            case 6://Artists
                                tList[i].Artists = stringResult;
                                break;
                            case 14://album
                                tList[i].Album = stringResult;
                                break;
                            case 27://TotalPlayTime
                                tList[i].TotalPlayTime = stringResult;
                                break;
                            case 28://BitRate
                                tList[i].BitRate = stringResult;
                                break;
                            case 29://ProtectedState
                                tList[i].ProtectedState = stringResult;
                                break;
                        }
                    }
                }
            }
        }

        //上级除了判断格式是否正确外，还有一个和上一次的保持一致的功能
        //IP地址输入检查
        public static bool IpAdrDet(System.Windows.Controls.TextBox tbox, IPAddress adr, string str)
        {
            // On bad text the warning str is shown, and the previous address is put back when one
            // is given; otherwise the bad text stays. The text is then selected and focused for
            // retyping. Validity here is only IpAdrValidDet's four-integer test.
            if (!IpAdrValidDet(tbox.Text))
            {
                System.Windows.MessageBox.Show(str, "" ,MessageBoxButton.OK, MessageBoxImage.Warning);
				 if (adr != null)
				 {
					 tbox.Text = adr.ToString();
				 }
                tbox.SelectAll();
                tbox.Focus();
                return false;
            }

            return true;
        }

        //终端端口检查
        public static bool EqtPortDet(System.Windows.Controls.TextBox tbox,string b_st, string strMsg)
        {
            int data;

            // Only checks that the text parses as an int; no port range is applied, so "70000" and
            // "-5" pass. On failure b_st, the previous text, is put back.
            if (!int.TryParse(tbox.Text, out data))
            {
                System.Windows.MessageBox.Show(strMsg, "", MessageBoxButton.OK, MessageBoxImage.Warning);
                tbox.Text = b_st;
                tbox.SelectAll();
                tbox.Focus();
                return false;
            }

            return true;
        }

        //设置开机自启动
        //检查当然程序是否已经设置为开机启动
        public static bool IsExistKey(string keyName)
        {
            try
            {
                bool _exist = false;

                // Looks under the HKLM Run key opened for writing, and creates the key when it
                // does not exist. Opening HKLM for writing needs administrator rights, and any
                // exception, including denied access, returns false as if no entry existed.
                RegistryKey LocalKey = Registry.LocalMachine;

                RegistryKey Key = LocalKey.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run", true);
                if (Key == null)
                {
                    Key = LocalKey.CreateSubKey("SOFTWARE").CreateSubKey("Microsoft").CreateSubKey("Windows").CreateSubKey("CurrentVersion").CreateSubKey("Run");
                }

                foreach (var item in Key.GetValueNames())
                {
                    // Names are compared after upper-casing both sides, so "server" matches
                    // "SERVER".
                    if (item.ToUpper() == keyName.ToUpper())
                    {
                        _exist = true;
                        break;
                    }
                }

                return _exist;
            }
            catch
            {
                return false;
            }
        }

        //op：true,自动启动,else，关闭自动启动
        public static bool SelfRunning(bool start, string pro_name, string pro_path)
        {
            //检测registry key是否存在（若为空则容易导致系统崩溃，blue screen）
            //检测流程，在windowlocal machine nature mode 中打开对应的路径找到对应的key，若没找到，则建立这样的key
            try
            {
                RegistryKey LocalKey = Registry.LocalMachine;

                RegistryKey Key = LocalKey.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run", true);
                if (Key == null)
                {
                    LocalKey.CreateSubKey("SOFTWARE//Microsoft//Windows//CurrentVersion//Run");
                }

                // With start true, pro_path is written under pro_name and replaces any existing
                // value. With start false the value is deleted; DeleteValue throws when the name
                // is absent, and that is caught, logged and reported as false.
                if (start)
                {
                    Key.SetValue(pro_name, pro_path);
                    Key.Close();
                }
                else
                {
                    Key.DeleteValue(pro_name);
                    Key.Close();
                }
            }
            catch (Exception e)
            {
                // The exception text, stack trace and source are written to the error log under
                // the application base directory.
                CreateLogFiles errorLog = new CreateLogFiles();
                errorLog.ErrorLog(AppDomain.CurrentDomain.BaseDirectory, e.ToString() + " " + e.StackTrace + "  "+ e.Source);
                return false;
            }

            return true;
        }

        //自动登录配置
        public static void AotuLoginCfg(CheckBox autologin)
        {
            // The registry entry name is the executable's file name cut at its first dot: a
            // location ending in \Server.exe gives "Server", and one ending in My.App.exe gives
            // "My".
            string startupPath = System.Reflection.Assembly.GetExecutingAssembly().Location;

            string[] nameStr = startupPath.Split('\\');

            string[] processName = nameStr[nameStr.Count() - 1].Split('.');

            bool isExit = false;

            autoCtl.AutoRun = (byte)((autologin.IsChecked == true) ? 1 : 0);
            isExit = IsExistKey(processName[0]);

            // The registry is changed only when it disagrees with the checkbox: checked with no
            // entry adds it, and unchecked with an entry removes it. When both already agree,
            // nothing is written.
            if (autoCtl.AutoRun > 0)
            {
                if (!isExit)
                { SelfRunning(true, processName[0], startupPath); }
            }
            else
            {
                if (isExit)
                {
                    SelfRunning(false, processName[0], startupPath);//自动重启，不启动
                }
            }

            // The new AutoRun value, "1" or "0", is saved through XmlOperation in every case,
            // including when SelfRunning returned false.
            XmlOperation.MdfSystemAutoCfgInfo(autoCtl, 1, autoCtl.AutoRun.ToString());
        }

        //监听群组组播
        public static void PaGrpKeepLive()
        {
            int cmdpos = 0;

            // gGrpTxBufList serves only as a readiness test here: when it is null nothing is sent,
            // even though the packet is built in a local array.
            if (CCommParameter.gGrpTxBufList == null)
            {
                return;
            }

            byte[] gTxBuf = new byte[8];

            // Eight bytes: 2, then 87, then six zeros, which in the layout noted below fill the
            // four reserved bytes and the two-byte total length.
            gTxBuf[cmdpos++] = 2;
            gTxBuf[cmdpos++] = 87;

            gTxBuf[cmdpos++] = 0;
            gTxBuf[cmdpos++] = 0;
            gTxBuf[cmdpos++] = 0;
            gTxBuf[cmdpos++] = 0;
            gTxBuf[cmdpos++] = 0;
            gTxBuf[cmdpos++] = 0;
            //包格式
            // msg_flag | cmd | 预留(4 byte)| total_len(2 byte)

            try
            {
                // Sent twice over the group socket. A send exception is swallowed, so a failed
                // keep-alive goes unreported.
                for (int i = 2; i > 0; i--)
                {
                    CCommParameter.gGrpFullDuplex.Send(gTxBuf, gTxBuf.Length, CCommParameter.grpEP);
                }
            }
            catch
            {
            }
        }

        //音量远程控制
        public static void SendTerminalVolControl(byte variableVal, ushort[] id, byte cmd)
        {
            int offset = 0;

            if (CCommParameter.gGrpTxBufList == null)
            {
                return;
            }

            // Eleven fixed bytes plus two per ID. For ids {3, 300} the array is 15 bytes: count
            // bytes 2, 0, then IDs 03 00 and 2C 01. id must not be null, because its Count is
            // taken before any try.
            byte[] gTxBuf = new byte[11 + (id.Count() << 1)];

            gTxBuf[offset + 0] = 0x5A;
            gTxBuf[offset + 1] = 0xA5;
            gTxBuf[offset + 2] = 0;
            gTxBuf[offset + 3] = CCommParameter.serverGrpNumber;
            gTxBuf[offset + 4] = 0;
            gTxBuf[offset + 5] = 0;
            gTxBuf[offset + 6] = 5;
            gTxBuf[offset + 7] = cmd;
            gTxBuf[offset + 8] = variableVal;
            gTxBuf[offset + 9] = (byte)(id.Count());
            gTxBuf[offset + 10] = (byte)(id.Count() >> 8);

            for (int i = 0; i < id.Count(); i++)
            {
                gTxBuf[offset + 11 + (i << 1)] = (byte)(id[i]);
                gTxBuf[offset + 11 + (i << 1) + 1] = (byte)(id[i] >> 8);
            }

            try
            {
                for (int i = 2; i > 0; i--)
                {
                    CCommParameter.gGrpFullDuplex.Send(gTxBuf, gTxBuf.Length, CCommParameter.grpEP);
                }
            }
            catch
            {
            }
        }

        //发送呼叫指令
        public static void PacketAndSendTrgCmd(eServerCmd cmdType, RtpPayloadType audioType, UdpClient rtcpSocket, IPEndPoint endPoint, CTrgContactContext trigger, byte[] eqt_num_array)
        {
            int pos, index, len, max_pkt_ctn;

            int new_len;

            // The stop and STC commands send a fixed ten-byte packet twice on the group socket.
            // They ignore audioType, rtcpSocket, endPoint, trigger and eqt_num_array.
            if (cmdType == eServerCmd.GRP_STREAM_STOP || cmdType == eServerCmd.GRP_STREAM_STC)
            {
                pos = 0;

                byte[] gSatBuf = new byte[10];

                gSatBuf[pos++] = 0x5A;
                gSatBuf[pos++] = 0xA5;
                gSatBuf[pos++] = 0;
                gSatBuf[pos++] = CCommParameter.serverGrpNumber;

                gSatBuf[pos++] = 0;
                gSatBuf[pos++] = 0;
                gSatBuf[pos++] = 0;

                // The last three bytes depend on the command: stop writes 0, 54, 99, and STC
                // writes 2, 99, 54, the same bytes TxFireInfo sends.
                if (cmdType == eServerCmd.GRP_STREAM_STOP)
                {
                    gSatBuf[pos++] = 0;
                    gSatBuf[pos++] = 54;
                    gSatBuf[pos++] = 99;
                }
                else
                {
                    gSatBuf[pos++] = 2;
                    gSatBuf[pos++] = 99;
                    gSatBuf[pos++] = 54;
                }

                try
                {
                    for (int i = 2; i > 0; i--)
                    {
                        CCommParameter.gGrpFullDuplex.Send(gSatBuf, gSatBuf.Length, CCommParameter.grpEP);
                    }
                }
                catch
                {
               
                }
            }
            else
            {
                // Otherwise eqt_num_array is split across packets of at most 1400 bytes, and it
                // must not be null. Each packet has a 26-byte header, or 31 for TTS. A full packet
                // carries 1374 bytes of entries (687 two-byte entries), or 1368 for TTS (456
                // three-byte entries).
                int arraylen = eqt_num_array.Count();

                if (cmdType == eServerCmd.GRP_STREAM_TTS)
                {
                    new_len = 1368;
                }
                else
                {
                    new_len = 1374;
                }

                // The packet count is the ceiling of (array length + header) / 1400. For 2000 ID
                // bytes without TTS, 2026 / 1400 is 1 with remainder 626, so two packets are sent.
                max_pkt_ctn = (arraylen + (cmdType == eServerCmd.GRP_STREAM_TTS ? 31 : 26)) / 1400;
                if ((arraylen + (cmdType == eServerCmd.GRP_STREAM_TTS ? 31 : 26)) % 1400 > 0)
                {
                    max_pkt_ctn++;
                }

                for (index = 0; index < max_pkt_ctn; index++)
                {
                    pos = 0;

                    if (index + 1 == max_pkt_ctn)
                    {
                        // The last packet holds only the remainder plus its header. Continuing the
                        // 2000-byte case, it is 2000 - 1374 + 26 = 652 bytes with (652 - 26) / 2 =
                        // 313 entries, and 1374 + 626 covers the whole array. The integer division
                        // drops a trailing odd byte, or a tail not divisible by three for TTS.
                        len = arraylen - index * new_len + (cmdType == eServerCmd.GRP_STREAM_TTS ? 31 : 26);
                    }
                    else
                    {
                        len = 1400;
                    }
      
                    byte[] gAudBuf = new byte[len];

                    gAudBuf[pos++] = 0x5A;
                    gAudBuf[pos++] = 0xA5;
                    gAudBuf[pos++] = 0;
                    gAudBuf[pos++] = CCommParameter.serverGrpNumber;

                    gAudBuf[pos++] = 0;
                    gAudBuf[pos++] = 0;
                    gAudBuf[pos++] = 0;

                    gAudBuf[pos++] = 1;

                    int num;

                    // num is this packet's entry count and goes out little-endian right after the
                    // mark byte. TTS entries take three bytes each and all others two.
                    if (cmdType == eServerCmd.GRP_STREAM_TTS)
                    {
                        gAudBuf[pos++] = (byte)eServerCmd.AUDIO_STREAM_STARTUP_MARK;
                        num = (len - 31) / 3;
                    }
                    else
                    {
                        gAudBuf[pos++] = (byte)eServerCmd.AUDIO_STREAM_RTCP_STOP_MARK;
                        num = (len - 26) / 2;
                    }

                    gAudBuf[pos++] = (byte)(num);
                    gAudBuf[pos++] = (byte)(num >> 8);
                    
                    // The next bytes are the group IPv4 address, then the group port and the port
                    // plus one, each little-endian. Six zero bytes and the priority byte follow
                    // and end the 26-byte header.
                    IpaddressToByte(trigger.GrpIP, ref gAudBuf, pos);
                    pos += 4;

                    gAudBuf[pos++] = (byte)(trigger.GrpPort);
                    gAudBuf[pos++] = (byte)(trigger.GrpPort >> 8);

                    gAudBuf[pos++] = (byte)(trigger.GrpPort + 1);
                    gAudBuf[pos++] = (byte)((trigger.GrpPort + 1) >> 8);
                    gAudBuf[pos++] = 0;
                    gAudBuf[pos++] = 0;
                    gAudBuf[pos++] = 0;
                    gAudBuf[pos++] = 0;
                    gAudBuf[pos++] = 0;
                    gAudBuf[pos++] = 0;

                    gAudBuf[pos++] = trigger.NetAudioPri;

                    if (cmdType == eServerCmd.GRP_STREAM_TTS)
                    {
                        // TTS adds five more header bytes: serverID plus group port as a 16-bit
                        // value, then volume, audio type and a zero, for a 31-byte header. autoCtl
                        // must be set here.
                        gAudBuf[pos++] = (byte)(autoCtl.serverID + trigger.GrpPort);
                        gAudBuf[pos++] = (byte)((autoCtl.serverID + trigger.GrpPort) >> 8);

                        gAudBuf[pos++] = trigger.Vol;
                        gAudBuf[pos++] = (byte)audioType;

                        gAudBuf[pos++] = 0;

                        num = num * 3;

                        // Copying starts at new_len * index, so each packet continues exactly
                        // where the previous full packet ended.
                        Array.Copy(eqt_num_array, new_len * index, gAudBuf, pos, num);//1368
                        try
                        {
                            CCommParameter.gGrpFullDuplex.Send(gAudBuf, gAudBuf.Length, CCommParameter.grpEP);
                        }
                        catch
                        {
                        }
                    }
                    else
                    {
                        num = num << 1;
                        Array.Copy(eqt_num_array,  new_len * index, gAudBuf, pos, num);//1368
                        // Non-TTS packets go once to the caller's RTCP socket and end point, and
                        // only when both are non-null. TTS packets go once to the group socket.
                        if (rtcpSocket != null && endPoint != null)
                        {
                            try
                            {
                                rtcpSocket.Send(gAudBuf, gAudBuf.Length, endPoint);
                            }
                            catch
                            {
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sends the same ten bytes as the STC branch of PacketAndSendTrgCmd, twice, on the group
        /// socket. Unlike most senders here, it does not test gGrpTxBufList first.
        /// </summary>
        public static void TxFireInfo()
        {
            int offset = 0;

            byte[] gTxBuf = new byte[10];

            gTxBuf[offset + 0] = 0x5A;
            gTxBuf[offset + 1] = 0xA5;
            gTxBuf[offset + 2] = 0;
            gTxBuf[offset + 3] = CCommParameter.serverGrpNumber;
            gTxBuf[offset + 4] = 0;
            gTxBuf[offset + 5] = 0;
            gTxBuf[offset + 6] = 0;
            gTxBuf[offset + 7] = 2;
            gTxBuf[offset + 8] = 99;
            gTxBuf[offset + 9] = 54;

            try
            {
                for (int i = 2; i > 0; i--) 
                {
                    CCommParameter.gGrpFullDuplex.Send(gTxBuf, gTxBuf.Length, CCommParameter.grpEP);
                }
            }
            catch
            {
            }
        }

        //切调
        public static void PacketAndSendSwitchTuneCmd(CTrgContactContext trigger, RtpPayloadType audioType, UdpClient rtcpSocket, IPEndPoint endPoint)
        {
            int offset = 0;

            // This readiness test is on the group buffer list, even though this packet goes out on
            // rtcpSocket.
            if (CCommParameter.gGrpTxBufList == null)
            {
                return;
            }

            // Thirteen bytes: group byte 4, sub-command 9, two bytes of 39, then serverID +
            // GrpPort little-endian and the audio type. With serverID 5 and port 5000, the sum is
            // 5005 = 0x138D and is written as 8D 13.
            byte[] gTxBuf = new byte[13];

            gTxBuf[offset + 0] = 0x5A;
            gTxBuf[offset + 1] = 0xA5;//包格式
            gTxBuf[offset + 2] = 0;
            gTxBuf[offset + 3] = CCommParameter.serverGrpNumber;

            gTxBuf[offset + 4] = 0;
            gTxBuf[offset + 5] = 0;
            gTxBuf[offset + 6] = 4;

            gTxBuf[offset + 7] = 9;

            gTxBuf[offset + 8] = (byte)(39);
            gTxBuf[offset + 9] = (byte)(39);
            gTxBuf[offset + 10] = (byte)(autoCtl.serverID + trigger.GrpPort);
            gTxBuf[offset + 11] = (byte)((autoCtl.serverID + trigger.GrpPort)>>8);
            gTxBuf[offset + 12] = (byte)(audioType);

            // Sent once, and only when both the socket and the end point exist; errors are
            // swallowed.
            if (rtcpSocket != null && endPoint != null)
            {
                try
                {
                    rtcpSocket.Send(gTxBuf, gTxBuf.Length, endPoint);
                }
                catch
                {
                }
            }
        }

        //终端名称输入错误--
        public static void EqtNameErrorPrompt(System.Windows.Controls.TextBox tbox, string bName, string strP)
        {
            // Shows strP with a Stop icon, puts bName back and selects it. Focus is not moved,
            // unlike in the *Det checks that call Focus.
            System.Windows.MessageBox.Show(strP, "", MessageBoxButton.OK, MessageBoxImage.Stop);
            tbox.Text = bName;
            tbox.SelectAll();
        }

        //终端ID输入检查--
        public static void EqtIdInputErrorMessage(System.Windows.Controls.TextBox tbox, string strId, string strP)
        {
            System.Windows.MessageBox.Show(strP, "", MessageBoxButton.OK, MessageBoxImage.Stop);
            tbox.Text = strId;
            tbox.SelectAll();
        }

        //终端优先级输入检查
        public static void EqtPriInputErrorMessage(System.Windows.Controls.TextBox tbox, string strPri, string strP)
        {
            System.Windows.MessageBox.Show(strP, "", MessageBoxButton.OK, MessageBoxImage.Stop);
            tbox.Text = strPri;
            tbox.SelectAll();
        }

        //终端寿命输入检查
        public static void DisplayLifeErrorInfoMessage(System.Windows.Controls.TextBox tbox, string strLife,string strP)
        {
            System.Windows.MessageBox.Show(strP, "", MessageBoxButton.OK, MessageBoxImage.Stop);
            // Puts strLife back without selecting it, unlike the three prompts above.
            tbox.Text = strLife;
        }

        //终端优先级
        public static bool EqtPriDet(System.Windows.Controls.TextBox tbox, string b_st, string strMsg)
        {
            int data;

            // Accepts 0 to 255 inclusive, the range of the single priority byte that the config
            // packet writes.
            if (!int.TryParse(tbox.Text, out data) || data > 255 || data < 0)
            {
                System.Windows.MessageBox.Show(strMsg, "", MessageBoxButton.OK, MessageBoxImage.Warning);
                tbox.Text = b_st;
                tbox.SelectAll();
                tbox.Focus();
                return false;
            }

            return true;
        }

        //终端音量检查
        public static bool EqtVolDet(System.Windows.Controls.TextBox tbox, string b_st, string strMsg)
        {
            int data;

            // Accepts 0 to 100 inclusive; anything else puts b_st back and refocuses the box.
            if (!int.TryParse(tbox.Text, out data) || data > 100 || data < 0)
            {
                System.Windows.MessageBox.Show(strMsg, "", MessageBoxButton.OK, MessageBoxImage.Warning);
                tbox.Text = b_st;
                tbox.SelectAll();
                tbox.Focus();
                return false;
            }

            return true;
        }

        //触发延时判断
        public static bool EqtTrgDelayDet(System.Windows.Controls.TextBox tbox, string b_st, string strMsg)
        {
            int data;

            // Accepts 0 to 300 inclusive. The trigger delay can exceed a byte, and the config
            // packet writes it as two bytes.
            if (!int.TryParse(tbox.Text, out data) || data > 300 || data < 0)
            {
                System.Windows.MessageBox.Show(strMsg, "", MessageBoxButton.OK, MessageBoxImage.Warning);
                tbox.Text = b_st;
                tbox.SelectAll();
                tbox.Focus();
                return false;
            }

            return true;
        }

       //转换IP地址
        public static void IpaddressToByte(IPAddress ipadr, ref byte[] buf, int pos)
        {
            int index = pos;

            if (ipadr != null)
            {
                // The four dotted parts are written in text order, so a.b.c.d lands as bytes a, b,
                // c, d at pos to pos + 3. The address must be IPv4: an IPv6 string has no dots, so
                // reading arrayVal[1] throws. buf must hold four bytes from pos.
                string[] arrayVal = ipadr.ToString().Split('.');
                buf[index++] = (byte)int.Parse(arrayVal[0]);
                buf[index++] = (byte)int.Parse(arrayVal[1]);
                buf[index++] = (byte)int.Parse(arrayVal[2]);
                buf[index++] = (byte)int.Parse(arrayVal[3]);
            }
            else
            {
                // A null address writes four zero bytes, which keeps the fields that follow at
                // their expected offsets.
                buf[index++] = 0;
                buf[index++] = 0;
                buf[index++] = 0;
                buf[index++] = 0;
            }
        }
		
		 public static byte[] GetBytes(string hexString)
        {
            // Keeps only hex digits and drops separators of any kind: "00:1a-2B" becomes "001a2B"
            // and then bytes 00 1A 2B. A null string throws.
            string hexStr = "";
           for (int i = 0; i < hexString.Length; i++)
            {
                char c = hexString[i];
                if (Uri.IsHexDigit(c))
                {
                    hexStr += c.ToString();
                }
            }
            // An odd digit count loses its last digit, so "ABC" gives the single byte AB. Text
            // with no hex digits gives an empty array, which the MAC loops then pad with zeros.
            if (hexStr.Length % 2 != 0)
            {
                hexStr = hexStr.Substring(0, hexStr.Length - 1);

            }
            byte[] _bytes = new byte[hexStr.Length / 2];
            for (int i = 0; i < _bytes.Length; i++)
            {
                _bytes[i] = Convert.ToByte(hexStr.Substring(i * 2, 2), 16);
            }
            return _bytes;
        }
		
		  public static void BassStrGetBytes(string dString, int ctn, ref byte[] buf, int index)
        {
            // Writes exactly ctn bytes at index. Each ASCII digit becomes its value 0 to 9, and
            // any other byte, or any position past the end of the string, becomes 0. "12a" with
            // ctn 4 writes 1, 2, 0, 0. The digit test runs on the Encoding.Default bytes.
            byte[] dataString = Encoding.Default.GetBytes(dString);

            for (int i = 0; i < ctn; i++)
            {
                if (i >= dataString.Count())
                {
                    buf[index + i] = 0;
                }
                else if ((dataString[i] >= 48) && (dataString[i] <= 57))
                {
                    buf[index + i] = (byte)(dataString[i] - 48);
                }
                else
                {
                    buf[index + i] = 0;
                }
            }
        }

        //发送查询命令
        public static void SendEqtCfgCmd(CTerminalInfo terInfo, bool allFlag, bool checkZone)
        {
            int offset = 0;

            // Twelve bytes: group and sub-command both 6, then the terminal number (or 0 when
            // allFlag is false), the zone-check flag and ampCfg.CfgZonErrorRange. terInfo and its
            // ampCfg are read in both cases, so neither may be null.
            Byte[] gTxBuf = new Byte[12];

            gTxBuf[offset + 0] = 0x5A;
            gTxBuf[offset + 1] = 0xA5;//包格式
            gTxBuf[offset + 2] = 0;
            gTxBuf[offset + 3] = CCommParameter.serverGrpNumber;

            gTxBuf[offset + 4] = 0;
            gTxBuf[offset + 5] = 0;
            gTxBuf[offset + 6] = 6;
            gTxBuf[offset + 7] = 6;

            if (allFlag)
            {
                gTxBuf[offset + 8] = (byte)terInfo.EqtNum;
                gTxBuf[offset + 9] = (byte)(terInfo.EqtNum >> 8);
            }
            else
            {
                gTxBuf[offset + 8] = 0;
                gTxBuf[offset + 9] = 0;
            }

            gTxBuf[offset + 10] = (byte)(checkZone ? 1 : 0);//进行分区+阻抗范围检查1：进行比对，0：不进行比对(此标志只针对8分区阀)
            gTxBuf[offset + 11] = terInfo.ampCfg.CfgZonErrorRange;

            try
            {
                for (int i = 2; i > 0; i--)
                {
                    CCommParameter.gGrpFullDuplex.Send(gTxBuf, gTxBuf.Length, CCommParameter.grpEP);
                }
            }
            catch
            {
            }
        }

        //发送终端配置命令
        public static void SendEqtCfgCmd(CTerminalInfo terInfo, IPAddress ip, int port, int up_cfg_flag)
        {
            // The length is summed first, section by section in bit order, and the writes below
            // follow the same order and sizes. The fixed 17 bytes are the seven header bytes,
            // sub-command 1, the device type, six MAC bytes and two flag bytes. If a selected
            // section has no layout for the device type, the method returns before any packet is
            // built.
            int index = 0;

            int len = 17;

            // Bit 0x01 adds 14 bytes (IP 4, port 2, mask 4, gateway 4). Bit 0x02 adds 6 (group IP
            // and port), and 0x04 adds 12 (the name).
            if ((up_cfg_flag & 0x01) > 0)
            {
                len += 14;
            }

            if ((up_cfg_flag & 0x02) > 0)
            {
                len += 6;
            }

            if ((up_cfg_flag & 0x04) > 0)
            {
                len += 12;
            }

            // Bit 0x08 adds six common bytes (number 2, priority, life time, two DHCP bytes) plus
            // a device tail: none for DVP6000S, 1 for YD9080, 3 for SA6330N and DVP7000S, 5 for
            // BZ7880S, 6 for AS6880S, 11 for DVP8000S, 26 for DVP5000S. A flag of 0x09 for a
            // BZ7880S gives 17 + 14 + 11 = 42 bytes.
            if ((up_cfg_flag & 0x08) > 0)
            {
                if (terInfo.EqtType == (int)eProductIdTable.PID_BZ7880S || terInfo.EqtType == (int)eProductIdTable.PID_DVP6000S)
                {
                    len += 6;

                    if (terInfo.EqtType == (int)eProductIdTable.PID_BZ7880S)
                    {
                        len += 5;
                    }
                }
                else if (terInfo.EqtType == (int)eProductIdTable.PID_YD9080S || terInfo.EqtType == (int)eProductIdTable.PID_YD9080SB)
                {
                    len += 7;
                }
                else if (terInfo.EqtType == (int)eProductIdTable.PID_AS6880S)
                {
                    len += 12;
                }
                else if (terInfo.EqtType == (int)eProductIdTable.PID_SA6330N)
                {
                    len += 9;
                }
                else if (terInfo.EqtType == (int)eProductIdTable.PID_DVP6000S)
                {
                    len += 6;
                }
                else if (terInfo.EqtType == (int)eProductIdTable.PID_DVP8000S)
                {
                    len += 17;
                }
                else if (terInfo.EqtType == (int)eProductIdTable.PID_DVP9000S)
                {
                    // The FA1 decoder variant writes 15 bytes here: 6 common plus 9 key fields.
                    // Other DVP9000 variants write 17 bytes: 6 common plus 11 decoder fields.
                    if (terInfo.EqtExType != (int)DVP9000EquipmentType.DVP_FA1)
                    {
                        len += 17;
                    }
                    else
                    {
                        len += 15;
                    }
                }
                else if (terInfo.EqtType == (int)eProductIdTable.PID_DVP5000S)
                {
                    len += 32;
                }
                else if (terInfo.EqtType == (int)eProductIdTable.PID_DVP7000S)
                {
                    len += 9;
                }
                else
                {
                    return;
                }
            }

            // Bit 0x10 holds tone, volume and gain bytes, sized per device. DVP6000S has no entry
            // here, so asking it for this bit sends nothing.
            if ((up_cfg_flag & 0x10) > 0)
            {
                if (terInfo.EqtType == (int)eProductIdTable.PID_BZ7880S)
                {
                    len += 5;
                }
                else if (terInfo.EqtType == (int)eProductIdTable.PID_SA6330N)
                {
                    len += 10;
                }
                else if (terInfo.EqtType == (int)eProductIdTable.PID_YD9080S || terInfo.EqtType == (int)eProductIdTable.PID_YD9080SB || terInfo.EqtType == (int)eProductIdTable.PID_DVP8000S)
                {    
                    len += 7;
                }
                else if (terInfo.EqtType == (int)eProductIdTable.PID_AS6880S)
                {
                    len += 16;
                }
                else if (terInfo.EqtType == (int)eProductIdTable.PID_DVP9000S)
                {
                    if (terInfo.EqtExType == (int)DVP9000EquipmentType.DVP_FA1)
                    {
                        len += 8;
                    }
                    else
                    {
                        len += 11;
                    }
                }
                else if (terInfo.EqtType == (int)eProductIdTable.PID_DVP5000S)
                {
                    len += 7;
                }
                else if (terInfo.EqtType == (int)eProductIdTable.PID_DVP7000S)
                {
                    len += 2;
                }
                else
                {
                    return;
                }
            }

            // Bit 0x20 takes 13 bytes per trigger channel (mode, delay 2, message type, play mode,
            // volume, group IP 4, port 2, priority). YD9080 adds one byte per tune, three per
            // target and two count bytes. DVP6000S adds a channel-count byte plus the extra
            // channels, so 2 channels give 13 + 13 + 1 = 27. The eight-zone decoder adds one
            // output byte.
            if ((up_cfg_flag & 0x20) > 0)
            {
                len += 13;

                if (terInfo.EqtType == (int)eProductIdTable.PID_YD9080S || terInfo.EqtType == (int)eProductIdTable.PID_YD9080SB)
                {
                    len += terInfo.trgCfg[0].TuenIndexList.Count;

                    len += terInfo.trgCfg[0].EqtIdList.Count * 3;

                    len += 2;
                }
                else if (terInfo.EqtType == (int)eProductIdTable.PID_DVP6000S)
                {
                    len += (terInfo.faCfg.fireChCtn - 1) * 13 + 1;
                }

                if ((terInfo.EqtType == (int)eProductIdTable.PID_DVP9000S) && terInfo.EqtExType == (int)DVP9000EquipmentType.DVP_ZONE8)
                {
                    len += 1;
                }
            }

            // Bit 0x40 exists only for SA6330N (6), AS6880S (4), the eight-zone decoder (4) and
            // DVP7000S (23 plus 3 per group target); for any other type the method returns without
            // sending.
            if ((up_cfg_flag & 0x40) > 0)
            {
                if (terInfo.EqtType == (int)eProductIdTable.PID_SA6330N)
                {
                    len += 6;
                }
                else if (terInfo.EqtType == (int)eProductIdTable.PID_AS6880S)
                {
                    len += 4;
                }
                else if ((terInfo.EqtType == (int)eProductIdTable.PID_DVP9000S) && terInfo.EqtExType == (int)DVP9000EquipmentType.DVP_ZONE8)
                {
                    len += 4;
                }
                else if (terInfo.EqtType == (int)eProductIdTable.PID_DVP7000S)
                {
                    len += 23 + terInfo.encodeCfg.GrpEqtIdList.Count * 3;
                }
                else
                {
                    return;
                }
            }

            byte[] gTxBuf = new byte[len];

            gTxBuf[index++] = 0x5A;
            gTxBuf[index++] = 0xA5;
            gTxBuf[index++] = 0;
            
            gTxBuf[index++] = CCommParameter.serverGrpNumber;
            gTxBuf[index++] = 0;
            gTxBuf[index++] = 0;
            gTxBuf[index++] = 3;//3

            gTxBuf[index++] = 1;//参数类似

            gTxBuf[index++] = (byte)terInfo.EqtType;
            
            // The MAC text is reduced to hex digits. Fewer than six bytes are padded with zeros,
            // and bytes beyond six are ignored; the other builders below handle the MAC the same
            // way.
            byte[] data = GetBytes(terInfo.EqtMac.Replace(":", ""));

            for (int i = 0; i < 6; i++)
            {
                if (i < data.Length)
                {
                    gTxBuf[index + i] = data[i];
                }
                else
                {
                    gTxBuf[index + i] = 0;
                }
            }

            index += 6;

            // The flag is written as two little-endian bytes, and the selected sections then
            // follow in ascending bit order, matching the length sum.
            gTxBuf[index++] = (byte)up_cfg_flag;
            gTxBuf[index++] = (byte)(up_cfg_flag >> 8);

            if ((up_cfg_flag & 0x01) > 0)
            {
                IpaddressToByte(terInfo.EqtIpAdr, ref gTxBuf, index);
                index += 4;
                gTxBuf[index++] = (byte)terInfo.EqtPort;
                gTxBuf[index++] = (byte)(terInfo.EqtPort >> 8);
                IpaddressToByte(terInfo.EqtSubMask, ref gTxBuf, index);
                index += 4;
                IpaddressToByte(terInfo.EqtGatway, ref gTxBuf, index);
                index += 4;
            }

            if ((up_cfg_flag & 0x02) > 0)
            {
                IpaddressToByte(terInfo.EqtGrpAdr, ref gTxBuf, index);
                index += 4;
                gTxBuf[index++] = (byte)terInfo.EqtGrpPort;
                gTxBuf[index++] = (byte)(terInfo.EqtGrpPort >> 8);
            }

            if ((up_cfg_flag & 0x04) > 0)
            {
                // A null name leaves the 12 bytes zero because the array starts zeroed. A longer
                // name is cut to the first 12 bytes of its Encoding.Default form, which can split
                // a multi-byte character.
                if (terInfo.EqtName != null)
                {
                    byte[] nbuf = Encoding.Default.GetBytes(terInfo.EqtName);

                    for (int j = 0; j < 12; j++)
                    {
                        if (j < nbuf.Length)
                        {
                            gTxBuf[index + j] = nbuf[j];
                        }
                        else
                        {
                            gTxBuf[index + j] = 0;
                        }
                    }

                }
                
                index += 12;
            }

            if ((up_cfg_flag & 0x08) > 0)
            {
                // The number takes two bytes, and priority and life time take one byte each, which
                // is why the priority and life-time inputs are held to byte range.
                gTxBuf[index++] = (byte)terInfo.EqtNum;
                gTxBuf[index++] = (byte)(terInfo.EqtNum >> 8);
                gTxBuf[index++] = (byte)terInfo.EqtPriority;
                gTxBuf[index++] = terInfo.EqtLifeTime;
                gTxBuf[index++] = terInfo.CfgDHCPCtl;
                gTxBuf[index++] = terInfo.CfgDHCPSave;

                if (terInfo.EqtType == (int)eProductIdTable.PID_AS6880S)
                {
                    gTxBuf[index++] = terInfo.ampCfg.CfgZonErrorRange;//通道分区阻抗误差范围
                    gTxBuf[index++] = (byte)((terInfo.ampCfg.bCfgZoneDetEnable == true) ? 1 : 0);//分区阻抗检测使能
                    gTxBuf[index++] = terInfo.ampCfg.CfgNetLocalPriCtl;//网络本地优先级配置
                    gTxBuf[index++] = (byte)((terInfo.ampCfg.bCfgAmpDetEnable == true) ? 1 : 0);//阻抗故障检测使能
                    gTxBuf[index++] = (byte)terInfo.MonitorEqtId;//监视切换音频终端id
                    gTxBuf[index++] = (byte)(terInfo.MonitorEqtId >> 8);
                }
                else if (terInfo.EqtType == (int)eProductIdTable.PID_YD9080S || terInfo.EqtType == (int)eProductIdTable.PID_YD9080SB)
                {
                    // Only the prompt byte is written for YD9080.
                    if (terInfo.EqtType == (int)eProductIdTable.PID_YD9080SB)
                    {
                        gTxBuf[index++] = terInfo.rmMic.PromptCfg;
                    }
                    else
                    {
                        gTxBuf[index++] = terInfo.internetMic.PromptCfg;
                    }
                }
                else if (terInfo.EqtType == (int)eProductIdTable.PID_BZ7880S)
                {
                    gTxBuf[index++] = (byte)terInfo.MonitorEqtId;//监视切换音频终端id
                    gTxBuf[index++] = (byte)(terInfo.MonitorEqtId >> 8);
                    gTxBuf[index++] = terInfo.smaCfg.MonitrolCfg;  //监听控制（2）+minic源id（2）
                    gTxBuf[index++] = (byte)terInfo.smaCfg.SrcMonitrolEqtId;
                    gTxBuf[index++] = (byte)(terInfo.smaCfg.SrcMonitrolEqtId >> 8);
                }
                else if (terInfo.EqtType == (int)eProductIdTable.PID_SA6330N)
                {
                    gTxBuf[index++] = terInfo.wallCfg.CfgNetLoaclPri;

                    gTxBuf[index++] = (byte)terInfo.MonitorEqtId;//监视切换音频终端id
                    gTxBuf[index++] = (byte)(terInfo.MonitorEqtId >> 8);
                }
                else if (terInfo.EqtType == (int)eProductIdTable.PID_DVP8000S)
                {
                    gTxBuf[index++] = (byte)terInfo.panelCfg.EmcDestEqtId;//紧急文件呼叫目的终端id
                    gTxBuf[index++] = (byte)(terInfo.panelCfg.EmcDestEqtId >> 8);
                    gTxBuf[index++] = terInfo.panelCfg.CustomKeyWorkMode;//自定义按键工作模式
                    gTxBuf[index++] = (byte)terInfo.panelCfg.BusinessDestEqtId;//商务话音目的终端id
                    gTxBuf[index++] = (byte)(terInfo.panelCfg.BusinessDestEqtId >> 8);

                    IpaddressToByte(terInfo.panelCfg.RtpIp, ref gTxBuf, index);
                    index += 4;
                    gTxBuf[index++] = (byte)terInfo.panelCfg.RtpPort;
                    gTxBuf[index++] = (byte)(terInfo.panelCfg.RtpPort >> 8);
                }
                else if (terInfo.EqtType == (int)eProductIdTable.PID_DVP9000S)
                {
                    if (terInfo.EqtExType == (int)DVP9000EquipmentType.DVP_FA1)
                    {
                        gTxBuf[index++] = (byte)((terInfo.decoderCfg.fnKey.AckCtlFlag == true) ? 1 : 0);//按键应答
                        gTxBuf[index++] = (byte)(terInfo.decoderCfg.fnKey.SelEqtId);
                        gTxBuf[index++] = (byte)(terInfo.decoderCfg.fnKey.SelEqtId >> 8);

                        IpaddressToByte(terInfo.decoderCfg.fnKey.GrpIpAdr, ref gTxBuf, index);
                        index += 4;
                        gTxBuf[index++] = (byte)terInfo.decoderCfg.fnKey.GrpPort;
                        gTxBuf[index++] = (byte)(terInfo.decoderCfg.fnKey.GrpPort >> 8);
                    }
                    else
                    {
                        gTxBuf[index++] = terInfo.decoderCfg.CfgNetLocalPriCtl;//网络本地优先级配置

                        gTxBuf[index++] = (byte)terInfo.MonitorEqtId;//监视切换音频终端id
                        gTxBuf[index++] = (byte)(terInfo.MonitorEqtId >> 8);
                        gTxBuf[index++] = terInfo.decoderCfg.MonitrolCfg;  //监听控制（2）+minic源id（2）
                        gTxBuf[index++] = (byte)terInfo.decoderCfg.SrcMonitrolEqtId;
                        gTxBuf[index++] = (byte)(terInfo.decoderCfg.SrcMonitrolEqtId >> 8);

                        gTxBuf[index++] = terInfo.decoderCfg.CfgZone;
                        gTxBuf[index++] = terInfo.decoderCfg.CfgImpError;
                        gTxBuf[index++] = terInfo.decoderCfg.CfgZoneDetSw;
                        gTxBuf[index++] = terInfo.decoderCfg.CfgAmpDet;
                        gTxBuf[index++] = (byte)((terInfo.decoderCfg.CfgSpareAmp == true) ? 1 : 0);
                    }
                }
                else if (terInfo.EqtType == (int)eProductIdTable.PID_DVP5000S)
                {
                    // The user code and help number are written one digit value per byte, 4 and 12
                    // bytes, through BassStrGetBytes; non-digits become 0.
                    BassStrGetBytes(terInfo.phoneInterfce.StrUserCode, 4, ref gTxBuf, index);
                    index += 4;

                    BassStrGetBytes(terInfo.phoneInterfce.StrHelpPhone, 12, ref gTxBuf, index);
                    index += 12;

                    gTxBuf[index++] = terInfo.phoneInterfce.BuzzTimes;

                    IpaddressToByte(terInfo.phoneInterfce.RtpAdr, ref gTxBuf, index);
                    index += 4;
                    gTxBuf[index++] = (byte)terInfo.phoneInterfce.RtpPort;
                    gTxBuf[index++] = (byte)(terInfo.phoneInterfce.RtpPort >> 8);

                    gTxBuf[index++] = (byte)terInfo.phoneInterfce.RtcpPort;
                    gTxBuf[index++] = (byte)(terInfo.phoneInterfce.RtcpPort >> 8);

                    gTxBuf[index++] = terInfo.phoneInterfce.Sampling;                                     
                }
                else if (terInfo.EqtType != (int)eProductIdTable.PID_DVP6000S && terInfo.EqtType != (int)eProductIdTable.PID_DVP7000S)
                {
                    // Reached only by types that sizing already rejected. DVP6000S and DVP7000S
                    // skip this branch and write no tail, so the three tail bytes counted for
                    // DVP7000S stay zero.
                    return;
                }
            }

            if ((up_cfg_flag & 0x10) > 0)
            {
                if (terInfo.EqtType == (int)eProductIdTable.PID_AS6880S)
                {
                    gTxBuf[index++] = terInfo.ampCfg.Bass_nvol;
                    gTxBuf[index++] = (byte)terInfo.ampCfg.Bass_pmvol;
                    gTxBuf[index++] = (byte)terInfo.ampCfg.Bass_bmvol;
                    gTxBuf[index++] = (byte)terInfo.ampCfg.Bass_l1vol;
                    gTxBuf[index++] = (byte)terInfo.ampCfg.Bass_l2vol;
                    gTxBuf[index++] = (byte)terInfo.ampCfg.Treb_nvol;
                    gTxBuf[index++] = (byte)terInfo.ampCfg.Treb_pmvol;
                    gTxBuf[index++] = (byte)terInfo.ampCfg.Treb_bmvol;
                    gTxBuf[index++] = (byte)terInfo.ampCfg.Treb_l1vol;
                    gTxBuf[index++] = (byte)terInfo.ampCfg.Treb_l2vol;

                    gTxBuf[index++] = terInfo.EqBassf;
                    gTxBuf[index++] = terInfo.EqTrebf;
                    gTxBuf[index++] = terInfo.ampCfg.CfgPMicPri;
                    gTxBuf[index++] = terInfo.ampCfg.CfgBMicPri;
                    gTxBuf[index++] = terInfo.ampCfg.CfgBLine01Pri;
                    gTxBuf[index++] = terInfo.ampCfg.CfgBLine02Pri;
                }
                else if (terInfo.EqtType == (int)eProductIdTable.PID_YD9080S || terInfo.EqtType == (int)eProductIdTable.PID_YD9080SB)
                {
                    // YD9080SB values come from rmMic and YD9080S values from internetMic, in the
                    // same byte order.
                    gTxBuf[index++] = (terInfo.EqtType == (int)eProductIdTable.PID_YD9080SB) ? terInfo.rmMic.Bass_vol : terInfo.internetMic.Bass_vol;
                    gTxBuf[index++] = terInfo.EqBassf;

                    gTxBuf[index++] = (terInfo.EqtType == (int)eProductIdTable.PID_YD9080SB) ? (byte)terInfo.rmMic.Treb_vol : (byte)terInfo.internetMic.Treb_vol;
                    gTxBuf[index++] = terInfo.EqTrebf;

                    gTxBuf[index++] = terInfo.EqtVolume;
                    gTxBuf[index++] = (terInfo.EqtType == (int)eProductIdTable.PID_YD9080SB) ? terInfo.rmMic.CallOrPagingMicVolume : terInfo.internetMic.CallOrPagingMicVolume;
                    gTxBuf[index++] = (terInfo.EqtType == (int)eProductIdTable.PID_YD9080SB) ? terInfo.rmMic.CallSpVolume : terInfo.internetMic.CallSpVolume;
                }
                else if (terInfo.EqtType == (int)eProductIdTable.PID_BZ7880S)
                {
                    gTxBuf[index++] = terInfo.smaCfg.Bass_vol;
                    gTxBuf[index++] = (byte)terInfo.smaCfg.Treb_vol;
                    gTxBuf[index++] = terInfo.EqBassf;
                    gTxBuf[index++] = terInfo.EqTrebf;
                    gTxBuf[index++] = terInfo.EqtVolume;
                }
                else if (terInfo.EqtType == (int)eProductIdTable.PID_SA6330N)
                {
                    gTxBuf[index++] = terInfo.wallCfg.Bass_nvol;
                    gTxBuf[index++] = (byte)terInfo.wallCfg.Bass_mvol;
                    gTxBuf[index++] = (byte)terInfo.wallCfg.Bass_lvol;
                    gTxBuf[index++] = (byte)terInfo.wallCfg.Bass_bvol;

                    gTxBuf[index++] = (byte)terInfo.wallCfg.Treb_nvol;
                    gTxBuf[index++] = (byte)terInfo.wallCfg.Treb_mvol;
                    gTxBuf[index++] = (byte)terInfo.wallCfg.Treb_lvol;
                    gTxBuf[index++] = (byte)terInfo.wallCfg.Treb_bvol;

                    gTxBuf[index++] = terInfo.EqBassf;
                    gTxBuf[index++] = terInfo.EqTrebf;
                }
                else if (terInfo.EqtType == (int)eProductIdTable.PID_DVP8000S)
                {
                    gTxBuf[index++] = terInfo.panelCfg.Bass_vol;
                    gTxBuf[index++] = terInfo.EqBassf;

                    gTxBuf[index++] = (byte)terInfo.panelCfg.Treb_vol;
                    gTxBuf[index++] =terInfo.EqTrebf;

                    gTxBuf[index++] = terInfo.EqtVolume;
                    gTxBuf[index++] = terInfo.panelCfg.CallPagingOrMicGain;
                    gTxBuf[index++] = terInfo.panelCfg.CallSpGain;
                }
                else if (terInfo.EqtType == (int)eProductIdTable.PID_DVP9000S)
                {
                    if (terInfo.EqtExType == (int)DVP9000EquipmentType.DVP_FA1)
                    {
                        gTxBuf[index++] = terInfo.decoderCfg.Bass_nvol;
                        gTxBuf[index++] = (byte)terInfo.decoderCfg.Treb_nvol;
                    }
                    else
                    {
                        gTxBuf[index++] = terInfo.decoderCfg.Bass_nvol;
                        gTxBuf[index++] = (byte)terInfo.decoderCfg.Bass_mvol;
                        gTxBuf[index++] = (byte)terInfo.decoderCfg.Bass_lvol;
                        gTxBuf[index++] = (byte)terInfo.decoderCfg.Treb_nvol;
                        gTxBuf[index++] = (byte)terInfo.decoderCfg.Treb_mvol;
                        gTxBuf[index++] = (byte)terInfo.decoderCfg.Treb_lvol;
                    }

                    gTxBuf[index++] = terInfo.EqBassf;
                    gTxBuf[index++] = terInfo.EqTrebf;
                    gTxBuf[index++] = terInfo.EqtVolume;

                    gTxBuf[index++] = terInfo.decoderCfg.CallGain;
                    gTxBuf[index++] = terInfo.decoderCfg.CallSpGain;
                }
                else if (terInfo.EqtType == (int)eProductIdTable.PID_DVP5000S)
                {
                    gTxBuf[index++] = terInfo.phoneInterfce.Bass_vol;
                    gTxBuf[index++] = terInfo.EqBassf;

                    gTxBuf[index++] = (byte)terInfo.phoneInterfce.Treb_vol;
                    gTxBuf[index++] = terInfo.EqTrebf;

                    gTxBuf[index++] = terInfo.phoneInterfce.CallGain;

                    gTxBuf[index++] = terInfo.EqtVolume;

                    gTxBuf[index++] = terInfo.phoneInterfce.TerminalVol;
                }
                else if (terInfo.EqtType == (int)eProductIdTable.PID_DVP7000S)
                {
                    gTxBuf[index++] = terInfo.EqtVolume;
                    gTxBuf[index++] = (byte)((terInfo.encodeCfg.LocalMointor == true) ? 1 : 0);
                }
                else
                {
                    return;
                }
            }

            if ((up_cfg_flag & 0x20) > 0)
            {
                int chctn;

                // Devices other than DVP6000S write one channel from trgCfg[0]. DVP6000S first
                // writes its channel count and then fireChCtn channels, so trgCfg must hold at
                // least that many entries.
                if (terInfo.EqtType != (int)eProductIdTable.PID_DVP6000S)
                {
                    chctn = 1;
                }
                else
                {
                    chctn = terInfo.faCfg.fireChCtn;
                }

                if (terInfo.EqtType == (int)eProductIdTable.PID_DVP6000S)
                {
                    gTxBuf[index++] = terInfo.faCfg.fireChCtn;
                }

                for ( int i = 0; i < chctn; i++)
                {
                    gTxBuf[index++] = (byte)terInfo.trgCfg[i].TrgMode;
                    gTxBuf[index++] = (byte)terInfo.trgCfg[i].DelayTime;
                    gTxBuf[index++] = (byte)(terInfo.trgCfg[i].DelayTime >> 8);
                    gTxBuf[index++] = terInfo.trgCfg[i].MsgType;
                    gTxBuf[index++] = terInfo.trgCfg[i].PlayMode;
                    gTxBuf[index++] = terInfo.trgCfg[i].Vol;

                    IpaddressToByte(terInfo.trgCfg[i].GrpIP, ref gTxBuf, index);
                    index += 4;
                    gTxBuf[index++] = (byte)terInfo.trgCfg[i].GrpPort;
                    gTxBuf[index++] = (byte)(terInfo.trgCfg[i].GrpPort >> 8);

                    gTxBuf[index++] = terInfo.trgCfg[i].NetAudioPri;

                    if ((terInfo.EqtType == (int)eProductIdTable.PID_YD9080S) || terInfo.EqtType == (int)eProductIdTable.PID_YD9080SB)//有tune和优先级
                    {
                        // The tune count byte saturates at 100, and the target count byte below
                        // saturates at 200.
                        if (terInfo.trgCfg[i].TuenIndexList.Count > 100)
                        {
                            gTxBuf[index++] = 100;
                        }
                        else
                        {
                            gTxBuf[index++] = (byte)terInfo.trgCfg[i].TuenIndexList.Count;
                        }

                        for (int j = 0; j < terInfo.trgCfg[i].TuenIndexList.Count; j++)
                        {
                            gTxBuf[index++] = terInfo.trgCfg[i].TuenIndexList[j].TuneIndex;
                        }

                        if (terInfo.trgCfg[i].EqtIdList.Count > 200)
                        {
                            gTxBuf[index++] = 200;
                        }
                        else
                        {
                            gTxBuf[index++] = (byte)terInfo.trgCfg[i].EqtIdList.Count;
                        }

                        for (int j = 0; j < terInfo.trgCfg[0].EqtIdList.Count; j++)
                        {
                            gTxBuf[index++] = (byte)terInfo.trgCfg[i].EqtIdList[j].EqtIndex;
                            gTxBuf[index++] = (byte)(terInfo.trgCfg[i].EqtIdList[j].EqtIndex >> 8);
                            gTxBuf[index++] = terInfo.trgCfg[i].EqtIdList[j].EqtOutZoneStatuse;
                        }
                    }
                    else if ((terInfo.EqtType == (int)eProductIdTable.PID_DVP9000S) && terInfo.EqtExType == (int)DVP9000EquipmentType.DVP_ZONE8)//有触点输出
                    {
                        // The eight-zone decoder's contact output byte is taken from the first
                        // trigger channel.
                        gTxBuf[index++] = terInfo.trgCfg[0].decoder8ZoneOutputSt;
                    }
                }
            }

            if ((up_cfg_flag & 0x40) > 0)
            {
                if (terInfo.EqtType == (int)eProductIdTable.PID_AS6880S)
                {
                    gTxBuf[index++] = terInfo.ampCfg.CfgNoneAudioDelayPM;
                    gTxBuf[index++] = terInfo.ampCfg.CfgNoneAudioDelayBM;
                    gTxBuf[index++] = terInfo.ampCfg.CfgNoneAudioDelayL1;
                    gTxBuf[index++] = terInfo.ampCfg.CfgNoneAudioDelayL2;
                }
                else if (terInfo.EqtType == (int)eProductIdTable.PID_SA6330N)
                {
                    gTxBuf[index++] = terInfo.wallCfg.Mic_delay;
                    gTxBuf[index++] = terInfo.wallCfg.Line_delay;
                    gTxBuf[index++] = terInfo.wallCfg.Bule_delay;

                    gTxBuf[index++] = terInfo.wallCfg.MicPri;
                    gTxBuf[index++] = terInfo.wallCfg.LinePri;
                    gTxBuf[index++] = terInfo.wallCfg.BulePri;
                }
                else if ((terInfo.EqtType == (int)eProductIdTable.PID_DVP9000S) && terInfo.EqtExType == (int)DVP9000EquipmentType.DVP_ZONE8)
                {
                    gTxBuf[index++] = terInfo.decoderCfg.NoneMicAudioDelay;
                    gTxBuf[index++] = terInfo.decoderCfg.NoneLineAudioDelay;

                    gTxBuf[index++] = terInfo.decoderCfg.MicAudioPri;
                    gTxBuf[index++] = terInfo.decoderCfg.LineAudioPri;
                }
                else if (terInfo.EqtType == (int)eProductIdTable.PID_DVP7000S)
                {
                    // The group target count goes out as two little-endian bytes, followed by
                    // three bytes per target: ID low, ID high and the zone status byte.
                    int grpCtn = terInfo.encodeCfg.GrpEqtIdList.Count;

                    gTxBuf[index++] = terInfo.encodeCfg.SamplingWorkMode;
                    gTxBuf[index++] = terInfo.encodeCfg.AtoNoSignalDelay;

                    gTxBuf[index++] = terInfo.encodeCfg.TimingExeMode;

                    gTxBuf[index++] = terInfo.encodeCfg.WeekSel;
                    gTxBuf[index++] = terInfo.encodeCfg.StartHour;     
                    gTxBuf[index++] = terInfo.encodeCfg.StartMinute;   
                    gTxBuf[index++] = terInfo.encodeCfg.StartSecond;   
                    gTxBuf[index++] = terInfo.encodeCfg.EndHour;      
                    gTxBuf[index++] = terInfo.encodeCfg.EndMinute;     
                    gTxBuf[index++] = terInfo.encodeCfg.EndSecond;  

                    IpaddressToByte(terInfo.encodeCfg.RtpIp, ref gTxBuf, index);
                    index += 4;
                    gTxBuf[index++] = (byte)terInfo.encodeCfg.RtpPort;
                    gTxBuf[index++] = (byte)(terInfo.encodeCfg.RtpPort >> 8);

                    gTxBuf[index++] = terInfo.encodeCfg.SamplingRate;
                    gTxBuf[index++] = terInfo.encodeCfg.SamplingGain;
                    gTxBuf[index++] = terInfo.encodeCfg.EncodeFormat;
                    gTxBuf[index++] = terInfo.encodeCfg.OutVol;

                    gTxBuf[index++] = (byte)((terInfo.encodeCfg.SelAllEqtFlag == true) ? 1 : 0);

                    gTxBuf[index++] = (byte)grpCtn;
                    gTxBuf[index++] = (byte)(grpCtn >> 8);

                    for (int j = 0; j < grpCtn; j++)
                    {
                        gTxBuf[index++] = (byte)terInfo.encodeCfg.GrpEqtIdList[j].EqtIndex;
                        gTxBuf[index++] = (byte)(terInfo.encodeCfg.GrpEqtIdList[j].EqtIndex >> 8);
                        gTxBuf[index++] = terInfo.encodeCfg.GrpEqtIdList[j].EqtOutZoneStatuse;
                    }
                }
            }

            try 
            {
                for (int i = 2; i > 0; i--)//UDP不可靠传输，重复发送几次
                {
                    CCommParameter.gGrpFullDuplex.Send(gTxBuf, len, CCommParameter.grpEP);
                }
            }
            catch
            {
            }
        }

        //发送设置AEC系数
        public static void SendAecCoefficientCmd(CTerminalInfo terInfo)
        {
            int offset = 0;

            // Sixteen bytes: group 5, sub-command 5, device type, extended type and the six MAC
            // bytes. The packet carries only the terminal's identity.
            Byte[] gTxBuf = new Byte[16];

            gTxBuf[offset + 0] = 0x5A;
            gTxBuf[offset + 1] = 0xA5;//包格式
            gTxBuf[offset + 2] = 0;
            gTxBuf[offset + 3] = CCommParameter.serverGrpNumber;

            gTxBuf[offset + 4] = 0;
            gTxBuf[offset + 5] = 0;
            gTxBuf[offset + 6] = 5;
            gTxBuf[offset + 7] = 5;

            gTxBuf[offset + 8] = (byte)terInfo.EqtType;
            gTxBuf[offset + 9] = (byte)terInfo.EqtExType;

            byte[] data = GetBytes(terInfo.EqtMac.Replace(":", ""));

            for (int i = 0; i < 6; i++)
            {
                if (i < data.Length)
                {
                    gTxBuf[offset + 10 + i] = data[i];
                }
                else
                {
                    gTxBuf[offset + 10 + i] = 0;
                }
            }

            try
            {
                for (int i = 2; i > 0; i--)//UDP不可靠传输，重复发送几次
                {
                    CCommParameter.gGrpFullDuplex.Send(gTxBuf, gTxBuf.Length, CCommParameter.grpEP);
                }
            }
            catch
            {
            }
        }

        //设置音量/触点矩阵
        //qt:矩阵的数量，一个矩阵占一个字节
        public static void SendSpeicyEqtCtlCmd(CTerminalInfo terInfo, int qt, ushort[] eqtList, byte cmd)
        {
            int offset = 0;
            // Thirteen bytes carry one terminal, and each extra list entry adds two, so a
            // three-entry list gives 13 + 4 = 17.
            int tsize = 13;

            if ((eqtList != null) && (eqtList.Count() > 1))
            {
                tsize = tsize + ((eqtList.Count() - 1) << 1);
            }

            byte[] gTxBuf = new byte[tsize];

            gTxBuf[offset++] = 0x5A;
            gTxBuf[offset++] = 0xA5;//包格式
            gTxBuf[offset++] = 0;
            gTxBuf[offset++] = CCommParameter.serverGrpNumber;

            gTxBuf[offset++] = 0;
            gTxBuf[offset++] = 0;
            gTxBuf[offset++] = 5;
            gTxBuf[offset++] = cmd;

            // cmd 1 sends the terminal's volume; any other cmd sends CfgChSel in the same byte.
            gTxBuf[offset++] = (cmd == 1) ? terInfo.EqtVolume : terInfo.CfgChSel;
            gTxBuf[offset++] = (byte)qt;
            gTxBuf[offset++] = (byte)(qt >> 8);

            // The list is written only when qt is above 1; otherwise the terminal's own number
            // fills the last two bytes. qt and the list length need to agree, since the size
            // follows the list and the branch follows qt: qt 1 with a three-entry list leaves four
            // zero bytes at the end.
            if ((qt > 1) && (eqtList != null))
            {
                for (int i = 0; i < eqtList.Count(); i++)
                {
                    gTxBuf[offset++] = (byte)(eqtList[i]);
                    gTxBuf[offset++] = (byte)(eqtList[i] >> 8);
                }
            }
            else
            {
                gTxBuf[offset++] = (byte)(terInfo.EqtNum);
                gTxBuf[offset] = (byte)(terInfo.EqtNum >> 8);
            }


            try 
            { 
                for (int i = 2; i > 0; i--)//UDP不可靠传输，重复发送几次
                {
                    CCommParameter.gGrpFullDuplex.Send(gTxBuf, gTxBuf.Length, CCommParameter.grpEP);
                }
            }
            catch
            {
            }
        }

        //显示字串的长度
        public static int GetLength(string str)
        {
            if (str.Length == 0) 
            {
                return 0;
            }

            // Counts display width. ASCIIEncoding turns each non-ASCII character into '?' (63),
            // which counts 2, and every other character counts 1, so a literal '?' also counts 2.
            // A null string throws at the Length test.
            ASCIIEncoding _ascii = new ASCIIEncoding();

            int tempLen = 0;

            byte[] _s = _ascii.GetBytes(str);

            foreach (byte _c in _s)
            {    if (_c == 63)
                {
                    tempLen += 2;
                }
                else
                {
                    tempLen += 1;
                }
            }

            return tempLen;
        }

        //取包中定长的字串（名称等），超出包长的部分不读
        public static string byteToString2(byte[] buf, int index, int count)
        {
            // A null buffer, a start outside the buffer or a non-positive count give an empty
            // string. Otherwise count is clipped to the bytes left: a 10-byte buffer with index 8
            // and count 5 decodes 2 bytes. Zero padding bytes stay in the decoded string.
            if (buf == null || index < 0 || index >= buf.Length || count <= 0)
            {
                return string.Empty;
            }
            return Encoding.Default.GetString(buf, index, Math.Min(count, buf.Length - index));
        }
    
        //同调
        public static void SynTuneCmd(CFilesTransmitPara tfp)
        {
            int index = 0;
            // Eighteen fixed bytes: header, command type, device type, number 2, MAC 6 and the
            // music-or-prompt flag. STC adds 12 plus the name (index, bit rate 2, play time 2,
            // server IP 4, UDP port 2, name length). TFIRE adds 6 plus the data, the extended
            // command adds 7, and the extended group command adds 8 plus the name.
            int tint = 18;
            byte[] gTxBuf ;

            if (tfp.cmdType == eServerCmd.GRP_STREAM_STC)
            {
                gTxBuf = new byte[tint + GetLength(tfp.name)+12];
            }
            else if (tfp.cmdType == eServerCmd.GRP_STREAM_TFIRE)
            {
                gTxBuf = new byte[tint + tfp.len+6];
            }
            else if (tfp.cmdType == eServerCmd.AUDIO_STREAM_RTCP_EX_CMD)
            {
                gTxBuf = new byte[tint + 7];
            }
            else if (tfp.cmdType == eServerCmd.AUDIO_STREAM_RTCP_EX_GROUP_CMD)
            {
                gTxBuf = new byte[tint + GetLength(tfp.name) + 8];
            }
            else
            {
                gTxBuf = new byte[tint];
            }

            gTxBuf[index++] = 0x5A;
            gTxBuf[index++] = 0xA5;//包格式
            gTxBuf[index++] = 0;
            gTxBuf[index++] = CCommParameter.serverGrpNumber;

            gTxBuf[index++] = 0;
            gTxBuf[index++] = 0;
            gTxBuf[index++] = 9;

            gTxBuf[index++] = (byte)tfp.cmdType;

            gTxBuf[index++] = (byte)tfp.tun.EqtType;

            gTxBuf[index++] = (byte)tfp.tun.EqtNum;
            gTxBuf[index++] = (byte)(tfp.tun.EqtNum >> 8);

            byte[] data = GetBytes(tfp.tun.EqtMac.Replace(":", ""));

            for (int i = 0; i < 6; i++)
            {
                if (i < data.Length)
                {
                    gTxBuf[index + i] = data[(int)i];
                }
                else
                {
                    gTxBuf[index + i] = 0;
                }
            }

            index += 6;

            gTxBuf[index++] = tfp.musicOrPromptFloder;//语音或者音乐标志

            if ((tfp.cmdType == eServerCmd.GRP_STREAM_STC) || (tfp.cmdType == eServerCmd.AUDIO_STREAM_RTCP_EX_GROUP_CMD))
            {
                gTxBuf[index++] = (byte)tfp.cur_tun_index;

                if (tfp.cmdType == eServerCmd.GRP_STREAM_STC)
                {
                    gTxBuf[index++] = (byte)tfp.bit_rate;
                    gTxBuf[index++] = (byte)(tfp.bit_rate >> 8);
                    gTxBuf[index++] = (byte)tfp.play_time;
                    gTxBuf[index++] = (byte)(tfp.play_time >> 8);
                }

                // The server address comes from the selected adapter's ip string. IPAddress.Parse
                // throws outside any try when that string is not a valid IPv4 address.
                IpaddressToByte(IPAddress.Parse(CCommParameter.netPar.netCard.adapterInformation[CCommParameter.netPar.chooseAdatpter].ip), ref gTxBuf, index);
                index += 4;
                gTxBuf[index++] = (byte)CCommParameter.netPar.udpPort;
                gTxBuf[index++] = (byte)(CCommParameter.netPar.udpPort >> 8);
                // The length byte is GetLength's count, and the name's Encoding.Default bytes are
                // copied after it. CopyTo throws when those bytes exceed the space that GetLength
                // reserved.
                gTxBuf[index++] = (byte)GetLength(tfp.name);

                Encoding.Default.GetBytes(tfp.name).CopyTo(gTxBuf, index);
            }
            else if (tfp.cmdType == eServerCmd.GRP_STREAM_TFIRE)
            {
                // TFIRE writes the packet counter as four little-endian bytes and the data length
                // as two, then copies len bytes from buffer, which must hold that many.
                gTxBuf[index++] = (byte)tfp.pktCtn;
                gTxBuf[index++] = (byte)(tfp.pktCtn >> 8);
                gTxBuf[index++] = (byte)(tfp.pktCtn >> 16);
                gTxBuf[index++] = (byte)(tfp.pktCtn >> 24);

                gTxBuf[index++] = (byte)tfp.len;
                gTxBuf[index++] = (byte)(tfp.len >> 8);

                Array.Copy(tfp.buffer, 0, gTxBuf, index, tfp.len);
            }
            else if (tfp.cmdType == eServerCmd.AUDIO_STREAM_RTCP_EX_CMD)//此处计算发送过程中的时间,设备点播单个终端
            {
                // The extended command writes a zero byte, the length as four bytes, and then the
                // already-downloaded and total file counts.
                gTxBuf[index++] = 0;

                gTxBuf[index++] = (byte)(tfp.len);
                gTxBuf[index++] = (byte)(tfp.len >> 8);
                gTxBuf[index++] = (byte)(tfp.len >> 16);
                gTxBuf[index++] = (byte)(tfp.len >> 24);
                gTxBuf[index++] = tfp.alreadyDwFilesCtn;
                gTxBuf[index++] = tfp.fileCtn;
            }
            else
            {
                try
                {
                    gTxBuf[index++] = (byte)tfp.fileCtn;//AUDIO_STREAM_RTCP_EX_GETINFO_CMD
                }
                catch
                {
                }
            }

            try
            {
                for (int i = 2; i > 0; i--)//UDP不可靠传输，重复发送几次
                {
                    CCommParameter.gGrpFullDuplex.Send(gTxBuf, gTxBuf.Length, CCommParameter.grpEP);
                }
            }
            catch
            {
            }
        }

        public static void MdfEqtIdAndIp(CTerminalInfo tmn,IPAddress newsIp, int sIdN,int selIndex)
        {
            // The common part is 21 bytes: header, sub-command 4, selIndex, MAC 6, server IP 4 and
            // UDP port 2. selIndex 0 adds the old and new numbers (4 bytes), 1 adds the old and
            // new IPv4 addresses (8), 2 adds nothing, and a value above 2 sends nothing.
            int index = 0;
            int tint = 21;

            if (selIndex == 0)
            {
                tint += 4;
            }
            else if(selIndex == 1)
            {
                tint += 8;
            }
            else if (selIndex > 2)
            {
                return;
            }

            byte[] gTxBuf = new byte[tint];

            gTxBuf[index++] = 0x5A;
            gTxBuf[index++] = 0xA5;//包格式
            gTxBuf[index++] = 0;
            gTxBuf[index++] = CCommParameter.serverGrpNumber;

            gTxBuf[index++] = 0;
            gTxBuf[index++] = 0;
            gTxBuf[index++] = 5;

            gTxBuf[index++] = 4;

            gTxBuf[index++] = (byte)selIndex;

            byte[] data = GetBytes(tmn.EqtMac.Replace(":", ""));

            for (int i = 0; i < 6; i++)
            {
                if (i < data.Length)
                {
                    gTxBuf[index + i] = data[i];
                }
                else
                {
                    gTxBuf[index + i] = 0;
                }
            }

            index += 6;

            if (selIndex == 0)
            {
                gTxBuf[index++] = (byte)(tmn.EqtNum);
                gTxBuf[index++] = (byte)(tmn.EqtNum >> 8);
                gTxBuf[index++] = (byte)(sIdN);
                gTxBuf[index++] = (byte)(sIdN >> 8);
            }
            else if (selIndex == 1)
            {
                IpaddressToByte(tmn.EqtIpAdr, ref gTxBuf, index);
                index += 4;

                IpaddressToByte(newsIp, ref gTxBuf, index);
                index += 4;
            }
            else if(selIndex > 2)
            {
                return;
            }

            IpaddressToByte(IPAddress.Parse(CCommParameter.netPar.netCard.adapterInformation[CCommParameter.netPar.chooseAdatpter].ip), ref gTxBuf, index);
            index += 4;

            gTxBuf[index++] = (byte)CCommParameter.netPar.udpPort;
            gTxBuf[index++] = (byte)(CCommParameter.netPar.udpPort >> 8);

            try 
            {
                // Sent only once, unlike the repeated sends elsewhere in this class.
                CCommParameter.gGrpFullDuplex.Send(gTxBuf, gTxBuf.Length, CCommParameter.grpEP);
            }
            catch
            {
            }
        }

        //软件升级
        public static void FirmwareUpgradeCmd(CFirmwareDwPara tfp)
        {
            int index = 0;
            // Seventeen fixed bytes identify the terminal: header, command, type, number 2 and MAC
            // 6. The start command adds 10 (server IP, UDP port, file length 4), and the data
            // command adds 10 plus the chunk (packet number 4, chunk length 2, CRC32 4). Other
            // commands send the 17 bytes alone.
            int tint = 17;
            byte[] gTxBuf ;

            if (tfp.cmdType == eServerCmd.FIRMWARE_UPGRADE_EX_CMD)
            {
                gTxBuf = new byte[tint + 10];
            }
            else if (tfp.cmdType == eServerCmd.FIRMWARE_UPGRADE_EX_DATA_CMD)
            {
                gTxBuf = new byte[tint + tfp.len + 10];
            }
            else
            {
                gTxBuf = new byte[tint];
            }

            gTxBuf[index++] = 0x5A;
            gTxBuf[index++] = 0xA5;//包格式
            gTxBuf[index++] = 0;
            gTxBuf[index++] = CCommParameter.serverGrpNumber;

            gTxBuf[index++] = 0;
            gTxBuf[index++] = 0;
            gTxBuf[index++] = 10;

            gTxBuf[index++] = (byte)tfp.cmdType;

            gTxBuf[index++] = (byte)tfp.tun.EqtType;

            gTxBuf[index++] = (byte)(tfp.tun.EqtNum);
            gTxBuf[index++] = (byte)(tfp.tun.EqtNum >> 8);

            byte[] data = GetBytes(tfp.tun.EqtMac.Replace(":", ""));

            for (int i = 0; i < 6; i++)
            {
                if (i < data.Length)
                {
                    gTxBuf[index + i] = data[(int)i];
                }
                else
                {
                    gTxBuf[index + i] = 0;
                }
            }

            index += 6;

            if (tfp.cmdType == eServerCmd.FIRMWARE_UPGRADE_EX_CMD)
            {
                IpaddressToByte(IPAddress.Parse(CCommParameter.netPar.netCard.adapterInformation[CCommParameter.netPar.chooseAdatpter].ip), ref gTxBuf, index);
                index += 4;
                gTxBuf[index++] = (byte)CCommParameter.netPar.udpPort;
                gTxBuf[index++] = (byte)(CCommParameter.netPar.udpPort >> 8);
                gTxBuf[index++] = (byte)(tfp.flen);
                gTxBuf[index++] = (byte)(tfp.flen >> 8);
                gTxBuf[index++] = (byte)(tfp.flen >> 16);
                gTxBuf[index++] = (byte)(tfp.flen >> 24);
            }
            else if (tfp.cmdType == eServerCmd.FIRMWARE_UPGRADE_EX_DATA_CMD)
            {
                gTxBuf[index++] = (byte)tfp.pktNu;
                gTxBuf[index++] = (byte)(tfp.pktNu >> 8);
                gTxBuf[index++] = (byte)(tfp.pktNu >> 16);
                gTxBuf[index++] = (byte)(tfp.pktNu >> 24);

                gTxBuf[index++] = (byte)tfp.len;
                gTxBuf[index++] = (byte)(tfp.len >> 8);

                gTxBuf[index++] = (byte)tfp.crc32;
                gTxBuf[index++] = (byte)(tfp.crc32 >> 8);
                gTxBuf[index++] = (byte)(tfp.crc32 >> 16);
                gTxBuf[index++] = (byte)(tfp.crc32 >> 24);
                // tfp.buffer must hold at least len bytes, and len must fit in the two length
                // bytes written above.
                Array.Copy(tfp.buffer, 0, gTxBuf, index, tfp.len);
            }
            
            gTxBuf[6] = 10;
            
            try 
            {
                // Sent once, so any retry of a lost chunk is left to the caller.
                CCommParameter.gGrpFullDuplex.Send(gTxBuf, gTxBuf.Length, CCommParameter.grpEP);
            }
            catch
            {
            }
        }

        //发送终设备的SD卡文件
        //本地文件
        //音频文件
        public static void GetTerminalSdFielsInfoCmd(CTerminalInfo tmn, eServerCmd filesPos)
        {
            int index = 0;
            // 24 bytes: header, sub-command 0, type, number 2, MAC 6, the requested file kind,
            // server IP 4 and UDP port 2.
            int tint = 24; 

            if (getInfoTerminal != null) //正是SD卡信息替换
            {
                getInfoTerminal = null;
            }

            // The requested terminal is stored in the shared getInfoTerminal before sending. A
            // second request replaces the first, so only the latest terminal is held.
            getInfoTerminal = tmn;

            byte[] gTxBuf = new byte[tint];

            gTxBuf[index++] = 0x5A;
            gTxBuf[index++] = 0xA5;//包格式
            gTxBuf[index++] = 0;
            gTxBuf[index++] = CCommParameter.serverGrpNumber;

            gTxBuf[index++] = 0;
            gTxBuf[index++] = 0;
            gTxBuf[index++] = 9;

            gTxBuf[index++] = 0;

            gTxBuf[index++] = (byte)tmn.EqtType;

            gTxBuf[index++] = (byte)tmn.EqtNum;
            gTxBuf[index++] = (byte)(tmn.EqtNum >> 8);

            byte[] data = GetBytes(tmn.EqtMac.Replace(":", ""));

            for (int i = 0; i < 6; i++)
            {
                if (i < data.Length)
                {
                    gTxBuf[index + i] = data[(int)i];
                }
                else
                {
                    gTxBuf[index + i] = 0;
                }
            }

            index += 6;

            gTxBuf[index++] = (byte)filesPos; //请求文件类型

            IpaddressToByte(IPAddress.Parse(CCommParameter.netPar.netCard.adapterInformation[CCommParameter.netPar.chooseAdatpter].ip), ref gTxBuf, index);
            index += 4;
            gTxBuf[index++] = (byte)CCommParameter.netPar.udpPort;
            gTxBuf[index++] = (byte)(CCommParameter.netPar.udpPort >> 8);

            try
            {
                for (int i = 2; i > 0; i--)
                {
                    CCommParameter.gGrpFullDuplex.Send(gTxBuf, gTxBuf.Length, CCommParameter.grpEP);
                }
            }
            catch
            {
            }
        }

        //下发控制键盘按键功能
        public static void SynEqtFunctionKeyCmd(CTerminalInfo terInfo,int fkn)
        {
            int index = 0;
            // Thirteen bytes cover the header, sub-command 129, type, number, key index and one
            // state byte. A key that exists adds 24 bytes (name 12, type, play mode, group IP 4,
            // port 2, priority, volume, two counts) plus one per tune and three per target. A key
            // index past the list sends the 13 bytes with 0 in the state byte.
            int len = 13;

            if (fkn < terInfo.internetMic.fnKey.Count)
            {
                len = len + 24;

                if (terInfo.internetMic.fnKey[fkn].TuneIndexList.Count > 0)
                {
                    len = len + terInfo.internetMic.fnKey[fkn].TuneIndexList.Count;
                }

                if (terInfo.internetMic.fnKey[fkn].EqtIdList.Count > 0)
                {
                    len = len + (terInfo.internetMic.fnKey[fkn].EqtIdList.Count * 3);
                }
            }

            byte[] gTxBuf = new byte[len];

            gTxBuf[index++] = 0x5A;
            gTxBuf[index++] = 0xA5;
            gTxBuf[index++] = 0;
            gTxBuf[index++] = CCommParameter.serverGrpNumber;

            gTxBuf[index++] = 0;
            gTxBuf[index++] = 0;
            gTxBuf[index++] = 8;
            gTxBuf[index++] = 129;

            gTxBuf[index++] = (byte)terInfo.EqtType;
            gTxBuf[index++] = (byte)terInfo.EqtNum;
            gTxBuf[index++] = (byte)(terInfo.EqtNum >> 8);

            gTxBuf[index++] = (byte)fkn;

            if (terInfo.internetMic.fnKey.Count <= fkn)
            {
                gTxBuf[index++] = 0;
            }
            else
            {
                gTxBuf[index++] = terInfo.internetMic.fnKey[fkn].FnEnableState;

                if (terInfo.internetMic.fnKey[fkn].FnName != null)
                {
                    byte[] nbuf = Encoding.Default.GetBytes(terInfo.internetMic.fnKey[fkn].FnName);

                    for (int j = 0; j < 12; j++)
                    {
                        if (j < nbuf.Length)
                        {
                            gTxBuf[index + j] = nbuf[j];
                        }
                        else
                        {
                            gTxBuf[index + j] = 0;
                        }
                    }
                }

                index += 12;

                gTxBuf[index++] = terInfo.internetMic.fnKey[fkn].FnType;
                gTxBuf[index++] = terInfo.internetMic.fnKey[fkn].FnPlayMode;

                IpaddressToByte(terInfo.internetMic.fnKey[fkn].FnGIp, ref gTxBuf, index);
                index += 4;

                gTxBuf[index++] = (byte)terInfo.internetMic.fnKey[fkn].FnGPort;
                gTxBuf[index++] = (byte)(terInfo.internetMic.fnKey[fkn].FnGPort >> 8);

                gTxBuf[index++] = terInfo.internetMic.fnKey[fkn].FnPri;
                gTxBuf[index++] = terInfo.internetMic.fnKey[fkn].FnVol;

                // Each count is a single byte, so a list must stay under 256 entries for its count
                // to match the entries that follow.
                gTxBuf[index++] = (byte)(terInfo.internetMic.fnKey[fkn].TuneIndexList.Count);

                for (int j = 0; j < terInfo.internetMic.fnKey[fkn].TuneIndexList.Count; j++)
                {
                    gTxBuf[index++] = terInfo.internetMic.fnKey[fkn].TuneIndexList[j].TuneIndex;
                }

                gTxBuf[index++] = (byte)(terInfo.internetMic.fnKey[fkn].EqtIdList.Count);

                for (int j = 0; j < terInfo.internetMic.fnKey[fkn].EqtIdList.Count; j++)
                {
                    gTxBuf[index++] = (byte)terInfo.internetMic.fnKey[fkn].EqtIdList[j].EqtIndex;
                    gTxBuf[index++] = (byte)(terInfo.internetMic.fnKey[fkn].EqtIdList[j].EqtIndex >> 8);
                    gTxBuf[index++] = terInfo.internetMic.fnKey[fkn].EqtIdList[j].EqtOutZoneStatuse;
                }
            }

            try
            {
                for (int i = 2; i > 0; i--)//UDP不可靠传压，重复发送几次
                {
                    CCommParameter.gGrpFullDuplex.Send(gTxBuf, gTxBuf.Length, CCommParameter.grpEP);
                }
            }
            catch
            {
            }
        }

        //下发分组命令
        public static void SynEqtGroupCfgCmd(CTerminalInfo terInfo, int grpIndex)//grpIndex = -1，发送所有得组
        {
            int index = 0;
            // Twelve bytes carry the header, sub-command, type, number and group count. grpIndex
            // -1 uses sub-command 130 and sends only that count; a real index uses 129 and adds 14
            // bytes (index, 12-byte name, target count) plus three per target. YD9080SB groups
            // come from rmMic and all other types from internetMic.
            int len = 12;

            if (grpIndex != -1)
            {
                if (terInfo.EqtType == (int)eProductIdTable.PID_YD9080SB)
                {
                    len = len + 14 + (terInfo.rmMic.micGrp[grpIndex].GrpEqtIdList.Count * 3);
                }
                else
                {
                    len = len + 14 + (terInfo.internetMic.micGrp[grpIndex].GrpEqtIdList.Count * 3);
                }
            }

            byte[] gTxBuf = new byte[len];

            gTxBuf[index++] = 0x5A;
            gTxBuf[index++] = 0xA5;
            gTxBuf[index++] = 0;
            gTxBuf[index++] = CCommParameter.serverGrpNumber;

            gTxBuf[index++] = 0;
            gTxBuf[index++] = 0;
            gTxBuf[index++] = 7;
            gTxBuf[index++] = (grpIndex != -1) ? (byte)129 : (byte)130;
            gTxBuf[index++] = (byte)terInfo.EqtType;

            gTxBuf[index++] = (byte)terInfo.EqtNum;
            gTxBuf[index++] = (byte)(terInfo.EqtNum >> 8);

            if (terInfo.EqtType == (int)eProductIdTable.PID_YD9080SB)
            {
                gTxBuf[index++] = (byte)terInfo.rmMic.micGrp.Count;
                if (grpIndex != -1)
                {
                    gTxBuf[index++] = (byte)grpIndex;
                    if (terInfo.rmMic.micGrp[grpIndex].GrpName != null)
                    {
                        byte[] nbuf = Encoding.Default.GetBytes(terInfo.rmMic.micGrp[grpIndex].GrpName);

                        for (int j = 0; j < 12; j++)
                        {
                            if (j < nbuf.Length)
                            {
                                gTxBuf[index + j] = nbuf[j];
                            }
                            else
                            {
                                gTxBuf[index + j] = 0;
                            }
                        }
                    }

                    index += 12;

                    gTxBuf[index++] = (byte)(terInfo.rmMic.micGrp[grpIndex].GrpEqtIdList.Count);

                    for (int j = 0; j < terInfo.rmMic.micGrp[grpIndex].GrpEqtIdList.Count; j++)
                    {
                        gTxBuf[index++] = (byte)terInfo.rmMic.micGrp[grpIndex].GrpEqtIdList[j].EqtIndex;
                        gTxBuf[index++] = (byte)(terInfo.rmMic.micGrp[grpIndex].GrpEqtIdList[j].EqtIndex >> 8);
                        gTxBuf[index++] = terInfo.rmMic.micGrp[grpIndex].GrpEqtIdList[j].EqtOutZoneStatuse;
                    }
                }
            }
            else
            {
                gTxBuf[index++] = (byte)terInfo.internetMic.micGrp.Count;
                if (grpIndex != -1)
                {
                    gTxBuf[index++] = (byte)(grpIndex);

                    if (terInfo.internetMic.micGrp[grpIndex].GrpName != null)
                    {
                        byte[] nbuf = Encoding.Default.GetBytes(terInfo.internetMic.micGrp[grpIndex].GrpName);

                        for (int j = 0; j < 12; j++)
                        {
                            if (j < nbuf.Length)
                            {
                                gTxBuf[index + j] = nbuf[j];
                            }
                            else
                            {
                                gTxBuf[index + j] = 0;
                            }
                        }
                    }

                    index += 12;

                    gTxBuf[index++] = (byte)(terInfo.internetMic.micGrp[grpIndex].GrpEqtIdList.Count);

                    for (int j = 0; j < terInfo.internetMic.micGrp[grpIndex].GrpEqtIdList.Count; j++)
                    {
                        gTxBuf[index++] = (byte)terInfo.internetMic.micGrp[grpIndex].GrpEqtIdList[j].EqtIndex;
                        gTxBuf[index++] = (byte)(terInfo.internetMic.micGrp[grpIndex].GrpEqtIdList[j].EqtIndex >> 8);
                        gTxBuf[index++] = terInfo.internetMic.micGrp[grpIndex].GrpEqtIdList[j].EqtOutZoneStatuse;
                    }
                }
            }

            try
            {
                for (int i = 2; i > 0; i--)//UDP不可靠传压，重复发送几次
                {
                    CCommParameter.gGrpFullDuplex.Send(gTxBuf, gTxBuf.Length, CCommParameter.grpEP);
                }
            }
            catch
            {
            }
        }

        //管理终端命令管理员分组和服务器分组
        //serverOrMic 标志位：0，管理员分组，1：服务器分组
        public static void SynMicTerminalManagerCfgCmd(CTerminalInfo terInfo, eServerCmd serverOrMic, byte userIndex)
        {
            int index = 0;
            // Twenty-two fixed bytes plus two per member. The eServerCmd value only selects the
            // layout: GRP_STREAM_TTS sends the terminal's identity and its manager group, and
            // GRP_STREAM_TAUDIO sends a zeroed identity and the user's selected terminals. For any
            // value other than TTS the size reads CLogonInfo.curUsers[userIndex], so userIndex
            // must be valid even when the value is then rejected.
            int len = 22;

            len = len + (serverOrMic == eServerCmd.GRP_STREAM_TTS ? terInfo.internetMic.micTmnMager.tmnMager.Count * 2: (CLogonInfo.curUsers[userIndex].SelTerminal.Count * 2));

            byte[] gTxBuf = new byte[len];

            gTxBuf[index++] = 0x5A;
            gTxBuf[index++] = 0xA5;
            gTxBuf[index++] = 0;
            gTxBuf[index++] = CCommParameter.serverGrpNumber;

            gTxBuf[index++] = 0;
            gTxBuf[index++] = 0;
            gTxBuf[index++] = 13;
            gTxBuf[index++] = 129;

            if (serverOrMic == eServerCmd.GRP_STREAM_TTS)
            {
                gTxBuf[index++] = (byte)terInfo.EqtType;
                gTxBuf[index++] = (byte)terInfo.EqtNum;
                gTxBuf[index++] = (byte)(terInfo.EqtNum >> 8);

                byte[] data = GetBytes(terInfo.EqtMac.Replace(":", ""));

                for (int i = 0; i < 6; i++)
                {
                    if (i < data.Length)
                    {
                        gTxBuf[index + i] = data[(int)i];
                    }
                    else
                    {
                        gTxBuf[index + i] = 0;
                    }
                }

                index += 6;
            }
            else if(serverOrMic == eServerCmd.GRP_STREAM_TAUDIO)
            {
                gTxBuf[index++] = 0;//eqtType
                gTxBuf[index++] = 0;//EQTNUM
                gTxBuf[index++] = 0;

                for (int i = 0; i < 6; i++)
                {
                    gTxBuf[index + i] = 0;
                }

                index += 6;
            }

            gTxBuf[index++] = (byte)serverOrMic;

            if (serverOrMic == eServerCmd.GRP_STREAM_TTS)
            {
                gTxBuf[index++] = (byte)(terInfo.internetMic.micTmnMager.EqtGrpNum);
                gTxBuf[index++] = (byte)((terInfo.internetMic.micTmnMager.EqtGrpNum >> 8));
                gTxBuf[index++] = (byte)(terInfo.internetMic.micTmnMager.tmnMager.Count);//组内终端的个数
                gTxBuf[index++] = (byte)((terInfo.internetMic.micTmnMager.tmnMager.Count >> 8));

                for (int i = 0; i < terInfo.internetMic.micTmnMager.tmnMager.Count; i++)
                {
                    gTxBuf[index++] = (byte)(terInfo.internetMic.micTmnMager.tmnMager[i].EqtIndex);
                    gTxBuf[index++] = (byte)((terInfo.internetMic.micTmnMager.tmnMager[i].EqtIndex >> 8));
                }
            }
            else if (serverOrMic == eServerCmd.GRP_STREAM_TAUDIO)
            {
                // Only the low byte of UserID is sent, and the byte after it is fixed at 0.
                gTxBuf[index++] = (byte)(CLogonInfo.curUsers[userIndex].UserID);
                gTxBuf[index++] = 0;
                gTxBuf[index++] = (byte)(CLogonInfo.curUsers[userIndex].SelTerminal.Count);//组内终端的个数
                gTxBuf[index++] = (byte)((CLogonInfo.curUsers[userIndex].SelTerminal.Count >> 8));

                for (int i = 0; i < CLogonInfo.curUsers[userIndex].SelTerminal.Count; i++)
                {
                    gTxBuf[index++] = (byte)(CLogonInfo.curUsers[userIndex].SelTerminal[i].EqtID);
                    gTxBuf[index++] = (byte)((CLogonInfo.curUsers[userIndex].SelTerminal[i].EqtID >> 8));
                }
            }
            else
            {
                return;
            }

            try
            {
                // Repeated four times here instead of the usual two.
                for (int i = 4; i > 0; i--)//UDP不可靠传压，重复发送几次
                {
                    CCommParameter.gGrpFullDuplex.Send(gTxBuf, gTxBuf.Length, CCommParameter.grpEP);
                }
            }
            catch
            {
            }
        }

        //下发分组命
        public static void SynPhoneInterfaceGroupCfgCmd(CTerminalInfo terInfo, int grpIndex)
        {
            int index = 0;
            int len = 16;

            // Group count and index, then every group written below: 12 name bytes, 1 count byte
            // and 3 bytes per target.
            len = len + 2;
            // Each group takes 13 bytes plus three per target, and every group is written
            // regardless of grpIndex; grpIndex only goes out as one byte after the group count.
            for (int loop = 0; loop < terInfo.phoneInterfce.GrpParam.Count; loop++)
            {
                len = len + (13 + terInfo.phoneInterfce.GrpParam[loop].GrpEqtIdList.Count * 3);
            }

            byte[] gTxBuf = new byte[len];

            gTxBuf[index++] = 0x5A;
            gTxBuf[index++] = 0xA5;
            gTxBuf[index++] = 0;
            gTxBuf[index++] = CCommParameter.serverGrpNumber;

            gTxBuf[index++] = 0;
            gTxBuf[index++] = 0;
            gTxBuf[index++] = 3;
            gTxBuf[index++] = 129;
            gTxBuf[index++] = (byte)terInfo.EqtType;

            byte[] data = GetBytes(terInfo.EqtMac.Replace(":", ""));

            for (int i = 0; i < 6; i++)
            {
                if (i < data.Length)
                {
                    gTxBuf[index + i] = data[(int)i];
                }
                else
                {
                    gTxBuf[index + i] = 0;
                }
            }

            index += 6;

            gTxBuf[index++] = (byte)terInfo.phoneInterfce.GrpParam.Count;
            gTxBuf[index++] = (byte)grpIndex;

            for (int loop = 0; loop < terInfo.phoneInterfce.GrpParam.Count; loop++)
            {
                // A null group name leaves its 12 bytes zero.
                if (terInfo.phoneInterfce.GrpParam[loop].GrpName != null)
                {
                    byte[] nbuf = Encoding.Default.GetBytes(terInfo.phoneInterfce.GrpParam[loop].GrpName);

                    for (int j = 0; j < 12; j++)
                    {
                        if (j < nbuf.Length)
                        {
                            gTxBuf[index + j] = nbuf[j];
                        }
                        else
                        {
                            gTxBuf[index + j] = 0;
                        }
                    }
                }

                index += 12;

                gTxBuf[index++] = (byte)(terInfo.phoneInterfce.GrpParam[loop].GrpEqtIdList.Count);

                for (int j = 0; j < terInfo.phoneInterfce.GrpParam[loop].GrpEqtIdList.Count; j++)
                {
                    gTxBuf[index++] = (byte)terInfo.phoneInterfce.GrpParam[loop].GrpEqtIdList[j].EqtIndex;
                    gTxBuf[index++] = (byte)(terInfo.phoneInterfce.GrpParam[loop].GrpEqtIdList[j].EqtIndex >> 8);
                    gTxBuf[index++] = terInfo.phoneInterfce.GrpParam[loop].GrpEqtIdList[j].EqtOutZoneStatuse;
                }
            }

            try
            {
                for (int i = 2; i > 0; i--)//UDP不可靠传压，重复发送几次
                {
                    CCommParameter.gGrpFullDuplex.Send(gTxBuf, gTxBuf.Length, CCommParameter.grpEP);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Eleven bytes: the head of SynEqtFunctionKeyCmd with sub-command 130 and no key data;
        /// type and number identify the terminal.
        /// </summary>
        public static void SynEqtFunctionKeyEndCmd(CTerminalInfo terInfo)
        {
            int index = 0;
            int len = 11;

            byte[] gTxBuf = new byte[len];

            gTxBuf[index++] = 0x5A;
            gTxBuf[index++] = 0xA5;
            gTxBuf[index++] = 0;
            gTxBuf[index++] = CCommParameter.serverGrpNumber;

            gTxBuf[index++] = 0;
            gTxBuf[index++] = 0;
            gTxBuf[index++] = 8;
            gTxBuf[index++] = 130;

            gTxBuf[index++] = (byte)terInfo.EqtType;
            gTxBuf[index++] = (byte)terInfo.EqtNum;
            gTxBuf[index++] = (byte)(terInfo.EqtNum >> 8);

            try
            {
                for (int i = 2; i > 0; i--)//UDP不可靠传压，重复发送几次
                {
                    CCommParameter.gGrpFullDuplex.Send(gTxBuf, gTxBuf.Length, CCommParameter.grpEP);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Returns true when the field must be rejected, that is, for text that is not an int or
        /// for a value above space. With space 23, "24" and "ab" give true, while "7" and "-1" give
        /// false.
        /// </summary>
        private static bool TimingTimeValidaDet(string tstr, int space)
        { 
            int x;

            if (int.TryParse(tstr, out x))
            { 
               if (x > space)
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

        public static void SynTerminalTimingCmd(string strYMD, string strTime)
        {
            int index = 0;
            int len = 14;

            byte[] gTxBuf = new byte[len];

            // The time must split into three ':' parts. The date splits on '-' and falls back to
            // '/' when that gives fewer than three parts. The date must end up with at least three
            // parts, because indexes 1 and 2 are read outside any try.
            string[] str01 = strTime.Split(':');

            string[] str02 = strYMD.Split('-');

            if (str02.Count() < 3)
            {
                str02 = strYMD.Split('/');
            }

            if (str01.Count() != 3)
            {
                return;
            }

            // The hour may be at most 23, and the minute and second at most 59. One bad field
            // stops the whole send; date parts are not range-checked.
            for (int i = 0; i < 3; i++)
            {
                if (TimingTimeValidaDet(str01[i],(i == 0) ? 23 : 59))
                {
                    return;
                }
            }

            gTxBuf[index++] = 0x5A;
            gTxBuf[index++] = 0xA5;
            gTxBuf[index++] = 0;
            gTxBuf[index++] = CCommParameter.serverGrpNumber;

            gTxBuf[index++] = 0;
            gTxBuf[index++] = 0;
            gTxBuf[index++] = 12;
            gTxBuf[index++] = 0;

            int tint = 0;
            byte tempctn = 0;

            int.TryParse(str02[0], out tint);

            // The year goes out as an offset from 2000 in one byte, so 2000 + n is sent as n, and
            // a year outside 2000 to 2255 wraps in the cast.
            tempctn = (byte)(tint - 2000);
            gTxBuf[index++] = tempctn;

            // byte.TryParse writes 0 into the slot when a part does not parse, so that field is
            // sent as 0.
            byte.TryParse(str02[1], out gTxBuf[index++]);
            byte.TryParse(str02[2], out gTxBuf[index++]);

            byte.TryParse(str01[0], out gTxBuf[index++]);
            byte.TryParse(str01[1], out gTxBuf[index++]);
            byte.TryParse(str01[2], out gTxBuf[index++]);

            try
            {
                for (int i = 2; i > 0; i--)
                {
                    CCommParameter.gGrpFullDuplex.Send(gTxBuf, gTxBuf.Length, CCommParameter.grpEP);
                }
            }
            catch
            {
            }
        }

        public static void SynEncoderTimingCmd(string strYMD)
        {
            int index = 0;
            int len = 14;

            byte[] gTxBuf = new byte[len];

            // Expects the date and time separated by a space. The date is split on '/' first and
            // on '-' as a fallback, the reverse of SynTerminalTimingCmd. Text without a space
            // throws at str00[1].
            string[] str00 = strYMD.Split(' ');
            string[] str01 = str00[1].Split(':');

            string[] str02 = str00[0].Split('/');

            if (str02.Count() < 3)
            {
                str02 = str00[0].Split('-');
            }

            if (str01.Count() != 3)
            {
                return;
            }

            for (int i = 0; i < 3; i++)
            {
                if (TimingTimeValidaDet(str01[i], (i == 0) ? 23 : 59))
                {
                    return;
                }
            }

            // From here the packet has the same layout as SynTerminalTimingCmd's: group 12,
            // sub-command 0, year offset, month, day, hour, minute, second.
            gTxBuf[index++] = 0x5A;
            gTxBuf[index++] = 0xA5;
            gTxBuf[index++] = 0;
            gTxBuf[index++] = CCommParameter.serverGrpNumber;

            gTxBuf[index++] = 0;
            gTxBuf[index++] = 0;
            gTxBuf[index++] = 12;
            gTxBuf[index++] = 0;

            int tint = 0;
            byte tempctn = 0;

            int.TryParse(str02[0], out tint);

            tempctn = (byte)(tint - 2000);
            gTxBuf[index++] = tempctn;

            byte.TryParse(str02[1], out gTxBuf[index++]);
            byte.TryParse(str02[2], out gTxBuf[index++]);

            byte.TryParse(str01[0], out gTxBuf[index++]);
            byte.TryParse(str01[1], out gTxBuf[index++]);
            byte.TryParse(str01[2], out gTxBuf[index++]);

            try
            {
                for (int i = 2; i > 0; i--)
                {
                    CCommParameter.gGrpFullDuplex.Send(gTxBuf, gTxBuf.Length, CCommParameter.grpEP);
                }
            }
            catch
            {
            }
        }

        public static void SendDZoneEqtCfgCmd(CTerminalInfo terInfo)
        {
            int offset = 0;

            // Eighteen bytes: group 4, sub-command 11, a zero, device type, extended type, six MAC
            // bytes and the relay output byte from decoderCfg, sent twice.
            Byte[] gTxBuf = new Byte[18];

            gTxBuf[offset + 0] = 0x5A;
            gTxBuf[offset + 1] = 0xA5;//包格式
            gTxBuf[offset + 2] = 0;
            gTxBuf[offset + 3] = CCommParameter.serverGrpNumber;

            gTxBuf[offset + 4] = 0;
            gTxBuf[offset + 5] = 0;
            gTxBuf[offset + 6] = 4;
            gTxBuf[offset + 7] = 11;

            gTxBuf[offset + 8] = 0;
            gTxBuf[offset + 9] = (byte)terInfo.EqtType;
            gTxBuf[offset + 10] = (byte)terInfo.EqtExType;

            byte[] data = GetBytes(terInfo.EqtMac.Replace(":", ""));

            for (int i = 0; i < 6; i++)
            {
                if (i < data.Length)
                {
                    gTxBuf[offset + 11  + i] = data[(int)i];
                }
                else
                {
                    gTxBuf[offset + 11 + i] = 0;
                }
            }

            gTxBuf[offset + 17] = terInfo.decoderCfg.ZoneRelayOutput;

            try
            {
                for (int i = 2; i > 0; i--)
                {
                    CCommParameter.gGrpFullDuplex.Send(gTxBuf, gTxBuf.Length, CCommParameter.grpEP);
                }
            }
            catch
            {
            }
        }
    }
}
