/*
 * Inserts a stored row view model at a fixed index and returns the DeleteRowAction for that same
 * index as its undo, so the two actions form an undo and redo pair.
 */
using System;
using System.Linq;

namespace Zensaro.AnalysisApplication.OncoScanAnalysis.CelFileSelection
{
    internal class InsertRowAction : ITableAction
    {
        private readonly int _rowIndex;
        private readonly CelFileSelectionRowViewModel _row;

        public InsertRowAction(int rowIndex, CelFileSelectionRowViewModel row)
        {
            _row = row;
            _rowIndex = rowIndex;
        }

        public ITableAction PerformAction(CelFileSelectionTableViewModel tableVM)
        {
            // An index equal to the row count means the row goes after the last row, so it is
            // appended rather than inserted.
            if (_rowIndex == tableVM.Rows.Count)
            {
                tableVM.Rows.Add(_row);
            }
            else
            {
                tableVM.Rows.Insert(_rowIndex, _row);
            }
            return new DeleteRowAction(_rowIndex); // undo action is to delete the row
        }
    }
}
