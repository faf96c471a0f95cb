/*
 * Loads a license file from disk and answers per-feature license queries from its entries.
 * Initialize must run before the queries: it expands the path from CryptoHelper, reads the bytes,
 * hands them to LicenseStateTracker and keeps the resulting license file. A missing file returns
 * quietly, while a thrown exception is stored in Exception; in both cases licenseFile keeps its
 * earlier value, so a first failed call leaves the queries reporting unlicensed or null. Both
 * types run LicenseManager.Validate in their static constructors, so first use of either passes
 * through the declared license provider.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.IO;
using HostRuntime;

namespace AtlasLicenseReader;

[LicenseProvider(typeof(Licensing.LicenseKeyProvider))]
public class FeatureInformation
{
	private readonly bool isLicensed;
	private readonly DateTime expirationDate;

	public bool IsLicensed => isLicensed;

	public DateTime ExpirationDate => expirationDate;

	internal FeatureInformation(bool isLicensed, DateTime? expirationDate = null)
	{
		this.isLicensed = isLicensed;
		var dateTime = expirationDate;
		// A null expiration date becomes DateTime.MaxValue, so a feature built without a date
		// reads as never expiring.
		this.expirationDate = dateTime.HasValue ? dateTime.GetValueOrDefault() : DateTime.MaxValue;
	}

	static FeatureInformation()
	{
		LicenseManager.Validate(typeof(FeatureInformation));
	}
}

[LicenseProvider(typeof(Licensing.LicenseKeyProvider))]
public class LicenseReader
{
	private LicenseFileLib.LicenseFile licenseFile;

	private const string LicenseFilePath = "%programdata%\\Evrovex\\Atlas\\License\\license.license";

	private Exception exception;

	public Exception Exception
	{
		get { return exception; }
		private set { exception = value; }
	}

	public LicenseReader()
	{
	}

	public void Initialize()
	{
		try
		{
			var text = Environment.ExpandEnvironmentVariables(
				CryptoFactory.CryptoHelper.GetString(20));
			var file = File.Exists(text);
			if (!file)
			{
				return;
			}

			var fileBytes = File.ReadAllBytes(text);
			LicenseStateTracker.Load(fileBytes);
			licenseFile = LicenseStateTracker.GetLicenseFile();
		}
		catch (Exception ex)
		{
			Exception = ex;
		}
	}

	public FeatureInformation GetLicenseFeatureInformation(string featureKey)
	{
		if (licenseFile == null)
		{
			return new FeatureInformation(false);
		}

		var array = licenseFile.GetEntries();
		// A feature counts as licensed only when its entry is a non-empty string, which is then
		// parsed as the expiration date.
		if (array[featureKey] is string text && !string.IsNullOrEmpty(text))
		{
			return new FeatureInformation(true,
				LicenseDateExtensions.DateStringExtensions.ParseDate(text));
		}

		return new FeatureInformation(false);
	}

	public SortedList GetLicenseInformation()
	{
		return licenseFile?.GetEntries();
	}

	static LicenseReader()
	{
		LicenseManager.Validate(typeof(LicenseReader));
	}
}
