/*
 * Lets the user pick which of eight zones are selected for one terminal group entry, keeping the
 * entry's ZoneSelStatuse bit mask, eight zone checkboxes and an all-zones checkbox in step.
 * InitUIWindow must be called first: it stores the entry in gSelSt, sets the title, copies the
 * mask into the zone checkboxes and then sets the all-zones box. Each zone click sets or clears
 * one bit and then rechecks the all-zones box. The all-zones click switches between every zone and
 * none. Closing the window raises ClosedUseSelZoneWndEventMsg.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using SelmeTro.TermianlEqtInfo;

namespace SelmeTro.Terminal
{
    /// <summary>
    /// ExZoneSelWd.xaml 的交互逻辑
    /// </summary>
    public partial class ExZoneSelWd : Window
    {
        public ExZoneSelWd()
        {
            InitializeComponent();
        }

        /// 下拉框窗口数据交换事件
        public event EventHandler ClosedUseSelZoneWndEventMsg;

        /// 终端史封装结构
        private CGrpEqtInfo gSelSt;

        /// 初始化窗口数据信息
        public void InitUIWindow(CGrpEqtInfo geqtInfo)
        {
            gSelSt = geqtInfo;
            // If the resource key is missing, TryFindResource gives null and the as-cast stays
            // null. The title is then just the name followed by a dash.
            exZoneSelWd.Title = gSelSt.tName + "-" + (TryFindResource("eqt_exzonest") as string);
            // The checkboxes are set from the mask before AllSellCtl runs, so both the zone boxes
            // and the all-zones box start from the same stored value.
            this.UpSpecifyDecoderSelZone();
            this.AllSellCtl();
        }

        /// 更新可选择区域
        private void UpSpecifyDecoderSelZone()
        {
            // Each box is checked when its zone constant shares any bit with the mask. For
            // example, a mask holding only Zone01 and Zone03 checks boxes 01 and 03 and clears the
            // other six.
            this.chSelZone01.IsChecked = ((gSelSt.ZoneSelStatuse & CCommParameter.Zone01) > 0) ? true : false;
            this.chSelZone02.IsChecked = ((gSelSt.ZoneSelStatuse & CCommParameter.Zone02) > 0) ? true : false;
            this.chSelZone03.IsChecked = ((gSelSt.ZoneSelStatuse & CCommParameter.Zone03) > 0) ? true : false;
            this.chSelZone04.IsChecked = ((gSelSt.ZoneSelStatuse & CCommParameter.Zone04) > 0) ? true : false;
            this.chSelZone05.IsChecked = ((gSelSt.ZoneSelStatuse & CCommParameter.Zone05) > 0) ? true : false;
            this.chSelZone06.IsChecked = ((gSelSt.ZoneSelStatuse & CCommParameter.Zone06) > 0) ? true : false;
            this.chSelZone07.IsChecked = ((gSelSt.ZoneSelStatuse & CCommParameter.Zone07) > 0) ? true : false;
            this.chSelZone08.IsChecked = ((gSelSt.ZoneSelStatuse & CCommParameter.Zone08) > 0) ? true : false;
        }

        /// 区域控制
        private void chSelAllZone_Click(object sender, RoutedEventArgs e)
        {
            /// 判断之前状态
            if (gSelSt.ZoneSelStatuse != (CCommParameter.Zone01 + CCommParameter.Zone02 + CCommParameter.Zone03 + CCommParameter.Zone04 + CCommParameter.Zone05 + CCommParameter.Zone06 + CCommParameter.Zone07 + CCommParameter.Zone08))
            {
                /// 之前不是全部开启则置为全开，之前全部开启则置为全关闭
                gSelSt.ZoneSelStatuse = (CCommParameter.Zone01 + CCommParameter.Zone02 + CCommParameter.Zone03 + CCommParameter.Zone04 + CCommParameter.Zone05 + CCommParameter.Zone06 + CCommParameter.Zone07 + CCommParameter.Zone08);
                // The sum of the eight zone constants is used as the all-zones value. A mask that
                // differs from it by even one zone turns everything on, and only an exact match
                // turns everything off.
                this.chSelZone01.IsChecked = true;
                this.chSelZone02.IsChecked = true;
                this.chSelZone03.IsChecked = true;
                this.chSelZone04.IsChecked = true;
                this.chSelZone05.IsChecked = true;
                this.chSelZone06.IsChecked = true;
                this.chSelZone07.IsChecked = true;
                this.chSelZone08.IsChecked = true;
            }
            else
            {
                // Zero clears every zone bit at once.
                gSelSt.ZoneSelStatuse = 0;
                this.chSelZone01.IsChecked = false;
                this.chSelZone02.IsChecked = false;
                this.chSelZone03.IsChecked = false;
                this.chSelZone04.IsChecked = false;
                this.chSelZone05.IsChecked = false;
                this.chSelZone06.IsChecked = false;
                this.chSelZone07.IsChecked = false;
                this.chSelZone08.IsChecked = false;
            }
            // Re-reads the mask into the eight boxes, so they end up matching the stored value
            // whatever the IsChecked assignments above did.
            this.UpSpecifyDecoderSelZone();
        }

        /// 控制所有区域全部选择控件的显示隐藏
        private void AllSellCtl()
        {
            // The all-zones box is checked only when the mask equals the sum of all eight zone
            // constants exactly. Any missing zone, or any extra bit in the mask, leaves it
            // unchecked.
            if (gSelSt.ZoneSelStatuse == (CCommParameter.Zone01 + CCommParameter.Zone02
                + CCommParameter.Zone03 + CCommParameter.Zone04
                + CCommParameter.Zone05 + CCommParameter.Zone06
                + CCommParameter.Zone07 + CCommParameter.Zone08))
            {
                this.chSelAllZone.IsChecked = true;
            }
            else
            {
                this.chSelAllZone.IsChecked = false;
            }
        }

        /// 分区选择01
        private void chSelZone01_Click(object sender, RoutedEventArgs e)
        {
            // IsChecked is a nullable bool, so comparing with true treats both false and the
            // indeterminate null state as unchecked, which clears the bit.
            if (this.chSelZone01.IsChecked == true)
            {
                gSelSt.ZoneSelStatuse |= CCommParameter.Zone01;
            }
            else
            {
                // The ~ operator promotes the constant to int and inverts it, and the unchecked
                // byte cast keeps the low eight bits. The result has every bit except this zone's,
                // so the AND clears only this zone; with a zone value of 0x04, for example, the
                // mask is 0xFB.
                gSelSt.ZoneSelStatuse &= unchecked((byte)~CCommParameter.Zone01);
            }
            // Runs after the bit changes so the all-zones box reflects the new mask, for example
            // becoming checked when this click sets the last missing zone.
            this.AllSellCtl();
        }

        /// 分区选择02
        private void chSelZone02_Click(object sender, RoutedEventArgs e)
        {
            if (this.chSelZone02.IsChecked == true)
            {
                gSelSt.ZoneSelStatuse |= CCommParameter.Zone02;
            }
            else
            {
                gSelSt.ZoneSelStatuse &= unchecked((byte)~CCommParameter.Zone02);
            }
            this.AllSellCtl();
        }
        /// 分区选择03
        private void chSelZone03_Click(object sender, RoutedEventArgs e)
        {
            if (this.chSelZone03.IsChecked == true)
            {
                gSelSt.ZoneSelStatuse |= CCommParameter.Zone03;
            }
            else
            {
                gSelSt.ZoneSelStatuse &= unchecked((byte)~CCommParameter.Zone03);
            }
            this.AllSellCtl();
        }
        /// 分区选择04
        private void chSelZone04_Click(object sender, RoutedEventArgs e)
        {
            if (this.chSelZone04.IsChecked == true)
            {
                gSelSt.ZoneSelStatuse |= CCommParameter.Zone04;
            }
            else
            {
                gSelSt.ZoneSelStatuse &= unchecked((byte)~CCommParameter.Zone04);
            }
            this.AllSellCtl();
        }
        /// 分区选择05
        private void chSelZone05_Click(object sender, RoutedEventArgs e)
        {
            if (this.chSelZone05.IsChecked == true)
            {
                gSelSt.ZoneSelStatuse |= CCommParameter.Zone05;
            }
            else
            {
                gSelSt.ZoneSelStatuse &= unchecked((byte)~CCommParameter.Zone05);
            }
            this.AllSellCtl();
        }
        /// 分区选择06
        private void chSelZone06_Click(object sender, RoutedEventArgs e)
        {
            if (this.chSelZone06.IsChecked == true)
            {
                gSelSt.ZoneSelStatuse |= CCommParameter.Zone06;
            }
            else
            {
                gSelSt.ZoneSelStatuse &= unchecked((byte)~CCommParameter.Zone06);
            }
            this.AllSellCtl();
        }
        /// 分区选择07
        private void chSelZone07_Click(object sender, RoutedEventArgs e)
        {
            if (this.chSelZone07.IsChecked == true)
            {
                gSelSt.ZoneSelStatuse |= CCommParameter.Zone07;
            }
            else
            {
                gSelSt.ZoneSelStatuse &= unchecked((byte)~CCommParameter.Zone07);
            }
            this.AllSellCtl();
        }
        /// 分区选择08
        private void chSelZone08_Click(object sender, RoutedEventArgs e)
        {
            if (this.chSelZone08.IsChecked == true)
            {
                gSelSt.ZoneSelStatuse |= CCommParameter.Zone08;
            }
            else
            {
                gSelSt.ZoneSelStatuse &= unchecked((byte)~CCommParameter.Zone08);
            }
            // As in every zone handler, the all-zones box is rechecked after the single bit
            // changes.
            this.AllSellCtl();
        }

        /// 关闭窗口
        private void exZoneSelWd_Closed(object sender, EventArgs e)
        {
            /// 启动事件
            if (ClosedUseSelZoneWndEventMsg != null)
            {
                // Raised from Closed, so it fires however the window was closed. The selection has
                // already been written into gSelSt by the click handlers, not at close time.
                ClosedUseSelZoneWndEventMsg(null, null);/// 触发 
            }
        }
    }
}
