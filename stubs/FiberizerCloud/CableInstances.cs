// The cloud stand-in's cable instances: a cable instance is a "cableinstance" file of the project whose body is
// its parameters as the client reads and writes them (SerializeToBytesJson); a full TL1 measurement of one of its fibres
// records the numbers there and relates its SORs to it (RelationType.Cable).
using System;
using System.Collections.Generic;
using System.Linq;
using FiberizerApi.Shared.Models;
using FiberizerShared;
using FiberizerWeb.LorvarelService;
using InventoryProj.Common.PCL.Utils;

namespace FiberizerCloud
{
    public static class CableInstances
    {
        public static Guid Generate(CloudProject project, Guid protoCableId, string name, CableInstanceParameters parameters)
        {
            var file = CloudData.AddFile(project, null, name, ".cableinstance", parameters.SerializeToBytesJson(), null);
            ((ApiCableInstanceFile)file.Meta).ProtoCableId = protoCableId;
            return file.Meta.Id;
        }

        public static CableInstanceParameters Read(CloudProject project, Guid fileId)
        {
            lock (CloudData.Sync)
                return Find(project, fileId).Body.DeserializeFromBytesJson<CableInstanceParameters>();
        }

        // The instance's parameters changed and saved.
        public static void Change(CloudProject project, Guid fileId, Action<CableInstanceParameters> change)
        {
            lock (CloudData.Sync)
            {
                var file = Find(project, fileId);
                var parameters = file.Body.DeserializeFromBytesJson<CableInstanceParameters>();
                change(parameters);
                file.Body = parameters.SerializeToBytesJson();
                file.Meta.LastModifiedDate = DateTime.UtcNow;
            }
        }

        public static void Relate(CloudProject project, Guid cableInstanceId, Guid sorId)
        {
            lock (CloudData.Sync)
                project.Relations.Add(Tuple.Create(RelationType.Cable, cableInstanceId, sorId));
        }

        // The fibre's measurements (a wavelength each) recorded in the instance, their SORs related to it.
        public static void Record(CloudProject project, Guid cableInstanceId, string fiberKey, Dictionary<double, WavelengthMeasurement> measurements)
        {
            Change(project, cableInstanceId, parameters =>
            {
                if (!parameters.FiberMeasurements.TryGetValue(fiberKey, out var fiber))
                    parameters.FiberMeasurements[fiberKey] = fiber = new FiberMeasurement();
                fiber.WavelengthMeasurements = measurements;
            });
            foreach (var measurement in measurements.Values)
                Relate(project, cableInstanceId, measurement.SorFileId);
        }

        public static string FirstHavingProtoFiber(CloudProject project, Guid protoFiberId)
        {
            return CloudData.Query(project, f => true, new[] { "cableinstance" }, null)
                .FirstOrDefault(f => f.Body.DeserializeFromBytesJson<CableInstanceParameters>().FiberMeasurements?.Values.Any(m => m.ProtoFiberId == protoFiberId) == true)?.Meta.Name;
        }

        private static StoredFile Find(CloudProject project, Guid fileId)
        {
            var file = CloudData.FindFile(project, fileId);
            return file?.Meta.Type == "cableinstance" ? file : throw new ArgumentException("There is no cable instance with the provided GUID");
        }
    }
}
