/*
 * Code-behind for a WPF DataGrid where the user selects cells within a column and drags them onto
 * another cell to move them there or insert them above or below it. Delete, Ctrl+Z and Ctrl+Y are
 * passed to the view model as clear, undo and redo. The mouse-down handler builds the selection
 * under Ctrl and Shift rules and records where the press began. Once the pointer passes the system
 * drag distance, the mouse-move handler copies the selected input-column cells into
 * _selectedCellInfos and starts a blocking DoDragDrop; the drag-over and drop handlers read that
 * array while the drag runs. The drop converts cells into row and column indices and lets the view
 * model do the change, then reselects cells at the position it returns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace Zensaro.AnalysisApplication.OncoScanAnalysis.CelFileSelection
{
    /// <summary>
    /// The CelFileSelectionTableView code-behind.
    /// </summary>
    public partial class CelFileSelectionTableView
    {
        #region Fields & Properties

        /// <summary>
        /// The part of a target cell the pointer is over during a drag, as worked out by
        /// GetLocation. Top inserts above the cell, Middle moves onto it and Bottom inserts below
        /// it.
        /// </summary>
        private enum CellLocation
        {
            Top,
            Middle,
            Bottom
        }

        /// <summary>
        /// Delays removal of the drag adorner. Setting DragDropAdorner to null only starts this
        /// timer, and the tick does the actual removal.
        /// </summary>
        private DispatcherTimer _dragDropAdornerTimer;
        private Adorner _dragDropAdorner;

        /// <summary>
        /// Pointer position at mouse-down, relative to the window, because both calls pass null to
        /// GetPosition. Cell_MouseMove measures drag distance from this point.
        /// </summary>
        private Point _dragStartPoint;

        /// <summary>
        /// Set when a plain click lands on a cell that is already selected. On mouse-up the
        /// selection then collapses to that cell. Cell_MouseMove clears the flag so that dragging a
        /// multi-selection keeps it.
        /// </summary>
        private bool _handleMouseUp;
        /// <summary>
        /// Anchor cell for Shift+click ranges. It is set by plain clicks and Ctrl+clicks, and by a
        /// Shift+click in a different column.
        /// </summary>
        private DataGridCell _lastSelectedCell;

        /// <summary>
        /// True between the DataGrid's begin-edit and edit-ending events, so that keys typed into
        /// an editor are not taken as table commands.
        /// </summary>
        private bool _editing;

        /// <summary>
        /// Selected input-column cells captured when a drag starts, ordered by column and then by
        /// row. The drag-over and drop handlers read it while DoDragDrop blocks.
        /// </summary>
        private DataGridCellInfo[] _selectedCellInfos = new DataGridCellInfo[0];

        /// <summary>
        /// ScrollViewer found inside the DataGrid on load. Adorners use it for placement and it
        /// drives auto-scrolling. It is null until the control is loaded and again after it
        /// unloads.
        /// </summary>
        private ScrollViewer _dataGridScrollViewer;

        /// <summary>
        /// Assigning a value stops the timer, adds the new adorner to the grid's adorner layer, and
        /// then removes the old one. Assigning null leaves the current adorner visible until the
        /// timer fires.
        /// </summary>
        private Adorner DragDropAdorner
        {
            get
            {
                return _dragDropAdorner;
            }
            set
            {
                if (value == null)
                {
                    // Delay removing the adorner to avoid flickering. If we
                    // did remove it right away, in case the adorner was removed but then added again in
                    // a MouseMove event (which happens often), the flickering would be very noticeable.
                    // But with a timer, the adorner will be removed only if there are no actions happening
                    // for the length of the time interval.

                    if (!_dragDropAdornerTimer.IsEnabled)
                    {
                        // Starting only when the timer is not running means repeated clears do not
                        // push the removal back. It happens 250 ms after the first clear.
                        _dragDropAdornerTimer.Start();
                    }
                }
                else
                {
                    // A new adorner cancels any pending removal, so the removal cannot take away
                    // the adorner being set here.
                    _dragDropAdornerTimer.Stop();
                    
                    // Set the new drag drop adorner.
                    var layer = AdornerLayer.GetAdornerLayer(_dataGrid);
                    var oldAdorner = _dragDropAdorner;
                    _dragDropAdorner = value;
                    if (_dragDropAdorner != null)
                    {
                        // The new adorner is added before the old one is removed, so the layer
                        // never shows a frame with no adorner between them.
                        layer.Add(_dragDropAdorner);
                    }
                    if (oldAdorner != null)
                    {
                        layer.Remove(oldAdorner);
                    }
                }
            }
        }
        
        #endregion Fields & Properties

        #region Construction

        /// <summary>
        /// Initializes a new instance of the <see cref="CelFileSelectionTableView"/> class.
        /// </summary>
        public CelFileSelectionTableView()
        {
            InitializeComponent();

            // It will take 1 / 4 second before the drag drop adorner is really removed (if not updated before that).
            _dragDropAdornerTimer = new DispatcherTimer(TimeSpan.FromMilliseconds(250), DispatcherPriority.Render, OnDragDropAdornerTimerTick, Dispatcher);
        }

        #endregion Construction

        #region DragDrop

        /// <summary>
        /// Runs once per timer start because it stops the timer first. It detaches the current
        /// adorner and clears the backing field directly, so the setter's timer logic is bypassed.
        /// </summary>
        private void OnDragDropAdornerTimerTick(object sender, EventArgs e)
        {
            // Remove the drag drop adorner after quarter of a second of inactivity on the DataGrid.
            _dragDropAdornerTimer.Stop();
            if (_dragDropAdorner != null)
            {
                var layer = AdornerLayer.GetAdornerLayer(_dataGrid);
                if (layer != null)
                {
                    layer.Remove(_dragDropAdorner);
                }
                _dragDropAdorner = null;
            }
        }

        /// <summary>
        /// Starts a drag only when the left button is held without Ctrl or Shift. The pointer must
        /// also have moved more than the system minimum in X or in Y. For example, with a 4-pixel
        /// minimum, a 3-pixel move in both axes returns early, while a 5-pixel move in X starts the
        /// drag.
        /// </summary>
        private void Cell_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton != MouseButtonState.Pressed ||
                _dataGrid == null ||
                (Keyboard.Modifiers & ModifierKeys.Control) != 0 ||
                (Keyboard.Modifiers & ModifierKeys.Shift) != 0)
            {
                return;
            }

            // Check that the mouse has been pressed for a while before starting a drag&drop operation.
            var currentPosition = e.GetPosition(null);
            var dragMovement = _dragStartPoint - currentPosition;
            if (Math.Abs(dragMovement.X) <= SystemParameters.MinimumHorizontalDragDistance &&
                Math.Abs(dragMovement.Y) <= SystemParameters.MinimumVerticalDragDistance)
            {
                return;
            }

            var tableVm = DataContext as CelFileSelectionTableViewModel;
            var draggedCell = sender as DataGridCell;
            // The drag must start on a cell that is already selected and whose row data is a
            // CelFileSelectionRowViewModel. Pressing an unselected cell selects it at mouse-down,
            // so a click followed by a move can drag it.
            if (tableVm == null ||
                draggedCell == null ||
                !draggedCell.IsSelected ||
                draggedCell.DataContext == null ||
                !(draggedCell.DataContext is CelFileSelectionRowViewModel))
            {
                return;
            }

            // Only cells whose column header is an input column are dragged. Because OrderBy is
            // stable, the second sort by column keeps the row order within each column. Cells at
            // (row 3, col 2), (row 1, col 2) and (row 2, col 1) therefore end up as (2,1), (1,2),
            // (3,2).
            _selectedCellInfos = 
                _dataGrid.SelectedCells.Where(c => ((ColumnViewModel)c.Column.Header).ColumnType == ColumnViewModelType.InputColumn)
                .OrderBy(c => _dataGrid.Items.IndexOf(c.Item)).ToArray()
                .OrderBy(c => _dataGrid.Columns.IndexOf(c.Column)).ToArray();

            if (_selectedCellInfos.Length > 0)
            {
                // A drag is starting, so the pending mouse-up collapse must not undo the
                // multi-selection afterwards.
                _handleMouseUp = false;

                // Initiate a Drag&Drop operation.
                DragDrop.DoDragDrop(draggedCell, new DataObject(typeof(DataGridCell), draggedCell), DragDropEffects.Move);
            }

            // Once the drag has ended, any adorner is scheduled for removal and the captured cells
            // are released.
            DragDropAdorner = null;
            _selectedCellInfos = null;
        }

        /// <summary>
        /// Handles the press itself so that the DataGrid's built-in selection does not run, and
        /// applies the view's own rules. Ctrl toggles the clicked cell but keeps only the selected
        /// cells in its column. Shift selects a row range in the anchor's column. A plain click on
        /// an unselected cell selects only that cell.
        /// </summary>
        private void Cell_MouseButtonDown(object sender, MouseButtonEventArgs e)
        {
            _handleMouseUp = false;

            // If the cell is not found, simply do not handle the event.
            var cell = sender as DataGridCell;

            if (_dataGrid == null || cell == null)
            {
                return;
            }

            cell.Focus();

            _dragStartPoint = e.GetPosition(null);

            if ((Keyboard.Modifiers & ModifierKeys.Control) != 0)
            {
                // Control+click: Allow multi-selection for cells.
                _lastSelectedCell = cell;
                // Cells in other columns are dropped from the selection, so a Ctrl selection
                // always stays inside one column.
                var selectedColumns = _dataGrid.SelectedCells.Where(c => c.Column == cell.Column).ToArray();
                _dataGrid.SelectedCells.Clear();
                foreach (var selectedColumn in selectedColumns)
                {
                    _dataGrid.SelectedCells.Add(selectedColumn);
                }
                cell.IsSelected = !cell.IsSelected;
            }
            else if ((Keyboard.Modifiers & ModifierKeys.Shift) != 0)
            {
                // Shift+click: Allow range selection for cells.
                _dataGrid.SelectedCells.Clear();

                // When there is no anchor, the row becomes -1 and is then clamped to 0, so the
                // range starts at the first row.
                var lastRow = _lastSelectedCell != null && _lastSelectedCell.DataContext != null ?
                    _dataGrid.Items.IndexOf(_lastSelectedCell.DataContext) :
                    -1;

                var lastColumn = _lastSelectedCell != null && _lastSelectedCell.Column != null ?
                    _dataGrid.Columns.IndexOf(_lastSelectedCell.Column) :
                    -1;

                lastRow = Math.Max(0, lastRow);

                if (lastColumn < 0)
                {
                    //If there is no target column, use the current.
                    //This may be the case when the DataGrid is initialized for the first time and no cell is clicked yet.
                    lastColumn = _dataGrid.Columns.IndexOf(cell.Column);
                }

                var currentRow = _dataGrid.Items.IndexOf(cell.DataContext);
                var currentColumn = _dataGrid.Columns.IndexOf(cell.Column);

                // If not the same column, there must have been a column re-ordering.
                // This will reset the the anchor cell to the new column.
                if (currentColumn != lastColumn)
                {
                    _lastSelectedCell = cell;
                    cell.IsSelected = true;
                }
                else
                {
                    // Rows between the anchor and the click are selected in either direction. An
                    // anchor at row 5 and a click at row 2 select rows 2 through 5. Rows whose
                    // containers are not generated are skipped because TryToFindGridCell returns
                    // null for them.
                    var startRow = Math.Min(currentRow, lastRow);
                    var endRow = Math.Max(currentRow, lastRow);

                    for (var i = startRow; i <= endRow; ++i)
                    {
                        var rangeCell = TryToFindGridCell(_dataGrid, i, currentColumn);
                        if (rangeCell != null)
                        {
                            rangeCell.IsSelected = true;
                        }
                    }
                }
            }
            else
            {
                _lastSelectedCell = cell;
                if (!cell.IsSelected)
                {
                    _dataGrid.SelectedCells.Clear();
                    cell.IsSelected = true;
                }
                else
                {
                    // Reselecting is deferred to mouse-up. A press on an existing selection can
                    // then begin a drag of the whole selection, while a plain click still narrows
                    // it to the one cell.
                    _handleMouseUp = true;
                }
            }

            e.Handled = true;
        }

        /// <summary>
        /// Collapses the selection only when the release happens on the same cell that set
        /// _handleMouseUp.
        /// </summary>
        private void Cell_MouseButtonUp(object sender, MouseButtonEventArgs e)
        {
            var cell = sender as DataGridCell;
            if (_handleMouseUp &&
                _dataGrid != null &&
                cell != null &&
                _lastSelectedCell == cell)
            {
                _dataGrid.SelectedCells.Clear();
                cell.IsSelected = true;
                e.Handled = true;
            }
        }

        private void Cell_DragEnter(object sender, DragEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// Fires repeatedly while the pointer moves over a cell. Each call auto-scrolls, then
        /// replaces the adorner only if the band changed, which avoids rebuilding it on every
        /// event.
        /// </summary>
        private void Cell_DragOver(object sender, DragEventArgs e)
        {
            e.Handled = true;
            AutoScrollWhileDragging(sender, e);

            var targetCell = sender as DataGridCell;
            var draggedCell = e.Data.GetData(typeof(DataGridCell)) as DataGridCell;

            // Hovering over the dragged cell itself, or over data that is not a cell, shows no
            // adorner and refuses the drop.
            if (targetCell == null || draggedCell == null || (targetCell == draggedCell))
            {
                DragDropAdorner = null;
                e.Effects = DragDropEffects.None;
                return;
            }

            var loc = GetLocation(targetCell, e);
            switch (loc)
            {
                case CellLocation.Top:
                    if (DragDropAdorner == null || !(DragDropAdorner is DragDropInsertAboveAdorner))
                    {
                        DragDropAdorner = new DragDropInsertAboveAdorner(targetCell, _dataGridScrollViewer);
                    }
                    break;
                case CellLocation.Middle:
                    if (DragDropAdorner == null || !(DragDropAdorner is MultiSelectionDragDropAdorner))
                    {
                        // The move adorner is given the number of cells being dragged.
                        DragDropAdorner = new MultiSelectionDragDropAdorner(targetCell, _dataGridScrollViewer, _selectedCellInfos.Length);
                    }
                    break;
                case CellLocation.Bottom:
                    if (DragDropAdorner == null || !(DragDropAdorner is DragDropInsertBelowAdorner))
                    {
                        DragDropAdorner = new DragDropInsertBelowAdorner(targetCell, _dataGridScrollViewer);
                    }
                    break;
            }

            e.Effects = DragDropEffects.Move;
        }

        /// <summary>
        /// Each drag-over event scrolls by one or two lines when the pointer is within two row
        /// heights of the header or of the bottom edge. With RowHeight 20, ColumnHeaderHeight 30
        /// and ActualHeight 400, Y below 50 scrolls up two lines and Y below 70 scrolls up one. Y
        /// above 350 scrolls down two lines and Y above 330 scrolls down one.
        /// </summary>
        private void AutoScrollWhileDragging(object sender, DragEventArgs e)
        {
            var element = sender as IInputElement;
            if (_dataGridScrollViewer == null || element == null)
            {
                return;
            }

            //  Auto-scroll when moving close to view boundaries.
            var mousePosition = e.GetPosition(_dataGridScrollViewer);
            var autoScrollThreshold = _dataGrid.RowHeight * 2;
            if (mousePosition.Y < _dataGrid.ColumnHeaderHeight + (autoScrollThreshold / 2))
            {
                _dataGridScrollViewer.LineUp();
                _dataGridScrollViewer.LineUp();
            }
            else if (mousePosition.Y < _dataGrid.ColumnHeaderHeight + autoScrollThreshold)
            {
                _dataGridScrollViewer.LineUp();
            }
            else if (mousePosition.Y > (_dataGrid.ActualHeight - _dataGrid.ColumnHeaderHeight - (autoScrollThreshold / 2)))
            {
                _dataGridScrollViewer.LineDown();
                _dataGridScrollViewer.LineDown();
            }
            else if (mousePosition.Y > (_dataGrid.ActualHeight - _dataGrid.ColumnHeaderHeight - autoScrollThreshold))
            {
                _dataGridScrollViewer.LineDown();
            }
        }

        /// <summary>
        /// Leaving a cell only schedules the adorner's removal. When the pointer enters a
        /// neighbouring cell, its drag-over sets a new adorner and cancels the timer.
        /// </summary>
        private void Cell_DragLeave(object sender, DragEventArgs e)
        {
            DragDropAdorner = null;
            e.Handled = true;
        }

        /// <summary>
        /// Recomputes the band from the drop position. The drop position therefore decides between
        /// insert-above, move and insert-below, even if the adorner showed something else.
        /// </summary>
        private void Cell_Drop(object sender, DragEventArgs e)
        {
            var tableVm = DataContext as CelFileSelectionTableViewModel;
            var targetCell = sender as DataGridCell;
            var draggedCell = e.Data.GetData(typeof(DataGridCell)) as DataGridCell;
            if (targetCell != null && draggedCell != null && tableVm != null)
            {
                // The view model works on row and column indices rather than on grid cells, so the
                // target and each source are converted with IndexOf.
                var target = new Cell(_dataGrid.Items.IndexOf(targetCell.DataContext), _dataGrid.Columns.IndexOf(targetCell.Column));

                var sourceCells = new Cell[_selectedCellInfos.Length];
                for (var i = 0; i < _selectedCellInfos.Length; i++)
                {
                    sourceCells[i] = new Cell(_dataGrid.Items.IndexOf(_selectedCellInfos[i].Item), _dataGrid.Columns.IndexOf(_selectedCellInfos[i].Column));
                }

                var loc = GetLocation(targetCell, e);
                switch (loc)
                {
                    case CellLocation.Top:
                        target = tableVm.InsertAbove(sourceCells, target);
                        break;
                    case CellLocation.Middle:
                        target = tableVm.Move(sourceCells, target);
                        break;
                    case CellLocation.Bottom:
                        target = tableVm.InsertBelow(sourceCells, target);
                        break;
                }

                // The view model returns the cell where the moved block now begins. The same
                // number of cells is selected downward from there in that column.
                UpdateSelection(target, _selectedCellInfos.Length);
            }

            DragDropAdorner = null;
            e.Handled = true;
        }

        /// <summary>
        /// Runs a nested dispatcher frame that ends only when a Background-priority callback runs.
        /// Work queued at higher priority, such as layout and rendering after the view model
        /// changes, is processed first. Later lookups can then find the regenerated row containers.
        /// </summary>
        private void AllowUIToUpdate()
        {
            // Since we are currently blocking the dispatcher queue, use a custom frame
            // and post a callback that'll cause the frame to stop.
            var frame = new DispatcherFrame();
            Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, (DispatcherOperationCallback)(parameter =>
            {
                // Sleep to make sure the priority we are blocking on actually runs.
                System.Threading.Thread.Sleep(20);

                // Causing our frame to stop, which'll unblock the Dispatcher and finish before.
                frame.Continue = false;
                return null;
            }), null);
            Dispatcher.PushFrame(frame);
        }

        private void UpdateSelection(Cell target, int selectedCellsCount)
        {
            // The old selection is cleared, and pending UI work is let run, before cells are
            // looked up by index, because the rows may have moved or been rebuilt.
            _dataGrid.UnselectAllCells();
            AllowUIToUpdate();
            for (var i = 0; i < selectedCellsCount; i++)
            {
                var gridCell = TryToFindGridCell(_dataGrid, target.Row + i, target.Col);
                if (gridCell != null)
                {
                    gridCell.IsSelected = true;
                }
            }
        }

        /// <summary>
        /// Returns null when the row index is past the item count, when the row has no generated
        /// container (for example, a row scrolled out of view), or when the column index is
        /// negative.
        /// </summary>
        private static DataGridCell TryToFindGridCell(DataGrid grid, int rowIndex, int colIndex)
        {
            DataGridCell result = null;

            if (rowIndex < grid.Items.Count)
            {
                //Try to get the row
                var row = grid.ItemContainerGenerator.ContainerFromItem(grid.Items[rowIndex]) as DataGridRow;
                if (row != null && colIndex > -1)
                {
                    //Try to get the cells presenter
                    var presenter = GetVisualChild<DataGridCellsPresenter>(row);

                    //Try to get the cell from the presenter
                    result = presenter.ItemContainerGenerator.ContainerFromIndex(colIndex) as DataGridCell;
                }
            }

            return result;
        }

        /// <summary>
        /// Depth-first search that returns the first visual of type T in pre-order. It descends
        /// into each child fully before moving to the next child, and returns default(T) when there
        /// is no match.
        /// </summary>
        private static T GetVisualChild<T>(Visual parent) where T : Visual
        {
            T child = default(T);

            var numVisuals = VisualTreeHelper.GetChildrenCount(parent);
            for (var i = 0; i < numVisuals; i++)
            {
                var recursiveChild = (Visual)VisualTreeHelper.GetChild(parent, i);
                child = recursiveChild as T;

                if (child == null)
                {
                    child = GetVisualChild<T>(recursiveChild);
                }

                if (child != null)
                {
                    break;
                }
            }

            return child;
        }
        
        /// <summary>
        /// Splits the element's height into quarter, half and quarter bands. The middle band, which
        /// triggers a move, is twice as tall as either insert band.
        /// </summary>
        private CellLocation GetLocation(FrameworkElement element, DragEventArgs e)
        {
            var pos = e.GetPosition(element);
            // For a 20-pixel cell, Y below 5 is Top, 5 up to 15 is Middle, and 15 or more is Bottom.
            var oneQuarter = element.ActualHeight / 4;

            if (pos.Y < oneQuarter)
            {
                return CellLocation.Top;
            }
            if (pos.Y < element.ActualHeight - oneQuarter)
            {
                return CellLocation.Middle;
            }
            
            return CellLocation.Bottom;
        }
        
        private void DataGrid_Sorting(object sender, DataGridSortingEventArgs e)
        {
            // Disable sorting of the columns.
            e.Handled = true;
        }

        private void OnDataGridBeginEdit(object sender, DataGridBeginningEditEventArgs e)
        {
            _editing = true;
        }

        private void OnDataGridFinishEdit(object sender, DataGridCellEditEndingEventArgs e)
        {
            _editing = false;
        }

        /// <summary>
        /// Delete clears every selected cell, in any column, ordered by row. Ctrl+Z and Ctrl+Y run
        /// undo and redo only when the view model reports them as available. All keys are ignored
        /// while a cell is being edited.
        /// </summary>
        private void UserControl_KeyUp(object sender, KeyEventArgs e)
        {
            var tableViewModel = DataContext as CelFileSelectionTableViewModel;
            if (_dataGrid == null || DataContext == null || _editing)
            {
                return;
            }

            if (e.Key == Key.Delete)
            {
                var orderedSelectedCells = 
                    _dataGrid.SelectedCells.OrderBy(c => _dataGrid.Items.IndexOf(c.Item)).ToArray();
                if (orderedSelectedCells.Length > 0)
                {                
                    var cells = new Cell[orderedSelectedCells.Length];
                    for (var i = 0; i < orderedSelectedCells.Length; i++)
                    {
                        cells[i] = new Cell(_dataGrid.Items.IndexOf(orderedSelectedCells[i].Item), _dataGrid.Columns.IndexOf(orderedSelectedCells[i].Column));
                    }

                    tableViewModel.ClearCells(cells);
                }
            }
            else if ((Keyboard.Modifiers & ModifierKeys.Control) != 0)
            {
                // Ctrl + Z Undo operation.
                if (e.Key == Key.Z)
                {
                    // Undo and redo run only when the view model reports them as available.
                    if (tableViewModel.CanUndo)
                    {
                        tableViewModel.Undo();

                        //Transfering focus to the parent is a solution (or work around?) to the issue of not clearing
                        //the focus indicator on the current active cell in the DataGrid.
                        Focus();
                    }
                }
                    // Ctrl + Y Redo operation.
                else if (e.Key == Key.Y)
                {
                    if (tableViewModel.CanRedo)
                    {
                        tableViewModel.Redo();

                        Focus();
                    }
                }
            }
        }

        /// <summary>
        /// Opens the sender's own context menu below it as a drop-down and marks the click handled.
        /// </summary>
        private void DropDownMenu_Click(object sender, RoutedEventArgs e)
        {
            var button = sender as FrameworkElement;
            if (button != null)
            {
                var contextMenu = button.ContextMenu;
                contextMenu.PlacementTarget = button;
                contextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
                contextMenu.IsOpen = true;
                e.Handled = true;
            }
        }

        #endregion DragDrop
        
        #region TableView Events

        /// <summary>
        /// Subscribes to the view model's clear-selection request and caches the grid's
        /// ScrollViewer. The cached viewer is needed by adorners and auto-scrolling during drags.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            var vm = DataContext as CelFileSelectionTableViewModel;
            if (vm != null)
            {
                vm.OnRequestClearSelection += TableVM_OnRequestClearSelection;
            }
            _dataGridScrollViewer = _dataGrid != null ? GetVisualChild<ScrollViewer>(_dataGrid) : null;
        }

        /// <summary>
        /// Unsubscribes from the view model that is the DataContext at unload time. The cached
        /// ScrollViewer is dropped at the same time.
        /// </summary>
        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            var vm = DataContext as CelFileSelectionTableViewModel;
            if (vm != null)
            {
                vm.OnRequestClearSelection -= TableVM_OnRequestClearSelection;
            }
            _dataGridScrollViewer = null;
        }

        private void TableVM_OnRequestClearSelection()
        {
            if (_dataGrid != null)
            {
                _dataGrid.UnselectAllCells();
            }
        }

        /// <summary>
        /// Clears the selection when focus leaves the grid, but not while the mouse is over it or
        /// Ctrl is held. Clicks inside the grid and Ctrl selections keep what is selected.
        /// </summary>
        private void DataGrid_LostFocus(object sender, RoutedEventArgs e)
        {
            if (_dataGrid != null &&
                !_dataGrid.IsMouseOver && 
                (Keyboard.Modifiers & ModifierKeys.Control) == 0)
            {
                TableVM_OnRequestClearSelection();
            }
        }

        /// <summary>
        /// Follows the template path Border, then ScrollViewer, then Grid, then the first child
        /// Button, which is the corner select-all button. It stops without changes if any step does
        /// not match.
        /// </summary>
        private void DataGrid_Loaded(object sender, RoutedEventArgs e)
        {
            // Disable the select-all button at the corner of the DataGrid.
            var dataGrid = sender as DataGrid;
            if (dataGrid == null)
            {
                return;
            }
            var border = VisualTreeHelper.GetChild(dataGrid, 0) as Border;
            if (border == null)
            {
                return;
            }
            var scrollViewer = VisualTreeHelper.GetChild(border, 0) as ScrollViewer;
            if (scrollViewer == null)
            {
                return;
            }
            var grid = VisualTreeHelper.GetChild(scrollViewer, 0) as Grid;
            if (grid == null)
            {
                return;
            }
            var button = VisualTreeHelper.GetChild(grid, 0) as Button;
            if (button != null)
            {
                button.IsEnabled = false;
            }
        }
        
        /// <summary>
        /// The body is empty, so the select-all command has no effect when it is routed to this
        /// handler.
        /// </summary>
        private void SelectAll_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Disable the <Ctrl><A> shortcut key used for the select-all in the DataGrid. 
        }
        
        #endregion TableView Events
    }
}
