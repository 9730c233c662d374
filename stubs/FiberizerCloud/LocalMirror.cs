// The cloud stand-in's copy of the shipped database, made on first use, over which the local database's
// own code does what the server does with a project's files (trace and report generation): the files of a call are put
// into it as they are now (replacing those of an earlier call) in the local user's default project.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Fiberizer.Dal;
using Fiberizer.Dal.Models;
using Fiberizer.Dal.Utils;
using FiberizerShared;
using FiberizerWeb.Site.DataAccessLayer.Context;

namespace FiberizerCloud
{
    public static class LocalMirror
    {
        public static readonly object Sync = new object();
        private static string _folder;
        private static CurrentProject _account;
        // The local database's one user (LocalDataStore's), whose default project holds the files of the calls.
        private static readonly Guid LocalUser = new Guid(0x11111111, 0x1111, 0x1111, 0x11, 0x11, 0x11, 0x11, 0x11, 0x11, 0x11, 0x11);

        public static CurrentProject Account
        {
            get
            {
                if (_account == null)
                {
                    _folder = Path.Combine(Path.GetTempPath(), "fiberizer-cloud-" + Guid.NewGuid().ToString("N"));
                    Directory.CreateDirectory(Path.Combine(_folder, "MyCollections"));
                    File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Database", "ox.sdf"), Path.Combine(_folder, "ox.sdf"));
                    AppDomain.CurrentDomain.SetData("DataDirectory", _folder);
                    OxFileSyncronizer.Init(Path.Combine(_folder, "MyCollections"));
                    _account = CurrentProject.FromUserAccount(new ProjectsRepository().GetUserProjectsCreateDefaultIfNeeded(LocalUser).Item2.Single(x => x.IsDefault));
                }
                return _account;
            }
        }

        public static void PutFile(CloudProject project, Guid fileId)
        {
            var file = CloudData.FindFile(project, fileId) ?? throw new ArgumentException("There is no file with the provided GUID");
            using (var ctx = new OxDataContext())
            {
                var interceptors = ctx.CreateInterceptors(Account);
                if (ctx.Files.Any(f => f.Id == fileId))
                    ctx.DoRemoveFiles(interceptors, _account.AccountId, new List<Guid> { fileId });
                ctx.SaveChanges();
                ctx.DoUploadFile(interceptors, SorOperations.Native, null,
                    new UploadFileModel { Id = fileId, Name = file.Meta.Name, Extension = "." + file.Meta.Type, ZippedData = ZipUtility.Zip(file.Body) }, false);
                ctx.SaveChanges();
            }
        }

        public static void Stop()
        {
            if (_folder != null)
                Directory.Delete(_folder, true);
        }
    }
}
