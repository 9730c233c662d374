/*
 * Bit flags classifying a matrix; identity is zero, meaning no flag is set, while translation,
 * scaling and unknown can combine.
 */
namespace Brasazo.PortableGeometry
{
    #region Using Directives

    using System;
    using System.Diagnostics.CodeAnalysis;

    using System.Runtime.CompilerServices;


    #endregion

    [Flags]
    internal enum MatrixTypes
    {
        TRANSFORM_IS_IDENTITY = 0,
        TRANSFORM_IS_TRANSLATION = 0x00000001,
        TRANSFORM_IS_SCALING = 0x00000002,
        TRANSFORM_IS_UNKNOWN = 0x00000004
    }
}
