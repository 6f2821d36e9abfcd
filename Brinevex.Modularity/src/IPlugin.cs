namespace Brinevex.Modularity
{
    /// <summary>
    /// A plug-in that the module catalog collects and ItemsLocator hands out; its Initialize is the
    /// IPluggable one, called before it is shown or used.
    /// </summary>
    public interface IPlugin : IPluggable
    {
    }
}
