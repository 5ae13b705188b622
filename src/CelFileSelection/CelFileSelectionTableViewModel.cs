/*
 * Backs an editable grid of CEL file selections and keeps it in step with a shared input table in
 * both directions. Each row holds one file per CEL column plus an optional result file name. Every
 * edit is built as a table action and run through ExecuteAction: adding files, loading a tab
 * delimited batch file, sorting, moving or clearing cells, and naming results. ExecuteAction
 * stores the action's returned inverse for undo, clears redo, drops sort markers on columns whose
 * contents changed, and writes the rows back into the input table. Changes made to the input table
 * elsewhere rebuild the rows as one delete-and-insert action, while a flag suppresses the echo of
 * this model's own writes. Each CEL cell reads array attributes from a matching ARR file through a
 * singleton helper that caches per folder, and registers every attribute name in the shared
 * attribute columns that feed the attribute chooser and name generation.
 */
#region Using statement

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows.Data;
using System.Windows.Input;

using Zensaro.AnalysisApplication.Infrastructure;
using Zensaro.AnalysisApplication.Navigation;
using Zensaro.Core.Common;
using Zensaro.Data.Common.DataValidator;
using Zensaro.WorkflowFramework;
using Utilities;
#endregion


namespace Zensaro.AnalysisApplication.OncoScanAnalysis.CelFileSelection
{
    /// <summary>
    /// Enumeration of types of batch row.
    /// </summary>
    internal enum CelFileSelectionRowType
    {
        /// <summary>
        /// Cel file row.
        /// </summary>
        CelFile,

        /// <summary>
        /// Result row.
        /// </summary>
        Result
    }

    /// <summary>
    /// The cell file selection table view model.
    /// </summary>
    internal class CelFileSelectionTableViewModel : ViewModelBase
    {
        #region Fields

        /// <summary>
        /// Open file service.
        /// </summary>
        private readonly IIxmelorAnalysisOpenFileServiceAddSourceDialog _openFileDialog;

        /// <summary>
        /// Save file service.
        /// </summary>
        private readonly IIxmelorSaveFileDialogService _saveFileDialog;

        /// <summary>
        /// Message box service.
        /// </summary>
        private readonly IMessageBoxService _messageBox;

        /// <summary>
        /// Logger service.
        /// </summary>
        private readonly ILogger _logger;

        /// <summary>
        /// Header of the related defintion file.
        /// </summary>
        private readonly string _arrayType;

        /// <summary>
        /// System configuration service.
        /// </summary>
        private readonly ISystemConfigurationInfo _systemConfiguration;

        /// <summary>
        /// List of batch rows.
        /// </summary>
        private ObservableCollection<CelFileSelectionRowViewModel> _rows;

        /// <summary>
        /// Undo List.
        /// </summary>
        private readonly FixedSizeStack<ITableAction> _undos = new FixedSizeStack<ITableAction>(100);

        /// <summary>
        /// Redo List.
        /// </summary>
        private readonly Stack<ITableAction> _redos = new Stack<ITableAction>();

        /// <summary>
        /// Related Infrastructure input table.
        /// </summary>
        private readonly InputTable _inputTable;

        /// <summary>
        /// Count of the cels of a row.
        /// </summary>
        private readonly int _celFileColumnsCount;

        /// <summary>
        /// Flag if updates are triggered from outside.
        /// </summary>
        private bool _ignoreTableUpdatedEvent;

        /// <summary>
        /// On-row change method, invoked whenever the table has updated.
        /// </summary>
        private readonly Action _rowChangedAction;

        /// <summary>
        /// Property holding the result file extension suffix.
        /// </summary>
        private ViewProperty<string> _suffixProperty;

        /// <summary>
        /// The selected attribute.
        /// </summary>
        private string _selectedAttribute = string.Empty;
        #endregion

        #region Constructor

        /// <summary>
        /// Parameterized constructor.
        /// </summary>
        /// <param name="inputTable">The input table.</param>
        /// <param name="openFileDialog">The open file dialog.</param>
        /// <param name="saveFileDialog">The save file dialog.</param>
        /// <param name="messageBox">The message box.</param>
        /// <param name="logger">Logging service.</param>
        /// <param name="arrayType">The array type.</param>
        /// <param name="systemConfiguration">The system configuration.</param>
        /// <param name="rowChangedAction">Action that is invoked, if rows are changed.</param>
        /// <param name="suffixProperty">The related result file extension suffix.</param>
        public CelFileSelectionTableViewModel(InputTable inputTable, IIxmelorAnalysisOpenFileServiceAddSourceDialog openFileDialog, IIxmelorSaveFileDialogService saveFileDialog, IMessageBoxService messageBox, ILogger logger, string arrayType, ISystemConfigurationInfo systemConfiguration, Action rowChangedAction, ViewProperty<string> suffixProperty)
        {
            // The row collection and its handler are set up before anything can add rows, so every
            // row inserted later has its delete and rename handlers attached.
            _rowChangedAction = rowChangedAction;
            _rows = new ObservableCollection<CelFileSelectionRowViewModel>();
            _rows.CollectionChanged += Rows_CollectionChanged;
            _openFileDialog = openFileDialog;
            _saveFileDialog = saveFileDialog;
            _messageBox = messageBox;
            _logger = logger;
            _arrayType = arrayType;
            _systemConfiguration = systemConfiguration;

            // The suffix property is also handed to every row built by GetNewRow; a change to it
            // rewrites the input table, whose result column holds each row's final file name.
            _suffixProperty = suffixProperty;
            _suffixProperty.PropertyChanged += UpdateInputTable;

            // Attribute columns collect the attribute names found in the ARR files of loaded CEL
            // files; each added column raises a change of Attributes so the chooser list
            // refreshes.
            AttributeColumns = new AttributeColumns();
            AttributeColumns.ColumnAdded += AttributeColumns_ColumnAdded;

            UndoCommand = new GenericCommand(Undo);
            RedoCommand = new GenericCommand(Redo);
            DelimitedFileCommand = new GenericCommand(SelectDelimitedFile);
            ExportSelectionsCommand = new GenericCommand(ExportSelections);
            // This is the same handler used by each column's own sort command; a null argument
            // sorts every input column at once.
            SortCommand = new GenericCommand<ColumnViewModel>(OnColumnSort);
            ClearResultFileNamesCommand = new GenericCommand(ClearResultFileNames);
            AutoGenerateResultFileNamesCommand = new GenericCommand<string>(AutoGenerateResultFileNames);

            // _inputTable must be set before counting. The count covers only mandatory CEL
            // columns, and it sizes every row from GetNewRow and bounds the CEL indexes used by
            // clearing, duplicate checks and export.
            _inputTable = inputTable;
            _celFileColumnsCount = _inputTable.Columns.Count(c => c.ColumnType == ColumnType.CELFile && !c.IsOptional);

            // Columns must exist before the first rebuild, because OnInputTableUpdated reads each
            // input value through them. The initial call loads any rows the input table already
            // holds, and because it goes through ExecuteAction it leaves one undo entry when there
            // were rows.
            GenerateColumns();
            _inputTable.TableUpdated += OnInputTableUpdated;
            OnInputTableUpdated();
        }
        #endregion

        #region Properties

        /// <summary>
        /// Gets the undo command.
        /// </summary>
        public ICommand UndoCommand { get; private set; }

        /// <summary>
        /// Gets the redo command.
        /// </summary>
        public ICommand RedoCommand { get; private set; }

        /// <summary>
        /// Gets the select delimited file command.
        /// </summary>
        public ICommand DelimitedFileCommand { get; private set; }

        /// <summary>
        /// Gets the export selection command.
        /// </summary>
        public ICommand ExportSelectionsCommand { get; private set; }

        /// <summary>
        /// Gets the sort column command.
        /// </summary>
        public ICommand SortCommand { get; private set; }

        /// <summary>
        /// Gets the clear result file names command.
        /// </summary>
        public ICommand ClearResultFileNamesCommand { get; private set; }
        
        /// <summary>
        /// Gets the auto generate result file name command.
        /// </summary>
        public ICommand AutoGenerateResultFileNamesCommand { get; private set; }

        /// <summary>
        /// Gets the rows of the table.
        /// </summary>
        public IList<CelFileSelectionRowViewModel> Rows
        {
            // Exposes the observable collection itself, so additions and removals made through
            // this list also raise Rows_CollectionChanged.
            get { return _rows; }
        }

        /// <summary>
        /// Gets a value indicating whether this instance can undo.
        /// </summary>
        public bool CanUndo
        {
            // Undo entries are the inverse actions returned by PerformAction; the undo stack is
            // created with a fixed size of 100.
            get { return _undos.Count > 0; }
        }

        /// <summary>
        /// Gets a value indicating whether this instance can redo.
        /// </summary>
        public bool CanRedo
        {
            // Redo is filled only by Undo and emptied by every new ExecuteAction, so it is offered
            // only until the next fresh edit.
            get { return _redos.Count > 0; }
        }

