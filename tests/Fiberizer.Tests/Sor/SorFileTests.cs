/*
 * Tests SOR byte round trips: a saved and loaded trace must save to identical bytes, and a single
 * flipped bit must fail the checksum. A vendor block must survive loading and saving, and files
 * without an IITParams or KeyEvents block must still be written correctly. Load reads a byte
 * array, with checksum checking switched off unless it is requested.
 */
using System.IO;
using System.Linq;
using Brasazo.SorExaminer;
using Brasazo.SorExaminer.OtdrDataFormat;
using Brasazo.SorExaminer.OtdrDataFormat.IO;
using Brasazo.SorExaminer.OtdrDataFormat.Structures;
using Xunit;

namespace Fiberizer.Tests.Sor
{
    public class SorFileTests
    {
        private static OtdrDataKnownBlocks Load(byte[] file, bool checksum = false)
        {
            return OtdrDataKnownBlocks.Load(new MemoryStream(file), checksum);
        }

        [Fact]
        public void SimulatedTraceSavedAndLoadedGivesTheSameBlocks()
        {
            var original = SimulatedSor.Blocks();
            var file = SimulatedSor.ToBytes(original);

            var loaded = Load(file, checksum: true);

            Assert.Equal(original.DataPoints.DataPointGroups.Single().Points, loaded.DataPoints.DataPointGroups.Single().Points);
            Assert.Equal(original.KeyEvents.KeyEvents.Select(e => e.EventPropagationTime), loaded.KeyEvents.KeyEvents.Select(e => e.EventPropagationTime));
            // Saving the loaded blocks must give back the exact original bytes, not just equal
            // points and events.
            Assert.Equal(file, SimulatedSor.ToBytes(loaded));
        }

        [Fact]
        public void FileWithOneByteChangedFailsTheChecksumCheck()
        {
            var file = SimulatedSor.ToBytes(SimulatedSor.Blocks());
            // Flips the lowest bit of the middle byte, so loading with checksum:true must throw
            // SorFormatException.
            file[file.Length / 2] ^= 1;

            Assert.Throws<SorFormatException>(() => Load(file, checksum: true));
        }

        [Fact]
        public void UnknownBlockSurvivesLoadAndSave()
        {
            var simulated = new OtdrReader(new MemoryStream(SimulatedSor.ToBytes(SimulatedSor.Blocks()))).Data;
            var vendor = new OtdrBlock(typeof(SpecialProprietaryBlock), new MapInfo { BlockId = "Vendor", BlockRevisionNumber = 3 },
                new SpecialProprietaryBlock { Data = new byte[] { 1, 2, 3 } });
            // The file is rebuilt from the raw simulated blocks, dropping IITParams and adding a
            // vendor block of revision 3 that holds 1, 2, 3.
            var file = SimulatedSor.ToBytes(new OtdrDataKnownBlocks(new OtdrData(simulated.Blocks.Where(b => b.Id != "IITParams").Concat(new[] { vendor }))));

            // Passes through the known-blocks model, then reads the raw blocks again to find the
            // vendor block.
            var resaved = new OtdrReader(new MemoryStream(SimulatedSor.ToBytes(Load(file)))).Data;

            var block = resaved.Blocks.Single(b => b.Id == "Vendor");
            Assert.Equal(new byte[] { 1, 2, 3 }, ((SpecialProprietaryBlock)block.Body).Data);
            Assert.Equal(3, block.RevisionNumber);
            // A SOR without the IITParams block is written without it, also through the program's model.
            Assert.Equal(file, SimulatedSor.ToBytes(Load(file)));
            Assert.Equal(file.Length, SorPersist.Load(file).ToBytes().Length);
            // The model's events are written into a SOR read without a KeyEvents block too.
            var sor = SorPersist.Load(SimulatedSor.ToBytes(SimulatedSor.Blocks()));
            // With the source's KeyEvents block removed, ToBytes must write the events from the
            // model, or the reloaded count would differ.
            sor.Source.KeyEvents = null;
            Assert.Equal(sor.KeyEvents.Count, SorPersist.Load(sor.ToBytes()).KeyEvents.Count);
        }

        [Fact]
        public void SorWhoseIitBlockHoldsItsDataPointsHashIsFromOurDevices()
        {
            var blocks = SimulatedSor.Blocks();
            // The stored hash matches the points at first. Incrementing one point changes the
            // computed hash, so the check then fails.
            blocks.IitParameters.DataPointsHash = blocks.GetDataPointsHash();

            var loaded = Load(SimulatedSor.ToBytes(blocks));

            Assert.True(loaded.IsTheSorDataFromOurDevices());
            loaded.DataPoints.DataPointGroups[0].Points[0]++;
            Assert.False(loaded.IsTheSorDataFromOurDevices());
        }
    }
}
