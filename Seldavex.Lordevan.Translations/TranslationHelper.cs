using System.Collections.ObjectModel;

namespace Seldavex.Lordevan.Translations
{
    /// <summary>
    /// The cultures the program has translations for. Strings.resx holds the English texts, which
    /// every other culture falls back to.
    /// </summary>
    public static class TranslationHelper
    {
        public static string FallbackCulture => "en-US";

        public static ReadOnlyCollection<string> SupportedCultures { get; } = new ReadOnlyCollection<string>(new[] { FallbackCulture });
    }
}