        /// <summary>
        /// Gets the attribute columns.
        /// </summary>
        public AttributeColumns AttributeColumns { get; private set; }

        /// <summary>
        /// Gets the attributes.
        /// </summary>
        public IEnumerable<string> Attributes
        {
            get
            {
                // Keys are ordered with the digit-aware comparer, so "Lane2" sorts before
                // "Lane10"; with the argument true, an empty key compares greater than a non-empty
                // one.
                IEnumerable<string> keys = AttributeColumns.ColumnKeys.OrderBy(key => key, new AlphaNumericComparer(true));
                var attributes = new List<string>(keys.Count() + 1);                

                // The leading empty entry is the no-attribute choice; an empty attribute passed to
                // AutoGenerateResultFileNames builds names from file names instead.
                attributes.Add(string.Empty);
                attributes.AddRange(keys);

                return attributes; 
            }
        }

        /// <summary>
        /// Gets or sets the selected attribute.
        /// </summary>
        public string SelectedAttribute
        {
            get { return _selectedAttribute; }
            set
            {       
                // If any input column shows a sort marker, changing the attribute also clears
                // those markers in the same aggregated action, so one undo entry covers both the
                // attribute and the sort directions.
                if (InputColumns.Any(c => c.SortDirection != null))
                {
                    AggregatedAction action = new AggregatedAction();

                    action.Add(new SetSelectedAttributeAction(value));
                    foreach (ColumnViewModel cvm in InputColumns.Where(cvm => cvm.SortDirection != null))
                    {
                        action.Add(new SetSortDirectionAction(cvm, null));
                    }

                    ExecuteAction(action);
                }
                else
                {   
                    // Even without sort markers the change goes through ExecuteAction, so it is
                    // undoable and rewrites the input table.
                    ExecuteAction(new SetSelectedAttributeAction(value));
                }
            }
        }

        /// <summary>
        /// Sets the selected attribute.
        /// </summary>
        /// <param name="selectedAttribute">The selected attribute.</param>
        internal void SetSelectedAttribute(string selectedAttribute)
        {
            // Sets the value with no undo record. Refreshing the default collection view makes any
            // sorting, grouping or filtering bound to the rows run again, and the property change
            // lets bindings pick up the new value.
            _selectedAttribute = selectedAttribute;

            if (CollectionViewSource.GetDefaultView(Rows) != null)
            {
                CollectionViewSource.GetDefaultView(Rows).Refresh();
            }
            
            OnPropertyChanged("SelectedAttribute");
        }

        /// <summary>
        /// Gets a value indicating whether anything has been selected.
        /// </summary>
        public bool IsExportEnabled
        {
            // Export needs at least one row with a nonzero Count; after OnDispose sets _rows to
            // null this reports false instead of throwing.
            get { return (_rows != null) ? _rows.Any(r => r.Count > 0) : false; }
        }

        /// <summary>
        /// Occurs when request table to clear selection, after every change of the rows.
        /// </summary>
        public event Action OnRequestClearSelection;

        /// <summary>
        /// Gets the columns.
        /// </summary>
        public IList<ColumnViewModel> Columns { get; private set; }

        /// <summary>
        /// Gets the input columns.
        /// </summary>
        public IEnumerable<ColumnViewModel> InputColumns
        {
            // Returns null, not an empty sequence, until GenerateColumns has assigned Columns.
            get { return Columns == null ? null : Columns.Where(c => c.ColumnType == ColumnViewModelType.InputColumn); }
        }
            
        /// <summary>
        /// Gets the cel file column count.
        /// </summary>
        internal int CelFileColumnCount
        {
            get
            {
                return _celFileColumnsCount;
            }
        }


        /// <summary>
        /// Gets a value indicating whether something has been altered since auto generating the result file names.
        /// </summary>
        public bool HasChangedSinceAutoGeneratingNames
        {
            get { return Rows.Any(r => r.HasChangedSinceAutoGenerated); }
        }

        /// <summary>
        /// Gets a value indicating whether there is a result file name column.
        /// </summary>
        public bool HasResultFileNameColumn
        {
            // True when GenerateColumns found a result column with at least one extension, since a
            // result column without extensions is never added.
            get { return (Columns != null) ? Columns.Any(c => c.ColumnType == ColumnViewModelType.ResultColumn) : false; }
        }
        #endregion

        #region Methods

        #region Event Handlers

        /// <summary>
        /// This method is called when the related input table is updated.
        /// Updates the table rows.
        /// </summary>
        private void OnInputTableUpdated()
        {
            // UpdateInputTable raises this flag while it assigns the input table rows itself, so
            // the rebuild below runs only for changes made elsewhere. Without the flag, an update
            // raised by that assignment would rebuild every row after each edit.
            if (_ignoreTableUpdatedEvent)
            {
                return;
            }

            // Each input row becomes a fresh row view model. CEL values are stored without an
            // extension, so the column's extension is appended again, and blank values leave that
            // cell untouched.
            var list = new List<CelFileSelectionRowViewModel>(_inputTable.Rows.Length);
            foreach (InputRow inputRow in _inputTable.Rows)
            {
                CelFileSelectionRowViewModel row = GetNewRow();
                foreach (ColumnViewModel column in Columns)
                {
                    if (column.ColumnType == ColumnViewModelType.ResultColumn)
                    {
                        // Only the file name part of the stored result value is kept, so "out\S1"
                        // becomes "S1".
                        row.ResultFileName.SetFileName(Path.GetFileName(inputRow[column.Column]));
                    }
                    else
                    {
                        var filePath = inputRow[column.Column];

                        if (!string.IsNullOrWhiteSpace(filePath))
                        {
                            row[column.CelFileIndex] = new CelFileViewModel(filePath + column.Extension, AttributeColumns);
                        }
                    }
                }

                list.Add(row);
            }
            
            // Old rows are deleted from the last index down so each DeleteRowAction index still
            // points at the intended row. The new rows are then inserted at 0 to n-1, and the
            // whole replacement forms a single undo entry.
            AggregatedAction action = new AggregatedAction();

            for (int i = _rows.Count - 1; i >= 0; i--)
            {
                action.Add(new DeleteRowAction(i));
            }
            for (int i = 0; i < list.Count; i++)
            {
                action.Add(new InsertRowAction(i, list[i]));
            }
            
            // With no old rows and no input rows there is nothing to record, so no empty entry
            // reaches the undo stack.
            if (action.Count > 0)
            {
                ExecuteAction(action);
            }
        }

        /// <summary>
        /// Occurs whenever an attribute column has been added.
        /// </summary>
        private void AttributeColumns_ColumnAdded()
        {
            // Update the combo box.
            OnPropertyChanged("Attributes");
        }

        /// <summary>
        /// Occurs when a row has been added/removed from the table.
        /// </summary>
        /// <param name="sender">Source of event.</param>
        /// <param name="e">Event arguments.</param>
        private void Rows_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Rows raise requests instead of changing the table themselves. Attaching here and
            // detaching on removal means only rows still in the collection route their requests
            // into undoable actions.
            if (e.NewItems != null)
            {
                foreach (CelFileSelectionRowViewModel newRow in e.NewItems)
                {
                    newRow.RequestDelete += Row_OnRequestDelete;
                    newRow.RequestResultFileNameChange += Row_RequestResultFileNameChange;
                }
            }

            if (e.OldItems != null)
            {
                foreach (CelFileSelectionRowViewModel oldRow in e.OldItems)
                {
                    oldRow.RequestDelete -= Row_OnRequestDelete;
                    oldRow.RequestResultFileNameChange -= Row_RequestResultFileNameChange;
                }
            }
        }
        #endregion

        /// <summary>
        /// Generates the columns.
        /// </summary>
        private void GenerateColumns()
        {
            // Input columns get consecutive CEL indexes in DisplayIndex order, skipping columns
            // with DisplayIndex -1; for example, display indexes 3, 1 and -1 give index 0 to the
            // one at 1 and index 1 to the one at 3.
            var list = new List<ColumnViewModel>(CelFileColumnCount + 1);

            int columnIndex = 0;
            foreach (InputColumn column in _inputTable.Columns.Where(c => c.ColumnType == ColumnType.CELFile && c.DisplayIndex != -1).OrderBy(c => c.DisplayIndex))
            {
                // Each CEL column is paired with the column named by its RelatedColumnName; First
                // throws InvalidOperationException when no column has that name. The column's
                // first extension is the one appended to loaded values.
                var viewModel = new ColumnViewModel(column, _inputTable.Columns.First(c => c.ColumnName == column.RelatedColumnName), columnIndex++, ColumnViewModelType.InputColumn, column.Extensions.First(), OnColumnAddFiles, new GenericCommand<ColumnViewModel>(OnColumnSort));
                list.Add(viewModel);
            }
            
            // The result column goes last, with CEL index -1 and no add or sort handlers. With
            // several extensions it gets no fixed extension, and a result column with none is left
            // out.
            InputColumn result = _inputTable.Columns.FirstOrDefault(c => c.ColumnType == ColumnType.Result);
            if (result != null)
            {
                if (result.Extensions.Length == 1)
                {
                    list.Add(new ColumnViewModel(result, null, -1, ColumnViewModelType.ResultColumn, result.Extensions.First(), null, null));
                }
                else if (result.Extensions.Length > 1)
                {
                    var viewModel = new ColumnViewModel(result, null, -1, ColumnViewModelType.ResultColumn, null, null, null);
                    list.Add(viewModel);
                }
            }

            Columns = list;
        }

