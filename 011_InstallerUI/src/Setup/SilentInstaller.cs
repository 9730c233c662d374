/*
 * Drives an unattended bootstrapper run by chaining engine callbacks. Run starts detection and
 * blocks, DetectComplete starts planning with the action from SilentInstallation, PlanPackageBegin
 * lets that class override each package's request, and PlanComplete starts applying. The wait ends
 * when planning fails or apply completes, and the stored exit code is then passed to the engine.
 * Initialize must be called before Run, since it subscribes the handlers and loads the plan file.
 */
using System;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using System.Threading;
using InstallerUI.Infrastructure.Abstract;
using InstallerUI.Installations;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace InstallerUI.Installers
{
    [Export]
    public class SilentInstaller
    {
        private readonly Engine _engine;
        private readonly ILogger _logger;
        private AutoResetEvent _done;
        /// <summary>
        /// Stays at 1603 unless ApplyComplete reports a non-negative status, so a thrown exception
        /// or a failed plan exits with this code.
        /// </summary>
        private int _exitCode = 1603;
        private BootstrapperApplication _bootstrapper;
        readonly SilentInstallation _silentInstallation;

        [ImportingConstructor]
        public SilentInstaller(Engine engine, ILogger logger, SilentInstallation silentInstallation)
        {
            _engine = engine;
            _logger = logger;
            _silentInstallation = silentInstallation;
        }

        public SilentInstaller Initialize(CompositionContainer _, BootstrapperApplication bootstrapper)
        {
            _bootstrapper = bootstrapper;

            _bootstrapper.DetectPackageComplete += DetectPackageComplete;
            _bootstrapper.DetectComplete += DetectComplete;
            _bootstrapper.PlanPackageBegin += PlanPackageBegin;
            _bootstrapper.PlanComplete += PlanComplete;
            _bootstrapper.ApplyComplete += ApplyComplete;

            _silentInstallation.InitFromArtifact();

            return this;
        }

        public void Run()
        {
            _engine.CloseSplashScreen();
            _logger.Log("Closing splash screen");

            // The event is created before Detect so the callbacks that end the run find it ready.
            // WaitOne holds this thread until PlanComplete fails or ApplyComplete finishes.
            using (_done = new AutoResetEvent(false))
            {
                try
                {
                    _engine.Detect();
                    _done.WaitOne();
                }
                catch (Exception ex)
                {
                    _logger.Log(ex);
                }
            }
            _engine.Quit(_exitCode);
            _logger.Log("Exiting silent uninstall.");
        }

        private void DetectPackageComplete(object sender, DetectPackageCompleteEventArgs e)
        {
            // Called once per detected package. A repeated id overwrites the earlier state.
            _silentInstallation.RemberDetectedPackage(e.PackageId, e.State);
        }

        private void DetectComplete(object sender, DetectCompleteEventArgs e)
        {
            _logger.LogEvent("DetectComplete", e);
            _logger.Log("We detected packages:");
            _logger.Log(_silentInstallation.DetectedPackageStates.Select(kv => new { packageId = kv.Key, packageState = kv.Value }));
            _logger.Log(string.Format("We are planning {0}", _silentInstallation.Plan));
            // Planning starts here, after detection, so the detected states logged above are
            // complete first.
            _engine.Plan(_silentInstallation.Plan);

        }

        private void PlanPackageBegin(object sender, PlanPackageBeginEventArgs e)
        {
            _silentInstallation.SetPackagePlanState(e);
        }

        private void PlanComplete(object sender, PlanCompleteEventArgs e)
        {
            _logger.LogEvent("PlanComplete", e);
            _logger.Log("We calculated the following states:");
            // The null-conditional covers the case where no plan file was found and
            // ProposedPackageStates was never set.
            _logger.Log(_silentInstallation.ProposedPackageStates?.Select(kv => new {packageId = kv.Key, packageState = kv.Value}));

            // A negative status is a failure. Apply is skipped and the waiting Run is released,
            // keeping the failure exit code.
            if (e.Status >= 0)
            {
                _engine.Apply(IntPtr.Zero);
            }
            else
            {
                _logger.Log(string.Format("Status {0} is less then zero?!", e.Status));
                _done.Set();
            }
        }

        private void ApplyComplete(object sender, ApplyCompleteEventArgs e)
        {
            // Handlers are detached before signalling so no further engine callbacks reach this
            // instance.
            _bootstrapper.DetectPackageComplete -= DetectPackageComplete;
            _bootstrapper.DetectComplete -= DetectComplete;
            _bootstrapper.PlanPackageBegin -= PlanPackageBegin;
            _bootstrapper.PlanComplete -= PlanComplete;
            _bootstrapper.ApplyComplete -= ApplyComplete;

            _logger.LogEvent("ApplyComplete", e);
            _exitCode = e.Status >= 0 ? 0 : 1603;
            _done.Set();
        }
    }
}
