using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Brasazo.SorExaminer.OtdrDataFormat.IO;
using Brasazo.SorExaminer.OtdrDataFormat.Structures;
using Brasazo.SharedCommons.SorSerialization;

namespace Brasazo.SorExaminer.OtdrDataFormat
{
    /// <summary>   Otdr data known blocks. </summary>
    public class OtdrDataKnownBlocks
    {
        /// <summary>   Gets or sets the revision number of the IIT parameters block. </summary>
        ///
        /// <value> The iit parameters block revision number. </value>
        private int? _iitParametersBlockRevisionNumber;

        #region Known blocks

        /// <summary>   Gets or sets infomation about the iit events. </summary>
        ///
        /// <value> Information about the iit events. </value>
        public IitEventsBlock IitEvents { get; set; }

        /// <summary>   Gets or sets information about the iit parameters. </summary>
        ///
        /// <value> Information about the iit parameters. </value>
        public IitParametersBlock IitParameters { get; set; }

        /// <summary>   Gets or sets information about the measure parameters. </summary>
        ///
        /// <value> Information about the measure parameters. </value>
        public MeasureParametersBlock MeasureParameters { get; set; }

        /// <summary>   Gets or sets information about the RFTS events. </summary>
        ///
        /// <value> Information about the RFTS events. </value>
        public RftsEventsBlock RftsEvents { get; set; }

        /// <summary>   Gets or sets information about the RFTS parameters. </summary>
        ///
        /// <value> Information about the RFTS parameters. </value>
        public RftsParametersBlock RftsParameters { get; set; }

        /// <summary>
        /// Gets or sets the additional general information about link embedded to SOR file.
        /// </summary>
        ///
        /// <value> The embedded data. </value>
        public EmbeddedDataBlock EmbeddedData { get; set; }

        public DataPointsBlock DataPoints { get; set; }
        public FixedParametersBlock FixedParameters { get; set; }
        public GeneralParametersBlock GeneralParameters { get; set; }
        public KeyEventsBlock KeyEvents { get; set; }
        public LinkParametersBlock LinkParameters { get; set; }
        public SupplierParametersBlock SupplierParameters { get; set; }

        /// <summary>   Dictionary of unknown. </summary>
        private readonly Dictionary<string, OtdrBlock> _unknown = new Dictionary<string, OtdrBlock>();

        #endregion

        public OtdrDataKnownBlocks()
        { }

        /// <summary>   Constructor. </summary>
        ///
        /// <param name="data"> The Otdr data. </param>
        public OtdrDataKnownBlocks(OtdrData data)
        {
            // REQUIRED blocks.
            AssertMandatoryBlockExistence<FixedParametersBlock>(data);
            AssertMandatoryBlockExistence<GeneralParametersBlock>(data);

            if (!Exists<KeyEventsBlock>(data) && !Exists<DataPointsBlock>(data))
            {
                throw new SorFormatException($"Either Key Events Block or Data Points Block is a required. SOR reader couldn't have found both.");
            }

            //------------------------------------------------------------------
            IitEvents = data.GetBlock(IitEventsBlock.Default);
            IitParameters = data.GetBlock(IitParametersBlock.Default);
            MeasureParameters = data.GetBlock(MeasureParametersBlock.Default);
            RftsEvents = data.GetBlock(RftsEventsBlock.Default);
            RftsParameters = data.GetBlock(RftsParametersBlock.Default);
            EmbeddedData = data.GetBlock(EmbeddedDataBlock.Default);

            //------------------------------------------------------------------
            DataPoints = data.GetBlock(DataPointsBlock.Default);
            FixedParameters = data.GetBlock(FixedParametersBlock.Default);
            GeneralParameters = data.GetBlock(GeneralParametersBlock.Default);
            KeyEvents = data.GetBlock(KeyEventsBlock.Default);
            LinkParameters = data.GetBlock(LinkParametersBlock.Default);
            SupplierParameters = data.GetBlock(SupplierParametersBlock.Default);

            //------------------------------------------------------------------
            foreach (var block in data.Blocks)
            {
                var knownBlock = KnownBlocks.GetId(block.BlockType);
                if (knownBlock == null)
                {
                    _unknown[block.Id] = block;
                }
            }

            FixKnownIssuesAfterReading();

            //------------------------------------------------------------------
            var iitParametersBlock = data.GetBlockData(typeof(IitParametersBlock));
            this._iitParametersBlockRevisionNumber = iitParametersBlock?.RevisionNumber;
        }

        public byte[] this[string name] => ((SpecialProprietaryBlock)_unknown[name].Body).Data;

        /// <summary>   Asserts the matching mandatory block existence. </summary>
        ///
        /// <exception cref="SorFormatException">   Thrown when the Sor Format error condition occurs. </exception>
        ///
        /// <typeparam name="T">    Generic type parameter. </typeparam>
        /// <param name="reader">   The reader. </param>
        private static void AssertMandatoryBlockExistence<T>(OtdrData reader)
        {
            if (!Exists<T>(reader))
            {
                throw new SorFormatException("SOR reader couldn't have found '" + typeof(T).Name + "' block");
            }
        }

