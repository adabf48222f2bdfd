/*
 * A WPF window that sends one .bin firmware file to a queue of terminals, one terminal at a time,
 * on a worker thread. InitUpgradFirmwareWnd must run before the window is used: it binds both
 * lists, saves the progress row heights, hides those rows and builds the CRC table. Terminals join
 * dwloadingList by double-click or button only if their EqtMac is not queued yet and their EqtType
 * and EqtExType match the queued ones. For dwloadingList[0] the worker sends a start command, then
 * 1024-byte data packets each carrying a CRC32, then a restart trigger, and waits on
 * CCommParameter.gUdpFirmwareAckEvent after each send. firmUpFlag is true during a run; it blocks
 * double-click adding and closing the window.
 */
using Microsoft.Win32;
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Threading;
using System.IO.Pipes;
using System.Collections.ObjectModel;

namespace SelmeTro.Other
{
    /// <summary>
    /// UpgradeFirmware.xaml 的交互逻辑
    /// </summary>
    public partial class UpgradeFirmware : Window
    {

        /// <summary>
        /// The caller's collection, shown in lvTerminalList; this window only reads from it.
        /// </summary>
        private ObservableCollection<CTerminalInfo> terminalList;//终端列表
        /// <summary>
        /// Work queue: the worker always handles index 0 and removes it when that terminal is
        /// finished, so Count is the number of terminals still to go.
        /// </summary>
        private ObservableCollection<CTerminalInfo> dwloadingList;//已选中准备升级的终端列表

        /// <summary>
        /// Heights of grid rows 4 and 5 as set in XAML; ProcessStateDisplay(true) restores them
        /// after they have been set to zero.
        /// </summary>
        private GridLength upProcessStHightCtl;
        private GridLength upProcessPrHightCtl;

        /// <summary>
        /// Packet buffer, created per run by the worker; a read shorter than dataLen marks the last
        /// packet.
        /// </summary>
        byte[] buffer = null;
        int dataLen = 1024;

        /// <summary>
        /// One parameter object is reused for every command of a run; cmdType, pktNu, len, crc32
        /// and buffer are overwritten before each send.
        /// </summary>
        CFirmwareDwPara dwPara = new CFirmwareDwPara();//升级数据包

        /// <summary>
        /// Prefix of the progress text for the current terminal; the worker rebuilds it on the UI
        /// thread for each terminal.
        /// </summary>
        private string promptStr = null;

        private CByteCrc32 Crc32;

        /// <summary>
        /// Lets SetProgressBar marshal itself onto the window's thread.
        /// </summary>
        private delegate void SetProgressBarHandle(double value);

        //构造函数
        public UpgradeFirmware()
        {
            InitializeComponent();
        }

        //初始化
        public void InitUpgradFirmwareWnd(ObservableCollection<CTerminalInfo> tmn)
        {
            terminalList = tmn;
            dwloadingList = new ObservableCollection<CTerminalInfo>();

            lvTerminalList.ItemsSource = terminalList;
            lvDwTerminalList.ItemsSource = dwloadingList;

            labdscEqtTotal.Content = 0;


            // The heights must be saved before ProcessStateDisplay(false) zeroes them; otherwise
            // showing the progress rows later would restore a height of 0.
            upProcessStHightCtl = gridHighCtl.RowDefinitions[4].Height;
            upProcessPrHightCtl = gridHighCtl.RowDefinitions[5].Height;

            // These stay disabled until a terminal is queued; DownLoadingUIEnableCtl turns them
            // on.
            btnDownEqtCtl.IsEnabled = false;
            pmentDwCtl.IsEnabled = false;
            pmentDelCtl.IsEnabled = false;

            // Hiding also shrinks the window by 85, so hide and show calls must alternate: a
            // height H becomes H-85 here, H when a run starts and H-85 again when it ends.
            ProcessStateDisplay(false);

            //创建CRC32校验对象
            Crc32 = new CByteCrc32();
            //创建CR32校验表
            Crc32.init_crc32_tab();
        }


