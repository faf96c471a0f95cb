/*
 * Checks that the export file dialog filter follows the visible file formats. With the default
 * items HiTrack has filter index 2; after Xml is hidden, the encrypted filter holds only the
 * HiTrack entry, and index and format still map to each other.
 */
using System.Collections.Generic;
using System.Linq;
using Seldavex.Lordevan.Enumerations;
using Seldavex.Lordevan.Utilities;
using Xunit;

namespace Lordevan.Tests.Utilities
{
    public class FileFormatProviderTests
    {
        [Fact]
        public void HiddenFormatLeavesTheExportFilterAndTheFilterIndexFollows()
        {
            // An empty stored option list, so the provider's own items are used.
            var provider = new FileFormatProvider(new StaticValueProvider<List<FileFormatOption>>(new List<FileFormatOption>()));
            // File dialog filter indexes count from 1.
            Assert.Equal(2, provider.GetExportFileFormatsFilterIndex(FileFormat.HiTrack));
            Assert.Equal(FileFormat.HiTrack, provider.GetExportFileFormatFromFilterIndex(2));

            provider.Items.First(o => o.Format == FileFormat.Xml).IsVisible = false;

            Assert.Equal("Encrypted HiTrack files (*.txtz)|*.txtz", provider.GetExportFileFormatsFilter(true));
            Assert.Equal(FileFormat.HiTrack, provider.GetExportFileFormatFromFilterIndex(provider.GetExportFileFormatsFilterIndex(FileFormat.HiTrack)));
        }
    }
}
