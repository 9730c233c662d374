/*
 * Message types that carry the FiberInProtoModuleViewModel requesting a new or edit action.
 */
namespace FiberizerWeb.ViewModels.RightPanel
{
	public class NewCommand : IHasSender
	{
		public FiberInProtoModuleViewModel Sender { get; set; }
	}

	public class EditCommand: IHasSender
	{
		public FiberInProtoModuleViewModel Sender { get; set; }
	}
}
