/*
 * Keeps one image file in the working directory, together with an in-memory copy of it for WPF
 * binding. The constructor loads whatever is on disk, Update replaces both the file and the image
 * from another file, and Delete clears both. Failures are tracked and logged rather than thrown.
 */
using System;
using System.IO;
using System.Windows.Media.Imaging;

namespace Seldavex.Lordevan.Utilities
{
    public class BitmapFile : IBitmapFile
    {
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod()?.DeclaringType);

        private readonly string filePath;
        public BitmapFile(string filename)
        {
            // Resolved once against the working directory at construction, so a later directory
            // change doesn't move the file.
            filePath = Path.Combine(Environment.CurrentDirectory, filename);
            Load();
        }

        public BitmapImage BitmapImage { get; private set; }

        public void Update(string sourceFilename)
        {
            try
            {
                // The source is decoded before the copy, so an unreadable image never overwrites
                // the stored file; new Uri needs an absolute path, and a relative one throws here.
                BitmapImage = BitmapFromUri(new Uri(sourceFilename));
                System.IO.File.Copy(sourceFilename, filePath, overwrite: true);
            }
            catch (Exception e)
            {
                DRATELIO.Common.Tracking.Wpf.Tracker.Instance.TrackException(e, false);
                Log.Error(e);
                // Reloads from the stored file so that BitmapImage again matches what is on disk
                // after a failed decode or copy.
                Load();
            }
        }

        public void Delete()
        {
            BitmapImage = null;
            try
            {
                System.IO.File.Delete(filePath);
            }
            catch (Exception e)
            {
                DRATELIO.Common.Tracking.Wpf.Tracker.Instance.TrackException(e, false);
                Log.Error(e);
            }
        }

        private void Load()
        {
            try
            {
                // A missing file is the normal no-image state: BitmapImage keeps its value (null
                // after construction) and nothing is logged.
                BitmapImage = BitmapFromUri(new Uri(filePath));
            }
            catch (FileNotFoundException)
            {
            }
            catch (Exception e)
            {
                DRATELIO.Common.Tracking.Wpf.Tracker.Instance.TrackException(e, false);
                Log.Error(e);
            }
        }

        private static BitmapImage BitmapFromUri(Uri source)
        {
            var bitmap = new BitmapImage();
            bitmap.BeginInit();
            bitmap.UriSource = source;
            // OnLoad reads the whole file during EndInit and then releases it, so the stored file
            // can later be overwritten or deleted while the image is shown.
            bitmap.CacheOption = BitmapCacheOption.OnLoad;
            bitmap.EndInit();
            return bitmap;
        }
    }
}
