/*
 * Checks a license key against a computed machine fingerprint, and reads and writes an encrypted
 * license record in several storage places. CheckLicenseKey compares the six four-character groups
 * of a 29-character key with up to three fingerprints in turn, and counts a mismatch only for
 * groups whose use flag is set. Each load method decrypts a candidate with KeyMaterial and
 * InitVector and passes a ref record along, replacing it only when it is null or the candidate has
 * a higher Revision, so running them in sequence keeps the highest revision found. SaveLicense
 * writes the same encrypted record to the registry, beside the assembly, into letter-matched
 * folders and into a common application data file. Each location has its own catch, so a failure
 * in one doesn't stop the rest.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Text;
using Microsoft.Win32;

namespace Licensing
{
    internal partial class LicenseKeyProvider : LicenseProvider
    {
        /// <summary>
        /// Two thresholds apply: details.Tolerance decides whether to go on to the next
        /// fingerprint, and allowedMismatches decides the returned result. The ref flags describe
        /// matches against the first fingerprint only, and they are set whatever the use flags say.
        /// A key shorter than 29 characters makes Substring throw ArgumentOutOfRangeException, and
        /// no catch here stops it from reaching the caller.
        /// </summary>
        internal static bool CheckLicenseKey(int allowedMismatches, LicenseDetails details, ref bool segment2Match, ref bool segment3Match, ref bool segment4Match, ref bool segment5Match, ref bool segment1Match, ref bool segment6Match)
        {
            // The flags are cleared first, so a caller sees false for every group when the method
            // returns early because the fingerprint has the wrong length.
            segment2Match = false;
            segment3Match = false;
            segment4Match = false;
            segment5Match = false;
            segment1Match = false;
            segment6Match = false;
            string expected = BuildFingerprint(details.UseSegment2, details.UseSegment3, details.UseSegment4, details.UseSegment5, details.UseSegment1, details.UseSegment6, true);
            // The length 29 is six groups of four plus five separator characters. Groups start at
            // offsets 0, 5, 10, 15, 20 and 25, so the separators at 4, 9 and so on are never
            // compared.
            if (expected.Length == 29)
            {
                int mismatches = 0;
                if (details.UseSegment1 && details.Key.Substring(0, 4) != expected.Substring(0, 4))
                {
					mismatches++;
				}
                // The match flag is set even when the group's use flag is off. Such a group can
                // report a match while never adding to the count.
                if (details.Key.Substring(0, 4) == expected.Substring(0, 4))
                {
					segment1Match = true;
				}
                if (details.UseSegment2 && details.Key.Substring(5, 4) != expected.Substring(5, 4))
                {
					mismatches++;
				}
                if (details.Key.Substring(5, 4) == expected.Substring(5, 4))
                {
					segment2Match = true;
				}
                // A third group that differs from the fingerprint but passes
                // IsAcceptedThirdSegment counts as no mismatch and still sets segment3Match in the
                // else branch below.
                if (details.UseSegment3 && details.Key.Substring(10, 4) != expected.Substring(10, 4) && !IsAcceptedThirdSegment(details.Key.Substring(10, 4)))
                {
					mismatches++;
				}
                if (details.Key.Substring(10, 4) == expected.Substring(10, 4))
                {
					segment3Match = true;
				}
                else if (IsAcceptedThirdSegment(details.Key.Substring(10, 4)))
                {
					segment3Match = true;
				}
                if (details.UseSegment4 && details.Key.Substring(15, 4) != expected.Substring(15, 4))
                {
					mismatches++;
				}
                if (details.Key.Substring(15, 4) == expected.Substring(15, 4))
                {
					segment4Match = true;
				}
                if (details.UseSegment5 && details.Key.Substring(20, 4) != expected.Substring(20, 4) && !IsAcceptedFifthSegment(details.Key.Substring(20, 4)))
                {
					mismatches++;
				}
                if (details.Key.Substring(20, 4) == expected.Substring(20, 4))
                {
					segment5Match = true;
				}
                else if (IsAcceptedFifthSegment(details.Key.Substring(20, 4)))
                {
					segment5Match = true;
				}
                if (details.UseSegment6 && details.Key.Substring(25, 4) != expected.Substring(25, 4))
                {
					mismatches++;
				}
                if (details.Key.Substring(25, 4) == expected.Substring(25, 4))
                {
					segment6Match = true;
				}
                // This tests whether mismatches exceeds Tolerance. For example, Tolerance 1 with
                // two mismatched groups in use gives 1 - 2 = -1, so the alternate fingerprint is
                // tried.
                if (details.Tolerance - mismatches < 0)
                {
                    expected = BuildAlternateFingerprint(details.UseSegment2, details.UseSegment3, details.UseSegment4, details.UseSegment5, details.UseSegment1, details.UseSegment6, true);
                    // If the alternate fingerprint isn't 29 characters, the count from the first
                    // pass stays and the fallback is tried next. This pass and the fallback pass
                    // don't consult IsAccepted* and don't change the ref flags.
                    if (expected.Length == 29)
                    {
                        mismatches = 0;
                        if (details.UseSegment1 && details.Key.Substring(0, 4) != expected.Substring(0, 4))
                        {
							mismatches++;
						}
                        if (details.UseSegment2 && details.Key.Substring(5, 4) != expected.Substring(5, 4))
                        {
							mismatches++;
						}
                        if (details.UseSegment3 && details.Key.Substring(10, 4) != expected.Substring(10, 4))
                        {
							mismatches++;
						}
                        if (details.UseSegment4 && details.Key.Substring(15, 4) != expected.Substring(15, 4))
                        {
							mismatches++;
						}
                        if (details.UseSegment5 && details.Key.Substring(20, 4) != expected.Substring(20, 4))
                        {
							mismatches++;
						}
                        if (details.UseSegment6 && details.Key.Substring(25, 4) != expected.Substring(25, 4))
                        {
							mismatches++;
						}
                    }
                    if (details.Tolerance - mismatches < 0)
                    {
                        expected = BuildFallbackFingerprint(details.UseSegment2, details.UseSegment3, details.UseSegment4, details.UseSegment5, details.UseSegment1, details.UseSegment6, true);
                        if (expected.Length == 29)
                        {
                            mismatches = 0;
                            if (details.UseSegment1 && details.Key.Substring(0, 4) != expected.Substring(0, 4))
                            {
								mismatches++;
							}
                            if (details.UseSegment2 && details.Key.Substring(5, 4) != expected.Substring(5, 4))
                            {
								mismatches++;
							}
                            if (details.UseSegment3 && details.Key.Substring(10, 4) != expected.Substring(10, 4))
                            {
								mismatches++;
							}
                            if (details.UseSegment4 && details.Key.Substring(15, 4) != expected.Substring(15, 4))
                            {
								mismatches++;
							}
                            if (details.UseSegment5 && details.Key.Substring(20, 4) != expected.Substring(20, 4))
                            {
								mismatches++;
							}
                            if (details.UseSegment6 && details.Key.Substring(25, 4) != expected.Substring(25, 4))
                            {
								mismatches++;
							}
                        }
                        if (details.Tolerance - mismatches < 0)
                        {
                            // A key equal to GetMasterKey clears the count, unless that key equals
                            // the GetString(370) value.
                            expected = GetMasterKey();
                            if (details.Key == expected && expected != CryptoFactory.CryptoHelper.GetString(370))
                            {
								// A zero count passes the final check below for any
								// allowedMismatches of zero or more.
								mismatches = 0;
							}
						}
					}
				}
                // Only this comparison decides the result. For example, allowedMismatches 0 with
                // one mismatch left gives -1 and returns false, and a negative allowedMismatches
                // fails even with no mismatches.
                if (allowedMismatches - mismatches < 0)
                {
                    return false;
                }
			}
            else
            {
                return false;
            }
            return true;
		}

        /// <summary>
        /// Because a candidate replaces the record only on a strictly higher Revision, the company
        /// entry read first wins when both entries have equal revisions.
        /// </summary>
        internal static void LoadRegistryLicenses(ref LicenseRecord record, string registryPath, bool includeCompany)
        {
            if (includeCompany)
            {
                ReadRegistryLicense(ref record, registryPath, CompanyName);
			}
            ReadRegistryLicense(ref record, registryPath, LicenseToken);
		}

        /// <summary>
        /// Reads from HKEY_CURRENT_USER. With no registryPath given, the alternate path is tried
        /// only when the subkey under the primary path doesn't exist. Any exception, including a
        /// failed decryption, leaves record as it was.
        /// </summary>
        internal static void ReadRegistryLicense(ref LicenseRecord record, string registryPath, string keyPrefix)
        {
            try
            {
                string primaryPath = LicenseKeyProvider.StorageLocations.RegistryPath;
                string alternatePath = LicenseKeyProvider.StorageLocations.AlternateRegistryPath;
                string keyName = keyPrefix + CryptoFactory.CryptoHelper.GetString(424);
                RegistryKey root = null;
                root = Registry.CurrentUser;
                RegistryKey licenseKey = null;
                if (registryPath == null)
                {
                    licenseKey = root.OpenSubKey(primaryPath + keyName, false);
                    if (licenseKey == null)
                    {
                        licenseKey = root.OpenSubKey(alternatePath + keyName, false);
                    }
                }
                else
                {
                    licenseKey = root.OpenSubKey(registryPath + keyName, false);
                }
                if (licenseKey != null)
                {
                    var loaded = new LicenseRecord();
                    loaded.Decrypt((string)licenseKey.GetValue(CryptoFactory.CryptoHelper.GetString(430)), KeyMaterial, InitVector);
                    // A null record takes the candidate, and the next test then compares the
                    // candidate with itself, which is false. An equal revision keeps the existing
                    // record.
                    if (record == null)
                    {
                        record = loaded;
                    }
                    if (loaded.Revision > record.Revision)
                    {
                        record = loaded;
                    }
				}
			}
            catch
            {
			}
		}

        /// <summary>
        /// Tries the assembly's own folder first, then letter-matched folders under the Personal
        /// folder and on each qualifying drive. All of these feed the same highest-revision record.
        /// </summary>
        internal static void LoadLicenseFromLocations(ref LicenseRecord record, System.Type providerType, string licenseName)
        {
            string fileName = LicenseToken;
            if (licenseName != null && licenseName.Length > 0)
            {
                fileName = licenseName;
            }
            try
            {
                // Assembly.Location is empty for an assembly loaded from bytes, and that case
                // skips the folder read.
                if (providerType.Assembly.Location.ToString().Length > 0 && File.Exists(providerType.Assembly.Location))
                {
                    var loaded = new LicenseRecord();
                    string licenseText = ReadLicenseText(Path.GetDirectoryName(providerType.Assembly.Location), fileName);
                    if (licenseText != null && licenseText.Length > 0)
                    {
                        loaded.Decrypt(licenseText, KeyMaterial, InitVector);
                        if (record == null)
                        {
                            record = loaded;
                        }
                        if (loaded.Revision > record.Revision)
                        {
                            record = loaded;
                        }
					}
				}
			}
			catch
			{ }
            try
            {
                // Derives the letter where the folder walk starts from the first UTF-8 byte of
                // fileName. For example, 'L' is 76, which is over 26, so 76 & 15 = 12, and 12 + 64
                // = 76. The walk then starts at 'M'. An empty fileName makes the indexing throw,
                // and the outer catch skips the whole search.
                int startLetter = Encoding.UTF8.GetBytes(fileName)[0];
                startLetter &= 255;
                if (startLetter > 26)
                {
                    startLetter &= 15;
                }
                startLetter += 64;
                LoadLicenseFromDrive(Environment.GetFolderPath(Environment.SpecialFolder.Personal), fileName, startLetter, ref record);
                DriveInfo[] drives = DriveInfo.GetDrives();
                foreach (var drive in drives)
                {
                    try
                    {
                        // A drive qualifies only if it is ready and both its format and its
                        // upper-cased type name equal the configured strings. The catch for each
                        // drive keeps one failing drive from ending the loop.
                        if (drive.IsReady && drive.DriveFormat == CryptoFactory.CryptoHelper.GetString(436) && drive.DriveType.ToString().ToUpper() == CryptoFactory.CryptoHelper.GetString(448))
                        {
                            LoadLicenseFromDrive(drive.Name, fileName, startLetter, ref record);
                        }
                    }
                    catch
                    { }
                }
            }
            catch
            { }
        }

        /// <summary>
        /// Walks up to 26 letters, starting one past startLetter and wrapping from 'Z' to 'A'. It
        /// stops at the first letter whose pattern matches any directory and reads only folders[0],
        /// even when that read is empty or decryption fails. If GetDirectories throws, the outer
        /// catch ends the whole walk.
        /// </summary>
        private static void LoadLicenseFromDrive(string rootPath, string fileName, int startLetter, ref LicenseRecord record)
        {
            try
            {
                byte letter = (byte)startLetter;
                for (int attempt = 0; attempt < 26; attempt++)
                {
                    // The increment comes before use, and 91 wraps to 65. For example, a
                    // startLetter of 90 tries 'A' first.
                    letter++;
                    if (letter > 90)
                    {
                        letter = 65;
                    }
                    string searchRoot = rootPath;
                    Encoding encoding = Encoding.ASCII;
                    string[] folders;
                    LicenseRecord loaded;
                    string licenseText;
                    byte[] letterBytes = new byte[1];
                    letterBytes[0] = letter;
                    folders = Directory.GetDirectories(searchRoot, encoding.GetString(letterBytes) + CryptoFactory.CryptoHelper.GetString(462));
                    if (folders != null && folders.Length > 0)
                    {
                        try
                        {
                            loaded = new LicenseRecord();
                            licenseText = ReadLicenseText(folders[0], fileName);
                            if (licenseText != null && licenseText.Length > 0)
                            {
                                loaded.Decrypt(licenseText, KeyMaterial, InitVector);
                                if (record == null)
                                {
                                    record = loaded;
                                }
                                if (loaded.Revision > record.Revision)
                                {
                                    record = loaded;
                                }
                            }
                            // The break runs even when no text was found, so later letters are
                            // never tried once a directory has matched.
                            break;
                        }
                        catch
                        {
                            break;
                        }
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Here the token file is read before the company file, the reverse of the registry order,
        /// so with equal revisions the token record is kept.
        /// </summary>
        internal static void LoadLicenseFiles(ref LicenseRecord record, string folder, bool includeCompany)
        {
            LoadLicenseFile(ref record, folder, LicenseToken);
            if (includeCompany)
            {
                LoadLicenseFile(ref record, folder, CompanyName);
			}
		}

        /// <summary>
        /// The path is plain string concatenation of CommonApplicationData, subFolder and fileName,
        /// so subFolder must carry its own separators. The bytes are decoded as UTF-16, matching
        /// the Encoding.Unicode write in SaveLicense.
        /// </summary>
        internal static void LoadLicenseFile(ref LicenseRecord record, string folder, string fileName)
        {
            try
            {
                string subFolder = LicenseKeyProvider.StorageLocations.DataFolder;
                if (folder != null)
                {
                    subFolder = folder;
                }
                if (File.Exists(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + subFolder + fileName))
                {
                    var loaded = new LicenseRecord();
                    loaded.Decrypt(Encoding.Unicode.GetString(ReadFileBytes(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + subFolder + fileName)), KeyMaterial, InitVector);
                    if (record == null)
                    {
                        record = loaded;
                    }
                    if (loaded.Revision > record.Revision)
                    {
                        record = loaded;
                    }
				}
			}
			catch
			{ }
		}

        /// <summary>
        /// Writes always go to the primary RegistryPath, never to the alternate one that
        /// ReadRegistryLicense may fall back to. The registry value and the data file use fileName,
        /// so a custom licenseName changes where later loads must look.
        /// </summary>
        internal static void SaveLicense(ref LicenseRecord record, System.Type providerType, bool includeCompany, string licenseName)
        {
            string fileName = LicenseToken;
            if (licenseName != null && licenseName.Length > 0)
            {
                fileName = licenseName;
            }
            if (includeCompany)
            {
                try
                {
                    string companyPath = LicenseKeyProvider.StorageLocations.RegistryPath;
                    string companyKeyName = CompanyName + CryptoFactory.CryptoHelper.GetString(424);
                    RegistryKey companyRoot = Registry.CurrentUser;
                    RegistryKey companyKey = companyRoot.OpenSubKey(companyPath + companyKeyName, false);
                    if (companyKey == null)
                    {
                        companyRoot = Registry.CurrentUser;
                        companyKey = companyRoot.CreateSubKey(companyPath + companyKeyName);
                    }
                    // The key is reopened with write access whether it already existed or was just
                    // created, because the first handle was opened read-only and SetValue needs
                    // write access.
                    companyRoot = Registry.CurrentUser;
                    companyKey = companyRoot.OpenSubKey(companyPath + companyKeyName, true);
                    if (companyKey != null)
                    {
                        string companyData = record.Encrypt(KeyMaterial, InitVector);
                        companyKey.SetValue(CryptoFactory.CryptoHelper.GetString(430), companyData);
                        companyKey.Close();
					}
				}
				catch
				{ }
			}
            try
            {
                string licensePath = LicenseKeyProvider.StorageLocations.RegistryPath;
                string licenseKeyName = fileName + CryptoFactory.CryptoHelper.GetString(424);
                RegistryKey licenseRoot = Registry.CurrentUser;
                RegistryKey licenseKey = licenseRoot.OpenSubKey(licensePath + licenseKeyName, false);
                if (licenseKey == null)
                {
                    licenseRoot = Registry.CurrentUser;
                    licenseKey = licenseRoot.CreateSubKey(licensePath + licenseKeyName);
                }
                licenseRoot = Registry.CurrentUser;
                licenseKey = licenseRoot.OpenSubKey(licensePath + licenseKeyName, true);
                if (licenseKey != null)
                {
                    string licenseData = record.Encrypt(KeyMaterial, InitVector);
                    licenseKey.SetValue(CryptoFactory.CryptoHelper.GetString(430), licenseData);
                    licenseKey.Close();
				}
			}
			catch
			{ }
			try
            {
                if (providerType.Assembly.Location.ToString().Length > 0 && File.Exists(providerType.Assembly.Location))
                {
                    // Passes the assembly folder, the file name and the encrypted text to
                    // ComputeChecksumOrZero. Its return value is not used.
                    ComputeChecksumOrZero(Path.GetDirectoryName(providerType.Assembly.Location), fileName, record.Encrypt(KeyMaterial, InitVector));
                }
            }
			catch
			{ }
            try
            {
                // This uses the same derivation as LoadLicenseFromLocations, so saving and loading
                // walk the same letter sequence and meet at the same folder.
                int startLetter = Encoding.UTF8.GetBytes(fileName)[0];
                startLetter &= 255;
                if (startLetter > 26)
                {
                    startLetter &= 15;
                }
                startLetter += 64;
                // The text is encrypted once here and shared by the Personal folder and every
                // qualifying drive.
                string encrypted = record.Encrypt(KeyMaterial, InitVector);
                SaveLicenseToDrive(Environment.GetFolderPath(Environment.SpecialFolder.Personal), fileName, encrypted, startLetter);
                DriveInfo[] drives = DriveInfo.GetDrives();
                foreach (var drive in drives)
                {
                    try
                    {
                        if (drive.IsReady && drive.DriveFormat == CryptoFactory.CryptoHelper.GetString(436) && drive.DriveType.ToString().ToUpper() == CryptoFactory.CryptoHelper.GetString(448))
                        {
                            SaveLicenseToDrive(drive.Name, fileName, encrypted, startLetter);
                        }
                    }
                    catch
                    { }
                }
            }
			catch
			{ }
			try
            {
                // FileMode.Create replaces any existing file. The path matches LoadLicenseFile's
                // default when it is called with a null folder, and the UTF-16 bytes match its
                // decoding.
                var stream = new FileStream(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + LicenseKeyProvider.StorageLocations.DataFolder + fileName, System.IO.FileMode.Create, System.IO.FileAccess.ReadWrite);
                var bytes = System.Text.Encoding.Unicode.GetBytes(record.Encrypt(KeyMaterial, InitVector));
                stream.Write(bytes, 0, bytes.Length);
                stream.Close();
            }
			catch
			{ }
		}

        /// <summary>
        /// Walks letters the same way as LoadLicenseFromDrive and writes into the first matching
        /// directory. Unlike loading, a throw from ComputeChecksumOrZero is caught inside the loop
        /// without a break, so the walk goes on to the next letter.
        /// </summary>
        private static void SaveLicenseToDrive(string rootPath, string fileName, string licenseData, int startLetter)
        {
            try
            {
                byte letter = (byte)startLetter;
                for (int attempt = 0; attempt < 26; attempt++)
                {
                    letter++;
                    if (letter > 90)
                    {
                        letter = 65;
                    }
                    string searchRoot = rootPath;
                    System.Text.Encoding encoding = System.Text.Encoding.ASCII;
                    string[] folders;
                    byte[] letterBytes = new byte[1];
                    letterBytes[0] = letter;
                    folders = Directory.GetDirectories(searchRoot, encoding.GetString(letterBytes) + CryptoFactory.CryptoHelper.GetString(462));
                    if (folders != null && folders.Length > 0)
                    {
                        try
                        {
                            ComputeChecksumOrZero(folders[0], fileName, licenseData);
                            break;
                        }
						catch
						{ }
					}
				}
			}
            catch
            {
			}
		}
    }
}
