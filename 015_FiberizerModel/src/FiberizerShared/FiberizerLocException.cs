using System;

namespace FiberizerShared
{
	/// <summary>An error shown to the user as the string IDS_Error_{Error}, with the name of the file it concerns as Source.</summary>
	public class FiberizerLocException : Exception
	{
		public FiberizerLocException(FiberizerLocError error, string source = null)
			: base(error.ToString())
		{
			Error = error;
			Source = source;
		}

		public FiberizerLocError Error { get; private set; }
	}

	public enum FiberizerLocError
	{
		CannotUploadFileWithUnknownFormat,
		ExfoSorNotSupported,
		FileFormatCurrentlyIsNotSupportedByFiberizer,
		InconsistentMarkerLocations,
		InsufficientNumberOfSorFiles,
		InvalidFileType,
		SorFileWithoutKeyEventsCannotBeLoaded,
		SorIsForeignAndTheRulesForbidForeignSors,
		SourceFileNotFound
	}
}
