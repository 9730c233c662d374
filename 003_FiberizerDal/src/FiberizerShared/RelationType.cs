namespace FiberizerShared
{
    /// <summary>
    /// Kinds of relations between files (Relation.Type). Names of several generations stand for the same kind: they share its value.
    /// </summary>
    public enum RelationType : byte
    {
        NoRelation = 0,
        Independent = 1,
        /// <summary>The traces of the two ends of a fibre (left: from A, right: from B).</summary>
        Bidir = 2,
        /// <summary>A bidir file and its trace from A.</summary>
        BidirSourceAB = 3,
        /// <summary>A bidir file and its trace from B.</summary>
        BidirSourceBA = 4,
        /// <summary>A PDF and a SOR file that was embedded in it.</summary>
        PdfContainsSor = 5,
        /// <summary>A generated report and a file it was made from.</summary>
        Report = 6,
        ExcelStreamTestCaseHasOtdrFile = 7,
        CompareManySource = 8,
        SchemeHasFile = 9,
        /// <summary>A scheme or link map and the SOR file simulated from it.</summary>
        TrackToSor = 10,
        LinkMapHasSor = 11,
        Cable = 12,
        Containment = 13,

        NotDefinedYet = NoRelation,
        Bidirectional = Bidir,
        Bidirectionality = Bidir,
        BidirectionalSet = Bidir,
        ChainEndPair = Bidir,
        OneToOne = Bidir,
        BidirHasFirst = BidirSourceAB,
        BidirHasSecond = BidirSourceBA,
        TtPdfEmbedded = PdfContainsSor,
        SorToPdf = PdfContainsSor,
        Pdf = Report,
        CompareMany = CompareManySource,
        AssignFileWithLinkMap = LinkMapHasSor,
    }

    public static class RelationTypeEx
    {
        public static RelationType ToRelationType(this byte type)
        {
            return (RelationType)type;
        }

        public static RelationType ToRelationType(this int type)
        {
            return (RelationType)type;
        }

        public static bool IsBidirSource(this RelationType type)
        {
            return type == RelationType.BidirSourceAB || type == RelationType.BidirSourceBA;
        }

        public static bool IsExcelSource(this RelationType type)
        {
            return type == RelationType.ExcelStreamTestCaseHasOtdrFile;
        }

        public static bool IsPdfEmbeddedOrGenerated(this RelationType type)
        {
            return type == RelationType.PdfContainsSor || type == RelationType.Report;
        }

        public static bool IsCompareManySource(this RelationType type)
        {
            return type == RelationType.CompareManySource;
        }

        public static bool IsSchemeSourceOrGeneratedFromScheme(this RelationType type)
        {
            return type == RelationType.SchemeHasFile || type == RelationType.TrackToSor;
        }

        public static bool IsCableInstanceSor(this RelationType type)
        {
            return type == RelationType.Cable;
        }

        public static bool IsSorGenerated(this RelationType type)
        {
            return type == RelationType.TrackToSor;
        }
    }
}
