/*
 * Holds options for one file upload: the mode, an analysis flag that defaults to false, and
 * optional collection and route ids.
 */
using System;
using FiberizerShared;

namespace Fiberizer.Dal.Models
{
    public class UploadFileSettings
    {
        public UploadFileMode Mode;
        public bool Analyze = false;
        public Guid? CollectionId;
        public Guid? RouteId;
    }
}
