/*
 * Sets a row's result file name and highlight flag, and returns an action holding the previous
 * values as its undo.
 */
namespace Zensaro.AnalysisApplication.OncoScanAnalysis.CelFileSelection
{
    /// <summary>
    /// Sets the result file name and highlight attributes of the given row.
    /// </summary>
    internal class SetResultFileNameAction : ITableAction
    {
        private readonly string _resultFileName;
        private readonly int _rowIndex;
        private readonly bool _highlightResultFileName;

        public SetResultFileNameAction(int rowIndex, string resultFileName, bool highlightResultFileName)
        {
            _rowIndex = rowIndex;
            _resultFileName = resultFileName;
            _highlightResultFileName = highlightResultFileName;
        }

        public ITableAction PerformAction(CelFileSelectionTableViewModel tableVM)
        {
            CelFileSelectionRowViewModel rowVM = tableVM.Rows[_rowIndex];
            // The old values are read before they are changed, so that the returned action can
            // restore them.
            string oldFileName = rowVM.ResultFileName.FileName;
            bool oldHighlightResultFileName = rowVM.HighlightResultFileName;

            rowVM.ResultFileName.SetFileName(_resultFileName);
            rowVM.HighlightResultFileName = _highlightResultFileName;

            // Performing this returned action gives back an action that applies the new values
            // again.
            return new SetResultFileNameAction(_rowIndex, oldFileName, oldHighlightResultFileName);
        }
    }
}
