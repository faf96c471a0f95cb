/*
 * Builds, once at construction, a list of culture identifiers for binding: zero first, then the
 * current UI culture's LCID, then the values from CountryHelper.
 */
using System.Collections.Generic;
using System.Globalization;
using Seldavex.Lordevan.Utilities;

namespace Seldavex.Lordevan.Modules.Patients.ViewModels
{
    /// <summary>
    /// Provides a view model for binding to culture identifiers.
    /// </summary>
    class CountryIdListViewModel : ViewModelBase
    {
        public CountryIdListViewModel()
        {
            var list = new List<int> {
                0,
                CultureInfo.CurrentUICulture.LCID
            };
            list.AddRange(CountryHelper.GetCountryLCIDs());
            CountryIds = list;
        }

        /// <summary>
        /// Assigned only in the constructor, so it never raises a property change notification.
        /// </summary>
        public IList<int> CountryIds { get; }
    }
}
