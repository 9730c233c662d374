/*
 * Base dialog screen for Caliburn.Micro. Each attached view gets Return bound to Ok and Escape
 * bound to Cancel, and closing goes through Deactivate(true). IsOkPressed records whether the
 * dialog was closed by Ok or ForceOk rather than by Cancel, and is reset to false each time a view
 * is attached.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Interactivity;
using Languages;

namespace Fiberizer.Common
{
    public class ScreenDialogViewModel : Caliburn.Micro.Screen
    {
        #region Fields

        private bool _isOkPressed;
        private bool _canOk;
        #endregion

        #region Constructors

        public ScreenDialogViewModel()
        {
            DisplayName = string.Empty;
        }

        #endregion

        protected override void OnViewAttached(object view, object context)
        {
            base.OnViewAttached(view, context);

            IsOkPressed = false;

            // Only views that are DependencyObjects can host behaviors; other views get no key
            // handling.
            if (view is DependencyObject dependencyObject)
            {

                // The behaviors take method names as strings; nameof keeps them matched to Ok and
                // Cancel.
                var okOnKeyDownExecuteMethodBehavior = new OnKeyDownExecuteMethodBehavior
                {
                    Key = Key.Return,
                    ExecuteMethod = nameof(Ok)
                };

                var cancelOnKeyDownExecuteMethodBehavior = new OnKeyDownExecuteMethodBehavior
                {
                    Key = Key.Escape,
                    ExecuteMethod = nameof(Cancel)
                };

                Interaction.GetBehaviors(dependencyObject).Add(okOnKeyDownExecuteMethodBehavior);
                Interaction.GetBehaviors(dependencyObject).Add(cancelOnKeyDownExecuteMethodBehavior);
            }
        }

        #region Properties

        public bool IsOkPressed
        {
            get => _isOkPressed;
            set
            {
                if (_isOkPressed == value)
                {
                    return;
                }

                _isOkPressed = value;
                NotifyOfPropertyChange(() => IsOkPressed);
            }
        }

        /// <summary>
        /// Derived dialogs may override this; while it is false, Ok does nothing.
        /// </summary>
        public virtual bool CanOk
        {
            get
            {
                return _canOk;
            }

            set
            {
                if (_canOk == value)
                {
                    return;
                }

                _canOk = value;
                NotifyOfPropertyChange(() => CanOk);
            }
        }



        #endregion

        #region Methods

        public virtual void Ok()
        {
            if (CanOk)
            {
                IsOkPressed = true;

                ((Caliburn.Micro.IDeactivate)this).Deactivate(true);
            }
        }

        /// <summary>
        /// Bypasses CanOk, so the dialog closes as accepted even when OK is disabled.
        /// </summary>
        public void ForceOk()
        {
            IsOkPressed = true;

            ((Caliburn.Micro.IDeactivate)this).Deactivate(true);
        }

        /// <summary>
        /// Leaves IsOkPressed as it is, so it reads false after a Cancel unless Ok ran before.
        /// </summary>
        public void Cancel()
        {
            ((Caliburn.Micro.IDeactivate)this).Deactivate(true);
        }

        #endregion
    }
}
