/*
 * Declares collection operations on Tag entities, each scoped to a CurrentProject. They cover
 * listing by parent with optional ordering, fetching one collection with optional child tags and
 * files, lookup by name, and creating, patching and removing collections. Create, remove and patch
 * each take an fsSync flag that defaults to true.
 */
using FiberizerWeb.Site.DataAccessLayer.Entities;
using System;
using System.Collections.Generic;
using Fiberizer.Dal.Models;

namespace Fiberizer.Dal
{
    public interface ICollectionsRepository
    {
        List<Tag> GetCollections(CurrentProject acc, Guid? parentId, string orderString = null);
        List<Tag> GetAllCollectionsWithChildTags(CurrentProject acc, string orderString = null);
        Tag GetCollection(CurrentProject acc, Guid collectionId, bool includeChildTags = false, bool includeChildFiles = false);
        Tag TryGetCollectionByName(CurrentProject acc, string name, Guid? parentId);
        void RemoveCollection(CurrentProject acc, Guid collectionId, bool fsSync = true);
        Tag CreateCollection(CurrentProject acc, string name, Guid? parentId, bool fsSync = true);
        Tag CreateCollectionByPath(CurrentProject acc, string path, Guid? parentId);
        Tag PatchCollection(CurrentProject acc, Guid collectionId, PatchCollection patch, bool fsSync = true);
    }
}
