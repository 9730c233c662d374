namespace FiberizerShared
{
    /// <summary>
    /// The two traces of a bidirectional measurement, from end A and from end B.
    /// </summary>
    public class UploadBidirFileModel
    {
        public UploadFileModel AB { get; set; }

        public UploadFileModel BA { get; set; }
    }
}
