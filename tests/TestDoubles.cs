using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Zensaro.AnalysisApplication.Host;
using Zensaro.AnalysisApplication.Infrastructure;
using Zensaro.AnalysisApplication.OncoScanAnalysis.CelFileSelection;
using Zensaro.WorkflowFramework;

namespace Zensaro.AnalysisApplication.OncoScanAnalysis.Tests
{
    /// <summary>
    /// Open file dialog of the host that "chooses" the files a test gives it.
    /// </summary>
    internal class FakeOpenFileDialog : IIxmelorAnalysisOpenFileServiceAddSourceDialog
    {
        public string[] FileNames { get; set; }
        public string FileName { get { return FileNames == null ? null : FileNames.FirstOrDefault(); } }
        public string ErrorMessage { get; set; }
        public IIxmelorAnalysisOpenFileServiceAddSourceDialog New()
        {
            return this;
        }
        public void AddExtension(string filterName, string[] extensions) { }
        public string DefaultFilter { get; set; }
        public string CurrentSelectedFilter { get; set; }
        public string ArrayTypeFilter { get; set; }
        public List<ArrayTypeFilter> CustomFilters { get; } = new List<ArrayTypeFilter>();
        public List<object> PropertyHandlers { get; } = new List<object>();
        public bool Multiselect { get; set; }
        public bool ShowEnableOtherLocations { get; set; }
        public bool IsLockedVerification { get; set; }
        public string InitialDirectory { get; set; }
        public List<string> SpecialFolders { get; set; }
        public bool? ShowModalDialog(List<string> folders)
        {
            return FileNames != null;
        }
    }

    /// <summary>
    /// Save file dialog of the host that "chooses" the file a test gives it.
    /// </summary>
    internal class FakeSaveFileDialog : IIxmelorSaveFileDialogService
    {
        public string FileName { get; set; }
        public IIxmelorSaveFileDialogService New()
        {
            return this;
        }
        public void AddExtension(string filterName, string[] extensions) { }
        public string DefaultFilter { get; set; }
        public string DefaultFileName { get; set; }
        public List<string> SpecialFolders { get; set; }
        public bool ShowTypeColumn { get; set; }
        public bool Multiselect { get; set; }
        public string OKButtonText { get; set; }
        public string InitialDirectory { get; set; }
        public bool CheckPathExists { get; set; }
        public bool? ShowModalDialog(List<string> folders)
        {
            return FileName != null;
        }
    }

    /// <summary>
    /// Message box of the host that records what it was asked to show.
    /// </summary>
    internal class FakeMessageBox : IMessageBoxService
    {
        public List<string> Errors { get; } = new List<string>();
        public List<string> Informations { get; } = new List<string>();
        public DialogState DialogState { get; set; }
        public IMessageBoxService New()
        {
            return this;
        }
        public void ShowError(string message)
        {
            Errors.Add(message);
        }
        public void ShowWarning(string message)
        {
            Errors.Add(message);
        }
        public void ShowInformation(string message)
        {
            Informations.Add(message);
        }
        public void ShowSuccess(string message)
        {
            Informations.Add(message);
        }
        public void ShowOkCancel(string message, CustomDialogIcons icon) { }
        public void ShowYesNo(string message, CustomDialogIcons icon) { }
    }

    /// <summary>
    /// A selection table on the input table of a workflow file of the example's library, as the
    /// workflow view models build it, with its host services and a temporary folder for files.
    /// </summary>
    internal class TableFixture : IDisposable
    {
        public const string SingleSampleWorkflow = "Library/OncoScan.SingleSample.xml";
        public const string ReferenceModelWorkflow = "Library/OncoScan.ReferenceModel.xml";

        public TableFixture(string workflowFile = SingleSampleWorkflow)
        {
            Folder = Directory.CreateTempSubdirectory("oncoscan").FullName;
            WorkflowFile = Path.Combine(AppContext.BaseDirectory, workflowFile);
            Table = new InputTable(new DBWorkflowDataAccess().GetDataSourceColumns(WorkflowFile));
            ViewModel = new CelFileSelectionTableViewModel(Table, OpenFileDialog, SaveFileDialog, MessageBox, new Logger(),
                "OncoScan", new SystemConfigurationInfo { InputSamplePaths = new string[0] }, null, Suffix);
        }

        public string Folder { get; }
        public string WorkflowFile { get; }
        public InputTable Table { get; }
        public CelFileSelectionTableViewModel ViewModel { get; }
        public FakeOpenFileDialog OpenFileDialog { get; } = new FakeOpenFileDialog();
        public FakeSaveFileDialog SaveFileDialog { get; } = new FakeSaveFileDialog();
        public FakeMessageBox MessageBox { get; } = new FakeMessageBox();
        public ViewProperty<string> Suffix { get; } = new ViewProperty<string>(string.Empty);

        /// <summary>
        /// The path of a file of the temporary folder.
        /// </summary>
        public string PathOf(string fileName)
        {
            return Path.Combine(Folder, fileName);
        }

        /// <summary>
        /// Writes a CEL file whose header names the array id.
        /// </summary>
        public string WriteCel(string fileName, string arrayId)
        {
            File.WriteAllText(PathOf(fileName), "zensaro-calvin-array\tzensaro-array-id\t" + arrayId + "\n");
            return PathOf(fileName);
        }

        /// <summary>
        /// Writes an ARR file of the array ids with one user attribute and its values.
        /// </summary>
        public void WriteArr(string fileName, string[] arrayIds, string attribute, params string[] values)
        {
            new XElement("ArraySet",
                arrayIds.Select(id => new XElement("PhysicalArray", new XAttribute("GUID", id))),
                new XElement("UserAttribute", new XAttribute("Name", attribute), values.Select(v => new XElement("Value", v))))
                .Save(PathOf(fileName));
        }

        /// <summary>
        /// The input table's value of the named column in the row.
        /// </summary>
        public string InputValue(int row, string columnName)
        {
            return Table.Rows[row][Table.Columns.First(c => c.ColumnName == columnName)];
        }

        /// <summary>
        /// Adds the files to a column through its add-files command, as the column header does.
        /// </summary>
        public void AddFiles(int column, params string[] fileNames)
        {
            OpenFileDialog.FileNames = fileNames.Select(PathOf).ToArray();
            ColumnViewModel columnViewModel = ViewModel.Columns[column];
            columnViewModel.AddFilesCommand.Execute(columnViewModel);
        }

        /// <summary>
        /// The file names of a column, top to bottom, empty cells as "".
        /// </summary>
        public string[] FileNamesOf(int column)
        {
            return ViewModel.Rows.Select(r => r[column].FileName).ToArray();
        }

        public void Dispose()
        {
            ViewModel.Dispose();
            Directory.Delete(Folder, true);
        }
    }
}
