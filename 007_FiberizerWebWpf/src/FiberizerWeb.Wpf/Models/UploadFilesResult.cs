using System;
using System.Collections.Generic;

namespace FiberizerShared
{
    // What an upload made: the new files (ApiFile JSON) and the files it left out.
    public class UploadFilesResult
    {
        public string UploadedApiFilesJson { get; set; }

        public List<SkippedFile> SkippedFiles { get; set; } = new List<SkippedFile>();
    }

    // What an upload of bidirectional pairs made: a collection per pair (ApiCollection JSON), the collection of the first
    // pair's A->B wavelength, and the pairs it left out.
    public class UploadBidirFilesResult
    {
        public string UploadedApiCollectionsJson { get; set; }

        public Guid? FirstAbWavelenCollection { get; set; }

        public List<SkippedFile> SkippedFiles { get; set; } = new List<SkippedFile>();
    }
}
