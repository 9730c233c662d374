/*
 * Provides toolbar state for a user name, cloud and local projects, and the selected project. Its
 * setters ignore values equal to the current one, and also raise notifications for the properties
 * derived from them. Help opens a product web page, and RightPanelManager is looked up from IoC.
 */
using System.Collections.ObjectModel;
using System.Diagnostics;
using Caliburn.Micro;
using FiberizerWeb.ViewModels.Api;

namespace FiberizerWeb.ViewModels
{
    public class ProjectToolbarViewModel : PropertyChangedBase
    {
        private string _userName;

        private ObservableCollection<ApiProjectViewModel> _cloudProjects;

        private ApiProjectViewModel _localProject;

        private ApiProjectViewModel _selectedProject;

        public ProjectToolbarViewModel()
        {
        }

        public bool IsOfsModeEnabled
        {
            // Always false.
            get { return false; }
        }

        public string UserName
        {
            get { return _userName; }
            set
            {
                if (value == _userName) return;
                _userName = value;
                NotifyOfPropertyChange(() => UserName);
            }
        }

        public bool IsCloudSingIn
        {
            // True as soon as any CloudProjects collection is assigned, even an empty one. This is
            // why the CloudProjects setter also re-announces it.
            get { return CloudProjects != null; }
        }

        public ObservableCollection<ApiProjectViewModel> CloudProjects
        {
            get { return _cloudProjects; }
            set
            {
                if (Equals(value, _cloudProjects)) return;
                _cloudProjects = value;
                NotifyOfPropertyChange(() => CloudProjects);
                NotifyOfPropertyChange(() => IsCloudSingIn);
            }
        }

        public ObservableCollection<ApiProjectViewModel> LocalProjects
        {
            // Returns a new one-item collection on every read, holding LocalProject even when that
            // is null.
            get { return new ObservableCollection<ApiProjectViewModel> {LocalProject}; }
        }

        public ApiProjectViewModel LocalProject
        {
            get { return _localProject; }
            set
            {
                if (Equals(value, _localProject)) return;
                _localProject = value;
                NotifyOfPropertyChange(() => LocalProject);
                // LocalProjects is derived from LocalProject, so it is re-announced whenever
                // LocalProject changes.
                NotifyOfPropertyChange(() => LocalProjects);
            }
        }

        public ApiProjectViewModel SelectedProject
        {
            get { return _selectedProject; }
            set
            {
                if (Equals(value, _selectedProject)) return;
                _selectedProject = value;
                NotifyOfPropertyChange(() => SelectedProject);
            }
        }

        /// <summary>
        /// The setter ignores a value equal to the current one, so this method is the way to make
        /// bindings re-read the same SelectedProject instance.
        /// </summary>
        public void NotifySelectedProject()
        {
            NotifyOfPropertyChange(() => SelectedProject);
        }

        public void Help()
        {
            // Opens the product page through Process.Start.
            Process.Start("https://www.vendor.example/products/fiberizer-desktop-plus");
        }

        public RightPanelManagerViewModel RightPanelManager
        {
            // Resolved from IoC on every read instead of being stored.
            get { return IoC.Get<RightPanelManagerViewModel>(); }
        }
    }
}
