/*
 * Lets the user choose a factory reset mode and, for the per-terminal modes, a list of terminals.
 * It then builds one command packet and sends it twice through CCommParameter.gGrpFullDuplex to
 * CCommParameter.grpEP. InitWnd must run first: it binds the full terminal collection and a new,
 * empty selection collection to the two list views. Double-clicking the full list or pressing the
 * add button copies a terminal into the selection, double-clicking the selection removes one, and
 * the mode combo box decides which controls are enabled. The OK handler picks the command from the
 * mode, sends the packet, optionally logs the user and targets, and empties the selection.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Collections.ObjectModel;

namespace SelmeTro.ToFactory
{
    /// <summary>
    /// Factory.xaml 的交互逻辑
    /// </summary>
    public partial class Factory : Window
    {
        public Factory()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The full terminal collection passed in by InitWnd. It is indexed with the list view's
        /// SelectedIndex, so the view must list it in the same order.
        /// </summary>
        ObservableCollection<SelmeTro.CTerminalInfo> terminalList = null;
        /// <summary>
        /// Terminals chosen for a per-terminal reset. The order of this collection is the order of
        /// the ids in the packet.
        /// </summary>
        ObservableCollection<SelmeTro.CTerminalInfo> resetTerminalList = null;

        /// 初始化窗口
        public void InitWnd(ObservableCollection<SelmeTro.CTerminalInfo> tl)
        {
            this.terminalList = tl;
            this.ltviewRestEqtList.ItemsSource = this.terminalList;

            this.resetTerminalList = new ObservableCollection<SelmeTro.CTerminalInfo>();
            this.ltviewSelRestEqtList.ItemsSource = this.resetTerminalList;

            // The lists and OK start as the chosen mode sets them: the default mode 0 (all)
            // locks the lists and allows OK, the per-terminal modes need a selected terminal.
            cbResetType_DropDownClosed(null, null);
        }

        /// <summary>
        /// Index 0 resets all terminals, so no list is needed and OK is always allowed. Indexes 1
        /// and 2 need at least one chosen terminal before OK is enabled.
        /// </summary>
        private void cbResetType_DropDownClosed(object sender, EventArgs e)
        {
            if (this.cbResetType.SelectedIndex == 0)
            {
                this.ltviewRestEqtList.IsEnabled = false;
                this.ltviewSelRestEqtList.IsEnabled = false;
                this.BtnResetCtl.IsEnabled = true;
            }
            else
            {
                if (this.ltviewRestEqtList != null)
                    this.ltviewRestEqtList.IsEnabled = true;
                if (this.ltviewSelRestEqtList != null)
                    this.ltviewSelRestEqtList.IsEnabled = true;
                // Counts the items in the selection view, which is bound to resetTerminalList, so
                // OK stays disabled until a terminal has been picked.
                this.BtnResetCtl.IsEnabled = (this.ltviewSelRestEqtList.Items.Count > 0) ? true : false;
            }
        }

        /// 单个终端选择
        private void ltviewRestEqtList_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Nothing stops the same terminal being added again, so it can appear twice in the
            // selection and twice in the id list sent.
            if (this.ltviewRestEqtList.SelectedIndex != -1)
            {
                /// 从“终端恢复列表”复制到“指定恢复终端列表”
                this.resetTerminalList.Add(this.terminalList[this.ltviewRestEqtList.SelectedIndex]);
                this.BtnResetCtl.IsEnabled = (this.ltviewSelRestEqtList.Items.Count > 0) ? true : false;
            }
        }

        /// 从恢复列表中单个删除终端
        private void ltviewSelRestEqtList_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Removes by the selection view's index, which matches resetTerminalList because that
            // collection is the view's source. OK is disabled again when the last entry goes.
            if (this.ltviewSelRestEqtList.SelectedIndex != -1)
            {
                /// 从“指定恢复终端列表”删除指定终端
                this.resetTerminalList.RemoveAt(this.ltviewSelRestEqtList.SelectedIndex);
                this.BtnResetCtl.IsEnabled = (this.ltviewSelRestEqtList.Items.Count > 0) ? true : false;
            }
        }

        /// 按钮添加
        private void btnSelTerminal_Click(object sender, RoutedEventArgs e)
        {
            // Same add step as the double-click handler, for a user who selects a terminal and
            // presses the button.
            if (this.ltviewRestEqtList.SelectedIndex != -1)
            {
                /// 从“终端恢复列表”复制到“指定恢复终端列表”
                this.resetTerminalList.Add(this.terminalList[this.ltviewRestEqtList.SelectedIndex]);
                this.BtnResetCtl.IsEnabled = (this.ltviewSelRestEqtList.Items.Count > 0) ? true : false;
            }
        }

        /// 生成终端编号列表
        private UInt16[] GetRestTerminalIdList()
        {
            // The length matches the selection, so an empty selection gives an empty array.
            UInt16[] restEqtIdList = new ushort[this.resetTerminalList.Count];

            for (int ij = 0; ij < this.resetTerminalList.Count; ij++)
            {
                // The cast keeps only the low 16 bits of EqtNum; for example, a value of 65537
                // becomes 1.
                restEqtIdList[ij] = (UInt16)this.resetTerminalList[ij].EqtNum;
            }
            return restEqtIdList;
        }

        /// <summary>
        /// The first 11 bytes are two fixed header bytes, two user/group bytes, two zero target
        /// bytes, four fixed tag bytes and one command byte. The two list commands then add a
        /// 16-bit id count and one 16-bit id per terminal, each low byte first. Any other command
        /// returns without sending.
        /// </summary>
        private void PacketAndSendEqtResetCmd(SelmeTro.eServerCmd cmd, UInt16[] eqt_num_array)
        {
            int cur_index = 0;
            int packet_len = 0;
            byte[] resetPacket = null;

            /// 计算大小
            if (cmd == eServerCmd.GRP_STREAM_STT)
            {
                packet_len = 11;
            }
            else if ((cmd == eServerCmd.GRP_STREAM_TTS) || (cmd == eServerCmd.GRP_PA_PKT_FLAG1))
            {
                // The 11 fixed bytes, plus two count bytes, plus two bytes per id; three terminals
                // give 13 + 6 = 19 bytes.
                packet_len = 13 + (eqt_num_array.Count() << 1);
            }
            else
            {
                return;
            }

            resetPacket = new byte[packet_len];
            /// 头
            resetPacket[cur_index++] = 0x5A;
            resetPacket[cur_index++] = 0xA5;
            /// 用户/组
            resetPacket[cur_index++] = 0;
            resetPacket[cur_index++] = CCommParameter.serverGrpNumber;
            /// 目标EQT
            resetPacket[cur_index++] = 0;
            resetPacket[cur_index++] = 0;
            /// 标签STT
            resetPacket[cur_index++] = 3;
            resetPacket[cur_index++] = 4;
            resetPacket[cur_index++] = 5;
            resetPacket[cur_index++] = 5;
            /// 数据类型
            resetPacket[cur_index++] = (byte)cmd;/// 数据类型
            if (cmd != SelmeTro.eServerCmd.GRP_STREAM_STT)
            {
                // The count is written low byte first, so only its low 16 bits are kept.
                resetPacket[cur_index++] = (byte)(eqt_num_array.Count());
                resetPacket[cur_index++] = (byte)(eqt_num_array.Count() >> 8);
                // cur_index is not advanced inside the loop. Id i goes at offsets cur_index + 2i
                // and cur_index + 2i + 1, and since cur_index is 13 here, the first id fills bytes
                // 13 and 14.
                for (int i = 0; i < eqt_num_array.Count(); i++)
                {
                    resetPacket[cur_index + (i << 1)] = (byte)(eqt_num_array[i]);
                    resetPacket[cur_index + (i << 1) + 1] = (byte)(eqt_num_array[i] >> 8);
                }
            }

            try
            {
                // The same packet is sent twice in a row. Any exception from Send is caught and
                // dropped, so a failed send shows nothing to the user.
                int num_packet_send = 2;

                /// 发送恢复请求2次
                while (num_packet_send-- > 0)
                {
                    CCommParameter.gGrpFullDuplex.Send(resetPacket, resetPacket.Length, CCommParameter.grpEP);
                }
            }
            catch
            {

            }
        }

        /// 确定按钮
        private void BtnResetCtl_Click(object sender, RoutedEventArgs e)
        {
            string userMessage = null;

            // Stays ERROR_SEL_CMD only on the paths that return early; every path that reaches the
            // send sets a real command.
            SelmeTro.eServerCmd cmd = SelmeTro.eServerCmd.ERROR_SEL_CMD;

            if (cbResetType.SelectedIndex == 0)/// for 所有终端恢复 
            {
                cmd = SelmeTro.eServerCmd.GRP_STREAM_STT;
                // Mode 0 needs no selected terminals. The id list is still built below, but the
                // STT packet does not include it.
                userMessage = "[ " + SelmeTro.CLogonInfo.curUsers[SelmeTro.CLogonInfo.CurUserIndex].UserName + " ] " + (TryFindResource("factory_mode_all") as string).ToLower() + ".";
            }
            else if (this.resetTerminalList.Count > 0)
            {
                // Modes 1 and 2 are reached only when at least one terminal is selected. Otherwise
                // the handler returns without sending, logging or clearing.
                if (cbResetType.SelectedIndex == 1) /// for 多个终端恢复 
                {
                    cmd = SelmeTro.eServerCmd.GRP_STREAM_TTS;
                    userMessage = "[ " + SelmeTro.CLogonInfo.curUsers[SelmeTro.CLogonInfo.CurUserIndex].UserName + " ] " + (TryFindResource("factory_mode_sp_eqt") as string).ToLower() + " { ";
                }
                else if (cbResetType.SelectedIndex == 2) /// for 多个终端恢复 + IP
                {
                    cmd = SelmeTro.eServerCmd.GRP_PA_PKT_FLAG1;
                    userMessage = "[ " + SelmeTro.CLogonInfo.curUsers[SelmeTro.CLogonInfo.CurUserIndex].UserName + " ] " + (TryFindResource("factory_mode_sp_eqt_ip") as string).ToLower() + " { ";
                }
                else
                {
                    return;
                }
                // The terminal names go into the log line in selection order, between the braces.
                for (int i = 0; i < resetTerminalList.Count; i++)
                {
                    userMessage += resetTerminalList[i].EqtName;
                }
                userMessage += " }.";
            }
            else
            {
                return;
            }

            /// send to net
            if (cmd != SelmeTro.eServerCmd.ERROR_SEL_CMD)
            {
                PacketAndSendEqtResetCmd(cmd, this.GetRestTerminalIdList());

                // The log entry is written only after the send step, and only when logging is
                // enabled.
                if (CCommParameter.enableRecLogFlag)
                    CCommParameter.LogInstance.WriteLog(userMessage);
            }
            // Clearing runs after each command is sent, in every mode, so the next per-terminal
            // reset starts from an empty selection.
            this.resetTerminalList.Clear();
        }
    }
}
