/*
 * Describes one fiber at an ODF, optionally tied to a port. It combines a fiber, its cable and
 * module, and the ODF into a display name and a fiber key, and tracks whether the fiber is used.
 * DisplayName, DisplayNameParts and FiberKey are recomputed on every read from the current view
 * models. IsUsed is the only property that raises change notification.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using Caliburn.Micro;
using InventoryProj.Common.PCL.Models;
using InventoryProj.Common.PCL.Utils;

namespace FiberizerWeb.ViewModels
{
    public class OdfFiberPortInfoViewModel : PropertyChangedBase
    {
        private bool _isUsed;

        public FiberInfoViewModel FiberInfoViewModel { get; private set; }
        public OdfViewModel OdfViewModel { get; private set; }
        public Port Port { get; private set; }

        public string DisplayName => String.Join(": ", DisplayNameParts);

        /// <summary>
        /// Skips null or empty parts, so a missing port or an empty cable name drops out of the
        /// name. For example, cable "A", module 2, fiber 5 and ODF "B" with no port give "A: 2: 5:
        /// B". Numbers are formatted with the invariant culture, so the name does not change with
        /// the user's locale.
        /// </summary>
        public string[] DisplayNameParts => new[]
            {
                FiberInfoViewModel.OpticalCableViewModel.DisplayName,
                FiberInfoViewModel.FiberModule.Id.ToString(CultureInfo.InvariantCulture),
                FiberInfoViewModel.Fiber.ToString(CultureInfo.InvariantCulture),
                OdfViewModel.DisplayName,
                Port?.ToString()
            }
            .Where(x => !String.IsNullOrEmpty(x))
            .ToArray();

        public bool IsUsed
        {
            get
            {
                return _isUsed;
            }
            set
            {
                if (_isUsed == value)
                {
                    return;
                }

                _isUsed = value;
                NotifyOfPropertyChange(() => IsUsed);
            }
        }

        /// <summary>
        /// Built from the cable Id rather than its display name, together with the module Id and
        /// fiber number.
        /// </summary>
        public string FiberKey => FiberKeyExtensions.FiberKey(
            FiberInfoViewModel.OpticalCableViewModel.Id,
            FiberInfoViewModel.FiberModule.Id,
            FiberInfoViewModel.Fiber
        );

        /// <summary>
        /// Port defaults to null for a fiber without a port. All three references are set only
        /// here.
        /// </summary>
        public OdfFiberPortInfoViewModel(
            FiberInfoViewModel fiberInfoVm,
            OdfViewModel odfVm,
            Port port = null
        )
        {
            FiberInfoViewModel = fiberInfoVm;
            OdfViewModel = odfVm;
            Port = port;
        }
    }
}
