/*
 * Declares the file-store contract, with every call scoped to a CurrentProject. Most listing calls
 * run asynchronously and return File lists, and each is paired with a synchronous count for the
 * same scope. The count calls take no FileIncluder or GetFilesInfo. The remaining calls read,
 * upload, remove and patch single files or batches, and analyse or change measurement data through
 * string changesets.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using FiberizerApi.Shared.Models;
using FiberizerShared;
using FiberizerShared.Abstract;
using FiberizerShared.Filter;
using FiberizerWeb.Site.DataAccessLayer.Entities;
using Fiberizer.Dal.Models;

namespace Fiberizer.Dal
{
    public interface IFilesRepository
    {
        /// <summary>
        /// Selects by an explicit id list rather than a scope, so it has no paired count.
        /// </summary>
        Task<List<File>> GetSelectedFiles(CurrentProject acc, List<Guid> fileIds, FileIncluder includer, FileQuerySettings querySettings = null);
        /// <summary>
        /// Runs synchronously, unlike its neighbours, and returns the wavelengths as strings.
        /// </summary>
        List<string> GetWavelengthsFromOltsFiles(CurrentProject acc, List<Guid> fileIds);

        // FileSpecific
        Task<List<File>> GetRootFiles(CurrentProject acc, FileIncluder includer, GetFilesInfo info, FileQuerySettings querySettings = null);
        /// <summary>
        /// Accepts the same optional FileQuerySettings as the list call, so a caller can pass
        /// identical settings to both.
        /// </summary>
        int GetRootFilesCount(CurrentProject acc, FileQuerySettings querySettings = null);
        Task<List<File>> GetAllFiles(CurrentProject acc, FileIncluder includer, GetFilesInfo info, FileQuerySettings querySettings = null);
        int GetAllFilesCount(CurrentProject acc, FileQuerySettings querySettings = null);
        Task<List<File>> GetCollectionFiles(CurrentProject acc, Guid collectionId, FileIncluder includer, GetFilesInfo info, FileQuerySettings querySettings = null);
        int GetCollectionFilesCount(CurrentProject acc, Guid collectionId, FileQuerySettings querySettings = null);
        Task<List<File>> GetReportFiles(CurrentProject acc, Guid reportId, FileIncluder includer, GetFilesInfo info, FileQuerySettings querySettings = null);
        int GetReportFilesCount(CurrentProject acc, Guid reportId, FileQuerySettings querySettings = null);

        Task<List<File>> GetRootRouteFiles(CurrentProject acc, FileIncluder includer, GetFilesInfo info, FileQuerySettings querySettings = null);
        /// <summary>
        /// Unlike GetRootFilesCount, this count and the route, OTDR and proto-cable counts below
        /// take no FileQuerySettings. Settings given to the list call cannot be passed to these
        /// counts.
        /// </summary>
        int GetRootRouteFilesCount(CurrentProject acc);
        Task<List<File>> GetRouteFiles(CurrentProject acc, Guid routeId, FileIncluder includer, GetFilesInfo info, FileQuerySettings querySettings = null);
        int GetRouteFilesCount(CurrentProject acc, Guid routeId);

        /// <summary>
        /// This overload narrows by a module serial number and a mainframe id string. The overload
        /// two lines down takes neither.
        /// </summary>
        Task<List<File>> GetOtdrFiles(CurrentProject acc, string opticalModuleSerialNumber, string otdrMainframeId, FileIncluder includer, GetFilesInfo info, FileQuerySettings querySettings = null);
        int GetOtdrFilesCount(CurrentProject acc, string opticalModuleSerialNumber, string otdrMainframeId);
        Task<List<File>> GetOtdrFiles(CurrentProject acc, FileIncluder includer, GetFilesInfo info, FileQuerySettings querySettings = null);
        int GetOtdrFilesCount(CurrentProject acc);

        Task<List<File>> GetProtoCableFiles(CurrentProject acc, Guid protoCableId, FileIncluder includer, GetFilesInfo info, FileQuerySettings querySettings = null);
        int GetProtoCableFilesCount(CurrentProject acc, Guid protoCableId);
        Task<List<File>> GetProtoCableFiles(CurrentProject acc, FileIncluder includer, GetFilesInfo info, FileQuerySettings querySettings = null);
        int GetProtoCableFilesCount(CurrentProject acc);

        /// <summary>
        /// Takes a free-text filter and two inclusion flags in place of a FileIncluder. The count
        /// repeats the same three arguments.
        /// </summary>
        Task<List<File>> GetCableInstanceFiles(CurrentProject acc, string filter, bool includeCables, bool includeModules, GetFilesInfo info, FileQuerySettings querySettings = null);
        int GetCableInstanceFilesCount(CurrentProject acc, string filter, bool includeCables, bool includeModules);

        Task<List<File>> GetFilterFiles(CurrentProject acc, FilterParameters filterParameters, FileIncluder includer, GetFilesInfo info, FileQuerySettings querySettings = null);
        int GetFilterFilesCount(CurrentProject acc, FilterParameters filterParameters, FileQuerySettings querySettings = null);


        // Operations
        File GetFile(CurrentProject acc, Guid fileId, bool includeFileBody = false, bool includeCollection = false, bool includeRelations = false);
        /// <summary>
        /// fsSync defaults to true here and in UploadFiles.
        /// </summary>
        void RemoveFiles(CurrentProject acc, List<Guid> fileIds, bool fsSync = true);
        /// <summary>
        /// The tuple holds one Tag, a list of Tags and the files that were skipped. The single-file
        /// variant returns only a Tag.
        /// </summary>
        Tuple<Tag, List<Tag>, List<SkippedFile>> UploadBidirFiles(CurrentProject acc, Guid? collectionId, List<UploadBidirFileModel> bidirFiles);
        Tag UploadBidirFile(CurrentProject acc, Guid? collectionId, UploadBidirFileModel bidirFile);
        /// <summary>
        /// The tuple returns the skipped files first and the stored files second. extractEmbedded
        /// also defaults to true.
        /// </summary>
        Tuple<List<SkippedFile>, List<File>> UploadFiles(CurrentProject acc, Guid? tagId, List<UploadFileModel> files, bool fsSync = true, bool extractEmbedded = true);
        /// <summary>
        /// Takes an UploadFileSettings object where the batch call takes separate flags.
        /// </summary>
        File UploadFile(CurrentProject acc, UploadFileModel discFile, UploadFileSettings uploadSettings);
        File PatchFile(CurrentProject acc, Guid fileId, PatchFile patch);
        /// <summary>
        /// Takes the new body as already-zipped bytes.
        /// </summary>
        void UpdateFileBody(CurrentProject acc, Guid fileId, byte[] zippedData);
        /// <summary>
        /// Takes a changeset string plus AnalyzeSettings and returns a string. ApplyChangeset
        /// instead returns SorCalculateData.
        /// </summary>
        string GetAnalyzedChangeset(CurrentProject acc, Guid sorId, string changeSet, AnalyzeSettings settings);
        void AnalyzeFiles(CurrentProject acc, List<Guid> shouldBeSorFileIds, AnalyzeSettings settings);
        SorCalculateData ApplyChangeset(CurrentProject acc, Guid sorId, string changeset);
        void UpdateFileUiParameters(CurrentProject acc, Guid fileId, string uiParameters);

        // Sor Common Properties
        ApiSorCommonProperties GetSorCommonProperties(CurrentProject acc, List<Guid> fileIds);
        /// <summary>
        /// Writes one changeset to every listed id.
        /// </summary>
        void SetSorCommonProperties(CurrentProject acc, List<Guid> sorIds, ApiSorCommonProperties changeset);

        /// <summary>
        /// Returns an id array and has only FileQuerySettings as input besides the ids and project.
        /// </summary>
        Guid[] OrderFileIds(CurrentProject acc, Guid[] fileIds, FileQuerySettings fileQuerySetting);
    }
}
