/*
 * Combines change kinds as bit flags, each base member on its own bit, so a filter can admit
 * several kinds at once.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq.Expressions;

namespace Brasazo.SharedCommons.Mvvm.PropertyObserver
{
    [Flags]
    internal enum NotificationFilter
    {
        // ReSharper disable once UnusedMember.Local
        Add = 0x1,
        Remove = 0x2,
        Reset = 0x4,
        Replace = 0x8,
        ChangeReference = 0x10,
        /// <summary>
        /// Equals 0x1F, so masking with it tests for any collection-level change while excluding
        /// ItemProperty (0x20).
        /// </summary>
        Collection = Add | Remove | Reset | Replace | ChangeReference,
        ItemProperty = 0x20,
        // ReSharper disable once UnusedMember.Local
        All = Collection | ItemProperty
    }
}
