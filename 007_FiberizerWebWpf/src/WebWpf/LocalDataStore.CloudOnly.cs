/*
 * Every inventory-editing and cable-instance member here returns an already faulted task carrying
 * NotSupportedException, so callers get the exception at the await rather than at the call.
 * GetUserFirstNameAndLastName is the one member that does not fault: it echoes the user name back.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using FiberizerApi.Shared.Models;
using FiberizerWeb.FiberizerWebDataOperationsService;
using FiberizerWeb.LorvarelService;

namespace FiberizerWeb {
    // What the local database does not keep (its inventory tables hold ids only, it has no cable instances): network
    // inventory edits and cable instances are the cloud projects' (CloudDataStore).
    public partial class LocalDataStore {
        /// <summary>
        /// Task.FromException builds a new faulted task on each call, so nothing throws
        /// synchronously and every caller sees the same message.
        /// </summary>
        private static Task CloudOnly() => Task.FromException(new NotSupportedException("Only the cloud projects keep the network inventory and cable instances."));

        /// <summary>
        /// This is the generic form for members whose task carries a result; the result type is
        /// there only to match the signature.
        /// </summary>
        private static Task<T> CloudOnly<T>() => Task.FromException<T>(new NotSupportedException("Only the cloud projects keep the network inventory and cable instances."));

        /// <summary>
        /// Route edits fault too, including an add that would otherwise return the stored route.
        /// </summary>
        public Task<ApiNetRoute> AddNetRoute(ApiNetRoute apiNetRoute) => CloudOnly<ApiNetRoute>();

        public Task UpdateNetRoute(ApiNetRoute apiNetRoute) => CloudOnly();

        public Task DeleteNetRoutes(List<Guid> routeIds) => CloudOnly();

        public Task AddLocation(Location location) => CloudOnly();

        public Task AddCable(Cable cable) => CloudOnly();

        public Task AddProtoCable(ProtoCable protoCable) => CloudOnly();

        public Task<ApiFiberType> AddFiberType(ApiFiberType fiberType) => CloudOnly<ApiFiberType>();

        public Task UpdateLocation(params Location[] location) => CloudOnly();

        public Task UpdateCable(Cable cable) => CloudOnly();

        public Task UpdateProtoCable(ProtoCable protoCable) => CloudOnly();

        public Task UpdateFiberType(ApiFiberType fiberType) => CloudOnly();

        public Task DeleteLocations(params Guid[] locationIds) => CloudOnly();

        public Task DeleteCables(params Guid[] cableIds) => CloudOnly();

        public Task DeleteProtoCables(params Guid[] protoCableIds) => CloudOnly();

        public Task DeleteFiberTypes(List<Guid> fiberTypeIds) => CloudOnly();

        /// <summary>
        /// Callers that search, check or generate cable instances need a cloud project, because on
        /// a local one these members fault.
        /// </summary>
        public Task<string> GetFirstCableInstanceFileNameHavingProtoFiberId(Guid protoFiberId) => CloudOnly<string>();

        // The local project's only user.
        public Task<string> GetUserFirstNameAndLastName(string userName) => Task.FromResult(userName);

        public Task<bool> IsNewCableInstanceFileName(string name) => CloudOnly<bool>();

        public Task<CableInstanceParameters> GetRefreshedCableInstanceParameters(Guid cableInstanceFileId) => CloudOnly<CableInstanceParameters>();

        public Task SetEventLossThreshold(Guid cableInstanceFileId, double eventLossThreshold) => CloudOnly();

        /// <summary>
        /// No cable instance is created; the caller gets the fault when it awaits the task.
        /// </summary>
        public Task<Guid> GenerateCableInstance(Guid protoCableId, string name, CableInstanceParameters cableInstanceParameters) => CloudOnly<Guid>();
    }
}
