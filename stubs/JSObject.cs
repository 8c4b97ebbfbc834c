// Stand-in for Microsoft.JScript (Windows only): the script object that Session.Data holds.
namespace Microsoft.JScript {

    /// <summary>
    /// A script object
    /// </summary>
    public class JSObject {
    }
}
