#region

using System.Windows;
using System.Windows.Controls;

#endregion

namespace Pegasus.Client.Modules.TroubleShoot
{
	/// <summary>
	/// Interaction logic for TroubleShootHome.xaml
	/// </summary>
	public partial class TroubleShootHome : UserControl
	{
		/// <summary>
		/// Builds the visual tree defined in the XAML.
		/// </summary>
		public TroubleShootHome()
		{
			InitializeComponent();
		}
	}
}
