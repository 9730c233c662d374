/*
 * Keeps a hub client bound to one project, RTU and RTU address. Callers set the three properties,
 * and OnInitialize snapshots them and writes them into the proxy state. SettingsChanged then tells
 * the base class whether that snapshot is stale.
 */
using System;

namespace FiberizerWeb.Infrastructure
{
    // The site's hub of the RTUs: the project, the RTU and its address go with every call as the proxy's state.
    public class RtuHubWrapper : FiberizerWebSiteHubBase
    {
        private Guid _initializedProjectId;
        private Guid _initializedRtuId;
        private string _initializedRtuBaseAddress;

        public RtuHubWrapper()
        {
            HubName = "RtuHub";
        }

        public Guid ProjectId { get; set; }

        public Guid RtuId { get; set; }

        public string RtuBaseAddress { get; set; }

        /// <summary>
        /// Returns true as soon as any property differs from the values copied by the last
        /// OnInitialize; before the first one, the snapshot holds Guid.Empty and null.
        /// </summary>
        protected override bool SettingsChanged()
        {
            return ProjectId != _initializedProjectId || RtuId != _initializedRtuId || RtuBaseAddress != _initializedRtuBaseAddress;
        }

        protected override void OnInitialize()
        {
            _initializedProjectId = ProjectId;
            _initializedRtuId = RtuId;
            _initializedRtuBaseAddress = RtuBaseAddress;
            HubProxy["ProjectId"] = ProjectId.ToString();
            HubProxy["RtuId"] = RtuId.ToString();
            HubProxy["RtuBaseAddress"] = RtuBaseAddress;
        }
    }
}
