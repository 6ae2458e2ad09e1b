/*
 * Wires the program together by hand at startup. One event aggregator and one region manager are
 * made and handed to the pages, and the window's ContentControl becomes ContentRegion. Pages are
 * registered by name as factories, the instrument link starts probing, and the dashboard is shown
 * first.
 */
using System.Windows;
using MeasureEngine;
using Pegasus.Client.Modules.TroubleShoot;
using Prism.Events;
using Prism.Regions;

namespace Pegasus.Client
{
	/// <summary>
	/// Starts the program: the shell window, its content region and the pages it navigates to.
	/// </summary>
	public partial class App : Application
	{
		protected override void OnStartup(StartupEventArgs e)
		{
			base.OnStartup(e);
			var eventAggregator = new EventAggregator();
			var regionManager = new RegionManager();
			var mainWindow = new MainWindow();
			regionManager.RegisterRegion("ContentRegion", mainWindow.ContentRegion);
			regionManager.RegisterForNavigation("TroubleShootHome",
				() => new TroubleShootHome { DataContext = new TroubleShootViewModel(regionManager, eventAggregator) });
			regionManager.RegisterForNavigation("PegasusDashboardView", () => new PegasusDashboardView(regionManager));
			new InstrumentLink(eventAggregator).Start();
			mainWindow.Show();
			// Navigation must follow the region and page registrations, because a name that is not
			// yet registered leaves the region empty.
			regionManager.RequestNavigate("ContentRegion", "PegasusDashboardView", result => { });
		}
	}
}
