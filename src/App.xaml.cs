using System.Windows;

namespace SelmeTro
{
    /// <summary>
    /// 程序入口：StartupUri 为 MainWindow.xaml，公共样式与默认语言字典在 App.xaml 中
    /// </summary>
    public partial class App : Application
    {
    }
}
