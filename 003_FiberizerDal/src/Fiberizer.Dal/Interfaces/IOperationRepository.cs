/*
 * Declares cross-file project operations: zipping to bytes, copying between projects, creating
 * samples, bidirectional links, comparison sets, link maps and template application, plus name
 * listing and search. Copy and Search return types nested in the OperationRepository class, so
 * this interface depends on that class.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using FiberizerApi.Shared.Models;
using FiberizerShared;
using FiberizerShared.Abstract;
using FiberizerWeb.Site.DataAccessLayer.Entities;
using Fiberizer.Dal.Models;
using FiberizerApi.DAL.Models;

namespace Fiberizer.Dal
{
    public interface IOperationRepository
    {
        // Operations
        byte[] Zip(CurrentProject acc, ApiZip zip);
        /// <summary>
        /// reportProgress is optional and receives CopyingProgressArgs values.
        /// </summary>
        OperationRepository.CopyResult Copy(CurrentProject toAcc, ApiCopy copy, Action<CopyingProgressArgs> reportProgress = null);
        bool CreateSamples(CurrentProject acc, string samplesDir);
        bool CreateBidirLink(CurrentProject acc, List<BidirSource> bidirSources);
        Guid GenerateBidir(CurrentProject acc, Guid? collectionId, BidirSource bidirSource);
        Guid CreateCompareMany(CurrentProject acc, Guid? collectionId, string name, List<Guid> ids);
        List<FileName> GetSorFileNames(CurrentProject acc, Guid collectionId);
        Task<List<FileFullName>> GetFileNamesWithExtension(CurrentProject acc, Guid? collectionId, string extension = null);

        /// <summary>
        /// Takes two separate id lists, one for direct and one for inverted application of the
        /// template.
        /// </summary>
        void TemplateFiles(CurrentProject acc, 
            Guid templateId, 
            List<Guid> toDirectIds, 
            List<Guid> toInvertIds,
            OtherEndInfo otherEndInfo,
            PonInfo ponInfo);

        /// <summary>
        /// Returns a Guid, whereas BuildLinkMap returns a string. Both take the same macrobend
        /// threshold as a double.
        /// </summary>
        Guid CreateLinkMap(CurrentProject acc, 
            Guid? collectionId, 
            string name, 
            List<Guid> ids, 
            double macrobendThreshold);

        string BuildLinkMap(CurrentProject acc, List<Guid> sorIds, double macrobendThreshold);

        /// <summary>
        /// pageSize and the type filter bound the result. collectionId may be null.
        /// </summary>
        OperationRepository.SearchResult Search(CurrentProject acc, int pageSize, string searchText, Guid? collectionId, bool searchCollections, FiberizerApi.DAL.Models.FileType.FileTypeFilter typeFilter);
    }
}
