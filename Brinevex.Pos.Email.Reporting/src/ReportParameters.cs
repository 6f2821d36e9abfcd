/// <summary>
/// The names of the parameters that a report template is exported with.
/// </summary>
internal static class ReportParameters
{
    internal const string BusinessDayStart = "BusinessDayStart";
    internal const string BusinessDayEnd = "BusinessDayEnd";
    internal const string ExtendedData = "ExtendedData";
    internal const string BaseCurrency = "BaseCurrency";
    internal const string TranslationCulture = "TranslationCulture";
    internal const string ReportCulture = "ReportCulture";
    internal const string SessionCulture = "SessionCulture";
    internal const string ReportNestingLevel = "ReportNestingLevel";
}
