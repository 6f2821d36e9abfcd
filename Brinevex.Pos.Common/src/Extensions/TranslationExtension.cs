/*
 * Markup extension that resolves a translation key through TranslationService when the XAML is
 * loaded.
 */
using Brinevex.Common.Text;
using System;
using System.Windows.Markup;

namespace Brinevex.Pos.Common.Extensions
{
    public class TranslationExtension : MarkupExtension
    {
        private string _key;

        public TranslationExtension()
        {

        }

        public TranslationExtension(string key)
        {
            _key = key;
        }

        [ConstructorArgument("Key")]
        public string Key
        {
            get { return _key; }
            set { _key = value; }
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            // If the lookup throws, the key itself is returned, so the UI shows the raw key
            // instead of failing to load.
            try
            {
                return TranslationService.GetTranslation(Key);
            }
            catch
            {
                return Key;
            }
        }
    }
}
