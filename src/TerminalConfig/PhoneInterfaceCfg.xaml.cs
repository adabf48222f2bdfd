/*
 * Edits the phone-interface settings of one terminal record in a WPF page. InitTerminalDecodrUI
 * must run first: it stores the record in tBuf, binds the controls to it and builds the group
 * tree. After that, slider, combo box and password handlers write each change into tBuf and send
 * it to the device at once through CommFunction.SendEqtCfgCmd. Group and destination edits only
 * change tBuf and set mdfFlag, and they are sent later by the apply button. The group lists and
 * curSelGrpIndex are shared by the handlers, which must keep them in step by index.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Collections.ObjectModel;
using SelmeTro.Terminal;

namespace SelmeTro.TerminalConfig
{
    /// <summary>
    /// PhoneInterfaceCfg.xaml 的交互逻辑
    /// </summary>
    public partial class PhoneInterfaceCfg : Page
    {
        #region 构造函数
        /// <summary>
        /// Terminal record being edited. It is null until InitTerminalDecodrUI runs, which is why
        /// several handlers return early when it is null.
        /// </summary>
        CTerminalInfo tBuf;
        /// <summary>
        /// Raised when destinations are to be added to the current group. The subscriber receives a
        /// CIntercomDestEqtPar as the sender rather than this page.
        /// </summary>
        public event EventHandler GetSystTerminalIdHandlerMsg;
        public TermianlComm tcomp = new TermianlComm();
        public EqtNetworkAttributes netAtrb = new EqtNetworkAttributes();
        /// <summary>
        /// Tree items for the groups, rebuilt on each init. Index i here matches index i in
        /// tvPIGrpCtl.Items and in tBuf.phoneInterfce.GrpParam; every add or remove must touch all
        /// three lists.
        /// </summary>
        ObservableCollection<TreeViewItem> grpCfg = null;
        /// <summary>
        /// Index of the selected group in GrpParam, or -1 when there is no group.
        /// </summary>
        int curSelGrpIndex;
        /// <summary>
        /// Set by any group or destination edit. It tells btnMicGrpAppCfg_Click that there is
        /// something to send.
        /// </summary>
        bool mdfFlag;
        /// <summary>
        /// True while a password change is in progress. phoneMdfProcess does nothing unless it is
        /// set.
        /// </summary>
        bool synFlag;
        /// <summary>
        /// 构造函数
        /// </summary>
        public PhoneInterfaceCfg()
        {
            InitializeComponent();
        }
        #endregion

        /// <summary>
        /// 初始化电话接口
        /// </summary>
        /// <param name="tinfo"></param>
        public void InitTerminalDecodrUI(CTerminalInfo tinfo)
        {
            // Keeps the record so later handlers can read and change it directly.
            tBuf = tinfo;
            //========通讯参数========
            tcomp.InitCommUI(tBuf);
            // Init can run again for another terminal. The check makes sure the shared
            // comm-parameter control is added to the panel only once.
            if (spEqtComParam.Children.Count == 0)
            {
                spEqtComParam.Children.Add(tcomp);
            }
            //====电话接口参数========
            passdwordCtl.Password = tBuf.phoneInterfce.StrUserCode;
            sliderTreblCtl.DataContext = tBuf.phoneInterfce;
            sliderBassCtl.DataContext = tBuf.phoneInterfce;
            // Monitor volume binds to the terminal record itself (EqtVolume), while the other
            // sliders bind to its phoneInterfce part.
            sliderPIMonitorVolCtl.DataContext = tBuf;
            sliderPICallGainCtl.DataContext = tBuf.phoneInterfce;
            sliderPIEqtVolCtl.DataContext = tBuf.phoneInterfce;
            tboxPIGrpAdrCtl.DataContext = tBuf.phoneInterfce;
            tboxPIGrpPortCtl.DataContext = tBuf.phoneInterfce;
            // The password fields stay disabled until the modify checkbox turns them on.
            passdwordOldCtl.IsEnabled = false;
            passdwordNCtl.IsEnabled = false;
            phone_mdfuser_nrcodr.IsEnabled = false;
            cboxPstnZhenLingTimsCtl.DataContext = tBuf.phoneInterfce;
            cboxPstnSamplingCtl.DataContext = tBuf.phoneInterfce;
            //====广播分组参数========
            grpCfg = new ObservableCollection<TreeViewItem>();
            tvPIGrpCtl.Items.Clear();
            foreach (CSystCfgPIGrp cfg in tBuf.phoneInterfce.GrpParam)
            {
                TreeViewItem tvigrp = CommFunction.GetTreeView(cfg.GrpName, Properties.Settings.Default.strTerminalGrp, PSubActiveEnum.TITLE_ITEMS, eDisplayImageSize.IMAGE_SIZE_16);
                tvPIGrpCtl.Items.Add(tvigrp);
                grpCfg.Add(tvigrp);
            }
            // Selects the first group by default. With no groups, -1 marks that no destination
            // list applies.
            if (tBuf.phoneInterfce.GrpParam.Count > 0)
            {
                curSelGrpIndex = 0;
                ltviewPIGrpOutTICtl.ItemsSource = tBuf.phoneInterfce.GrpParam[curSelGrpIndex].GrpEqtIdList;
            }
            else
            {
                curSelGrpIndex = -1;
                ltviewPIGrpOutTICtl.ItemsSource = null;
            }
            // Menu states depend on grpCfg and curSelGrpIndex, so they are updated only after both
            // are set.
            GrpQtPopMenuUICtl();
            GrpEqtIdPopMenuUICtl();
            //=========电话网络参数========================
            netAtrb.InitEqtNetworkAttributesUI(tBuf);
            // Added only once, for the same reason as the comm-parameter panel above.
            if (spTerminalNetAtbCtl.Children.Count == 0)
            {
                spTerminalNetAtbCtl.Children.Add(netAtrb);
            }
        }
        /// <summary>
        /// 更新广播分组弹出菜单状态
        /// </summary>
        void GrpQtPopMenuUICtl()
        {
            // Rename and the two remove entries need at least one group. Add is disabled only when
            // there are exactly 6 groups.
            bool btemp = grpCfg.Count > 0 ? true : false;
            pmentAddPIGrpCtl.IsEnabled = grpCfg.Count == 6 ? false : true;      //增加
            pmentPIGrpRenameCtl.IsEnabled = btemp;                              //重命名
            pmentRemovSpecifyPIGrpCtl.IsEnabled = btemp;                        //移除指定组
            pmentRemovAllPIGrpCtl.IsEnabled = btemp;                            //移除所有组
            ltviewPIGrpOutTICtl.IsEnabled = btemp;
        }
        /// <summary>
        /// 更新广输出弹出菜单状态
        /// </summary>
        void GrpEqtIdPopMenuUICtl()
        {
            // With no group selected, the destination list is disabled and the destination menu
            // items keep their previous state.
            if (curSelGrpIndex != -1)
            {
                ltviewPIGrpOutTICtl.IsEnabled = true;
                // Add is limited to 199 entries: at 199 entries it is enabled, at 200 it is
                // disabled. Delete and empty need at least one entry.
                bool btemp = tBuf.phoneInterfce.GrpParam[curSelGrpIndex].GrpEqtIdList.Count > 0 ? true : false;
                pmenuPIGrpAddOutputTICtl.IsEnabled = tBuf.phoneInterfce.GrpParam[curSelGrpIndex].GrpEqtIdList.Count >= 200 ? false : true;
                pmentPIGrpDelOutputTICtl.IsEnabled = btemp;
                pmentPIGrpEmptyICtl.IsEnabled = btemp;
            }
            else
            {
                ltviewPIGrpOutTICtl.IsEnabled = false;
            }
        }
        /// <summary>
        /// 获取指定终端回调处理
        /// </summary>
        /// <param name="terminal">终端列表</param>
        public void GetSpecifyTerminalCallback(ObservableCollection<CTerminalInfo> terminal)
        {
            // An empty selection changes nothing and leaves mdfFlag as it was.
            if (terminal.Count <= 0) { return; }

            bool bExu;

            foreach (CTerminalInfo tbuf in terminal)
            {
                // Reset for each incoming terminal, so a match found for one terminal does not
                // block the others.
                bExu = false;
                for(int l=0;l<tBuf.phoneInterfce.GrpParam[curSelGrpIndex].GrpEqtIdList.Count;l++)
                {
                    if (tBuf.phoneInterfce.GrpParam[curSelGrpIndex].GrpEqtIdList[l].EqtIndex == tbuf.EqtNum)
                    {
                        //区域状态
                        if (tbuf.EqtType == 17 && tbuf.EqtExType == 1 &&
                            tBuf.phoneInterfce.GrpParam[curSelGrpIndex].GrpEqtIdList[l].EqtOutZoneStatuse != tbuf.SelZone)
                        {
                            tBuf.phoneInterfce.GrpParam[curSelGrpIndex].GrpEqtIdList[l].EqtOutZoneStatuse = tbuf.SelZone;
                            mdfFlag = true;
                        }
                        bExu = true;
                        break;
                    }
                }
                //不存在,则添加
                if (!bExu && tbuf.EqtType != 9 && tbuf.EqtType != 10 && tbuf.EqtType != 15 && tbuf.EqtType != 18 && tbuf.EqtType != 19)
                {
                    // EqtNum is narrowed to UInt16 when it is stored as the entry index.
                    CEqtIndex tIndex = new CEqtIndex((UInt16)tbuf.EqtNum, tbuf.SelZone);
                    mdfFlag = true;
                    tBuf.phoneInterfce.GrpParam[curSelGrpIndex].GrpEqtIdList.Add(tIndex);
                }
            }
        }
        #region 密码修改
        /// <summary>
        /// Checking the box enables all three password fields, focuses the old-password box and
        /// arms synFlag. Unchecking disables them and disarms it.
        /// </summary>
        private void checkEnableMdfCtl_Click(object sender, RoutedEventArgs e)
        {
            if (checkEnableMdfCtl.IsChecked == true)
            {
                passdwordOldCtl.IsEnabled = true;
                passdwordNCtl.IsEnabled = true;
                phone_mdfuser_nrcodr.IsEnabled = true;
                passdwordOldCtl.Focus();
                passdwordOldCtl.SelectAll();
                synFlag = true;
            }
            else
            {
                passdwordOldCtl.IsEnabled = false;
                passdwordNCtl.IsEnabled = false;
                phone_mdfuser_nrcodr.IsEnabled = false;
                synFlag = false;
            }
        }
        //输入旧密码
        private void passdwordOldCtl_KeyDown(object sender, KeyEventArgs e)
        {
            // The key goes through the shared key filter first. Only Return or Tab then checks the
            // old password.
            CommFunction.KeyInputSpaceDet(e);
            if (e.Key == Key.Return || e.Key == Key.Tab)
            {
                // The old password must equal the stored StrUserCode. If it does not, the box is
                // cleared and focus stays there so it can be typed again.
                if (passdwordOldCtl.Password != tBuf.phoneInterfce.StrUserCode)
                {
                    MessageBox.Show(this.TryFindResource("phone_paging_oldep") as string, this.TryFindResource("timingtaske_importverr") as string, MessageBoxButton.OK, MessageBoxImage.Warning);
                    passdwordOldCtl.Clear();
                    passdwordOldCtl.Focus();
                    return;
                }
                passdwordNCtl.IsEnabled = true;
                phone_mdfuser_nrcodr.IsEnabled = true;
                passdwordNCtl.SelectAll();
                passdwordNCtl.Focus();
            }
        }
        //输入旧密钥失去处理
        private void passdwordOldCtl_LostFocus(object sender, RoutedEventArgs e)
        {

            if (passdwordOldCtl.Password != tBuf.phoneInterfce.StrUserCode)
            {
                MessageBox.Show(this.TryFindResource("phone_paging_oldep") as string, this.TryFindResource("timingtaske_importverr") as string, MessageBoxButton.OK, MessageBoxImage.Warning);
                passdwordNCtl.Clear();
                phone_mdfuser_nrcodr.Clear();
                passdwordOldCtl.Clear();
                passdwordOldCtl.IsEnabled = false;
                passdwordNCtl.IsEnabled = false;
                phone_mdfuser_nrcodr.IsEnabled = false;
                checkEnableMdfCtl.IsChecked = false;
                return;
            }
            passdwordNCtl.IsEnabled = true;
            phone_mdfuser_nrcodr.IsEnabled = true;
            passdwordNCtl.SelectAll();
            passdwordNCtl.Focus();
        }
        //输入密码
        private void passdwordNCtl_KeyDown(object sender, KeyEventArgs e)
        {
            CommFunction.KeyInputSpaceDet(e);
            if (e.Key == Key.Return || e.Key == Key.Tab)
            {
                phone_mdfuser_nrcodr.SelectAll();
                phone_mdfuser_nrcodr.Focus();
            }
        }
        //密码失去处理
        private void passdwordNCtl_LostFocus(object sender, RoutedEventArgs e)
        {
            phone_mdfuser_nrcodr.SelectAll();
            phone_mdfuser_nrcodr.Focus();
        }

        /// <summary>
        /// Finishes a password change. Both the confirm box's Enter/Tab handler and its LostFocus
        /// handler call it. Clearing synFlag at the end of either path makes the second call do
        /// nothing.
        /// </summary>
        void phoneMdfProcess()
        {

            if (synFlag==true)
            {
                // If the new and confirm entries differ, the attempt is cancelled and the form is
                // reset. The stored password stays unchanged.
                if (passdwordNCtl.Password != phone_mdfuser_nrcodr.Password)
                {
                    MessageBox.Show(this.TryFindResource("phone_paging_oldnp") as string, this.TryFindResource("panel_logdlgprompt") as string, MessageBoxButton.OK, MessageBoxImage.Stop);
                    passdwordNCtl.Password = null;
                    phone_mdfuser_nrcodr.Password = null;
                    passdwordNCtl.Clear();
                    phone_mdfuser_nrcodr.Clear();
                    passdwordNCtl.Focus();
                    passdwordNCtl.SelectAll();
                    synFlag = false;
                    passdwordOldCtl.Clear();
                    passdwordOldCtl.IsEnabled = false;
                    passdwordNCtl.IsEnabled = false;
                    phone_mdfuser_nrcodr.IsEnabled = false;
                    checkEnableMdfCtl.IsChecked = false;
                    return;
                }
                // On a match, the hidden display box, tBuf and the device (config command 8) all
                // get the new password before the success message is shown.
                passdwordCtl.Password = phone_mdfuser_nrcodr.Password;
                tBuf.phoneInterfce.StrUserCode = phone_mdfuser_nrcodr.Password;
                CommFunction.SendEqtCfgCmd(tBuf, tBuf.EqtIpAdr, tBuf.EqtPort, 8);
                MessageBox.Show(this.TryFindResource("phone_paging_mdfokp") as string, this.TryFindResource("pangel_TIPS") as string, MessageBoxButton.OK, MessageBoxImage.Information);
                tBuf.phoneInterfce.StrUserCode = phone_mdfuser_nrcodr.Password;
                // Resets the form so a later change has to begin again from the checkbox and old
                // password.
                passdwordNCtl.Clear();
                phone_mdfuser_nrcodr.Clear();
                passdwordOldCtl.Clear();
                passdwordOldCtl.IsEnabled = false;
                passdwordNCtl.IsEnabled = false;
                phone_mdfuser_nrcodr.IsEnabled = false;
                checkEnableMdfCtl.IsChecked = false;
                synFlag = false;  //同步密码修改
            }
        }
        //输入新密码
        private void phone_mdfuser_nrcodr_KeyDown(object sender, KeyEventArgs e)
        {
            CommFunction.KeyInputSpaceDet(e);
            if (e.Key == Key.Return || e.Key == Key.Tab)
            {
                // Return or Tab here finishes the change.
                phoneMdfProcess();
            }
        }
        //输入新密码失去焦点
        private void phone_mdfuser_nrcodr_LostFocus(object sender, RoutedEventArgs e)
        {
            // Leaving the confirm box also finishes the change, unless the Enter path already did
            // and cleared synFlag.
            phoneMdfProcess();
        }
        #endregion

        #region 参数部分
        private void sliderTreblCtl_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {

            // The event can fire before InitTerminalDecodrUI has set tBuf. Nothing is stored or
            // sent until then.
            if (tBuf == null)
                return;
            // Treble is cast to SByte, so it may be negative. The other levels are cast to Byte.
            if (tBuf.phoneInterfce.Treb_vol != (SByte)sliderTreblCtl.Value)
            {
                tBuf.phoneInterfce.Treb_vol = (SByte)sliderTreblCtl.Value;
                // A send happens only when the value cast to a whole number changes. The cast cuts
                // off the fraction, so moving from 5.2 to 5.8 sends nothing, and moving to 6.0
                // sends command 16.
                CommFunction.SendEqtCfgCmd(tBuf, tBuf.EqtIpAdr, tBuf.EqtPort, 16);
            }
        }

        private void sliderBassCtl_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {

            if (tBuf == null)
                return;
            // Same rule as treble, but the value is cast to Byte, so the fraction is dropped and
            // the stored value is never negative.
            if (tBuf.phoneInterfce.Bass_vol != (Byte)sliderBassCtl.Value)
            {
                tBuf.phoneInterfce.Bass_vol = (Byte)sliderBassCtl.Value;
                CommFunction.SendEqtCfgCmd(tBuf, tBuf.EqtIpAdr, tBuf.EqtPort, 16);
            }
        }

        private void sliderPIMonitorVolCtl_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {

            if (tBuf == null)
                return;
            // Writes EqtVolume on the terminal record itself, unlike the other sliders, and sends
            // the same command 16.
            if (tBuf.EqtVolume != (Byte)sliderPIMonitorVolCtl.Value)
            {
                tBuf.EqtVolume = (Byte)sliderPIMonitorVolCtl.Value;
                CommFunction.SendEqtCfgCmd(tBuf, tBuf.EqtIpAdr, tBuf.EqtPort, 16);
            }
        }

        private void sliderPICallGainCtl_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {

            if (tBuf == null)
                return;
            // The call gain is stored and sent only when its whole-number value changes.
            if (tBuf.phoneInterfce.CallGain != (Byte)sliderPICallGainCtl.Value)
            {
                tBuf.phoneInterfce.CallGain = (Byte)sliderPICallGainCtl.Value;
                CommFunction.SendEqtCfgCmd(tBuf, tBuf.EqtIpAdr, tBuf.EqtPort, 16);
            }
        }

        private void sliderPIEqtVolCtl_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {

            if (tBuf == null)
                return;
            // The terminal volume follows the same change test before command 16 is sent.
            if (tBuf.phoneInterfce.TerminalVol != (Byte)sliderPIEqtVolCtl.Value)
            {
                tBuf.phoneInterfce.TerminalVol = (Byte)sliderPIEqtVolCtl.Value;
                CommFunction.SendEqtCfgCmd(tBuf, tBuf.EqtIpAdr, tBuf.EqtPort, 16);
            }
        }
        #endregion

        #region 电话分组参数
        //服务器IP地址按键输入检查
        private void tboxPIGrpAdrCtl_KeyDown(object sender, KeyEventArgs e)
        {
            // Keys go through the IP-address key filter. On Return or Tab, focus moves to the port
            // box only when IpAdrDet accepts the text; tBuf.EqtGrpAdr is passed along with the
            // error message.
            CommFunction.KeyIpAdrInputDet(e);
            if (e.Key == Key.Return || e.Key == Key.Tab)
            {
                if (CommFunction.IpAdrDet(tboxPIGrpAdrCtl, tBuf.EqtGrpAdr, this.FindResource("panel_uprogrammuladrerror") as string))
                {
                    tboxPIGrpPortCtl.SelectAll();
                    tboxPIGrpPortCtl.Focus();
                }
            }
        }
        //服务器IP地址输入框失去焦点处理
        private void tboxPIGrpAdrCtl_LostFocus(object sender, RoutedEventArgs e)
        {
            // Checks the address again when focus leaves. The result is ignored here, so focus is
            // not moved.
            CommFunction.IpAdrDet(tboxPIGrpAdrCtl, tBuf.EqtGrpAdr, this.FindResource("panel_uprogrammuladrerror") as string);
        }
        //服务器端口输入检查
        private void tboxPIGrpPortCtl_KeyDown(object sender, KeyEventArgs e)
        {
            CommFunction.KeyInputSpaceDet(e);
            if (e.Key == Key.Return || e.Key == Key.Tab)
            {
                // When the port check passes, focus goes back to the address box. The current
                // EqtGrpPort is passed as text.
                if (CommFunction.EqtPortDet(tboxPIGrpPortCtl, tBuf.EqtGrpPort.ToString(), this.FindResource("panel_uporterrp") as string))
                {
                    tboxPIGrpAdrCtl.SelectAll();
                    tboxPIGrpAdrCtl.Focus();
                }
            }
        }
        //端口输入框失去焦点检查
        private void tboxPIGrpPortCtl_LostFocus(object sender, RoutedEventArgs e)
        {
            // Checks the port again when focus leaves, without moving focus.
            CommFunction.EqtPortDet(tboxPIGrpPortCtl, tBuf.EqtGrpPort.ToString(), this.FindResource("panel_uporterrp") as string);
        }
        /// <summary>
        /// 电话分组初始目的终端按键相应寄存器
        /// </summary>
        /// <param name="name"></param>
        void GrpInitNewFunctionKeyParameter(String name)
        {
            CSystCfgPIGrp cfgnew = new CSystCfgPIGrp();
            cfgnew.GrpName = name;
            cfgnew.GrpEqtIdList = new ObservableCollection<CEqtIndex>();
            tBuf.phoneInterfce.GrpParam.Add(cfgnew);
        }
        /// <summary>
        /// 增加电话分组
        /// </summary>
        private void pmentAddPIGrpCtl_Click(object sender, RoutedEventArgs e)
        {
            // Adding stops here at 64 groups. The menu rule above disables Add at exactly 6.
            if (grpCfg.Count < 64)
            {
                // The default name is the resource text plus the next number. With two groups, the
                // new one ends in " 3".
                string newName = (this.TryFindResource("intercommic_default_grp_name") as string) + string.Format(" {0}", (grpCfg.Count + 1));
                TreeViewItem tvi = CommFunction.GetTreeView(newName, Properties.Settings.Default.strDefaultGrpPatch, PSubActiveEnum.TITLE_ITEMS, eDisplayImageSize.IMAGE_SIZE_16);
                tvPIGrpCtl.Items.Add(tvi);
                grpCfg.Add(tvi);
                GrpInitNewFunctionKeyParameter(newName);
                // Selecting the new item raises the tree's selection change, whose handler moves
                // curSelGrpIndex to it and shows its list.
                tvi.IsSelected = true;
                mdfFlag = true;     //修改标志
                GrpQtPopMenuUICtl();
                GrpEqtIdPopMenuUICtl();
                // When this is the first group, the destination list is bound here directly to
                // that group's list.
                if (tBuf.phoneInterfce.GrpParam.Count == 1)
                    ltviewPIGrpOutTICtl.ItemsSource = tBuf.phoneInterfce.GrpParam[curSelGrpIndex].GrpEqtIdList;
            }
        }
        /// <summary>
        /// 分组树型框按键处理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void tvPIGrpCtl_KeyDown(object sender, KeyEventArgs e)
        {
            // Delete on the tree removes the selected group. The event args are passed as null,
            // and the remove handler does not use them.
            if (e.Key == Key.Delete)
                pmentRemovSpecifyPIGrpCtl_Click(sender, null);
        }
        /// <summary>
        /// 移除指定电话分组功能
        /// </summary>
        private void pmentRemovSpecifyPIGrpCtl_Click(object sender, RoutedEventArgs e)
        {
            // Finds the selected group first. If no item is selected, the first one is selected.
            SearchCureSelGrpIndex();
            if (curSelGrpIndex != -1)
            {
                // The group is removed at the same index from GrpParam, grpCfg and the tree items,
                // so the three lists stay in step.
                tBuf.phoneInterfce.GrpParam[curSelGrpIndex].GrpEqtIdList.Clear();
                tBuf.phoneInterfce.GrpParam.RemoveAt(curSelGrpIndex);
                grpCfg.RemoveAt(curSelGrpIndex);
                tvPIGrpCtl.Items.RemoveAt(curSelGrpIndex);
                if (grpCfg.Count > 0)
                {
                    // After a removal, the last remaining group is selected. Example: with 3
                    // groups, removing index 0 leaves 2, and index 1 becomes current.
                    grpCfg[(grpCfg.Count - 1)].IsSelected = true;
                    curSelGrpIndex = grpCfg.Count - 1;
                    ltviewPIGrpOutTICtl.ItemsSource = tBuf.phoneInterfce.GrpParam[curSelGrpIndex].GrpEqtIdList;
                }
                // Removing a group always makes room, so Add is turned back on before the menu
                // rules run again.
                pmentAddPIGrpCtl.IsEnabled = true;
                GrpQtPopMenuUICtl();
                mdfFlag = true;     //修改标志
            }
        }
        /// <summary>
        /// 移除全部电话分组
        /// </summary>
        private void pmentRemovAllPIGrpCtl_Click(object sender, RoutedEventArgs e)
        {
            // Clears the tree, grpCfg, every destination list and GrpParam, then sets
            // curSelGrpIndex to -1. With zero groups, GrpQtPopMenuUICtl disables the destination
            // list.
            if (grpCfg.Count > 0)
            {
                grpCfg.Clear();
                tvPIGrpCtl.Items.Clear();
                for (int i = 0; i < tBuf.phoneInterfce.GrpParam.Count; i++)
                {
                    tBuf.phoneInterfce.GrpParam[i].GrpEqtIdList.Clear();
                }
                tBuf.phoneInterfce.GrpParam.Clear();
                curSelGrpIndex = -1;
                GrpQtPopMenuUICtl();
                mdfFlag = true;     //修改标志
            }
        }
        /// <summary>
        /// 增加分组目的终端
        /// </summary>
        private void pmenuPIGrpAddOutputTICtl_Click(object sender, RoutedEventArgs e)
        {
            // With no subscriber, nothing is added. The menu state is updated in either case.
            if (GetSystTerminalIdHandlerMsg != null)
            {
                CIntercomDestEqtPar mpar = new CIntercomDestEqtPar();
                // Asks for terminals with eqt_type 18 and no filtering. The chosen terminals come
                // back through GetSpecifyTerminalCallback.
                mpar.eqt_type = 18;
                mpar.enableFilter = false;
                GetSystTerminalIdHandlerMsg(mpar, e);
            }
            GrpEqtIdPopMenuUICtl();
        }
        /// <summary>
        /// 删除分组目的终端
        /// </summary>
        private void pmentPIGrpDelOutputTICtl_Click(object sender, RoutedEventArgs e)
        {
            // Removes the selected destination by its list position, then updates the menu state.
            if (ltviewPIGrpOutTICtl.SelectedIndex != -1)
            {
                tBuf.phoneInterfce.GrpParam[curSelGrpIndex].GrpEqtIdList.RemoveAt(ltviewPIGrpOutTICtl.SelectedIndex);
                GrpEqtIdPopMenuUICtl();
                mdfFlag = true;     //修改标志
            }
        }
        /// <summary>
        /// 清空分组目的终端
        /// </summary>
        private void pmentPIGrpEmptyICtl_Click(object sender, RoutedEventArgs e)
        {
            // Empties the current group's list only when it has entries, so an empty list does not
            // set mdfFlag.
            if (tBuf.phoneInterfce.GrpParam[curSelGrpIndex].GrpEqtIdList.Count > 0)
            {
                tBuf.phoneInterfce.GrpParam[curSelGrpIndex].GrpEqtIdList.Clear();
                GrpEqtIdPopMenuUICtl();
                mdfFlag = true;     //修改标志
            }
        }
        /// <summary>
        /// A double-click with nothing selected opens the add-destination flow. With a row
        /// selected, it deletes that row.
        /// </summary>
        private void ltviewPIGrpOutTICtl_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (ltviewPIGrpOutTICtl.SelectedIndex == -1)
            {
                pmenuPIGrpAddOutputTICtl_Click(sender, null);
            }
            else
            {
                tBuf.phoneInterfce.GrpParam[curSelGrpIndex].GrpEqtIdList.RemoveAt(ltviewPIGrpOutTICtl.SelectedIndex);
                GrpEqtIdPopMenuUICtl();
                mdfFlag = true;     //修改标志
            }
        }
        /// <summary>
        /// Delete removes the selected destination through the same path as the menu entry.
        /// </summary>
        private void ltviewPIGrpOutTICtl_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Delete)
            {
                pmentPIGrpDelOutputTICtl_Click(sender, null);
            }
        }
        /// <summary>
        /// Sets curSelGrpIndex to the first selected tree item. If none is selected, it selects
        /// item 0. If there are no groups, it sets -1.
        /// </summary>
        void SearchCureSelGrpIndex()
        {
            if (grpCfg.Count > 0)
            {
                for (byte i = 0; i < grpCfg.Count; i++)
                {
                    if (grpCfg[i].IsSelected)
                    {
                        curSelGrpIndex = i;
                        return;
                    }
                }
                grpCfg[0].IsSelected = true;
                curSelGrpIndex = 0;
            }
            else
            {
                curSelGrpIndex = -1;
            }
        }
        /// <summary>
        /// Called by the rename dialog with the new name. It rebuilds the tree header as an icon
        /// plus a label, shows at most 12 characters and stores the full name in GrpParam. Example:
        /// "Lobby Speakers East" is shown as "Lobby Speake". A name equal to the current one is not
        /// stored again.
        /// </summary>
        void GroupGetName(Object newName)
        {
            TreeViewItem tvi = tvPIGrpCtl.SelectedItem as TreeViewItem;
            tvi.Header = null;
            StackPanel sp = new StackPanel();
            sp.Orientation = Orientation.Horizontal;
            Image img = new Image();
            img.Height = 16;
            img.Source = new BitmapImage(new Uri(Properties.Settings.Default.strDefaultGrpPatch, UriKind.Relative));
            Label lab = new Label();
            string label = newName as string;
            if (label == tBuf.phoneInterfce.GrpParam[curSelGrpIndex].GrpName)
            {
                return;
            }
            if (label.Length <= 12)
            {
                lab.Content = label;
            }
            else
            {
                string subStr = label.Substring(0, 12);
                lab.Content = subStr;
            }
            sp.Children.Add(img);
            sp.Children.Add(lab);
            tvi.Header = sp;
            tBuf.phoneInterfce.GrpParam[curSelGrpIndex].GrpName = label;
        }
        /// <summary>
        /// Opens the rename dialog for the current group, seeded with its stored name. mdfFlag is
        /// set before the dialog opens, whatever name comes back.
        /// </summary>
        void GrpRenameProcess()
        {
            SearchCureSelGrpIndex();
            if (curSelGrpIndex == -1)
                return;
            mdfFlag = true;     //修改标志
            RenameObj renameObj = new RenameObj(tBuf.phoneInterfce.GrpParam[curSelGrpIndex].GrpName);
            renameObj.ReNameHandlerMsg += (para, ev) => { GroupGetName(para); };
            renameObj.ShowDialog();
            renameObj.ReNameHandlerMsg -= (para, ev) => { GroupGetName(para); };
        }
        /// <summary>
        /// 分组重命名
        /// </summary>
        private void pmentPIGrpRenameCtl_Click(object sender, RoutedEventArgs e)
        {
            GrpRenameProcess();
        }

        private void tvPIGrpCtl_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            GrpRenameProcess();
        }

        /// <summary>
        /// Follows the tree selection. The first selected item whose index differs from
        /// curSelGrpIndex becomes current, and its destination list is shown. Reselecting the
        /// current group does nothing.
        /// </summary>
        private void tvPIGrpCtl_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if(tBuf ==null)
            {
                return;
            }
            for (Int32 i = 0; i < grpCfg.Count; i++)
            {
                if (grpCfg[i].IsSelected && curSelGrpIndex != i)
                {
                    curSelGrpIndex = i;
                    ltviewPIGrpOutTICtl.IsEnabled = true;
                    ltviewPIGrpOutTICtl.ItemsSource = tBuf.phoneInterfce.GrpParam[curSelGrpIndex].GrpEqtIdList;
                    break;
                }
            }
        }
        #endregion

        /// <summary>
        /// Stores the selected index as the sampling value and sends command 8 when it changes. In
        /// the default unchecked context, an index of -1 becomes 255.
        /// </summary>
        private void cboxPstnSamplingCtl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if(tBuf!= null)
            {
                if(tBuf.phoneInterfce.Sampling != (Byte)cboxPstnSamplingCtl.SelectedIndex)
                {
                    tBuf.phoneInterfce.Sampling = (Byte)cboxPstnSamplingCtl.SelectedIndex;
                    CommFunction.SendEqtCfgCmd(tBuf, tBuf.EqtIpAdr, tBuf.EqtPort, 8);
                }
            }
        }

        /// <summary>
        /// The ring count follows the same rule: index stored as a byte, and command 8 sent only on
        /// change.
        /// </summary>
        private void cboxPstnZhenLingTimsCtl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (tBuf != null)
            {
                if (tBuf.phoneInterfce.BuzzTimes != (Byte)cboxPstnZhenLingTimsCtl.SelectedIndex)
                {
                    tBuf.phoneInterfce.BuzzTimes = (Byte)cboxPstnZhenLingTimsCtl.SelectedIndex;
                    CommFunction.SendEqtCfgCmd(tBuf, tBuf.EqtIpAdr, tBuf.EqtPort, 8);
                }
            }
        }

        /// <summary>
        /// Sends the group configuration only when something changed. mdfFlag is cleared first.
        /// Each group is sent twice with a 50 ms pause, on the calling thread. With 3 groups that
        /// is 6 sends and about 300 ms of sleeps. With no changes, an information message is shown
        /// instead.
        /// </summary>
        private void btnMicGrpAppCfg_Click(object sender, RoutedEventArgs e)
        {
            if (mdfFlag)
            {
                mdfFlag = false;
                Int32 MaxCount = 2;
                for (int i = 0; i < tBuf.phoneInterfce.GrpParam.Count; i++)
                {
                    for (int j = 0; j < MaxCount; j++)
                    {
                        CommFunction.SynPhoneInterfaceGroupCfgCmd(tBuf, i);
                        System.Threading.Thread.Sleep(50);
                    }
                }
            }
            else
            {
                MessageBox.Show(this.FindResource("cfg_eqt_net_attributes_pp") as string, this.TryFindResource("pangel_TIPS") as string, MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }
    }
}
