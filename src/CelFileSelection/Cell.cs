namespace Zensaro.AnalysisApplication.OncoScanAnalysis.CelFileSelection
{
    /// <summary>
    /// The position of a cell in the selection table: a row index and a cell (column) index.
    /// </summary>
    internal class Cell
    {
        public Cell(int row, int col)
        {
            Row = row;
            Col = col;
        }

        public int Row { get; private set; }

        public int Col { get; private set; }
    }
}
