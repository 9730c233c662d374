using System.Collections.Generic;

namespace FiberizerWeb.ViewModels.RightPanel.CableInstance
{
    // A node of the cable-instance tree (cable, module, fibre, wavelength measurement).
    public interface ICiTreeNode
    {
        CiTestStatus CiTestStatus { get; set; }

        bool IsExpanded { get; set; }

        IEnumerable<ICiTreeNode> Children { get; }
    }

    public enum CiTestStatus
    {
        NotTested,
        Ok,
        Fail,
        NoTest = NotTested,
        NotOk = Fail
    }
}
