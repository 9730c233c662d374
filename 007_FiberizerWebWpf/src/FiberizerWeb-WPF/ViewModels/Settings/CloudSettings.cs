/*
 * A settings holder for a list of cloud connections. The list is annotated as non-null, but
 * nothing at runtime enforces that.
 */
using System.Collections.Generic;
using FiberizerShared;
using JetBrains.Annotations;

namespace FiberizerWeb.Shared.ViewModels.Settings
{
    public class CloudSettings
    {
        [NotNull]
        public List<ConnectionInfo> Connections { get; set; }
    }
}
