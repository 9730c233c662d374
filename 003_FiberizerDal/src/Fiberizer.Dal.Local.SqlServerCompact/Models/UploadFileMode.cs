namespace Fiberizer.Dal.Models
{
	public enum UploadFileMode
	{
		Regular,
		Replace,
		Rename
	}
}
