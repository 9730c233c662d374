/*
 * Updates a report in place from a changeset; a null changeset leaves the report unchanged.
 */
namespace FiberizerApi.Shared.Models.OpticalTester
{
    public static class ApiOpticalTesterEx
    {
        public static void UpdateWithApiChangeset(this ApiOpticalTester apiOpticalTester,
                                                               ApiOpticalTesterChangeset changeset)
        {
            if (changeset == null)
                return;

            // Copied even when null, so null identifiers in the changeset clear the report's
            // values.
            apiOpticalTester.JobId = changeset.JobId;
            apiOpticalTester.CableId = changeset.CableId;
            apiOpticalTester.FiberId = changeset.FiberId;

            // Tables are kept unless the changeset supplies new ones.
            if (changeset.Tables != null)
            {
                apiOpticalTester.Tables = changeset.Tables;
            }
        }
    }
}
