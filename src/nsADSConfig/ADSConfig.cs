using System;
using System.Windows.Forms;

namespace nsADSConfig {
    static class ADSConfig {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main() {
            // Both calls must come before the first window is created.
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new ADSConfig_Main());
        }
    }
}
