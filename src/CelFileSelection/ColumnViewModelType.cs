namespace Zensaro.AnalysisApplication.OncoScanAnalysis.CelFileSelection
{
    /// <summary>
    /// The kinds of column in the selection table.
    /// </summary>
    internal enum ColumnViewModelType
    {
        /// <summary>
        /// A column of CEL files.
        /// </summary>
        InputColumn,

        /// <summary>
        /// The result file name column.
        /// </summary>
        ResultColumn
    }
}
