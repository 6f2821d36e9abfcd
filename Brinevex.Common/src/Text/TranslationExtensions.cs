namespace Brinevex.Common.Text
{
    public static class TranslationExtensions
    {
        /// <summary>
        /// Translation of this key, as <see cref="TranslationService.GetTranslation"/> gives it.
        /// </summary>
        public static string GetTranslation(this string key)
        {
            return TranslationService.GetTranslation(key);
        }
    }
}
