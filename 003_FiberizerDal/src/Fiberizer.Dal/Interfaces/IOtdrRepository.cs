/*
 * Declares project-scoped reads, creation and batch removal of OTDR and RTU records. RTU reads
 * take an RtuIncluder.
 */
using System;
using System.Collections.Generic;
using FiberizerWeb.Site.DataAccessLayer.Entities;
using Fiberizer.Dal.Models;
using FiberizerApi.Shared.Models;
using FiberizerApi.DAL.Entities.UserNetwork2;

namespace Fiberizer.Dal
{
    public interface IOtdrRepository
    {
        List<Otdr> GetOtdrs(CurrentProject acc);
        Otdr GetOtdr(CurrentProject acc, Guid otdrId);
        Otdr CreateOtdr(CurrentProject acc, ApiOtdr otdr);

        List<Rtu> GetRtus(CurrentProject acc, RtuIncluder includer);
        Rtu GetRtu(CurrentProject acc, Guid rtuId, RtuIncluder includer);
        Rtu CreateRtu(CurrentProject acc, ApiRtu rtu);
        void RemoveOtdrs(CurrentProject acc, List<Guid> otdrIds);
        void RemoveRtus(CurrentProject acc, List<Guid> rtuIds);


        /// <summary>
        /// Takes only the project and returns every connection in it.
        /// </summary>
        List<RtuRouteConnection> GetRtuRouteConnections(CurrentProject acc);
    }
}
