/*
 * Holds one troubleshooting check's texts and three marks, waiting, passed and failed, which bind
 * to icons and raise change notices. Setting any mark true clears the other two, so at most one
 * shows. Setting one false leaves the others as they are, and ResetStatus clears all three.
 */
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;

namespace Pegasus.Client.Modules.TroubleShoot
{
	/// <summary>
	/// One check on the troubleshooting page: its texts and one mark at a time, waiting, passed or
	/// failed.
	/// </summary>
	public class TroubleShootItemViewModel : BindableBase
	{
		private bool _waitingIconVisibility;
		private bool _succeedIconVisibility;
		private bool _errorIconVisibility;

		public TroubleShootItemViewModel(IRegionManager regionManager, IEventAggregator eventAggregator)
		{
		}

		public string HeaderMessage { get; set; }
		public string ErrorMsg { get; set; }
		public string SucceedMsg { get; set; }

		public bool WaitingIconVisibility
		{
			get => _waitingIconVisibility;
			set
			{
				_waitingIconVisibility = value;
				RaisePropertyChanged(nameof(WaitingIconVisibility));
				// The other marks are cleared through their own setters. Each raises its own
				// notice but stops at this early return because its value is false, so the chain
				// never loops back.
				if (!value) return;
				SucceedIconVisibility = false;
				ErrorIconVisibility = false;
			}
		}

		public bool SucceedIconVisibility
		{
			get => _succeedIconVisibility;
			set
			{
				_succeedIconVisibility = value;
				RaisePropertyChanged(nameof(SucceedIconVisibility));
				if (!value) return;
				WaitingIconVisibility = false;
				ErrorIconVisibility = false;
			}
		}

		public bool ErrorIconVisibility
		{
			get => _errorIconVisibility;
			set
			{
				_errorIconVisibility = value;
				RaisePropertyChanged(nameof(ErrorIconVisibility));
				if (!value) return;
				WaitingIconVisibility = false;
				SucceedIconVisibility = false;
			}
		}

		public void ResetStatus()
		{
			WaitingIconVisibility = false;
			SucceedIconVisibility = false;
			ErrorIconVisibility = false;
		}
	}
}
