using System;

namespace FiberizerWeb.Infrastructure
{
    // The site's hub of the real OTDRs (TL1 service): the project and OTDR go with every call as the proxy's state.
    public class Tl1ServiceHubWrapper : FiberizerWebSiteHubBase
    {
        private Guid _initializedProjectId;
        private Guid _initializedOtdrId;

        public Tl1ServiceHubWrapper()
        {
            HubName = "Tl1ServiceHub";
        }

        public Guid ProjectId { get; set; }

        public Guid OtdrId { get; set; }

        protected override bool SettingsChanged()
        {
            return ProjectId != _initializedProjectId || OtdrId != _initializedOtdrId;
        }

        protected override void OnInitialize()
        {
            _initializedProjectId = ProjectId;
            _initializedOtdrId = OtdrId;
            HubProxy["ProjectId"] = ProjectId.ToString();
            HubProxy["OtdrId"] = OtdrId.ToString();
        }
    }
}