        //显示/隐藏升级进度
        private void ProcessStateDisplay(bool displayflag)
        {
            if (!displayflag)
            {
                gridHighCtl.RowDefinitions[4].Height = new GridLength(0, GridUnitType.Pixel);
                gridHighCtl.RowDefinitions[5].Height = new GridLength(0, GridUnitType.Pixel);
                // The 85 pixels match the space of the two hidden rows.
                fileDnWnd.Height -= 85;
            }
            else
            {
                gridHighCtl.RowDefinitions[4].Height = upProcessStHightCtl;
                gridHighCtl.RowDefinitions[5].Height = upProcessPrHightCtl;
                fileDnWnd.Height += 85;
            }
        }

        //选择升级包文件
        private void btnSelFirmwareCtl_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog fileDlg = new OpenFileDialog();

            fileDlg.Filter = "Binary file |*.bin";
            // Several files may be picked, but the loop below keeps only the first path and
            // breaks. A cancelled dialog leaves the label unchanged.
            fileDlg.Multiselect = true;

            if (fileDlg.ShowDialog() == true)
            {
                string[] pathsOfFiles = fileDlg.FileNames;

                foreach (var strPath in pathsOfFiles)
                {
                    // The label holds the chosen path; StartupFirmwareDwn reads it back as the
                    // file to send.
                    labelFirwarePathDisplay.Content = strPath;

                    break;
                }
            }
        }


