using System;
using System.Reflection;
using System.Windows;

namespace SelmeTro.AboutWnd
{
    /// <summary>
    /// AboutWindos.xaml 的交互逻辑
    /// 关于窗口：程序名称、版本号取自程序集
    /// </summary>
    public partial class AboutWindos : Window
    {
        public AboutWindos()
        {
            InitializeComponent();

            // GetExecutingAssembly returns the assembly that contains this code, so the values
            // shown come from the assembly holding AboutWindos, which need not be the entry
            // assembly.
            Assembly asm = Assembly.GetExecutingAssembly();
            AssemblyName asmName = asm.GetName();

            // 程序名称：优先使用 AssemblyProduct，其次 AssemblyTitle，最后程序集名称
            string product = null;
            // An attribute whose Product is empty counts as missing, so an empty product string
            // still falls through to the title and then to the assembly name.
            AssemblyProductAttribute prdAttr = Attribute.GetCustomAttribute(asm, typeof(AssemblyProductAttribute)) as AssemblyProductAttribute;
            if (prdAttr != null && !string.IsNullOrEmpty(prdAttr.Product))
            {
                product = prdAttr.Product;
            }
            else
            {
                AssemblyTitleAttribute titleAttr = Attribute.GetCustomAttribute(asm, typeof(AssemblyTitleAttribute)) as AssemblyTitleAttribute;
                product = (titleAttr != null && !string.IsNullOrEmpty(titleAttr.Title)) ? titleAttr.Title : asmName.Name;
            }
            tbProductNameCtl.Text = product;

            // 版本号：程序集版本，有信息版本时附加显示
            string version = (asmName.Version != null) ? asmName.Version.ToString() : string.Empty;
            AssemblyInformationalVersionAttribute infoAttr = Attribute.GetCustomAttribute(asm, typeof(AssemblyInformationalVersionAttribute)) as AssemblyInformationalVersionAttribute;
            if (infoAttr != null && !string.IsNullOrEmpty(infoAttr.InformationalVersion) && infoAttr.InformationalVersion != version)
            {
                version += " (" + infoAttr.InformationalVersion + ")";
            }
            tbVersionCtl.Text = version;

            AssemblyCopyrightAttribute cpAttr = Attribute.GetCustomAttribute(asm, typeof(AssemblyCopyrightAttribute)) as AssemblyCopyrightAttribute;
            tbCopyrightCtl.Text = (cpAttr != null) ? cpAttr.Copyright : string.Empty;

            // Uses the name chosen above, so with no product or title attributes the title reads
            // "About " followed by the assembly name.
            this.Title = "About " + product;

            // WPF refuses an Owner that is this window itself or a window that has never been
            // shown, so ownership is only set when all four checks pass; otherwise the default
            // startup location is kept.
            if ((Application.Current != null) && (Application.Current.MainWindow != null) && (Application.Current.MainWindow != this) && Application.Current.MainWindow.IsLoaded)
            {
                Owner = Application.Current.MainWindow;
                WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }
        }

        private void btnOkCtl_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
