using System.Collections.ObjectModel;
using System.Windows.Controls;

namespace SelmeTro.TermianlEqtInfo
{
    /// <summary>
    /// 终端分组: 组名, 组内终端列表, 以及分组树上的节点
    /// </summary>
    public class CTerminalGroup
    {
        /// <summary>
        /// 分组名称 (the Name attribute of the group node in the user config XML)
        /// </summary>
        public string GroupName;

        /// <summary>
        /// 组内终端列表
        /// </summary>
        public ObservableCollection<CGrpEqtInfo> GrpTerminalInfo = new ObservableCollection<CGrpEqtInfo>();

        /// <summary>
        /// 分组在终端分组树中的节点
        /// </summary>
        public TreeViewItem TreeNode;
    }
}
