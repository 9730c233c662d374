namespace FiberizerShared.ReportGenerator
{
    public enum DynamicFieldType
	{
		/// <summary>
		/// Should not be used, but prevents serialization issues in case we add more field 
		/// types in the future and old reports can't deserialize.
		/// </summary>
		Unknown = 0,

		/// <summary>
		/// Importantly, a string value is always scaled from 1.0 to 1.0.
		/// </summary>
		String = 1,

		/// <summary>
		/// These fields are scaled based on whatever unit prefix is attached to the "raw" 
		/// string value, EXCEPT for specific numbers which may have a special string form 
		/// and no unit, e.g. the "INF" representation for a 4,000 rejection ratio.
		/// </summary>
		Number = 2,

		/// <summary>
		/// The editable text fields don't really have data in our standard sense, and they're
		/// not fitted to any particular size, but they still need to be part of the database 
		/// and reproduced in PDF, HTML, and Excel.
		/// </summary>
		Editable = 3,

		/// <summary>
		/// Date fields contain no units or measurements, and are always e.g. YYYY-MM-DD
		/// </summary>
		Date = 4,

		/// <summary>
		/// Distance fields contain only distance units, e.g. meters, feet, etc.
		/// </summary>
		Distance = 5,

		/// <summary>
		/// A value chosen in a list that can be edited.
		/// </summary>
		Array = 6,

		/// <summary>
		/// A number fixed by the template.
		/// </summary>
		Constant = 7
	}

	public enum ReportMedia
	{
		Excel,
		Pdf,
		Html,
		PDF = Pdf
	}
}
