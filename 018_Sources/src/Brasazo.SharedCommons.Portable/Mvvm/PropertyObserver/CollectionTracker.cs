/*
 * Declares ItemLevel, which sets whether notifications fire on added items, removed items or item
 * property changes, and Operations, which names each kind of change the tracker can report.
 */
using System.Linq.Expressions;

namespace Brasazo.SharedCommons.Mvvm.PropertyObserver
{
    /// <summary>
    /// Specifies property change notification level
    /// </summary>
    public enum ItemLevel
    {
        ItemAdded,
        ItemRemoved,
        PropertyChanged
    }

    public enum Operations
    {
        ChangeReference,
        Add,
        Remove,
        Reset,
        Replace,
        ChangeProperty
    }
}