        private static bool Exists<T>(OtdrData reader)
        {
            return reader.TryGetBlock(out T dummy);
        }

        /// <summary>
        /// Fixes known issues in the data after reading.
        /// </summary>
        private void FixKnownIssuesAfterReading()
        {
            // AcquisitionOffset in fixed parameters is set 0 although the front panel offset is known.
            if (FixedParameters != null && FixedParameters.AcquisitionOffset == 0 &&
                FixedParameters.AcquisitionOffsetDistance == 0 &&
                FixedParameters.FrontPanelOffset > 0)
            {
                FixedParameters.AcquisitionOffset = -FixedParameters.FrontPanelOffset;
            }
        }

        /// <summary>
        /// <para> Calculate hash of first 100 data points (max) of DataPoints block. </para>
        /// </summary>
        public byte[] GetDataPointsHash()
        {
            var allDataPoints = DataPoints.DataPointGroups.SelectMany(x => x.Points).ToList();
            int maxSize = allDataPoints.Count >= 100 ? 100 : allDataPoints.Count;

            byte[] buffArray = new byte[maxSize * 2];
            var buffArrayPos = 0;

            for (int i = 0; i < maxSize; i++)
            {
                ushort leftPoint = (i == 0) ? allDataPoints[maxSize - 1] : allDataPoints[i - 1];
                ushort rightPoint = (i == maxSize - 1) ? allDataPoints[0] : allDataPoints[i + 1];

                ushort hashNumber = (ushort)(allDataPoints[i] + leftPoint - rightPoint);

                var hashNumberBytes = BitConverter.GetBytes(hashNumber);

                buffArray[buffArrayPos] = hashNumberBytes[0];
                buffArray[buffArrayPos + 1] = hashNumberBytes[1];

                buffArrayPos += 2;
            }

            return MD5.GetHash(buffArray);
        }

        /// <summary>
        /// Checks the sor file generated by us (OTDR or AFL)
        /// </summary>
        public bool IsTheSorDataFromOurDevices()
        {
            if (IitParameters != null && _iitParametersBlockRevisionNumber >= 215)
            {
                var dataPointsHash = IitParameters.DataPointsHash;

                if (dataPointsHash.Any(x => x != 0))
                {
                    return GetDataPointsHash().SequenceEqual(dataPointsHash);
                }
            }

            //------------------------------------------------------------------
            if (SupplierParameters.SupplierName == null ||
                IitParameters == null ||
                SupplierParameters.Other == null) return false;


            if (!new[] { "AFS", "Agizer", "HandyLan", "IIT", "IntellitySystems", "ZCTT", "BrasaZo", "VeEx", "VeEX", "" }.Contains(SupplierParameters.SupplierName))
                return false;

            double inDataPulseWidth = FixedParameters.PulseWidths[0];

            // In most cases, the value of the first pulse widths contains incorrect data.
            double prCalcDataPulseWidth = IitParameters.ActualTp0 != 0 && inDataPulseWidth <= 12000 ?
                IitParameters.ActualTp0 / 5.0 :
                inDataPulseWidth;

            double PulseWidthTolerance = prCalcDataPulseWidth * 0.05 + 2;
            if (!((IitParameters.ActualTp0 != 0) && Math.Abs(inDataPulseWidth - prCalcDataPulseWidth) <= PulseWidthTolerance))
                return false;


            if (SupplierParameters.Other != null)
            {
                var startIndex = SupplierParameters.Other.IndexOf('[');
                var endIndex = SupplierParameters.Other.IndexOf(']');

                if (startIndex != -1 && endIndex != -1 && endIndex > startIndex)
                {
                    if (SupplierParameters.Other[startIndex + 1] == '6')
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>   Saves the given output. </summary>
        ///
        /// <param name="output">   The output. </param>
        public void Save(Stream output)
        {
            Save(new System.IO.BinaryWriter(output));
        }

        /// <summary>   Saves the given output. </summary>
        ///
        /// <param name="w">    A BinaryWriter to process. </param>
        public void Save(System.IO.BinaryWriter w)
        {
            GeneralParameters.Language = LanguageCode.Utf8;
            var s = new LorvarelSerializer(new SharedCommons.SorSerialization.BinaryWriter(w, GeneralParameters.Language.GetEncoding()), new FixDistancesContext(FixedParameters));

            foreach (OtdrBlock item in OtdrWriter.UpdateBlocks(new object[]
            {
                GeneralParameters,
                SupplierParameters, FixedParameters,
                KeyEvents,
                LinkParameters,
                DataPoints,
                IitEvents, IitParameters, MeasureParameters, RftsEvents, RftsParameters,
                EmbeddedData
            }.Where(o => o != null).Select(o => new OtdrBlock(o)).Concat(_unknown.Values), -1))
            {
                s.Serialize(item.Body, item.RevisionNumber);
            }
        }

        public static OtdrDataKnownBlocks Load(Stream inputStream, bool checksum = false)
        {
            var lorvarel = new OtdrReader(inputStream);
            if (checksum && !lorvarel.ChecksumIsCorrect)
            {
                throw new SorFormatException("Checksum is not correct!");
            }
            return new OtdrDataKnownBlocks(lorvarel.Data);
        }
    }
}
