/*
 * Edits one terminal's hang-up (mixing) audio settings on a WPF page and pushes each change to the
 * device as it is made. InitParameterAndUpUI must run first: it stores the terminal record in
 * tBuf, points the controls' DataContext at tBuf or tBuf.wallCfg, and hosts three reusable
 * sub-panels. After that, each slider, delay box and combo handler compares the control's value
 * with the matching field, writes it back to the shared record only when it differs, and sends a
 * command through CommFunction. Tone changes use one config code, and delay and priority changes
 * use another. Volume and channel go out as separate control commands.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace SelmeTro.TerminalConfig
{
    /// <summary>
    /// HangingCfg.xaml 的交互逻辑
    /// </summary>
    public partial class HangingCfg : Page
    {
        /// <summary>
        /// Compared with EqtExType to detect the remote subtype, whose mixing columns are hidden.
        /// </summary>
        private const byte EqtSubtypeRemote = 1;
        /// <summary>
        /// Config code passed to SendEqtCfgCmd by every bass and treble slider handler.
        /// </summary>
        private const byte CfgAudioToneParam = 16;
        /// <summary>
        /// Config code passed to SendEqtCfgCmd after a delay is accepted or a priority combo
        /// changes.
        /// </summary>
        private const byte CfgAudioMixParam = 64;
        /// <summary>
        /// Control selector passed to SendSpeicyEqtCtlCmd when the output volume changes;
        /// CtlChannel plays the same role for the channel combo.
        /// </summary>
        private const byte CtlVolume = 1;
        private const byte CtlChannel = 2;

        /// <summary>
        /// Terminal record being edited; it is null until InitParameterAndUpUI runs, so the slider
        /// and channel handlers return early on null and ignore events raised before
        /// initialization.
        /// </summary>
        private CTerminalInfo tBuf = null;
        /// <summary>
        /// These three sub-panels are created once per page and re-initialized on every
        /// InitParameterAndUpUI call rather than replaced.
        /// </summary>
        public TermianlComm tcomp = new TermianlComm();
        public EqtNetworkAttributes netAtrb = new EqtNetworkAttributes();
        public TerminalTrg ttrg = new TerminalTrg();

        /// <summary>
        /// 终端挂机(混音)参数配置
        /// </summary>
        public HangingCfg()
        {
            InitializeComponent();

        }

        /// <summary>
        /// 初始化逻辑变量和更新UI
        /// </summary>
        /// <param name="tmn"></param>
        public void InitParameterAndUpUI(CTerminalInfo tmn)
        {
            // Keeps a reference, not a copy, so every handler below writes straight into the
            // caller's terminal object.
            tBuf = tmn;
            //遥控终端无音频接口类型，混音列隐藏显示
            if (tBuf.EqtExType == EqtSubtypeRemote)
            {
                // Sets columns 1 through 12 of the grid to zero pixels and leaves column 0
                // visible; this only happens for the remote subtype.
                for (int i = 0; i < 12; i++) 
                    this.gNormHangWCtl.ColumnDefinitions[i + 1].Width = new GridLength(0, GridUnitType.Pixel);
            }

            //终端参数社配置初始化
            tcomp.InitCommUI(tBuf);
            // Adds the panel only when the host is empty, so re-initializing the page for another
            // terminal does not add the same control a second time.
            if (this.spEqtComParam.Children.Count == 0) this.spEqtComParam.Children.Add(tcomp);

            //挂机（混音）初始化
            this.sliderNetBassCtl.DataContext = tBuf.wallCfg;
            this.sliderNetTreblCtl.DataContext = tBuf.wallCfg;
            this.tboxMicDelayCtl.DataContext = tBuf.wallCfg;
            this.sliderMicBassCtl.DataContext = tBuf.wallCfg;
            this.sliderMicTreblCtl.DataContext = tBuf.wallCfg;
            this.lineDelayCtl.DataContext = tBuf.wallCfg;
            this.sliderLineBassCtl.DataContext = tBuf.wallCfg;
            this.sliderTreblLineCtl.DataContext = tBuf.wallCfg;
            this.BuleDelayCtl.DataContext = tBuf.wallCfg;
            this.sliderBuleBassCtl.DataContext = tBuf.wallCfg;
            this.sliderTreblBuleCtl.DataContext = tBuf.wallCfg;
            this.cbMicPriCtl.DataContext = tBuf.wallCfg;
            this.cbLinePriCtl.DataContext = tBuf.wallCfg;
            this.cbBulePriCtl.DataContext = tBuf.wallCfg;
            // The current audio box, the channel combo and the output volume slider bind to the
            // terminal record itself, not to wallCfg.
            this.tboxCurWorkAudioCtl.DataContext = tBuf;
            this.cbChannelCtl.DataContext = tBuf;
            // Picks the icon from the stored volume: 0 gives volume_none.ico, and any other value
            // gives volume.ico.
            if (tBuf.EqtVolume == 0)
            {
                BitmapImage imga = new BitmapImage(new Uri("/TerminalConfig/icon/volume_none.ico", UriKind.Relative));
                this.imageVolIconCtl.Source = imga;
            }
            else
            {
                BitmapImage imga = new BitmapImage(new Uri("/TerminalConfig/icon/volume.ico", UriKind.Relative));
                this.imageVolIconCtl.Source = imga;
            }
            // If this binding moves the slider, its ValueChanged handler runs with tBuf already
            // set; it finds EqtVolume equal and sends nothing.
            this.sliderOutputVolCtl.DataContext = tBuf;


            //扩展对讲设备网络属性配置
            netAtrb.InitEqtNetworkAttributesUI(tBuf);
            if (this.spTerminalNetAtbCtl.Children.Count == 0) this.spTerminalNetAtbCtl.Children.Add(netAtrb);

            //终端触发信号设备
            ttrg.InitTerminalTrgUI(tBuf);
            if (this.spTerminalTrgCfg.Children.Count == 0) this.spTerminalTrgCfg.Children.Add(ttrg);
        }

        /// <summary>
        /// 设置音频延时参数
        /// </summary>
        private bool eqtNoneSingnaDelay(TextBox tbox, byte index)
        {
            // Empty text skips validation and just restores the stored value, returning false.
            if (tbox.Text != null && tbox.Text != "")
            {
                int dy;
                // Non-numeric text becomes -1 so it falls into the rejection branch, for example
                // "abc" gives -1 and is rejected.
                if (!int.TryParse(tbox.Text, out dy)) dy = -1;
                // Only 0..100 is accepted, for example "150" shows the message, restores the old
                // value and returns false, while "30" stores 30.
                if (dy < 0 || dy > 100)
                {
                    MessageBox.Show(this.TryFindResource("cfg_eqt_audio_delay_p") as string, "HangingCfg-135",
                        MessageBoxButton.OK, MessageBoxImage.Hand);

                    if (index == 0) tbox.Text = tBuf.wallCfg.Mic_delay.ToString();
                    else if (index == 1) tbox.Text = tBuf.wallCfg.Line_delay.ToString();
                    else tbox.Text = tBuf.wallCfg.Bule_delay.ToString();
                    return false;
                }
                else
                {
                    if (index == 0) tBuf.wallCfg.Mic_delay = (byte)dy;
                    else if (index == 1) tBuf.wallCfg.Line_delay = (byte)dy;
                    else tBuf.wallCfg.Bule_delay = (byte)dy;
                    // Unlike the slider handlers, this sends even when the accepted value equals
                    // the stored one.
                    CommFunction.SendEqtCfgCmd(tBuf, tBuf.EqtIpAdr, (int)tBuf.EqtPort, CfgAudioMixParam);
                }
            }
            else
            {
                if (index == 0) tbox.Text = tBuf.wallCfg.Mic_delay.ToString();
                else if (index == 1) tbox.Text = tBuf.wallCfg.Line_delay.ToString();
                else tbox.Text = tBuf.wallCfg.Bule_delay.ToString();
                return false;
            }
            return true;
        }


        private void sliderNetBassCtl_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (tBuf == null) return;
            // The cast truncates the slider's double, for example 5.7 becomes 5. Comparing before
            // writing keeps binding-driven updates from re-sending the same value.
            if (tBuf.wallCfg.Bass_nvol != (byte)this.sliderNetBassCtl.Value)
            {
                tBuf.wallCfg.Bass_nvol = (byte)this.sliderNetBassCtl.Value;
                CommFunction.SendEqtCfgCmd(tBuf, tBuf.EqtIpAdr, (int)tBuf.EqtPort, CfgAudioToneParam);
            }
        }

        private void sliderNetTreblCtl_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (tBuf == null) return;
            // Tone values are signed on this path.
            if (tBuf.wallCfg.Treb_nvol != (sbyte)this.sliderNetTreblCtl.Value)
            {
                tBuf.wallCfg.Treb_nvol = (sbyte)this.sliderNetTreblCtl.Value;
                CommFunction.SendEqtCfgCmd(tBuf, tBuf.EqtIpAdr, (int)tBuf.EqtPort, CfgAudioToneParam);
            }
        }

        /// <summary>
        /// KeyInputSpaceDet sees every key first. Return or Tab commits the mic delay, and on
        /// success moves focus to the line delay box with its text selected.
        /// </summary>
        private void tboxMicDelayCtl_KeyDown(object sender, KeyEventArgs e)
        {
            CommFunction.KeyInputSpaceDet(e);
            if (e.Key == Key.Return || e.Key == Key.Tab)
            {
                if (eqtNoneSingnaDelay(this.tboxMicDelayCtl, 0))
                {
                    this.lineDelayCtl.SelectAll();
                    this.lineDelayCtl.Focus();
                }
            }
        }

        /// <summary>
        /// Leaving the box also commits, so a value is sent even without pressing Return.
        /// </summary>
        private void tboxMicDelayCtl_LostFocus(object sender, RoutedEventArgs e)
        {
            eqtNoneSingnaDelay(this.tboxMicDelayCtl, 0);
        }

        private void sliderMicBassCtl_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (tBuf == null) return;
            // The mic, line and Bule tone handlers all cast to sbyte, so each field keeps a signed
            // value.
            if (tBuf.wallCfg.Bass_mvol != (sbyte)this.sliderMicBassCtl.Value)
            {
                tBuf.wallCfg.Bass_mvol = (sbyte)this.sliderMicBassCtl.Value;
                CommFunction.SendEqtCfgCmd(tBuf, tBuf.EqtIpAdr, (int)tBuf.EqtPort, CfgAudioToneParam);
            }
        }

        private void sliderMicTreblCtl_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (tBuf == null) return;
            if (tBuf.wallCfg.Treb_mvol != (sbyte)this.sliderMicTreblCtl.Value)
            {
                tBuf.wallCfg.Treb_mvol = (sbyte)this.sliderMicTreblCtl.Value;
                CommFunction.SendEqtCfgCmd(tBuf, tBuf.EqtIpAdr, (int)tBuf.EqtPort, CfgAudioToneParam);
            }
        }

        /// <summary>
        /// Same commit as the mic box, but on success it reselects its own text and keeps focus
        /// here.
        /// </summary>
        private void lineDelayCtl_KeyDown(object sender, KeyEventArgs e)
        {
            CommFunction.KeyInputSpaceDet(e);
            if (e.Key == Key.Return || e.Key == Key.Tab)
            {
                if (eqtNoneSingnaDelay(this.lineDelayCtl, 1))
                {
                    this.lineDelayCtl.SelectAll();
                    this.lineDelayCtl.Focus();
                }
            }
        }

        /// <summary>
        /// Leaving the line delay box commits it through the same validation.
        /// </summary>
        private void lineDelayCtl_LostFocus(object sender, RoutedEventArgs e)
        {
            eqtNoneSingnaDelay(this.lineDelayCtl, 1);
        }

        private void sliderLineBassCtl_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (tBuf == null) return;
            if (tBuf.wallCfg.Bass_lvol != (sbyte)this.sliderLineBassCtl.Value)
            {
                tBuf.wallCfg.Bass_lvol = (sbyte)this.sliderLineBassCtl.Value;
                CommFunction.SendEqtCfgCmd(tBuf, tBuf.EqtIpAdr, (int)tBuf.EqtPort, CfgAudioToneParam);
            }
        }

        private void sliderTreblLineCtl_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (tBuf == null) return;
            if (tBuf.wallCfg.Treb_lvol != (sbyte)this.sliderTreblLineCtl.Value)
            {
                tBuf.wallCfg.Treb_lvol = (sbyte)this.sliderTreblLineCtl.Value;
                CommFunction.SendEqtCfgCmd(tBuf, tBuf.EqtIpAdr, (int)tBuf.EqtPort, CfgAudioToneParam);
            }
        }

        /// <summary>
        /// Same commit as the line box for the Bule delay, index 2.
        /// </summary>
        private void BuleDelayCtl_KeyDown(object sender, KeyEventArgs e)
        {
            CommFunction.KeyInputSpaceDet(e);
            if (e.Key == Key.Return || e.Key == Key.Tab)
            {
                if (eqtNoneSingnaDelay(this.BuleDelayCtl, 2))
                {
                    this.BuleDelayCtl.SelectAll();
                    this.BuleDelayCtl.Focus();
                }
            }
        }

        /// <summary>
        /// Leaving the Bule delay box commits it through the same validation.
        /// </summary>
        private void BuleDelayCtl_LostFocus(object sender, RoutedEventArgs e)
        {
            eqtNoneSingnaDelay(this.BuleDelayCtl, 2);
        }

        private void sliderBuleBassCtl_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (tBuf == null) return;
            if (tBuf.wallCfg.Bass_bvol != (sbyte)this.sliderBuleBassCtl.Value)
            {
                tBuf.wallCfg.Bass_bvol = (sbyte)this.sliderBuleBassCtl.Value;
                CommFunction.SendEqtCfgCmd(tBuf, tBuf.EqtIpAdr, (int)tBuf.EqtPort, CfgAudioToneParam);
            }
        }

        private void sliderTreblBuleCtl_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (tBuf == null) return;
            if (tBuf.wallCfg.Treb_bvol != (sbyte)this.sliderTreblBuleCtl.Value)
            {
                tBuf.wallCfg.Treb_bvol = (sbyte)this.sliderTreblBuleCtl.Value;
                CommFunction.SendEqtCfgCmd(tBuf, tBuf.EqtIpAdr, (int)tBuf.EqtPort, CfgAudioToneParam);
            }
        }

        /// <summary>
        /// The change is taken only when the drop-down closes; the selected index is stored as the
        /// priority and sent with the mix code if it changed. The line and Bule priority combos
        /// below work the same way.
        /// </summary>
        private void cbMicPriCtl_DropDownClosed(object sender, EventArgs e)
        {
            if (tBuf.wallCfg.MicPri != (byte)this.cbMicPriCtl.SelectedIndex)
            {
                tBuf.wallCfg.MicPri = (byte)this.cbMicPriCtl.SelectedIndex;
                CommFunction.SendEqtCfgCmd(tBuf, tBuf.EqtIpAdr, (int)tBuf.EqtPort, CfgAudioMixParam);
            }
        }

        private void cbLinePriCtl_DropDownClosed(object sender, EventArgs e)
        {
            if (tBuf.wallCfg.LinePri != (byte)this.cbLinePriCtl.SelectedIndex)
            {
                tBuf.wallCfg.LinePri = (byte)this.cbLinePriCtl.SelectedIndex;
                CommFunction.SendEqtCfgCmd(tBuf, tBuf.EqtIpAdr, (int)tBuf.EqtPort, CfgAudioMixParam);
            }
        }

        private void cbBulePriCtl_DropDownClosed(object sender, EventArgs e)
        {
            if (tBuf.wallCfg.BulePri != (byte)this.cbBulePriCtl.SelectedIndex)
            {
                tBuf.wallCfg.BulePri = (byte)this.cbBulePriCtl.SelectedIndex;
                CommFunction.SendEqtCfgCmd(tBuf, tBuf.EqtIpAdr, (int)tBuf.EqtPort, CfgAudioMixParam);
            }
        }

        /// <summary>
        /// The icon is refreshed on every movement, before the comparison, so it tracks the slider
        /// even when nothing is sent.
        /// </summary>
        private void sliderOutputVolCtl_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (tBuf == null) return;
            if (this.sliderOutputVolCtl.Value == 0)
            {
                BitmapImage imga = new BitmapImage(new Uri("/TerminalConfig/icon/volume_none.ico", UriKind.Relative));
                this.imageVolIconCtl.Source = imga;
            }
            else
            {
                BitmapImage imga = new BitmapImage(new Uri("/TerminalConfig/icon/volume.ico", UriKind.Relative));
                this.imageVolIconCtl.Source = imga;
            }
            // Volume is sent only when the truncated value differs from EqtVolume, so the echo
            // from the binding set up at initialization causes no command.
            if (tBuf.EqtVolume != (byte)this.sliderOutputVolCtl.Value)
            {
                tBuf.EqtVolume = (byte)this.sliderOutputVolCtl.Value;
                // The volume goes out as a specific control command rather than a config command,
                // with the arguments 1 and null passed as shown.
                CommFunction.SendSpeicyEqtCtlCmd(tBuf, 1, null, CtlVolume);
            }
        }

        /// <summary>
        /// SelectionChanged also fires when the binding sets the index, and the comparison keeps
        /// that from re-sending the stored channel.
        /// </summary>
        private void cbChannelCtl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (tBuf == null) return;
            if (tBuf.CfgChSel != (byte)this.cbChannelCtl.SelectedIndex)
            {
                tBuf.CfgChSel = (byte)this.cbChannelCtl.SelectedIndex;
                CommFunction.SendSpeicyEqtCtlCmd(tBuf, 1, null, CtlChannel);
            }
        }
    }
}
