/*
 * Default aliases Regular, so both names share the value 0.
 */
namespace Fiberizer.Dal.Models
{
	public enum UploadFileMode
	{
		Regular,
		Default = Regular,
		Replace,
		Rename
	}
}
