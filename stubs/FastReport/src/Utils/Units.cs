// Stand-in for FastReport's Units: report units (screen pixels) per length unit.
namespace FastReport.Utils
{
    public static class Units
    {
        public const float Millimeters = 3.78f;

        public const float Centimeters = 37.8f;
    }
}
