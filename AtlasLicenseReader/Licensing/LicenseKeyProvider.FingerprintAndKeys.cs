using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;
using CryptoFactory;

namespace Licensing
{
    internal partial class LicenseKeyProvider : LicenseProvider
    {
        /// <summary>
        /// Builds six segments, one per hardware ID. Each segment is two bytes of a transformed
        /// input, and all but the last end with a separator. A matching fingerprint needs the same
        /// flags and the same block order on both sides.
        /// </summary>
        internal static string BuildFingerprint(bool useFirstId, bool useSecondId, bool useThirdId, bool useFourthId, bool useFifthId, bool useSixthId, bool checkProductVersion)
        {
            // Holds StateLock for the whole build because the method reads shared static state.
            lock (StateLock)
            {
                // The attribute check runs only when a product version of at least 29 characters
                // is present. Shorter or null values skip it silently.
                if ((checkProductVersion) && (ProductVersion != null) && (ProductVersion.Length >= 29))
                    CheckLicenseStringAttr(ProductVersion, useFirstId, useSecondId, useThirdId, useFourthId, useFifthId, useSixthId);

                string strLicenseString = "";
               
                if (useFifthId)
                {                
                    // Only bytes 3 and 11 are read, so the transformed ID must yield at least 12
                    // bytes.
                    byte[] arBytes = CryptoHelper.TransformBytes(Encoding.Unicode.GetBytes(GetFifthHardwareId()));
                    
                    strLicenseString = arBytes[3].ToString(CryptoHelper.GetString(1866));
                    strLicenseString += arBytes[11].ToString(CryptoHelper.GetString(1866)) + CryptoHelper.GetString(200);
                }
                else
                    strLicenseString = CryptoHelper.GetString(1874);
                
                if (useFirstId)
                {                
                    byte[] arBytes = CryptoHelper.TransformBytes(Encoding.Unicode.GetBytes(GetFirstHardwareId()));
                    
                    strLicenseString += arBytes[3].ToString(CryptoHelper.GetString(1866));
                    strLicenseString += arBytes[11].ToString(CryptoHelper.GetString(1866)) + CryptoHelper.GetString(200);
                }
                else
                {
                    // A skipped ID is filled from bytes of the string built so far, so each later
                    // segment depends on every earlier one; reordering the blocks changes the
                    // fingerprint.
                    byte[] arBytes = CryptoHelper.TransformBytes(Encoding.Unicode.GetBytes(strLicenseString));
                    
                    strLicenseString += arBytes[6].ToString(CryptoHelper.GetString(1866));
                    strLicenseString += arBytes[7].ToString(CryptoHelper.GetString(1866)) + CryptoHelper.GetString(200);
                }
                
                if (useSecondId)
                {
                    byte[] arBytes = CryptoHelper.TransformBytes(Encoding.Unicode.GetBytes(GetSecondHardwareId()));
                    
                    strLicenseString += arBytes[3].ToString(CryptoHelper.GetString(1866));
                    strLicenseString += arBytes[11].ToString(CryptoHelper.GetString(1866)) + CryptoHelper.GetString(200);
                }
                else
                {
                    byte[] arBytes = CryptoHelper.TransformBytes(Encoding.Unicode.GetBytes(strLicenseString));
                    
                    // Index 15 means TransformBytes must return at least 16 bytes here.
                    strLicenseString += arBytes[15].ToString(CryptoHelper.GetString(1866));
                    strLicenseString += arBytes[7].ToString(CryptoHelper.GetString(1866)) + CryptoHelper.GetString(200);
                }
                
                if (useThirdId)
                {
                    byte[] arBytes = CryptoHelper.TransformBytes(Encoding.Unicode.GetBytes(GetThirdHardwareId()));
                    
                    strLicenseString += arBytes[3].ToString(CryptoHelper.GetString(1866));
                    strLicenseString += arBytes[11].ToString(CryptoHelper.GetString(1866)) + CryptoHelper.GetString(200);
                }
                else
                {
                    byte[] arBytes = CryptoHelper.TransformBytes(Encoding.Unicode.GetBytes(strLicenseString));
                    
                    strLicenseString += arBytes[2].ToString(CryptoHelper.GetString(1866));
                    strLicenseString += arBytes[14].ToString(CryptoHelper.GetString(1866)) + CryptoHelper.GetString(200);
                }
                
                if (useFourthId)
                {
                    byte[] arBytes = CryptoHelper.TransformBytes(Encoding.Unicode.GetBytes(GetFourthHardwareId()));
                    
                    strLicenseString += arBytes[3].ToString(CryptoHelper.GetString(1866));
                    strLicenseString += arBytes[11].ToString(CryptoHelper.GetString(1866)) + CryptoHelper.GetString(200);
                }
                else
                {
                    byte[] arBytes = CryptoHelper.TransformBytes(Encoding.Unicode.GetBytes(strLicenseString));
                    
                    strLicenseString += arBytes[1].ToString(CryptoHelper.GetString(1866));
                    strLicenseString += arBytes[9].ToString(CryptoHelper.GetString(1866)) + CryptoHelper.GetString(200);
                }
                
                if (useSixthId)
                {
                    byte[] arBytes = CryptoHelper.TransformBytes(Encoding.Unicode.GetBytes(GetSixthHardwareId()));
                    
                    strLicenseString += arBytes[3].ToString(CryptoHelper.GetString(1866));
                    // The final segment has no trailing separator, unlike the five before it.
                    strLicenseString += arBytes[11].ToString(CryptoHelper.GetString(1866));
                }
                else
                {
                    byte[] arBytes = CryptoHelper.TransformBytes(Encoding.Unicode.GetBytes(strLicenseString));
                    
                    strLicenseString += arBytes[6].ToString(CryptoHelper.GetString(1866));
                    strLicenseString += arBytes[8].ToString(CryptoHelper.GetString(1866));
                }
                
                return strLicenseString;
            }
        }

        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        internal static string EncryptToBase64(string s)
        {
            // Placeholder: supply the real 32-byte key.
            byte[] arKey = new byte[32];
            
            // Placeholder: supply the real 16-byte IV.
            byte[] arIV = new byte[16];            
            
            SymmetricAlgorithm aes = CryptoHelper.CreateSymmetricAlgorithm();
            aes.Mode = CipherMode.CBC;
            
            ICryptoTransform ct = aes.CreateEncryptor(arKey,arIV);
            MemoryStream msEncrypt = new MemoryStream();
            CryptoStream csEncrypt = new CryptoStream(msEncrypt,ct,CryptoStreamMode.Write);
            
            byte[] arData = Encoding.Unicode.GetBytes(s);
            
            csEncrypt.Write(arData,0,arData.Length);
            // FlushFinalBlock must come before ToArray, or the final padded block is missing from
            // the output.
            csEncrypt.FlushFinalBlock();
            arData = msEncrypt.ToArray();
            
            msEncrypt.Close();
            csEncrypt.Close();
            
            return Convert.ToBase64String(arData);
        }

