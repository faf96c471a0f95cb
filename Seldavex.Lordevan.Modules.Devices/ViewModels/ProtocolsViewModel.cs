/*
 * Lets the user browse, import, select and remove protocols held in a shared list service, through
 * commands bound from the view. Import opens a file dialog at the configured protocol directory
 * and loads the chosen file. It rejects a protocol whose name already exists and inserts a new one
 * at the top of the list. Load errors and duplicates are reported through generic dialogs instead
 * of leaving the handler.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Data;
using Seldavex.Lordevan.DataModel;
using Seldavex.Lordevan.Modules.Dialog;
using Seldavex.Lordevan.Modules.Devices.ErisProtocols;
using Seldavex.Lordevan.Utilities;
using Prism.Commands;
using Strings = Seldavex.Lordevan.Translations.Properties.Strings;

namespace Seldavex.Lordevan.Modules.Devices.ViewModels
{
    internal class ProtocolsViewModel : NavigationViewModelBase
    {
        private readonly ListService<Protocol> protocolListService;
        private readonly IDialogPresenter dialogPresenter;
        private readonly ProtocolDirectory protocolDirectory;
        private Protocol selectedProtocol;

        public ProtocolsViewModel(ListService<Protocol> protocolListService, IDialogPresenter dialogPresenter, ProtocolDirectory protocolDirectory)
        {
            this.protocolListService = protocolListService;
            this.dialogPresenter     = dialogPresenter;
            this.protocolDirectory   = protocolDirectory;
            // Unlike the patient fields view, this collection view wraps the service's own item
            // list instead of a copy.
            Protocols = new ListCollectionView(protocolListService.Items);
            ImportProtocolCommand = new DelegateCommand(ImportProtocol);
            RemoveProtocolCommand = new DelegateCommand<Protocol>(RemoveProtocol);
            DeselectProtocolCommand = new DelegateCommand(() => SelectedProtocol = null);
        }

        protected override string ViewName => ViewNames.ProtocolsView;

        public ListCollectionView Protocols { get; }

        public DelegateCommand ImportProtocolCommand { get; }

        public DelegateCommand DeselectProtocolCommand { get; }

        public DelegateCommand<Protocol> RemoveProtocolCommand { get; }

        public Protocol SelectedProtocol
        {
            get => selectedProtocol;
            set
            {
                // Skips the change notification when the same protocol is assigned again.
                if (Equals(value, selectedProtocol)) return;
                selectedProtocol = value;
                OnPropertyChanged();
            }
        }

        private void RemoveProtocol(Protocol protocol)
        {
            protocolListService.Items.Remove(protocol);
        }

        /// <summary>
        /// Runs as the import command's handler; a cancelled dialog yields a null or empty name and
        /// ends the import with no change.
        /// </summary>
        private async void ImportProtocol()
        {
            const string protocolExtension = "HearSIM Protocol Description | *.hpd";
            // The filter index is passed by reference; its value after the call is not used.
            var index = 0;
            var filename = dialogPresenter.ShowOpenFileDialog(protocolExtension, ref index, protocolDirectory.Path);
            if (string.IsNullOrEmpty(filename)) return;
            
            try
            {
                var protocol = ProtocolAssist.Load(filename);
                // Names are compared with ==, so the check is case-sensitive: "Adult" and "adult"
                // can both be added.
                if (protocolListService.Items.Any(p => p.Name == protocol.Name))
                {
                    // Thrown only to reach the duplicate-name dialog below, which shows a fixed
                    // message instead of the exception text.
                    throw new DuplicateNameException();
                }
                // Index 0 puts the newest import first in the list.
                protocolListService.Items.Insert(0, protocol);
            }
            catch (DuplicateNameException)
            {
                await dialogPresenter.ShowGenericDialog(Strings.PatientImportStatusToStringConverter_Convert_Error, Strings.ProtocolsView_Error_ProtocolAlreadyAdded, string.Empty, Strings.Dialog_Button_Ok);
            }
            catch (Exception exception)
            {
                // Any other failure, such as a load error, shows the exception's own message under
                // the protocol error header.
                await dialogPresenter.ShowGenericDialog(Strings.ProtocolsView_Error_Header, exception.Message, string.Empty, Strings.Dialog_Button_Ok);
            }
        }
    }
}
