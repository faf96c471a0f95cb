/*
 * Writes and reads export files as password-protected zip archives that hold exactly one entry.
 * The entry's name is the export format plus its extension. Its timestamp is the write time, and
 * the password is derived from that timestamp. Readers open the first entry, recompute the
 * password from its timestamp and pass its stream to a callback. Appending decrypts the existing
 * archive, concatenates the new content and rewrites the whole file under a new timestamp and
 * password.
 */
using System.Linq;
using Seldavex.Lordevan.Enumerations;
using ICSharpCode.SharpZipLib.Zip;
using System;
using System.Globalization;
using System.IO;
using System.Text;

namespace Seldavex.Lordevan.Utilities
{
    public static class ExportCryptService
    {
        public static void WriteText(string filename, string content, FileFormat exportFormat, Encoding encoding, bool append)
        {
            var fileContent = content;
            // Appending reads back the whole decrypted text; the file is then recreated, not
            // extended.
            if (append && System.IO.File.Exists(filename))
            {
                fileContent = ReadText(filename, encoding);
                // If the existing file isn't a readable zip, ReadText returns null, and null +
                // content leaves just the new content.
                fileContent += content;
            }

            EncryptExportFile(filename, exportFormat, (stream) =>
            {
                using (var writer = new StreamWriter(stream, encoding))
                {
                    writer.Write(fileContent);
                }
            });
        }

        public static void WriteBytes(string filename, byte[] content, FileFormat exportFormat, bool append)
        {
            var fileContent = content.ToList();
            if (append && System.IO.File.Exists(filename))
            {
                // A non-zip existing file yields null here and is replaced by the new bytes alone.
                fileContent = ReadBytes(filename)?.ToList() ?? new System.Collections.Generic.List<byte>();
                fileContent.AddRange(content);
            }

            EncryptExportFile(filename, exportFormat, (stream) =>
            {
                using (var writer = new BinaryWriter(stream))
                {
                    writer.Write(fileContent.ToArray());
                }
            });
        }

        /// <summary>
        /// Lets the caller stream any content into the single entry.
        /// </summary>
        public static void Write(string filename, FileFormat exportFormat, Action<Stream> writeAction)
        {
            EncryptExportFile(filename, exportFormat, writeAction);
        }

        /// <summary>
        /// Only zip format errors become default(T); a missing file or an exception from the
        /// callback still throws.
        /// </summary>
        public static T Read<T>(string filename, Func<Stream, T> readAction)
        {
            try
            {
                using (var fileStream = new FileStream(filename, FileMode.Open))
                {
                    using (var file = new ZipFile(fileStream))
                    {
                        // Only the first entry is read, since archives written here hold just one.
                        var entry = file[0];
                        // The password must be set before GetInputStream, which decrypts with it.
                        file.Password = GetPassword(entry.DateTime);
                        return readAction.Invoke(file.GetInputStream(entry));
                    }
                }
            }
            catch (ZipException)
            {
                return default(T);
            }
        }

        public static Tuple<bool, FileFormat?> GetInformation(string filename)
        {
            try
            {
                ZipEntry entry = null;
                // Opening the entry and disposing its stream unread is enough to check the file
                // and learn its format.
                Read(filename, (stream, e) =>
                {
                    entry = e;
                    stream.Dispose();
                });

                // Parses the entry name without its extension as a FileFormat; a name that isn't a
                // FileFormat member throws and lands in the catch.
                return new Tuple<bool, FileFormat?>(true, GetInternalExportFormat(entry.Name));
            }
            catch
            {
                // Any failure, including a missing file, reports (false, null).
                return new Tuple<bool, FileFormat?>(false, null);
            }
        }

        public static void DecryptExportFile(string filename, string targetFilename)
        {
            Read(filename, (stream, entry) =>
            {
                using (var reader = new StreamReader(stream))
                {
                    // CreateNew throws if the target already exists, so an existing file is never
                    // overwritten.
                    using (var fileStream = new FileStream(targetFilename, FileMode.CreateNew))
                    {
                        // Copies the raw decompressed bytes through BaseStream; the reader does no
                        // decoding.
                        reader.BaseStream.CopyTo(fileStream);
                        fileStream.Close();
                    }
                }
            });
        }

        /// <summary>
        /// Unlike Read&lt;T&gt;, this lets every exception propagate, which GetInformation depends
        /// on to report failure.
        /// </summary>
        private static void Read(string filename, Action<Stream, ZipEntry> readAction)
        {
            using (var fileStream = new FileStream(filename, FileMode.Open))
            {
                using (var file = new ZipFile(fileStream))
                {
                    var entry = file[0];
                    file.Password = GetPassword(entry.DateTime);
                    readAction.Invoke(file.GetInputStream(entry), entry);
                }
            }
        }

        private static string ReadText(string filename, Encoding encoding)
        {
            return Read(filename, stream =>  {
                using (var reader = new StreamReader(stream, encoding))
                {
                    return reader.ReadToEnd();
                }
            });
        }

        private static byte[] ReadBytes(string filename)
        {
            return Read(filename, stream => {
                using (var memoryStream = new MemoryStream())
                {
                    stream.CopyTo(memoryStream);
                    return memoryStream.ToArray();
                }
            });
        }

        private static void EncryptExportFile(string filename, FileFormat exportFormat, Action<Stream> writeAction)
        {
            // One timestamp sets both the entry time and the password, so a reader can rebuild the
            // password from the entry.
            var dateTime = DateTime.UtcNow;
            // File.Create truncates any existing file.
            using (var zipOutputStream = new ZipOutputStream(System.IO.File.Create(filename)))
            {
                // Level 9 is the strongest compression.
                zipOutputStream.SetLevel(9);
                zipOutputStream.Password = GetPassword(dateTime);
                var fileEntry = new ZipEntry(GetInternalFilename(exportFormat))
                {
                    DateTime = dateTime
                };

                zipOutputStream.PutNextEntry(fileEntry);
                writeAction.Invoke(zipOutputStream);
                zipOutputStream.Finish();
                zipOutputStream.Close();
            }
        }

        private static string GetPassword(DateTime dateTime)
        {
            // Minute precision: writes at 14:05:10 and 14:05:50 give the same password string.
            return dateTime.ToString("yyyyMMddHHmm", CultureInfo.InvariantCulture);
        }

        private static string GetInternalFilename(FileFormat exportFormat)
        {
            // The format name, a dot and FileFormatProvider's extension; GetInternalExportFormat
            // relies on the part before the extension being the enum member name.
            return String.Format("{0}.{1}", exportFormat, FileFormatProvider.GetExtension(exportFormat, false));
        }

        private static FileFormat GetInternalExportFormat(string internalFilename)
        {
            return (FileFormat)Enum.Parse(typeof(FileFormat), new FileInfo(internalFilename).GetNameWithoutExtension());
        }
    }
}
