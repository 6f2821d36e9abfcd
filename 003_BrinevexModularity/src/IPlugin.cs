namespace Brinevex.Modularity
{
    /// <summary>
    /// A plug-in that ItemsLocator finds in the loaded modules; it is initialized before it is shown or used.
    /// </summary>
    public interface IPlugin
    {
        void Initialize();
    }
}
