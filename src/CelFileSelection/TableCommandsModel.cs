/*
 * Reversible edits on the table view model's grid of CEL files. Each action changes cells in
 * tableVM.Rows and returns a new action that, when performed, puts the cells back.
 */
using System.Windows;
using Zensaro.Data.Calvin;
using Zensaro.AnalysisApplication.Infrastructure;

namespace Zensaro.AnalysisApplication.OncoScanAnalysis.CelFileSelection
{
    #region Commands
    internal class ReplaceCellAction : ITableAction
    {
        #region Members Variables
        private readonly Cell _cell;
        private readonly CelFileViewModel _celFile;
        #endregion

        #region Constructor
        public ReplaceCellAction(Cell cell, CelFileViewModel celFile)
        {
            _cell = cell;
            _celFile = celFile;
        }
        #endregion

        #region Implementation of ITableAction
        public ITableAction PerformAction(CelFileSelectionTableViewModel tableVM)
        {
            // The current file is read before it is overwritten so the returned action can restore
            // it.
            var oldCelFile = tableVM.Rows[_cell.Row][_cell.Col];
            tableVM.Rows[_cell.Row][_cell.Col] = _celFile;
            return new ReplaceCellAction(_cell, oldCelFile);
        }
        #endregion
    }

    internal class SwapCellAction : ITableAction
    {
        #region Members Variables
        private readonly Cell _cell1;
        private readonly Cell _cell2;
        #endregion
        #region Constructor
        public SwapCellAction(Cell cell1, Cell cell2)
        {
            _cell1 = cell1;
            _cell2 = cell2;
        }
        #endregion
        #region Implementation of ITableAction
        public ITableAction PerformAction(CelFileSelectionTableViewModel tableVM)
        {
            var temp = tableVM.Rows[_cell1.Row][_cell1.Col];
            tableVM.Rows[_cell1.Row][_cell1.Col] = tableVM.Rows[_cell2.Row][_cell2.Col];
            tableVM.Rows[_cell2.Row][_cell2.Col] = temp;
            // A swap is its own inverse: the returned action swaps the same two cells again.
            return new SwapCellAction(_cell2, _cell1);
        }
        #endregion
    }
    #endregion
}
