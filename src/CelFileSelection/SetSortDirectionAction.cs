using System.ComponentModel;
using System.Linq;

namespace Zensaro.AnalysisApplication.OncoScanAnalysis.CelFileSelection
{
    /// <summary>
    /// Sets the sort direction of a column and records the VM column entries at the time.
    /// </summary>
    internal class SetSortDirectionAction : ITableAction
    {
        private readonly ColumnViewModel _column;
        private readonly ListSortDirection? _direction;

        public SetSortDirectionAction(ColumnViewModel column, ListSortDirection? direction)
        {
            _column = column;
            _direction = direction;
        }

        /// <summary>
        /// Its undo restores the previous direction, which may be null.
        /// </summary>
        public ITableAction PerformAction(CelFileSelectionTableViewModel tableVM)
        {
            ListSortDirection? oldSortDirection = _column.SortDirection;

            // Column contents are only passed on when a direction is set. A null direction leaves
            // the cached hash unchanged.
            _column.SetSortDirection(
                _direction,
                _direction == null ? null : tableVM.Rows.Select(r => r[_column.CelFileIndex]));           // Cache other column files if new direction isn't null

            return new SetSortDirectionAction(_column, oldSortDirection);
        }
    }
}
