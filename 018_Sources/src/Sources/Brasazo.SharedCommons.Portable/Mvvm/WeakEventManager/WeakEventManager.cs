/*
 * Declares a listener that gets the manager type, sender and event args, and returns a bool.
 */
using System;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;

namespace Brasazo.SharedCommons.Mvvm
{
    public interface IWeakEventListener
    {
        bool ReceiveWeakEvent(Type managerType, object sender, EventArgs e);
    }
}
