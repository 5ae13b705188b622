/*
 * Checks how OncoRecentering validates its two recentering values, how it inverts the sign of the
 * custom value sent to the analysis, and whether a workflow file offers recentering.
 */
using System.IO;
using Xunit;

namespace Zensaro.AnalysisApplication.OncoScanAnalysis.Tests
{
    /// <summary>
    /// The recentering values a single-sample analysis checks before it is submitted.
    /// </summary>
    public class OncoRecenteringTests
    {
        [Theory]
        [InlineData("0.25", "-1.5", null, null)]
        [InlineData("", "0", "RecenterNeedValue", "")]
        [InlineData("0", "abc", "RecenterInvalidChar", "abc")]
        [InlineData("2.5", "0", "RecenterBadValue", "2.5")]
        [InlineData("0", "1.1234567", "RecenterBadPrecision", "1.1234567")]
        public void ValidateAdjustmentSelectionsReportsTheFaultOfAValue(string tuscan, string custom, string expectedMessage, string faultyValue)
        {
            var recenter = new OncoRecentering { TuscanValue = tuscan, CustomValue = custom };
            string message = null;

            // A valid pair leaves the message empty rather than null, and each faulty case yields
            // one formatted resource message.
            recenter.ValidateAdjustmentSelections(ref message);

            if (expectedMessage == null)
            {
                Assert.Equal(string.Empty, message);
                return;
            }
            // The expected description names the faulty value. It is the tuscan one when the
            // faulty value equals the tuscan input, so in the empty-tuscan row, where both are "",
            // the tuscan description is expected.
            string description = faultyValue == tuscan ? OncoScanResource.RecenterTuscanDesc : OncoScanResource.RecenterCustomDesc;
            Assert.Equal(string.Format(OncoScanResource.ResourceManager.GetString(expectedMessage), description, faultyValue), message);
        }

        [Fact]
        public void TheCustomValueIsSentToTheAnalysisWithItsSignInverted()
        {
            // Surrounding spaces are trimmed before the sign is flipped, and a value that is not a
            // number gives an empty string.
            Assert.Equal("-0.5", new OncoRecentering { CustomValue = " 0.5 " }.GetCustomValueForAnalysis());
            Assert.Equal("0.5", new OncoRecentering { CustomValue = "-0.5" }.GetCustomValueForAnalysis());
            Assert.Equal(string.Empty, new OncoRecentering { CustomValue = "x" }.GetCustomValueForAnalysis());
        }

        [Fact]
        public void RecenteringIsAvailableWhenTheWorkflowOffersTheRecenteredAnalysis()
        {
            var recenter = new OncoRecentering();

            // Both workflow files are resolved beside the test binaries. Only the single-sample
            // one is expected to offer recentering.
            Assert.True(recenter.IsRecenteringAvailable(Path.Combine(System.AppContext.BaseDirectory, TableFixture.SingleSampleWorkflow)));
            Assert.False(recenter.IsRecenteringAvailable(Path.Combine(System.AppContext.BaseDirectory, TableFixture.ReferenceModelWorkflow)));
        }
    }
}