        //双击添加终端
        private void lvTerminalList_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // While a run is active, double-clicks do not add terminals.
            if (!firmUpFlag)
            {
                if (lvTerminalList.SelectedIndex != -1)
                {
                    bool temprep = true;
                    CTerminalInfo tminfo = lvTerminalList.SelectedItem as CTerminalInfo;

                    // A queued entry with the same MAC skips the terminal without a message. A
                    // type mismatch shows a warning and also skips it. With an empty queue the
                    // loop does not run and the terminal is added.
                    for (int re = 0; re < dwloadingList.Count; re++)
                    {
                        if (dwloadingList[re].EqtMac == tminfo.EqtMac)
                        {
                            temprep = false;

                            break;
                        }
                        else
                        {
                            if (tminfo.EqtType != dwloadingList[re].EqtType || tminfo.EqtExType != dwloadingList[re].EqtExType)
                            {
                                 MessageBox.Show(TryFindResource("strFirmwareTypeError") as string, TryFindResource("pangel_TIPS") as string, MessageBoxButton.OK, MessageBoxImage.Warning);

                                temprep = false;
                                break;
                            }
                        }
                    }

                    if (temprep)
                    {
                        dwloadingList.Add(tminfo);
                        labdscEqtTotal.Content = " " + dwloadingList.Count();
                        
                    }

                    // Runs even when nothing was added, so the buttons always follow the queue
                    // size.
                    DownLoadingUIEnableCtl();
                }
            }
        }
        //添加终端
        private void btnAddTerminal_Click(object sender, RoutedEventArgs e)
        {
            CTerminalInfo tminfo;

            // Each selected item is checked on its own, so several mismatching items show one
            // warning each. The counter label is updated once, after the loop.
            if (lvTerminalList.SelectedItems.Count > 0)
            {
                foreach (var item in lvTerminalList.SelectedItems)
                {
                    bool temprep = true;
                    tminfo = item as CTerminalInfo;

                    for (int re = 0; re < dwloadingList.Count; re++)
                    {
                        if (dwloadingList[re].EqtMac == tminfo.EqtMac)
                        {
                            temprep = false;

                            break;
                        }
                        else
                        {
                            // The same type check as the double-click: one file goes to all.
                            if (tminfo.EqtType != dwloadingList[re].EqtType || tminfo.EqtExType != dwloadingList[re].EqtExType)
                            {
                                MessageBox.Show(TryFindResource("strFirmwareTypeError") as string, TryFindResource("pangel_TIPS") as string, MessageBoxButton.OK, MessageBoxImage.Warning);

                                temprep = false;
                                break;
                            }
                        }
                    }

                    if (temprep)
                    {
                        dwloadingList.Add(tminfo);
                    }
                }

                labdscEqtTotal.Content = " " + dwloadingList.Count();

                DownLoadingUIEnableCtl();
            }
        }

        //升级程序入口
        private void StartupFirmwareDwn()
        {
            // Checks run in order: a file must be chosen, the queue must not be empty, then the
            // user must confirm.
            string warning = TryFindResource("pangel_TIPS") as string;


            // Content is null only when no file has been picked yet.
            if (labelFirwarePathDisplay.Content == null)
            {
                MessageBox.Show(TryFindResource("terminal_sft_dwferrorp") as string, warning, MessageBoxButton.OK, MessageBoxImage.Warning);

                return;
            }

            if (dwloadingList.Count == 0)
            {
                MessageBox.Show(TryFindResource("terminal_sft_dwerrorp") as string, warning, MessageBoxButton.OK, MessageBoxImage.Warning);

                return;
            }


            if (MessageBox.Show(TryFindResource("terminal_sft_dsurep") as string, warning, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                ProcessStateDisplay(true);

                lableCurFilesCtl.Content = TryFindResource("terminal_sft_dwp1") as string + "[ " + dwloadingList.Count.ToString() + " ] " + TryFindResource("terminal_sft_dwp2");
                lableCurProcessCtl.Content = promptStr;

                // Disabling the queue list stops removal by double-click during the run.
                lvDwTerminalList.IsEnabled = false;

                btnDownEqtCtl.IsEnabled = false;

                // The path is copied to a field because the worker thread cannot read a WPF
                // control's Content.
                strFilePath = labelFirwarePathDisplay.Content as string;

                // A default Thread is a foreground thread, so the process keeps running until the
                // upgrade loop ends.
                Thread fnThr = new Thread(() => UpgradeFirmwareToTerminal());
                fnThr.Start();
            }
        }

       private string strFilePath = null;
        /// <summary>
        /// Set and cleared by the worker; read by the double-click handler and by the window's
        /// Closing handler.
        /// </summary>
        private bool firmUpFlag =false;//决定是否升级

        private void SetProgressBar(double value)
        {
            //参数是否调用线程中的某个UI对象+定义对象

            if (this.Dispatcher.Thread != System.Threading.Thread.CurrentThread)
            {
                this.Dispatcher.Invoke(new UpgradeFirmware.SetProgressBarHandle(SetProgressBar), value);

                return;
            }

            progressbCtl.Value = value;
           
        }

        //执行升级
        private void UpgradeFirmwareToTerminal()
        {
            int hadRead;
            Byte reTryNum;
            bool waitOK = true;
            // Set when a terminal fails in the data or restart step and is dropped from the queue.
            bool anyFailed = false;
            firmUpFlag = true;

            double prValue = 0;
            // One buffer serves every packet; dwPara.buffer points at this same array.
            buffer = new byte[dataLen];
            // One pass per terminal. The loop ends when the queue is empty, when a start command
            // is never acknowledged, or on an exception.
            while (dwloadingList.Count() > 0)
            {
                try
                {
                    // The file is reopened for each terminal, so every terminal's data starts at
                    // offset 0. FileMode.Open throws if the file is missing, which the catch below
                    // handles.
                    using (FileStream fsRead = new FileStream(strFilePath, FileMode.Open)) //小文件便于实时升级数据
                    {
                        dwPara.flen = fsRead.Length;

                        // Invoke with Send priority blocks until the UI thread has set the prompt
                        // and the progress range for this terminal.
                        this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Send, new ThreadStart(delegate
                        {
                            promptStr = TryFindResource("terminal_sft_dwp3") as string + "[ " + dwloadingList[0].EqtName + " ] ";
                            progressbCtl.Maximum = fsRead.Length;
                            progressbCtl.Minimum = 0;
                        }));

                        prValue = 0;

                        dwPara.tun = dwloadingList[0];


                        dwPara.cmdType = eServerCmd.FIRMWARE_UPGRADE_EX_CMD;


                        // Start command: up to 4 attempts with 3 s waits each, so about 12 s
                        // before giving up.
                        reTryNum = 4;
                        // UInt32.MaxValue is the acknowledgement number expected for the start and
                        // restart commands, kept apart from data packet numbers, which start at 0.
                        UInt32 pknum = UInt32.MaxValue;
                        do
                        {

                            // The expected packet number and MAC are set before sending, so they
                            // are already in place if the acknowledgement comes back at once.
                            CCommParameter.gUpgradeAckPktNum = pknum;//记录当前应答包号
                            CCommParameter.strUpgradeAckMac = dwloadingList[0].EqtMac;
                            CommFunction.FirmwareUpgradeCmd(dwPara);
                            
                            Thread.Sleep(15);

                            // WaitOne returns false when 3000 ms pass without a signal.
                            waitOK = CCommParameter.gUdpFirmwareAckEvent.WaitOne(3000);

                            reTryNum--;
                        } while (!waitOK && reTryNum>0);


                        // Leaves the whole queue loop. This terminal and the ones after it stay
                        // queued, and waitOK being false brings up the error box after the loop.
                        if (!waitOK)
                        {
                            break;
                        }

                        Thread.Sleep(100);
                        // Data packet numbers start at 0.
                        dwPara.pktNu = 0;
                        while (true)
                        {
                            hadRead = fsRead.Read(buffer, 0, dataLen);

                            //计算CR32校验值
                            dwPara.crc32 = Crc32.GetCrc32(buffer, (uint)hadRead);
                            dwPara.len = (Int32)hadRead;
                            dwPara.buffer = buffer;

                            // Each data packet gets up to 5 attempts with 5 s waits.
                            reTryNum = 5;

                            do
                            {
                                CCommParameter.gUpgradeAckPktNum = (UInt32)dwPara.pktNu;

                                CCommParameter.strUpgradeAckMac = dwloadingList[0].EqtMac;
                                dwPara.cmdType = eServerCmd.FIRMWARE_UPGRADE_EX_DATA_CMD;
                                CommFunction.FirmwareUpgradeCmd(dwPara);
                                Thread.Sleep(2);

                                waitOK = CCommParameter.gUdpFirmwareAckEvent.WaitOne(5000);
                                if (waitOK)
                                    break;
                            } while (--reTryNum > 0);


                            // A packet that is never acknowledged ends the data loop with waitOK
                            // false. The restart step is skipped, and the terminal is later
                            // removed and counted as failed.
                            if (!waitOK)
                            {
                                break;
                            }

                            // A 2500-byte file goes out as packet 0 (1024 bytes), packet 1 (1024)
                            // and packet 2 (452), then stops. A 2048-byte file sends packets 0 and
                            // 1, then packet 2 with length 0, because the next Read returns 0.
                            if (hadRead == dataLen)
                            {
                                dwPara.pktNu++;
                            }

                            prValue = prValue + hadRead;
                            SetProgressBar(prValue);
                            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Send, new ThreadStart(delegate
                            {
                                // The percent is cast to byte, which truncates it: after the first
                                // packet of 2500 bytes, 1024/2500*100 = 40.96 shows as 40%.
                                lableCurProcessCtl.Content = promptStr + " : " + (byte)(prValue / fsRead.Length * 100) + "%";
                            }));

                            // A short read (including 0) means end of file.
                            if (hadRead != dataLen)
                            {
                                break;
                            }
                        }

                        // Short pause between the last data packet and the restart trigger.
                        Thread.Sleep(100);

                        if (waitOK)
                        {
                            
                            // The restart trigger gets 3 attempts of 6 s each and reuses the
                            // UInt32.MaxValue acknowledgement number.
                            reTryNum = 3;//触发带确认信息

                            do
                            {
                                CCommParameter.gUpgradeAckPktNum = pknum;
                                CCommParameter.strUpgradeAckMac = dwloadingList[0].EqtMac;

                                dwPara.cmdType = eServerCmd.SYSTEM_TRG_RST_FLAG2;

                                //发送触发命令重启终端
                                CommFunction.FirmwareUpgradeCmd(dwPara);
                                waitOK = CCommParameter.gUdpFirmwareAckEvent.WaitOne(6000);
                                reTryNum--;
                            } while (!waitOK && reTryNum>0);

                            fsRead.Close();
                           
                        }




                        this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Send, new ThreadStart(delegate
                        {
                            // This runs whenever the data loop finishes. Only an acknowledged
                            // trigger is logged as upgraded. The terminal is then removed, so the
                            // next pass works on the next entry at index 0.
                            if (waitOK)
                                CCommParameter.LogInstance.WriteLog("[ " + CLogonInfo.curUsers[CLogonInfo.CurUserIndex].UserName + " ] " + TryFindResource("log_up") + " [ " + dwloadingList[0].EqtName + " - " + dwloadingList[0].McuID + " ] " + TryFindResource("log_upfw"));

                            dwloadingList.RemoveAt(0);
                            labdscEqtTotal.Content = " " + dwloadingList.Count();
                        }));
                        // The failed terminal is already out of the queue; the loop goes on with
                        // the next one.
                        if (!waitOK)
                        {
                            fsRead.Close();
                            anyFailed = true;
                        }
                    }
                }

                catch
                {
                    // Any exception stops the run for every remaining terminal. Whether the error
                    // box then appears depends on the last waitOK and anyFailed.
                    MessageBox.Show("Specified file exception");

                    break;
                }
            }

            // Shown if the last wait failed (for example, the start step broke out) or if any
            // earlier terminal failed.
            if (!waitOK || anyFailed)
            {
                // TryFindResource checks the calling thread, so the lookup runs on the window's.
                this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Send, new ThreadStart(delegate { MessageBox.Show(TryFindResource("terminal_sft_dwerror") as string, TryFindResource("pangel_TIPS") as string, MessageBoxButton.OK, MessageBoxImage.Error); }));
            }

            // Restores the UI on its own thread; hiding the progress rows shrinks the window back
            // by 85.
            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Send, new ThreadStart(delegate
            {
                lvDwTerminalList.IsEnabled = true;
                btnDownEqtCtl.IsEnabled = true;

                ProcessStateDisplay(false);
            }));

            SetProgressBar(0);
            // Cleared last, so the window can be closed only after the UI has been restored.
            firmUpFlag = false;
        }



        //升级点击
        private void btnDownEqtCtl_Click(object sender, RoutedEventArgs e)
        {
            // The button and the menu item share one entry point.
            StartupFirmwareDwn();
        }

        //执行升级
        private void pmentDwCtl_Click(object sender, RoutedEventArgs e)
        {
            StartupFirmwareDwn();
        }

        //终端升级界面UI使能控制
        private void DownLoadingUIEnableCtl()
        {
            // The upgrade and remove actions are enabled exactly when the queue is not empty.
            if (dwloadingList.Count > 0)
            {
                pmentDwCtl.IsEnabled = true;
                pmentDelCtl.IsEnabled = true;
                btnDownEqtCtl.IsEnabled = true;
            }
            else
            {
                pmentDwCtl.IsEnabled = false;
                pmentDelCtl.IsEnabled = false;
                btnDownEqtCtl.IsEnabled = false;
            }
        }

        //取消终端
        private void pmentDelCtl_Click(object sender, RoutedEventArgs e)
        {
            bool temprep = false;

            // ToList takes a snapshot, because removing entries from the bound collection changes
            // SelectedItems, and enumerating a collection while it changes throws.
            foreach (var item in lvDwTerminalList.SelectedItems.Cast<CTerminalInfo>().ToList())
            {
                for (int re = 0; re < dwloadingList.Count; re++)
                {
                    // The first queued entry with the same MAC is removed.
                    if (dwloadingList[re].EqtMac == (item as CTerminalInfo).EqtMac)
                    {
                        dwloadingList.RemoveAt(re);
                        temprep = true;
                        break;
                    }
                }
            }

            if (temprep)
            {
                DownLoadingUIEnableCtl();
            }
        }

        //取消终端（双击）
        private void lvDwTerminalList_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (lvDwTerminalList.SelectedIndex != -1)
            {
                // The list is bound straight to dwloadingList, so the selected row's index is the
                // same as its queue index.
                dwloadingList.RemoveAt(lvDwTerminalList.SelectedIndex);
                DownLoadingUIEnableCtl();
            }
        }

        private void fileDnWnd_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Closing is refused for as long as an upgrade run is active.
            if (firmUpFlag)
            {
                e.Cancel = true;
            }
            else
            {
                e.Cancel = false;
            }
        }

    }
}
