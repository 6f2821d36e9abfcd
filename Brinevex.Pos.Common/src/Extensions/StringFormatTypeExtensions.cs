namespace Brinevex.Pos.Common.Extensions
{
    public static class StringFormatTypeExtensions
    {
        /// <summary>
        /// The format string of <paramref name="type"/>, as <see cref="StringFormatExtension"/> gives it.
        /// </summary>
        public static string GetStringFormat(this StringFormatType type)
        {
            return StringFormatExtension.GetStringFormat(type);
        }
    }
}
