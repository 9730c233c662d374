namespace SchemeEditor.Infrastucture
{
    using System;
    using System.Linq;
    using SchemeEditor.ViewModels;

    internal class SchemeViewModelValidator
    {
        private readonly SchemeViewModel _schemeViewModel;

        public SchemeViewModelValidator(SchemeViewModel schemeViewModel)
        {
            if (schemeViewModel == null)
            {
                throw new ArgumentNullException();
            }

            _schemeViewModel = schemeViewModel;
            _schemeViewModel.TopologyChanged += OnSchemeTopologyChanged;
        }

        private void OnSchemeTopologyChanged(object sender, EventArgs e)
        {
            if (_schemeViewModel.SkipTopologyChangedEvent)
            {
                return;
            }

            Validate();
        }

        /// <summary>
        /// All OTDRs share one verdict: zero or one is valid, two or more makes every one invalid,
        /// so removing the extra one clears the flag on the rest.
        /// </summary>
        public void ValidateNumberOfOtdrs()
        {
            var otdrs = _schemeViewModel.Equipment.OfType<OtdrViewModel>().ToList();
            var isItemValid = otdrs.Count < 2;
            foreach (var otdrItem in otdrs)
            {
                otdrItem.IsValid = isItemValid;
            }
        }

        public void ValidateConnections()
        {
            foreach (var connection in _schemeViewModel.Connections)
            {
                connection.UpdateIsValid();
            }
        }

        public void Validate()
        {
            ValidateNumberOfOtdrs();
            ValidateConnections();
        }
    }
}
