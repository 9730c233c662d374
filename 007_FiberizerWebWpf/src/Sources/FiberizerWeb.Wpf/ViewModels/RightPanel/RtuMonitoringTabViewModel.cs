/*
 * Holds the monitoring settings of one RTU tab: a global on/off flag and a list of per-port view
 * models built from server port data. SetInitialPorts accepts two port model shapes; the
 * ApiRtuPort overload reshapes each port into an ApiPort with one cycle and hands it to the
 * ApiPort overload, which builds Ports. TryChangeMonitoringAsync compares the edited ports and
 * flag with a server snapshot and, if anything differs, shows a dialog that runs the resulting
 * SignalR commands. The snapshot is the settings tab's ApiRtuSummary, or the given ApiRtu when
 * that summary is null. Each command carries a failure callback that puts the edited values back
 * to the snapshot.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Caliburn.Micro;
using FiberizerApi.Shared.Models;
using FiberizerWeb.ViewModels.Dialogs;
using RtuApi.Shared.Models;

using ApiPort = RtuApi.Shared.Models.ApiPort;
using ApiRtuPort = FiberizerApi.Shared.Models.ApiRtuPort;

namespace FiberizerWeb.ViewModels.RightPanel
{
    public sealed class RtuMonitoringTabViewModel : PropertyChangedBase
    {
        /// <summary>
        /// Resolved from the IoC container when the instance is created and used only to show the
        /// change dialog.
        /// </summary>
        private readonly IWindowManager _windowManager = IoC.Get<IWindowManager>();

        private bool _isEnabled;
        private List<RtuPortViewModel> _ports;

        public bool IsEnabled
        {
            get => _isEnabled;
            set
            {
                // Assigning the current value raises no change notification, so a failure callback
                // that restores an unchanged value leaves bindings alone.
                if (_isEnabled == value) return;
                _isEnabled = value;
                NotifyOfPropertyChange(() => IsEnabled);
            }
        }

        public RtuMonitoringTabViewModel SetInitialPorts(
            IEnumerable<ApiRtuPort> initialPorts, List<ApiRtuRouteConnection> connections)
        {
            // Builds a single cycle from the flat port fields; a null LastSucceeded or LastFailed
            // gives a null status rather than one with a default time, so the other overload's
            // ?.Started reads null.
            ApiPortCycle toRounds(ApiRtuPort x)
            {
                return new ApiPortCycle
                {
                    LastPassed = x.LastSucceeded == null ? null : new ApiPortCycleStatus
                    {
                        Started = x.LastSucceeded.Value,
                    },
                    LastFailed = x.LastFailed == null ? null : new ApiPortCycleStatus
                    {
                        Started = x.LastFailed.Value,
                    },
                    Period = x.Period,
                    BaseSorFileId = x.BaseSorFileId,
                };
            }

            // A null initialPorts stays null through ?. and so leaves Ports null.
            return SetInitialPorts(
                initialPorts?.Select(x => new ApiPort
                {
                    State = x.State,
                    Cycles = new List<ApiPortCycle>
                    {
                        toRounds(x),
                    },
                }),
                connections);
        }

        public RtuMonitoringTabViewModel SetInitialPorts(
            IEnumerable<ApiPort> initialPorts,  List<ApiRtuRouteConnection> connections)
        {
            // Index is the zero-based position in the sequence, and a route matches when its
            // one-based PortNumber minus one equals it: PortNumber 3 lands on index 2. Only the
            // first cycle is read, so every port needs at least one. Any state other than
            // "disabled" counts as enabled.
            Ports = initialPorts?
                .Select((x, index) => new RtuPortViewModel
                {
                    Index = index,
                    Enabled = x.State != "disabled",
                    RouteId = connections?.FirstOrDefault(c => c.PortNumber - 1 == index)?.RouteId,
                    Period = RtuPortViewModel.ToDateTime(x.Cycles.First().Period),
                    LastSucceeded = x.Cycles.First().LastPassed?.Started,
                    LastFailed = x.Cycles.First().LastFailed?.Started,
                    BaseTrace = new BaseTraceViewModel
                    {
                        BaseSorFileId = x.Cycles.First().BaseSorFileId,
                        PortIndex = index,
                    },
                    State = x.State,
                })
                .ToList();
            return this;
        }

        public List<RtuPortViewModel> Ports
        {
            get => _ports;
            private set
            {
                // Compared by reference, so a new list with equal contents still notifies.
                if (ReferenceEquals(_ports, value)) return;
                _ports = value;
                NotifyOfPropertyChange(() => Ports);
            }
        }

        /// <summary>
        /// settingsTab must not be null because its summary is read; apiRtu is consulted only when
        /// that summary is null. With no differences, no dialog is shown.
        /// </summary>
        public async Task TryChangeMonitoringAsync(
            RtuSettingsTabViewModel settingsTab, ApiRtu apiRtu = null)
        {
            // Copying into a list runs the lazy iterator once, so every comparison happens now,
            // before the dialog opens, and Any does not enumerate it a second time.
            var commands = new List<RtuDialogViewModel.SignalRCommand>(GetUpdateCommands(settingsTab.ApiRtuSummary, apiRtu));
            if (commands.Any())
            {
                var viewModel = new RtuDialogViewModel
                {
                    HeaderText = "Changing monitoring parameters",
                    RtuId = settingsTab.Id,
                    RtuBaseAddress = settingsTab.Address,
                    IsAutoClose = true,
                    SignalRCommands = commands,
                };
                await _windowManager.ShowDialogAsync(viewModel);
            }
        }

        /// <summary>
        /// Iterator whose two branches apply the same rules and differ only in where the snapshot
        /// period and state are read. Zip pairs ports by position and stops at the shorter list, so
        /// unmatched ports on either side are ignored. When the summary is null, apiRtu must not be
        /// null.
        /// </summary>
        private IEnumerable<RtuDialogViewModel.SignalRCommand> GetUpdateCommands(ApiRtuSummary apiRtuSummary, ApiRtu apiRtu = null)
        {
            if (apiRtuSummary != null)
            {
                // rtu port monitoring settings
                var portsToUpdate = Ports
                    .Zip(apiRtuSummary.Ports, (portViewModel, portModel) => new { ViewModel = portViewModel, Model = portModel })
                    .Where(port => port.ViewModel.PeriodInSec() != port.Model.Cycles.First().Period
                     || port.ViewModel.Enabled != (port.Model.State != "disabled"))
                    .ToList();
                // A port with both a changed period and a changed state yields two commands,
                // period first.
                foreach (var port in portsToUpdate)
                {
                    if (port.ViewModel.PeriodInSec() != port.Model.Cycles.First().Period)
                    {
                        // The lambda reads the view model's period when the dialog runs it, not
                        // when the command is built; on failure the period is rebuilt from the
                        // snapshot cycle.
                        yield return new RtuDialogViewModel.SignalRCommand
                        {
                            AsyncMethod = async hubProxy =>
                            {
                                await hubProxy.Invoke<bool>("SetRtuPortMonitoringPeriod",
                                    port.ViewModel.Index, port.ViewModel.PeriodInSec());
                            },
                            OnFailure = () => port.ViewModel.Period = RtuPortViewModel.ToDateTime(port.Model.Cycles.First().Period),
                        };
                    }

                    if (port.ViewModel.Enabled != (port.Model.State != "disabled"))
                    {
                        yield return new RtuDialogViewModel.SignalRCommand
                        {
                            AsyncMethod = async hubProxy =>
                            {
                                await hubProxy.Invoke<bool>("SetRtuPortMonitoringState",
                                    port.ViewModel.Index, port.ViewModel.Enabled ? "enabled" : "disabled");
                                // After the call returns, the shown state is set locally from the
                                // Enabled flag: "idle" when enabled, "disabled" otherwise.
                                port.ViewModel.State = port.ViewModel.Enabled ? "idle" : "disabled";
                            },
                            OnFailure = () =>
                            {
                                // Both state and the Enabled flag are restored so the checkbox and
                                // the shown state stay consistent with the snapshot.
                                port.ViewModel.State = port.Model.State;
                                port.ViewModel.Enabled = port.Model.State != "disabled";
                            },
                        };
                    }
                }

                // rtu monitoring settings
                if (IsEnabled != (apiRtuSummary.State == "enabled"))
                {
                    // The RTU counts as enabled only when the summary state is exactly "enabled",
                    // whereas a port counts as enabled for any state other than "disabled".
                    yield return new RtuDialogViewModel.SignalRCommand
                    {
                        AsyncMethod = async hubProxy =>
                        {
                            // Sends the flag's value at run time as the string "enabled" or
                            // "disabled"; on failure the flag is reset from the summary state.
                            await hubProxy.Invoke<bool>("SetRtuMonitoringStateAsync",
                                IsEnabled ? "enabled" : "disabled");
                        },
                        OnFailure = () => IsEnabled = apiRtuSummary.State == "enabled",
                    };
                }
            }
            else
            {
                // rtu port monitoring settings
                var portsToUpdate = Ports
                    .Zip(apiRtu.Ports, (portViewModel, portModel) => new { ViewModel = portViewModel, Model = portModel })
                    .Where(port => port.ViewModel.PeriodInSec() != port.Model.Period
                     || port.ViewModel.Enabled != (port.Model.State != "disabled"))
                    .ToList();
                // ApiRtu ports expose Period and State directly, so no cycle is read here.
                foreach (var port in portsToUpdate)
                {
                    if (port.ViewModel.PeriodInSec() != port.Model.Period)
                    {
                        yield return new RtuDialogViewModel.SignalRCommand
                        {
                            AsyncMethod = async hubProxy =>
                            {
                                await hubProxy.Invoke<bool>("SetRtuPortMonitoringPeriod",
                                    port.ViewModel.Index, port.ViewModel.PeriodInSec());
                            },
                            OnFailure = () => port.ViewModel.Period = RtuPortViewModel.ToDateTime(port.Model.Period),
                        };
                    }

                    if (port.ViewModel.Enabled != (port.Model.State != "disabled"))
                    {
                        yield return new RtuDialogViewModel.SignalRCommand
                        {
                            AsyncMethod = async hubProxy =>
                            {
                                // Same state command as the summary branch; on success the shown
                                // state becomes "idle" or "disabled" from the Enabled flag.
                                await hubProxy.Invoke<bool>("SetRtuPortMonitoringState",
                                    port.ViewModel.Index, port.ViewModel.Enabled ? "enabled" : "disabled");
                                port.ViewModel.State = port.ViewModel.Enabled ? "idle" : "disabled";
                            },
                            OnFailure = () =>
                            {
                                // Restores state and Enabled from the ApiRtu port on failure.
                                port.ViewModel.State = port.Model.State;
                                port.ViewModel.Enabled = port.Model.State != "disabled";
                            },
                        };
                    }
                }

                // rtu monitoring settings
                if (IsEnabled != apiRtu.IsMonitoringEnabled)
                {
                    // The global flag is compared with the boolean IsMonitoringEnabled instead of
                    // a state string, and reset to it on failure.
                    yield return new RtuDialogViewModel.SignalRCommand
                    {
                        AsyncMethod = async hubProxy =>
                        {
                            await hubProxy.Invoke<bool>("SetRtuMonitoringStateAsync",
                                IsEnabled ? "enabled" : "disabled");
                        },
                        OnFailure = () => IsEnabled = apiRtu.IsMonitoringEnabled,
                    };
                }
            }
        }
    }
}
