/*
 * Code-behind for a dialog that puts keyboard focus on one of six named input controls, chosen by
 * the view model's FocusColumnIndex, once after the controls are built and again on each
 * DataContext change.
 */
using System.Windows;
using System.Windows.Controls;
using FiberizerWeb.ViewModels.Dialogs;

namespace FiberizerWeb.Views.Dialogs
{
    public partial class EditOltsThresholdsDialogView
    {
        public EditOltsThresholdsDialogView()
        {
            InitializeComponent();

            // The DataContext may be set after construction, so focus is applied again when it
            // arrives.
            DataContextChanged += (sender, args) => SetFocus();
            SetFocus();
        }

        private void SetFocus()
        {
            var viewModel = DataContext as EditOltsThresholdsDialogViewModel;
            // Without this view model type, focus is left unchanged.
            if (viewModel == null)
            {
                return;
            }

            // Indices 0–5 map in order from Wavelength to Orl, and any other value focuses
            // nothing.
            switch (viewModel.FocusColumnIndex)
            {
                case 0:
                    Wavelength.Focus();
                    break;

                case 1:
                    LossMin.Focus();
                    break;

                case 2:
                    LossMax.Focus();
                    break;

                case 3:
                    PowerMin.Focus();
                    break;

                case 4:
                    PowerMax.Focus();
                    break;

                case 5:
                    Orl.Focus();
                    break;
            }
        }
    }
}
