namespace Pegasus.Client.Core.Infrastructure
{
	/// <summary>
	/// The instrument's connection state, shared by the whole program.
	/// </summary>
	public class ConnectionState
	{
		public static ConnectionState Current { get; } = new ConnectionState();

		public bool IsInstrumentConnected { get; set; }
	}
}
