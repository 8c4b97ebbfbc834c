using System.Collections.Generic;

namespace WelmeTor {

    /// <summary>
    /// Result of an action step: its exit code, console output and errors
    /// </summary>
    public class ActionResult {
        /// <summary>Name of the action step</summary>
        public string ActionName { get; private set; }
        /// <summary>Exit code of the step (LR_x_CODE)</summary>
        public int ExitCode { get; private set; }
        /// <summary>Console output of the step (LR_x_OUT)</summary>
        public string Out { get; private set; }
        /// <summary>Errors of the step</summary>
        public string Errors { get; private set; }

        /// <summary>
        /// Create a result of an action step
        /// </summary>
        public ActionResult(string actionName, int exitCode, string consoleOut, string errors) {
            ActionName = actionName;
            ExitCode = exitCode;
            Out = consoleOut;
            Errors = errors;
        }
    }

    /// <summary>
    /// Results of the action steps of a session, in the order of the steps
    /// </summary>
    public class ActionResults : List<ActionResult> {
        /// <summary>
        /// Add the result of the next action step
        /// </summary>
        public void AddActionResult(string actionName, int exitCode, string consoleOut, string errors) {
            Add(new ActionResult(actionName, exitCode, consoleOut, errors));
        }
    }
}
