// Stand-in for the site's web service (stubs/IIPlusSite): its settings, its data and the base of
// its pages. The data is kept in memory while the host runs; the first users, friends and mails
// come from the JSON file webconfig/IIPlusSite/1/lv1/ini_lv1_IIPlusSite.config, read as CHT_INI.
using System;
using System.Collections.Generic;
using inc;
using inc.BaseClass;
using incbase;
using incbase.Ini;

namespace IIPlusSite
{
    public class SiteSys : SysBase
    {
        public static readonly SiteSys Instance = new SiteSys();

        public override int ServerCode { get { return 1; } }
        public override string ProjectName { get { return "IIPlusSite"; } }
        /// <summary>
        /// None: the stand-in keeps its data in memory.
        /// </summary>
        public override ConfigBase.DatabaseBase DBDefault { get { return null; } }
        /// <summary>
        /// Debug: the config files lie under the site root.
        /// </summary>
        public override bool IsDebug { get { return true; } }
        public override void Func_Init() { }
    }

    /// <summary>
    /// Users (dytid, uid, code, nick, photo, desc, sex, age, prov, city, account, password), mails
    /// (id, from, to, content, time, read), friends ("a>b": b is a friend of a), applications
    /// ("a>b": a asked to be b's friend) and the lkeys of the validated users.
    /// </summary>
    public class Store
    {
        private static Store instance;
        public readonly List<CLSHashtable> Users = new List<CLSHashtable>();
        public readonly List<CLSHashtable> Mails = new List<CLSHashtable>();
        public readonly HashSet<string> Friends = new HashSet<string>();
        public readonly HashSet<string> Applications = new HashSet<string>();
        private readonly Dictionary<string, int> lkeys = new Dictionary<string, int>();

        public static Store Instance
        {
            get
            {
                if (instance == null) instance = new Store(SiteSys.Instance.CHT_INI);
                return instance;
            }
        }

        private Store(CLSHashtable ini)
        {
            foreach (CLSVData u in ini["users"].ValueCLSArrayList)
                Users.Add((CLSHashtable)u.Value);
            foreach (CLSVData f in ini["friends"].ValueCLSArrayList)
                Friends.Add(Pair(f.ValueCLSArrayList[0].ValueInt, f.ValueCLSArrayList[1].ValueInt));
            foreach (CLSVData m in ini["mails"].ValueCLSArrayList)
                AddMail(m["from"].ValueInt, m["to"].ValueInt, m["content"].ValueString).Set("time", m["time"].ValueString);
        }

        public static string Pair(int a, int b)
        {
            return a + ">" + b;
        }

        public static int Id(CLSHashtable user)
        {
            return user["dytid"].ValueInt;
        }

        public CLSHashtable User(int dytid)
        {
            return Users.Find(u => Id(u) == dytid);
        }

        /// <summary>
        /// The user's nick; "" for an unknown user.
        /// </summary>
        public string Nick(int dytid)
        {
            CLSHashtable user = User(dytid);
            return user == null ? "" : user["nick"].ValueString;
        }

        public CLSHashtable UserOfLkey(string lkey)
        {
            int dytid;
            return lkey != null && lkeys.TryGetValue(lkey, out dytid) ? User(dytid) : null;
        }

        /// <summary>
        /// A new lkey for the user.
        /// </summary>
        public string Login(CLSHashtable user)
        {
            string lkey = Config.GUID;
            lkeys[lkey] = Id(user);
            return lkey;
        }

        public CLSHashtable AddMail(int from, int to, string content)
        {
            CLSHashtable mail = new CLSHashtable().Set("id", Mails.Count + 1).Set("from", from).Set("to", to)
                .Set("content", content).Set("time", DateTime.Now.ToString("yyyy-MM-dd HH:mm")).Set("read", false);
            Mails.Add(mail);
            return mail;
        }
    }

    /// <summary>
    /// The site's pages: the request's user comes from its lkey.
    /// </summary>
    public abstract class SitePage : PageClassBaseWeb
    {
        public override void AFOperator_OnException(Exception es, object sender, object args)
        {
            throw es;
        }

        public override ConfigBase.DatabaseBase AFDBDefault
        {
            get { return SiteSys.Instance.DBDefault; }
        }

        public override bool AFIsLogin
        {
            get { return Me != null; }
        }

        public override string AFGetTemplatePath(string TPLName)
        {
            return "~/tpl/" + TPLName + ".html";
        }

        protected CLSHashtable Me
        {
            get { return Store.Instance.UserOfLkey(this["lkey"]); }
        }

        /// <summary>
        /// The request's value as a number; -1 when it is not one.
        /// </summary>
        protected int Int(string name)
        {
            return FuncClassBase.Convert_Int32(this[name]);
        }

        protected static CLSInterfaceReturn Ok(string message)
        {
            return new CLSInterfaceReturn().initWithArgs(true, 0, message);
        }

        protected static CLSInterfaceReturn Fail(string message)
        {
            return new CLSInterfaceReturn().initWithArgs(false, 1, message);
        }
    }
}
