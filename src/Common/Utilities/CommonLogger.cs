using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Debug;

namespace Pegasus.Common.Utilities
{
	/// <summary>
	/// Hands out loggers from one shared factory that writes to the debug output.
	/// </summary>
	public static class CommonLogger
	{
		private static readonly ILoggerFactory Factory = new LoggerFactory(new[] { new DebugLoggerProvider() });

		public static ILogger GetCurrent(string categoryName)
		{
			return Factory.CreateLogger(categoryName);
		}
	}
}
