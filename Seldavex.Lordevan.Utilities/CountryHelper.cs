/*
 * Builds, once per process, a table of countries from the specific cultures the runtime knows,
 * with one entry per GeoId. Lookups between GeoIds, LCIDs and display names are answered from that
 * table.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Seldavex.Lordevan.Utilities
{
    public static class CountryHelper
    {
        private static readonly CountryRepresentation[] Countries;

        /// <summary>
        /// Runs once before first use, so all lookups share one table.
        /// </summary>
        static CountryHelper()
        {
            Countries = InitializeCountries();
        }

        public static bool IsGeoId(int countryId)
        {
            // Zero is never treated as a GeoId.
            return countryId != 0 && Countries.Any(c => c.GeoId == countryId);
        }

        public static int ToLCID(int geoId)
        {
            // Returns 0 when the GeoId is unknown.
            return Countries.FirstOrDefault(c => c.GeoId == geoId)?.LCID ?? 0;
        }

        /// <summary>
        /// Only the LCID stored for a country matches; another culture's LCID for the same country
        /// returns null.
        /// </summary>
        public static string GetCountryDisplayName(int lcid)
        {
            return Countries.FirstOrDefault(c => c.LCID == lcid)?.DisplayName;
        }

        public static IEnumerable<int> GetCountryLCIDs()
        {
            return Countries.OrderBy(c => c.DisplayName).Select(c => c.LCID);
        }

        private static CountryRepresentation[] InitializeCountries()
        {
            var countries = new List<CountryRepresentation>();
            var cultures = CultureInfo.GetCultures(CultureTypes.SpecificCultures);
            foreach (var cultureInfo in cultures)
            {
                RegionInfo regionInfo = null;
                try
                {
                    // The LCID of some cultures can't construct a RegionInfo; those cultures fall
                    // back to their name below.
                    regionInfo = new RegionInfo(cultureInfo.LCID);
                }
                catch
                {
                    // ignored
                }

                if (regionInfo == null)
                {
                    regionInfo = new RegionInfo(cultureInfo.Name);
                }

                // The first culture enumerated for a region wins, so each GeoId keeps that
                // culture's LCID and later cultures of the same region are skipped.
                if (!countries.Any(c => c.GeoId == regionInfo.GeoId))
                {
                    countries.Add(new CountryRepresentation
                    {
                        LCID = cultureInfo.LCID,
                        GeoId = regionInfo.GeoId,
                        DisplayName = regionInfo.DisplayName
                    });
                }
            }

            return countries.OrderBy(c => c.DisplayName).ToArray();
        }

        // ReSharper disable once InconsistentNaming
        internal class CountryRepresentation
        {
            public int LCID { get; set; }

            public int GeoId { get; set; }

            public string DisplayName { get; set; }
        }
    }
}
