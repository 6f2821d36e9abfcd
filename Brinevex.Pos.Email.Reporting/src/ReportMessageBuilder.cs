/*
 * Builds a default email body from translated templates, some filled through string.Format, with
 * blank lines between sections. The text is rebuilt on each read of DefaultBody, so it follows the
 * current translation.
 */
using Brinevex.Common.Text;
using System.Text;

internal class ReportMessageBuilder
{
    internal string DefaultBody
    {
        get
        {
            StringBuilder stringBuilder = new StringBuilder();
            // Each template is translated first, then receives its arguments; AppendLine ends
            // every line with Environment.NewLine.
            stringBuilder.AppendLine(string.Format(TranslationService.GetTranslation(i.a(14435)), (object)i.a(14400), (object)i.a(14409)));
            stringBuilder.AppendLine();
            stringBuilder.AppendLine(string.Format(TranslationService.GetTranslation(i.a(14417)), (object)i.a(14342)));
            stringBuilder.AppendLine();
            stringBuilder.AppendLine(TranslationService.GetTranslation(i.a(14344)));
            stringBuilder.AppendLine(i.a(14590));
            stringBuilder.AppendLine();
            stringBuilder.AppendLine(TranslationService.GetTranslation(i.a(14531)));
            stringBuilder.AppendLine(i.a(14496));
            stringBuilder.AppendLine();
            stringBuilder.AppendLine(string.Format(TranslationService.GetTranslation(i.a(14504)), (object)i.a(14491)));
            stringBuilder.AppendLine(string.Format(TranslationService.GetTranslation(i.a(16235)), (object)i.a(16209)));
            return stringBuilder.ToString();
        }
    }
}
