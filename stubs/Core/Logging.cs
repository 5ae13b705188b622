// Stand-in for the host's logging interface (Zensaro.Core.Common).
using System;

namespace Zensaro.Core.Common
{
    public enum Severity
    {
        Error,
        High
    }

    public enum Category
    {
        Exception
    }

    /// <summary>
    /// Writes to the host's log.
    /// </summary>
    public interface ILogger
    {
        void Write(string message, Category category, Severity severity);

        void Write(Exception exception, Severity severity);
    }
}
