using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Seldavex.Lordevan.Utilities;

namespace Seldavex.Lordevan.Translations
{
    /// <summary>
    /// Settings read from ApplicationSettings.xml in the program's data folder, one element per
    /// key under the root, for example &lt;Settings&gt;&lt;SelectedCulture&gt;en-US&lt;/SelectedCulture&gt;&lt;/Settings&gt;.
    /// A missing file or key reads as null.
    /// </summary>
    public class ApplicationSettings
    {
        private readonly Dictionary<string, string> values;

        private ApplicationSettings(Dictionary<string, string> values)
        {
            this.values = values;
        }

        public object this[string key] => values.TryGetValue(key, out var value) ? value : null;

        public static ApplicationSettings Load()
        {
            var path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), ApplicationInfo.ProductName, "ApplicationSettings.xml");
            var values = System.IO.File.Exists(path)
                ? XDocument.Load(path).Root.Elements().ToDictionary(e => e.Name.LocalName, e => e.Value)
                : new Dictionary<string, string>();
            return new ApplicationSettings(values);
        }
    }
}
