// Stand-in for FastReport's DatabaseLoginEventArgs: lets a handler give the connection string.
using System;

namespace FastReport
{
    public class DatabaseLoginEventArgs : EventArgs
    {
        public string ConnectionString { get; set; }
    }
}
