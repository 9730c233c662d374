// Stands in for WPF's controls (PresentationFramework) under Mono: empty shells in WPF's class hierarchy, so that the views,
// the controls deriving from Control (the trace view's markers) and the controls types name or hold load.
namespace System.Windows.Controls
{
    public class Control : FrameworkElement
    {
    }

    public class ContentControl : Control
    {
    }

    public class UserControl : ContentControl
    {
    }

    public class MenuItem : Control
    {
    }

    public class Button : Primitives.ButtonBase
    {
    }

    public class Panel : FrameworkElement
    {
    }

    public class Canvas : Panel
    {
    }

    public class Grid : Panel
    {
    }

    public class StackPanel : Panel
    {
    }

    public class Image : FrameworkElement
    {
    }

    public class UIElementCollection
    {
    }
}

namespace System.Windows.Controls.Primitives
{
    public class ButtonBase : ContentControl
    {
    }
}
