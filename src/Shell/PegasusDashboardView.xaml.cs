using System.Windows;
using System.Windows.Controls;
using Prism.Regions;

namespace Pegasus.Client
{
	/// <summary>
	/// The dashboard: the page that Back returns to, with the way to the troubleshooting page.
	/// </summary>
	public partial class PegasusDashboardView : UserControl
	{
		private readonly IRegionManager _regionManager;

		public PegasusDashboardView(IRegionManager regionManager)
		{
			_regionManager = regionManager;
			InitializeComponent();
		}

		private void TroubleShoot_Click(object sender, RoutedEventArgs e)
		{
			_regionManager.RequestNavigate("ContentRegion", "TroubleShootHome", result => { });
		}
	}
}
