/*
 * Code-behind for a WPF user control that shows and edits the network settings of one terminal,
 * held in a CTerminalInfo. InitEqtNetworkAttributesUI must run first: it stores the object in
 * tBuf, binds the text boxes and MAC label to it, and sets the static/DHCP radio buttons and the
 * save checkbox from CfgDHCPCtl and CfgDHCPSave. The KeyDown and LostFocus handlers check each
 * field through CommFunction and, on Enter or Tab with a valid value, move focus around two loops:
 * device IP, UDP port, subnet mask, gateway, then back to device IP; and multicast address, group
 * port, then back to multicast address. Two apply buttons compare the text boxes with tBuf, copy
 * changed values into tBuf, and call CommFunction.SendEqtCfgCmd with a config mask. The device
 * network button uses bits 8 and 1, and the group button uses 2. If nothing changed, they show an
 * information message instead.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SelmeTro.TerminalConfig
{
    /// <summary>
    /// EqtNetworkAttributes 的交互逻辑
    /// </summary>
    public partial class EqtNetworkAttributes : UserControl
    {
        /// <summary>
        /// Terminal object shared by every handler below. It stays null until
        /// InitEqtNetworkAttributesUI runs, so that call must happen before the user can use the
        /// control.
        /// </summary>
        CTerminalInfo tBuf;
        public EqtNetworkAttributes()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 初始化显示的数据
        /// </summary>
        /// <param name="tninfo"></param>
        public void InitEqtNetworkAttributesUI(CTerminalInfo tninfo)
        {
            tBuf = tninfo;

            // Each text box and the MAC label get the same tBuf as DataContext, so their bindings
            // read from the object that the apply handlers later compare against and change.
            tboxEqtIpAdrCtl.DataContext = tBuf;
            tboxUdpPortCtl.DataContext = tBuf;
            tboxSubMaskCtl.DataContext = tBuf;
            tboxGatewayCtl.DataContext = tBuf;
            tboxMulAdrCtl.DataContext = tBuf;
            tboxGroupPortCtl.DataContext = tBuf;
            labelMacCtl.DataContext = tBuf;

            // A nonzero CfgDHCPCtl means static IP: the static radio is checked, the DHCP radio is
            // cleared and the save checkbox is hidden. Zero does the reverse. For example,
            // CfgDHCPCtl = 1 and CfgDHCPSave = 0 give static checked, and the checkbox hidden and
            // unchecked.
            checkboxPowerSaveCfg.IsChecked = tBuf.CfgDHCPSave > 0 ? true : false;
            checkboxPowerSaveCfg.Visibility = tBuf.CfgDHCPCtl > 0 ? Visibility.Hidden : Visibility.Visible;
            radbtnStaticIpCtl.IsChecked = tBuf.CfgDHCPCtl > 0 ? true : false;
            radioBtnDhcpCtl.IsChecked = tBuf.CfgDHCPCtl > 0 ? false : true;
        }

        /// <summary>
        /// IP地址静态按钮点击事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void radbtnStaticIpCtl_Click(object sender, RoutedEventArgs e)
        {
            // The save checkbox is visible only while DHCP is chosen. This mirrors
            // radioBtnDhcpCtl_Click, so both buttons leave the same visibility for the same
            // choice.
            if (radbtnStaticIpCtl.IsChecked == true)
            {
                checkboxPowerSaveCfg.Visibility = Visibility.Hidden;
            }
            else
            {
                checkboxPowerSaveCfg.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// IP动态按钮点击事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void radioBtnDhcpCtl_Click(object sender, RoutedEventArgs e)
        {
            if (radioBtnDhcpCtl.IsChecked == true)
            {
                checkboxPowerSaveCfg.Visibility = Visibility.Visible;
            }
            else
            {
                checkboxPowerSaveCfg.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// 设备IP输入限制和处理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void tboxEqtIpAdrCtl_KeyDown(object sender, KeyEventArgs e)
        {
            // The key filter gets the event before the Enter/Tab check, so it runs on every key
            // press in this box.
            CommFunction.KeyIpAdrInputDet(e);

            if (e.Key == Key.Enter || e.Key == Key.Tab)   //检测按键是否为Enter以及Tab
            {
                // IpAdrDet gets the box, the stored address and a resource message. Focus moves on
                // to the UDP port box only when it returns true.
                if (CommFunction.IpAdrDet(tboxEqtIpAdrCtl, tBuf.EqtIpAdr, FindResource("panel_utimevalidaipp") as String))//检测IP地址是否合法
                {

                    tboxUdpPortCtl.SelectAll();
                    tboxUdpPortCtl.Focus();

                }
            }

        }

        /// <summary>
        /// 失去焦点的时候判断
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void tboxEqtIpAdrCtl_LostFocus(object sender, RoutedEventArgs e)
        {
            // The same check runs when focus leaves by mouse, so this field is checked even
            // without Enter or Tab.
            CommFunction.IpAdrDet(tboxEqtIpAdrCtl, tBuf.EqtIpAdr, FindResource("panel_utimevalidaipp") as String);
        }

        /// <summary>
        /// UDP端口输入限制和处理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void tboxUdpPortCtl_KeyDown(object sender, KeyEventArgs e)
        {
            // Port boxes use the space filter instead of the IP key filter, and the stored port is
            // passed to EqtPortDet as a string.
            CommFunction.KeyInputSpaceDet(e);

            if (e.Key == Key.Enter || e.Key == Key.Tab)   //检测按键是否为Enter以及Tab
            {
                if (CommFunction.EqtPortDet(tboxUdpPortCtl, tBuf.EqtPort.ToString(), FindResource("panel_uporterrp") as String))
                {
                    tboxSubMaskCtl.SelectAll();
                    tboxSubMaskCtl.Focus();
                }
            }
        }

        private void tboxUdpPortCtl_LostFocus(object sender, RoutedEventArgs e)
        {
            CommFunction.EqtPortDet(tboxUdpPortCtl, tBuf.EqtPort.ToString(), FindResource("panel_uporterrp") as String);
        }

        /// <summary>
        /// 子网掩码处理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void tboxSubMaskCtl_KeyDown(object sender, KeyEventArgs e)
        {
            CommFunction.KeyIpAdrInputDet(e);

            if (e.Key == Key.Enter || e.Key == Key.Tab)   //检测按键是否为Enter以及Tab
            {
                if (CommFunction.IpAdrDet(tboxSubMaskCtl, tBuf.EqtSubMask, FindResource("panel_utimevalidasubipp") as String))//检测
                {
                    tboxGatewayCtl.SelectAll();
                    tboxGatewayCtl.Focus();

                }
            }
        }

        /// <summary>
        /// 失去焦点的时候判断
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void tboxSubMaskCtl_LostFocus(object sender, RoutedEventArgs e)
        {
            CommFunction.IpAdrDet(tboxSubMaskCtl, tBuf.EqtSubMask, FindResource("panel_utimevalidasubipp") as String);
        }


        /// <summary>
        /// 网关输入限制和处理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void tboxGatewayCtl_KeyDown(object sender, KeyEventArgs e)
        {
            CommFunction.KeyIpAdrInputDet(e);

            if (e.Key == Key.Enter || e.Key == Key.Tab)   //检测按键是否为Enter以及Tab
            {
                if (CommFunction.IpAdrDet(tboxGatewayCtl, tBuf.EqtGatway, FindResource("panel_utimevalidagateipp") as String))//检测是合法IP地址
                {
                    // A valid gateway sends focus back to the device IP box, which closes the
                    // four-field loop.
                    tboxEqtIpAdrCtl.SelectAll();
                    tboxEqtIpAdrCtl.Focus();
                }
            }
        }

        /// <summary>
        /// 失去焦点的时候判断
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void tboxGatewayCtl_LostFocus(object sender, RoutedEventArgs e)
        {
            CommFunction.IpAdrDet(tboxGatewayCtl, tBuf.EqtGatway, FindResource("panel_utimevalidagateipp") as String);
        }

        /// <summary>
        /// 设备网络参数配置
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnAppNetParCfg_Click(object sender, RoutedEventArgs e)
        {
            bool bSend = false;
            int configmask = 0;
            // The target address is rebuilt from the current address bytes and the port is read
            // before any edits. The command therefore goes to where the device is now, even when
            // this same click changes its IP or port.
            System.Net.IPAddress op_IP = new System.Net.IPAddress(tBuf.EqtIpAdr.GetAddressBytes());
            int op_Port = tBuf.EqtPort;
            // The DHCP values are saved so the parse-failure path below can undo the changes made
            // before it.
            var oldDhcpCtl = tBuf.CfgDHCPCtl;
            var oldDhcpSave = tBuf.CfgDHCPSave;

            // Bit 8 is set when the chosen mode differs from the stored one. For example, stored
            // CfgDHCPCtl = 0 with static chosen gives CfgDHCPCtl = 1 and configmask = 8. The save
            // checkbox below sets the same bit.
            if (radbtnStaticIpCtl.IsChecked == true && tBuf.CfgDHCPCtl == 0)
            {
                tBuf.CfgDHCPCtl = 0x01;
                configmask |= 8;
                bSend = true;
            }
            else if (radbtnStaticIpCtl.IsChecked == false && tBuf.CfgDHCPCtl == 1)
            {
                tBuf.CfgDHCPCtl = 0x00;
                configmask |= 8;
                bSend = true;
            }

            if (checkboxPowerSaveCfg.IsChecked == true && tBuf.CfgDHCPSave == 0)
            {
                tBuf.CfgDHCPSave = 0x01;
                configmask |= 8;
                bSend = true;
            }
            else if (checkboxPowerSaveCfg.IsChecked == false && tBuf.CfgDHCPSave > 0)
            {
                tBuf.CfgDHCPSave = 0x00;
                configmask |= 8;
                bSend = true;
            }

            // The device IP is compared only when static is chosen, so the IP text is ignored in
            // DHCP mode. The comparison is on text, so any spelling that differs from
            // IPAddress.ToString counts as a change.
            if (radbtnStaticIpCtl.IsChecked == true && (tBuf.EqtIpAdr.ToString() != tboxEqtIpAdrCtl.Text))//设备IP发生变化
            {
                bSend = true;
                configmask |= 1;

                try
                {
                    tBuf.EqtIpAdr = System.Net.IPAddress.Parse(tboxEqtIpAdrCtl.Text);//重新给设备IP赋值
                }
                catch
                {
                    // On a bad IP, the box text and both DHCP fields are restored and the method
                    // returns before the port, mask and gateway are looked at, so nothing is sent.
                    MessageBox.Show(TryFindResource("panel_utimevalidaipp") as String, TryFindResource("pangel_TIPS") as String, MessageBoxButton.OK, MessageBoxImage.Error);
                    tboxEqtIpAdrCtl.Text = tBuf.EqtIpAdr.ToString();
                    tBuf.CfgDHCPCtl = oldDhcpCtl;
                    tBuf.CfgDHCPSave = oldDhcpSave;
                    return;
                }
            }
            // The port, mask and gateway also set bit 1 when changed. Changing only the gateway
            // gives configmask = 1, and changing the DHCP mode plus the gateway gives 9.
            if (tBuf.EqtPort.ToString() != tboxUdpPortCtl.Text)//UDP端口值  发生变化
            {
                bSend = true;
                configmask |= 1;
                // UInt16.Parse limits the port to 0–65535.
                tBuf.EqtPort = UInt16.Parse(tboxUdpPortCtl.Text);
            }

            if (tBuf.EqtSubMask.ToString() != tboxSubMaskCtl.Text)//子网掩码发生变化
            {
                bSend = true;
                configmask |= 1;

                tBuf.EqtSubMask = System.Net.IPAddress.Parse(tboxSubMaskCtl.Text);
            }

            if (tBuf.EqtGatway.ToString() != tboxGatewayCtl.Text)//相应的网关发生变化
            {
                bSend = true;
                configmask |= 1;

                tBuf.EqtGatway = System.Net.IPAddress.Parse(tboxGatewayCtl.Text);
            }

            // bSend is true exactly when some bit was set. Otherwise the information message
            // reports that nothing changed.
            if (bSend)
            {
                CommFunction.SendEqtCfgCmd(tBuf, op_IP, op_Port, configmask);

            }
            else
            {
                MessageBox.Show(FindResource("cfg_eqt_net_attributes_pp") as String, TryFindResource("pangel_TIPS") as String, MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
        }

        /// <summary>
        /// 多播组IP处理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void tboxMulAdrCtl_KeyDown(object sender, KeyEventArgs e)
        {
            CommFunction.KeyIpAdrInputDet(e);

            if (e.Key == Key.Enter || e.Key == Key.Tab)   //检测按键是否为Enter以及Tab
            {
                // A valid multicast address moves focus to the group port box.
                if (CommFunction.IpAdrDet(tboxMulAdrCtl, tBuf.EqtGrpAdr, FindResource("panel_uprogrammuladrerror") as String))//检测是合法IP地址
                {
                    tboxGroupPortCtl.SelectAll();
                    tboxGroupPortCtl.Focus();
                }
            }
        }

        /// <summary>
        /// 失去焦点的时候的判断
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void tboxMulAdrCtl_LostFocus(object sender, RoutedEventArgs e)
        {
            CommFunction.IpAdrDet(tboxMulAdrCtl, tBuf.EqtGrpAdr, FindResource("panel_uprogrammuladrerror") as String);
        }

        /// <summary>
        /// 组播端口处理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void tboxGroupPortCtl_KeyDown(object sender, KeyEventArgs e)
        {
            CommFunction.KeyInputSpaceDet(e);

            if (e.Key == Key.Enter || e.Key == Key.Tab)   //检测按键是否为Enter以及Tab
            {
                if (CommFunction.EqtPortDet(tboxGroupPortCtl, tBuf.EqtGrpPort.ToString(), FindResource("panel_uporterrp") as String))
                {
                    // A valid group port sends focus back to the multicast address box, which
                    // closes the second loop.
                    tboxMulAdrCtl.SelectAll();
                    tboxMulAdrCtl.Focus();
                }
            }
        }

        /// <summary>
        /// 失去焦点的时候，有效性处理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void tboxGroupPortCtl_LostFocus(object sender, RoutedEventArgs e)
        {
            CommFunction.EqtPortDet(tboxGroupPortCtl, tBuf.EqtGrpPort.ToString(), FindResource("panel_uporterrp") as String);
        }

        /// <summary>
        /// 设备组IP端口配置
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnAppNetGrpParCfg_Click(object sender, RoutedEventArgs e)
        {
            // The group settings are sent with mask 2 to tBuf's current IP and port. Unlike
            // btnAppNetParCfg, no copy is taken first, because this handler does not change those
            // two values.
            bool bSend = false;
            if (tBuf.EqtGrpAdr.ToString() != tboxMulAdrCtl.Text)//组播IP有变化
            {
                bSend = true;
                tBuf.EqtGrpAdr = System.Net.IPAddress.Parse(tboxMulAdrCtl.Text);
            }
            if (tBuf.EqtGrpPort.ToString() != tboxGroupPortCtl.Text)//组播端口值发生变化
            {
                bSend = true;
                tBuf.EqtGrpPort = UInt16.Parse(tboxGroupPortCtl.Text);
            }
            if (bSend)
            {
                CommFunction.SendEqtCfgCmd(tBuf, tBuf.EqtIpAdr, tBuf.EqtPort, 2);
            }
            else
            {
                MessageBox.Show(FindResource("cfg_eqt_net_attributes_pp") as String, TryFindResource("pangel_TIPS") as String, MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
        }
    }
}
