using System;
using System.Collections.Generic;
using System.Linq;

namespace Zensaro.AnalysisApplication.OncoScanAnalysis.CelFileSelection
{
    /// <summary>
    /// Moves the given cells up. It is assumed that none of the target cells
    /// will move into the target location of another target cell.
    /// </summary>
    internal class ShiftCellsUpAction : ITableAction
    {
        private readonly IEnumerable<Cell> _cellsToShift;
        private bool _shiftEmptyCellsOnly;

        public ShiftCellsUpAction(IEnumerable<Cell> cellsToShift, bool shiftEmptyCellsOnly)
        {
            _cellsToShift = cellsToShift;
            _shiftEmptyCellsOnly = shiftEmptyCellsOnly;
        }

        /// <summary>
        /// Cells are grouped by column, and each run of adjacent rows becomes one ShiftUpAction.
        /// Runs are only detected when the input lists cells in a column in ascending row order.
        /// </summary>
        public ITableAction PerformAction(CelFileSelectionTableViewModel tableVM)
        {
            // Group cells by column
            Dictionary<int, List<Cell>> columns = new Dictionary<int, List<Cell>>();
            List<Cell> cellsInColumn;
            foreach (Cell cell in _cellsToShift)
            {
                // When only empty cells are shifted, filled cells are dropped before grouping, so
                // they split runs.
                if (_shiftEmptyCellsOnly && (!tableVM.Rows[cell.Row][cell.Col].IsEmpty))
                {
                    continue; // do not shift filled cells in this instance
                }
                if (!columns.TryGetValue(cell.Col, out cellsInColumn))
                {
                    cellsInColumn = new List<Cell>();
                    columns.Add(cell.Col, cellsInColumn);
                }
                cellsInColumn.Add(cell);
            }

            // For each column, group adjacent cells
            AggregatedAction aggregateAction = new AggregatedAction();
            foreach (List<Cell> cells in columns.Values)
            {
                // Only columns that received at least one cell are in the dictionary, so each list
                // holds at least one cell.
                Cell previousCell = cells[0];
                int contiguousCount = 1;
                for (int i = 1; i < cells.Count; i++)
                {
                    if (cells[i].Row == previousCell.Row + 1)
                    {
                        // The cells are contiguous, add to this group
                        contiguousCount++;
                    }
                    else
                    {
                        // Cells are no longer contiguous
                        // Calculate the action that deals with all cells up to and including the previous cell
                        aggregateAction.Add(new ShiftUpAction(cells[i - contiguousCount], contiguousCount));
                        contiguousCount = 1;
                    }
                    previousCell = cells[i];
                }

                // This flushes the last run, which the loop never closes.
                aggregateAction.Add(new ShiftUpAction(cells[cells.Count - contiguousCount], contiguousCount));
            }

            // When every cell was filtered out there is nothing to shift, and the undo is also a
            // no-op.
            if (aggregateAction.Count == 0)
            {
                return DoNothingAction.Instance; // No actions, so don't bother
            }
            else if (aggregateAction.Count == 1)
            {
                // Aggregate is overkill if there's only one action
                return aggregateAction[0].PerformAction(tableVM);
            }

            // Reversing means lower runs are shifted before higher ones. The aggregate's own undo
            // then restores them in the opposite order.
            aggregateAction.Reverse(); // The latter actions must be undone first

            return aggregateAction.PerformAction(tableVM);
        }

        /// <summary>
        /// Does absolutely nothing.
        /// </summary>
        private class DoNothingAction : ITableAction
        {
            private DoNothingAction()
            {
            }

            internal static readonly DoNothingAction Instance = new DoNothingAction();

            public ITableAction PerformAction(CelFileSelectionTableViewModel tableVM)
            {
                return Instance; // Doing it can't hurt
            }
        }

        /// <summary>
        /// Handles the case of taking files from the given cell, shifting them up, and leaving blank cells at
        /// the bottom.
        /// </summary>
        /// <remarks>
        /// The algorithm for accomplishing this action is to create two lists: the original cells, and the target
        /// cells. The first position of the original list is the given "cell", and the first position of the target
        /// list is 'count' cells above the given 'cell'.
        /// Then, moving down the columns I copy the original position into the target positions. Copying the original
        /// to the target automatically blanks the original cell. However, the last 'count' cells will be blank or
        /// duplicates. I keep a record of the original cells for these positions. Then, I do a final step where I copy
        /// original cells in the last 'count' positions to fill the blanks, and fill the duplicates with blanks.
        /// This last step is done with a ShiftDownAction that has the actions in the reverse direction of this action.
        /// </remarks>
        private class ShiftUpAction : ITableAction
        {
            private readonly Cell _target;
            private readonly int _count;

            public ShiftUpAction(Cell target, int count)
            {
                _target = target;
                _count = count;
            }

            /// <summary>
            /// The first count cells from the target are blanked and remembered. Every cell below
            /// then swaps up by count, so the blanks end up at the bottom of the column.
            /// </summary>
            public ITableAction PerformAction(CelFileSelectionTableViewModel tableVM)
            {
                AggregatedAction actions = new AggregatedAction();

                // Holds the original contents, which the undo needs to put back.
                CelFileViewModel[] cellsToBelow = new CelFileViewModel[_count];
                for (int i = 0; i < _count; i++)
                {
                    actions.Add(new ReplaceCellAction(new Cell(_target.Row + i, _target.Col), CelFileViewModel.Empty));
                    // We record the cells below that will be overwritten during this action so we can act on them later
                    cellsToBelow[i] = tableVM.Rows[_target.Row + i][_target.Col];
                }

                // Swap cells all at once so we don't have to create a copy of the entire column
                for (int i = _target.Row + _count; i < tableVM.Rows.Count; i++)
                {
                    actions.Add(new SwapCellAction(new Cell(i, _target.Col), new Cell(i - _count, _target.Col)));
                }

                actions.PerformAction(tableVM);

                // The undo reverses the swaps and restores the remembered cells at the target.
                return new ShiftDownAction(_target, cellsToBelow);
            }
        }

        /// <summary>
        /// Handles cleaning up the state after ShiftUpAction.
        /// </summary>
        private class ShiftDownAction : ITableAction
        {
            private readonly Cell _target;
            private readonly CelFileViewModel[] _cells;

            public ShiftDownAction(Cell target, CelFileViewModel[] cells)
            {
                _target = target;
                _cells = cells;
            }

            public ITableAction PerformAction(CelFileSelectionTableViewModel tableVM)
            {
                AggregatedAction actions = new AggregatedAction();

                // Swaps run bottom-up so each cell moves down by the stored count without
                // overwriting one not yet moved.
                for (int i = tableVM.Rows.Count - _cells.Length - 1; i >= _target.Row; i--)
                {
                    actions.Add(new SwapCellAction(new Cell(i, _target.Col), new Cell(i + _cells.Length, _target.Col)));
                }

                // After the swaps the target run is blank, so the saved originals go back into it.
                for (int i = 0; i < _cells.Length; i++)
                {
                    actions.Add(new ReplaceCellAction(new Cell(_target.Row + i, _target.Col), _cells[i]));
                }

                actions.PerformAction(tableVM);

                return new ShiftUpAction(_target, _cells.Length);
            }
        }
    }
}
