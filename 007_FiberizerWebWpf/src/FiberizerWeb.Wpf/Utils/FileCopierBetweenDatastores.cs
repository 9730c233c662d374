/*
 * Copies files, or a tree of collections, between the local and cloud stores of a DataStore in
 * either direction. Copy first points the cloud side at its project. It then copies the selected
 * loose files into the target collection, renaming them against names already used there, and
 * copies the first selected collection together with all of its subcollections. File bodies are
 * read from the source, zipped, and uploaded in chunks, with progress reported through
 * CopyingProgress. The result lists the uploaded loose files and every collection created.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using FiberizerApi.DAL.Models.FileType;
using FiberizerApi.Shared.Models;
using FiberizerShared;
using FiberizerWeb.ServiceClients.WebApi;
using Fiberizer.Common;
using Fiberizer.Dal.Models;
using InventoryProj.Common.PCL.Utils;

namespace FiberizerWeb.Utils
{
    public class FileCopierBetweenDatastores
    {
        private readonly IDataStore FromStore;
        private readonly IDataStore ToStore;
        private readonly bool _cloudToLocal;
        /// <summary>
        /// Of the two project ids, only the one belonging to the cloud side is read, in
        /// PrepareCloudDataStore.
        /// </summary>
        private readonly Guid _fromProjectId;
        private readonly Guid _toProjectId;

        private readonly CopyingProgress _copyProgress;

        public FileCopierBetweenDatastores(DataStore dataStore, bool cloudToLocal, Guid fromProjectId, Guid toProjectId, Action<CopyingProgressArgs> reportProgress = null)
        {
            // When cloudToLocal is true, data is read from Cloud and written to Local; when false,
            // the direction is reversed.
            FromStore = !cloudToLocal ? dataStore.Local : dataStore.Cloud;
            ToStore = !cloudToLocal ? dataStore.Cloud : dataStore.Local;
            _cloudToLocal = cloudToLocal;
            _fromProjectId = fromProjectId;
            _toProjectId = toProjectId;
            _copyProgress = new CopyingProgress(reportProgress);
        }

        public async Task<ApiCopyResult> Copy(ApiCopy copy)
        {
            _copyProgress.NotifyState(CopyingState.InProgress);
            // Preparation runs before any other store call, so the cloud side already works in the
            // chosen project.
            await PrepareCloudDataStore();

            var copyResult = new ApiCopyResult()
            {
                Collections = new List<ApiCollection>()
            };
            
            // Loose files: destination names are gathered per extension before the upload so that
            // duplicates get new names. The progress total is the number of requested ids.
            if (copy.FromFiles != null && copy.FromFiles.Any())
            {
                var usedNames = await GetUsedFileNamesInDestinationCollection(copy.ToCollection);
                _copyProgress.Reset(copy.FromFiles.Count);
                var filesToCopy = await FromStore.GetSelectedFiles(copy.FromFiles, false);
                copyResult.Files = await DoCopyFiles(filesToCopy, copy.ToCollection, usedNames);
            }

            // Only the first selected collection is copied. File lists for its whole tree are
            // fetched up front, so the progress total is known before anything is uploaded.
            // usedNames holds the names of collections already inside the target.
            if (copy.FromCollections != null && copy.FromCollections.Any())
            {
                var srcCollection = await FromStore.GetCollection(copy.FromCollections.First(), true);
                var allFilesMap = await GetAllFilesFromCollectionTree(srcCollection);
                _copyProgress.Reset(allFilesMap.Sum(x => x.Value.Count));
                var toCollections = await ToStore.GetCollections(copy.ToCollection);
                var usedNames = toCollections?.Select(x => x.Name).Distinct().ToList();
                await DoCopyCollection(srcCollection, copy.ToCollection, copyResult.Collections, allFilesMap, usedNames);
            }
            return copyResult;
        }

        /// <summary>
        /// Creates the collection in the target, copies its own files, then recurses into its
        /// children under the new copy. Only the top-level call receives usedNames, so only that
        /// collection can be renamed. allFilesMap must contain every id in the tree, as built by
        /// GetAllFilesFromCollectionTree.
        /// </summary>
        private async Task DoCopyCollection(ApiCollection srcCollection, Guid? toCollection, List<ApiCollection> addedCollections, Dictionary<Guid,List<ApiFile>> allFilesMap, List<string> usedNames = null)
        {
            if (usedNames != null && usedNames.Any())
            {
                srcCollection.Name = NewCollectionNameAlgoritm.GenerateNewName(srcCollection.Name, usedNames, false);
            }
            var copiedCollection = await ToStore.AddCollection(srcCollection.Name, toCollection, true);
            addedCollections.Add(copiedCollection);
            var filesToCopy = allFilesMap[srcCollection.Id];
            await DoCopyFiles(filesToCopy, copiedCollection.Id);
            if (srcCollection.Children != null && srcCollection.Children.Any())
            {
                foreach (var child in srcCollection.Children)
                {
                    await DoCopyCollection(child, copiedCollection.Id, addedCollections, allFilesMap);
                }
            }
        }
        
        /// <summary>
        /// Zips each file body into an upload model, renames any file whose normalized extension
        /// already has used names in the target, then uploads. Without usedNames no renaming
        /// happens, as for files inside copied collections.
        /// </summary>
        private async Task<List<ApiFile>> DoCopyFiles(List<ApiFile> fromFiles, Guid? toCollection, Dictionary<string, List<string>> usedNames = null)
        {
            var toUpload = await GetUploadFileModels(fromFiles);
            if (usedNames != null)
            {
                foreach (var file in toUpload)
                {
                    var extenstion = file.Extension.NormalizeExtension();
                    if (usedNames.ContainsKey(extenstion) && usedNames[extenstion].Any() )
                    {
                        file.Name = NewCollectionNameAlgoritm.GenerateNewName(file.Name, usedNames[extenstion], false);
                    }
                }
            }
            return await UploadFiles(toCollection, toUpload);
        }
        
        /// <summary>
        /// Pages through a collection's files 100 at a time, sorted by name; the first call also
        /// returns the total count. Example: 250 files gives 250/100 = 2 pages plus 1 for the
        /// remainder, so 3 pages. Page 1 comes from the first call and the loop fetches pages 2 and
        /// 3.
        /// </summary>
        private async Task<List<ApiFile>> GetAllFilesFromCollection(Guid fromCollectionId)
        {
            var pageSize = 100;
            var querySettings = new FileQuerySettings(null, nameof(ApiFile.Name));
            var result = await FromStore.GetCollectionFiles(fromCollectionId, new GetFilesInfo(1, pageSize), querySettings);

            var totalCount = result.Item1;
            var pages = totalCount/pageSize + (totalCount % pageSize> 0 ? 1 : 0);
            var allFiles = new List<ApiFile>();
            allFiles.AddRange(result.Item2);
            for(var i = 2; i <= pages; ++i)
            {
                var filesPage = await FromStore.GetCollectionFiles(fromCollectionId, new GetFilesInfo(i, pageSize), querySettings);
                allFiles.AddRange(filesPage.Item2);
            }
            return allFiles;
        }

        /// <summary>
        /// Uploads one chunk at a time, with chunks formed by DivideForChunks from zipped sizes.
        /// After each chunk it reports the running total of uploaded files, for example 40 and then
        /// 75.
        /// </summary>
        private async Task<List<ApiFile>> UploadFiles(Guid? toCollection, List<UploadFileModel> toUpload)
        {
            var chunks = toUpload.DivideForChunks(x => x.ZippedData.Length).ToList();
            var uploadFiles = new List<ApiFile>();
            for (int i = 0; i < chunks.Count; i++)
            {
                var uploadResult = await ToStore.UploadFiles(toCollection, chunks[i], true);
                var deserializer = new WebApiSerializer();
                var uploaded = deserializer.DeserializeJson<List<ApiFile>>(uploadResult.UploadedApiFilesJson);
                uploadFiles.AddRange(uploaded);
                _copyProgress.NotifyCopy(uploadFiles.Count);
            }

            return uploadFiles;
        }

        /// <summary>
        /// Downloads each body from the source one at a time and zips it. The name and file type
        /// carry over to the upload model.
        /// </summary>
        private async Task<List<UploadFileModel>> GetUploadFileModels(List<ApiFile> files)
        {
            var toUpload = new List<UploadFileModel>();
            foreach (var file in files)
            {
                var uploadVm = new UploadFileModel
                {
                    Name = file.Name
                };
                uploadVm.SetExtension(file.Type.ToFileType());
                uploadVm.ZippedData = ZipUtility.Zip(await FromStore.GetFileBody(file.Id));
                toUpload.Add(uploadVm);
            }

            return toUpload;
        }

        /// <summary>
        /// Maps each extension, as the target store returns it, to the names of the files with that
        /// extension in the target collection.
        /// </summary>
        private async Task<Dictionary<string, List<string>>> GetUsedFileNamesInDestinationCollection(Guid? collectionId)
        {
            return (await ToStore.GetFileNames(collectionId))
                .ToLookup(x => x.Extenstion, x => x.Name)
                .ToDictionary(x => x.Key, x => x.ToList());
        }

        /// <summary>
        /// Disconnects the cloud store, then sets its project to the cloud side's project id.
        /// </summary>
        private async Task PrepareCloudDataStore()
        {
            var cloudStore = (CloudDataStore)(_cloudToLocal ? FromStore : ToStore);
            var projectId = _cloudToLocal ? _fromProjectId : _toProjectId;
            cloudStore.Disconnect();
            await cloudStore.SetProjectId(projectId);
        }
        
        /// <summary>
        /// Fills one shared map, passed down the recursion, from each collection id in the tree to
        /// all of that collection's files, visiting depth first. A repeated id would make
        /// Dictionary.Add throw.
        /// </summary>
        private async Task<Dictionary<Guid,List<ApiFile>>> GetAllFilesFromCollectionTree(ApiCollection srcCollection, Dictionary<Guid, List<ApiFile>> allFilesMap = null)
        {
            if (allFilesMap == null)
            {
                allFilesMap = new Dictionary<Guid, List<ApiFile>>();
            }

            var fromCollectionFiles = await GetAllFilesFromCollection(srcCollection.Id);
            allFilesMap.Add(srcCollection.Id, fromCollectionFiles);
            if (srcCollection.Children != null && srcCollection.Children.Any())
            {
                foreach (var child in srcCollection.Children)
                {
                    await GetAllFilesFromCollectionTree(child, allFilesMap);
                }
            }
            return allFilesMap;
        }
    }
}
