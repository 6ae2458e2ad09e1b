using System.Windows;

namespace Pegasus.Client
{
	/// <summary>
	/// The shell window; its ContentControl is the region that shows the pages.
	/// </summary>
	public partial class MainWindow : Window
	{
		public MainWindow()
		{
			InitializeComponent();
		}
	}
}
