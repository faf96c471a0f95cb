using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using Prism.Mvvm;
using Seldavex.Lordevan.DataModel;
using Seldavex.Lordevan.Enumerations;

namespace Seldavex.Lordevan.Services.Import
{
    /// <summary>
    /// The pick-list files of an import folder: each file named after the list it fills
    /// (e.g. Facility.txt) that <see cref="PickListImportService"/> can import.
    /// </summary>
    public class PickListService : BindableBase
    {
        private ObservableCollection<PickList> pickLists = new ObservableCollection<PickList>();
        private bool areAllSelected;

        public ObservableCollection<PickList> PickLists
        {
            get => pickLists;
            private set => SetProperty(ref pickLists, value);
        }

        public bool AreAllSelected
        {
            get => areAllSelected;
            set
            {
                SetProperty(ref areAllSelected, value);
                foreach (var pickList in PickLists)
                {
                    pickList.IsSelected = value;
                }
            }
        }

        /// <summary>
        /// Replaces the pick lists with those of the folder, none of them selected.
        /// </summary>
        public void ReadDirectory(string directory)
        {
            var found = new ObservableCollection<PickList>();
            foreach (var fileName in Directory.GetFiles(directory).OrderBy(f => f))
            {
                if (Enum.TryParse(Path.GetFileNameWithoutExtension(fileName), true, out PickListTarget target) && PickListImportService.CanImport(target))
                {
                    found.Add(new PickList { FileName = fileName, Target = target });
                }
            }

            PickLists = found;
            AreAllSelected = false;
        }
    }
}
