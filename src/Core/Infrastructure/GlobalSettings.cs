using System.Configuration;

namespace Pegasus.Client.Core.Infrastructure
{
	/// <summary>
	/// Settings read from the program's App.config.
	/// </summary>
	public static class GlobalSettings
	{
		/// <summary>
		/// appSettings key UseLocalSecurityServer; false where the key is missing.
		/// </summary>
		public static bool UseLocalSecurityServer =>
			bool.TryParse(ConfigurationManager.AppSettings[nameof(UseLocalSecurityServer)], out var value) && value;
	}
}
