/*
 * Tracks two panels on the right side: a main panel that is never left null, and an optional
 * overlapping panel shown while its result is awaited. Opening an overlapping panel cancels any
 * one already shown. Every change of the overlapping panel also raises the derived
 * IsSettingsOpened flag.
 */
using System;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Caliburn.Micro;
using FiberizerWeb.ViewModels.RightPanel;

namespace FiberizerWeb.ViewModels
{
    public class RightPanelManagerViewModel : PropertyChangedBase
    {
        public object RightPanelViewModel { get; private set; }

        public OverlapRightPanelViewModel OverlapRightPanelViewModel { get; private set; }

        public void SetRightPanel(object viewModel)
        {
            // Null becomes the shared empty panel, so the bound view always has a model.
            RightPanelViewModel = viewModel ?? EmptyRightPanelViewModel.Instance;
            NotifyOfPropertyChange(() => RightPanelViewModel);
        }

        private void SetOverlapRightPanel(OverlapRightPanelViewModel viewModel)
        {
            OverlapRightPanelViewModel = viewModel;
            NotifyOfPropertyChange(() => OverlapRightPanelViewModel);
            // IsSettingsOpened is computed from the overlapping panel, so it must be re-announced
            // here.
            NotifyOfPropertyChange(() => IsSettingsOpened);
        }

        public void CloseIfOpenOverlapRightPanel()
        {
            if (OverlapRightPanelViewModel != null)
            {
                OverlapRightPanelViewModel.Cancel();
                SetOverlapRightPanel(null);
            }
        }

        /// <summary>
        ///   <c>true</c> если панель настроек открыта.
        ///   При попытке записи вызывается показ настроек
        /// </summary>
        public bool IsSettingsOpened
        {
            get
            {
                return OverlapRightPanelViewModel is SettingsRightPanelViewModel;
            }
            set
            {
                // The assigned value is ignored; any write asks the shell to show settings.
                IoC.Get<ShellViewModel>().ShowSettings();
            }
        }

        public async Task<bool> ShowOverlapRightPanel(OverlapRightPanelViewModel viewModel, bool autoClose = true)
        {
            var result = false;
            try
            {
                CloseIfOpenOverlapRightPanel();
                SetOverlapRightPanel(viewModel);
                result = await viewModel.Result;
                return result;
            }
            finally
            {
                // result stays false if awaiting throws, so a failed or false-returning panel is
                // closed even when autoClose is false; only a true result with autoClose false
                // leaves it open.
                if (autoClose || !result)
                {
                    // закрываем только если мы отображали панель для данного view model
                    if (viewModel == OverlapRightPanelViewModel)
                    {
                        SetOverlapRightPanel(null);
                    }
                }
            }
        }
    }
}
