/*
 * A page that shows either a user management view or an operation log view in the single frame
 * userInfoFram, and passes menu commands on to the view that handles them. InitUIContent must run
 * first: it creates both views, and the later methods call into them without null checks. SetCurUI
 * and DetCurUI both treat index 0 as the user view and any other index as the log view.
 */
using System.Windows;
using System.Windows.Controls;
using System.Collections.ObjectModel;

using System.Management;

using SelmeTro.Other;
using SelmeTro.login;

namespace SelmeTro
{
    /// <summary>
    /// OtherView.xaml 的交互逻辑
    /// </summary>
    public partial class OtherView : System.Windows.Controls.Page
    {
        UerManagement uerManager;
        public OperationLog logOp;
        public OtherView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 初始化UI控件
        /// </summary>
        public void InitUIContent(ObservableCollection<CUserInfo> uinfo, ObservableCollection<CTerminalInfo> tSL)
        {
            //初始化用户管理默认界面
            if (uerManager == null)
                uerManager = new UerManagement(uinfo, tSL);
            // Each view is built only on the first call; later calls keep it, so collections
            // passed in those calls are not used.
            if (logOp == null)
                logOp = new OperationLog();
        }
        /// <summary>
        /// 切换当前显示页面
        /// </summary>
        public void SetCurUI(int uiIndex)
        {
            if (uiIndex == 0)
            {
                // Content is only reassigned when it differs, so choosing the view already shown
                // changes nothing.
                if (userInfoFram.Content != uerManager)
                    userInfoFram.Content = uerManager;
            }
            else
            {
                if (userInfoFram.Content != logOp)
                    userInfoFram.Content = logOp;
            }

        }
        /// <summary>
        /// 刷新日志数据
        /// </summary>
        public void RefreshLog()
        {
            logOp.LoadingLogsFiles();
            logOp.InitUICtl();
        }

        /// <summary>
        /// 删除选定的日记
        /// </summary>
        public void DelSpecifyLogFlies()
        {
            logOp.DelSelectionLog();
        }
        /// <summary>
        /// 清空日记
        /// </summary>
        public void EmptyLogFiles()
        {
            logOp.LogEmpt();
        }
        /// <summary>
        /// 导出日记
        /// </summary>
        public void ExportLog()
        {
            logOp.ExportLogRecord();
        }

        public void EditCurSelUser()
        {
            uerManager.EditSelUser();
        }
        public void AddorSubbUser(bool addOrSubb)
        {
            uerManager.AddOrSubbUser(addOrSubb);
        }
        /// <summary>
        /// 校验是否能够推出页面
        /// </summary>
        public bool DetCurUI(int uiIndex)
        {
            // Returns true when the frame is not already showing the view for uiIndex. For
            // example, index 1 while the log view is shown gives false.
            if (uiIndex == 0)
            {
                if (userInfoFram.Content != uerManager)
                    return true;
            }
            else
            {
                if (userInfoFram.Content != logOp)
                    return true;
            }
            return false;
        }

    }


}
