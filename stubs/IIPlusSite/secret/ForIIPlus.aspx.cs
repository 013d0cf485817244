// Stand-in for the site's web service (stubs/IIPlusSite): the interface page that IIPlusDAL calls,
// with "type" choosing the call. Every answer is a CLSInterfaceReturn text.
using System;
using System.Collections.Generic;
using System.Linq;
using inc.BaseClass;

namespace IIPlusSite
{
    public class ForIIPlus : SitePage
    {
        private const int PageSize = 10;

        public override void AFunc_Init()
        {
            TIs接口页 = true;
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            EndFor(Answer(Store.Instance, this["type"]));
        }

        private CLSInterfaceReturn Answer(Store store, string type)
        {
            if (type == "validate")
            {
                CLSHashtable user = store.User(Int("uid"));
                if (user == null || user["code"].ValueString != (string)this["code"]) return Fail("用户或验证码错误");
                CLSInterfaceReturn ok = Ok("验证成功");
                ok.CHT_RC.Set("lkey", store.Login(user)).Set("rsakey", inc.Config.GUID);
                return ok;
            }
            CLSHashtable me = Me;
            if (me == null) return Fail("请先验证");
            int my = Store.Id(me);
            CLSHashtable other = store.User(Int("dytid"));
            switch (type)
            {
                case "getfriend":
                    return List(store.Users.FindAll(u => store.Friends.Contains(Store.Pair(my, Store.Id(u)))), 0);
                case "getfate":
                    return List(store.Users.FindAll(u => Store.Id(u) != my && u["sex"].ValueBool != me["sex"].ValueBool
                        && !store.Friends.Contains(Store.Pair(my, Store.Id(u)))), 0);
                case "getletterman":
                    IEnumerable<int> senders = store.Mails.Where(m => m["to"].ValueInt == my).Reverse().Select(m => m["from"].ValueInt).Distinct();
                    return List(senders.Select(store.User).Where(u => u != null).ToList(), Int("pagenum"));
                case "search":
                    string prov = this["prov"], city = this["city"];
                    int minage = Int("minage"), maxage = Int("maxage");
                    return List(store.Users.FindAll(u => Store.Id(u) != my
                        && (prov == "" || u["prov"].ValueString == prov) && (city == "" || u["city"].ValueString == city)
                        && (minage <= 0 || u["age"].ValueInt >= minage) && (maxage <= 0 || u["age"].ValueInt <= maxage)), Int("pagenum"));
                case "getuserinfo":
                    return other == null ? Fail("用户不存在") : List(new List<CLSHashtable> { other }, 0);
                case "sendmail":
                    if (other == null) return Fail("收信人不存在");
                    if (((string)this["content"]).Trim() == "") return Fail("私信内容不能为空");
                    store.AddMail(my, Store.Id(other), this["content"]);
                    return Ok("发送成功");
                case "getnewmailcount":
                    int count = store.Mails.Count(m => m["to"].ValueInt == my && !m["read"].ValueBool);
                    CLSInterfaceReturn ret = Ok(count.ToString());
                    ret.CHT_RC.Set("count", count);
                    return ret;
                case "befriend":
                    if (other == null || other == me) return Fail("用户不存在");
                    store.Friends.Add(Store.Pair(my, Store.Id(other)));
                    return Ok("已加为好友");
                case "beiifriend":
                    if (other == null || other == me) return Fail("用户不存在");
                    store.Applications.Add(Store.Pair(my, Store.Id(other)));
                    return Ok("申请已发出");
                case "dealappii":
                    if (other == null || !store.Applications.Remove(Store.Pair(Store.Id(other), my))) return Fail("没有该用户的申请");
                    bool agree = new CLSVData((string)this["agree"]).ValueBool;
                    if (agree)
                    {
                        store.Friends.Add(Store.Pair(my, Store.Id(other)));
                        store.Friends.Add(Store.Pair(Store.Id(other), my));
                    }
                    return Ok(agree ? "已同意" : "已拒绝");
            }
            return Fail("未知的请求类型 " + type);
        }

        /// <summary>
        /// The users, page pagenum of them (10 a page) when pagenum is above 0, in the fields that
        /// IIPlusDAL.SetUserInfo reads.
        /// </summary>
        private CLSInterfaceReturn List(List<CLSHashtable> users, int pagenum)
        {
            if (pagenum > 0) users = users.Skip((pagenum - 1) * PageSize).Take(PageSize).ToList();
            string site = Request.Url.GetLeftPart(UriPartial.Authority) + "/";
            CLSArrayList list = new CLSArrayList();
            foreach (CLSHashtable u in users)
            {
                list.Add(new CLSHashtable().Set("dytid", u["dytid"].ValueInt).Set("uid", u["uid"].ValueInt).Set("nick", u["nick"].ValueString)
                    .Set("photo", site + u["photo"].ValueString).Set("desc", u["desc"].ValueString).Set("sex", u["sex"].ValueBool).Set("age", u["age"].ValueInt));
            }
            CLSInterfaceReturn ret = Ok("");
            ret.CHT_RC.Set("list", list);
            return ret;
        }
    }
}
