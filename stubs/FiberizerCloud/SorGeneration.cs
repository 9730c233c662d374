// The cloud stand-in's trace generation: GenerateSor and GetAutomaticSorGenParameters handed on to the local
// database's own code (003 NotInTheRepository: the scheme or link map and the OTDR mapped to TraceGen, with the standard
// fibres and connectors of the shipped database) over its copy (LocalMirror): the file and the OTDR are put into it
// for the call, the generated SOR is taken out into the project's files, related to its scheme.
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using Fiberizer.Dal;
using Fiberizer.Dal.Models;
using FiberizerShared;
using FiberizerWeb.LorvarelService;
using FiberizerWeb.Site.DataAccessLayer.Context;
using Newtonsoft.Json;

namespace FiberizerCloud
{
    public static class SorGeneration
    {
        public static Guid GenerateSor(CloudProject project, Guid? collectionId, string name, Guid schemeId, MeasurementParameters measurementParameters, Guid otdrId)
        {
            byte[] sor, scheme;
            lock (LocalMirror.Sync)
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
            lock (LocalMirror.Sync)
            {
                var acc = Mirror(project, schemeId, otdrId);
                return NotInTheRepository.GetAutomaticSorGenParameters(acc, schemeId, otdrId, wavelength);
            }
        }

        // The file and the OTDR put into the local database (replacing those of an earlier call).
        private static CurrentProject Mirror(CloudProject project, Guid fileId, Guid otdrId)
        {
            FiberizerApi.Shared.Models.ApiOtdr otdr;
            lock (CloudData.Sync)
                otdr = project.Otdrs.FirstOrDefault(o => o.Id == otdrId) ?? throw new ArgumentException("There is no OTDR with the provided GUID");
            LocalMirror.PutFile(project, fileId);
            using (var ctx = new OxDataContext())
            {
                var known = ctx.Otdrs.Find(otdrId);
                if (known != null)
                    ctx.Otdrs.Remove(known);
                ctx.SaveChanges();
            }
            new OtdrRepository().CreateOtdr(LocalMirror.Account, otdr);
            return LocalMirror.Account;
        }
    }
}
