using System.Windows.Controls;

namespace Pegasus.Client.Core.CommonUI.Header
{
	/// <summary>
	/// A page's header: a Back button bound to the BackCommand of the page's DataContext.
	/// </summary>
	public partial class HeaderView : UserControl
	{
		public HeaderView()
		{
			InitializeComponent();
		}
	}
}
