/*
 * Parses license date strings using an exact format from CryptoHelper under the invariant culture.
 */
using System;
using System.ComponentModel;
using System.Globalization;

namespace LicenseDateExtensions;

[LicenseProvider(typeof(Licensing.LicenseKeyProvider))]
internal static class DateStringExtensions
{
	public static DateTime ParseDate(this string text)
	{
		DateTime result;
		// A failed parse is ignored, so unparsable text yields DateTime.MinValue.
		_ = DateTime.TryParseExact(text, CryptoFactory.CryptoHelper.GetString(0),
			CultureInfo.InvariantCulture, DateTimeStyles.None, out result);
		return result;
	}

	static DateStringExtensions()
	{
		LicenseManager.Validate(typeof(DateStringExtensions));
	}
}
