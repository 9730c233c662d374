/*
 * View model for one bootstrapper package row, exported through MEF with a fresh instance per
 * import. It holds the package, its initial state, the installed version and the offered install
 * options. Assigning SelectedInstallOption recomputes three text-visibility flags and the header
 * decoration, and each of those raises a change notice only when its value actually changes.
 * VersionInstalled does not notify and is read only when an option is selected, so it must be set
 * before SelectedInstallOption.
 */
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using InstallerUI.Infrastructure;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace InstallerUI.ViewModels
{
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [DebuggerDisplay("{Package.Id}")]
    public class PackageViewModel : NotifyPropertyChangedBase
    {
        public Package Package { get; set; }

        public PackageState InitialState { get; set; }

        public string VersionInstalled { get; set; }

        /// <summary>
        /// True only with two or more options; an array holding a single option gives false,
        /// because there is nothing to choose.
        /// </summary>
        public bool IsEnabled => InstallOptions != null && 1 < InstallOptions.Length;


        private string _headerTextDecorations;
        public string HeaderTextDecorations
        {
            get { return _headerTextDecorations; }
            set
            {
                // Skipping equal values avoids change notices that would cause needless binding
                // updates.
                if (value == _headerTextDecorations)
                    return;
                _headerTextDecorations = value;
                OnPropertyChanged("HeaderTextDecorations");
            }
        }


        private bool _removeTextShown;

        public bool RemoveTextShown
        {
            get { return _removeTextShown; }
            set
            {
                if (value == _removeTextShown)
                    return;
                _removeTextShown = value;
                OnPropertyChanged("RemoveTextShown");
            }
        }


        private bool _installTextShown;

        public bool InstallTextShown
        {
            get { return _installTextShown; }
            set
            {
                if (value == _installTextShown)
                    return;
                _installTextShown = value;
                OnPropertyChanged("InstallTextShown");
            }
        }


        private bool _installedTextShown;


        public bool InstalledTextShown
        {
            get { return _installedTextShown; }
            set
            {
                if (value == _installedTextShown)
                    return;
                _installedTextShown = value;
                OnPropertyChanged("InstalledTextShown");
            }
        }

        private InstallOption[] _installOptions;
        public InstallOption[] InstallOptions
        {
            get { return _installOptions; }
            set
            {
                // This is a reference comparison, so a new array with the same contents still
                // notifies.
                if (_installOptions == value)
                    return;
                _installOptions = value;
                OnPropertyChanged("InstallOptions");
                // IsEnabled is computed from InstallOptions, so its change is raised here; without
                // this, bindings would keep a stale value.
                OnPropertyChanged("IsEnabled");
            }
        }

        /// <summary>
        /// The setter does not run for this default, so the flags stay false and
        /// HeaderTextDecorations stays null until the first assignment.
        /// </summary>
        private InstallOption _selectedInstallOption = InstallOption.Skip;
        public InstallOption SelectedInstallOption
        {
            get { return _selectedInstallOption; }
            set
            {
                // There is no equality check, so every assignment reruns the updates and raises
                // the change notice.
                _selectedInstallOption = value;
                UpdateRemoveText();
                UpdateInstallText();
                UpdateInstalledText();
                HeaderTextDecorations = _selectedInstallOption == InstallOption.Skip ? "Strikethrough" : null;
                OnPropertyChanged("SelectedInstallOption");
            }
        }

        private void UpdateRemoveText()
        {
            // Downgrade and Update are in both lists, so Update shows both the remove and install
            // texts, while Remove shows only the remove text.
            foreach (var item in new[] { InstallOption.Remove, InstallOption.Downgrade, InstallOption.Update })
                if (item == SelectedInstallOption)
                {
                    RemoveTextShown = true;
                    return;
                }
            RemoveTextShown = false;
        }

        private void UpdateInstalledText()
        {
            // Example: with version "1.0" and Skip selected this is true; with Install selected it
            // is false.
            InstalledTextShown = !string.IsNullOrEmpty(VersionInstalled) && SelectedInstallOption == InstallOption.Skip;
        }

        private void UpdateInstallText()
        {
            foreach (var item in new[] { InstallOption.Install, InstallOption.Downgrade, InstallOption.Update })
                if (item == SelectedInstallOption)
                {
                    InstallTextShown = true;
                    return;
                }
            InstallTextShown = false;
        }
    }
}
