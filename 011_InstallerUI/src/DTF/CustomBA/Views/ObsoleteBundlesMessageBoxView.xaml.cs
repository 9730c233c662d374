/*
 * Window for the obsolete-bundles message. MEF creates a new instance per request and binds the
 * injected view model, whose Message stays empty until its Init is called.
 */
using System.ComponentModel.Composition;
using System.Windows;
using InstallerUI.ViewModels;

namespace InstallerUI.Views
{
    [Export("ObsoleteBundlesMessageBoxView", typeof(Window))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class ObsoleteBundlesMessageBoxView
    {
        [ImportingConstructor]
        public ObsoleteBundlesMessageBoxView(ObsoleteBundlesMessageBoxViewModel viewModel)
        {
            DataContext = viewModel;
            InitializeComponent();
        }
    }
}
