// Stand-in for the site's web service (stubs/IIPlusSite): the mail pages that form_mail and
// form_checkmail show, rendered by CLSTemplate from tpl/maillist.html and tpl/mailone.html.
using System;
using inc.BaseClass;

namespace IIPlusSite
{
    /// <summary>
    /// The mails to the lkey's user, newest first.
    /// </summary>
    public class MailList : SitePage
    {
        public override void AFunc_Init()
        {
            AFSetTPLName("maillist");
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            CLSHashtable me = Me;
            if (me == null)
            {
                retforcomm(false, 1, "请先验证");
                return;
            }
            CLSArrayList list = new CLSArrayList();
            for (int i = Store.Instance.Mails.Count - 1; i >= 0; i--)
            {
                CLSHashtable mail = Store.Instance.Mails[i];
                if (mail["to"].ValueInt != Store.Id(me)) continue;
                list.Add(new CLSHashtable().Set("id", mail["id"].ValueInt).Set("nick", Store.Instance.Nick(mail["from"].ValueInt))
                    .Set("content", mail["content"].ValueString).Set("time", mail["time"].ValueString).Set("read", mail["read"].ValueBool));
            }
            TPL.Set("list", list).Set("count", list.Count);
        }
    }

    /// <summary>
    /// One mail (mailid) to or from the lkey's user; shown to its receiver, it is marked read.
    /// </summary>
    public class MailOne : SitePage
    {
        public override void AFunc_Init()
        {
            AFSetTPLName("mailone");
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            CLSHashtable me = Me;
            int mailid = Int("mailid");
            CLSHashtable mail = me == null || mailid < 1 || mailid > Store.Instance.Mails.Count ? null : Store.Instance.Mails[mailid - 1];
            if (mail == null || (mail["to"].ValueInt != Store.Id(me) && mail["from"].ValueInt != Store.Id(me)))
            {
                retforcomm(false, 1, "私信不存在");
                return;
            }
            if (mail["to"].ValueInt == Store.Id(me)) mail.Set("read", true);
            TPL.Set("nick", Store.Instance.Nick(mail["from"].ValueInt)).Set("content", mail["content"].ValueString).Set("time", mail["time"].ValueString);
        }
    }
}
