using System.Windows;

namespace FiberizerWeb.AbstractUi.Document
{
    /// <summary>
    /// Interface of this item needs for item in panel "leftDock.Links":
    /// "Property should be added at this step. Items in "leftDock.Links" should support properties "IsFullSized" and "IsEnabled" strictly."
    /// </summary>
    public interface IFullSizeManager
    {
        bool IsFullSized { get; set; }
        bool IsEnabled { get; set; }

        /// <summary>
        /// It is always Visible and MaxWidth = GridLength.Auto when IsFullSized == false
        /// </summary>
        Visibility LeftPanelVisibility { get; }

        /// <summary>
        /// It is always MaxWidth = GridLength.Auto when IsFullSized == false
        /// </summary>
        double LeftPanelMaxWidth { get; }
    }
}
