// Stands in for the measure server's instrument link, a Windows service that can't be had here. It
// probes the address in App.config's appSettings key InstrumentAddress (host:port) every few seconds
// with a TCP connection, keeps ConnectionState.Current and publishes IConnectionStateChanged when
// the state changes.
using System;
using System.Configuration;
using System.Net.Sockets;
using System.Threading;
using Pegasus.Client.Core.Infrastructure;
using Pegasus.Common.Contracts.MeasureEngine;
using Prism.Events;

namespace MeasureEngine
{
	public class InstrumentLink
	{
		private readonly IEventAggregator _eventAggregator;

		public InstrumentLink(IEventAggregator eventAggregator)
		{
			_eventAggregator = eventAggregator;
		}

		/// <summary>
		/// Starts probing on a background thread; the event is published on that thread.
		/// </summary>
		public void Start()
		{
			var address = ConfigurationManager.AppSettings["InstrumentAddress"].Split(':');
			new Thread(() => Watch(address[0], int.Parse(address[1]))) { IsBackground = true }.Start();
		}

		private void Watch(string host, int port)
		{
			while (true)
			{
				var connected = IsReachable(host, port);
				if (connected != ConnectionState.Current.IsInstrumentConnected)
				{
					ConnectionState.Current.IsInstrumentConnected = connected;
					_eventAggregator.GetEvent<PubSubEvent<IConnectionStateChanged>>().Publish(new ConnectionStateChanged());
				}

				Thread.Sleep(TimeSpan.FromSeconds(3));
			}
		}

		/// <summary>
		/// True when a TCP connection to the address opens within a second.
		/// </summary>
		private static bool IsReachable(string host, int port)
		{
			using (var client = new TcpClient())
			{
				try
				{
					return client.ConnectAsync(host, port).Wait(TimeSpan.FromSeconds(1));
				}
				catch (AggregateException)
				{
					return false;
				}
			}
		}

		private class ConnectionStateChanged : IConnectionStateChanged
		{
		}
	}
}
