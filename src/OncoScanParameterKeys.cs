namespace Zensaro.AnalysisApplication.OncoScanAnalysis
{
    /// <summary>
    /// Parameter keys for Oncoscan
    /// </summary>
    public class OncoScanParameterKeys
    {
        /// <summary>
        /// Min number of CEL files required, with no margin. Minimum minimum.
        /// </summary>
        public const string MinSamples = "minRequiredFiles";

        /// <summary>
        /// Recommended lower limit in CEL file selection
        /// </summary>
        public const string RecommendedMinSamples = "recommendMinFiles";

        /// <summary>
        /// Valid only for human (genderize). Indicates recommended Male count in the sample.
        /// </summary>
        public const string RecommendedMinMales = "recommendMinMale";

        /// <summary>
        /// Valid only for human (genderize). Indicates recommended Female count in the sample.
        /// </summary>
        public const string RecommendedMinFemales = "recommendMinFemale";
    }
}
