using System.Diagnostics;

namespace Pegasus.Common.Utilities
{
	/// <summary>
	/// Runs a command line, pipelines included, through cmd.exe.
	/// </summary>
	public static class CommandLineExecutor
	{
		/// <summary>
		/// Runs the command with no window and returns what it writes to standard output.
		/// </summary>
		public static string Run(string command)
		{
			var startInfo = new ProcessStartInfo("cmd.exe", "/c " + command)
			{
				CreateNoWindow = true,
				UseShellExecute = false,
				RedirectStandardOutput = true
			};
			using (var process = Process.Start(startInfo))
			{
				var output = process.StandardOutput.ReadToEnd();
				process.WaitForExit();
				return output;
			}
		}
	}
}
