/*
 * Edits a loaded simulated SOR and turns the edits into a change set. The edits move the end event
 * 1000 owt earlier, add a comment to the first event, set a cable id and flip the span's end flag.
 * The change set is applied in two ways: to a deep clone taken before the edits, and to fresh SOR
 * blocks that are then written and loaded. Both results must carry the edited event times,
 * markers, loss, comment, flags, cable id and end-to-end loss.
 */
using System.Linq;
using Brasazo.SorExaminer;
using Brasazo.SorExaminer.DomainModel.Sor;
using Xunit;

namespace Fiberizer.Tests.Model
{
    public class ChangeSetTests
    {
        [Fact]
        public void ChangeSetAppliedToACopyGivesTheEditedTrace()
        {
            var edited = SorPersist.Load(SimulatedSor.ToBytes(SimulatedSor.Blocks()));
            // The clone is taken before any edit, so it starts from the unedited state that the
            // change set has to bring forward.
            var copy = edited.DeepClone();
            var end = edited.KeyEvents[1];
            var moved = end.EventPropagationTime - 1000;
            // The markers sit 2000 and 500 owt on each side of the moved event time.
            edited.KeyEvents[1] = end.Modify(edited, new Owt[] { moved - 2000, moved - 500, moved, moved + 500, moved + 2000 });
            edited.KeyEvents[0].Comment = "Patch panel";
            edited.CableId = "Cable 7";
            edited.Span.EndIncludesEventLoss = !edited.Span.EndIncludesEventLoss;

            var changeSet = edited.ToChangeSet();
            copy.UpdateWithChangeSet(changeSet);
            var blocks = SimulatedSor.Blocks();
            blocks.UpdateWithChangeSet(changeSet);

            // The same checks run against the clone patched in memory and against the patched
            // blocks after a write and load.
            foreach (var sor in new[] { copy, SorPersist.Load(blocks.ToBytes()) })
            {
                Assert.Equal(edited.KeyEvents.Select(e => e.EventPropagationTime.Value), sor.KeyEvents.Select(e => e.EventPropagationTime.Value));
                // Marker times are compared after rounding to whole units, so they can be checked
                // across the write and load.
                Assert.Equal(edited.KeyEvents[1].MarkerLocations.Select(m => System.Math.Round(m.Value)), sor.KeyEvents[1].MarkerLocations.Select(m => System.Math.Round(m.Value)));
                Assert.Equal(edited.KeyEvents[1].EventLoss.Value, sor.KeyEvents[1].EventLoss.Value, 3);
                Assert.Equal("Patch panel", sor.KeyEvents[0].Comment);
                // The moved end event must still be marked as the fibre's end after the change set
                // is applied.
                Assert.True(sor.KeyEvents[1].IsEndOfFiber);
                Assert.Equal("Cable 7", sor.CableId);
                Assert.Equal(edited.Span.EndIncludesEventLoss, sor.Span.EndIncludesEventLoss);
                Assert.Equal(edited.EndToEndLoss.Value, sor.EndToEndLoss.Value, 0.005); // the file keeps attenuations to 0.001 dB/km
            }
        }
    }
}
