namespace SchemeEditor.Infrastucture
{
    using FiberizerWeb.AbstractUi.Document;

    /// <summary>
    /// A name holder for a scheme that has no creator.
    /// </summary>
    public class NameBox : IHaveName
    {
        public static NameBox Empty => new NameBox { Name = string.Empty };

        public string Name { get; set; }
    }
}
