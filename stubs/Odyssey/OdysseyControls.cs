// Stand-in for the Odyssey.Controls library (ExplorerBar, OdcExpander), which no registry serves.
// It holds only what MainWindow.xaml, SysCfg/ServerCfg.xaml and MainWindow.xaml.cs use: a plain
// vertical bar of expanders, and an Expander with a HeaderBackground brush that starts open
// (IsExpanded defaults to true), as MainWindow.xaml and its Expanded handlers expect.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Odyssey.Controls
{
    public class ExplorerBar : ItemsControl
    {
    }

    public class OdcExpander : Expander
    {
        static OdcExpander()
        {
            IsExpandedProperty.OverrideMetadata(typeof(OdcExpander), new FrameworkPropertyMetadata(true));
        }

        public static readonly DependencyProperty HeaderBackgroundProperty =
            DependencyProperty.Register("HeaderBackground", typeof(Brush), typeof(OdcExpander), new PropertyMetadata(null));

        public Brush HeaderBackground
        {
            get { return (Brush)GetValue(HeaderBackgroundProperty); }
            set { SetValue(HeaderBackgroundProperty, value); }
        }
    }
}
