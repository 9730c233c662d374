/*
 * Declares an internal attribute class whose constructor takes one string name.
 */
using System;

namespace System.Data.Services.Common {
    internal class DataServiceKeyAttribute : Attribute
    {
        public DataServiceKeyAttribute(string name)
        {
        }
    }
}
