/*
 * Wraps one optical tester sweep table row as a read-only item that exposes the row's values
 * directly. IsPass is null when the row has no budget; otherwise a loss at or below the budget
 * passes, e.g. 3.2 dB against 3.5.
 */
namespace FiberizerWeb.DocumentManagement.Documents
{
    using AbstractUi.Document;

    using Caliburn.Micro;

    using FiberizerApi.Shared.Models.OpticalTester;

    public class FlexItem2 : PropertyChangedBase, IFlexItem
    {
        public ApiOpticalTesterSweepTableRow Row { get; }

        public string ChannelName => Row.ChannelName;

        public double WavelengthNm => Row.WavelengthNm;

        public double FrequencyThz => Row.FrequencyThz;

        public double LossDb => Row.LossDb;

        public double ReferenceDbm => Row.ReferenceDbm;

        public bool? IsPass => Row.BudgetDb == null ? (bool?)null : Row.LossDb <= Row.BudgetDb;

        public FlexItem2(ApiOpticalTesterSweepTableRow row)
        {
            Row = row;
        }
    }
}
