/*
 * Edits a name in a dialog prefilled with the current one: on OK the text is trimmed, an empty
 * result keeps the dialog open, and ReNameHandlerMsg fires with the new string as sender only if
 * it differs, before the dialog closes.
 */
using System;
using System.Windows;

namespace SelmeTro
{
    /// <summary>
    /// RenameObj.xaml 的交互逻辑
    /// 重命名对话框：确认后通过 ReNameHandlerMsg 事件返回新名称（事件的 sender 即新名称字符串）
    /// </summary>
    public partial class RenameObj : Window
    {
        /// <summary>
        /// 新名称确认事件，sender 为新名称（string）
        /// </summary>
        public event EventHandler ReNameHandlerMsg;

        /// <summary>
        /// 原名称
        /// </summary>
        private string oldName;

        public RenameObj(string name)
        {
            InitializeComponent();

            // Null becomes empty so the text box and the later comparison always have a string.
            oldName = (name == null) ? string.Empty : name;
            tboxNewNameCtl.Text = oldName;
            // Centres on the main window only when it is loaded and is not this dialog, since a
            // window cannot own itself.
            if ((Application.Current != null) && (Application.Current.MainWindow != null) && (Application.Current.MainWindow != this) && Application.Current.MainWindow.IsLoaded)
            {
                Owner = Application.Current.MainWindow;
                WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }
            Loaded += (s, e) =>
            {
                tboxNewNameCtl.SelectAll();
                tboxNewNameCtl.Focus();
            };
        }

        /// <summary>
        /// 确认：空名称不接受；名称未改变时直接关闭，不发事件
        /// </summary>
        private void btnOkCtl_Click(object sender, RoutedEventArgs e)
        {
            string newName = tboxNewNameCtl.Text.Trim();
            if (newName.Length == 0)
            {
                tboxNewNameCtl.SelectAll();
                tboxNewNameCtl.Focus();
                return;
            }

            // Ordinal comparison after Trim: ' Foo ' against 'Foo' closes silently, while 'foo'
            // against 'Foo' raises the event.
            if ((newName != oldName) && (ReNameHandlerMsg != null))
            {
                ReNameHandlerMsg(newName, EventArgs.Empty);
            }

            this.Close();
        }
    }
}
