// Stands in for WPF's controls (PresentationFramework) under Mono: empty shells in WPF's class hierarchy, so that the views
// deriving from UserControl and the controls they name (x:Name fields) load.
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
}

namespace System.Windows.Controls.Primitives
{
    public class ButtonBase : ContentControl
    {
    }
}
