/*
 * Builds an ObservableCollection by adding each item of a sequence in order; a null sequence
 * throws when it is enumerated.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace FiberizerWeb.Utils
{
    public static class ObservableCollectionEx
    {
        public static ObservableCollection<T> ToObservableCollection<T>(this IEnumerable<T> myList)
        {
            var observableCollection = new ObservableCollection<T>();

            foreach (var item in myList)
            {
                observableCollection.Add(item);
            }

            return observableCollection;
        }
    }
}
