// The cloud stand-in's trace generation (issue 19): GenerateSor and GetAutomaticSorGenParameters handed on to the local
// database's own code (003 NotInTheRepository: the scheme or link map and the OTDR mapped to TraceGen, with the standard
// fibres and connectors of the shipped database) over a copy of that database: the file and the OTDR are put into it
// for the call, the generated SOR is taken out into the project's files, related to its scheme.
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.IO;
using System.Linq;
using Fiberizer.Dal;
using Fiberizer.Dal.Models;
using Fiberizer.Dal.Utils;
using FiberizerApi.DAL.Models.FileType;
using FiberizerShared;
using FiberizerWeb.LorvarelService;
using FiberizerWeb.Site.DataAccessLayer.Context;
using FiberizerWeb.Site.DataAccessLayer;
using Newtonsoft.Json;

namespace FiberizerCloud
{
    public static class SorGeneration
    {
        private static readonly object Sync = new object();
        private static string _folder;
        private static CurrentProject _account;
        // The local database's one user (LocalDataStore's), whose default project holds the files of the calls.
        private static readonly Guid LocalUser = new Guid(0x11111111, 0x1111, 0x1111, 0x11, 0x11, 0x11, 0x11, 0x11, 0x11, 0x11, 0x11);

        public static Guid GenerateSor(CloudProject project, Guid? collectionId, string name, Guid schemeId, MeasurementParameters measurementParameters, Guid otdrId)
        {
            byte[] sor, scheme;
            lock (Sync)
            {
                var acc = Mirror(project, schemeId, otdrId);
                // The client's parameters are the scheme editor's, mapped by name (FiberizerWebMappingProfile).
                var parameters = JsonConvert.DeserializeObject<SchemeEditorShared.V2.MeasurementParameters>(JsonConvert.SerializeObject(measurementParameters));
                var sorId = NotInTheRepository.GenerateSor(acc, null, name, schemeId, parameters, otdrId, SorOperations.Native);
                using (var ctx = new OxDataContext())
                {
                    sor = ctx.Files.Include(f => f.FileBody).Single(f => f.Id == sorId).GetUnzippedData();
                    scheme = ctx.Files.Include(f => f.FileBody).Single(f => f.Id == schemeId).GetUnzippedData();
                    ctx.DoRemoveFiles(ctx.CreateInterceptors(acc), acc.AccountId, new List<Guid> { sorId, schemeId });
                    ctx.SaveChanges();
                }
            }
            var file = CloudData.AddFile(project, collectionId, name, ".sor", sor, null);
            lock (CloudData.Sync)
            {
                // The scheme keeps the measurement parameters (TraceMetadataSaver).
                CloudData.FindFile(project, schemeId).Body = scheme;
                project.Relations.Add(Tuple.Create(RelationType.TrackToSor, schemeId, file.Meta.Id));
            }
            return file.Meta.Id;
        }

        public static SorGenParameters GetAutomaticSorGenParameters(CloudProject project, Guid schemeId, Guid otdrId, double wavelength)
        {
            lock (Sync)
            {
                Mirror(project, schemeId, otdrId);
                return NotInTheRepository.GetAutomaticSorGenParameters(schemeId, otdrId, wavelength);
            }
        }

        public static void Stop()
        {
            if (_folder != null)
                Directory.Delete(_folder, true);
        }

        // The file and the OTDR put into the database as they are now (replacing those of an earlier call); the database
        // made on first use.
        private static CurrentProject Mirror(CloudProject project, Guid fileId, Guid otdrId)
        {
            var file = CloudData.FindFile(project, fileId) ?? throw new ArgumentException("There is no file with the provided GUID");
            FiberizerApi.Shared.Models.ApiOtdr otdr;
            lock (CloudData.Sync)
                otdr = project.Otdrs.FirstOrDefault(o => o.Id == otdrId) ?? throw new ArgumentException("There is no OTDR with the provided GUID");
            if (_account == null)
            {
                _folder = Path.Combine(Path.GetTempPath(), "fiberizer-cloud-" + Guid.NewGuid().ToString("N"));
                Directory.CreateDirectory(Path.Combine(_folder, "MyCollections"));
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Database", "ox.sdf"), Path.Combine(_folder, "ox.sdf"));
                AppDomain.CurrentDomain.SetData("DataDirectory", _folder);
                OxFileSyncronizer.Init(Path.Combine(_folder, "MyCollections"));
                _account = CurrentProject.FromUserAccount(new ProjectsRepository().GetUserProjectsCreateDefaultIfNeeded(LocalUser).Item2.Single(x => x.IsDefault));
            }
            using (var ctx = new OxDataContext())
            {
                var interceptors = ctx.CreateInterceptors(_account);
                if (ctx.Files.Any(f => f.Id == fileId))
                    ctx.DoRemoveFiles(interceptors, _account.AccountId, new List<Guid> { fileId });
                var known = ctx.Otdrs.Find(otdrId);
                if (known != null)
                    ctx.Otdrs.Remove(known);
                ctx.SaveChanges();
                ctx.DoUploadFile(interceptors, SorOperations.Native, null,
                    new UploadFileModel { Id = fileId, Name = file.Meta.Name, Extension = "." + file.Meta.Type, ZippedData = ZipUtility.Zip(file.Body) }, false);
                ctx.SaveChanges();
            }
            new OtdrRepository().CreateOtdr(_account, otdr);
            return _account;
        }
    }
}
