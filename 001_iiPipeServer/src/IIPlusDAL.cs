/*
 * Talks to the service and caches what it learns. Other requests send lkey, which only Validate
 * sets, so Validate comes first. Each request is a Hashtable with a "type" field, posted to the
 * one iface address through HtmlCodeHelper.ExecRequest. Replies that list users pass through
 * SetUserInfo, which keeps one UserInfo per dytid and starts a background photo download that
 * fills img later.
 */
using System;
using System.Collections.Generic;
using inc.BaseClass;
using System.Collections;
using System.Net;

namespace iiPipeServer
{
    /// <summary>
    /// Plain holder for one user's profile; img stays null until that user's photo download
    /// succeeds.
    /// </summary>
    public class UserInfo
    {
        private int _uid, _dytid, _age;
        private string _nick, _photo, _desc;
        private byte[] _img;
        private bool _sex;

        public int uid
        {
            get { return _uid; }
            set { _uid = value; }
        }
        public int dytid
        {
            get { return _dytid; }
            set { _dytid = value; }
        }
        public string nick
        {
            get { return _nick; }
            set { _nick = value; }
        }
        public string photo
        {
            get { return _photo; }
            set { _photo = value; }
        }
        public string desc
        {
            get { return _desc; }
            set { _desc = value; }
        }
        public byte[] img
        {
            get { return _img; }
            set { _img = value; }
        }
        public bool sex
        {
            get { return _sex; }
            set { _sex = value; }
        }
        public int age
        {
            get { return _age; }
            set { _age = value; }
        }
    }
    
    class IIPlusDAL
    {
        /// <summary>
        /// lkey and rsakey hold nothing until Validate succeeds; a failed Validate leaves earlier
        /// values in place.
        /// </summary>
        public int dytid;
        public string token, lkey, rsakey;

        /// <summary>
        /// The first reply that lists a dytid wins; later replies never update an existing entry.
        /// </summary>
        private Dictionary<int, UserInfo> UserList;

        private HtmlCodeHelper hch;
        /// <summary>
        /// Keyed by request type; only "getfriend" is stored, and BeFriend removes it.
        /// </summary>
        private Dictionary<string, CLSHashtable> CacheCLS;
        /// <summary>
        /// Read once at construction, so later changes to ServiceUrl do not reach this instance.
        /// </summary>
        private readonly string iface = IIPlusConfig.iface;

        public IIPlusDAL(int _dytid, string _token)
        {
            this.dytid = _dytid;
            this.token = _token;
            hch = new HtmlCodeHelper();
            UserList = new Dictionary<int, UserInfo>();
            CacheCLS = new Dictionary<string, CLSHashtable>();
        }

        public CLSHashtable SetToken(string _token)
        {
            // The token is kept even if the validation that follows fails.
            token = _token;
            return Validate();
        }

        public CLSHashtable GetFriend()
        {
            string type = "getfriend";
            CLSHashtable cht;
            // A succeeded reply is kept until BeFriend changes the friends.
            if (CacheCLS.TryGetValue(type, out cht)) return cht;
            Hashtable ht = new Hashtable();
            ht.Add("lkey", lkey);
            ht.Add("type", type);
            cht = hch.ExecRequest(ht, iface, false);
            SetUserInfo(cht);
            // A failed reply is returned but not cached, so the next call asks again.
            if (cht["Succeed"].ValueBool) CacheCLS[type] = cht;
            return cht;
        }

        /// <summary>
        /// Never cached: each call asks the server, though the users it lists are added only if
        /// they are new.
        /// </summary>
        public CLSHashtable GetFate()
        {
            string type = "getfate";
            CLSHashtable cht;
            Hashtable ht = new Hashtable();
            ht.Add("lkey", lkey);
            ht.Add("type", type);
            cht = hch.ExecRequest(ht, iface, false);
            SetUserInfo(cht);
            return cht;
        }

        /// <summary>
        /// IIPlus.GetUser reads the user from UserList after this, so the user becomes available
        /// only if this reply's list includes them.
        /// </summary>
        public CLSHashtable GetUserInfo(int dytid)
        {
            string type = "getuserinfo";
            CLSHashtable cht;
            Hashtable ht = new Hashtable();
            ht.Add("lkey", lkey);
            ht.Add("type", type);
            ht.Add("dytid", dytid);
            cht = hch.ExecRequest(ht, iface, false);
            SetUserInfo(cht);
            return cht;
        }

        public CLSHashtable SendMail(int dytid, string content)
        {
            string type = "sendmail";
            CLSHashtable cht;
            Hashtable ht = new Hashtable();
            ht.Add("lkey", lkey);
            ht.Add("type", type);
            ht.Add("dytid", dytid);
            ht.Add("content", content);
            cht = hch.ExecRequest(ht, iface, false);
            return cht;
        }

        /// <summary>
        /// The reply is returned as is and not scanned for users.
        /// </summary>
        public CLSHashtable GetNewMailCount()
        {
            Hashtable ht = new Hashtable();
            ht.Add("lkey", lkey);
            ht.Add("type", "getnewmailcount");
            CLSHashtable cht = hch.ExecRequest(ht, iface, false);
            return cht;
        }

