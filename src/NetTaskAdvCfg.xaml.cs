/*
 * A dialog that shows a multicast endpoint and an audio sample format, lets the user edit them,
 * and reports the outcome through userMdfMulParaMsg. The constructor fills the address and port
 * boxes from the endpoint and maps each format field onto a combo box index or the check box. Each
 * selection handler maps the index back onto the sampleFormat copy. On OK the address and port are
 * validated, and the event is raised before the window closes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using System.Net;
using System.Data;
using SelmeTro.Media;

namespace SelmeTro
{
    /// <summary>
    /// NetTaskAdvCfg.xaml 的交互逻辑
    /// </summary>
    public partial class NetTaskAdvCfg : System.Windows.Window
    {
        public IPAddress mulAdr;
        public int mulPort;

        /// <summary>
        /// Working copy of the format. The selection handlers and the record check box write here,
        /// never to the fmt object passed in.
        /// </summary>
        public CSampleFormat sampleFormat;

        /// <summary>
        /// 组播改变时响应
        /// </summary>
        public event EventHandler userMdfMulParaMsg;
        /// <summary>
        /// Expects obj to be an IPEndPoint; the cast gives null for any other type, so reading its
        /// Address would throw. The selection handlers change a copy of fmt, which the caller reads
        /// back in its userMdfMulParaMsg handler.
        /// </summary>
        public NetTaskAdvCfg(object obj, CSampleFormat fmt)
        {
            this.InitializeComponent();

            IPEndPoint ipep = obj as IPEndPoint;
            tboxMulAdr.Text = ipep.Address.ToString();
            tboxMulPort.Text = ipep.Port.ToString();

            sampleFormat = new CSampleFormat() { samplePreSec = fmt.samplePreSec, bitSampleDeep = fmt.bitSampleDeep, sampleChannel = fmt.sampleChannel, samplePktLen = fmt.samplePktLen, enable_rec_flag = fmt.enable_rec_flag };

            // Any rate other than 8000 or 16000 selects index 2, which
            // coboxSampleFre_SelectionChanged treats as 48000, so a rate such as 44100 is shown as
            // 48000.
            switch (fmt.samplePreSec)
            {
                case 8000:
                    coboxSampleFre.SelectedIndex = 0;
                    break;
                case 16000:
                    coboxSampleFre.SelectedIndex = 1;
                    break;
                default:
                    coboxSampleFre.SelectedIndex = 2;
                    break;
            }
            // Any depth other than 8 shows as index 1, which the handler treats as 16 bits.
            switch (fmt.bitSampleDeep)
            {
                case 8:
                    coboxSampleBitW.SelectedIndex = 0;
                    break;
                default:
                    coboxSampleBitW.SelectedIndex = 1;
                    break;

            }
            // Anything but one channel shows as index 1, which the handler treats as two channels.
            switch (fmt.sampleChannel)
            {
                case 1:
                    coboxSampleChQt.SelectedIndex = 0;
                    break;
                default:
                    coboxSampleChQt.SelectedIndex = 1;
                    break;
            }
            // Lengths are rounded down to a bucket. For example, 800 is at least 640 but below
            // 1024, so it selects index 1, which the handler turns back into 640; anything below
            // 640 selects index 0 (320).
            if (fmt.samplePktLen >= 1024)
            {
                coboxSampleRuntime.SelectedIndex = 2;
            }
            else if (fmt.samplePktLen >= 640)
            {
                coboxSampleRuntime.SelectedIndex = 1;
            }
            else
            {
                coboxSampleRuntime.SelectedIndex = 0;
            }

            chboxRecCtl.IsChecked = fmt.enable_rec_flag;
        }

        /// <summary>
        /// 保存设置按钮响应
        /// </summary>
        private void btnAdvCfgOk_Click(object sender, RoutedEventArgs e)
        {
            IPAddress outIp;
            // Validation stops at the first bad field, clears only that box and focuses it, so the
            // user retypes just that value.
            if (!IPAddress.TryParse(tboxMulAdr.Text, out outIp))
            {
                MessageBox.Show(this.TryFindResource("netplayer_advcfgadrError") as string, "AudioFilesTransimit-60", MessageBoxButton.OK, MessageBoxImage.Error);
                tboxMulAdr.Text = "";
                tboxMulAdr.Focus();
                return;
            }
            int port;
            bool isInt = int.TryParse(tboxMulPort.Text, out port);
            // Only 1001 through 65535 pass. TryParse leaves port at 0 on failure, so an empty or
            // non-numeric box also fails the range test.
            if (port <= 1000 || port >= 65536 || isInt == false)
            {
                MessageBox.Show(this.TryFindResource("netplayer_advcfgportError") as string, "AudioFilesTransimit-70", MessageBoxButton.OK, MessageBoxImage.Error);
                tboxMulPort.Text = "";
                tboxMulPort.Focus();
                return;
            }

            //接收组播事件处理
            if (userMdfMulParaMsg != null)
                userMdfMulParaMsg(this, e);

            // The window closes only after subscribers have run. Cancel just closes, and the
            // format changes are dropped with the copy.
            this.Close();
        }
        /// <summary>
        /// 取消按钮响应
        /// </summary>
        private void btnAdvCfgCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        /// <summary>
        /// 限制组播端口只能是数字
        /// </summary>
        private void tboxMulPort_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Only the first change in the batch is checked. If the inserted text leaves the box
            // holding something int.TryParse rejects, the inserted characters are cut out and the
            // caret is put back where they began. For example, typing "a" after "80" gives "80a"
            // at offset 2; Remove(2, 1) restores "80".
            TextBox tb = sender as TextBox;
            TextChange[] earr = new TextChange[e.Changes.Count];
            e.Changes.CopyTo(earr, 0);

            int offset = earr[0].Offset;
            if (earr[0].AddedLength > 0)
            {
                int result;
                // int.TryParse accepts leading and trailing whitespace, so " 80" would parse; the
                // space test rejects it separately.
                if (tb.Text.IndexOf(' ') != -1 || !int.TryParse(tb.Text, out result))
                {
                    tb.Text = tb.Text.Remove(offset, earr[0].AddedLength);
                    tb.Select(offset, 0);
                }
            }
        }

        /// <summary>
        /// Index -1 means no selection and leaves the format unchanged; index 0 is 8-bit and any
        /// other index is 16-bit.
        /// </summary>
        private void coboxSampleBitW_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (coboxSampleBitW.SelectedIndex != -1)
            {
                if (coboxSampleBitW.SelectedIndex == 0)
                    sampleFormat.bitSampleDeep = 8;
                else
                    sampleFormat.bitSampleDeep = 16;
            }
        }

        private void coboxSampleChQt_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (coboxSampleChQt.SelectedIndex != -1)
            {
                if (coboxSampleChQt.SelectedIndex == 0)
                    sampleFormat.sampleChannel = 1;
                else
                    sampleFormat.sampleChannel = 2;
            }
        }

        /// <summary>
        /// Indexes 0 and 1 give 8000 and 16000; any higher index gives 48000.
        /// </summary>
        private void coboxSampleFre_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (coboxSampleFre.SelectedIndex != -1)
            {
                if (coboxSampleFre.SelectedIndex == 0)
                    sampleFormat.samplePreSec = 8000;
                else if (coboxSampleFre.SelectedIndex == 1)
                    sampleFormat.samplePreSec = 16000;
                else
                    sampleFormat.samplePreSec = 48000;
            }
        }

        /// <summary>
        /// Index 2 gives 1024, index 1 gives 640 and index 0 gives 320, matching the buckets the
        /// constructor uses.
        /// </summary>
        private void coboxSampleRuntime_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (coboxSampleRuntime.SelectedIndex != -1)
            {
                if (coboxSampleRuntime.SelectedIndex == 2)
                {
                    sampleFormat.samplePktLen = 1024;
                }
                else if (coboxSampleRuntime.SelectedIndex == 1)
                {
                    sampleFormat.samplePktLen = 640;
                }
                else
                {
                    sampleFormat.samplePktLen = 320;
                }
            }
        }

        /// <summary>
        /// IsChecked is a nullable bool, so both false and null (indeterminate) turn recording off.
        /// </summary>
        private void chboxRecCtl_Click(object sender, RoutedEventArgs e)
        {
            if (chboxRecCtl.IsChecked == true)
            {
                sampleFormat.enable_rec_flag = true;
            }
            else
            {
                sampleFormat.enable_rec_flag = false;
            }
        }

    }

}
