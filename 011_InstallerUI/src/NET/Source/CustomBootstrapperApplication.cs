/*
 * Entry point of the managed bootstrapper UI. Run builds a MEF container from this assembly and
 * preloads it with the engine, the command, a logger and the bundle data filtered for OS bitness.
 * It then hands control to either the interactive UI service or the silent installer, depending on
 * the command's display level. The container is disposed once the chosen Run call returns.
 */
using System;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using System.Reflection;
using System.Windows;
using InstallerUI.Infrastructure;
using InstallerUI.Infrastructure.Abstract;
using InstallerUI.Installers;
using InstallerUI.Views;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace InstallerUI
{
    public class CustomBootstrapperApplication : BootstrapperApplication
    {
        #region Overrides of BootstrapperApplication
        protected override void Run()
        {
            Engine.Log(LogLevel.Verbose, "Running the custom WPF UI.");

            Engine.Log(LogLevel.Verbose, "Init MEF");
            using (var container = SetupCompositionContainer())
            {
                var logger = container.GetExportedValue<ILogger>();
                AppDomain.CurrentDomain.UnhandledException += (_, e) => logger.LogState("Exception caught", e.ExceptionObject);
                logger.Log(Command);

                // Full and Passive show windows; any other display level, such as None, takes the
                // silent path.
                if (Command.Display == Display.Full || Command.Display == Display.Passive)
                {
                    container.GetExportedValue<IUiInteractionService>().Initialize(container).Run();
                }
                else
                {
                    container.GetExportedValue<SilentInstaller>().Initialize(container, this).Run();
                }
            }
        }
        #endregion

        #region Methods
        private CompositionContainer SetupCompositionContainer()
        {
            var assemblyCatalog = new AssemblyCatalog(Assembly.GetExecutingAssembly());
            var container = new CompositionContainer(assemblyCatalog);
            // These explicit exports let MEF parts import the running application, the engine and
            // the command, which the catalog cannot create on its own.
            container.ComposeExportedValue<BootstrapperApplication>(this);
            container.ComposeExportedValue(Engine);
            container.ComposeExportedValue(Command);
            var logger = new Logger(Engine);
            container.ComposeExportedValue<ILogger>(logger);
            var data = BootstrapperApplicationData.Load();
            
            var bundle = data.Bundle;
            // Filtering happens before the bundle is logged and exported, so both the log and
            // every importer see the filtered package set.
            bundle.FilterBasedOnOSBitness(Engine.EvaluateCondition("VersionNT64"));
            logger.Log(new {
                               bundle.Name,
                               bundle.UpgradeCode,
                               Packages = bundle.Packages.Values.OrderBy(p => p.Id).ToArray()
            });

            container.ComposeExportedValue(bundle);
            return container;
        }
        #endregion
    }
}