        /// <summary>
        /// Handles adding files to a table column.
        /// </summary>
        /// <param name="column">The column to which to add files.</param>
        private void OnColumnAddFiles(ColumnViewModel column)
        {
            // The result column's -1 and any index above the CEL column count end the call before
            // a dialog opens.
            int columnIndex = column.CelFileIndex;

            if (columnIndex < 0 || columnIndex > CelFileColumnCount)
            {
                return;
            }

            // The folder list starts from the configured sample paths and gains the last used CEL
            // folder when one is set, which then becomes the start folder. Otherwise the first
            // configured path is used, or null when none is configured.
            IIxmelorAnalysisOpenFileServiceAddSourceDialog openFileDialog = _openFileDialog.New();

            var files = _systemConfiguration.InputSamplePaths.ToList();

            if (!string.IsNullOrWhiteSpace(AppConst.CurrentSelectedCelPath))
            {
                if (!files.Contains(AppConst.CurrentSelectedCelPath))
                {
                    files.Add(AppConst.CurrentSelectedCelPath);
                }
                openFileDialog.InitialDirectory = AppConst.CurrentSelectedCelPath;
            }
            else
            {
                openFileDialog.InitialDirectory = files.FirstOrDefault();
            }

            openFileDialog.SpecialFolders = files;
            openFileDialog.Multiselect = true;
            // Lock verification follows the column's RequireLock setting; files the dialog rejects
            // are reported through its ErrorMessage, which is shown after the dialog closes.
            openFileDialog.IsLockedVerification = column.Column.RequireLock;
            //reset filter to Cel file only 
            openFileDialog.DefaultFilter = OncoScanResource.FilterForCel;            
            openFileDialog.ShowEnableOtherLocations = false;

            // The ARR and CEL property handlers, the channel extension filters and a custom filter
            // built from this table's array type are registered on the fresh dialog instance.
            openFileDialog.PropertyHandlers.Add(new ArrPropertyHandler());
            openFileDialog.PropertyHandlers.Add(new CelPropertyHandler(false));
            openFileDialog.AddExtension(OncoScanResource.FilterForCel, new string[] { IxmelorResource.CelFileExt });
            openFileDialog.AddExtension("AT Channel Files (*a.cel)", new string[] { "A.CEL" });
            openFileDialog.AddExtension("GC Channel Files (*c.cel)", new string[] { "c.cel" });

            openFileDialog.CustomFilters.Add(new ArrayTypeFilter(_arrayType, IxmelorResource.CelFileExt)
                                             { FilterMode = CustomFilterMode.Generic });


            // The dialog receives a fresh copy of the configured sample paths, not the list that
            // includes the last used folder.
            if (openFileDialog.ShowModalDialog(_systemConfiguration.InputSamplePaths.ToList()) == true)
            {
                if (openFileDialog.FileNames != null && openFileDialog.FileNames.Length > 0)
                {
                    // Clearing the attribute cache first makes every new cell view model read its
                    // ARR file from disk again.
                    CelFileAttributeHelper.Instance.ClearCache();

                    var addedfiles = openFileDialog.FileNames.ToList();
                    string message = "";

                    // Files whose names are already in the table are removed from addedfiles and
                    // listed in message; only the rest are placed.
                    RejectDuplicateCelFiles(addedfiles, out message);

                    if (addedfiles.Count > 0)
                    {
                        AggregatedAction action = new AggregatedAction();

                        // Empty cells of the chosen column are filled from the top, then leftover
                        // files get new rows at the end. Example: 3 rows with only row 1 empty in
                        // this column and 3 files give file one to row 1 and files two and three
                        // to new rows 3 and 4, all in one undo entry.
                        for (int i = 0; i < Rows.Count; i++)
                        {
                            CelFileSelectionRowViewModel row = Rows[i];

                            if (row[columnIndex].IsEmpty)
                            {
                                action.Add(new ReplaceCellAction(new Cell(i, columnIndex), new CelFileViewModel(addedfiles[0], AttributeColumns)));
                                addedfiles.RemoveAt(0);
                                if (addedfiles.Count <= 0)
                                {
                                    break;
                                }
                            }
                        }

                        // rowCount advances with each insert, so every new row and its cell
                        // replacement use the same index.
                        int rowCount = Rows.Count;
                        while (addedfiles.Count > 0)
                        {
                            action.Add(new InsertRowAction(rowCount, GetNewRow()));
                            action.Add(new ReplaceCellAction(new Cell(rowCount++, columnIndex), new CelFileViewModel(addedfiles[0], AttributeColumns)));
                            addedfiles.RemoveAt(0);
                        }

                        ExecuteAction(action);
                    }

                    // Duplicates are reported after the remaining files were added, so a partly
                    // duplicate selection still adds the others.
                    if (!string.IsNullOrWhiteSpace(message))
                    {
                        var msg = _messageBox.New();
                        msg.ShowError(String.Format(OncoScanResource.DuplicateCel, message));
                    }
                }
            }

            // Checked whether or not the dialog was confirmed, so rejections made before a cancel
            // are still shown.
            if (!string.IsNullOrWhiteSpace(openFileDialog.ErrorMessage))
            {
                var msg = _messageBox.New();
                msg.ShowError(String.Format(OncoScanResource.LockedCel, openFileDialog.ErrorMessage));
            }
        }

