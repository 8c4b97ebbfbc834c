using System.IO;
using Xunit;

namespace WelmeTor.Tests {

    public class SessionTests : SetupTest {
        [Fact]
        public void HostReceivesStepLogAndUserMessage() {
            Sib.CreateDir(Path.Combine(dir, "logged"));
            session.UserMessage("hello");
            Assert.Contains("create dir: " + Path.Combine(dir, "logged"), Lines);
            Assert.Contains("->mb!hello", Lines);
        }

        [Fact]
        public void ActionResultsAreKeptByNameAndIndex() {
            Assert.Null(session.LastActionResult);
            Sib.ExecuteProcess("/bin/echo", "first");
            Sib.ExecuteProcessNoWait("/bin/true");
            Assert.Equal("\nfirst", session.GetActionResult("ExecuteProcess").Out);
            Assert.Equal(259, session.GetActionResult(1).ExitCode);
            Assert.Null(session.GetActionResult(2));
            Assert.Equal("ExecuteProcessNoWait", session.LastActionResult.ActionName);
        }

        [Fact]
        public void EvaluatingSessionGivesEmptyResult() {
            CaProxy.IsEvaluate = true;
            try {
                Assert.Equal(0, session.LastActionResult.ExitCode);
            } finally {
                CaProxy.IsEvaluate = false;
            }
        }
    }
}
