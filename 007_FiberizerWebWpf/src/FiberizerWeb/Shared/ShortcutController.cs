/*
 * Shows the shell's internal properties once Left Shift, O and T are held down together. KeyDown
 * sets static flags and KeyUp clears them. The shell view model comes from the Caliburn.Micro IoC
 * container when the class is first used. Once the properties are visible, both handlers return
 * early, so these handlers never hide them again.
 */
using System.Windows.Input;
using Caliburn.Micro;
using FiberizerWeb.ViewModels;

namespace FiberizerWeb.Shared
{
    public static class ShortcutController
    {
        private static ShellViewModel _shell;

        static ShortcutController()
        {
            _shell = IoC.Get<ShellViewModel>();
        }

        private static bool _shiftPressed;
        private static bool _keyOpressed;
        private static bool _keyTpressed;

        public static void OnKeyDown(object sender, KeyEventArgs e)
        {
            if (_shell.IsVisibleInternalProperties)
                return;

            if (e.Key == Key.LeftShift)
                _shiftPressed = true;
            else if (e.Key == Key.O)
                _keyOpressed = true;
            else if (e.Key == Key.T)
                _keyTpressed = true;

            // Evaluated on every key down, so the three keys can be pressed in any order. Right
            // Shift does not count.
            _shell.IsVisibleInternalProperties = _shiftPressed && _keyTpressed && _keyOpressed;
        }

        public static void OnKeyUp(object sender, KeyEventArgs e)
        {
            if (_shell.IsVisibleInternalProperties)
                return;

            if (e.Key == Key.LeftShift)
                _shiftPressed = false;
            else if (e.Key == Key.O)
                _keyOpressed = false;
            else if (e.Key == Key.T)
                _keyTpressed = false;
        }
    }
}
