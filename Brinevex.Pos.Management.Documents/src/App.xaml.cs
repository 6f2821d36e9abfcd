/*
 * WPF application type whose constructor only calls the base Application constructor.
 */
using Brinevex.Pos.Core;
using System.Windows;

namespace Brinevex.Pos.Management.Documents
{
    public class App : Application
    {
        public App()
        : base()
        {
        }
    }
}
