using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace SelmeTro.SystemStartupInterface
{
	/// <summary>
	/// Interaction logic for FilesLoadingPBar.xaml
	/// 程序启动等待界面。The window is created on its own STA thread, which then runs
	/// Dispatcher.Run (MainWindow.ShowProgressBar); the other threads call ShowLoadingInfo and
	/// ExitSysStartupProcessBar, which post the work to that thread's dispatcher.
	/// </summary> 
	public partial class SysStratupInterface : Window
	{ 
        public SysStratupInterface()
            : this(null)
        {
        }

        /// <summary>
        /// The text is shown as given; null leaves the label empty.
        /// </summary>
        public SysStratupInterface(String dispText)
		{
			// Required to initialize variables
			this.InitializeComponent();
            // Must follow InitializeComponent, which assigns the named label; before it the field
            // is null.
            this.lableUserPromptInfoCtl.Content = dispText;
		}

        /// <summary>
        /// 显示加载信息（可在任何线程调用）
        /// </summary>
        public void ShowLoadingInfo(string info)
        {
            if (this.Dispatcher.CheckAccess())
            {
                this.lableUserPromptInfoCtl.Content = info;
            }
            else if (!this.Dispatcher.HasShutdownStarted)
            {
                this.Dispatcher.BeginInvoke(DispatcherPriority.Send, new Action(() =>
                {
                    this.lableUserPromptInfoCtl.Content = info;
                }));
            }
        }

        /// <summary>
        /// 关闭启动界面并结束其线程的Dispatcher（Dispatcher.Run返回，线程结束）
        /// </summary>
        public void ExitSysStartupProcessBar()
        {
            Action exit = () =>
            {
                try
                {
                    this.Close();
                }
                finally
                {
                    this.Dispatcher.InvokeShutdown();
                }
            };

            if (this.Dispatcher.CheckAccess())
            {
                exit();
            }
            else if (!this.Dispatcher.HasShutdownStarted)
            {
                // Posted, not waited for: the caller is the main UI thread.
                this.Dispatcher.BeginInvoke(DispatcherPriority.Send, exit);
            }
        }
	}
} 
