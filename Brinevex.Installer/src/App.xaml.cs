namespace Brinevex.Installer {
    
    
    /// <summary>
    /// App
    /// </summary>
    public partial class App : global::System.Windows.Application {
    }
}
