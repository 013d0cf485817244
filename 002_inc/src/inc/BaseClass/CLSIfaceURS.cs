/*
 * Sends a password check as a remote call and holds the configuration it needs. SqlClassLite wraps
 * a Hashtable whose lookups never return null. CLSIfaceURS must get its URL, gatesrc and passport
 * from initWithConfig before Func_CheckPass runs.
 */
using System;
using System.Collections;
using System.Text;

namespace inc.BaseClass
{
    public class SqlClassLite {
        public OperatorClass Operator;
        public Hashtable HT_Data;
        public SqlClassLite(OperatorClass Operator, Hashtable HT_Data) { this.Operator = Operator; this.HT_Data = HT_Data; }
        /// <summary>
        /// A missing key yields an empty string, so callers cannot tell an absent key from a stored
        /// empty one.
        /// </summary>
        public object this[string key] { get { if (HT_Data.ContainsKey(key)) return HT_Data[key]; else return ""; } }
        public object CLSGetValue(string key) { return this[key]; }
    }
    public class CLSIfaceURS:CLSInterfaceRemote
    {
        protected override string Url { get { return urliface; } }
        private string gatesrc = "";
        private string passport = "";
        private string urliface = "";

        public CLSIfaceURS() { }

        /// <summary>
        /// Returns this so a call can chain straight into Func_CheckPass.
        /// </summary>
        public CLSIfaceURS initWithConfig(string urliface,string gatesrc, string passport) { this.urliface = urliface; this.gatesrc = gatesrc; this.passport = passport; return this; }
        public CLSIfaceURS Func_CheckPass(string ip, bool passisencrypt, string acct, string pass)
        {
            // Plain passwords are hashed here, which is why "encrypt" is always sent as "True".
            if (!passisencrypt) pass = md5(pass);
            // The flat array alternates parameter name, then value.
            object[] args = new object[]{
                "act", "checkpass",
                "passport", passport,
                "encrypt","True",
                "gatesrc",gatesrc,
                "acct",acct,
                "pass",pass
            };
            return (CLSIfaceURS)ExecGet(args);
        }

        public string md5(string toCryString) {
            var md5 = new System.Security.Cryptography.MD5CryptoServiceProvider();
            // The 16 hash bytes become lowercase hex with hyphens removed. Input bytes come from
            // the system default encoding, so non-ASCII text can hash differently between
            // machines.
            return BitConverter.ToString(md5.ComputeHash(System.Text.Encoding.Default.GetBytes(toCryString))).Replace("-", "").ToLower();
        }
    }
}
