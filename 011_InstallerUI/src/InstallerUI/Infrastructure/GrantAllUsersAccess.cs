using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;

namespace InstallerUI.Infrastructure
{
    // File operations whose result every user of the machine may change (the installers' folder is shared by all
    // users and the bundles run elevated or not).
    public static class GrantAllUsersAccess
    {
        private static readonly SecurityIdentifier Users = new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, null);

        public static void CreateDirectory(string path)
        {
            Directory.CreateDirectory(path);
            var security = Directory.GetAccessControl(path);
            security.AddAccessRule(new FileSystemAccessRule(Users, FileSystemRights.FullControl,
                InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit, PropagationFlags.None, AccessControlType.Allow));
            Directory.SetAccessControl(path, security);
        }

        public static void FileCopy(string source, string target)
        {
            File.Copy(source, target, true);
            Grant(target);
        }

        public static void WriteAllText(string path, string contents)
        {
            File.WriteAllText(path, contents);
            Grant(path);
        }

        private static void Grant(string file)
        {
            var security = File.GetAccessControl(file);
            security.AddAccessRule(new FileSystemAccessRule(Users, FileSystemRights.FullControl, AccessControlType.Allow));
            File.SetAccessControl(file, security);
        }
    }
}
