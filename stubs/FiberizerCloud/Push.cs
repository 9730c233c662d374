// The cloud stand-in's one way to SignalR (SignalRServer, issue 20): the events of a change, sent to the project's
// other connections (all of them when the change came through WCF, which has no connection id).
namespace FiberizerCloud
{
    public static class Push
    {
        public static void Send(CloudProject project, string connectionIdToSkip, string hub, string method, params object[] args)
        {
            SignalRServer.Push(project.Project.Id, connectionIdToSkip, hub, method, args);
        }
    }
}
