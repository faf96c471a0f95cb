using System.Collections.Generic;
using Seldavex.Lordevan.Enumerations;
using Prism.Mvvm;

namespace Seldavex.Lordevan.DataModel
{
    /// <summary>
    /// A pick-list file found in the import folder and the list it fills.
    /// </summary>
    public class PickList : BindableBase
    {
        private bool isSelected;

        public PickListTarget Target { get; set; }

        public string FileName { get; set; }

        public bool IsSelected
        {
            get => isSelected;
            set => SetProperty(ref isSelected, value);
        }
    }

    /// <summary>
    /// The outcome of importing one pick list.
    /// </summary>
    public class PickListImportResult
    {
        public PickListTarget Target { get; set; }

        public int ImportedCount { get; set; }

        public string ErrorMessage { get; set; }
    }

    /// <summary>
    /// The results of one pick-list import, handed to the result dialog under
    /// NavigationParameterKey.
    /// </summary>
    public class PickListImportResultList
    {
        public static string NavigationParameterKey => nameof(PickListImportResultList);

        public List<PickListImportResult> Items { get; } = new List<PickListImportResult>();
    }
}
