/*
 * Base for console programs that take arguments as key:value pairs. Lib_ReadArgs stores the pairs,
 * and Lib_GetArg and _ read them back, giving an empty string for a missing key. The log overloads
 * stamp each line with the time and print it. When LogToFile is set, they also append the line to
 * a monthly file under log\.
 */
using System;
using System.Collections;
using System.IO;

namespace inc.BaseClass
{
    /// <summary>
    /// 标准的主程序，从控制台读取参数
    /// </summary>
    public abstract class MainClass
    {
        private Hashtable ht_args = new Hashtable();
        public MainClass()     {     }
        public MainClass(string[] args) {
            Lib_ReadArgs(args);
        }
        public void Lib_ReadArgs(string[] args) {
            foreach (string arg in args) {
                // Only the first colon splits, so "path:c:\x" gives key path and value c:\x.
                // Arguments without a colon are skipped, and a repeated key keeps its first value.
                int j = arg.IndexOf(":");
                if (j == -1) continue;
                string key = arg.Substring(0, j);
                string value = arg.Substring(j + 1, arg.Length - j - 1);
                if (!ht_args.ContainsKey(key))
                {
                    ht_args.Add(key, value);
                    if(LogAuto) log(string.Format("readargs {0},{1}", key, value));
                }
            }
        }
        public string Lib_GetArg(string key) { object o= ht_args[key]; return o==null?"":(string)o; }
        public CLSObject _(string key) { return (CLSObject)Lib_GetArg(key); }
        public MainClass initWithArgs(string[] args) { Lib_ReadArgs(args); return this; }
        public void log(string str) { log(false, str); }
        public void log(bool error, string str) {
            string ext = (string)_("extlog");
            if (ext != "") ext = "_" + ext;
            string errorext = error?"_error":"";
            string line = string.Format("{0} {1}", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), str);
            Console.WriteLine(line);
            if (LogToFile) { 
                string path = "log\\";
                // With extlog svc, an error line goes to a file named like
                // log\yyyyMM_error_svc.txt. The log folder must already exist, because
                // File.AppendText does not create folders.
                string filename = String.Format("{0}{1}{2}{3}.txt", path,DateTime.Now.ToString("yyyyMM"),errorext,ext);
                StreamWriter sw = File.AppendText(filename);
                try
                {
                    sw.WriteLine(line);
                    sw.Close();
                }
                finally {
                    if (sw != null) sw.Dispose();
                }
            }
        }
        public void logerror(string format, params object[] args) { log(true, format, args); }
        public void logerror(string str) { log(true, str); }
        public void log(string format, params object[] args) { log(false, format, args); }
        public void log(bool error, string format, params object[] args) { string str = string.Format(format, args); log(error, str); }
        public virtual void Main() { }
        public Boolean LogAuto = false;
        public Boolean LogToFile = true;
    }
}
