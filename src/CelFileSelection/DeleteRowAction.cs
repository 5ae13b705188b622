using System;

namespace Zensaro.AnalysisApplication.OncoScanAnalysis.CelFileSelection
{
    internal class DeleteRowAction : ITableAction
    {
        private int _rowIndex;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="rowIndex">Index of the row to delete.</param>
        public DeleteRowAction(int rowIndex)
        {
            _rowIndex = rowIndex;
        }

        /// <summary>
        /// The removed row object is captured before removal so the returned undo can put back the
        /// same instance at the same index.
        /// </summary>
        public ITableAction PerformAction(CelFileSelectionTableViewModel tableVM)
        {
            CelFileSelectionRowViewModel rowToDelete = tableVM.Rows[_rowIndex];
            tableVM.Rows.RemoveAt(_rowIndex);

            return new InsertRowAction(_rowIndex, rowToDelete); // undo action is to insert the row
        }
    }
}
