namespace FiberizerShared
{
    /// <summary>
    /// A file an upload left out, with the reason when it is known.
    /// </summary>
    public class SkippedFile
    {
        public SkippedFile(UploadFileModel file, FiberizerLocError? error = null)
        {
            Name = file.Name;
            Error = error;
        }

        public SkippedFile(UploadBidirFileModel bidirFile, FiberizerLocError? error = null)
            : this(bidirFile.AB, error)
        {
        }

        public string Name { get; set; }

        public FiberizerLocError? Error { get; set; }
    }
}
