namespace Brinevex.Modularity
{
    /// <summary>
    /// A module that ModuleManager creates from its catalog and initializes once its dependencies
    /// are loaded; its Initialize is the IPluggable one.
    /// </summary>
    public interface IModule : IPluggable
    {
    }
}