        internal static string GenerateLicenseKey(bool en)
        {
            // With en set, the call recomputes CompanyName and also writes LicenseToken.
            if (en)
                ComputeCompanyName();
            // When en is false, the key comes from the fixed string alone, without the prefix or
            // any side effects.
            string strLicenseString = CryptoHelper.GetString(1904);
            
            if ((en) && (KeyPrefix.Length > 0))
                strLicenseString = KeyPrefix + strLicenseString;
            
            strLicenseString = EncryptToBase64(strLicenseString);
            // The Base64 text must be at least 8 characters (16 UTF-16 bytes), or the loop below
            // throws.
            byte[] arBytes = Encoding.Unicode.GetBytes(strLicenseString);
            strLicenseString = "";
            
            for (int i = 0; i < 16; i++)
                strLicenseString += arBytes[i].ToString(CryptoHelper.GetString(1866));
            
            strLicenseString = CryptoHelper.GetString(1988) + strLicenseString + CryptoHelper.GetString(1994);
            // Each insert position already counts the separators inserted before it. Keep the
            // order, or the groups shift.
            strLicenseString = strLicenseString.Insert(9,CryptoHelper.GetString(200));
            strLicenseString = strLicenseString.Insert(14,CryptoHelper.GetString(200));
            strLicenseString = strLicenseString.Insert(19,CryptoHelper.GetString(200));
            strLicenseString = strLicenseString.Insert(24,CryptoHelper.GetString(200));
            
            if (en)
                LicenseToken = strLicenseString;
            
            return strLicenseString;
        }

        internal static string ComputeCompanyName()
        {
            CompanyName = "";
            
            // A client name of at least 29 characters is used as is. Anything shorter falls back
            // to hardware IDs.
            if ((ClientName != null) && (ClientName.Length >= 29))
                CompanyName = ClientName;
            else
            {
                // Tries the third, then the alternate, then the first hardware ID. If all three
                // throw, the input is empty, and only the suffix and the prefix remain.
                try {
                    CompanyName = GetThirdHardwareId();
                } catch {
                    try {
                        CompanyName = GetAlternateHardwareId();
                    } catch {
                        try {
                            CompanyName = GetFirstHardwareId();
                        } catch {
                            CompanyName = "";
                        }
                    }
                }
            }
            
            CompanyName += CryptoHelper.GetString(2000);
            
            // The prefix is added after the suffix, so it leads the encrypted text.
            if (KeyPrefix.Length > 0)
                CompanyName = KeyPrefix + CompanyName;
            
            CompanyName = EncryptToBase64(CompanyName);
            
            byte[] arBytes = Encoding.Unicode.GetBytes(CompanyName);
            CompanyName = "";
            
            for (int i = 0; i < 16; i++)
                CompanyName += arBytes[i].ToString(CryptoHelper.GetString(1866));
            
            CompanyName = CryptoHelper.GetString(1988) + CompanyName + CryptoHelper.GetString(1994);
            CompanyName = CompanyName.Insert(9,CryptoHelper.GetString(200));
            CompanyName = CompanyName.Insert(14,CryptoHelper.GetString(200));
            CompanyName = CompanyName.Insert(19,CryptoHelper.GetString(200));
            CompanyName = CompanyName.Insert(24,CryptoHelper.GetString(200));
            
            return CompanyName;
        }

        /// <summary>
        /// The arguments are passed to ComputeChecksum in a different order than they are received.
        /// Any exception yields 0, so callers cannot tell a failure from a checksum that is truly
        /// 0.
        /// </summary>
        internal static uint ComputeChecksumOrZero(string first, string second, string third)
        {
            try {
                uint checksum = ComputeChecksum(third, first, second);
                return checksum;
            } catch {
                return 0;
            }
        }
    }
}
