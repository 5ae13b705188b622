using System;
using System.Collections.Generic;
using Zensaro.WorkflowFramework;

namespace Zensaro.AnalysisApplication.OncoScanAnalysis
{
    /// <summary>
    /// Presentation layer object which contains the recentering parameters to be inserted into analysis XML, if the analysis is recentered.
    /// </summary>
    public class OncoRecentering
    {
        /// <summary>
        /// Used for unit tests
        /// </summary>
        public bool test;

        public string RECENTER_ANALYSIS = "SSA-RC";

        private string _customValue;
        private string _tuscanValue;

        public string CustomValue
        {
            get { return _customValue; }
            // Both values are trimmed on set, so validation sees text with no surrounding
            // whitespace.
            set 
            {
                if (value != null)
                    value = value.Trim();

                _customValue = value; 
            }
        }
        public string TuscanValue
        {
            get { return _tuscanValue; }
            set 
            { 
                if (value != null)
                    value = value.Trim();
                _tuscanValue = value; 
            }
        }

        /// <summary>
        /// Resets the recenter values
        /// </summary>
        /// <param name="useRecentering">Whether to use recentering or not</param>
        public void InitValues(bool useRecentering)
        {
            string newValue = useRecentering ? "0.00" : string.Empty;
            _customValue = newValue;
            _tuscanValue = newValue;
        }

        /// <summary>
        /// Returns a custom value which is appropriate for analysis purposes. 
        /// </summary>
        /// <remarks>The user may enter a value meaningful to them, but the 
        /// engine requires a positive or negative value for recentering a .cdf,
        /// so we translate the user's meaning to the engines understanding here.
        /// </remarks>
        /// <returns></returns>
        public string GetCustomValueForAnalysis()
        {
            string analysisValue = string.Empty;

            decimal decimalValue;
            if (!GetDecimalValue(CustomValue, out decimalValue))
                return string.Empty;

            // The sign is inverted for the engine. Example: "0.5" gives "-0.5", and "-0.5" gives
            // "0.5". Zero without a sign becomes "-0".
            if (!_customValue.StartsWith("-"))
                analysisValue = "-";  
            analysisValue = analysisValue + Math.Abs(decimalValue);
            return analysisValue;
        }

        /// <summary>
        /// Makes sure the values are valid.
        /// </summary>
        public void ValidateAdjustmentSelections(ref string message)
        {
            message = string.Empty;

            ValidateAdjustmentValue(_tuscanValue, OncoScanResource.RecenterTuscanDesc, ref message);
            ValidateAdjustmentValue(_customValue, OncoScanResource.RecenterCustomDesc, ref message);
        }

        private bool GetDecimalValue(string stringValue, out decimal decimalValue)
        {
            try
            {
                // TryParse uses the current culture, so the accepted decimal separator depends on
                // the user's locale.
                return decimal.TryParse(stringValue, out decimalValue);
            }
            catch (Exception)
            {
                decimalValue = 0;
                return false;
            }
        }

        /// <summary>
        /// Checks the value to see if it's proper for recentering.
        /// </summary>
        /// <param name="recenterValue">The value to check</param>
        /// <param name="description">The type of value being checked</param>
        /// <param name="message">The error message returned if recenterValue is bad.</param>
        /// <returns>True, if the message holds an error after the check, else false</returns>
        public bool ValidateAdjustmentValue(string recenterValue, string description, ref string message)
        {
            decimal decimalValue = 0;
            bool success = false;

            // Value must always be set!
            if (string.IsNullOrEmpty(recenterValue))
            {
                if (!string.IsNullOrEmpty(message))
                {
                    message += "\n\r";
                }
                message += string.Format(OncoScanResource.RecenterNeedValue, description);
                return true;
            }

            success = GetDecimalValue(recenterValue, out decimalValue);

            if (!success)
            {
                if (!string.IsNullOrEmpty(message))
                {
                    message += "\n\r";
                }
                message += string.Format(OncoScanResource.RecenterInvalidChar, description, recenterValue);
            }
            else if (decimalValue < -2 || decimalValue > 2)
            {
                if (!string.IsNullOrEmpty(message))
                {
                    message += "\n\r";
                }
                message += string.Format(OncoScanResource.RecenterBadValue, description, recenterValue);
            }
            else
            {
                // The fourth int from GetBits holds the decimal's scale in bits 16 to 23, which is
                // byte 2 when little-endian. Example: 1.1234567 has scale 7 and is rejected.
                // Trailing zeros also count toward the scale.
                byte[] bytes = BitConverter.GetBytes(decimal.GetBits(decimalValue)[3]);
                byte scale = bytes[2];
                if (scale > 6)
                {
                    if (!string.IsNullOrEmpty(message))
                    {
                        message += "\n\r";
                    }
                    message += string.Format(OncoScanResource.RecenterBadPrecision, description, recenterValue);
                }
            }

            return !string.IsNullOrEmpty(message);
        }

        /// <summary>
        /// Check to see if recentering is available, from the DB.
        /// </summary>
        /// <param name="dbName"></param>
        /// <returns></returns>
        public bool IsRecenteringAvailable(string dbName)
        {
            DBWorkflowDataAccess workflowFacadeDataAccess = new DBWorkflowDataAccess();
            List<string> algorithms = workflowFacadeDataAccess.GetSupportedAnalyses(dbName);
            if (null != algorithms && algorithms.Count > 0 && algorithms.Contains(RECENTER_ANALYSIS))
            {
                return true;
            }

            return false;
        }
    }
}
