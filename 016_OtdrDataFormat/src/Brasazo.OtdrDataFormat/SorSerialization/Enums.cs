namespace Brasazo.SharedCommons.SorSerialization
{
	public enum SizeType
	{
		None,
		Auto,
		Fixed,
		FieldRef
	}

	public enum RoundingMethod
	{
		Round,
		Truncate
	}

	// Reader, writer and sizer name the single-byte file encoding BASIC, UTF8 and Default: one value, the file's encoding.
	public enum OtdrEncoding
	{
		Default,
		BASIC = Default,
		UTF8 = Default,
		Unicode
	}
}
