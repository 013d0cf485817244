using System;
using System.IO;
using inc.BaseClass;

namespace iiPipeServer
{
    /// <summary>
    /// The program's settings, read by Load from iiPipeServer.config beside the exe.
    /// </summary>
    public class Config
    {
        public static readonly Config Instance = new Config();

        /// <summary>
        /// The site's base address, without a trailing slash.
        /// </summary>
        public string ServiceUrl = "";

        public void Load()
        {
            CLSHashtable cht = CLSHashtable.ParseByNSFile(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "iiPipeServer.config"));
            ServiceUrl = cht["ServiceUrl"].ValueString.TrimEnd('/');
        }
    }
}
