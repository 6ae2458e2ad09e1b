namespace Pegasus.Common.Contracts.MeasureEngine
{
	/// <summary>
	/// The message published when the instrument's connection state changes.
	/// </summary>
	public interface IConnectionStateChanged
	{
	}
}
