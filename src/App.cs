/*
 * Shows a new PMS page as the root visual when the application's Startup event fires.
 */
using System;
using System.Windows;

namespace boor
{
    public class App : Application
    {
        public App() {
            Startup += Application_Startup;
        }

        private void Application_Startup(object sender, EventArgs e) {
            RootVisual = new PMS();
        }
    }
}
