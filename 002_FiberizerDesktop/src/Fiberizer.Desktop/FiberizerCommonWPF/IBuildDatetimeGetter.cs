/*
 * Supplies a DateTime, which the about screen resolves through IoC and shows as the build date.
 */
using System;

namespace Fiberizer.Common
{
    public interface IBuildDatetimeGetter
    {
        DateTime Get();
    }
}
