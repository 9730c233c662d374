/*
 * Builds a tree of checkable tag view models from a tag collection tree, mapping each node with
 * AutoMapper and dropping every node the predicate rejects, along with its whole subtree. The
 * public overloads all funnel into the private generic method. That method maps one node, links
 * the result back to its source, then converts the children through the enumerable overload, which
 * filters and recurses. The node passed in as the root is never tested by the predicate; only its
 * descendants are.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AutoMapper;
using FiberizerWeb.ViewModels;
using FiberizerWeb.ViewModels.MoveDialog;

namespace FiberizerWeb.Infrastructure
{
    public static class CheckableTagViewModelConverter
    {
        /// <summary>
        /// One mapper, built from the mapping profile, is shared by every conversion.
        /// </summary>
        private static readonly IMapper FiberizerWebMapper = new MapperConfiguration(
            cfg =>
            {
                cfg.AddProfile<FiberizerWebMappingProfile>();
            }).CreateMapper();

        /// <summary>
        /// Converts the whole tree with nothing skipped.
        /// </summary>
        public static CheckableTagViewModel ConvertRecursively(this StrongCollectionViewModel<TagViewModel> source)
        {
            return ConvertRecursivelySkipping(source, _ => false);
        }

        public static CheckableTagViewModel ConvertRecursivelySkipping(
            StrongCollectionViewModel<TagViewModel> source,
            Predicate<TagViewModel> shouldSkipTagAndItsChildren)
        {
            return ConvertRecursivelySkipping(source, source.Childs, shouldSkipTagAndItsChildren);
        }

        public static CheckableTagViewModel ConvertRecursivelySkipping(
            TagViewModel source,
            Predicate<TagViewModel> shouldSkipTagAndItsChildren)
        {
            return ConvertRecursivelySkipping(source, source.Childs, shouldSkipTagAndItsChildren);
        }

        public static IEnumerable<CheckableTagViewModel> ConvertRecursivelySkipping(
            IEnumerable<TagViewModel> sourceList,
            Predicate<TagViewModel> shouldSkipTagAndItsChildren)
        {
            // This is lazy, so the predicate and conversion run only when the private method's
            // foreach enumerates the result.
            return sourceList.Where(x => !shouldSkipTagAndItsChildren(x))
                             .Select(x => ConvertRecursivelySkipping(x, shouldSkipTagAndItsChildren));
        }

        private static CheckableTagViewModel ConvertRecursivelySkipping<TVm>(
            TVm source,
            IEnumerable<TagViewModel> children,
            Predicate<TagViewModel> shouldSkipTagAndItsChildren)
            where TVm : CollectionViewModel
        {
            var result = FiberizerWebMapper.Map<TVm, CheckableTagViewModel>(source);
            // Keeps a reference to the node it was mapped from.
            result.SourceCollection = source;
            foreach (var sourceChild in ConvertRecursivelySkipping(children, shouldSkipTagAndItsChildren))
            {
                // The child's Parent is set before it joins Children, so each converted child
                // points at its converted parent.
                sourceChild.Parent = result;
                result.Children.Add(sourceChild);
            }
            return result;
        }
    }
}
