namespace FiberizerWeb.DocumentManagement.Documents
{
    // A row of an optical tester's table (OLTS result or sweep).
    public interface IFlexItem
    {
        bool? IsPass { get; }
    }
}
