/*
 * Sets up the Importer, then loops forever, pausing PauseMilliseconds each time ProcessEstimates
 * returns false.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using DorneRen.Common;

namespace DorneRen.Core
{
    public static class Program
    {
        /// <summary> How long the Importer waits when the server has nothing new </summary>
        private const int PauseMilliseconds = 60000;

        [STAThread]
        public static void Main()
        {
            // Stops WinForms from installing its synchronization context on this thread when a
            // form is first created.
            WindowsFormsSynchronizationContext.AutoInstall = false;
            InitTools.Init();
            InitTools.StartLicenseModule();
            ProgramFolders.SetupDirectories();
            while (true)
            {
                if (!BatchLoader.ProcessEstimates())
                {
                    Thread.Sleep(PauseMilliseconds);
                }
            }
        }
    }
}
