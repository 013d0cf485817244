using System.Collections;
using System.Collections.Generic;
using System.Web;

namespace inc.BaseClass {
    /// <summary>
    /// Sends a table of values to an interface URL and reads its reply through CLSInterfaceReturn.
    /// </summary>
    public class HtmlCodeHelper {
        public static string UrlEncode(string str) {
            return HttpUtility.UrlEncode(str);
        }

        /// <summary>
        /// The values go as a URL-encoded query string (ispost false) or as a posted form (true);
        /// the reply comes back as its table, an error status's reply too. A request that gets no
        /// reply, or a reply that is not a table, throws to the caller.
        /// </summary>
        public CLSHashtable ExecRequest(Hashtable values, string url, bool ispost) {
            CLSInterfaceReturn cir = new CLSInterfaceReturn();
            if (ispost) {
                List<object> args = new List<object>();
                foreach (DictionaryEntry de in values) {
                    args.Add(de.Key);
                    args.Add(de.Value);
                }
                cir.SetUploadValues(args.ToArray()).initWithContentsOfURL(url);
            } else {
                List<string> pairs = new List<string>();
                foreach (DictionaryEntry de in values)
                    pairs.Add(UrlEncode(de.Key.ToString()) + "=" + UrlEncode(string.Concat(de.Value)));
                cir.MGet.initWithContentsOfURL(url + "?" + string.Join("&", pairs.ToArray()));
            }
            return cir.CHT_RC;
        }
    }
}
