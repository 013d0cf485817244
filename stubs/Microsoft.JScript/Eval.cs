// Stand-in for the .NET Framework's Microsoft.JScript assembly, which Mono does not ship.
// It holds only what CLSTemplate calls: VsaEngine.CreateEngine() and Eval.JScriptEvaluate(),
// and hands each evaluation on to the Jint JavaScript interpreter.
namespace Microsoft.JScript.Vsa
{
    public class VsaEngine
    {
        internal readonly Jint.Engine Engine = new Jint.Engine();

        public static VsaEngine CreateEngine()
        {
            return new VsaEngine();
        }
    }
}

namespace Microsoft.JScript
{
    public class Eval
    {
        /// <summary>
        /// Runs the script and returns its completion value as a plain .NET value: a bool for a
        /// comparison, a double for a number, a string for text, null for undefined.
        /// </summary>
        public static object JScriptEvaluate(object source, Vsa.VsaEngine engine)
        {
            return engine.Engine.Execute(string.Concat(source)).GetCompletionValue().ToObject();
        }
    }
}
