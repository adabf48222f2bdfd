/*
 * A WPF page that edits one terminal's audio and monitor settings and sends each change to the
 * device at once. InitParameterAndUpUI must run first: it stores the terminal and the shared
 * terminal list, binds the controls, and puts three sub-editors into their host panels, adding
 * each only once. Each slider and combo handler does nothing until then, and otherwise writes to
 * the terminal and sends a command only when the cast control value differs from the stored one.
 * Changing the work mode or picking a terminal to monitor updates both terminals of the monitor
 * link in the shared list and sends each one's configuration twice.
 */
using SelmeTro.Properties;
using SelmeTro.Terminal;
using SelmeTro.WavToMp3;
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Threading;

namespace SelmeTro.TerminalConfig
{
    /// <summary>
    /// SmallpoxCfg.xaml 的交互逻辑
    /// </summary>
    public partial class SmallpoxCfg : Page
    {
        /// <summary>
        /// Terminal being edited; it stays null until InitParameterAndUpUI runs, so every change
        /// handler returns at once for events raised before that.
        /// </summary>
        CTerminalInfo tBuf = null;

        /// <summary>
        /// Shared list of all terminals, searched by EqtNum to find the terminal at the other end
        /// of a monitor link.
        /// </summary>
        ObservableCollection<CTerminalInfo> sysTerminalList=null;

        /// <summary>
        /// The three sub-editors are created once per page and re-initialised for each terminal,
        /// while the same instances stay in their panels.
        /// </summary>
        public TermianlComm tcomp = new TermianlComm();
        public EqtNetworkAttributes netAtrb = new EqtNetworkAttributes();
        public TerminalTrg ttrg = new TerminalTrg();

        public SmallpoxCfg()
        {
            InitializeComponent();
        }

        public void InitParameterAndUpUI(CTerminalInfo tmn, ObservableCollection<CTerminalInfo> stl)
        {
            tBuf = tmn;
            this.sysTerminalList= stl;
            cbWorkModeCtl.DataContext = tmn.smaCfg;
            texBoxMonitorEqtId.DataContext = tmn.smaCfg;

            tcomp.InitCommUI(tBuf);
            // The count check keeps a reused page from adding the same control to its panel a
            // second time, which WPF rejects because the control already has a parent.
            if (this.spEqtComParam.Children.Count==0)
            {
                this.spEqtComParam.Children.Add(tcomp);
            }

            // Frequency sliders, volume and channel bind to the terminal itself, while the two
            // level sliders and the work-mode controls bind to its smaCfg.
            sliderTreblfCtl.DataContext = tBuf;
            sliderBassfCtl.DataContext = tBuf;
            sliderTreblCtl.DataContext = tBuf.smaCfg;
            sliderBassCtl.DataContext = tBuf.smaCfg;
            sliderVolCtl.DataContext = tBuf;
            cbChannelCtl.DataContext = tBuf;

            netAtrb.InitEqtNetworkAttributesUI(tBuf);
            if(this.expanderNetParaCtl.Children.Count==0)
            {
                this.expanderNetParaCtl.Children.Add(netAtrb);
            }

            ttrg.InitTerminalTrgUI(tBuf);
            if (this.spTerminalTrgCfg.Children.Count == 0)
            {
                this.spTerminalTrgCfg.Children.Add(ttrg);
            }

            // A MonitrolCfg above zero shows the monitored-terminal panel and hides the trigger
            // settings; zero shows the reverse.
            if (tmn.smaCfg.MonitrolCfg > 0)
            {
                //监听终端
                epTrgCfg.Visibility = Visibility.Hidden;
                spMonitrolEqtIdCfg.Visibility = Visibility.Visible;
            }
            else
            {
                // 非监听
                spMonitrolEqtIdCfg.Visibility = Visibility.Hidden;
                epTrgCfg.Visibility = Visibility.Visible;
            }
        }

        private void sliderBassfCtl_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (tBuf == null) return;
            // The value is compared after the same byte cast that is stored, so a binding
            // refresh of the same value sends nothing.
            if (tBuf.EqBassf != (byte)sliderBassfCtl.Value)
            {
                tBuf.EqBassf = (byte)sliderBassfCtl.Value;
                // Configuration command code 16 is sent by all four EQ sliders.
                CommFunction.SendEqtCfgCmd(tBuf, tBuf.EqtIpAdr, (int)tBuf.EqtPort, 16);
            }
        }

