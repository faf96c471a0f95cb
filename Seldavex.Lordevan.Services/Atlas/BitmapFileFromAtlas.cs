/*
 * Keeps an image as raw bytes in a persisted Data object and exposes it as a decoded BitmapImage,
 * loading it once at construction. Update decodes the file's bytes before storing them, so a file
 * that can't be read or decoded leaves the store as it was. Failures in any method are tracked and
 * logged rather than thrown.
 */
using System;
using System.IO;
using System.Windows.Media.Imaging;
using log4net;
using DRATELIO.Common.Tracking.Wpf;
using Seldavex.Lordevan.Utilities;

namespace Seldavex.Lordevan.Atlas
{
    /// <summary>
    /// An image (the report logo) kept in the settings of the host database platform instead of a
    /// file.
    /// </summary>
    public class BitmapFileFromAtlas : IBitmapFile
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(BitmapFileFromAtlas));

        private readonly IPersistent<Data> persistent;

        public BitmapFileFromAtlas(IPersistent<Data> persistent)
        {
            this.persistent = persistent;
            Load();
        }

        public BitmapImage BitmapImage { get; private set; }

        public void Update(string sourceFilename)
        {
            try
            {
                var bytes = System.IO.File.ReadAllBytes(sourceFilename);
                BitmapImage = BitmapFromBytes(bytes);
                persistent.Store(new Data { Bytes = bytes });
            }
            catch (Exception e)
            {
                Tracker.Instance.TrackException(e, false);
                Log.Error(e);
                // Brings BitmapImage back in line with the store when decoding succeeded but
                // storing failed.
                Load();
            }
        }

        public void Delete()
        {
            // Cleared before storing, so the image is gone from view even if the empty Data can't
            // be stored.
            BitmapImage = null;
            try
            {
                persistent.Store(new Data());
            }
            catch (Exception e)
            {
                Tracker.Instance.TrackException(e, false);
                Log.Error(e);
            }
        }

        private void Load()
        {
            try
            {
                var bytes = persistent.Restore().Bytes;
                // Null or empty bytes, as Delete stores them, mean no image.
                BitmapImage = bytes == null || bytes.Length == 0 ? null : BitmapFromBytes(bytes);
            }
            catch (PersistentFailedException)
            {
                // Nothing stored yet.
            }
            catch (Exception e)
            {
                Tracker.Instance.TrackException(e, false);
                Log.Error(e);
            }
        }

        private static BitmapImage BitmapFromBytes(byte[] bytes)
        {
            var bitmap = new BitmapImage();
            bitmap.BeginInit();
            bitmap.StreamSource = new MemoryStream(bytes);
            // OnLoad decodes the whole stream during EndInit, so the bitmap no longer needs the
            // MemoryStream.
            bitmap.CacheOption = BitmapCacheOption.OnLoad;
            bitmap.EndInit();
            return bitmap;
        }

        public class Data
        {
            public byte[] Bytes { get; set; }
        }
    }
}
