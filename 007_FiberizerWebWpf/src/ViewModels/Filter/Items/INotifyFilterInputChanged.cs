using System;

namespace FiberizerWeb.ViewModels.Filter.Items
{
    // A part of the filter panel that tells when its input changes.
    public interface INotifyFilterInputChanged
    {
        event EventHandler FilterInputChanged;
    }

    // An item of a group whose items must differ from each other.
    public interface IUnique<in T>
    {
        void StartUniquenessValidation();

        void ValidateDifferent(T item);

        bool HasErrors { get; }
    }
}
