/*
 * Reads, creates and deletes OTDR and RTU records for one project, opening a new OxDataContext for
 * each call so no tracked entity is shared between methods. Creation maps the API model to an
 * entity with the private converters, passes it to the interceptors made for the project, then
 * adds and saves it. Deletion first loads the requested rows through project-scoped queries and
 * throws before removing anything if fewer rows come back than ids were given. RTU deletion clears
 * the RTU's connections and ports before the RTU itself.
 */
using FiberizerApi.DAL.Entities.UserNetwork2;
using FiberizerApi.Shared.Models;
using FiberizerWeb.Site.DataAccessLayer.Context;
using FiberizerWeb.Site.DataAccessLayer.Entities;
using Fiberizer.Dal.Models;
using InventoryProj.Common.PCL.Utils;
using Fiberizer.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using FiberizerApi.DAL.Entities.UserNetwork;
using Newtonsoft.Json;

namespace Fiberizer.Dal
{
    public class OtdrRepository : IOtdrRepository
    {
        public List<Otdr> GetOtdrs(CurrentProject acc)
        {
            using (var c = new OxDataContext())
                return c.GetOtdrsQuery(acc).ToList();
        }

        public Otdr GetOtdr(CurrentProject acc, Guid otdrId)
        {
            using (var c = new OxDataContext())
                return c.DoGetOtdr(acc, otdrId);
        }

        public Otdr CreateOtdr(CurrentProject acc, ApiOtdr apiOtdr)
        {
            using (var c = new OxDataContext())
            {
                // The interceptors are built from this context and project, and OnAddOtdr runs
                // before Add and SaveChanges, so it sees the entity before it reaches the
                // database.
                var tr = c.CreateInterceptors(acc);
                var otdr = FromApiOtdr(apiOtdr);
                tr.OnAddOtdr(otdr);
                c.Otdrs.Add(otdr);
                c.SaveChanges();
                // The returned entity outlives its context, which is disposed as the method
                // returns.
                return otdr;
            }
        }

        /// <summary>
        /// The includer flags decide whether each RTU comes back with its Connections and Ports
        /// loaded.
        /// </summary>
        public List<Rtu> GetRtus(CurrentProject acc, RtuIncluder includer)
        {
            using (var c = new OxDataContext())
                return c.GetRtusQuery(acc, includer.Connections, includer.Ports).ToList();
        }

        public Rtu GetRtu(CurrentProject acc, Guid rtuId, RtuIncluder includer)
        {
            using (var c = new OxDataContext())
                return c.DoGetRtu(acc, rtuId, includer.Connections, includer.Ports);
        }

        public List<RtuRouteConnection> GetRtuRouteConnections(CurrentProject acc)
        {
            // Loads every RTU of the project with both collections, materializes them, then
            // flattens the connections into one list; an RTU with no connections adds nothing to
            // the result.
            using (var c = new OxDataContext())
                return c.GetRtusQuery(acc, true, true).ToList().SelectMany(x => x.Connections).ToList();
        }

        public Rtu CreateRtu(CurrentProject acc, ApiRtu apiRtu)
        {
            using (var c = new OxDataContext())
            {
                // As with OTDRs, the add interceptor sees the new RTU, with its mapped connections
                // and ports, before it is added and saved.
                var tr = c.CreateInterceptors(acc);
                var apiRtuEntity = FromApiRtu(apiRtu);
                tr.OnAddRtu(apiRtuEntity);
                c.Rtus.Add(apiRtuEntity);
                c.SaveChanges();
                return apiRtuEntity;
            }
        }

        public void RemoveOtdrs(CurrentProject acc, List<Guid> otdrIds)
        {
            using (var c = new OxDataContext())
            {
                // Example: ids [a, b] where b is not found for this project gives one row, 1 != 2,
                // and the exception is thrown before any Remove, so nothing is deleted.
                var otdrs = c.GetSelectedOtdrsQuery(acc, otdrIds).ToList();
                if(otdrs.Count != otdrIds.Count)
                    throw new NotFoundIdException("otdr id not found");
                foreach (var otdr in otdrs)
                {
                    c.Otdrs.Remove(otdr);
                }
                // All removals are written together by this single SaveChanges.
                c.SaveChanges();
            }
        }

        public void RemoveRtus(CurrentProject acc, List<Guid> rtuIds)
        {
            using (var c = new OxDataContext())
            {
                var rtus = c.GetSelectedRtusQuery(acc, rtuIds).ToList();
                if (rtus.Count != rtuIds.Count)
                    throw new NotFoundIdException("rtu id not found");
                foreach (var rtu in rtus)
                {
                    // The id is copied to a local so the delete predicates below use a plain Guid
                    // rather than the entity.
                    var rtuId = rtu.Id;
                    // Connections and ports that point at this RTU are deleted before the RTU is
                    // marked for removal, so no dependent row is left referring to it.
                    c.RtuRouteConnections.BatchDelete(x => x.RtuId == rtuId);
                    c.RtuPorts.BatchDelete(x => x.RtuId == rtuId);
                    c.Rtus.Remove(rtu);
                }
                c.SaveChanges();
            }
        }

