/*
 * Passes each found DLL path to AssemblyLoading handlers; setting Cancel true skips loading that
 * file.
 */
using System;

namespace Brinevex.Modularity
{
    public class AssemblyLoadingEventArgs : EventArgs
    {
        public AssemblyLoadingEventArgs(string fileName)
        {
            this.FileName = fileName;
        }

        public string FileName { get; }

        public bool Cancel { get; set; }
    }
}
