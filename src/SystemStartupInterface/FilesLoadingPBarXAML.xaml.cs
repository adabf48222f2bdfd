using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace SelmeTro.SystemStartupInterface
{
	/// <summary>
	/// Interaction logic for FilesLoadingPBar.xaml
	/// </summary> 
	public partial class FilesLoadingPBar : Window
	{ 
        /// <summary>
        /// The text is shown as given; null leaves the label empty.
        /// </summary>
        public FilesLoadingPBar(String dispText)
		{
			// Required to initialize variables
			this.InitializeComponent();
            // Must follow InitializeComponent, which assigns the named label; before it the field
            // is null.
            this.lableUserPromptInfoCtl.Content = dispText;
		}
	}
} 
