using System;

namespace WelmeTor {

    /// <summary>
    /// Failure of a setup step
    /// </summary>
    public class ActionFailureException : Exception {
        /// <summary>
        /// Create the failure of a setup step
        /// </summary>
        public ActionFailureException(string message) : base(message) {
        }
    }
}
