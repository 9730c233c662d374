/*
 * Extension methods that search WPF trees. The parent searches climb through LogicalTreeHelper or
 * VisualTreeHelper until they reach an ancestor of the requested type (and, in one overload, one
 * that passes a predicate). The child searches go down the visual tree depth-first in pre-order,
 * either lazily yielding every match or returning only the first one.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace Brasazo.SharedCommons
{
    public static class VisualTreeExt
    {
        /// <summary>
        /// The search starts at the parent, so the element itself is never returned; reaching the
        /// root without a match yields null.
        /// </summary>
        public static T GetLogicalParent<T>(this DependencyObject element) where T : DependencyObject
        {
            while (element != null)
            {
                element = LogicalTreeHelper.GetParent(element);
                if (element is T)
                    break;
            }

            return element as T;
        }


        public static T GetVisualParent<T>(this DependencyObject element) where T : DependencyObject
        {
            while (element != null)
            {
                element = VisualTreeHelper.GetParent(element);
                if (element is T)
                    break;
            }

            return element as T;
        }

        /// <summary>
        /// Unlike the overload above, ancestors of type T that fail the predicate are passed over
        /// and the climb continues.
        /// </summary>
        public static T GetVisualParent<T>(this DependencyObject element, Func<T, bool> predicate) where T : DependencyObject
        {
            while (element != null)
            {
                element = VisualTreeHelper.GetParent(element);
                if (element is T t && predicate(t))
                    return t;
            }

            return null;
        }

        /// <summary>
        /// Since this is a recursive method, expect a substantial delay in visual tree with thousands of elements
        /// </summary>
        public static IEnumerable<T> FindVisualChildren<T>(this DependencyObject element) where T : DependencyObject
        {
            // As an iterator, this check runs only when enumeration starts; a null element yields
            // nothing.
            if (element == null) yield break;

            var childrenCount = VisualTreeHelper.GetChildrenCount(element);

            for (var i = 0; i < childrenCount; i++)
            {
                var child = VisualTreeHelper.GetChild(element, i);

                if (child is T)
                {
                    yield return (T) child;
                }

                // A match is yielded before its own descendants, and matches nested inside other
                // matches are returned as well.
                foreach (var childOfChild in FindVisualChildren<T>(child))
                {
                    yield return childOfChild;
                }
            }
        }

        /// <summary>
        /// A child's whole subtree is searched before its next sibling, so the result is the first
        /// match in depth-first pre-order.
        /// </summary>
        public static T FindFirstChild<T>(this DependencyObject element, Func<T, bool> predicate) where T : DependencyObject
        {
            var children = VisualTreeHelper.GetChildrenCount(element);

            for (var i = 0; i < children; i++)
            {
                var child = VisualTreeHelper.GetChild(element, i);

                if (child is T t && predicate(t))
                {
                    return t;
                }

                var childResult = FindFirstChild(child, predicate);

                if (childResult != null)
                {
                    return childResult;
                }
            }

            return null;
        }

        /// <summary>
        /// Same order as the predicate overload, but any element of type T counts as a match.
        /// </summary>
        public static T FindFirstChild<T>(this DependencyObject element) where T : DependencyObject
        {
            var children = VisualTreeHelper.GetChildrenCount(element);

            for (var i = 0; i < children; i++)
            {
                var child = VisualTreeHelper.GetChild(element, i);

                if (child is T t)
                {
                    return t;
                }

                var childResult = FindFirstChild<T>(child);

                if (childResult != null)
                {
                    return childResult;
                }
            }

            return null;
        }
    }
}
