// Stands in for Prism's Prism.Regions, which NuGet does not serve here: only what the project calls.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace Prism.Regions
{
	public interface IRegionManager
	{
		void RequestNavigate(string regionName, string source, Action<NavigationResult> navigationCallback);
	}

	/// <summary>
	/// Serves regions (the ContentControls that show them) and views (made by name) for navigation.
	/// </summary>
	public class RegionManager : IRegionManager
	{
		private readonly Dictionary<string, ContentControl> _regions = new Dictionary<string, ContentControl>();
		private readonly Dictionary<string, Func<FrameworkElement>> _viewFactories = new Dictionary<string, Func<FrameworkElement>>();
		private readonly Dictionary<string, FrameworkElement> _views = new Dictionary<string, FrameworkElement>();

		public void RegisterRegion(string regionName, ContentControl region)
		{
			_regions[regionName] = region;
		}

		public void RegisterForNavigation(string viewName, Func<FrameworkElement> createView)
		{
			_viewFactories[viewName] = createView;
		}

		public void RequestNavigate(string regionName, string source, Action<NavigationResult> navigationCallback)
		{
			if (!_regions.TryGetValue(regionName, out var region) || !_viewFactories.TryGetValue(source, out var createView))
			{
				// An unknown region or view name calls the callback with an empty result that
				// cannot be told from success. Prism's NavigationResult reports whether the
				// navigation succeeded.
				navigationCallback(new NavigationResult());
				return;
			}

			var navigationContext = new NavigationContext();
			if (!_views.TryGetValue(source, out var view) ||
			    view.DataContext is INavigationAware target && !target.IsNavigationTarget(navigationContext))
				_views[source] = view = createView();
			((region.Content as FrameworkElement)?.DataContext as INavigationAware)?.OnNavigatedFrom(navigationContext);
			region.Content = view;
			(view.DataContext as INavigationAware)?.OnNavigatedTo(navigationContext);
			navigationCallback(new NavigationResult());
		}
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
	}
}
