using System;
using System.Linq;
using System.Runtime.InteropServices;
using Microsoft.JScript;
using System.CodeDom.Compiler;



namespace WelmeTor {
    public class Session {

        ActionResults actionResults = new ActionResults();
        private int nextAction = 0;  // indicates the next action to be executed. While building is (int)nextAction

        private static ClrLog clrLogDelegate;

        private JSObject data = new JSObject();

        public JSObject Data {
            get {
                return data;
            }
            set {
                data = value;
            }
        }

        private string extArgs = "";
        public string ExtArgs {
            get {
                return extArgs;
            }
        }

        public ActionResults ActionResults {
            get {
                return actionResults;
            }
        }
        public ActionResult LastActionResult {
            get {
                ActionResult lastResult = actionResults.LastOrDefault<ActionResult>();
                if (CaProxy.IsEvaluate && lastResult == null) {
                    return new ActionResult("", 0, "", "");
                }

                return lastResult;
            }
        }

        public Session(long remoteLogPtr, string extArgs = "") {
            CaProxy.Session = this;
            clrLogDelegate = (ClrLog)Marshal.GetDelegateForFunctionPointer(new IntPtr(remoteLogPtr), typeof(ClrLog));
            this.extArgs = extArgs;
        }
        internal void AddActionResult(string actionName, int exitCode, string consoleOut, string errors) {
            actionResults.AddActionResult(actionName,exitCode, consoleOut, errors);
            nextAction += 1;
        }

        public ActionResult GetActionResult(string actname) {
            return actionResults.FirstOrDefault(ar => ar.ActionName == actname);
        }

        public ActionResult GetActionResult(int nact) {
            if (nact > actionResults.Count - 1) {
                return null;
            }
            return actionResults[nact];
        }

        /// <summary>
        ///  Send user message to host.
        /// Message will be shown on screen if not explicitly optimized
        /// </summary>
        /// <param name="msg"></param>
        public void UserMessage(string msg) {
            Log("->mb!" + msg);
        }

        /// <summary>
        /// Send log to clr host
        ///  Log will be written to log file ans shown on screen if not explicitly optimized
        /// </summary>
        /// <param name="strlog"></param>
        public void Log(string strlog) {
            IntPtr result = Marshal.StringToHGlobalUni(strlog);
            clrLogDelegate(result);
            Marshal.FreeHGlobal(result);
        }

        internal void LogCompilerError(CompilerError err) {
            string msg = string.Format("({0},{1}): {2} {3}: {4}", err.Line,err.Column, err.IsWarning ? "warning" : "error", err.ErrorNumber, err.ErrorText);
            Log(msg);
        }

        internal delegate void ClrLog(IntPtr strlog);

    }
}
