/*
 * Shows a window whose text box starts with the given firmware ID fully selected and focused, so
 * typing replaces it.
 */
using System.Windows;
using System.Windows.Controls;

namespace SelmeTro.Other
{
    /// <summary>
    /// EqtFirmwareIDWd.xaml 的交互逻辑
    /// </summary>
    public partial class EqtFirmwareIDWd : Window
    {
        public EqtFirmwareIDWd(string fid)
		{
			this.InitializeComponent();
            tboxEqtFirmId.Text = fid;
            tboxEqtFirmId.SelectAll();
            tboxEqtFirmId.Focus();
		}
    }
}
