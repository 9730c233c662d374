/*
 * Runs the executable set in FileName with Arguments, and checks whether a process id is alive.
 */
namespace InstallerUI.Infrastructure.Abstract
{
    public interface IProcessRunner
    {
        string FileName { get; set; }
        string Arguments { get; set; }
        void Run();
        bool IsAliveProcess(int processId);
    }
}
