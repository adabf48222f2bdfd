/*
 * Changes the equipment numbers or IP addresses of terminals that the user queues from the system
 * terminal list, working through them one at a time. The user moves terminals into dwloadingList,
 * picks a mode in the combo box and starts a worker thread. For each terminal at the head of the
 * queue, the worker sends a change request through CommFunction.MdfEqtIdAndIp and waits on the
 * shared acknowledgment event. It then logs the change, advances the next number or address and
 * removes that terminal on the window's thread. The UI handlers and the worker share fnSelIndex,
 * startID, newSIp, dwloadingList and threadRunFlag. While a run is active, the mode combo, the
 * start button and the mode's input panel stay disabled; they are restored, and any failures are
 * listed, when the queue is empty or the worker stops.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Collections.ObjectModel;
using System.Threading;
using System.Net;
using System.Windows.Threading;
using System.ComponentModel;

namespace SelmeTro.SysCfg
{
    /// <summary>
    /// EqtIDCfg.xaml 的交互逻辑
    /// </summary>
    public partial class EqtIDCfg : Window
    {
        /// <summary>
        /// Height of grid row 2 as laid out in XAML, kept so the row can be collapsed to 0 px and
        /// restored when a run starts.
        /// </summary>
        private GridLength terminalListHight;
        /// <summary>
        /// The caller's terminal list, bound to lvTerminalList; in this code it is only read.
        /// </summary>
        private ObservableCollection<CTerminalInfo> sysTerminalList;
        /// <summary>
        /// Queue of terminals to change, bound to lvDwTerminalList. The worker always processes and
        /// removes index 0, so terminals are sent in the order they were added.
        /// </summary>
        private ObservableCollection<CTerminalInfo> dwloadingList;
        private Thread eqtIdMdfThread;
        /// <summary>
        /// Set true just before the worker starts and set false only in the worker's catch block;
        /// the worker checks it after removing each terminal and stops when it is false.
        /// </summary>
        private bool threadRunFlag = false;
        /// <summary>
        /// Full window height from XAML, restored when a run starts.
        /// </summary>
        private double wndHight;
        /// <summary>
        /// Next equipment number to assign in mode 0. It is read from the text box when a run
        /// starts and goes up by one for each terminal processed.
        /// </summary>
        private int startID = 0;
        /// <summary>
        /// Mode from cbFnSelectionCtl: 0 changes equipment numbers, 1 changes IP addresses, and 2
        /// sends a request to every queued terminal whatever its current values. It is assigned
        /// only when the drop-down closes.
        /// </summary>
        private int fnSelIndex = 0;
        /// <summary>
        /// Next IP address to assign in mode 1; its last octet is advanced for each terminal
        /// processed.
        /// </summary>
        private IPAddress newSIp;
        private delegate void SetProgressBarHandle(double value);

        public EqtIDCfg()
        {
            InitializeComponent();

            terminalListHight = gdEqtAdcCfg.RowDefinitions[2].Height;
            // The window starts collapsed, with row 2 at 0 px and the window 140 px shorter.
            // Starting a run expands both, and the worker's final step collapses them again.
            gdEqtAdcCfg.RowDefinitions[2].Height = new GridLength(0, GridUnitType.Pixel);
            wndHight = wndAdvCfg.Height;
            wndAdvCfg.Height = wndAdvCfg.Height - 140;

            // fnSelIndex starts at 0, so the IP input panel starts hidden.
            spEqtIpDisplayCtl.Visibility = Visibility.Hidden;

            // The default start address is the selected network adapter's address with its last
            // octet raised by one, so a last octet of 10 gives 11.
            byte[] newip = IPAddress.Parse(CCommParameter.netPar.netCard.adapterInformation[CCommParameter.netPar.chooseAdatpter].ip).GetAddressBytes();
            newip[3]++;
            newSIp = new IPAddress(newip);

            tboxStartIpCtl.Text = newSIp.ToString();
        }

        /// <summary>
        /// Must be called before the window is used, because it creates the queue that the handlers
        /// and the worker read; it also binds both list views and sets the menu and start button
        /// state.
        /// </summary>
        public void InitParatmeter(ObservableCollection<CTerminalInfo> tlist)
        {
            sysTerminalList = new ObservableCollection<CTerminalInfo>();
            dwloadingList = new ObservableCollection<CTerminalInfo>();
            sysTerminalList = tlist;

            this.lvTerminalList.ItemsSource = sysTerminalList;
            this.lvDwTerminalList.ItemsSource = dwloadingList;

            DownLoadingUIEnableCtl();
        }

        /// <summary>
        /// Calls from another thread are marshalled to the window's thread, since WPF controls may
        /// only be set on the thread that owns them. The worker calls this inside a
        /// Dispatcher.Invoke, so it takes the direct branch.
        /// </summary>
        private void SetProgressBar(double value)
        {
            if (this.Dispatcher.Thread != Thread.CurrentThread)
            {
                this.Dispatcher.Invoke(new SetProgressBarHandle(SetProgressBar), new object[] { value });
            }
            else
            {
                this.progressbCtl.Value = value;
            }
        }

        private void EqtIdNumberMdfThreadProcess()
        {
            // failed_index numbers the failure lines from 1. cur_index counts the terminals
            // handled; it is shown one-based in the label and used as the progress bar value.
            List<string> failedEqtList = new List<string>();
            int failed_index = 0;
            int cur_index = 0;
            // TryFindResource checks the calling thread, so every lookup of this worker runs on
            // the window's thread.
            this.Dispatcher.Invoke(DispatcherPriority.Send, new ThreadStart(
                delegate
                {
                    this.lableCurEqtCtl.Content = (this.TryFindResource("panel_findeqt3") as string)+(cur_index+1)+ (this.TryFindResource("panel_findeqt4") as string);
                    // Maximum is the queue length at the start, so each terminal moves the bar one
                    // step; with 4 queued terminals the bar shows 1, 2, 3 and 4.
                    this.progressbCtl.Maximum = dwloadingList.Count;
                    this.progressbCtl.Minimum = 0;
                }
                ));
            while (dwloadingList.Count > 0)
            {
                CTerminalInfo tinfo = dwloadingList[0];

                try
                {
                    // inc bar progress , display the eqt info 
                    this.Dispatcher.Invoke(DispatcherPriority.Send, new ThreadStart(
                        delegate
                        {
                            this.lableCurEqtCtl.Content = (this.TryFindResource("panel_findeqt3") as string) + (cur_index + 1) + (this.TryFindResource("panel_findeqt4") as string);
                            SetProgressBar(cur_index + 1);
                        }
                        ));
                    // Stores the MAC of the terminal about to be changed in shared state before
                    // any request is sent.
                    CCommParameter.strMdfIdAndIpAckMac = dwloadingList[0].EqtMac;                    

                    // A request is sent only when there is something to change. Mode 0 skips a
                    // terminal that already has the target number, mode 1 skips one that already
                    // has the target address, and mode 2 always sends.
                    if ((fnSelIndex == 0 && dwloadingList[0].EqtNum != startID) ||
                        (fnSelIndex == 1 && !newSIp.Equals(dwloadingList[0].EqtIpAdr)) ||   // only changed can be sen messages 
                        fnSelIndex == 2)
                    {
                        // Sends up to 5 times, waiting 2 seconds for the acknowledgment after each
                        // send, so a terminal that never answers takes about 10 seconds before it
                        // counts as failed.
                        int check_time = 5;
                        bool recvFlag;
                        while (true)
                        {
                            CommFunction.MdfEqtIdAndIp(dwloadingList[0], newSIp, startID, fnSelIndex);
                            recvFlag = CCommParameter.gUdpMdfIdAndIpAckEvent.WaitOne(2000);     /// comment for wait 2 seconds for receive event , processing the fault handling

                            if (recvFlag == true)
                            {
                                break;
                            }
                            else
                            {
                                check_time--;
                                if (check_time <= 0)
                                {
                                    break;
                                }
                            }                           
                        }

                        // Each terminal that never answered is listed by name and MAC for the
                        // dialog shown at the end. The resource string is fetched through the
                        // dispatcher because TryFindResource must run on the window's thread.
                        if (recvFlag == false)
                        {
                            failed_index++;
                            failedEqtList.Add(failed_index.ToString()+ ". "+(this.Dispatcher.Invoke(() => this.TryFindResource("terminal_name")) as string) + " = < "+dwloadingList[0].EqtName +" >,  MAC = < " +dwloadingList[0].EqtMac+" >");
                        }

                        // Log lines are written only in modes 0 and 1; each holds the acting
                        // user's name, the old value and the new one.
                        if (CCommParameter.enableRecLogFlag == true)
                        {
                            string log_info=null;
                            if(fnSelIndex == 0)
                            {
                                log_info = "[ " + CLogonInfo.curUsers[CLogonInfo.CurUserIndex].UserName + " ] " + (this.Dispatcher.Invoke(() => this.TryFindResource("eqt_mdfeqtid_p")) as string)+ ": ' " + dwloadingList[0].EqtNum + " ' => [ " + startID + " ]";
                                CCommParameter.LogInstance.WriteLog(log_info);
                            }
                            else if(fnSelIndex == 1)
                            {
                                log_info = "[ " + CLogonInfo.curUsers[CLogonInfo.CurUserIndex].UserName + " ] " + (this.Dispatcher.Invoke(() => this.TryFindResource("eqt_mdfeqtip_p")) as string) + ": ' " + dwloadingList[0].EqtIpAdr.ToString() + " ' => [ " + newSIp.ToString() + " ]";
                                CCommParameter.LogInstance.WriteLog(log_info);
                            }
                        }
                    }

                    // The target advances for every terminal, including ones skipped because they
                    // already matched and ones that failed, so each queue position keeps its own
                    // value. For example, startID 10 with three terminals assigns 10, 11 and 12.
                    if (fnSelIndex == 0)
                    {
                        startID++;
                    }
                    else if (fnSelIndex == 1)
                    {
                        // Last-octet step: 254 becomes 255, which is then raised by 3 so the byte
                        // wraps to 2 and the third octet goes up by one, making .5.254 followed by
                        // .6.2. A wrap from 255 to 0 becomes 2.
                        byte[] new_ip = newSIp.GetAddressBytes();
                        new_ip[3]++;
                        if(new_ip[3] == 0)
                        {
                            new_ip[3] = 2;
                        }
                        else if(new_ip[3] == 255)
                        {
                            new_ip[3] += 3;
                            new_ip[2]++;
                        }
                        newSIp = new IPAddress(new_ip);
                    }

                    Thread.Sleep(20);   /// comment for wait master caommand process 
                    
                    cur_index++;
                }
                catch
                {
                    // Any exception stops the run once the current head has been removed. This
                    // includes the ThreadInterruptedException that Sleep or WaitOne throws after
                    // Window_Closing interrupts the thread.
                    threadRunFlag = false;
                }

                this.Dispatcher.Invoke(DispatcherPriority.Send, new ThreadStart(
                    delegate
                    {
                        // The queue is bound to a list view, so it is changed on the window's
                        // thread. The head is removed whether the terminal succeeded, failed or
                        // threw.
                        dwloadingList.RemoveAt(0);
                        this.lbCtn.Content = " " + dwloadingList.Count();
                    }
                    ));

                if (threadRunFlag == false)
                {
                    break;
                }
            }

            this.Dispatcher.Invoke(DispatcherPriority.Send, new ThreadStart(
                delegate
                {
                    // Re-enables only the input panel of the mode that was run, collapses the
                    // progress row again and takes back the 140 px added at start.
                    if(fnSelIndex == 0)
                    {
                        spEqtIdDisplayCtl.IsEnabled = true;
                    }
                    else if(fnSelIndex == 1)
                    {
                        spEqtIpDisplayCtl.IsEnabled = true;
                    }

                    gdEqtAdcCfg.RowDefinitions[2].Height = new GridLength(0, GridUnitType.Pixel);
                    btnStartupMdfIdCtl.IsEnabled = true;
                    cbFnSelectionCtl.IsEnabled = true;
                    wndAdvCfg.Height = wndAdvCfg.Height - 140;

                    // Failed terminals are shown in a modal ErrorEqtList. Until that dialog is
                    // closed, it blocks this Invoke and therefore the worker.
                    if (failedEqtList.Count > 0)
                    {
                        ErrorEqtList elist = new ErrorEqtList();
                        elist.InitUI(failedEqtList);
                        elist.ShowDialog();
                    }
                }
                ));            

            // Cleared so that Window_Closing does not interrupt a thread that has already
            // finished.
            eqtIdMdfThread = null;
        }

        private void btnStartupMdfIdCtl_Click(object sender, RoutedEventArgs e)
        {
            // With nothing queued, the user is warned and the method returns without changing any
            // state.
            if(dwloadingList.Count == 0)
            {
                MessageBox.Show(this.TryFindResource("panel_sysnonetermianl") as string, this.TryFindResource("panel_logdlgprompt") as string, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }

            if (fnSelIndex == 0)
            {
                // Text that does not parse leaves startID at 0, which then goes through the same
                // lower-bound check against EQT_NUMBER_START.
                int.TryParse(lbStartIDSetCtl.Text, out startID);

                if (startID < (int)eEqtNumberRange.EQT_NUMBER_START)
                {
                    MessageBox.Show(this.TryFindResource("panel_startiderrorp") as string, this.TryFindResource("panel_logdlgprompt") as string, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    lbStartIDSetCtl.SelectAll();
                    lbStartIDSetCtl.Focus();
                    return;
                }
                else
                {
                    spEqtIdDisplayCtl.IsEnabled = false;
                }
            }
            else if (fnSelIndex == 1)
            {
                // The text box is passed to CommFunction.IpAdrDet and then parsed into newSIp,
                // which becomes the first address to assign.
                CommFunction.IpAdrDet(tboxStartIpCtl, newSIp, (this.FindResource("panel_utimevalidaipp") as string));
                newSIp = IPAddress.Parse(tboxStartIpCtl.Text);

                spEqtIpDisplayCtl.IsEnabled = false;
            }
            else if(fnSelIndex > 2)
            {
                // Modes above 2 return before anything is disabled; mode 2 needs no input and goes
                // straight on to start the run.
                return;
            }

            

            btnStartupMdfIdCtl.IsEnabled = false;
            cbFnSelectionCtl.IsEnabled = false;
            // Restores the progress row's (row 2) saved height and the full window height so the
            // 140 px progress row fits.
            gdEqtAdcCfg.RowDefinitions[2].Height = terminalListHight;
            wndAdvCfg.Height = wndHight;
            // The total label counts the whole system terminal list, not the queue.
            lableTotalEqtsCtl.Content = (this.TryFindResource("panel_findeqt1") as string) + sysTerminalList.Count + (this.TryFindResource("panel_findeqt2") as string);

            // Any old thread reference is dropped before a new thread is created. threadRunFlag
            // must be true before Start, because the worker stops once it sees false after a
            // terminal.
            if (eqtIdMdfThread != null)
            {
                eqtIdMdfThread = null;
            }

            eqtIdMdfThread = new Thread(() => 
            {
                EqtIdNumberMdfThreadProcess();
            });
            threadRunFlag = true;
            eqtIdMdfThread.Start();
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if(eqtIdMdfThread != null)
            {
                // Interrupt makes a worker that is blocked in WaitOne or Sleep throw, and its
                // catch block then sets threadRunFlag to false. Closing does not wait for the
                // thread to end.
                eqtIdMdfThread.Interrupt();             
            }
        }

        private void cbFnSelectionCtl_DropDownClosed(object sender, EventArgs e)
        {
            if(spEqtIdDisplayCtl != null)
            {
                if (cbFnSelectionCtl.SelectedIndex == 0)
                {
                    spEqtIdDisplayCtl.Visibility = Visibility.Visible;
                    spEqtIpDisplayCtl.Visibility = Visibility.Hidden;
                }
                else if (cbFnSelectionCtl.SelectedIndex == 1)
                {
                    spEqtIdDisplayCtl.Visibility = Visibility.Hidden;
                    spEqtIpDisplayCtl.Visibility = Visibility.Visible;
                }
                else
                {
                    spEqtIdDisplayCtl.Visibility = Visibility.Hidden;
                    spEqtIpDisplayCtl.Visibility = Visibility.Hidden;
                }

                // The mode is committed only after the panels are switched. Choosing mode 2
                // empties the queue, so it must be filled again under mode 2, where
                // btnAddTerminal_Click leaves out terminals whose CfgDHCPCtl is 1.
                fnSelIndex = cbFnSelectionCtl.SelectedIndex;

                if(cbFnSelectionCtl.SelectedIndex == 2)
                {
                    this.dwloadingList.Clear();
                    this.lbCtn.Content = "";
                }
            }

            // Start is enabled from the list view's item count, which matches the queue it is
            // bound to.
            if (lvDwTerminalList.Items.Count > 0)
            {
                this.btnStartupMdfIdCtl.IsEnabled = true;
            }
            else
            {
                this.btnStartupMdfIdCtl.IsEnabled = false;
            }
        }

        /// <summary>
        /// Removes the first queued entry whose MAC matches the selected one; with no selection the
        /// loop does not run and only the count label is refreshed. The queue list's KeyDown and
        /// double-click also call this with null arguments, so any key press there removes the
        /// selected terminal.
        /// </summary>
        private void pmenDeldEqt_Click(object sender, RoutedEventArgs e)
        {
            CTerminalInfo selItem = lvDwTerminalList.SelectedItem as CTerminalInfo;

            for (int i = 0; selItem != null && i < dwloadingList.Count; i++)
            {
                if(dwloadingList[i].EqtMac == selItem.EqtMac)
                {
                    dwloadingList.RemoveAt(i);
                    DownLoadingUIEnableCtl();
                    break;
                }
            }

            this.lbCtn.Content = " " + dwloadingList.Count();
        }

        private void pmendReAllEqt_Click(object sender, RoutedEventArgs e)
        {
            if(dwloadingList.Count > 0)
            {
                this.dwloadingList.Clear();
                this.lbCtn.Content = " " + dwloadingList.Count();
                DownLoadingUIEnableCtl();
            }

            this.lbCtn.Content = " " + dwloadingList.Count();
        }

        /// <summary>
        /// Keeps the queue menu and the start button in step with the queue: 'remove all' needs at
        /// least one entry, 'remove' needs a selection, and start needs items in the bound list.
        /// </summary>
        private void DownLoadingUIEnableCtl()
        {
            if(this.dwloadingList.Count > 0)
            {
                this.pmendReAllEqt.IsEnabled = true;
            }
            else
            {
                this.pmendReAllEqt.IsEnabled = false;
            }

            this.pmenDeldEqt.IsEnabled = (this.lvDwTerminalList.SelectedItem == null ? false:true);

            this.btnStartupMdfIdCtl.IsEnabled = (this.lvDwTerminalList.Items.Count > 0 ? true:false);
        }

        /// <summary>
        /// Adds each selected system terminal whose MAC is not already queued, so adding the same
        /// terminal twice leaves a single entry.
        /// </summary>
        private void btnAddTerminal_Click(object sender, RoutedEventArgs e)
        {
            if(this.lvTerminalList.SelectedItems.Count > 0)
            {
                foreach(CTerminalInfo tinfo in lvTerminalList.SelectedItems)
                {
                    bool addFlag = true;

                    if(this.cbFnSelectionCtl.SelectedIndex == 2 && tinfo.CfgDHCPCtl == 1)   // non add in DHCP mode is faild in DHCP fot all 
                    {

                    }
                    else
                    {
                        for (int i = 0; i < dwloadingList.Count; i++)
                        {
                            if (dwloadingList[i].EqtMac == tinfo.EqtMac)
                            {
                                addFlag = false;
                                break;
                            }
                        }

                        if (addFlag == true)
                        {
                            dwloadingList.Add(tinfo);
                        }
                    }
                }

                this.lbCtn.Content = " " + dwloadingList.Count();
                DownLoadingUIEnableCtl();
            }
        }

        private void lvDwTerminalList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            DownLoadingUIEnableCtl();
        }

        /// <summary>
        /// When an item is selected, clearing the selection raises SelectionChanged, which disables
        /// the remove item through DownLoadingUIEnableCtl.
        /// </summary>
        private void pmentReflashCtl_Click(object sender, RoutedEventArgs e)
        {
            this.lvDwTerminalList.SelectedItem = null;
        }

        private void lvDwTerminalList_KeyDown(object sender, KeyEventArgs e)
        {
            pmenDeldEqt_Click(null, null);
        }

        private void lvDwTerminalList_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            pmenDeldEqt_Click(null, null);
        }

        /// <summary>
        /// Double-clicking in the system list adds the selected terminals, just as the add button
        /// does.
        /// </summary>
        private void lvTerminalList_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            btnAddTerminal_Click(null, null);
        }
    }
}
