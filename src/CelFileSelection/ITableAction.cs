namespace Zensaro.AnalysisApplication.OncoScanAnalysis.CelFileSelection
{
    /// <summary>
    /// An undoable change to the selection table.
    /// </summary>
    internal interface ITableAction
    {
        /// <summary>
        /// Performs the change on the table and returns the action that reverses it.
        /// </summary>
        ITableAction PerformAction(CelFileSelectionTableViewModel tableVM);
    }
}
