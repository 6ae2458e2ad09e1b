// Stands in for Prism's Prism.Mvvm, which NuGet does not serve here: only what the project calls.
using System.ComponentModel;

namespace Prism.Mvvm
{
	public abstract class BindableBase : INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;

		protected void RaisePropertyChanged(string propertyName)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}
