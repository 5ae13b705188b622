/*
 * View model for a result file name that combines a base name with the value of a shared suffix
 * property. Assigning FileName does not store the name; it only passes the request to the owner's
 * callback. The owner must call SetFileName to actually change the name, which raises change
 * notifications. Changes to the suffix also refresh FinalFileName, and disposing detaches from the
 * suffix property.
 */
using System;
using Zensaro.AnalysisApplication.Infrastructure;

namespace Zensaro.AnalysisApplication.OncoScanAnalysis.CelFileSelection
{
    internal class ResultFileName : ViewModelBase
    {
        private string _filename;
        private ViewProperty<string> _suffixProperty;
        private Action<string> _onRequestFileNameChange;

        public string FileName
        {
            get
            {
                return _filename;
            }
            // If no callback is set, the assignment is dropped and the name does not change.
            set
            {
                if (_onRequestFileNameChange != null)
                    _onRequestFileNameChange(value);
            }
        }

        public string FinalFileName
        {
            get
            {
                // Example: a base name of "sample" with suffix "v2" gives "sample.v2", and a blank
                // suffix gives "sample".
                if (string.IsNullOrWhiteSpace(FileName))
                    return string.Empty;

                return string.Format("{0}{1}",
                    FileName,
                    string.IsNullOrWhiteSpace(_suffixProperty.Value) ? string.Empty : "." + _suffixProperty.Value);
            }
        }

        public ResultFileName(string filename, ViewProperty<string> suffixProperty, Action<string> onRequestFileNameChange)
        {
            _filename = filename;
            _suffixProperty = suffixProperty;
            _suffixProperty.PropertyChanged += OnSuffixOrExtensionChanged;

            _onRequestFileNameChange = onRequestFileNameChange;
        }

        public void SetFileName(string filename)
        {
            // Only names that are not blank are trimmed. A blank name is stored as it is, so
            // FinalFileName becomes empty.
            if (!string.IsNullOrWhiteSpace(filename))
            {
                filename = filename.Trim();
            }
            _filename = filename;
            OnPropertyChanged("FileName", "FinalFileName");
        }

        private void OnSuffixOrExtensionChanged()
        {
            this.OnPropertyChanged("FinalFileName");
        }

        protected override void OnDispose()
        {
            if (_suffixProperty != null)
            {
                // Unsubscribing stops the suffix property from keeping this object alive or
                // calling it after disposal.
                _suffixProperty.PropertyChanged -= OnSuffixOrExtensionChanged;
                _suffixProperty = null;
            }
            _onRequestFileNameChange = null;
        }
    }
}