        private void sliderBassCtl_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (tBuf == null) return;
            if (tBuf.smaCfg.Bass_vol != (byte)sliderBassCtl.Value)
            {
                tBuf.smaCfg.Bass_vol = (byte)sliderBassCtl.Value;
                CommFunction.SendEqtCfgCmd(tBuf, tBuf.EqtIpAdr, (int)tBuf.EqtPort, 16);    
            }
        }

        private void sliderTreblfCtl_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (tBuf == null) return;
            if (tBuf.EqTrebf != (byte)sliderTreblfCtl.Value)
            {
                tBuf.EqTrebf = (byte)sliderTreblfCtl.Value;
                CommFunction.SendEqtCfgCmd(tBuf, tBuf.EqtIpAdr, (int)tBuf.EqtPort, 16);
            }
        }

        private void sliderTreblCtl_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (tBuf == null) return;
            // Treble level is cast to sbyte, so unlike bass it keeps negative values; a slider at
            // -3 is stored and compared as -3.
            if (tBuf.smaCfg.Treb_vol != (sbyte)sliderTreblCtl.Value)
            {
                tBuf.smaCfg.Treb_vol = (sbyte)sliderTreblCtl.Value;
                CommFunction.SendEqtCfgCmd(tBuf, tBuf.EqtIpAdr, (int)tBuf.EqtPort, 16);
            }
        }

        private void sliderVolCtl_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (tBuf == null) return;
            if (tBuf.EqtVolume != (byte)sliderVolCtl.Value)
            {
                tBuf.EqtVolume = (byte)sliderVolCtl.Value;
                // Volume and channel use the control command instead of a config send; the last
                // argument is 1 for volume and 2 for channel.
                CommFunction.SendSpeicyEqtCtlCmd(tBuf, 1, null, 1);
            }
        }

        private void cbChannelCtl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (tBuf == null) return;
            // With nothing selected, SelectedIndex is -1 and the unchecked byte cast gives 255,
            // which is then stored and sent.
            if (tBuf.CfgChSel != (byte)this.cbChannelCtl.SelectedIndex)
            {
                tBuf.CfgChSel = (byte)this.cbChannelCtl.SelectedIndex;
                CommFunction.SendSpeicyEqtCtlCmd(tBuf, 1, null, 2);
            }
        }
        
        private void cbWorkModeCtl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (tBuf == null) return;
   
            // The combo index is the mode value itself: 0 is normal, above 0 is monitor mode.
            if ((byte)cbWorkModeCtl.SelectedIndex != tBuf.smaCfg.MonitrolCfg)
            {
                int i = 0;
                tBuf.smaCfg.MonitrolCfg = (byte)cbWorkModeCtl.SelectedIndex;
                if (tBuf.smaCfg.MonitrolCfg ==0)
                {
                    // Leaving monitor mode unlinks the monitored terminal. Only the first match in
                    // the shared list is cleared and sent; if none matches, SrcMonitrolEqtId keeps
                    // its old value.
                    if (tBuf.smaCfg.SrcMonitrolEqtId > 0)
                    {
                        foreach (CTerminalInfo cs in sysTerminalList)
                        {
                            if (cs.EqtNum == tBuf.smaCfg.SrcMonitrolEqtId)
                            {
                                cs.MonitorEqtId = 0;
                                tBuf.smaCfg.SrcMonitrolEqtId = 0;
                                i = 2;
                                do
                                {
                                    CommFunction.SendEqtCfgCmd(cs, cs.EqtIpAdr, (int)cs.EqtPort, 8);
                                } while (--i > 0);
                                break;
                            }
                        }
                    }
                    spMonitrolEqtIdCfg.Visibility = Visibility.Hidden;
                    epTrgCfg.Visibility = Visibility.Visible;
                    epTrgCfg.IsExpanded = true;
                    // Bit 0x02 of WorkState picks the active status text; for example, WorkState 3
                    // gives the working string and 1 gives the online string.
                    if ((tBuf.WorkState & 0x02) > 0)
                    {
                        tBuf.EqtStateStr = Settings.Default.strTerminalWork;
                    }
                    else
                    {
                        tBuf.EqtStateStr = Settings.Default.strTerminalOnline;
                    }
                }
                else
                {
                    epTrgCfg.Visibility = Visibility.Hidden;
                    epTrgCfg.IsExpanded = false;
                    spMonitrolEqtIdCfg.Visibility = Visibility.Visible;
                    // The same bit picks between the active and normal monitor status strings.
                    if ((tBuf.WorkState & 0x02) > 0)
                    {
                        tBuf.EqtStateStr = Settings.Default.strMonitroActive;
                    }
                    else
                    {
                        tBuf.EqtStateStr = Settings.Default.strMonitroNormal;
                    }
                }
                // The do-while with i = 2 runs twice (2, then 1, stopping at 0), so this
                // terminal's config code 8 goes out two times after any unlinked terminal's sends.
                i = 2;
                do
                {
                    CommFunction.SendEqtCfgCmd(tBuf, tBuf.EqtIpAdr, (int)tBuf.EqtPort, 8);
                } while (--i > 0);
            }
        }

        private void btnSelMonitorTerminalId_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // ShowDialog blocks until the dialog closes; any selection arrives through the
                // event, whose sender is cast to the chosen terminal collection.
                SystemTerminalList tslSel = new SystemTerminalList(sysTerminalList, true);
                tslSel.userSelectedTerminalInfoMsg += new System.EventHandler((evn, msg) =>
                {
                    SetMonitorTerminalCallback((ObservableCollection<CTerminalInfo>)evn);
                });
                tslSel.ShowDialog();
                tslSel.userSelectedTerminalInfoMsg -= new System.EventHandler((evn, msg) =>
                {
                    SetMonitorTerminalCallback((ObservableCollection<CTerminalInfo>)evn);
                });
            }
            catch (Exception ex1)
            {
                // Any exception from building or showing the dialog is logged under the
                // application base directory with its text, stack trace and source.
                CreateLogFiles Clf = new CreateLogFiles();
                Clf.ErrorLog(System.AppDomain.CurrentDomain.BaseDirectory, ex1.ToString() + " " + ex1.StackTrace + "  " + ex1.Source);
            }
        }

        void SetMonitorTerminalCallback(ObservableCollection<CTerminalInfo> terminal)
        {
            // An empty selection changes nothing. Only the first entry that is neither the current
            // monitored terminal nor this terminal is used, and the loop stops there.
            if(terminal.Count>0)
            {
                int i = 0;
                foreach (CTerminalInfo cs in terminal)
                {
                    if ((tBuf.smaCfg.SrcMonitrolEqtId != cs.EqtNum) && (tBuf.EqtNum != cs.EqtNum))
                    {
                        //自身不能监听自身，满足条件，则设置监听终端
                        if (tBuf.smaCfg.SrcMonitrolEqtId > 0)
                        {
                            //原有设置了监听终端
                            foreach (CTerminalInfo cs1 in sysTerminalList)
                            {
                                // The previously monitored terminal has its MonitorEqtId cleared
                                // and sent twice before the new link is made.
                                if (cs1.EqtNum == tBuf.smaCfg.SrcMonitrolEqtId)
                                {
                                    cs1.MonitorEqtId = 0;
                                    i = 2;
                                    do
                                    {
                                        CommFunction.SendEqtCfgCmd(cs1, cs1.EqtIpAdr, (int)cs1.EqtPort, 8);
                                    } while (--i > 0);
                                    break;
                                }
                            }
                        }   

                        // Both ends record the link: this terminal stores the source number and
                        // the chosen terminal stores this terminal's number as its monitor.
                        tBuf.smaCfg.SrcMonitrolEqtId = cs.EqtNum;
                        cs.MonitorEqtId =tBuf.EqtNum;
                        i = 2;
                        do
                        {
                            CommFunction.SendEqtCfgCmd(tBuf, tBuf.EqtIpAdr, (int)tBuf.EqtPort, 8);
                        } while (--i > 0);

                        // The 20 ms sleep runs on the UI thread, between sending this terminal's
                        // config and the chosen terminal's config.
                        Thread.Sleep(20);

                        i = 2;
                        do
                        {
                            CommFunction.SendEqtCfgCmd(cs, cs.EqtIpAdr, (int)cs.EqtPort, 8);
                        } while (--i > 0);

                        break;
                    }
                }
            }
        }
    }
}
