namespace FiberizerWeb.ViewModels.RightPanel
{
    // A command a proto fibre row publishes about itself.
    public interface IHasSender
    {
        FiberInProtoModuleViewModel Sender { get; set; }
    }
}
