/*
 * Loads the configuration, then serves the named pipe iiPipe on the local machine, which "."
 * denotes, with a 1024-byte buffer.
 */
using inc.BaseClass;

namespace iiPipeServer
{
    class Program
    {
        static void Main(string[] args)
        {
            Config.Instance.Load();
            string server = ".";
            string name = "iiPipe";
            string pipename = @"\\" + server + @"\pipe\" + name;
            int bufferSize = 1024;
            NativeNamedPipeServer PServer = new NativeNamedPipeServer(pipename, bufferSize);
            PServer.Run();
        }
    }
}
