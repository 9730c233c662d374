namespace FiberizerWeb.FiberizerWebDataOperationsService
{
    // The network inventory and prototypes of the loaded project.
    public class InfrastructureProvider
    {
        public Infrastructure Infrastructure { get; private set; }

        public Graph Graph => Infrastructure.Graph;

        public void Initialize(Infrastructure infrastructure)
        {
            Infrastructure = infrastructure;
        }
    }
}
