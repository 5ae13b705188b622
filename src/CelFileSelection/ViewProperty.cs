using System;

namespace Zensaro.AnalysisApplication.OncoScanAnalysis.CelFileSelection
{
    /// <summary>
    /// Wraps a property that causes changes to one view, when multple views use the same view model.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    internal class ViewProperty<T>
    {
        private T _value;
        public Action PropertyChanged;

        /// <summary>
        /// Gets or sets the value of the view property. Raises property changed event if it was set.
        /// </summary>
        public T Value
        {
            get
            {
                return _value;
            }
            // The callback runs on every set, even when the value is unchanged. The constructors
            // do not raise it.
            set
            {
                _value = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged();
                }
            }
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        public ViewProperty()
        {
            _value = default(T);
        }

        /// <summary>
        /// Constuctor.
        /// </summary>
        /// <param name="initialValue">Initial value this view property should have.</param>
        public ViewProperty(T initialValue)
        {
            _value = initialValue;
        }
    }
}
