// Stand-in for the host program's dialogs and message boxes (plain): WPF's MessageBox and the
// Microsoft.Win32 file and folder dialogs. The host's own dialogs (locked file checks, array type
// filters, file properties) are not rebuilt; their options are kept and not used.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Microsoft.Win32;
using Zensaro.AnalysisApplication.Infrastructure;

namespace Zensaro.AnalysisApplication.Host
{
    public class MessageBoxService : IMessageBoxService, IValidatorMessageBoxService
    {
        public DialogState DialogState { get; private set; }

        public Tuple<string, string> ColumnNames { get; set; }

        public List<Tuple<string, string>> ColumnValues { get; set; }

        public IMessageBoxService New()
        {
            return new MessageBoxService();
        }

        public IValidatorMessageBoxService ValidatorNew()
        {
            return new MessageBoxService();
        }

        public void ShowError(string message)
        {
            MessageBox.Show(message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
        }

        public void ShowWarning(string message)
        {
            MessageBox.Show(message, "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
        }

        public void ShowInformation(string message)
        {
            MessageBox.Show(message, "Information", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        public void ShowSuccess(string message)
        {
            ShowInformation(message);
        }

        public void ShowOkCancel(string message, CustomDialogIcons icon)
        {
            Ask(message, MessageBoxButton.OKCancel, icon);
        }

        public void ShowYesNo(string message, CustomDialogIcons icon)
        {
            Ask(message, MessageBoxButton.YesNo, icon);
        }

        public void ShowValidatorOkCancel(string message, CustomDialogIcons icon)
        {
            string rows = string.Join("\n", ColumnValues.Select(v => v.Item1 + "\t" + v.Item2));
            Ask(string.Format("{0}\n\n{1}\t{2}\n{3}", message, ColumnNames.Item1, ColumnNames.Item2, rows), MessageBoxButton.OKCancel, icon);
        }

        private void Ask(string message, MessageBoxButton buttons, CustomDialogIcons icon)
        {
            MessageBoxResult result = MessageBox.Show(message, "Question", buttons,
                icon == CustomDialogIcons.Warning ? MessageBoxImage.Warning : MessageBoxImage.Question);
            DialogState = result == MessageBoxResult.OK || result == MessageBoxResult.Yes ? DialogState.Yes : DialogState.No;
        }
    }

    /// <summary>
    /// The filters and folders both file dialogs share.
    /// </summary>
    public abstract class FileDialogOptions
    {
        private readonly List<KeyValuePair<string, string[]>> _filters = new List<KeyValuePair<string, string[]>>();

        public void AddExtension(string filterName, string[] extensions)
        {
            _filters.Add(new KeyValuePair<string, string[]>(filterName, extensions));
        }

        public string DefaultFilter { get; set; }

        public bool Multiselect { get; set; }

        public string InitialDirectory { get; set; }

        public List<string> SpecialFolders { get; set; }

        public string FileName { get; protected set; }

        protected bool? Show(FileDialog dialog, List<string> folders)
        {
            dialog.Filter = string.Join("|", _filters.Select(f => f.Key + "|" +
                string.Join(";", f.Value.Select(e => e == "." ? "*.*" : e.Contains('.') ? "*" + e : "*." + e))));
            dialog.FilterIndex = _filters.FindIndex(f => f.Key == DefaultFilter) + 1;
            dialog.InitialDirectory = InitialDirectory;
            foreach (string folder in folders ?? SpecialFolders ?? new List<string>())
            {
                dialog.CustomPlaces.Add(new FileDialogCustomPlace(folder));
            }
            bool? result = dialog.ShowDialog();
            FileName = dialog.FileName;
            return result;
        }
    }

    public class OpenFileDialogService : FileDialogOptions, IIxmelorAnalysisOpenFileServiceAddSourceDialog
    {
        public IIxmelorAnalysisOpenFileServiceAddSourceDialog New()
        {
            return new OpenFileDialogService();
        }

        public string CurrentSelectedFilter { get; set; }

        public string ArrayTypeFilter { get; set; }

        public List<ArrayTypeFilter> CustomFilters { get; } = new List<ArrayTypeFilter>();

        public List<object> PropertyHandlers { get; } = new List<object>();

        public bool ShowEnableOtherLocations { get; set; }

        public bool IsLockedVerification { get; set; }

        public string[] FileNames { get; private set; }

        public string ErrorMessage { get; private set; }

        public bool? ShowModalDialog(List<string> folders)
        {
            var dialog = new OpenFileDialog { Multiselect = Multiselect };
            bool? result = Show(dialog, folders);
            FileNames = dialog.FileNames;
            return result;
        }
    }

    public class SaveFileDialogService : FileDialogOptions, IIxmelorSaveFileDialogService
    {
        public IIxmelorSaveFileDialogService New()
        {
            return new SaveFileDialogService();
        }

        public string DefaultFileName { get; set; }

        public bool ShowTypeColumn { get; set; }

        public string OKButtonText { get; set; }

        public bool CheckPathExists { get; set; }

        public bool? ShowModalDialog(List<string> folders)
        {
            return Show(new SaveFileDialog { FileName = DefaultFileName, CheckPathExists = CheckPathExists }, folders);
        }
    }

    public class SelectLocationService : IIxmelorAnalysisSelectLocationService
    {
        public IIxmelorAnalysisSelectLocationService New()
        {
            return new SelectLocationService();
        }

        public bool ShowEnableOtherLocations { get; set; }

        public bool EnableInputBox { get; set; }

        public string InitialDirectory { get; set; }

        public List<string> SpecialFolders { get; set; }

        public string FileName { get; private set; }

        public bool? ShowModalDialog(List<string> folders)
        {
            var dialog = new OpenFolderDialog { InitialDirectory = InitialDirectory };
            bool? result = dialog.ShowDialog();
            FileName = result == true ? dialog.FolderName : string.Empty;
            return result;
        }
    }
}
