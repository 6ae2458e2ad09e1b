/*
 * Checks that a troubleshooting item starts with the localized IP address check header and shows
 * only one mark at a time through a sequence of marks and a reset. The item is taken from a
 * TroubleShootViewModel built with no region manager.
 */
using Pegasus.Client.Core.Resources.Localization;
using Pegasus.Client.Modules.TroubleShoot;
using Prism.Events;
using Xunit;

namespace Pegasus.Client.Tests
{
	public class TroubleShootViewModelTests
	{
		[Fact]
		public void An_item_shows_one_mark_at_a_time_and_reset_clears_it()
		{
			var item = new TroubleShootViewModel(null, new EventAggregator()).TroubleShootItemViewModelForIp;
			Assert.Equal(Strings.IPAddressCheck, item.HeaderMessage);

			item.WaitingIconVisibility = true;
			Assert.Equal((true, false, false), Marks(item));
			item.SucceedIconVisibility = true;
			Assert.Equal((false, true, false), Marks(item));
			// A rerun without a reset replaces the earlier mark with the waiting one.
			item.WaitingIconVisibility = true;
			Assert.Equal((true, false, false), Marks(item));
			item.ErrorIconVisibility = true;
			Assert.Equal((false, false, true), Marks(item));
			item.ResetStatus();
			Assert.Equal((false, false, false), Marks(item));
		}

		/// <summary>
		/// Packs the three marks in waiting, passed, failed order so that each step compares all
		/// three at once.
		/// </summary>
		private static (bool, bool, bool) Marks(TroubleShootItemViewModel item)
		{
			return (item.WaitingIconVisibility, item.SucceedIconVisibility, item.ErrorIconVisibility);
		}
	}
}
