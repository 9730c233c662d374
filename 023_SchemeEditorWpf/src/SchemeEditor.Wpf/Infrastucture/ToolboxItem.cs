/*
 * Kinds of item the scheme editor's toolbox can hold, including NoTool.
 */
namespace SchemeEditor.Infrastucture
{
    public enum ToolboxItem
    {
        NoTool,
        Fiber,
        Patchcord,
        Connector,
        ConnectorWithReflection,
        MultipleConnector,
        Otdr
    }
}
