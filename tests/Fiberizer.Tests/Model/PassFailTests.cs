/*
 * Checks the OTDR and OLTS threshold checkers against the simulated SOR, whose first event loses
 * 0.3 dB and whose end-to-end loss is 2.0 dB. Both checkers are built from one UserSettingsData
 * object, and changing that object afterwards changes their verdicts. It also checks the averaged
 * pass/fail and the maximum threshold of an OLTS report row measured in both directions.
 */
using Brasazo.SorExaminer;
using Brasazo.SorExaminer.EventsTable;
using FiberizerApi.Shared.Models.OpticalTester;
using FiberizerShared;
using Xunit;

namespace Fiberizer.Tests.Model
{
    public class PassFailTests
    {
        [Fact]
        public void LossesOverTheirThresholdsFail()
        {
            var sor = SorPersist.Load(SimulatedSor.ToBytes(SimulatedSor.Blocks()));
            // Pass/fail is enabled for the OTDR only at this point. The OLTS flag is set further
            // down, before the OLTS checker is built.
            var settings = new UserSettingsData { EnableOtdrPassFail = true, PassFailConnectorLossActive = true, PassFailTotalLossActive = true };
            settings.PassFailOtdrThresholds[1550] = new PassFailOtdrThresholds { ConnectorLoss = 0.25, TotalLoss = 2.5 };
            var otdr = new OtdrThresholdChecker(new OtdrThresholdChekerSettings(settings));
            var connector = sor.KeyEvents[0];

            // The 0.3 dB connector is over the 0.25 dB limit, so it fails.
            Assert.False(otdr.IsPass(OtdrThresholdMode.Event, sor.Span.HasEvent(0), connector.EventLoss, sor.NominalWavelength, connector.IsEndOfFiber, connector.IsReflective));
            // The 2.0 dB end-to-end loss is under the 2.5 dB total limit, so it passes.
            Assert.True(otdr.IsPass(OtdrThresholdMode.TotalLoss, null, sor.EndToEndLoss, sor.NominalWavelength, false, false));
            // The limit is raised on the settings object the checker was built from. The next
            // check passes without rebuilding the checker.
            settings.PassFailOtdrThresholds[1550].ConnectorLoss = 0.5;
            Assert.True(otdr.IsPass(OtdrThresholdMode.Event, sor.Span.HasEvent(0), connector.EventLoss, sor.NominalWavelength, connector.IsEndOfFiber, connector.IsReflective));

            settings.EnableOltsPassFail = true;
            var olts = new OltsThresholdChecker(new OltsThresholdChekerSettings(settings));
            var threshold = new OltsThreshold();
            threshold.LossThreshold.Max.IsEnabled = true;
            threshold.LossThreshold.Max.Value = 1.5;
            olts.CheckerSettings.SetOltsThresholds(new[] { new System.Collections.Generic.KeyValuePair<string, OltsThreshold>("1550", threshold) });

            // 2.0 dB is over the 1.5 dB maximum at 1550 nm.
            Assert.False(olts.IsPassOlts(OltsThresholdMode.Loss, sor.EndToEndLoss, "1550"));
            Assert.True(olts.IsPassOlts(OltsThresholdMode.Loss, 1.2, "1550"));
            // No threshold is set for 1310 nm, so the result is null rather than a pass or a fail.
            Assert.Null(olts.IsPassOlts(OltsThresholdMode.Loss, 1.2, "1310"));

            // An OLTS report row of both directions, 3 dB lost each way: the average fails as they do, against the loss limit.
            var value = new ApiOpticalTesterValue
            {
                Ab = new ApiOpticalTesterData { InsertionLossdB = -3, ReferencePowerdBm = -5 },
                Ba = new ApiOpticalTesterData { InsertionLossdB = -3, ReferencePowerdBm = -5 }
            };
            // Each direction has an insertion loss of 3 dB, which is over the 1.5 dB maximum, so
            // the average fails.
            Assert.False(new FiberizerReport.ReportOpticalTesterData2("1550", 0, value, olts).AveragePass);
            // The row reports the 1.5 dB maximum set above for "1550".
            Assert.Equal(1.5, new FiberizerReport.ReportOpticalTesterData("1550", 0, value, olts).MaxThreshold);
        }
    }
}