        /// <summary>
        /// Scalar fields are copied as they are, while Parameters, Lmaxs, Lress and Tps are stored
        /// as JSON strings produced by JsonConvert.
        /// </summary>
        private static Otdr FromApiOtdr(ApiOtdr apiOtdr)
        {
            var result = new Otdr
            {
                Id = apiOtdr.Id,
                SupplierName = apiOtdr.SupplierName,
                OpticalModuleSerialNumber = apiOtdr.OpticalModuleSerialNumber,
                MainframeId = apiOtdr.MainframeId,
                MaxNumberOfSamplingPoints = apiOtdr.MaxNumberOfSamplingPoints,
                Parameters = JsonConvert.SerializeObject(apiOtdr.Parameters),
                Lmaxs = JsonConvert.SerializeObject(apiOtdr.Lmaxs),
                Lress = JsonConvert.SerializeObject(apiOtdr.Lress),
                Tps = JsonConvert.SerializeObject(apiOtdr.Tps),
                DateOfPurchase = apiOtdr.DateOfPurchase,
                IsReal = apiOtdr.IsReal
            };
            // The TL1 parameters are converted and serialized only when present; otherwise
            // RealOtdrTl1ServiceParameters keeps its default value.
            if (apiOtdr.Tl1ServiceParameters != null)
                result.RealOtdrTl1ServiceParameters = JsonConverterHelper.Serialize(FromApiTl1ServiceParameters(apiOtdr.Tl1ServiceParameters));
            result.CheckPeriodInMonths = apiOtdr.CheckPeriodInMonths;
            result.SoftwareVersion = apiOtdr.SoftwareVersion;
            result.InnerFiberLengthInMeters = apiOtdr.InnerFiberLengthInMeters;
            return result;
        }

        /// <summary>
        /// Each nested part is built only when its API counterpart is non-null: Server becomes
        /// TraceClientParameters and OtdrConnection becomes ConnDevInitParameters, and a missing
        /// part leaves its property unset.
        /// </summary>
        private static RealOtdrTl1ServiceParameters FromApiTl1ServiceParameters(ApiTl1ServiceParameters tl1ServiceParameters)
        {
            var result = new RealOtdrTl1ServiceParameters();
            if (tl1ServiceParameters.Server != null)
                result.TraceClientParameters = new RealOtdrTl1ServiceParameters.ServerParameters
                {
                    Address = tl1ServiceParameters.Server.Address,
                    Port = tl1ServiceParameters.Server.Port
                };
            if (tl1ServiceParameters.OtdrConnection != null)
                result.ConnDevInitParameters = new RealOtdrTl1ServiceParameters.CommandParameters
                {
                    ConnType = tl1ServiceParameters.OtdrConnection.ConnectionType,
                    PortNameOrHost = tl1ServiceParameters.OtdrConnection.PortNameOrHost,
                    PortSpeedOrPortNumber = tl1ServiceParameters.OtdrConnection.PortSpeedOrPortNumber
                };
            return result;
        }

        /// <summary>
        /// LaserUnits is serialized into MeasurementParameters, and connections and ports are
        /// copied item by item with their own RtuId values rather than apiRtu.Id; a null API list
        /// yields a null collection, not an empty one.
        /// </summary>
        private static Rtu FromApiRtu(ApiRtu apiRtu)
        {
            return new Rtu
            {
                Id = apiRtu.Id,
                Name = apiRtu.Name,
                OpticalModuleSerialNumber = apiRtu.OpticalModuleSerialNumber,
                MainframeId = apiRtu.MainframeId,
                Address = apiRtu.Address,
                PortsCount = apiRtu.PortsCount,
                MeasurementParameters = JsonConverterHelper.Serialize(apiRtu.LaserUnits),
                Connections = apiRtu.Connections?.Select(x => new RtuRouteConnection
                {
                    FiberNumber = x.FiberNumber,
                    InverseDirection = x.InverseDirection,
                    PortNumber = x.PortNumber,
                    RouteId = x.RouteId,
                    RtuId = x.RtuId
                }).ToList(),
                Ports = apiRtu.Ports?.Select(x => new RtuPort
                {
                    RtuId = x.RtuId,
                    PortNumber = x.PortNumber,
                    State = x.State,
                    Period = x.Period,
                    LastSucceeded = x.LastSucceeded,
                    LastFailed = x.LastFailed,
                    BaseSorFileId = x.BaseSorFileId
                }).ToList(),
                IsMonitoringEnabled = apiRtu.IsMonitoringEnabled
            };
        }
    }
}
