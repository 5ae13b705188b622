using System.Linq;

namespace Zensaro.AnalysisApplication.OncoScanAnalysis.CelFileSelection
{
    /// <summary>
    /// Provides behavior for moving files from one cell to another.
    /// </summary>
    /// <remarks>
    /// The cells to be moved must be contiguous in a column.</remarks>
    internal class MoveCellsAction : ITableAction
    {
        private readonly Cell[] _cellsToMove;
        private readonly Cell _target;

        public MoveCellsAction(Cell[] cellsToMove, Cell target)
        {
            _cellsToMove = cellsToMove;
            _target = target;
        }

        /// <summary>
        /// Rows are appended first when the moved block would extend past the last row. Example: 5
        /// rows, target row 4 and 3 cells means 2 new rows.
        /// </summary>
        public ITableAction PerformAction(CelFileSelectionTableViewModel tableVM)
        {
            AggregatedAction aggregateAction = new AggregatedAction();
            int count = 0;
            for (int i = _target.Row + _cellsToMove.Length - tableVM.Rows.Count; i > 0; i--)
            {
                // count advances so each appended row gets the next index at the end.
                aggregateAction.Add(new InsertRowAction(tableVM.Rows.Count + count++, tableVM.GetNewRow()));
            }

            // Moving down within the same column swaps bottom-first, so no source cell is
            // overwritten before it moves. All other cases go top-down.
            if (_cellsToMove[0].Col == _target.Col && _cellsToMove[0].Row < _target.Row)
            {
                // Given cells are above target, so work backwards so we don't have naming conflicts
                for (int i = _cellsToMove.Length - 1; i >= 0; i--)
                {
                    Cell current = new Cell(_target.Row + i, _target.Col);
                    aggregateAction.Add(new SwapCellAction(_cellsToMove[i], current));
                }
            }
            else
            {
                // The given cells are below the target, so start at top and work down to avoid naming conflicts
                for (int i = 0; i < _cellsToMove.Length; i++)
                {
                    Cell current = new Cell(_target.Row + i, _target.Col);
                    aggregateAction.Add(new SwapCellAction(_cellsToMove[i], current));
                }
            }

            // The undo removes the appended rows and reverses the swaps.
            return aggregateAction.PerformAction(tableVM);
        }
    }
}
