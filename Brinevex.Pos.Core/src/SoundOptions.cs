namespace Brinevex.Pos.Core
{
    /// <summary>
    /// Which sounds play when sounds are on.
    /// </summary>
    public class SoundOptions
    {
        public bool PlayNavigationSound { get; set; } = true;

        public bool PlayItemAddedSound { get; set; } = true;
    }
}
