namespace Branelor.Tools
{
    /// <summary>
    /// Outcome of an operation that either succeeded or failed with a message for the user.
    /// </summary>
    public class ResultTuple
    {
        private readonly bool ok;

        /// <summary>
        /// Creates a result; use <see cref="CreateOkTuple"/> and <see cref="CreateFailTuple"/>.
        /// </summary>
        /// <param name="ok">True if the operation succeeded.</param>
        /// <param name="message">Message describing the failure; empty on success.</param>
        protected ResultTuple(bool ok, string message)
        {
            this.ok = ok;
            Message = message ?? "";
        }

        /// <summary>
        /// Message of a failed operation; empty for a successful one.
        /// </summary>
        public string Message { get; }

        /// <summary>
        /// True if the operation succeeded.
        /// </summary>
        public bool IsOK()
        {
            return ok;
        }

        /// <summary>
        /// Result of a successful operation.
        /// </summary>
        public static ResultTuple CreateOkTuple()
        {
            return new ResultTuple(true, "");
        }

        /// <summary>
        /// Result of a failed operation.
        /// </summary>
        /// <param name="message">What went wrong, shown to the user.</param>
        public static ResultTuple CreateFailTuple(string message)
        {
            return new ResultTuple(false, message);
        }

        /// <summary>
        /// "OK", or "Failed: " followed by the message.
        /// </summary>
        public override string ToString()
        {
            return ok ? "OK" : "Failed: " + Message;
        }
    }
}