        /// <summary>
        /// Handle reject duplicate files.
        /// </summary>
        /// <param name="files">The cel files.</param>
        /// <param name="message">The error message.</param>
        private void RejectDuplicateCelFiles(List<string> files, out string message)
        {
            // Matching uses file names only and ignores case under the current culture, so
            // C:\a\S1.CEL and D:\b\s1.cel count as the same file. For each occupied CEL cell at
            // most one matching selected file is removed, and that name is added to the message on
            // a new line.
            message = string.Empty;

            // An empty list returns early with the message left empty.
            if (files.Count < 1)
            {
                return;
            }

            for (int rowIndex = 0; rowIndex < Rows.Count; rowIndex++)
            {
                var row = Rows[rowIndex];

                for (int columnIndex = 0; columnIndex < CelFileColumnCount; columnIndex++)
                {
                    if (!row[columnIndex].IsEmpty)
                    {
                        var result = files.FirstOrDefault(f =>
                            {
                                var fileName = Path.GetFileName(f);
                                return fileName != null && fileName.Equals(row[columnIndex].FileName, StringComparison.CurrentCultureIgnoreCase);
                            });

                        if (!string.IsNullOrWhiteSpace(result))
                        {
                            message += string.Format("\n{0}", row[columnIndex].FileName);
                            files.Remove(result);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Handles column sorting.
        /// </summary>
        /// <param name="column">The column to sort; pass a null value to sort all columns.</param>
        private void OnColumnSort(ColumnViewModel column)
        {
            // With fewer than two rows there is no order to change.
            if (Rows.Count < 2)
            {
                return;
            }

            if (column == null)
            {
                // All columns toggle as a group: if any input column is not ascending, including
                // unsorted ones, every column becomes ascending; only when all are already
                // ascending do they switch to descending. Each sort step gets the selected
                // attribute.
                ListSortDirection direction = InputColumns.Any(c => c.SortDirection != ListSortDirection.Ascending) ? ListSortDirection.Ascending : ListSortDirection.Descending;

                AggregatedAction action = new AggregatedAction();
                foreach (ColumnViewModel cvm in InputColumns)
                {
                    action.Add(new SortColumnAction(cvm, direction, SelectedAttribute));
                }

                ExecuteAction(action);
            }
            else if (column.ColumnType == ColumnViewModelType.InputColumn &&
                     column.CelFileIndex >= 0 && column.CelFileIndex <= CelFileColumnCount)
            {
                // A single column toggles on its own: ascending becomes descending, while
                // descending or unsorted becomes ascending.
                ExecuteAction(new SortColumnAction(column, column.SortDirection == ListSortDirection.Ascending ? ListSortDirection.Descending : ListSortDirection.Ascending, SelectedAttribute));
            }
        }

        /// <summary>
        /// Clears the result file names.
        /// </summary>
        private void ClearResultFileNames()
        {
            AggregatedAction action = new AggregatedAction();
            for (int i = 0; i < Rows.Count; i++)
            {
                Rows[i].AutoGeneratedResultFileName = null;
                action.Add(new SetResultFileNameAction(i, string.Empty, false));
            }

            if (action.Count > 0)
            {
                ExecuteAction(action);
            }
        }

        /// <summary>
        /// Auto-generates the result file names.
        /// </summary>
        /// <param name="attribute">The attribute column to use to generate the result file names.</param>
        private void AutoGenerateResultFileNames(string attribute)
        {            
            // For each row, one candidate name is built per participating CEL column. The row gets
            // a name only when all candidates agree, repeats are numbered, and rows without an
            // agreed name get sequential Output names. All changes form one undo entry.
            AggregatedAction action = new AggregatedAction();

            int counter = 0;
            var dictionary = new Dictionary<string, int>();
            // A null or empty attribute selects file name mode; otherwise each candidate is that
            // attribute's value from the cell's ARR attributes.
            bool isAttribute = !(string.IsNullOrEmpty(attribute));
            IEnumerable<int> columns;

            // With exactly four CEL columns, only those whose display name contains "Tumor",
            // ignoring case, take part; otherwise all input columns do. The query is lazy and is
            // evaluated again for each row.
            if (CelFileColumnCount == 4)
            {
                columns = InputColumns.Where(cvm => cvm.ColumnDisplayName.IndexOf("Tumor", StringComparison.OrdinalIgnoreCase) >= 0)
                                      .Select(cvm => cvm.CelFileIndex);
            }
            else
            {
                columns = InputColumns.Select(cvm => cvm.CelFileIndex);
            }


            for (int rowIndex = 0; rowIndex < Rows.Count; rowIndex++)
            {
                CelFileSelectionRowViewModel row = Rows[rowIndex];

                var strings = new List<string>(columns.Count());
                foreach (int columnIndex in columns)
                {
                    // An empty cell gives an empty candidate, which cannot agree with a non-empty
                    // one, so a row missing any participating file falls back to an Output name.
                    if (row[columnIndex].IsEmpty)
                    {
                        strings.Add(string.Empty);
                    }
                    else if (isAttribute)
                    {
                        strings.Add(row[columnIndex].Attributes[attribute]);
                    }
                    else
                    {
                        // File name mode drops the extension and then the last character, which
                        // the code treats as the channel letter.
                        var fileName = Path.GetFileNameWithoutExtension(row[columnIndex].FileName);
                        var index = fileName.IndexOf("_(OncoScan)", StringComparison.CurrentCultureIgnoreCase);
                        // The fixed suffix in parentheses must end the name exactly. The last
                        // character before it is removed, then a trailing underscore, and the
                        // suffix is added back, so "S1_A" plus the suffix gives "S1" plus the
                        // suffix.
                        if (index > -1 && (index + "_(OncoScan)".Length) == fileName.Length)
                        {
                            var tmpName = fileName.Substring(0, index);
                            //remove last Channel character
                            if (tmpName.Length > 1)
                            {
                                tmpName = tmpName.Substring(0, (tmpName.Length - 1));
                            }
  
                            //remove last "_" together with the Channel character
                            if (tmpName.Length > 1 && tmpName.LastIndexOf("_") == tmpName.Length - 1)
                            {
                                tmpName = tmpName.Substring(0, (tmpName.Length - 1));
                            }
                            tmpName = tmpName + "_(OncoScan)";

                            strings.Add(tmpName);
                        }
                        else
                        {

                            // Without the suffix only the last character is dropped, so "S1A"
                            // becomes "S1"; a one-character name is kept whole.
                            if (fileName.Length > 1)
                            {
                                fileName = fileName.Substring(0, fileName.Length - 1);
                            }
  
                            strings.Add(fileName);
                        }
                    }
                }

                string generatedName = null;

                // A blank first candidate leaves isTheSame true but fails the blank test below, so
                // the row still gets an Output name. Candidates that differ, compared ignoring
                // case, set generatedName to null.
                if (strings.Count > 0)
                {
                    bool isTheSame = true;
                    generatedName = strings.First();

                    if (!string.IsNullOrWhiteSpace(generatedName))
                    {
                        for (int i = 1; i < strings.Count; i++)
                        {
                            if (!generatedName.Equals(strings[i], StringComparison.OrdinalIgnoreCase))
                            {
                                isTheSame = false;
                                break;
                            }
                        }
                    }

                    if (!isTheSame)
                    {
                        generatedName = null;
                    }
                }

                // Only rows with a nonzero Count get a name; rows without files lose any final
                // name they had.
                if (row.Count > 0)
                {
                    bool highlightResultFileName = false;

                    if (!string.IsNullOrWhiteSpace(generatedName))
                    {
                        // Repeats are counted under a lower-cased key, so the first row keeps the
                        // plain name and later ones get _2, _3 and so on. Three rows agreeing on
                        // S1, s1 and S1 become S1, s1_2 and S1_3.
                        int nameIndex;
                        if (!dictionary.TryGetValue(generatedName.ToLower(), out nameIndex))
                        {
                            nameIndex = 0;
                        }

                        dictionary[generatedName.ToLower()] = ++nameIndex;

                        generatedName = string.Format("{0}{1}", generatedName, nameIndex <= 1 ? string.Empty : "_" + nameIndex);
                    }
                    else
                    {
                        // Rows without a usable name get Output1, Output2 and so on, numbered only
                        // among such rows, and are marked for highlighting.
                        generatedName = "Output" + (++counter);
                        highlightResultFileName = true;
                    }
                                        
                    // The generated name is stored on the row directly, outside undo, while the
                    // visible name change goes into the action at the same row index.
                    row.AutoGeneratedResultFileName = generatedName;
                    action.Add(new SetResultFileNameAction(rowIndex, generatedName, highlightResultFileName));
                }
                else if (!string.IsNullOrWhiteSpace(row.ResultFileName.FinalFileName))
                {
                    row.AutoGeneratedResultFileName = null;
                    action.Add(new SetResultFileNameAction(rowIndex, string.Empty, false));
                }
            }

            // When no row needs a change, no undo entry is recorded.
            if (action.Count > 0)
            {
                ExecuteAction(action);
            }
        }

        /// <summary>
        /// Handles selecting a delimited file.
        /// </summary>
        private void SelectDelimitedFile()
        {
            // Only one tab delimited file can be chosen; the dialog starts in the first configured
            // sample path and is given this table's array type as its filter.
            IIxmelorAnalysisOpenFileServiceAddSourceDialog openFileDialog = _openFileDialog.New();

            openFileDialog.AddExtension("Tab Delimited File(s)", new string[] { "txt" });
            openFileDialog.DefaultFilter = "Tab Delimited File(s)";
            openFileDialog.InitialDirectory = _systemConfiguration.InputSamplePaths.FirstOrDefault();
            openFileDialog.SpecialFolders = _systemConfiguration.InputSamplePaths.ToList();
            openFileDialog.Multiselect = false;
            openFileDialog.ArrayTypeFilter = _arrayType;
            openFileDialog.ShowEnableOtherLocations = false;

            bool? dialogResult = openFileDialog.ShowModalDialog(_systemConfiguration.InputSamplePaths.ToList());
            // Proceeds only when the dialog was confirmed and returned a file name.
            if (!string.IsNullOrEmpty(openFileDialog.FileName) && dialogResult.Equals(true))
            {
                string fileName = openFileDialog.FileName;

                try
                {
                    // Clearing the attribute cache makes the cells built below read their ARR
                    // files from disk again.
                    CelFileAttributeHelper.Instance.ClearCache();

                    // Only displayed CEL and result columns are passed to the reader, which fills
                    // each InputRow by those columns.
                    IEnumerable<InputColumn> columns = _inputTable.Columns.Where(c => (c.ColumnType == ColumnType.CELFile || c.ColumnType == ColumnType.Result) && c.DisplayIndex != -1);

                    IEnumerable<InputRow> data;
                    string message;

                    // A false result stops with its message shown as an error; a true result with
                    // a message still loads the rows and shows it as information.
                    if (!InputTableFileHandler.ReadInputFile(fileName, columns, out data, out message))
                    {
                        _messageBox.New().ShowError(message);
                        return;
                    }
                    
                    if (!string.IsNullOrEmpty(message))
                    {
                        _messageBox.New().ShowInformation(message);
                    }

                    // The new rows go right after the last row that is not empty, which pushes
                    // trailing blank rows down. Example: rows 0 to 4 with row 2 the last filled
                    // give inserts at 3, 4 and 5 for three data rows; with no filled row, index
                    // stays -1 and the first insert lands at 0.
                    int index = -1;
                    for (int i = Rows.Count - 1; i >= 0; i--)
                    {
                        CelFileSelectionRowViewModel row = Rows[i];
                        if (!row.IsEmpty)
                        {
                            index = i;
                            break;
                        }
                    }

                    AggregatedAction action = new AggregatedAction();
                    // Blank values are skipped. A result value keeps only its file name, and CEL
                    // values get the column's extension appended, as in OnInputTableUpdated.
                    foreach (InputRow inputRow in data)
                    {
                        CelFileSelectionRowViewModel row = GetNewRow();

                        foreach (ColumnViewModel column in Columns)
                        {
                            var value = inputRow[column.Column];

                            if (!string.IsNullOrWhiteSpace(value))
                            {
                                if (column.ColumnType == ColumnViewModelType.ResultColumn)
                                {
                                    row.ResultFileName.SetFileName(Path.GetFileName(value));    
                                }
                                else if (column.ColumnType == ColumnViewModelType.InputColumn)
                                {
                                    // There is no way to know if this entry belongs to a channel-a or channel-c so we simply
                                    // assume the value is tied to the channel of the current column, thus appending the extension.
                                    row[column.CelFileIndex] = new CelFileViewModel(value + column.Extension, AttributeColumns);
                                }
                            }
                        }

                        action.Add(new InsertRowAction(++index, row));
                    }

                    if (action.Count > 0)
                    {
                        ExecuteAction(action);
                    }
                }
                catch (Exception ex)
                {
                    // Any failure while reading or building rows is logged as an error and
                    // reported to the user instead of propagating.
                    _logger.Write(ex, Severity.Error);
                    var msg = _messageBox.New();
                    msg.ShowError(string.Format("An error occured while reading batch file: {0}", ex.Message));
                }
            }
        }

        /// <summary>
        /// Updates the batch table.
        /// </summary>
        /// <param name="sourceTable">The source collection table.</param>
        public void UpdateTable(InputTable sourceTable)
        {
            try
            {
                // Appends another table's rows after the last filled row, with the same placement
                // as SelectDelimitedFile but without a dialog or file reader.
                CelFileAttributeHelper.Instance.ClearCache();

                IEnumerable<InputRow> data = sourceTable.Rows;

                int index = -1;
                for (int i = Rows.Count - 1; i >= 0; i--)
                {
                    CelFileSelectionRowViewModel row = Rows[i];
                    if (!row.IsEmpty)
                    {
                        index = i;
                        break;
                    }
                }

                AggregatedAction action = new AggregatedAction();
                foreach (InputRow inputRow in data)
                {
                    CelFileSelectionRowViewModel row = GetNewRow();

                    foreach (ColumnViewModel column in Columns)
                    {
                        var value = inputRow[column.Column];

                        if (!string.IsNullOrWhiteSpace(value))
                        {
                            if (column.ColumnType == ColumnViewModelType.ResultColumn)
                            {
                                // A result value ending in a dot and the current suffix has both
                                // removed before it is set; suffix "abc" with value "S1.abc" gives
                                // "S1". Unlike the delimited file path, the value is not reduced
                                // to its file name.
                                if (!string.IsNullOrWhiteSpace(_suffixProperty.Value) && value.EndsWith("." + _suffixProperty.Value))
                                {
                                    // The dot and suffix that FinalFileName appended are removed again.
                                    value = value.Substring(0, value.Length - _suffixProperty.Value.Length - 1);
                                }
                                row.ResultFileName.SetFileName(value);
                            }
                            else if (column.ColumnType == ColumnViewModelType.InputColumn)
                            {
                                // There is no way to know if this entry belongs to a channel-a or channel-c so we simply
                                // assume the value is tied to the channel of the current column, thus appending the extension.
                                row[column.CelFileIndex] = new CelFileViewModel(value + column.Extension, AttributeColumns);
                            }
                        }
                    }

                    action.Add(new InsertRowAction(++index, row));
                }

                if (action.Count > 0)
                {
                    ExecuteAction(action);
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and their message shown; they do not propagate to the caller.
                _logger.Write(ex, Severity.Error);
                var msg = _messageBox.New();
                msg.ShowError(ex.Message);
            }
        }
        
        /// <summary>
        /// Occurs when [request delete].
        /// </summary>
        /// <param name="row">The row.</param>
        private void Row_OnRequestDelete(CelFileSelectionRowViewModel row)
        {
            // Rows no longer in the collection are ignored. After the delete, attribute columns
            // are cleared if no CEL file remains, and that clearing is not part of the recorded
            // action.
            if (row != null)
            {
                int index = Rows.IndexOf(row);
                if (index >= 0)
                {
                    ExecuteAction(new DeleteRowAction(index));
                }
            }

            CheckClearAttributes();
        }

        /// <summary>
        /// Fired when row result filename changes.
        /// </summary>
        /// <param name="row">Row containing new result file name.</param>
        /// <param name="newResultFileName">New result file name.</param>
        private void Row_RequestResultFileNameChange(CelFileSelectionRowViewModel row, string newResultFileName)
        {
            // A rename request is recorded as an undoable action at the row's current index,
            // without highlighting.
            if (row != null)
            {
                int index = Rows.IndexOf(row);
                if (index >= 0)
                {
                    ExecuteAction(new SetResultFileNameAction(index, newResultFileName, false));
                }
            }
        }
        
        /// <summary>
        /// Creates a new row.
        /// </summary>
        /// <returns>The new row.</returns>
        internal CelFileSelectionRowViewModel GetNewRow()
        {
            // Every row gets one cell slot per mandatory CEL column and shares this table's suffix
            // property.
            return new CelFileSelectionRowViewModel(CelFileColumnCount, _suffixProperty);
        }

        /// <summary>
        /// Exports the selections.
        /// </summary>
        public void ExportSelections()
        {
            // The save dialog offers tab delimited and all-files filters with a fixed default file
            // name, starting in the first configured sample path.
            IIxmelorSaveFileDialogService saveFileDialog = _saveFileDialog.New();

            saveFileDialog.AddExtension("Tab Delimited File(s)", new string[] { "txt" });
                
            saveFileDialog.DefaultFilter = "Tab Delimited File(s)";
            saveFileDialog.DefaultFileName = "OSC_CEL_batch.txt";
            saveFileDialog.AddExtension("All files (*.*)", new string[] { "." });

            var folders = new List<string>(_systemConfiguration.InputSamplePaths);
            saveFileDialog.SpecialFolders = folders;
            saveFileDialog.ShowTypeColumn = true;
            saveFileDialog.Multiselect = false;
            saveFileDialog.OKButtonText = "Save";
            saveFileDialog.InitialDirectory = _systemConfiguration.InputSamplePaths.FirstOrDefault();
            saveFileDialog.CheckPathExists = true;

            bool? result = saveFileDialog.ShowModalDialog(folders);
            // Export runs only when the dialog returned true.
            if (result == true && result != null)
            {
                try
                {
                    // One value list per column in Columns order, headed by its column name. CEL
                    // values are added by CEL index, so this relies on input columns coming first
                    // in Columns with indexes from 0, with the result list at position
                    // CelFileColumnCount.
                    IList<KeyValuePair<string, IList<string>>> dataSource = new List<KeyValuePair<string, IList<string>>>();

                    foreach (ColumnViewModel column in Columns)
                    {
                        dataSource.Add(new KeyValuePair<string, IList<string>>(column.ColumnName, new List<string>()));
                    }

                    foreach (CelFileSelectionRowViewModel row in Rows)
                    {
                        // Rows with zero Count are skipped. For kept rows an empty cell writes the
                        // shared empty cell's empty FilePath, so all lists stay the same length;
                        // full paths with extensions are written, unlike the input table.
                        if (row.Count > 0)
                        {
                            for (int columnIndex = 0; columnIndex < CelFileColumnCount; columnIndex++)
                            {
                                CelFileViewModel celFileViewModel = row[columnIndex];

                                KeyValuePair<string, IList<string>> kvp = dataSource[columnIndex];

                                kvp.Value.Add(celFileViewModel.FilePath);
                            }

                            if (dataSource.Count > CelFileColumnCount)
                            {
                                // A blank final file name is written as an empty string.
                                dataSource[CelFileColumnCount].Value.Add(string.IsNullOrWhiteSpace(row.ResultFileName.FinalFileName) ? string.Empty : row.ResultFileName.FinalFileName);
                            }
                        }
                    }

                    var writer = new DelimitedFileWriter() { FileFullName = saveFileDialog.FileName };
                    var messageBoxService = _messageBox.New();
                    // Write reports failure through its return value and Message; an exception
                    // anywhere in building or writing is replaced by a generic failure message.
                    if (writer.Write(dataSource))
                    {
                        messageBoxService.ShowSuccess(string.Format("Export selections successfully, the file path is {0} ", saveFileDialog.FileName));
                    }
                    else
                    {
                        messageBoxService.ShowError(writer.Message);
                    }
                }
                catch (Exception)
                {
                    var messageBoxService = _messageBox.New();
                    messageBoxService.ShowError("Export selections failed, please try again.");
                }
            }
        }

        /// <summary>
        /// Inserts the cells above.
        /// </summary>
        /// <param name="cellsToMove">The cells to move.</param>
        /// <param name="target">The target.</param>
        /// <returns>The new cells.</returns>
        public Cell InsertAbove(Cell[] cellsToMove, Cell target)
        {
            // Inserts n blank rows starting at the target row, moves the cells into them, then
            // trims trailing empty rows, all in one undo entry. The returned cell is target
            // itself.
            int cellsToMoveLength = cellsToMove.Length;

            if (cellsToMoveLength <= 0)
            {
                return target;
            }

            AggregatedAction action = new AggregatedAction();

            for (int i = 0; i < cellsToMoveLength; i++)
            {
                action.Add(new InsertRowAction(target.Row + i, GetNewRow()));
            }

            var movedCells = new Cell[cellsToMoveLength];
            for (int i = 0; i < cellsToMoveLength; i++)
            {
                // Source cells on or below the target row shift down by n because of the inserted
                // rows, while cells above keep their rows. Example: target row 2 and sources at
                // rows 1 and 4 with n = 2 give rows 1 and 6.
                movedCells[i] = new Cell(cellsToMove[i].Row < target.Row ? cellsToMove[i].Row : cellsToMove[i].Row + cellsToMoveLength, cellsToMove[i].Col);
            }

            action.Add(new MoveCellsAction(movedCells, target));

            // Walks up from the last row, checking rows as they are before the action runs, and
            // stops at the first non-empty one. Each empty row is deleted at its index plus n, its
            // position after the inserts: 5 rows, n = 2 and rows 4 and 3 empty give deletes at 6
            // and 5.
            for (int i = 1; i <= cellsToMoveLength; i++)
            {
                if (!Rows[Rows.Count - i].IsEmpty)
                {
                    break;
                }

                action.Add(new DeleteRowAction(Rows.Count - i + cellsToMoveLength));
            }

            ExecuteAction(action);

            return target;
        }

        /// <summary>
        /// Inserts the cells below.
        /// </summary>
        /// <param name="cellsToMove">The cells to move.</param>
        /// <param name="target">The target.</param>
        /// <returns>The new cells.</returns>
        public Cell InsertBelow(Cell[] cellsToMove, Cell target)
        {
            if (cellsToMove.Length <= 0)
            {
                return target;
            }

            // When the target is the last row or beyond, a row is appended and the cells go to the
            // row below the target, whose cell is returned. Otherwise this becomes an insert above
            // the next row, which returns that row's cell.
            if (target.Row >= Rows.Count - 1)
            {
                AggregatedAction action = new AggregatedAction();

                action.Add(new InsertRowAction(Rows.Count, GetNewRow()));

                var newCell = new Cell(target.Row + 1, target.Col);
                action.Add(new MoveCellsAction(cellsToMove, newCell));

                ExecuteAction(action);
                return newCell; 
            }
            
            return InsertAbove(cellsToMove, new Cell(target.Row + 1, target.Col));
        }

        /// <summary>
        /// Moves the specified cells.
        /// </summary>
        /// <param name="cellsToMove">The cells to move.</param>
        /// <param name="target">The target.</param>
        /// <returns>The new cells.</returns>
        public Cell Move(Cell[] cellsToMove, Cell target)
        {
            if (cellsToMove.Length <= 0)
            {
                return target;
            }

            AggregatedAction action = new AggregatedAction();

            // A single cell is swapped with the target, so the target's content ends up at the
            // source; several cells are moved as a block.
            if (cellsToMove.Length == 1)
            {
                action.Add(new SwapCellAction(cellsToMove[0], target));
            }
            else
            {
                action.Add(new MoveCellsAction(cellsToMove, target));
            }
            
            // When the first source cell's column differs from the target's, a shift-up step over
            // the source cells joins the same undo entry. Only the first cell's column is
            // compared.
            if (cellsToMove[0].Col != target.Col)
            {
                action.Add(new ShiftCellsUpAction(cellsToMove, true));
            }

            ExecuteAction(action);

            return target;
        }

        /// <summary>
        /// Clears the cells.
        /// </summary>
        /// <param name="cellsToClear">The cells to clear.</param>
        public void ClearCells(IEnumerable<Cell> cellsToClear)
        {
            // Only cells in CEL columns that hold a file are replaced by the shared empty cell;
            // result column cells and cells that are already empty add no step.
            AggregatedAction action = new AggregatedAction();

            foreach (Cell cell in cellsToClear)
            {
                if (cell.Col < CelFileColumnCount && !Rows[cell.Row][cell.Col].IsEmpty)
                {
                    action.Add(new ReplaceCellAction(cell, CelFileViewModel.Empty));
                }
            }

            if (action.Count > 0)
            {
                ExecuteAction(action);
            }

            // Runs even when nothing was cleared, dropping attribute columns once no CEL file
            // remains in the table.
            CheckClearAttributes();
        }

        /// <summary>
        /// Undoes the last action.
        /// </summary>
        public void Undo()
        {
            // Performing the popped inverse returns the action that reapplies the step, and that
            // action goes onto the redo stack. Unlike ExecuteAction, sort markers are not checked
            // here.
            if (CanUndo)
            {
                _redos.Push(_undos.Pop().PerformAction(this));
                UpdateInputTable();
                if (OnRequestClearSelection != null)
                {
                    OnRequestClearSelection();
                }
                OnPropertyChanged("IsExportEnabled", "CanUndo", "CanRedo");
            }
        }

        /// <summary>
        /// Redoes the last action.
        /// </summary>
        public void Redo()
        {
            if (CanRedo)
            {                
                // Performing a redo entry returns its inverse, which goes back onto the undo
                // stack; the redo stack is not cleared here.
                _undos.Push(_redos.Pop().PerformAction(this));
                UpdateInputTable();
                if (OnRequestClearSelection != null)
                {
                    OnRequestClearSelection();
                }
                OnPropertyChanged("IsExportEnabled", "CanUndo", "CanRedo");
            }
        }

        /// <summary>
        /// Executes the specified action.
        /// </summary>
        /// <param name="action">The action to execute.</param>
        private void ExecuteAction(ITableAction action)
        {
            // An aggregate holding one action is unwrapped, so the undo stack keeps the plain
            // action.
            if (action is AggregatedAction && ((AggregatedAction)action).Count == 1)
            {
                action = ((AggregatedAction)action)[0];
            }

            // A fresh edit makes the redo history invalid.
            _redos.Clear();

            // PerformAction applies the change and returns the action that reverses it; that
            // returned action is what undo later runs.
            ITableAction redo = action.PerformAction(this);

            AggregatedAction sortActions = new AggregatedAction();
            // Any sorted column that HasColumnChanged reports as changed has its marker cleared at
            // once. The inverses of these clearings are combined with the edit's inverse, so one
            // undo restores both the cells and the markers.
            foreach (ColumnViewModel cvm in InputColumns.Where(c => c.SortDirection != null))
            {
                if (cvm.HasColumnChanged(Rows.Select(row => row[cvm.CelFileIndex])))
                {
                    sortActions.Add(new SetSortDirectionAction(cvm, null).PerformAction(this));
                }
            }

            if (sortActions.Count > 0)
            {
                sortActions.Add(redo);
                _undos.Push(sortActions);
            }
            else
            {
                _undos.Push(redo);
            }

            // After every edit the input table is rewritten, the view is asked to clear its
            // selection, and export and undo/redo availability are raised for bindings.
            UpdateInputTable();

            if (OnRequestClearSelection != null)
            {
                OnRequestClearSelection();
            }

            OnPropertyChanged("IsExportEnabled", "CanUndo", "CanRedo");
        }

        /// <summary>
        /// Clears the attribute list, if no cel file has been selected yet.
        /// </summary>
        private void CheckClearAttributes()
        {
            // Clears attribute columns only when no input cell in any row holds a CEL file, then
            // notifies Attributes so the chooser shrinks back to the empty entry.
            if (CheckNoneCelFileInTable() && AttributeColumns != null)
            {
                AttributeColumns.Clear();
                OnPropertyChanged("Attributes");
            }
        }

        /// <summary>
        /// Returns a boolean indicating whether any cel file is in table.
        /// </summary>
        /// <returns>True if no cel file is found in the table.</returns>
        private bool CheckNoneCelFileInTable()
        {
            // An empty table, or one whose input cells are all the shared empty cell, counts as
            // having no CEL file.
            foreach (CelFileSelectionRowViewModel row in Rows)
            {
                foreach (ColumnViewModel ci in Columns)
                {
                    if (ci.ColumnType.Equals(ColumnViewModelType.InputColumn))
                    {
                        CelFileViewModel cell = row[ci.CelFileIndex];
                        if (!cell.IsEmpty)
                        {
                            return false;
                        }
                    }
                }
            }
                
            return true;
        }
        
        /// <summary>
        /// Updates the related Infrastructure input table.
        /// </summary>
        private void UpdateInputTable()
        {
            // Rebuilds the whole input table from rows with a nonzero Count; rows without files
            // are left out, so the input table can hold fewer rows than the grid.
            List<InputRow> list = new List<InputRow>();

            foreach (CelFileSelectionRowViewModel row in Rows)
            {
                if (row.Count > 0)
                {
                    InputRow newRow = new InputRow();
                    foreach (ColumnViewModel cvm in Columns)
                    {
                        switch (cvm.ColumnType)
                        {
                            case ColumnViewModelType.ResultColumn:
                                // The result column receives the row's final file name.
                                newRow[cvm.Column] = row.ResultFileName.FinalFileName;
                                break;
                            case ColumnViewModelType.InputColumn:
                                CelFileViewModel cell = row[cvm.CelFileIndex];
                                // Empty cells leave the input value unset. CEL paths are stored
                                // without an extension, so C:\data\S1.CEL becomes C:\data\S1,
                                // which is why loading code appends the column's extension again.
                                // The ARR path is stored the same way when the column has an ARR
                                // column and the cell found an ARR file.
                                if (!cell.IsEmpty)
                                {
                                    //Obtain file name without extension
                                    newRow[cvm.Column] = Path.Combine(Path.GetDirectoryName(cell.FilePath), Path.GetFileNameWithoutExtension(cell.FilePath));
                                    if (cvm.ArrColumn != null && !string.IsNullOrEmpty(cell.ArrFilePath))
                                    {
                                        newRow[cvm.ArrColumn] = Path.Combine(Path.GetDirectoryName(cell.ArrFilePath), Path.GetFileNameWithoutExtension(cell.ArrFilePath));
                                    }
                                }
                                break;
                        }
                    }

                    list.Add(newRow);
                }
            }

            // The flag is raised around the assignment so that OnInputTableUpdated skips a rebuild
            // caused by this write.
            _ignoreTableUpdatedEvent = true;
            _inputTable.Rows = list.ToArray();
            _ignoreTableUpdatedEvent = false;

            // The owner's callback runs after every write, including those from undo, redo and
            // suffix changes.
            if (_rowChangedAction != null)
            {
                _rowChangedAction();
            }
        }

        /// <summary>
        /// Performs application-defined tasks associated with releasing, or resetting unmanaged resources.
        /// </summary>
        protected override void OnDispose()
        {
            // Detaches each row's handlers before disposing it, and removes the collection handler
            // before clearing so the clear does not run Rows_CollectionChanged. Afterwards _rows
            // is null, which IsExportEnabled tolerates, and the suffix and input table handlers
            // are removed.
            if (_rows != null)
            {
                foreach (CelFileSelectionRowViewModel row in _rows)
                {
                    row.RequestDelete -= Row_OnRequestDelete;
                    row.RequestResultFileNameChange -= Row_RequestResultFileNameChange;
                    row.Dispose();
                }
                _rows.CollectionChanged -= Rows_CollectionChanged;
                _rows.Clear();
                _rows = null;
            }

            if (_suffixProperty != null)
            {
                _suffixProperty.PropertyChanged -= UpdateInputTable;
                _suffixProperty = null;
            }

            _inputTable.TableUpdated -= OnInputTableUpdated;
            OnRequestClearSelection = null;
        }
        #endregion
    }

    #region CelFileViewModel
    /// <summary>
    /// CEL file view model class.
    /// </summary>
    internal class CelFileViewModel : ViewModelBase
    {
        /// <summary>
        /// Shared sentinel for an empty cell. IsEmpty compares by reference, so only this instance
        /// counts as empty; a view model built with a blank path does not.
        /// </summary>
        public static CelFileViewModel Empty = new CelFileViewModel();

        #region Public properties
        public bool IsEmpty
        {
            get { return this == Empty; }
        }

        public string FilePath { get; private set; }

        /// <summary>
        /// Returns an empty string for a blank path, otherwise the last segment of the path.
        /// </summary>
        public string FileName
        {
            get
            {
                if (string.IsNullOrWhiteSpace(FilePath))
                {
                    return string.Empty;
                }
                return Path.GetFileName(FilePath);
            }
        }

        private string _arrFilePath;
        public string ArrFilePath { get { return _arrFilePath; } }

        private IDictionary<string, string> _attributes = new SafeDictionary<string, string>();

        #endregion

        #region Constructors and overrides
        /// <summary>
        /// Constructor for a 'null' view model.
        /// </summary>
        private CelFileViewModel()
        {
            // Used only for the Empty sentinel, whose FilePath is an empty string and whose
            // attribute dictionary starts empty.
            FilePath = string.Empty;
        }

        /// <summary>
        /// Main (public) constructor for a valid view model.
        /// </summary>
        /// <param name="filePath">The path to the CEL file</param>
        /// <param name="columns">AttributeColumns subject to which the view model will register the attribute names given by the CEL file</param>
        public CelFileViewModel(string filePath, AttributeColumns columns)
        {
            // The path is kept as given. For a non-blank path, the ARR attributes and the ARR path
            // come from the shared helper; each attribute name is registered in the shared
            // attribute columns, and a later attribute with the same name replaces the earlier
            // value.
            FilePath = filePath;

            if (!string.IsNullOrWhiteSpace(filePath))
            {
                foreach (var attribute in CelFileAttributeHelper.Instance.GetArrAttributesFromCelFile(filePath, out _arrFilePath))
                {
                    columns.RegisterColumnIfNotAdded(attribute.AttributeName);
                    _attributes[attribute.AttributeName] = attribute.AttributeValue;
                }
            }
        }

        public override string ToString()
        {
            // Gives the type name followed by the file name, which is empty for the sentinel.
            return typeof(CelFileViewModel).Name + ": " + FileName;
        }
        #endregion

        #region Registered attributes
        public IDictionary<string, string> Attributes
        {
            get
            {
                return _attributes;
            }
        }
        #endregion
    }
    #endregion

    #region AlphaNumericComparer
    /// <summary>
    /// A comparer class that support strings with some characters and numbers.
    /// </summary>
    internal class AlphaNumericComparer : IComparer<string>
    {
        private readonly int _null1;
        private readonly int _null2;

        /// <summary>
        /// The flag sets the result for a null or empty side: with true, an empty first string
        /// returns 1 and an empty second returns -1, and false reverses the signs. Two empty
        /// strings are equal.
        /// </summary>
        public AlphaNumericComparer(bool nullOrEmptyValueOnTop)
        {
            if (nullOrEmptyValueOnTop)
            {
                _null1 = 1;
                _null2 = -1;
            }
            else
            {
                _null1 = -1;
                _null2 = 1;
            }
        }

        public int Compare(string s1, string s2)
        {
            // NULLs are equal
            if (string.IsNullOrEmpty(s1))
            {
                if (string.IsNullOrEmpty(s2))
                {
                    return 0;
                }
                return _null1;
            }
            if (string.IsNullOrEmpty(s2))
            {
                return _null2;
            }

            // Compares chunk by chunk, where a chunk is a maximal run of digits or of non-digits
            // taken from each string at its own marker.
            var len1 = s1.Length;
            var len2 = s2.Length;
            var marker1 = 0;
            var marker2 = 0;

            // Walk through two the strings with two markers.
            while (marker1 < len1 && marker2 < len2)
            {
                var ch1 = s1[marker1];
                var ch2 = s2[marker2];

                // Some buffers we can build up characters in for each chunk.
                var space1 = new char[len1];
                var loc1 = 0;
                var space2 = new char[len2];
                var loc2 = 0;

                // Walk through all following characters that are digits or
                // characters in BOTH strings starting at the appropriate marker.
                // Collect char arrays.
                do
                {
                    // A run ends at the end of the string or at the first character whose digit
                    // status differs from the run's first character.
                    space1[loc1++] = ch1;
                    marker1++;

                    if (marker1 >= len1)
                    {
                        break;
                    }
                    ch1 = s1[marker1];
                } while (char.IsDigit(ch1) == char.IsDigit(space1[0]));

                do
                {
                    space2[loc2++] = ch2;
                    marker2++;

                    if (marker2 >= len2)
                    {
                        break;
                    }
                    ch2 = s2[marker2];
                } while (char.IsDigit(ch2) == char.IsDigit(space2[0]));

                // If we have collected numbers, compare them numerically.
                // Otherwise, if we have strings, compare them alphabetically.
                var str1 = new string(space1, 0, loc1);
                var str2 = new string(space2, 0, loc2);

                int result;
                // Two digit chunks of at most 18 characters always fit in a long and are compared
                // as numbers, so "a9b" comes before "a10b". Longer chunks, or a digit chunk
                // against a non-digit chunk, use culture-sensitive string comparison.
                if (str1.Length <= 18 && str2.Length <= 18 && 
                    char.IsDigit(space1[0]) && char.IsDigit(space2[0]))
                {
                    var thisNumericChunk = long.Parse(str1);
                    var thatNumericChunk = long.Parse(str2);
                    result = thisNumericChunk.CompareTo(thatNumericChunk);
                }
                else
                {
                    result = str1.CompareTo(str2);
                }

                if (result != 0)
                {
                    return result;
                }
            }
            // When every compared chunk is equal, the shorter string comes first: "x01" and "x1"
            // match numerically, and 3 - 2 gives 1.
            return len1 - len2;
        }
    }
    #endregion

    #region CelFileAttributeHelper
    /// <summary>
    /// Utility class to read CEL file attributes.
    /// </summary>
    /// <para>
    //  The class performs a caching of the attributes of a CEL file. The cache is emptied as soon as
    /// the CelFileAttributeHelper detects that the requested CEL file is not located in the directory
    /// from which the immediately previous CEL file was requested.
    /// </para>
    /// <para>
    /// To avoid any caching at all, clients can call the ClearCache function to force a clean start of an attribute query.
    /// </para>
    internal class CelFileAttributeHelper
    {
        #region Private members
        /// <summary>
        /// Maps each array id to its ARR file path and attributes. _cachedFilePaths holds the
        /// lower-cased paths of ARR files already parsed, and _cachedDirectoryPath is the CEL
        /// folder the cache belongs to.
        /// </summary>
        private IDictionary<string, Tuple<string, IEnumerable<ArrAttribute>>> _cache;
        private string _cachedDirectoryPath;
        private HashSet<string> _cachedFilePaths;

        private CelFileAttributeHelper()
        {
            _cache = new Dictionary<string, Tuple<string, IEnumerable<ArrAttribute>>>();
            _cachedFilePaths = new HashSet<string>();
        }

        /// <summary>
        /// Empties all three fields, so the next lookup reads ARR files from disk again and adopts
        /// the next CEL folder.
        /// </summary>
        public void ClearCache()
        {
            _cache.Clear();
            _cachedFilePaths.Clear();
            _cachedDirectoryPath = null;
        }
        #endregion

        #region Singleton instance
        private static CelFileAttributeHelper _instance;

        public static CelFileAttributeHelper Instance
        {
            get
            {
                // Created lazily on first access and shared by every caller in the process.
                if (_instance == null)
                {
                    _instance = new CelFileAttributeHelper();
                }
                return _instance;
            }
        }
        #endregion

        /// <summary>
        /// Returns a set of name-value tuples representing the attributes in the 
        /// corresponding .ARR file.
        /// </summary>
        /// <param name="celFilePath">The path to a CEL file</param>
        /// <param name="arrFilePath">[output] Will contain the file path of the ARR file if found</param>
        /// <returns>A set of name-value tuples representing the attributes in the corresponding .ARR file.</returns>
        public IEnumerable<ArrAttribute> GetArrAttributesFromCelFile(string celFilePath, out string arrFilePath)
        {
            // If the CEL file is missing, the result is empty. Otherwise its array id is read and
            // looked up in order: the cache for the current folder, then an ARR file with the CEL
            // file's own name, then every not yet parsed ARR file in that folder. Any exception
            // leads to the empty result with a null ARR path.
            try
            {
                if (!File.Exists(celFilePath))
                {
                    arrFilePath = null;
                    return Enumerable.Empty<ArrAttribute>();
                }

                // get array id from CEL file
                Data.Calvin.CalvinData calvinData;
                // Opened for reading with read sharing; the stream is closed once the CEL data has
                // been read.
                using (var celStream = new FileStream(celFilePath, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    Data.Calvin.CalvinProcessor.OpenCalvinData(celStream, out calvinData);
                }
                // The array id is taken from a named parameter of a named header level and serves
                // as the cache key.
                Data.Calvin.DataHeader dataHeader = calvinData.DataHeaderLevels["zensaro-calvin-array"];
                string arrayKey = dataHeader.Parameters["zensaro-array-id"].ValueString;

                // found a cached array key match
                var celDirectoryPath = Path.GetDirectoryName(celFilePath);

                // The cached directory path invalidation algorithm is quite crude but normally works well
                // in the context of this app, since the file paths of consecutive CEL files are likely to
                // be very close (identical except for the file name).
                if (_cachedDirectoryPath == null ||
                    !celDirectoryPath.Equals(_cachedDirectoryPath, StringComparison.OrdinalIgnoreCase))
                {
                    // Moving to another folder, compared ignoring case, drops the cache;
                    // consecutive CEL files from one folder reuse it.
                    ClearCache();
                    _cachedDirectoryPath = celDirectoryPath;
                }

                Tuple<string, IEnumerable<ArrAttribute>> tuple = null;
                // A hit returns an array copy of the cached attributes together with the stored
                // ARR path.
                if (_cache.TryGetValue(arrayKey, out tuple))
                {
                    arrFilePath = tuple.Item1;
                    return tuple.Item2.ToArray();
                }

                // first try to find the ARR file by name
                var ARRFile = Path.Combine(celDirectoryPath, Path.GetFileNameWithoutExtension(celFilePath) + ".ARR");
                // The same-name ARR file is used only when it lists this CEL file's array id; then
                // every id in it is cached, pointing to that file.
                if (File.Exists(ARRFile))
                {
                    IEnumerable<string> guids;
                    var arrAttributes = GetArrAttributesFromArrFile(ARRFile, out guids);
                    if (guids != null && guids.Contains(arrayKey))
                    {
                        var pathKey = ARRFile.ToLower();
                        if (!_cachedFilePaths.Contains(pathKey))
                        {
                            _cachedFilePaths.Add(pathKey);
                        }
                        foreach (var guid in guids)
                        {
                            _cache[guid] = new Tuple<string, IEnumerable<ArrAttribute>>(ARRFile, arrAttributes);
                        }
                        arrFilePath = ARRFile;
                        return arrAttributes;
                    }
                }

                // find ARR file in the same CEL file directory
                foreach (var file in Directory.EnumerateFiles(celDirectoryPath, "*.ARR", SearchOption.TopDirectoryOnly))
                {
                    // Each ARR file in the folder, not in subfolders, is parsed at most once per
                    // cache lifetime, and all its ids are cached even when the wanted id is
                    // absent, so later CEL files from the same folder can hit the cache. A file
                    // whose parse yields null ids is not marked and is tried again next time.
                    var pathKey = file.ToLower();
                    if (!_cachedFilePaths.Contains(pathKey))
                    {
                        IEnumerable<string> guids;
                        var attributes = GetArrAttributesFromArrFile(file, out guids);
                        if (guids != null)
                        {
                            foreach (var guid in guids)
                            {
                                _cache[guid] = new Tuple<string, IEnumerable<ArrAttribute>>(file, attributes);
                            }
                            _cachedFilePaths.Add(pathKey);
                            if (guids.Contains(arrayKey))
                            {
                                arrFilePath = file;
                                return attributes.ToArray();
                            }
                        }
                    }
                }
            }
            catch
            {
                // ignored
            }

            // cannot find ARR file
            arrFilePath = null;
            // Reached when no ARR file lists the array id, or after an exception.
            return Enumerable.Empty<ArrAttribute>();
        }

        /// <summary>
        /// Parses an .ARR file and returns its attributes as tuples of attribute name and value.
        /// In the event of a parser or I/O failure, returns an empty set.
        /// </summary>
        /// <param name="arrFilePath">A path to an existing .ARR file</param>
        /// <param name="guids">[output] list of GUIDs present in the ARR file</param>
        /// <returns>An array of attribute name-values tuples.</returns>
        public static IEnumerable<ArrAttribute> GetArrAttributesFromArrFile(string arrFilePath, out IEnumerable<string> guids)
        {
            try
            {
                // Collects the GUID of every physical array; a user attribute with one value keeps
                // it, several values are joined with a comma and space ("x" and "y" give "x, y"),
                // and attributes without values are skipped.
                var arraySet = new Calvin.ArraySetIO.ArraySetData();
                Calvin.ArraySetIO.ArraySetParser.Parse(arrFilePath, arraySet);
                var arrayGuids = new List<string>(arraySet.PhysicalArrayCount);
                foreach (var arr in arraySet.PhysArrayIterator)
                {
                    arrayGuids.Add(arr.GUID);
                }
                var attributes = new List<ArrAttribute>(arraySet.UserAttrCount);
                foreach (var attr in arraySet.UserAttrIterator)
                {
                    if (attr.UserAttrValueCount == 1)
                    {
                        attributes.Add(new ArrAttribute(attr.Name, attr.UserAttrValueIterator.FirstOrDefault()));
                    }
                    else if (attr.UserAttrValueCount > 1)
                    {
                        attributes.Add(new ArrAttribute(attr.Name, string.Join(", ", attr.UserAttrValueIterator)));
                    }
                }
                guids = arrayGuids;
                return attributes;
            }
            catch (Exception)
            {
                // On any failure guids is null, which callers treat as no match.
                guids = null;
                return Enumerable.Empty<ArrAttribute>();
            }
        }
    }

    /// <summary>
    /// Class to represent an ARR attribute name-value pair.
    /// </summary>
    internal class ArrAttribute 
    {
        public readonly string AttributeName;
        public readonly string AttributeValue;
        
        public ArrAttribute(string attributeName, string attributeValue)
        {
            // Both fields are read-only, so a pair cannot change after construction; this lets the
            // helper share cached lists between cells.
            AttributeName = attributeName;
            AttributeValue = attributeValue;
        }
    }
    #endregion
}
