// Stands in for Prism's Prism.Regions, which NuGet does not serve here: only what the project calls.
using System;

namespace Prism.Regions
{
	public interface IRegionManager
	{
		void RequestNavigate(string regionName, string source, Action<NavigationResult> navigationCallback);
	}

	public interface INavigationAware
	{
		void OnNavigatedTo(NavigationContext navigationContext);
		bool IsNavigationTarget(NavigationContext navigationContext);
		void OnNavigatedFrom(NavigationContext navigationContext);
	}

	public class NavigationContext
	{
	}

	public class NavigationResult
	{
		public NavigationResult(bool result, Exception error)
		{
			Result = result;
			Error = error;
		}

		public bool Result { get; }
		public Exception Error { get; }
	}
}
