// Stand-in for the passport service (stubs/IIPlusSite): answers CLSIfaceURS.Func_CheckPass
// (act=checkpass, passport, encrypt, gatesrc, acct, pass) against the site's users.
using System;
using inc.BaseClass;
using incbase;

namespace IIPlusSite
{
    public class CheckPass : SitePage
    {
        public override void AFunc_Init()
        {
            TIs接口页 = true;
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            if ((string)this["act"] != "checkpass")
                EndFor(Fail("未知的操作"));
            string acct = this["acct"];
            // With encrypt True the password comes as its md5.
            string pass = (string)this["encrypt"] == "True" ? ((string)this["pass"]).ToLower() : FuncClassBase.MD5(this["pass"]);
            CLSHashtable user = Store.Instance.Users.Find(u => acct != "" && u["account"].ValueString == acct && FuncClassBase.MD5(u["password"].ValueString) == pass);
            if (user == null)
                EndFor(Fail("帐号或密码错误"));
            CLSInterfaceReturn ok = Ok("");
            ok.CHT_RC.Set("uid", user["uid"].ValueInt).Set("dytid", user["dytid"].ValueInt);
            EndFor(ok);
        }
    }
}