        public CLSHashtable Validate()
        {
            Hashtable ht = new Hashtable();
            // The session's dytid goes as "uid" and the token as "code".
            ht.Add("uid", dytid);
            ht.Add("code", token);
            ht.Add("type", "validate");
            CLSHashtable cht = hch.ExecRequest(ht, iface, false);
            if (cht["Succeed"].ValueBool)
            {
                lkey = cht["lkey"].ValueString;
                rsakey = cht["rsakey"].ValueString;
                // Removed so the keys do not reach Succeed handlers through the returned table.
                cht.Remove("lkey");
                cht.Remove("rsakey");
            }
            return cht;
        }

        /// <summary>
        /// Cache lookup only; null when the user has not appeared in any reply yet.
        /// </summary>
        public UserInfo GetUser(int dytid)
        {
            UserInfo user = null;
            if (UserList.ContainsKey(dytid))
            {
                user = UserList[dytid];
            }
            return user;
        }

        public CLSHashtable BeFriend(int dytid)
        {
            string type = "befriend";
            CLSHashtable cht;
            Hashtable ht = new Hashtable();
            ht.Add("lkey", lkey);
            ht.Add("type", type);
            ht.Add("dytid", dytid);
            cht = hch.ExecRequest(ht, iface, false);
            if (cht["Succeed"].ValueBool)
            {
                // Only a succeeded request drops the friend cache, so the next GetFriend asks the
                // server.
                CacheCLS.Remove("getfriend");
            }
            return cht;
        }

        public CLSHashtable BeIIFriend(int dytid)
        {
            string type = "beiifriend";
            CLSHashtable cht;
            Hashtable ht = new Hashtable();
            ht.Add("lkey", lkey);
            ht.Add("type", type);
            ht.Add("dytid", dytid);
            cht = hch.ExecRequest(ht, iface, false);
            return cht;
        }

        public CLSHashtable DealAppII(int dytid, bool agree)
        {
            string type = "dealappii";
            CLSHashtable cht;
            Hashtable ht = new Hashtable();
            ht.Add("lkey", lkey);
            ht.Add("type", type);
            ht.Add("dytid", dytid);
            ht.Add("agree", agree);
            cht = hch.ExecRequest(ht, iface, false);
            return cht;
        }

        public CLSHashtable GetLetterMan(int pagenum)
        {
            string type = "getletterman";
            CLSHashtable cht;
            Hashtable ht = new Hashtable();
            ht.Add("lkey", lkey);
            ht.Add("type", type);
            ht.Add("pagenum", pagenum);
            cht = hch.ExecRequest(ht, iface, false);
            SetUserInfo(cht);
            return cht;
        }

        /// <summary>
        /// The filters are sent as given; users in the returned page are added to the cache if new.
        /// </summary>
        public CLSHashtable Search(string prov, string city, int minage, int maxage, int pagenum)
        {
            string type = "search";
            CLSHashtable cht;
            Hashtable ht = new Hashtable();
            ht.Add("lkey", lkey);
            ht.Add("type", type);
            ht.Add("prov", prov);
            ht.Add("city", city);
            ht.Add("minage", minage);
            ht.Add("maxage", maxage);
            ht.Add("pagenum", pagenum);
            cht = hch.ExecRequest(ht, iface, false);
            SetUserInfo(cht);
            return cht;
        }

        public Dictionary<int, UserInfo> GetUserList()
        {
            return UserList;
        }

        /// <summary>
        /// Every reply passed here is read for a "list" of users. Example: a list holding dytids 7
        /// and 9, where 7 is already known, adds only 9 and, if 9 has a photo, starts its download.
        /// </summary>
        private void SetUserInfo(CLSHashtable cht)
        {
            CLSArrayList cal = cht["list"].ValueCLSArrayList;
            for (int i = 0; i < cal.Count; i++)
            {
                CLSVData item = cal[i];
                int key = item["dytid"].ValueInt;
                if (!UserList.ContainsKey(key))
                {
                    UserInfo user = new UserInfo();
                    user.uid = item["uid"].ValueInt;
                    user.dytid = item["dytid"].ValueInt;
                    user.nick = item["nick"].ValueString;
                    user.photo = item["photo"].ValueString;
                    user.desc = item["desc"].ValueString;
                    user.sex = item["sex"].ValueBool;
                    user.age = item["age"].ValueInt;
                    UserList.Add(key, user);
                    // The download runs in the background; img is filled when it completes.
                    if (!string.IsNullOrEmpty(user.photo)) DownLoadImgAsync(key, user.photo);
                }
            }
        }

        /// <summary>
        /// Blocks until the whole image has arrived and throws if the request fails.
        /// </summary>
        private byte[] DownLoadImg(string url)
        {
            Uri uri = new Uri(url);
            WebClient webc = new WebClient();
            return webc.DownloadData(uri);
        }

        private void DownLoadImgAsync(int dytid, string url)
        {
            Uri uri = new Uri(url);
            WebClient webc = new WebClient();
            webc.DownloadDataCompleted += new DownloadDataCompletedEventHandler(webclient_DownloadDataCompleted);
            // dytid travels as the user state, so the completion handler knows whose image
            // arrived.
            webc.DownloadDataAsync(uri, dytid);
        }

        private void webclient_DownloadDataCompleted(object sender, DownloadDataCompletedEventArgs e)
        {
            int dytid = (int)e.UserState;
            // The user is in UserList, since SetUserInfo adds it before starting the download.
            UserInfo user = GetUser(dytid);
            // Result throws when the download failed; the user then keeps no image.
            if (e.Error == null) user.img = e.Result;
        }
    }
}
