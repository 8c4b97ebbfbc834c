namespace WelmeTor {

    /// <summary>
    /// Link of the setup steps to the host's current session
    /// </summary>
    public static class CaProxy {
        /// <summary>
        /// The current session, set by Session's constructor
        /// </summary>
        public static Session Session { get; set; }

        /// <summary>
        /// Set by the host while it only evaluates the setup script
        /// </summary>
        public static bool IsEvaluate { get; set; }

        /// <summary>
        /// Send a log line to the current session's host; nothing while there is no session
        /// </summary>
        public static void Log(string message) {
            if (Session != null) {
                Session.Log(message);
            }
        }

        /// <summary>
        /// Hand the result of an action step to the current session
        /// </summary>
        internal static ActionResult AddActionResult(ActionResult result) {
            if (Session != null) {
                Session.AddActionResult(result.ActionName, result.ExitCode, result.Out, result.Errors);
            }
            return result;
        }
    }
}
