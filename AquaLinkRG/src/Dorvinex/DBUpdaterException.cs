using System;

namespace Dorvinex
{
    /// <summary>
    /// Thrown by DBUpdater.Update when a database could not be brought to the asked version; the
    /// failure is the inner exception.
    /// </summary>
    public class DBUpdaterException : Exception
    {
        public DBUpdaterException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
