using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;

namespace InstallerUI.Infrastructure
{
    // File operations whose result every user of the machine may read and run, and the records written also change (the
    // installers' folder is shared by all users and the bundles run elevated or not).
    public static class GrantAllUsersAccess
    {
        /// <summary>
        /// Built-in Users is taken by its well-known SID, so the group's localized name does not
        /// matter.
        /// </summary>
        private static readonly SecurityIdentifier Users = new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, null);

        /// <summary>
        /// CreateDirectory also succeeds on an existing folder, so an existing folder gets the rule
        /// too. The inheritance flags pass read and execute to files and subfolders created in it
        /// later.
        /// </summary>
        public static void CreateDirectory(string path)
        {
            Directory.CreateDirectory(path);
            var security = Directory.GetAccessControl(path);
            security.AddAccessRule(new FileSystemAccessRule(Users, FileSystemRights.ReadAndExecute,
                InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit, PropagationFlags.None, AccessControlType.Allow));
            Directory.SetAccessControl(path, security);
        }

        public static void FileCopy(string source, string target)
        {
            // Overwrites an existing target.
            File.Copy(source, target, true);
            Grant(target, FileSystemRights.ReadAndExecute);
        }

        public static void WriteAllText(string path, string contents)
        {
            File.WriteAllText(path, contents);
            Grant(path, FileSystemRights.FullControl);
        }

        /// <summary>
        /// Adds a rule to the file's own ACL without inheritance flags. Rules already there are
        /// kept.
        /// </summary>
        private static void Grant(string file, FileSystemRights rights)
        {
            var security = File.GetAccessControl(file);
            security.AddAccessRule(new FileSystemAccessRule(Users, rights, AccessControlType.Allow));
            File.SetAccessControl(file, security);
        }
    }
}
