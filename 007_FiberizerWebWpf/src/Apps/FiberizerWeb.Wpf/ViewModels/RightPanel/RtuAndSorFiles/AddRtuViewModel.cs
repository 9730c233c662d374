/*
 * Coordinates a two-tab RTU panel. InitializeAsync observes the settings tab so that its
 * validation state drives CanOk and whether the monitoring tab can be shown. A new ApiRtuSummary
 * from the settings tab resets the monitoring tab's ports and reattaches the monitoring trackers.
 * Those trackers hide the settings tab once the monitoring tab's IsEnabled or a port's Enabled or
 * Period changes, and they watch the files panel's checked items to toggle base-trace upload. Both
 * tab view models are dereferenced by InitializeAsync, so they must be set beforehand.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Caliburn.Micro;
using FiberizerApi.Shared.Models;
using FiberizerWeb.Tasks;
using FiberizerWeb.ViewModels.Files;
using PropertyObserver = Brasazo.SharedCommons.Mvvm.PropertyObserver;

namespace FiberizerWeb.ViewModels.RightPanel
{
	public class AddRtuViewModel : OverlapRightPanelViewModel, IDisposable
	{
		private readonly FilesPanelViewModel _filesPanelViewModel = IoC.Get<FilesPanelViewModel>( );
		private RtuMonitoringTabViewModel _rtuMonitoringTabViewModel;
		private int _selectedIndex;
		private bool _canShowMonitoringTab = true;
		private bool _canShowSettingsTab = true;
		/// <summary>
		/// Subscriptions kept so they can be disposed; the monitoring list is replaced each time a
		/// new summary arrives.
		/// </summary>
		private List<IDisposable> _rtuSettingsTabTrackers;
		private List<IDisposable> _rtuMonitoringTabTrackers;

		public string OkTextId { get; set; }
		public string HeaderId { get { return "IDS_RTU"; } }

		public RtuMonitoringTabViewModel RtuMonitoringTabViewModel
		{
			get { return _rtuMonitoringTabViewModel; }
			set
			{
				if (ReferenceEquals(_rtuMonitoringTabViewModel, value))
				{
					return;
				}

				_rtuMonitoringTabViewModel = value;
				NotifyOfPropertyChange(( ) => RtuMonitoringTabViewModel);
			}
		}
		public RtuSettingsTabViewModel RtuSettingsTabViewModel { get; set; }
		public int SelectedIndex
		{
			get { return _selectedIndex; }
			set
			{
				if (_selectedIndex == value)
				{
					return;
				}

				_selectedIndex = value;
				NotifyOfPropertyChange(( ) => SelectedIndex);
			}
		}
		public bool CanShowMonitoringTab {
			get { return _canShowMonitoringTab; }
			set
			{
				if (_canShowMonitoringTab == value)
				{
					return;
				}

				_canShowMonitoringTab = value;
				NotifyOfPropertyChange(( ) => CanShowMonitoringTab);
			}
		}

		public bool CanShowSettingsTab {
			get { return _canShowSettingsTab; }
			set
			{
				if (_canShowSettingsTab == value)
				{
					return;
				}

				_canShowSettingsTab = value;
				NotifyOfPropertyChange(( ) => CanShowSettingsTab);
			}
		}


		/// <summary>
		/// The connections list is captured by the summary handler and reused on every later port
		/// reset.
		/// </summary>
		public async Task<AddRtuViewModel> InitializeAsync(List<ApiRtuRouteConnection> connections)
		{
			RtuSettingsTabViewModel.Initialize( );

			_rtuSettingsTabTrackers = new List<IDisposable>
			{
				PropertyObserver.CompositionObserver.TrackProp(RtuSettingsTabViewModel)
					.RegisterHandler(x => x.AddressWasValidated, _ =>
					{
						RefreshCanOkAndCanShowMonitoringTab( );
					})
					.RegisterHandler(x => x.HasErrors, _ =>
					{
						RefreshCanOkAndCanShowMonitoringTab( );
					})
					.RegisterHandler(x => x.InitialPortsCount, _ =>
					{
						RefreshCanOkAndCanShowMonitoringTab( );
					})
					.RegisterHandler(x => x.PortsCount, _ =>
					{
						RefreshCanOkAndCanShowMonitoringTab( );
					})
					.RegisterHandler(x => x.ApiRtuSummary, x =>
					{
						// The old trackers are disposed before the reset and new ones are attached
						// afterwards, so the trackers follow the new Ports collection. Setting
						// IsEnabled here also does not hide the settings tab.
						if (_rtuMonitoringTabTrackers != null)
						{
							foreach (var disposable in _rtuMonitoringTabTrackers)
							{
								disposable.Dispose( );
							}

							_rtuMonitoringTabTrackers = null;
						}

						var apiRtuSummary = x.ApiRtuSummary;

						// The comparison is exact and case-sensitive; any other state disables
						// monitoring.
						RtuMonitoringTabViewModel.IsEnabled = apiRtuSummary.State == "enabled";

						RtuMonitoringTabViewModel.SetInitialPorts(apiRtuSummary.Ports, connections);

						InitializeRtuMonitoringTabTrackers();
					})
			};

			InitializeRtuMonitoringTabTrackers( );

			// Sets the initial upload flags from whatever files are already checked.
			RefreshRtuMonitoringTabPorts( );

			if (RtuMonitoringTabViewModel.Ports != null)
			{
				foreach (var port in RtuMonitoringTabViewModel.Ports)
				{
					// Base traces are initialized one after another, not concurrently.
					await port.BaseTrace.InitializeAsync( );
				}
			}
			return this;
		}

		private void InitializeRtuMonitoringTabTrackers()
		{
			_rtuMonitoringTabTrackers = new List<IDisposable>
			{
				PropertyObserver.CompositionObserver.TrackProp(RtuMonitoringTabViewModel)
					.RegisterHandler(tab => tab.IsEnabled, _ =>
					{
						CanShowSettingsTab = false;
					}),

				PropertyObserver.ChainTracking.TrackCollection(RtuMonitoringTabViewModel, (tab=>tab.Ports))
					.Group(g =>
					{
						g .WatchItemPropertyChange(port => port.Enabled)
							.WatchItemPropertyChange(port => port.Period)
							.NotifyPerOperation( _ =>
							{
								// The first edit to any port's Enabled or Period selects tab 0 and
								// hides the settings tab.
								SelectedIndex = 0;
								CanShowSettingsTab = false;
							});
					}),

				PropertyObserver.CollectionTracker.Track(_filesPanelViewModel.CurrentCheckedItems)
					.WatchItemPropertyOrCollectionChangeNotifyPerOperation(i => i.IsChecked, RefreshRtuMonitoringTabPorts)
			};
		}

		private void RefreshCanOkAndCanShowMonitoringTab()
		{
			// The monitoring tab also needs matching port counts; for example, 8 initial ports
			// against 16 current ports keeps it hidden even when OK is allowed.
			CanOk = !RtuSettingsTabViewModel.HasErrors && RtuSettingsTabViewModel.AddressWasValidated;
			CanShowMonitoringTab =CanOk && RtuSettingsTabViewModel.InitialPortsCount == RtuSettingsTabViewModel.PortsCount;
		}

		private void RefreshRtuMonitoringTabPorts()
		{
			// Before any summary has supplied ports, there is nothing to update.
			if (RtuMonitoringTabViewModel.Ports == null)
			{
				return;
			}
			// Upload is allowed only while at least one checked item is a SOR file view model.
			var enableMeasurement = _filesPanelViewModel.CheckedItems.OfType<SorFileViewModel>( 	).Any();
			foreach (var port in RtuMonitoringTabViewModel.Ports)
			{
				port.BaseTrace.CanUpload = enableMeasurement;
			}
		}

		/// <summary>
		/// The lists are nulled after disposal, so a repeated call does nothing.
		/// </summary>
		public void Dispose()
		{
			if (_rtuSettingsTabTrackers != null)
			{
				foreach (var disposable in _rtuSettingsTabTrackers)
				{
					disposable.Dispose( );
				}
				_rtuSettingsTabTrackers = null;
			}

			if (_rtuMonitoringTabTrackers != null)
			{
				foreach (var disposable in _rtuMonitoringTabTrackers)
				{
					disposable.Dispose( );
				}
				_rtuMonitoringTabTrackers = null;
			}
		}
	}
}
