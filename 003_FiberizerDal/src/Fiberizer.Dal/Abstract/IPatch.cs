/*
 * Lets a patch object report that it carries no changes.
 */
namespace Fiberizer.Dal
{
	public interface IPatch
	{
		bool NothingToUpdate { get; }
	}
}
