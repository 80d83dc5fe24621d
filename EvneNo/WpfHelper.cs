/*
 * Application-level WPF helpers that find the window to treat as current and, at startup, apply
 * the Telerik Windows7 theme and a language based on the current culture.
 */
using System.Linq;
using System.Windows;
using Telerik.Windows.Controls;

namespace EvneNo
{
    public static class WpfHelper
    {
        public static Window GetCurrentWindow()
        {
            Application app = Application.Current;

            Window ret = null;

            // Runs synchronously on the UI dispatcher so the window list can be read from any
            // thread. The first active window wins; otherwise MainWindow is returned, which may be
            // null.
            Application.Current.Dispatcher.Invoke(() =>
            {
                foreach (Window window in app.Windows.Cast<Window>().Where(window => window.IsActive))
                {
                    ret = window;
                    return;
                }

                ret = app.MainWindow;
            });

            return ret;
        }

        public static void InitializeApplication(Window mainWindow)
        {
            if (mainWindow == null)
            {
                throw new System.ArgumentNullException(nameof(mainWindow));
            }

            StyleManager.ApplicationTheme = new Windows7Theme();
            mainWindow.SetDefaultLanguage();
        }
    }
}
