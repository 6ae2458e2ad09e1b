/*
 * Runs a fixed set of diagnostics for the troubleshooting page and shows each result through one
 * of twelve TroubleShootItemViewModel objects by switching their waiting, success and error icons.
 * Navigating to the view resets every item, subscribes to connection-state events and starts Run
 * on a background task. Each connection-state event runs the checks again, and navigating away
 * unsubscribes. Run chains the network checks: a failed address check skips the ping, and a failed
 * ping skips the instrument and port checks. It then checks local Windows services by name, and
 * the icon flags it sets are marshalled to the UI thread through the dispatcher.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.ServiceProcess;
using System.Threading.Tasks;
using System.Windows;
using Microsoft.Extensions.Logging;
using Pegasus.Client.Core.CommonUI;
using Pegasus.Client.Core.Infrastructure;
using Pegasus.Client.Core.Resources.Localization;
using Pegasus.Common.Contracts.MeasureEngine;
using Pegasus.Common.Utilities;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;

namespace Pegasus.Client.Modules.TroubleShoot
{
	/// <summary>
	/// Implements INavigationAware so Prism calls OnNavigatedTo and OnNavigatedFrom, which start
	/// the diagnostics and manage the event subscription.
	/// </summary>
	public class TroubleShootViewModel : BindableBase, INavigationAware
	{
		/// <summary>
		/// Service names are compared exactly and case-sensitively with
		/// ServiceController.ServiceName in Run. A service that is not installed fails its check
		/// the same way as one that is installed but not running.
		/// </summary>
		private const string MeasureServerServiceName = "BraroTecNanodropOneMeasureServer";
		private const string DataServerServiceName = "BraroTecNanodropOneDataServer";
		private const string AnalysisServerServiceName = "BraroTecNanodropOneAnalysisServer";
		private const string DataStorageServiceName = "MariaDB";
		private const string RabbitMqServiceName = "RabbitMQ";
		private const string PasswordManagementServiceName = "BrimerelPasswordManagementEngine";
		private const string AuditLogServiceName = "BrimerelAuditLogService";
		private const string SecurityServiceName = "BrimerelSecurityService";
		private readonly IRegionManager _regionManager;
		private readonly IEventAggregator _eventAggregator;

		/// <summary>
		/// Backing field for ServerTestVisibility. It is false after ResetStatus and becomes true
		/// once Run reaches the service checks.
		/// </summary>
		private bool _serverTestVisibility;

		/// <summary>
		/// Created from the runtime type name, so a subclass logs under its own name.
		/// </summary>
		protected ILogger Logger;
		public DelegateCommand BackCommand { get; }
		public DelegateCommand DiagnosisCommand { get; set; }


		public TroubleShootViewModel(IRegionManager regionManager, IEventAggregator eventAggregator)
		{
			_eventAggregator = eventAggregator;
			_regionManager = regionManager;
			Logger = CommonLogger.GetCurrent(GetType().Name);
			BackCommand = new DelegateCommand(NavigateBack);

			// Each item gets its header, failure and success text here, once. Run and ResetStatus
			// only change icon state on these objects, so the text stays fixed for the view
			// model's lifetime.
			TroubleShootItemViewModelForIp = new TroubleShootItemViewModel(regionManager, eventAggregator)
			{
				HeaderMessage = Strings.IPAddressCheck,
				ErrorMsg = Strings.IPAddressCheckFailed,
				SucceedMsg = Strings.IPAddressCheckSucceed
			};

			TroubleShootItemViewModelForIpConnection = new TroubleShootItemViewModel(regionManager, eventAggregator)
			{
				HeaderMessage = Strings.IPConnectionCheck,
				ErrorMsg = Strings.IPConnectionCheckFailed,
				SucceedMsg = Strings.IPConnectionCheckSucceed
			};

			TroubleShootItemViewModelForHeartBeat = new TroubleShootItemViewModel(regionManager, eventAggregator)
			{
				HeaderMessage = Strings.InstrumentConnectionCheck,
				ErrorMsg = Strings.InstrumentConnectionFailed,
				SucceedMsg = Strings.InstrumentConnectionSucceed
			};

			TroubleShootItemViewModelForMeasureServer = new TroubleShootItemViewModel(regionManager, eventAggregator)
			{
				HeaderMessage = Strings.MeasureServerCheck,
				ErrorMsg = Strings.MeasureServerCheckFailed,
				SucceedMsg = Strings.MeasureServerCheckSucceed
			};

			TroubleShootItemViewModelForAnalysisServer = new TroubleShootItemViewModel(regionManager, eventAggregator)
			{
				HeaderMessage = Strings.AnalysisServerCheck,
				ErrorMsg = Strings.AnalysisServerFailed,
				SucceedMsg = Strings.AnalysisServerSucceed
			};

			TroubleShootItemViewModelForDataServer = new TroubleShootItemViewModel(regionManager, eventAggregator)
			{
				HeaderMessage = Strings.DataServerCheck,
				ErrorMsg = Strings.DataServerCheckFailed,
				SucceedMsg = Strings.DataServerCheckSucceed
			};

			TroubleShootItemViewModelForPassword = new TroubleShootItemViewModel(regionManager, eventAggregator)
			{
				HeaderMessage = Strings.PasswordServerCheck,
				ErrorMsg = Strings.PasswordServerCheckFailed,
				SucceedMsg = Strings.PasswordServerCheckSucceed
			};

			TroubleShootItemViewModelForMariaDb = new TroubleShootItemViewModel(regionManager, eventAggregator)
			{
				HeaderMessage = Strings.MariaDbServerCheck,
				ErrorMsg = Strings.MariaDbServerCheckFailed,
				SucceedMsg = Strings.MariaDbServerCheckSucceed
			};

			TroubleShootItemViewModelForAuditLog = new TroubleShootItemViewModel(regionManager, eventAggregator)
			{
				HeaderMessage = Strings.AuditLogServiceCheck,
				ErrorMsg = Strings.AuditLogServiceCheckFailed,
				SucceedMsg = Strings.AuditLogServiceCheckSucceed
			};

			TroubleShootItemViewModelForMSecurity = new TroubleShootItemViewModel(regionManager, eventAggregator)
			{
				HeaderMessage = Strings.SecurityServiceCheck,
				ErrorMsg = Strings.SecurityServiceCheckFailed,
				SucceedMsg = Strings.SecurityServiceCheckSucceed
			};

			TroubleShootItemViewModelForRabbitMq = new TroubleShootItemViewModel(regionManager, eventAggregator)
			{
				HeaderMessage = Strings.RabbitMQServerCheck,
				ErrorMsg = Strings.RabbitMQServerCheckFailed,
				SucceedMsg = Strings.RabbitMQServerCheckSucceed
			};

			TroubleShootItemViewModelForPort = new TroubleShootItemViewModel(regionManager, eventAggregator)
			{
				HeaderMessage = Strings.PortCheck,
				ErrorMsg = Strings.PortCheckFailed,
				SucceedMsg = Strings.PortCheckSucceed
			};
		}


		/// <summary>
		/// Raises PropertyChanged on every set, even when the value does not change.
		/// </summary>
		public bool ServerTestVisibility
		{
			get => _serverTestVisibility;
			set
			{
				_serverTestVisibility = value;
				RaisePropertyChanged(nameof(ServerTestVisibility));
			}
		}

		public TroubleShootItemViewModel TroubleShootItemViewModelForIp { get; set; }
		public TroubleShootItemViewModel TroubleShootItemViewModelForIpConnection { get; set; }

		public TroubleShootItemViewModel TroubleShootItemViewModelForHeartBeat { get; set; }

		public TroubleShootItemViewModel TroubleShootItemViewModelForMeasureServer { get; set; }

		public TroubleShootItemViewModel TroubleShootItemViewModelForAnalysisServer { get; set; }
		public TroubleShootItemViewModel TroubleShootItemViewModelForDataServer { get; set; }

		public TroubleShootItemViewModel TroubleShootItemViewModelForPassword { get; set; }

		public TroubleShootItemViewModel TroubleShootItemViewModelForMariaDb { get; set; }

		public TroubleShootItemViewModel TroubleShootItemViewModelForAuditLog { get; set; }

		public TroubleShootItemViewModel TroubleShootItemViewModelForMSecurity { get; set; }

		public TroubleShootItemViewModel TroubleShootItemViewModelForRabbitMq { get; set; }
		public TroubleShootItemViewModel TroubleShootItemViewModelForPort { get; set; }

		/// <summary>
		/// Blocks on command-line tools and service queries, so it is started on a worker thread.
		/// Each step shows the waiting icon, runs its check, then shows success or error. When the
		/// IP check fails, the connection, heartbeat and port items get ResetStatus instead of a
		/// result, and the service checks still run.
		/// </summary>
		public void Run()
		{
			Application.Current.Dispatcher?.Invoke(
				() => { TroubleShootItemViewModelForIp.WaitingIconVisibility = true; });
			// The IP check runs first because both the ping and, through isPingIpPassed, the
			// heartbeat and port checks depend on it.
			var isIpAddressPassed = CheckIpAddress();

			if (isIpAddressPassed)
				RunOnUIThread(() => { TroubleShootItemViewModelForIp.SucceedIconVisibility = true; });
			else
				RunOnUIThread(() => { TroubleShootItemViewModelForIp.ErrorIconVisibility = true; });

			// Starts as false so that a failed address check also blocks the heartbeat and port
			// steps, which only test this flag.
			var isPingIpPassed = false;
			if (isIpAddressPassed)
			{
				RunOnUIThread(() => { TroubleShootItemViewModelForIpConnection.WaitingIconVisibility = true; });
				isPingIpPassed = PingInstrumentIp();
				if (isPingIpPassed)
					RunOnUIThread(() =>
						{ TroubleShootItemViewModelForIpConnection.SucceedIconVisibility = true; });
				else
					RunOnUIThread(() => { TroubleShootItemViewModelForIpConnection.ErrorIconVisibility = true; });
			}
			else
			{
				// Called directly on the current thread rather than through RunOnUIThread.
				TroubleShootItemViewModelForIpConnection.ResetStatus();
			}

			if (isPingIpPassed)
			{
				RunOnUIThread(() => { TroubleShootItemViewModelForHeartBeat.WaitingIconVisibility = true; });
				// Reads the shared connection state rather than probing the instrument, so this
				// result only reflects what ConnectionState.Current reports.
				if (CheckInstrumentConnected())
					RunOnUIThread(() => { TroubleShootItemViewModelForHeartBeat.SucceedIconVisibility = true; });
				else
					RunOnUIThread(() => { TroubleShootItemViewModelForHeartBeat.ErrorIconVisibility = true; });
			}
			else
			{
				TroubleShootItemViewModelForHeartBeat.ResetStatus();
			}

			if (isPingIpPassed)
			{
				RunOnUIThread(() => { TroubleShootItemViewModelForPort.WaitingIconVisibility = true; });
				// Runs CheckIpAddress a second time. The error icon appears only when that second
				// check fails and CheckPortAvailable reports the port as free. Every other
				// combination, including a port in use, shows success.
				if (!CheckIpAddress() && CheckPortAvailable(32020))
					RunOnUIThread(() => { TroubleShootItemViewModelForPort.ErrorIconVisibility = true; });
				else
					RunOnUIThread(() => { TroubleShootItemViewModelForPort.SucceedIconVisibility = true; });
			}
			else
			{
				TroubleShootItemViewModelForPort.ResetStatus();
			}

			// The service section runs whatever the network results were. The flag shows the
			// server part of the view.
			RunOnUIThread(() => { ServerTestVisibility = true; });
			RunOnUIThread(() => { TroubleShootItemViewModelForMeasureServer.WaitingIconVisibility = true; });
			// Takes one snapshot of local services for all the lookups below. A status change
			// after this call is not seen until the next Run.
			var serviceControllers = ServiceController.GetServices().ToList();
			var measureServer =
				serviceControllers.Find(x => x.ServiceName.Equals(MeasureServerServiceName));
			// A check passes only when the service exists and its status is exactly Running.
			// StartPending, Paused and similar states count as failures.
			if (measureServer != null && measureServer.Status.Equals(ServiceControllerStatus.Running))
				RunOnUIThread(() => { TroubleShootItemViewModelForMeasureServer.SucceedIconVisibility = true; });
			else
				RunOnUIThread(() => { TroubleShootItemViewModelForMeasureServer.ErrorIconVisibility = true; });

			var analysisServer =
				serviceControllers.Find(x => x.ServiceName.Equals(AnalysisServerServiceName));
			if (analysisServer != null && analysisServer.Status.Equals(ServiceControllerStatus.Running))
				RunOnUIThread(() => { TroubleShootItemViewModelForAnalysisServer.SucceedIconVisibility = true; });
			else
				RunOnUIThread(() => { TroubleShootItemViewModelForAnalysisServer.ErrorIconVisibility = true; });

			var dataServer =
				serviceControllers.Find(x => x.ServiceName.Equals(DataServerServiceName));
			if (dataServer != null && dataServer.Status.Equals(ServiceControllerStatus.Running))
				RunOnUIThread(() => { TroubleShootItemViewModelForDataServer.SucceedIconVisibility = true; });
			else
				RunOnUIThread(() => { TroubleShootItemViewModelForDataServer.ErrorIconVisibility = true; });

			var passwordManagementServer = serviceControllers.Find(x =>
				x.ServiceName.Equals(PasswordManagementServiceName));
			if (passwordManagementServer != null && passwordManagementServer.Status.Equals(ServiceControllerStatus.Running))
				RunOnUIThread(() => { TroubleShootItemViewModelForPassword.SucceedIconVisibility = true; });
			else
				RunOnUIThread(() => { TroubleShootItemViewModelForPassword.ErrorIconVisibility = true; });

			var dataStorageService = serviceControllers.Find(x =>
				x.ServiceName.Equals(DataStorageServiceName));
			if (dataStorageService != null && dataStorageService.Status.Equals(ServiceControllerStatus.Running))
				RunOnUIThread(() => { TroubleShootItemViewModelForMariaDb.SucceedIconVisibility = true; });
			else
				RunOnUIThread(() => { TroubleShootItemViewModelForMariaDb.ErrorIconVisibility = true; });

			var rabbitMqService = serviceControllers.Find(x =>
				x.ServiceName.Equals(RabbitMqServiceName));
			if (rabbitMqService != null && rabbitMqService.Status.Equals(ServiceControllerStatus.Running))
				RunOnUIThread(() => { TroubleShootItemViewModelForRabbitMq.SucceedIconVisibility = true; });
			else
				RunOnUIThread(() => { TroubleShootItemViewModelForRabbitMq.ErrorIconVisibility = true; });

			// When the setting is off, these two checks are skipped and their items are left in
			// whatever state they already had.
			if (GlobalSettings.UseLocalSecurityServer)
			{
				var auditLogService = serviceControllers.Find(x =>
					x.ServiceName.Equals(AuditLogServiceName));
				if (auditLogService != null && auditLogService.Status.Equals(ServiceControllerStatus.Running))
					RunOnUIThread(() => { TroubleShootItemViewModelForAuditLog.SucceedIconVisibility = true; });
				else
					RunOnUIThread(() => { TroubleShootItemViewModelForAuditLog.ErrorIconVisibility = true; });

				var securityService = serviceControllers.Find(x =>
					x.ServiceName.Equals(SecurityServiceName));
				if (securityService != null && securityService.Status.Equals(ServiceControllerStatus.Running))
					RunOnUIThread(() => { TroubleShootItemViewModelForMSecurity.SucceedIconVisibility = true; });
				else
					RunOnUIThread(() => { TroubleShootItemViewModelForMSecurity.ErrorIconVisibility = true; });
			}

			// Disposes every controller from the snapshot, including the ones that were not
			// matched.
			serviceControllers.ForEach(x => x.Dispose());
		}

		private void NavigateBack()
		{
			// Navigates the main content region to the dashboard view. The empty callback ignores
			// the navigation result.
			_regionManager.RequestNavigate("ContentRegion", "PegasusDashboardView", nr => { });
		}

		public void OnNavigatedTo(NavigationContext navigationContext)
		{
			_eventAggregator.GetEvent<PubSubEvent<IConnectionStateChanged>>()
				.Subscribe(HandleConnectionStateChanged);
			ResetStatus();
			// Run is started on a background task so the command-line calls and service queries do
			// not block the UI thread. ResetStatus runs first, so the icons from an earlier visit
			// are cleared before the new results arrive.
			Task.Factory.StartNew(() => { Run(); });
		}

		private void HandleConnectionStateChanged(IConnectionStateChanged stateChangedEvent)
		{
			// Runs the whole sequence again on whatever thread publishes the event, without
			// resetting the items first.
			Run();
		}

		private void ResetStatus()
		{
			TroubleShootItemViewModelForIp.ResetStatus();
			TroubleShootItemViewModelForIpConnection.ResetStatus();
			TroubleShootItemViewModelForHeartBeat.ResetStatus();
			TroubleShootItemViewModelForMeasureServer.ResetStatus();
			TroubleShootItemViewModelForAnalysisServer.ResetStatus();
			TroubleShootItemViewModelForDataServer.ResetStatus();
			TroubleShootItemViewModelForPassword.ResetStatus();
			TroubleShootItemViewModelForMariaDb.ResetStatus();
			TroubleShootItemViewModelForAuditLog.ResetStatus();
			TroubleShootItemViewModelForMSecurity.ResetStatus();
			TroubleShootItemViewModelForRabbitMq.ResetStatus();
			TroubleShootItemViewModelForPort.ResetStatus();
			// Hides the server section again until Run reaches the service checks.
			ServerTestVisibility = false;
		}

		public bool IsNavigationTarget(NavigationContext navigationContext)
		{
			// Returning true makes Prism reuse this instance for each navigation to the view, so
			// OnNavigatedTo runs again on the same items.
			return true;
		}

		public void OnNavigatedFrom(NavigationContext navigationContext)
		{
			// Pairs with the Subscribe in OnNavigatedTo so that connection-state changes stop
			// triggering Run while the view is not shown.
			_eventAggregator.GetEvent<PubSubEvent<IConnectionStateChanged>>()
				.Unsubscribe(HandleConnectionStateChanged);
		}

		private void RunOnUIThread(Action action)
		{
			// Dispatcher.Invoke is synchronous, so the calling worker thread waits until the UI
			// thread has applied the change. If the dispatcher is null, the action is skipped.
			Application.Current.Dispatcher?.Invoke(action);
		}

		/// <summary>
		/// Passes only if all four conditions hold. The host's IPv4 list must contain the expected
		/// address. The filtered netstat output must contain both endpoint strings and the word
		/// ESTABLISHED. Each of these is a substring test on the whole output, so they can be met
		/// by different lines. Any exception is logged and returns false.
		/// </summary>
		private bool CheckIpAddress()
		{
			try
			{
				Logger.LogInformation("CheckIpAddress command started..");
				var result = CommandLineExecutor.Run("netstat -ano | findstr 169.254.153.1");
				Logger.LogInformation("CheckIpAddress result output:" + result);

				const string expectedIpAddress = "169.254.153.2";
				var ipv4Addresses = Dns.GetHostEntry(Dns.GetHostName()).AddressList
					.Where(a => a.AddressFamily == AddressFamily.InterNetwork).ToList();
				var ownsExpectedIpAddress = ipv4Addresses.Exists(x => x.ToString().Equals(expectedIpAddress));
				var listsInstrumentEndpoint = result.Contains("169.254.153.1:2020");
				var listsLocalEndpoint = result.Contains("169.254.153.2:32020");
				var isEstablished = result.Contains("ESTABLISHED");
				return ownsExpectedIpAddress && listsInstrumentEndpoint && listsLocalEndpoint && isEstablished;
			}
			catch (Exception e)
			{
				Logger.LogError("CheckIpAddress command failed,Error:" + e.Message);
				return false;
			}
		}

		/// <summary>
		/// Returns true when no TCP line in the netstat output has this port after its first colon.
		/// Any exception returns false, which also happens if a line is too short for the
		/// seven-character Substring.
		/// </summary>
		public bool CheckPortAvailable(int port)
		{
			var separator = new[] { "\r\n" };
			var portResults = new List<string>();
			try
			{
				Logger.LogInformation("CheckPortAvailable command started");
				var outputs = CommandLineExecutor.Run(string.Format("netstat -ano | findstr {0}", port))
					.Split(separator, StringSplitOptions.RemoveEmptyEntries);
				Logger.LogInformation(string.Format("CheckPortAvailable command output{0}", string.Join(Environment.NewLine, outputs)));

				foreach (var output in outputs)
				{
					if (output.Contains("TCP")) portResults.Add(output);
				}

				// If no TCP line mentions the number, the port is treated as free.
				if (portResults.Count == 0) return true;

				foreach (var result in portResults)
				{
					var portUsed = result.Substring(result.IndexOf(":") + 1, 7).Replace(" ", "");
					if (!string.IsNullOrEmpty(portUsed))
						if (portUsed.Equals(port.ToString()))
							return false;
				}
			}
			catch (Exception e)
			{
				Logger.LogError("CheckPortAvailable command failed,Error:" + e.Message);
				return false;
			}

			return true;
		}

		/// <summary>
		/// Fails only if the ping output contains "failure", "unreachable" or "timed out". Any
		/// other output passes, and an exception is logged and counts as a failure.
		/// </summary>
		private bool PingInstrumentIp()
		{
			try
			{
				Logger.LogInformation("PingInstrumentIp command started");
				var output = CommandLineExecutor.Run("ping 169.254.153.1");
				Logger.LogInformation("PingInstrumentIp output:" + output);
				if (output.Contains("failure") || output.Contains("unreachable") || output.Contains("timed out")) return false;
				return true;
			}
			catch (Exception e)
			{
				Logger.LogError("PingInstrumentIp command failed,Error:" + e.Message);
				return false;
			}
		}

		/// <summary>
		/// Takes the result from the shared connection state without doing any network I/O of its
		/// own.
		/// </summary>
		private bool CheckInstrumentConnected()
		{
			return ConnectionState.Current.IsInstrumentConnected;
		}
	}
}
