/*
 * Wraps the event-based asynchronous operations of a WCF service client in awaitable tasks, adding
 * an HTTP Basic Authorization header and, when a project is selected, an "X-Project-id" message
 * header to each call. Each public method passes a subscribe action, an unsubscribe action, an
 * optional result selector and the call that starts the operation to one of two private
 * CallService helpers. The helpers create a new client per call, attach a one-shot completion
 * handler, start the operation and await a TaskCompletionSource that the handler completes. The
 * project id set through SetProjectId is shared state read by every later call.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Net;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading.Tasks;
using Caliburn.Micro;
using FiberizerShared;
using FiberizerWeb.LorvarelService;
using FiberizerWeb.ServiceClients.WebApi;

namespace FiberizerWeb.Models
{
    /// <summary>
    /// Holds no client between calls; the only state is the credentials resolved at construction
    /// and the optional project id.
    /// </summary>
    public class LorvarelServiceModel
    {
        /// <summary>
        /// Awaits an operation whose completion event carries no result; the task completes with no
        /// value on success or is faulted with the event's error.
        /// </summary>
        private async Task CallService(
            Action<LorvarelServiceClient, EventHandler<AsyncCompletedEventArgs>> subscribe, 
            Action<LorvarelServiceClient, EventHandler<AsyncCompletedEventArgs>> unsubscribe,
            Action<LorvarelServiceClient> action)
        {
            // Each call gets its own client instance, so concurrent calls do not share a channel
            // or completion events.
            var svc = IoC.Get<WcfServicesFactory>().CreateLorvarelServiceClient();
            // While this scope is open, OperationContext.Current refers to this client's channel,
            // so the property and header added below go out with the operation started by action
            // inside the scope.
            using (new OperationContextScope(svc.InnerChannel))
            {
                var httpbinding =  new HttpRequestMessageProperty();
                // Every request carries the same header value, taken from the credentials object
                // resolved when this model was constructed.
                httpbinding.Headers["Authorization"] = _credentials.BasicAuthHeader;
                OperationContext.Current.OutgoingMessageProperties[HttpRequestMessageProperty.Name] = httpbinding;
                // With no project selected, the request goes out with only the Authorization
                // header.
                if (_projectId != null)
                {
                    var projectHeader = MessageHeader.CreateHeader("X-Project-id", "", _projectId);
                    OperationContext.Current.OutgoingMessageHeaders.Add(projectHeader);
                }
                var tcs = new TaskCompletionSource<object>();

                try
                {

                    // Assigned null first so the delegate below can refer to itself when
                    // unsubscribing.
                    EventHandler<AsyncCompletedEventArgs> handler = null;
                    handler = delegate(object sender, AsyncCompletedEventArgs args)
                    {
                        // Detaches at the first completion, so the handler runs once and holds no
                        // reference to the client afterwards.
                        unsubscribe(svc, handler);
                        // A cancelled or failed call faults the task with args.Error, so awaiting
                        // the task rethrows that error to the caller.
                        if (args.Cancelled || args.Error != null)
                        {
                            tcs.SetException(args.Error);
                            return;
                        }
                        tcs.SetResult(null);
                    };
                    // The handler is attached before the operation starts, so a completion raised
                    // immediately cannot be missed.
                    subscribe(svc, handler);
                    action(svc);
                    await tcs.Task;
                }
                finally
                {
                    // Runs after the await, whether the call completed or threw, so every client
                    // created here is closed.
                    svc.Close();
                }
            }
        }

        /// <summary>
        /// Same flow as the non-generic helper, but on success the handler passes the event
        /// arguments through result and completes the task with that value.
        /// </summary>
        private async Task<TResult> CallService<TEventArgs, TResult>(
            Action<LorvarelServiceClient, EventHandler<TEventArgs>> subscribe, 
            Action<LorvarelServiceClient, EventHandler<TEventArgs>> unsubscribe,
            Func<TEventArgs, TResult> result,
            Action<LorvarelServiceClient> action) where TEventArgs : AsyncCompletedEventArgs
        {
            var svc = IoC.Get<WcfServicesFactory>().CreateLorvarelServiceClient();
            using (new OperationContextScope(svc.InnerChannel))
            {
                var httpbinding =  new HttpRequestMessageProperty();
                httpbinding.Headers["Authorization"] = _credentials.BasicAuthHeader;
                OperationContext.Current.OutgoingMessageProperties[HttpRequestMessageProperty.Name] = httpbinding;
                if (_projectId != null)
                {
                    var projectHeader = MessageHeader.CreateHeader("X-Project-id", "", _projectId);
                    OperationContext.Current.OutgoingMessageHeaders.Add(projectHeader);
                }
                var tcs = new TaskCompletionSource<TResult>();

                try
                {
                    EventHandler<TEventArgs> handler = null;
                    handler = delegate(object sender, TEventArgs args)
                    {
                        unsubscribe(svc, handler);
                        if (args.Cancelled || args.Error != null)
                        {
                            tcs.SetException(args.Error);
                            return;
                        }

                        // Reached only when the call was neither cancelled nor failed, so result
                        // is applied only to arguments from a successful completion.
                        tcs.SetResult(result(args));
                    };
                    subscribe(svc, handler);
                    action(svc);
                    await tcs.Task;

                    // The task has already completed at this point, so Result returns the stored
                    // value without blocking.
                    return tcs.Task.Result;
                }
                finally
                {
                    svc.Close();
                }
            }
        }

        /// <summary>
        /// Resolved once per model instance and reused for every call.
        /// </summary>
        readonly WebApiClientCredentials _credentials = IoC.Get<WebApiClientCredentials>();

        /// <summary>
        /// Null means calls go out without the "X-Project-id" header.
        /// </summary>
        private Guid? _projectId;

        public LorvarelServiceModel()
        {
        }

        /// <summary>
        /// Affects only calls started afterwards; headers for calls already in progress were added
        /// when those calls began.
        /// </summary>
        public void SetProjectId(Guid? projectId)
        {
            _projectId = projectId;
        }

        /// <summary>
        /// Returns the bytes from the completion event's Result for the given file ids.
        /// </summary>
        public async Task<byte[]> ZipFile(List<Guid> fileIds)
        {
            return await CallService<GetZipStreamCompletedEventArgs, byte[]>(
                (svc, h) => svc.GetZipStreamCompleted += h, (svc, h) => svc.GetZipStreamCompleted -=h,
                ev => ev.Result,
                svc => svc.GetZipStreamAsync(fileIds));
        }
        /// <summary>
        /// Returns the zip bytes produced by the service for the given file ids.
        /// </summary>
        public async Task<byte[]> ConvertEverySorFileToCsvAndZip(List<Guid> fileIds)
        {
            return await CallService<ConvertEverySorFileToCsvAndZipCompletedEventArgs, byte[]>(
                (svc, h) => svc.ConvertEverySorFileToCsvAndZipCompleted += h, (svc, h) => svc.ConvertEverySorFileToCsvAndZipCompleted -=h,
                ev => ev.Result,
                svc => svc.ConvertEverySorFileToCsvAndZipAsync(fileIds));
        }
        /// <summary>
        /// Returns the zip bytes for one collection, identified by its id.
        /// </summary>
        public async Task<byte[]> ZipCollection(Guid collectionId)
        {
            return await CallService<GetCollectionAsZipCompletedEventArgs, byte[]>(
                (svc, h) => svc.GetCollectionAsZipCompleted += h, (svc, h) => svc.GetCollectionAsZipCompleted -=h,
                ev => ev.Result,
                svc => svc.GetCollectionAsZipAsync(collectionId));
        }
        /// <summary>
        /// The service reports a bool, which is read by the selector but not returned to the
        /// caller; only failures reach the caller, as exceptions.
        /// </summary>
        public async Task CreateBidirLink(List<BidirSource> bidirSources)
        {
            await CallService<CreateBidirLinkCompletedEventArgs, bool>(
                (svc, h) => svc.CreateBidirLinkCompleted += h,
                (svc, h) => svc.CreateBidirLinkCompleted -= h,
                ev => ev.Result,
                svc => svc.CreateBidirLinkAsync(bidirSources));

        }
        /// <summary>
        /// As with CreateBidirLink, the bool result is discarded and only errors are surfaced.
        /// </summary>
        public async Task CreateRelationFromCableInstanceToSorAsync(Guid cableInstanceId, Guid sorId)
        {
            await CallService<CreateRelationFromCableInstanceToSorCompletedEventArgs, bool>(
                (svc, h) => svc.CreateRelationFromCableInstanceToSorCompleted += h,
                (svc, h) => svc.CreateRelationFromCableInstanceToSorCompleted -= h,
                ev => ev.Result,
                svc => svc.CreateRelationFromCableInstanceToSorAsync(cableInstanceId, sorId));

        }

        /// <summary>
        /// Returns the Guid reported by the service for the generated item; collectionId may be
        /// null.
        /// </summary>
        public async Task<Guid> GenerateBidir(Guid? collectionId, BidirSource bidirSource)
        {
            return await CallService<GenerateBidirCompletedEventArgs, Guid>(
                (svc, h) => svc.GenerateBidirCompleted += h,
                (svc, h) => svc.GenerateBidirCompleted -= h,
                ev => ev.Result,
                svc => svc.GenerateBidirAsync(collectionId, bidirSource));
        }

        /// <summary>
        /// Returns the parameters the service computes for the given scheme, OTDR and wavelength.
        /// </summary>
        public async Task<SorGenParameters> GetAutomaticSorGenParametersAsync(Guid schemeId, Guid otdrId,
            double wavelength)
        {
            return await CallService<GetAutomaticSorGenParametersCompletedEventArgs, SorGenParameters>(
                (svc, h) => svc.GetAutomaticSorGenParametersCompleted += h,
                (svc, h) => svc.GetAutomaticSorGenParametersCompleted -= h,
                ev => ev.Result,
                svc => svc.GetAutomaticSorGenParametersAsync(schemeId, otdrId, wavelength));
        }

        /// <summary>
        /// Returns the Guid from the completion event for the scheme created under the given name
        /// and id.
        /// </summary>
        public async Task<Guid> GenerateOxScheme(Guid? collectionId, string name, Guid id)
        {
            return await CallService<GenerateOxSchemeCompletedEventArgs, Guid>(
                (svc, h) => svc.GenerateOxSchemeCompleted += h, (svc, h) => svc.GenerateOxSchemeCompleted -= h,
                ev => ev.Result,
                svc => svc.GenerateOxSchemeAsync(collectionId, name, id));
        }
        /// <summary>
        /// Returns the parameters the service supplies for the given cable instance file.
        /// </summary>
        public async Task<CableInstanceParameters> GetRefreshedCableInstanceParametersAsync(Guid cableInstanceFileId)
        {
            return await CallService<GetRefreshedCableInstanceParametersCompletedEventArgs, CableInstanceParameters>(
                (svc, h) => svc.GetRefreshedCableInstanceParametersCompleted += h, (svc, h) => svc.GetRefreshedCableInstanceParametersCompleted -= h,
                ev => ev.Result,
                svc => svc.GetRefreshedCableInstanceParametersAsync(cableInstanceFileId));
        }
        /// <summary>
        /// Returns the Guid reported for the new cable instance built from the given prototype and
        /// parameters.
        /// </summary>
        public async Task<Guid> GenerateCableInstanceAsync(Guid protoCableId, string name, CableInstanceParameters cableInstanceParameters)
        {
            return await CallService<GenerateCableInstanceCompletedEventArgs, Guid>(
                (svc, h) => svc.GenerateCableInstanceCompleted += h,
                (svc, h) => svc.GenerateCableInstanceCompleted -= h,
                ev => ev.Result,
                svc => svc.GenerateCableInstanceAsync(protoCableId, name, cableInstanceParameters));
        }
        /// <summary>
        /// Passes all five arguments through unchanged and returns the Guid from the completion
        /// event.
        /// </summary>
        public async Task<Guid> GenerateSorAsync(Guid? collectionId, string sorName, Guid fileId, MeasurementParameters measurementParameters, Guid otdrId)
        {
            return await CallService<GenerateSorCompletedEventArgs, Guid>(
                (svc, h) => svc.GenerateSorCompleted += h, (svc, h) => svc.GenerateSorCompleted -= h,
                ev => ev.Result,
                svc => svc.GenerateSorAsync(collectionId, sorName, fileId, measurementParameters, otdrId)); 
        }
        /// <summary>
        /// Returns the Guid reported for the comparison created over the given file ids.
        /// </summary>
        public async Task<Guid> CreateCompareMany(Guid? collectionId, string name, List<Guid> fileids)
        {
            return await CallService<CreateCompareManyCompletedEventArgs, Guid>(
                (svc, h) => svc.CreateCompareManyCompleted += h, (svc, h) => svc.CreateCompareManyCompleted -= h,
                ev => ev.Result,
                svc => svc.CreateCompareManyAsync(collectionId, name, fileids));
        }

        /// <summary>
        /// The macrobend threshold is passed to the service as given; the result is the Guid from
        /// the completion event.
        /// </summary>
        public async Task<Guid> CreateLinkMap(Guid? collectionId, string name, List<Guid> fileIds, double macrobendThreshold)
        {
            return await CallService<CreateLinkMapCompletedEventArgs, Guid>(
                (svc, h) => svc.CreateLinkMapCompleted += h, (svc, h) => svc.CreateLinkMapCompleted -= h,
                ev => ev.Result,
                svc => svc.CreateLinkMapAsync(collectionId, name, fileIds, macrobendThreshold));
        }

        /// <summary>
        /// Returns the string the completion event reports for the given prototype fiber id.
        /// </summary>
        public async Task<string> GetFirstCableInstanceFileNameHavingProtoFiberIdAsync(Guid protoFiberId)
        {
            return await CallService<GetFirstCableInstanceFileNameHavingProtoFiberIdCompletedEventArgs, string>(
                (svc, h) => svc.GetFirstCableInstanceFileNameHavingProtoFiberIdCompleted += h, (svc, h) => svc.GetFirstCableInstanceFileNameHavingProtoFiberIdCompleted -= h,
                ev => ev.Result,
                svc => svc.GetFirstCableInstanceFileNameHavingProtoFiberIdAsync(protoFiberId));
        }

        /// <summary>
        /// Uses the non-generic helper because this operation's completion event carries no result
        /// to return.
        /// </summary>
        public async Task SetEventLossThresholdAsync(Guid cableInstanceFileId, double eventLossThreshold)
        {
            await CallService(
                (svc, h) => svc.SetEventLossThresholdCompleted += h, (svc, h) => svc.SetEventLossThresholdCompleted -= h,
                svc => svc.SetEventLossThresholdAsync(cableInstanceFileId, eventLossThreshold));
        }


    }

}
