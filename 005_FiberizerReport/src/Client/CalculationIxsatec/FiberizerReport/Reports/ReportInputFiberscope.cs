/*
 * Builds a report record for one fiberscope inspection from a FiberscopeData result and a combined
 * image. The constructor copies identifiers, the defect summary and the analysis parameters. It
 * also turns the conclusion into display text and a PASS/FAIL status, and wraps the data in an
 * ApiFiberscopeInfo. The supplied image is cut down the middle: the left half becomes
 * AnalyzedImage and the right half becomes OriginalImage, each re-encoded as JPEG.
 */
using Fiberizer.Common.Fiberscope;
using FiberizerApi.Shared;
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace FiberizerReport
{
    public class ReportFiberscopeInput : IReportInput
    {
        public string FileName { get; set; }

        public string Result { get; set; }
        public string Status { get; set; }

        public DefectSummary DefectSummary { get; set; }

        public AnalysisParam Analysis { get; set; }

        public byte[] OriginalImage { get; set; }
        public byte[] AnalyzedImage { get; set; }

        public string JobId { get; set; }
        public string CableId { get; set; }
        public string FiberId { get; set; }
        public string TraceId { get; set; }

        public int Index { get; set; }

        public ApiFiberscopeInfo Info { get; set; }

        public ReportFiberscopeInput(string fileName, FiberscopeData fiberscopeData, byte[] fullImage)
        {
            FileName = fileName;
            DefectSummary = fiberscopeData.DefectSummary;
            Analysis = fiberscopeData.Analysis;
            // Underscores in the conclusion's name are shown as spaces, e.g. a value named A_B
            // becomes "A B".
            Result = fiberscopeData.Conclusion.ToString().Replace('_', ' ');

            // Only a conclusion reading Pass or Fail, in any letter case, maps to a status; every
            // other conclusion leaves Status empty.
            if (Result.Equals("Pass", StringComparison.InvariantCultureIgnoreCase))
            {
                Status = "PASS";
            }
            else if (Result.Equals("Fail", StringComparison.InvariantCultureIgnoreCase))
            {
                Status = "FAIL";
            }
            else
            {
                Status = string.Empty;
            }

            JobId = fiberscopeData.JobId;
            CableId = fiberscopeData.CableId;
            FiberId = fiberscopeData.FiberId;
            TraceId = fiberscopeData.TraceId;

            Index = fiberscopeData.Index;

            Info = new ApiFiberscopeInfo(fiberscopeData);

            var images = SplitImages(fullImage);
            AnalyzedImage = images.Item1;
            OriginalImage = images.Item2;
        }

        /// <summary>
        /// Decodes the bytes with GDI+ and returns the left and right halves as JPEG byte arrays; a
        /// null array throws before any decoding.
        /// </summary>
        private Tuple<byte[], byte[]> SplitImages(byte[] imageBytes)
        {
            using (var imageStream = new MemoryStream(imageBytes, 0, imageBytes.Length))
            {
                Bitmap bitmap = new Bitmap(imageStream);
                // Integer division halves the width, so for an odd width such as 1001 both halves
                // are 500 pixels and the last column is dropped; both halves keep the source pixel
                // format.
                Bitmap leftBitmap = bitmap.Clone(new Rectangle(0, 0, bitmap.Width / 2, bitmap.Height), bitmap.PixelFormat);
                Bitmap rightBitmap = bitmap.Clone(new Rectangle(bitmap.Width / 2, 0, bitmap.Width / 2, bitmap.Height), bitmap.PixelFormat);

                using (var leftImageStream = new MemoryStream())
                using (var rightImageStream = new MemoryStream())
                {
                    leftBitmap.Save(leftImageStream, ImageFormat.Jpeg);
                    rightBitmap.Save(rightImageStream, ImageFormat.Jpeg);
                    return new Tuple<byte[], byte[]>(leftImageStream.ToArray(), rightImageStream.ToArray());
                }
            }
        }
    }
}
