// Stand-in for FastReport's UIStyle: the visual style of its controls.
namespace FastReport.Utils
{
    public enum UIStyle
    {
        Office2013
    }
}
