using System;

namespace Branelor.Tools
{
    /// <summary>
    /// Result that also carries the full error information (e.g. an exception with its stack
    /// trace) for an error dialog's details, besides the short message.
    /// </summary>
    public class ExtendedResultTuple : ResultTuple
    {
        /// <summary>
        /// Creates a result; use the static Create methods.
        /// </summary>
        protected ExtendedResultTuple(bool ok, string message, string fullErrorInfo)
            : base(ok, message)
        {
            FullErrorInfo = fullErrorInfo ?? "";
        }

        /// <summary>
        /// Full error information of a failed operation; empty on success.
        /// </summary>
        public string FullErrorInfo { get; }

        /// <summary>
        /// Result of a successful operation.
        /// </summary>
        public new static ExtendedResultTuple CreateOkTuple()
        {
            return new ExtendedResultTuple(true, "", "");
        }

        /// <summary>
        /// Result of a failed operation.
        /// </summary>
        /// <param name="message">Short description shown to the user.</param>
        /// <param name="fullErrorInfo">Details, e.g. the exception's ToString().</param>
        public static ExtendedResultTuple CreateFailTuple(string message, string fullErrorInfo)
        {
            return new ExtendedResultTuple(false, message, fullErrorInfo);
        }

        /// <summary>
        /// Result of an operation that failed with an exception: its message, and the
        /// exception's full text as the details.
        /// </summary>
        public static ExtendedResultTuple CreateFailTuple(Exception ex)
        {
            return new ExtendedResultTuple(false, ex.Message, ex.ToString());
        }
    }
}
