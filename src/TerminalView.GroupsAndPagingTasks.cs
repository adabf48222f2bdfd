/*
 * Manages two panels of the terminal page: a tree of system terminal groups and a stack of network
 * play tasks. Group handlers first turn the tree selection into a group index and child index with
 * LookforSelGroupAndSubTerminal. They then change CommFunction.terminalGroup and its tree nodes
 * through the add and remove helpers, and renames are also written to XmlOperation. Drag and drop
 * uses two shared flags, treeStartupDropFlag and ownMoveFlag, set and cleared across the mouse,
 * drag-over and drop handlers. Each play task is a NetPlayer kept in both netTaskList and
 * spNetPlayList.Children at the same index. Create, delete, stop and start act on that pair, and
 * most of them first check the current user's LevelCreatePlayer.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using SelmeTro.Terminal;
using SelmeTro.Properties;

using System.Windows.Threading;
using System.Threading;
using System.Diagnostics;
using System.Net;
using System.Windows.Input;
using CSCore;
using System.IO.Compression;
using SelmeTro.WavToMp3;
using System.Net.Sockets;
using System.Windows.Media.Imaging;

namespace SelmeTro
{
    public partial class TerminalView : Page
    {
        #region 系统组管理
        /// <summary>
        /// Asks for confirmation, then removes every system group; with no groups it shows a notice
        /// instead.
        /// </summary>
        public void DelAllGroup()
        {
            if (CommFunction.terminalGroup.Count > 0)
            {
                if (MessageBox.Show(TryFindResource("panel_rmallprompt") as string, TryFindResource("pangel_TIPS") as string, MessageBoxButton.OKCancel, MessageBoxImage.Exclamation) == MessageBoxResult.OK)
                {
                    // The index is never advanced, so each pass removes the group now at position
                    // 0, and the loop ends only once the removals bring the count to zero.
                    for (int i = 0; i < CommFunction.terminalGroup.Count; )
                    {
                        RemoveSystemGrpNode(CommFunction.terminalGroup[i].GroupName);
                    }
                }
            }
            else
            {
               MessageBox.Show(TryFindResource("terminal_grp") as string, TryFindResource("pangel_TIPS") as string, MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
        }

        private void pmentRemovAllCtl_Click(object sender, RoutedEventArgs e)
        {
            DelAllGroup();
        }

        #region //获取选择了的组或者在组下的终端节点
        /// <summary>
        /// Finds the selected tree node by scanning groups in order; within each group the children
        /// are checked before the group node itself. On a child hit, subFlag is set, pPos is the
        /// group index and subPos the child index. On a group hit, pFlag is set and subPos is 0.
        /// Example: group A has 2 children and group B has 3, and B's second child is selected. A
        /// yields no hit and pPos becomes 1, then B's scan stops at subPos 1. With no hit, neither
        /// flag is set and pPos has been advanced once for every group.
        /// </summary>
        private void LookforSelGroupAndSubTerminal(ref CSelParentOrSubNode paramiter)
        {
            foreach (TermianlEqtInfo.CTerminalGroup item in CommFunction.terminalGroup)
            {
                // subPos restarts for each group, so after a child hit it counts only within that
                // group.
                paramiter.subPos = 0;
                foreach (TreeViewItem subItem in item.TreeNode.Items)
                {
                    if (subItem.IsSelected)
                    {
                        paramiter.subFlag = true;
                        break;
                    }
                    paramiter.subPos++;
                }
                if (paramiter.subFlag)
                {
                    break;
                }
                else
                {
                    if (item.TreeNode.IsSelected)
                    {
                        paramiter.pFlag = true;
                        paramiter.subPos = 0;
                        break;
                    }
                    // pPos is never reset here, so it starts from whatever value the caller passed
                    // in.
                    paramiter.pPos++;
                }
            }
        }
  

        #endregion

        /// <summary>
        /// Expands every group if any one of them is collapsed, and collapses them all only when
        /// all are already expanded.
        /// </summary>
        private void pmenuExtendCtl_Click(object sender, RoutedEventArgs e)
        {
            if (CommFunction.terminalGroup.Count == 0)
            {
                return;
            }
            int j = 0;
            bool tempFlag = true;
            foreach (TermianlEqtInfo.CTerminalGroup item in CommFunction.terminalGroup)
            {
                if (!item.TreeNode.IsExpanded)
                {
                    j++;
                }
            }
            // tempFlag stays true only when every group is expanded; the assignment below then
            // writes !tempFlag, so true collapses all and false expands all.
            if (j > 0)
            {
                tempFlag = false;
            }
            j = 0;
            foreach (TermianlEqtInfo.CTerminalGroup item in CommFunction.terminalGroup)
            {
                CommFunction.terminalGroup[j].TreeNode.IsExpanded = !tempFlag;
                j++;
            }
        }
  

        #region //添加系统终端组
        private void pmentAddGroupCtl_Click(object sender, RoutedEventArgs e)
        {
            CreateSystemGroup();
        }
        #endregion

        /// <summary>
        /// Adds the chosen terminals to group pos, skipping any whose EqtNum already matches a
        /// member's tID, then expands that group so the new children show.
        /// </summary>
        private void GetUserSelTerminal(ObservableCollection<CTerminalInfo> obj,int pos)
        {
            for (int i = 0; i < obj.Count;i++ )
            {
                bool flag = false;
                foreach(TermianlEqtInfo.CGrpEqtInfo item in CommFunction.terminalGroup[pos].GrpTerminalInfo)
                {
                    if (item.tID == obj[i].EqtNum)
                    {
                        flag = true; 
                        break;
                    }
                }
                if (!flag)
                {
                    TermianlEqtInfo.CGrpEqtInfo addEqtInfo = new TermianlEqtInfo.CGrpEqtInfo(obj[i].EqtNum, obj[i].EqtName, obj[i].EqtIpAdr, (int)obj[i].EqtPort, obj[i].EqtType,obj[i].EqtExType,obj[i].SelZone);
                    AddSystemTerminalGroupSubNode(addEqtInfo, pos);
                }
            }
            CommFunction.terminalGroup[pos].TreeNode.IsExpanded = true;
            if (CCommParameter.enableRecLogFlag)
            {
                // The count logged is the size of the whole selection, including terminals that
                // were skipped as already present.
                string tempStr = " [ " + CLogonInfo.curUsers[CLogonInfo.CurUserIndex].UserName + " ] [" + CommFunction.terminalGroup[pos].GroupName + " ]  + " + obj.Count.ToString() + " " + TryFindResource("log_add_group");
                CCommParameter.LogInstance.WriteLog(tempStr);
            }
        }
        //添加系统终端子节点
        private void pmentAddTerminalCtl_Click(object sender, RoutedEventArgs e)
        {
            // The target is resolved before the dialog opens; when a child is selected, the
            // terminals go into its parent group at selInfo.pPos.
            CSelParentOrSubNode selInfo = new CSelParentOrSubNode();

            LookforSelGroupAndSubTerminal(ref selInfo);
            if (selInfo.subFlag || selInfo.pFlag)
            {
                SystemTerminalList obj = new SystemTerminalList(terminalStList,false);
                obj.userSelectedTerminalInfoMsg += (evn, msg) =>
                {
                    // The dialog raises this event with the selected collection as the sender,
                    // which is cast back to the terminal list here.
                    GetUserSelTerminal(evn as ObservableCollection<CTerminalInfo>, selInfo.pPos);
                };

                obj.ShowDialog();

                obj.userSelectedTerminalInfoMsg -= (evn, msg) =>
                {
                    GetUserSelTerminal(evn as ObservableCollection<CTerminalInfo>, selInfo.pPos);
                };
            }
        }

        /// <summary>
        /// A selected group is removed as a whole; a selected child is removed by its tID from the
        /// group at pPos.
        /// </summary>
        private void pmentRemovTerminalCtl_Click(object sender, RoutedEventArgs e)
        {
            CSelParentOrSubNode tmp = new CSelParentOrSubNode();
            LookforSelGroupAndSubTerminal(ref tmp);
            if (tmp.pFlag)
            {
                RemoveSystemGrpNode(CommFunction.terminalGroup[tmp.pPos].GroupName);
            }
            else
            {
                if (tmp.subFlag)
                {
                    RemoveSystemGrpSubNode(CommFunction.terminalGroup[tmp.pPos].GrpTerminalInfo[tmp.subPos].tID,tmp.pPos);
                }
            }
        }


        #region //终端改名
        /// <summary>
        /// Opens a rename dialog preset with the selected child's terminal name or the selected
        /// group's name; the dialog's event then applies the new name through GetNewName.
        /// </summary>
        private void pmentRenameCtl_Click(object sender, RoutedEventArgs e)
        {
            CSelParentOrSubNode tmp = new CSelParentOrSubNode();
            LookforSelGroupAndSubTerminal(ref tmp);
            if (tmp.pFlag || tmp.subFlag)
            {
                string prvName = string.Empty;
                try
                {
                    // If the lookup throws, the exception is swallowed and the dialog opens with
                    // an empty name.
                    if (tmp.subFlag)
                    {
                        prvName = CommFunction.terminalGroup[tmp.pPos].GrpTerminalInfo[tmp.subPos].tName;
                    }
                    else
                    {
                        prvName = CommFunction.terminalGroup[tmp.pPos].GroupName;
                    }
                }
                catch
                {

                }
                RenameObj obj = new RenameObj(prvName);
                obj.ReNameHandlerMsg += (para, ev) =>
                    {
                        GetNewName(para, tmp);
                    };
                obj.ShowDialog();
                obj.ReNameHandlerMsg -= (para, ev) =>
                {
                    GetNewName(para, tmp);
                };
            }
            tmp = null;
        }

        /// <summary>
        /// Rebuilds the selected tree item's header as an icon followed by a label holding the new
        /// name. It then stores the name in the in-memory group or child and writes it to XML. This
        /// depends on the tree's SelectedItem still being the node that selInfo was built from.
        /// </summary>
        private void GetNewName(object newName, CSelParentOrSubNode selInfo)
        {
            TreeViewItem itemTree = tvSysGroupCtl.SelectedItem as TreeViewItem;
            itemTree.Header = null;
            StackPanel itemStack = new StackPanel();
            itemStack.Orientation = Orientation.Horizontal;
            Image itemImage = new Image();
            // The icon path comes from settings: the child-node image for a terminal, the
            // group-node image for a group.
            itemImage.Source = new System.Windows.Media.Imaging.BitmapImage(
                new Uri(selInfo.subFlag ? Settings.Default.grpSubNode : Settings.Default.grpNode,
                UriKind.Relative));
            Label itemTbox = new Label();
            string tempName = newName as string;
            itemTbox.Content = tempName;
            itemStack.Children.Add(itemImage);
            itemStack.Children.Add(itemTbox);
            itemTree.Header = itemStack;
            if (selInfo.subFlag)
            {
                CommFunction.terminalGroup[selInfo.pPos].GrpTerminalInfo[selInfo.subPos].tName = tempName;
            }
            else
            {
                CommFunction.terminalGroup[selInfo.pPos].GroupName = tempName;
            }
            // The selection info goes to XmlOperation so it can locate the same group or child in
            // the saved settings.
            XmlOperation.ModifyAttribute(selInfo, tempName, 0);
        }
        #endregion

        /// <summary>
        /// Adds dropped terminals to the group under the pointer; tvSysGroupCtl_DragOver has
        /// already selected that node, so the selection lookup finds the target.
        /// </summary>
        private void tvSysGroupCtl_Drop(object sender, DragEventArgs e)
        {
            // With no groups yet, the user may create one first; cancelling ends the drop.
            if (CommFunction.terminalGroup.Count == 0)
            {
                if (MessageBox.Show(TryFindResource("terminal_nonegroupp") as string, TryFindResource("pangel_TIPS") as string, MessageBoxButton.OKCancel, MessageBoxImage.Question) == MessageBoxResult.OK)
                {
                    CreateSystemGroup();
                }
                else
                {
                    return;
                }
            }
            // A drop is handled only while ownMoveFlag is set, and the flag is cleared at once so
            // one drag adds its terminals only once.
            if (!ownMoveFlag)
                return;
            ownMoveFlag = false;
            ObservableCollection<CTerminalInfo> terminalInfo
                    = (ObservableCollection<CTerminalInfo>)e.Data.GetData(typeof(ObservableCollection<CTerminalInfo>));
                if (terminalInfo == null)
                    return;
            CSelParentOrSubNode tmp = new CSelParentOrSubNode();
            LookforSelGroupAndSubTerminal(ref tmp);
            try
            {
                if (tmp.subFlag || tmp.pFlag)
                {
                    foreach (CTerminalInfo item in terminalInfo)
                    {
                        // Terminals of the four listed equipment types are never added to a group.
                        if (item.EqtType != EEquipType.ET_INTERCOM_SP && item.EqtType != EEquipType.ET_INTERCOM_ST
                            && item.EqtType != EEquipType.ET_SINGLESTATION_SRV && item.EqtType != EEquipType.ET_BASE_STATION
                            )
                        {
                            bool flag = false;
                            for (int j = 0; j < CommFunction.terminalGroup[tmp.pPos].GrpTerminalInfo.Count; j++)
                            {
                                // Duplicates are detected here by IP address, whereas the dialog
                                // path in GetUserSelTerminal compares terminal numbers.
                                if (object.Equals(item.EqtIpAdr, CommFunction.terminalGroup[tmp.pPos].GrpTerminalInfo[j].tIP))
                                {
                                    flag = true;
                                    break;
                                }
                            }
                            if (!flag)
                            {
                                TermianlEqtInfo.CGrpEqtInfo addEqtInfo 
                                    = new TermianlEqtInfo.CGrpEqtInfo(item.EqtNum, item.EqtName, item.EqtIpAdr, (int)item.EqtPort, item.EqtType, 
                                        item.EqtExType, item.SelZone);
                                AddSystemTerminalGroupSubNode(addEqtInfo, tmp.pPos);
                            }
                        }
                    }
                    if (CCommParameter.enableRecLogFlag)
                    {
                        // The log line records the full dropped count, including terminals that
                        // were filtered out or already in the group.
                        string tempStr = " [ " + CLogonInfo.curUsers[CLogonInfo.CurUserIndex].UserName + " ] " +
                            DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + 
                            " [ " + CommFunction.terminalGroup[tmp.pPos].GroupName + " ]  + " +
                            terminalInfo.Count.ToString() + " " + TryFindResource("log_add_group");
                        CCommParameter.LogInstance.WriteLog(tempStr);
                    }
                }
                else
                {
                    MessageBox.Show(TryFindResource("terminal_dropnoneposp") as string, TryFindResource("pangel_TIPS") as string,
                            MessageBoxButton.OK, MessageBoxImage.Question); 
                }
                // Clears the terminal list's selection after the drop so the dragged rows are no
                // longer highlighted.
                if (lstViewEqtInfoList.SelectedItems.Count > 0)
                {
                    lstViewEqtInfoList.SelectedItems.Clear();
                    lstViewEqtInfoList.SelectedIndex = -1;
                }
                tmp = null;
            }
            catch
            {
              
            } 
        }

        /// <summary>
        /// Arms a drag from the group tree; the mouse-move handler starts it while the left button
        /// is still held.
        /// </summary>
        private void tvSysGroupCtl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            treeStartupDropFlag = true;
        }

        private void tvSysGroupCtl_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Releasing the button or leaving the tree disarms both flags, so no drag starts and
            // no pending drop is accepted.
            treeStartupDropFlag = false;
            ownMoveFlag = false;
        }

        private void tvSysGroupCtl_MouseLeave(object sender, MouseEventArgs e)
        {
            treeStartupDropFlag = false;
            ownMoveFlag = false;
        }

        /// <summary>
        /// Starts at most one drag per button press, because treeStartupDropFlag is cleared at the
        /// end of this handler.
        /// </summary>
        private void tvSysGroupCtl_MouseMove(object sender, MouseEventArgs e)
        {
            if (treeStartupDropFlag && e.LeftButton == MouseButtonState.Pressed)
            {
                CSelParentOrSubNode tmp = new CSelParentOrSubNode();
                LookforSelGroupAndSubTerminal(ref tmp);
                if (tmp.pFlag || tmp.subFlag)
                {
                    // Reuses the shared buffer: a selected group contributes all of its members
                    // and a selected child contributes only itself.
                    selTerminalBuf.Clear();
                    if (tmp.pFlag)
                    {
                        foreach (TermianlEqtInfo.CGrpEqtInfo item in CommFunction.terminalGroup[tmp.pPos].GrpTerminalInfo)
                        {
                            // Group members are converted back into CTerminalInfo, with the port
                            // narrowed to ushort and 0 passed in the sixth argument.
                            CTerminalInfo temp = new CTerminalInfo(item.tName, item.tIP, item.tID, item.tType, item.ExtType, 0, (ushort)item.tPort, 
                                item.ZoneSelStatuse);
                            selTerminalBuf.Add(temp);
                        }
                        
                    }
                    else
                    {
                        if (tmp.subFlag)
                        {
                            CTerminalInfo temp =
                                new CTerminalInfo(
                                    CommFunction.terminalGroup[tmp.pPos].GrpTerminalInfo[tmp.subPos].tName,
                                    CommFunction.terminalGroup[tmp.pPos].GrpTerminalInfo[tmp.subPos].tIP,
                                    CommFunction.terminalGroup[tmp.pPos].GrpTerminalInfo[tmp.subPos].tID,
                                    CommFunction.terminalGroup[tmp.pPos].GrpTerminalInfo[tmp.subPos].tType,
                                    CommFunction.terminalGroup[tmp.pPos].GrpTerminalInfo[tmp.subPos].ExtType,
                                    0,
                                    (ushort)CommFunction.terminalGroup[tmp.pPos].GrpTerminalInfo[tmp.subPos].tPort,
                                    CommFunction.terminalGroup[tmp.pPos].GrpTerminalInfo[tmp.subPos].ZoneSelStatuse);
                            selTerminalBuf.Add(temp);
                        }
                    }
                    // Clearing ownMoveFlag before the drag makes tvSysGroupCtl_Drop ignore a drop
                    // back onto this tree unless the flag is set again while the drag runs.
                    ownMoveFlag = false;
                    // DoDragDrop blocks until the drag ends, so the flags below are reset only
                    // after the drop has been handled.
                    DragDrop.DoDragDrop(tvSysGroupCtl, selTerminalBuf, DragDropEffects.Copy);
                }
                tmp = null;
                treeStartupDropFlag = false;
            }
        }

        /// <summary>
        /// Selects the tree item under the pointer so the drop handler can find its target through
        /// the normal selection lookup.
        /// </summary>
        private void tvSysGroupCtl_DragOver(object sender, DragEventArgs e)
        {
            // Copy is refused only when the hit test finds nothing; over empty tree area with no
            // item, Copy is still allowed and the drop handler reports the missing target.
            e.Effects = DragDropEffects.None;
            Point pt = e.GetPosition(tvSysGroupCtl);
            HitTestResult hit = VisualTreeHelper.HitTest(tvSysGroupCtl, pt);
            if (hit == null)
                return;
            TreeViewItem tvI = Utils.FindVisualParent<TreeViewItem>(hit.VisualHit);
            if (tvI != null)
            {
                tvI.IsSelected = true;
            }
            e.Effects = DragDropEffects.Copy;
        }
        #endregion
        #region 音频播放计划任务管理


        //处理组地址
        private void MultcstAdrProcess(IPAddress grpIPAdr, int taskID, ref IPAddress ipadr)
        {
            // A null group address makes the task use the loopback address from settings;
            // otherwise the address is rebuilt by parsing its own text.
            string tempAdr = grpIPAdr != null ? grpIPAdr.ToString() : string.Empty;
            if (grpIPAdr == null)
            {
                ipadr = IPAddress.Parse(Settings.Default.strLoopAdr);
                return;
            }
            IPAddress.TryParse(tempAdr, out ipadr);
        }
        /// <summary>
        /// Derives the RTP port for a task. Example: base 5000, taskID 3, addflag true gives 5000 +
        /// (3&lt;&lt;2) = 5012. With serverGrpNumber 2 and UserRtpPortAdd 100 it becomes 5212.
        /// Tasks are spaced 4 ports apart by id. A stored port (addflag false) already holds both
        /// additions and is kept.
        /// </summary>
        private void MultcstPortProcess(int multcastPort, int taskID, ref int taskPort, bool addflag)
        {
            // The result is clamped to 1001 through 65535 before collisions are checked.
            taskPort = multcastPort + (addflag ? (taskID << 2) : 0);
            taskPort += addflag ? CCommParameter.serverGrpNumber * CCommParameter.UserRtpPortAdd : 0;
            if (taskPort < 1000)
            {
                taskPort = 1001;
            }
            if (taskPort > 65535)
            {
                taskPort = 65535;
            }
            // One pass in list order: each existing task whose port equals the current value moves
            // the value up by 4. Example: a value of 5012 with a task on 5012 becomes 5016.
            for (int i = 0; i < netTaskList.Count;i++ )
            {
                if (taskPort == netTaskList[i].comParam.attirbule.grpPort)
                {
                    taskPort += 4;
                }
            }
        }
        /// <summary>
        /// Creates a play task, wires its events, gives it a local address, multicast address and
        /// port, and shows it. The task is then saved as a new XML node and the task-count label is
        /// updated. Users whose LevelCreatePlayer is 0 are refused.
        /// </summary>
        public void CreateNetTask()
        {
            if (CLogonInfo.curUsers[CLogonInfo.CurUserIndex].LevelCreatePlayer == 0)
            {
                System.Windows.MessageBox.Show(TryFindResource("panel_userlowlevelp") as string, TryFindResource("panel_logdlgprompt") as string, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation);
                return;
            }
            // The id is the smallest one no task uses, so it stays unique after a delete.
            int id = 1;
            while (netTaskList.Any(x => x.comParam.attirbule.taskID == id)) { id++; }
            // With ids 1, 2 and 4 in use, the loop stops at 3, and the default task name becomes
            // the localized prefix followed by " 3".
            NetPlayer netPlayer = new NetPlayer(id, null);
            netPlayer.comParam.attirbule.taskName = (TryFindResource("netplayer_playtask") as string) + " " + id.ToString();
            netPlayer.CallParentOpenTerminalWindMsg += (msg, evn) =>
                { 
                    CallbackPlayTaskOpenTerminalWind(msg); 
                };
            netPlayer.SameEqtDetMsg += (msg, evn) =>
                {
                    SmaeEqtAddtoMulNetTaskDet(msg);
                };
            netPlayer.ReleaseTerminalSelMsg += (msg, evn) =>
                { 
                    CallbackPlayClrTerminalSel();
                };
            if (CCommParameter.netPar.netCard.adapterInformation.Count > 0)
            {
                netPlayer.comParam.localIpAdr = IPAddress.Parse(CCommParameter.netPar.netCard.adapterInformation[CCommParameter.netPar.chooseAdatpter].ip);
            }
            else
            {
                netPlayer.comParam.localIpAdr = IPAddress.Parse("0.0.0.0");
            }
            // NetTaskCtl_Loaded runs before the address and port are set, and the port is set
            // before the player joins netTaskList, so the collision check compares it only against
            // existing tasks.
            netPlayer.NetTaskCtl_Loaded();
            MultcstAdrProcess(CCommParameter.netPar.rtpIPAdr, id, ref netPlayer.comParam.attirbule.grpAdr);
            MultcstPortProcess(CCommParameter.netPar.rtpPort, id, ref netPlayer.comParam.attirbule.grpPort,true);
            netPlayer.RemoveSpeicyNetTaskMsg += (msg, evn) =>
                {
                    // The handler reads taskID from the captured player when it fires, so it
                    // deletes this player's task.
                    DelNetTask(netPlayer.comParam.attirbule.taskID);
                };
            // The panel child and the list entry are appended together; deletes rely on both
            // having the same index.
            spNetPlayList.Children.Add(netPlayer);
            netTaskList.Add(netPlayer);

            // The values are passed in this fixed order, so adding or reordering one changes what
            // AddNetPlayNode receives at each position.
            List<string> attName = new List<string>();
            attName.Add(netPlayer.comParam.attirbule.taskName);
            attName.Add(netPlayer.comParam.attirbule.tuneIndex.ToString());
            attName.Add(netPlayer.comParam.attirbule.playMode.ToString());
            attName.Add(netPlayer.comParam.attirbule.playVol.ToString());
            attName.Add(netPlayer.comParam.attirbule.audioPriorty.ToString());
            attName.Add(netPlayer.comParam.attirbule.grpAdr.ToString());
            attName.Add(netPlayer.comParam.attirbule.grpPort.ToString());
            attName.Add(netPlayer.comParam.attirbule.source.ToString());
            attName.Add(netPlayer.comParam.attirbule.sourceIndex.ToString());
            attName.Add(netPlayer.comParam.attirbule.fmt.samplePreSec.ToString());
            attName.Add(netPlayer.comParam.attirbule.fmt.bitSampleDeep.ToString());
            attName.Add(netPlayer.comParam.attirbule.fmt.sampleChannel.ToString());
            attName.Add(netPlayer.comParam.attirbule.fmt.samplePktLen.ToString());
            attName.Add(netPlayer.comParam.attirbule.isExpanded.ToString());
            // The recording flag is stored as 1 or 0 rather than as a bool's text.
            attName.Add((netPlayer.comParam.attirbule.fmt.enable_rec_flag ? 1 : 0).ToString());

            List<string> attContent = new List<string>();
            // An empty content list is passed along with the tune list.
            XmlOperation.AddNetPlayNode(id, attName, netPlayer.comParam.tuneList, attContent);

            if (CCommParameter.enableRecLogFlag)
            {
                CCommParameter.LogInstance.WriteLog("[ " +
                    CLogonInfo.curUsers[CLogonInfo.CurUserIndex].UserName + " ] " + 
                    (TryFindResource("panel_createplaytask") as string) + " [ " +
                    TryFindResource("panel_netplaylogname") + " = " +
                    netPlayer.comParam.attirbule.taskName + " ] ");
            }
            labTaskCtnCtl.Content = netTaskList.Count.ToString();
        }

        private void btnCreateNPlayCtl_Click(object sender, RoutedEventArgs e)
        {
            CreateNetTask();
        }

        /// <summary>
        /// Removes the task with the given taskID. It releases its function-key run flag, stops its
        /// play thread, then removes it from the list, the panel and the XML settings. The
        /// permission check runs only when there are tasks. A function key's player (fkPlayer) is
        /// found by reference and has no XML node, so no saved task with the same id is touched.
        /// </summary>
        public void DelNetTask(int taskid, NetPlayer fkPlayer = null)
        {
            if (netTaskList.Count > 0)
            {
                if (CLogonInfo.curUsers[CLogonInfo.CurUserIndex].LevelCreatePlayer == 0)
                {
                    System.Windows.MessageBox.Show(TryFindResource("panel_userlowlevelp") as string, TryFindResource("panel_logdlgprompt") as string, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation);
                    return;
                }
                for (int i = 0; i < netTaskList.Count; i++)
                {
                    // Without fkPlayer the match is by task id; with it the match is by reference,
                    // so only that exact player is removed.
                    if (fkPlayer == null ? taskid == netTaskList[i].comParam.attirbule.taskID : fkPlayer == netTaskList[i])
                    {
                        // A function-key launch is released first: the key's run flag is cleared,
                        // but only when the terminal's key list is not empty.
                        if (netTaskList[i].fkPlayParameter != null)
                        {
                            if (netTaskList[i].fkPlayParameter.fktmn.internetMic.fnKey.Count!=0)
                            {
                                // fkIndex is cast to int and used to index the key list.
                                netTaskList[i].fkPlayParameter.fktmn.internetMic.fnKey[(int)netTaskList[i].fkPlayParameter.fkIndex].CurFkRunFlag = false;
                            }
                            netTaskList[i].fkPlayParameter = null;
                        }
                        // Playback is aborted before the entry is removed from the list.
                        netTaskList[i].AbortPlayThread();
                        netTaskList[i].RemoveSpeicyNetTaskMsg -= (msg, evn) =>
                        {
                            DelNetTask(netTaskList[i].comParam.attirbule.taskID);
                        };
                        netTaskList[i].CallParentOpenTerminalWindMsg -= (msg, evn) =>
                        {
                            CallbackPlayTaskOpenTerminalWind(msg);
                        };
                        netTaskList[i].ReleaseTerminalSelMsg -= (msg, evn) =>
                        {
                            CallbackPlayClrTerminalSel();
                        };
                        netTaskList[i].FunctionKeyStopNetTaskMsg -= (msg, evn) =>
                        {
                            DelNetTask(netTaskList[i].comParam.attirbule.taskID);
                        };
                        // Removing at i from the list and then at i from the panel keeps the two
                        // in step, since both were appended together.
                        netTaskList.RemoveAt(i);


                        try
                        {
                            // The synchronous Send-priority Invoke runs the panel change on the UI
                            // thread even when the caller is on another thread; i is still valid
                            // because break follows the call.
                            this.Dispatcher.Invoke(DispatcherPriority.Send, (ThreadStart)delegate()
                            {
                                spNetPlayList.Children.RemoveAt(i);
                                labTaskCtnCtl.Content = netTaskList.Count.ToString();
                            });
                        }
                        catch (Exception ex)
                        {
                            CreateLogFiles createLogInstance = new CreateLogFiles();
                            createLogInstance.ErrorLog(AppDomain.CurrentDomain.BaseDirectory, ex.ToString() + " " + ex.StackTrace + "  " + ex.Source);
                        }
                        if (fkPlayer == null)
                        {
                            XmlOperation.DelNetPlayNode(taskid);
                        }
                        // Only the first match is removed.
                        break;
                    }
                }
            }
        }

  

        /// <summary>
        /// Aborts and removes every task from the list and the panel without a permission check and
        /// without deleting XML nodes, so saved tasks stay in settings.
        /// </summary>
        public void StopNetTask()
        {
            try
            {
                if (netTaskList.Count > 0)
                {
                    // i is never advanced; each pass removes element 0 from both the list and the
                    // panel until the list is empty.
                    for (int i = 0; i < netTaskList.Count; )
                    {
                        if (netTaskList[i].fkPlayParameter != null)
                        {
                            // As in DelNetTask, a terminal whose key list is empty has no flag to clear.
                            if (netTaskList[i].fkPlayParameter.fktmn.internetMic.fnKey.Count != 0)
                            {
                                netTaskList[i].fkPlayParameter.fktmn.internetMic.fnKey[(int)netTaskList[i].fkPlayParameter.fkIndex].CurFkRunFlag = false;
                            }
                            netTaskList[i].fkPlayParameter = null;
                        }
                        netTaskList[i].AbortPlayThread();
                        netTaskList[i].RemoveSpeicyNetTaskMsg -= (msg, evn) =>
                        {
                            DelNetTask(netTaskList[i].comParam.attirbule.taskID);
                        };
                        netTaskList[i].CallParentOpenTerminalWindMsg -= (msg, evn) =>
                        {
                            CallbackPlayTaskOpenTerminalWind(msg);
                        };
                        netTaskList[i].SameEqtDetMsg -= (msg, evn) =>
                        {
                            SmaeEqtAddtoMulNetTaskDet(msg);
                        };
                        netTaskList[i].ReleaseTerminalSelMsg -= (msg, evn) =>
                        {
                            CallbackPlayClrTerminalSel();
                        };
                        netTaskList.RemoveAt(i);
                        this.Dispatcher.Invoke(DispatcherPriority.Send, (ThreadStart)delegate()
                        {
                            spNetPlayList.Children.RemoveAt(i);
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                CreateLogFiles createLogInstance = new CreateLogFiles();
                createLogInstance.ErrorLog(AppDomain.CurrentDomain.BaseDirectory, ex.ToString() + " " + ex.StackTrace + "  " + ex.Source);
            }
        }
        /// <summary>
        /// Deletes every task after a permission check and a confirmation, or shows a notice when
        /// there are none.
        /// </summary>
        public void DelAllPlayTask()
        {
            if (netTaskList.Count > 0)
            {
                if (CLogonInfo.curUsers[CLogonInfo.CurUserIndex].LevelCreatePlayer == 0)
                {
                    System.Windows.MessageBox.Show(TryFindResource("panel_userlowlevelp") as string, TryFindResource("panel_logdlgprompt") as string, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation);
                    return;
                }
                if (System.Windows.MessageBox.Show(TryFindResource("netplayer_suredelalltask") as string, TryFindResource("pangel_TIPS") as string, System.Windows.MessageBoxButton.OKCancel, System.Windows.MessageBoxImage.Exclamation) == System.Windows.MessageBoxResult.OK)
                {
                    // Walks backward so each removal does not shift the tasks still to be visited;
                    // the name is logged before the delete, while the entry can still be read.
                    for (int i = netTaskList.Count - 1; i >= 0; i--)
                    {
                        if (CCommParameter.enableRecLogFlag)
                        {
                            CCommParameter.LogInstance.WriteLog("[ " +
                                CLogonInfo.curUsers[CLogonInfo.CurUserIndex].UserName + " ] " +
                                (TryFindResource("panel_rmplaytask") as string) + " [ " + TryFindResource("panel_netplaylogname") + " = " +
                                netTaskList[i].comParam.attirbule.taskName + " ]");
                        }
                        // Each call repeats DelNetTask's permission check, which already passed
                        // above, and also deletes the task's XML node.
                        DelNetTask(netTaskList[i].comParam.attirbule.taskID);
                    }
                }
                labTaskCtnCtl.Content = netTaskList.Count.ToString();
            }
            else
            {
                MessageBox.Show(TryFindResource("panel_delallplaytaskp") as string, TryFindResource("pangel_TIPS") as string,
                             MessageBoxButton.OK, MessageBoxImage.Exclamation); 
            }
        }

        private void btnRemoveAllTask_Click(object sender, RoutedEventArgs e)
        {
            DelAllPlayTask();
        }

        /// <summary>
        /// Maximizes every task panel unless all of them are already expanded, in which case it
        /// minimizes them all. Example: with 3 tasks and 2 expanded, all are maximized. With no
        /// tasks, j equals Count, so nothing runs.
        /// </summary>
        private void btnExConCtl_Click(object sender, RoutedEventArgs e)
        {
            bool tempFlag = true;
            int j = 0;
            foreach (NetPlayer item in netTaskList)
            {
                if (item.comParam.attirbule.isExpanded > 0)
                {
                    j++;
                }   
            }
            if (j == netTaskList.Count)
            {
                tempFlag = false;
            }
            foreach (NetPlayer item in netTaskList)
            {
                if (tempFlag)
                {
                    item.MaxCurWnd(false);
                }
                else
                {
                    item.MixCurWnd(false);
                }
            }
        }
        /// <summary>
        /// Stops all running tasks. One running task is stopped at once, two or more need
        /// confirmation, and when none are running a notice is shown.
        /// </summary>
        public void StopAllPlayTask()
        {
            bool isAllStop = true;
            int j = 0;
            if (netTaskList.Count > 0)
            {
                // The count stops at 2, since it only decides whether a confirmation is needed.
                for (int i = 0; i < netTaskList.Count; i++)
                {
                    if (netTaskList[i].rtpPRunningFlag)
                    {
                        isAllStop = false;
                        j++;
                        if (j > 1)
                        {
                            break;
                        }
                    }
                }
                if (!isAllStop)
                {
                    if (j==1 || System.Windows.MessageBox.Show(TryFindResource("netplayer_stopalltask") as string, TryFindResource("pangel_TIPS") as string, System.Windows.MessageBoxButton.OKCancel, System.Windows.MessageBoxImage.Exclamation) == System.Windows.MessageBoxResult.OK)
                    {
                        for (int i = (netTaskList.Count - 1); i >= 0;i--)
                        {
                            if (netTaskList[i].rtpPRunningFlag)
                            {
                                netTaskList[i].StopCurrentPlayingTask();
                            }
                        }
                    }
                    // The log line is written whenever a task was running, even if the user
                    // cancelled the confirmation.
                    if (CCommParameter.enableRecLogFlag)
                    {
                        CCommParameter.LogInstance.WriteLog("[ " +
                            CLogonInfo.curUsers[CLogonInfo.CurUserIndex].UserName + " ] " +
                            (TryFindResource("panel_onestopplaytask") as string));
                    }
                }
            }
            // This notice also appears when the task list is empty.
            if (isAllStop)
            {
                System.Windows.MessageBox.Show(TryFindResource("panel_stopallplaytaskp") as string, TryFindResource("pangel_TIPS") as string, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation);
            }
        }
        private void btnStopAllPlayCtl_Click(object sender, RoutedEventArgs e)
        {
            StopAllPlayTask();
        }

        /// <summary>
        /// Starts every task that is not running, using the same rule as StopAllPlayTask. One idle
        /// task starts without a prompt, two or more need confirmation, and a notice is shown when
        /// there is nothing to start.
        /// </summary>
        private void btnStartupAllPlayCtl_Click(object sender, RoutedEventArgs e)
        {
            bool isAllStartup = true;
            int j = 0;
            if (netTaskList.Count > 0)
            {
                for (int i = 0; i < netTaskList.Count; i++)
                {
                    if (!netTaskList[i].rtpPRunningFlag)
                    {
                        isAllStartup = false;
                        j++;
                        if (j > 1)
                        {
                            break;
                        }
                    }
                }
                if (!isAllStartup)
                {
                    if (j == 1 || System.Windows.MessageBox.Show(TryFindResource("netplayer_startupalltask") as string, TryFindResource("pangel_TIPS") as string, System.Windows.MessageBoxButton.OKCancel, System.Windows.MessageBoxImage.Exclamation) == System.Windows.MessageBoxResult.OK)
                    {
                        // Each idle task is started in reverse order by calling ServerPlayCtl.
                        for (int i = (netTaskList.Count - 1); i >= 0; i--)
                        {
                            if (!netTaskList[i].rtpPRunningFlag)
                            {
                                netTaskList[i].ServerPlayCtl();
                            }
                        }
                    }
                    if (CCommParameter.enableRecLogFlag)
                    {
                        CCommParameter.LogInstance.WriteLog("[ " +
                            CLogonInfo.curUsers[CLogonInfo.CurUserIndex].UserName + " ] " +
                            (TryFindResource("panel_onekeystartupplaytask") as string));
                    }
                }
            }
            if (isAllStartup)
            {
                System.Windows.MessageBox.Show(TryFindResource("panel_startupallplaytaskp") as string, TryFindResource("pangel_TIPS") as string, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation);
            }
        }
        #endregion
    }
}
