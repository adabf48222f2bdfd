/*
 * Lets the user add test terminals by hand: an entry of a fixed list (device type plus extended
 * type) and a count are chosen, and Add calls the terminal view's ManualToolAddTermianl once per
 * requested terminal. InitWndUI must run first; until then Add does nothing. It binds the window's
 * list to the shared terminal collection and subscribes to its changes, so the total label follows
 * the count whoever changes it. The subscription is dropped when InitWndUI swaps collections and
 * when the window closes, so the collection keeps no handler pointing at a closed window.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Input;

namespace SelmeTro
{
    /// <summary>
    /// AddTestTerminalWnd.xaml 的交互逻辑
    /// 手动添加终端：选择设备类型（及扩展类型）和数量，逐个调用 TerminalView.ManualToolAddTermianl，
    /// 编号、名称、MAC、IP、端口由 TerminalView 根据终端列表的位置生成。
    /// </summary>
    public partial class AddTestTerminalWnd : Window
    {
        /// <summary>
        /// 类型选择条目：设备类型 + 扩展类型
        /// </summary>
        public class CAddTerminalType
        {
            public string TypeName { get; set; }
            public eSysEqtType EqtType { get; set; }
            public eSysEqtType ExType { get; set; }

            public CAddTerminalType(string name, eSysEqtType type, eSysEqtType exType)
            {
                TypeName = name;
                EqtType = type;
                ExType = exType;
            }
        }

        /// <summary>
        /// 一次最多添加的终端数量
        /// </summary>
        private const int maxAddCtn = 255;

        /// <summary>
        /// Shared with the caller and the view; this window only reads it and listens to it. It
        /// stays null until InitWndUI.
        /// </summary>
        private ObservableCollection<CTerminalInfo> terminalStList;
        /// <summary>
        /// Null until InitWndUI; while it or the list is null, Add returns at once.
        /// </summary>
        private TerminalView terminalView;
        /// <summary>
        /// Order matters: index 0 becomes the default selection, so "Intercom mic" is preselected.
        /// </summary>
        private List<CAddTerminalType> typeList = new List<CAddTerminalType>();

        public AddTestTerminalWnd()
        {
            InitializeComponent();

            // ManualToolAddTermianl 能识别的类型；12 与 17 的扩展类型决定名称
            typeList.Add(new CAddTerminalType("Intercom mic", eSysEqtType.TYPE_INTERCOM_MIC, eSysEqtType.EX_TYPE_MAIN_TYPE));
            typeList.Add(new CAddTerminalType("Remote paging mic", eSysEqtType.TYPE_MICROPHONE, eSysEqtType.EX_TYPE_MAIN_TYPE));
            typeList.Add(new CAddTerminalType("Terminal amplifier", eSysEqtType.TYPE_TERMINAL_AMP, eSysEqtType.EX_TYPE_MAIN_TYPE));
            typeList.Add(new CAddTerminalType("Integrated speaker", eSysEqtType.TYPE_SMALLPOX_SPEAKER, eSysEqtType.EX_TYPE_MAIN_TYPE));
            // The same device type appears several times with different extended values, here
            // taken from the TYPE_SYSTEM_SERVER01..03 members, so each pair is its own entry.
            typeList.Add(new CAddTerminalType("Integrated speaker - wall", eSysEqtType.TYPE_SMALLPOX_SPEAKER, eSysEqtType.TYPE_SYSTEM_SERVER01));
            typeList.Add(new CAddTerminalType("Integrated speaker - horn", eSysEqtType.TYPE_SMALLPOX_SPEAKER, eSysEqtType.TYPE_SYSTEM_SERVER02));
            typeList.Add(new CAddTerminalType("Integrated speaker - column", eSysEqtType.TYPE_SMALLPOX_SPEAKER, eSysEqtType.TYPE_SYSTEM_SERVER03));
            typeList.Add(new CAddTerminalType("Wall hanging", eSysEqtType.TYPE_WALL_HANGING_SPEAKER, eSysEqtType.EX_TYPE_MAIN_TYPE));
            typeList.Add(new CAddTerminalType("Intercom panel", eSysEqtType.TYPE_INTERCOM_PANEL, eSysEqtType.EX_TYPE_MAIN_TYPE));
            typeList.Add(new CAddTerminalType("Fire interface", eSysEqtType.TYPE_FIRE_INTERFACE, eSysEqtType.EX_TYPE_MAIN_TYPE));
            typeList.Add(new CAddTerminalType("Audio encoder", eSysEqtType.TYPE_AUDIO_ENCODE, eSysEqtType.EX_TYPE_MAIN_TYPE));
            typeList.Add(new CAddTerminalType("Audio decoder", eSysEqtType.TYPE_AUDIO_DECODER, eSysEqtType.EX_TYPE_MAIN_TYPE));
            typeList.Add(new CAddTerminalType("Audio decoder - 16 zones", eSysEqtType.TYPE_AUDIO_DECODER, eSysEqtType.TYPE_SYSTEM_SERVER01));
            typeList.Add(new CAddTerminalType("Audio decoder - single zone", eSysEqtType.TYPE_AUDIO_DECODER, eSysEqtType.TYPE_SYSTEM_SERVER02));
            typeList.Add(new CAddTerminalType("Audio decoder - full channel", eSysEqtType.TYPE_AUDIO_DECODER, eSysEqtType.TYPE_SYSTEM_SERVER03));
            typeList.Add(new CAddTerminalType("Phone interface", eSysEqtType.TYPE_PHONE_INTERFACE, eSysEqtType.EX_TYPE_MAIN_TYPE));
            typeList.Add(new CAddTerminalType("Power sequencer", eSysEqtType.TYPE_POWER_SEQUENTIAL, eSysEqtType.EX_TYPE_MAIN_TYPE));

            cbTerminalTypeCtl.ItemsSource = typeList;
            // Selecting an entry up front means the Add handler only sees a null selection if the
            // user clears it.
            cbTerminalTypeCtl.SelectedIndex = 0;

            // Same ownership rule as the About window: WPF rejects an owner that is this window or
            // one that was never shown.
            if ((Application.Current != null) && (Application.Current.MainWindow != null) && (Application.Current.MainWindow != this) && Application.Current.MainWindow.IsLoaded)
            {
                Owner = Application.Current.MainWindow;
                WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }

            // The shared collection can outlive this window, and its event would otherwise keep
            // the closed window referenced and keep updating its label.
            Closed += (s, e) =>
            {
                if (terminalStList != null)
                {
                    terminalStList.CollectionChanged -= TerminalStList_CollectionChanged;
                }
            };
        }

        /// <summary>
        /// 初始化窗口：系统终端列表及其所在的终端页面
        /// </summary>
        /// <param name="tmn">系统终端列表</param>
        /// <param name="view">终端页面，用于添加终端</param>
        public void InitWndUI(ObservableCollection<CTerminalInfo> tmn, TerminalView view)
        {
            // Unhooking first means a second InitWndUI call neither leaves a handler on the old
            // collection nor subscribes twice to the same one.
            if (terminalStList != null)
            {
                terminalStList.CollectionChanged -= TerminalStList_CollectionChanged;
            }
            terminalStList = tmn;
            terminalView = view;
            lstViewTerminalList.ItemsSource = terminalStList;
            if (terminalStList != null)
            {
                terminalStList.CollectionChanged += TerminalStList_CollectionChanged;
            }
            // Shows the current count at once instead of waiting for the first change; a null list
            // shows "0".
            UpdateTotal();
        }

        private void TerminalStList_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Every kind of change, including removal and reset, refreshes the total because only
            // Count is read.
            UpdateTotal();
        }

        private void UpdateTotal()
        {
            labTerminalTotalCtl.Content = (terminalStList == null) ? "0" : terminalStList.Count.ToString();
        }

        /// <summary>
        /// Rejects the whole typed chunk if any character is not a digit; text that reaches the box
        /// some other way is still parsed and range-checked in the Add handler.
        /// </summary>
        private void tboxAddCountCtl_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // 只允许输入数字
            foreach (char c in e.Text)
            {
                if (!char.IsDigit(c))
                {
                    e.Handled = true;
                    return;
                }
            }
        }

        private void btnAddCtl_Click(object sender, RoutedEventArgs e)
        {
            CAddTerminalType sel = cbTerminalTypeCtl.SelectedItem as CAddTerminalType;
            // Without a selection, a view or a list there is nothing to add to, so the click is
            // ignored silently.
            if ((sel == null) || (terminalView == null) || (terminalStList == null))
            {
                return;
            }

            int ctn;
            // Example: "12" adds twelve, while "", "abc", "0" and "300" fail and show the warning;
            // surrounding spaces are trimmed first.
            if (!int.TryParse(tboxAddCountCtl.Text.Trim(), out ctn) || ctn < 1 || ctn > maxAddCtn)
            {
                // The caption comes from the pangel_TIPS resource; if that key is missing it is
                // null and the box has no caption.
                MessageBox.Show("Count: 1 - " + maxAddCtn.ToString(), this.TryFindResource("pangel_TIPS") as string, MessageBoxButton.OK, MessageBoxImage.Warning);
                tboxAddCountCtl.SelectAll();
                tboxAddCountCtl.Focus();
                return;
            }

            // The finally block restores the normal cursor even if the view throws partway through
            // the loop.
            Mouse.OverrideCursor = Cursors.Wait;
            try
            {
                for (int i = 0; i < ctn; i++)
                {
                    // The view reports nothing back, so the count before and after each call is
                    // the only sign that it added a terminal.
                    int before = terminalStList.Count;
                    terminalView.ManualToolAddTermianl(sel.EqtType, sel.ExType);
                    // 类型未被识别时不会添加，无需继续
                    if (terminalStList.Count == before)
                    {
                        break;
                    }
                }
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }

            // Runs even when the loop stopped early or added nothing, as long as the list has
            // entries.
            if (terminalStList.Count > 0)
            {
                lstViewTerminalList.ScrollIntoView(terminalStList[terminalStList.Count - 1]);
            }
        }

        private void btnCloseCtl_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
