/*
 * Base ASP.NET page that owns the database operator and disposes it at PreRenderComplete, on
 * Dispose and before each redirect. It also offers a per-page Random created on first use and the
 * client address as an int. Its redirects go to the error or message page under baseurl, with the
 * message kept in Session.
 */
using System;
using System.Web;
using System.Web.UI;
using incbase;

namespace incbase.BaseClass {
    public class PageClassBase : Page {
        protected OperatorClassBase OperatorBase;
        private Random rand = null;

        /// <summary>
        /// 获取用户连接的IP
        /// </summary>
        public int IP_Int32 {
            get {
                return FuncClassBase.ip2long(Request.UserHostAddress);
            }
        }

        public Random Rand {
            get {
                if (rand == null)
                    rand = new Random();
                return rand;
            }
        }

        protected bool debug = true;
        // Rooted at the site that serves the page, whatever its host.
        protected string baseurl = "/AI/";
        /// <summary>
        /// Both are relative to baseurl, giving "/AI/func/errormsg.aspx" and "/AI/func/msg.aspx".
        /// </summary>
        protected string errorurl = "func/errormsg.aspx";
        protected string msgurl = "func/msg.aspx";

        public PageClassBase() {
            PreRenderComplete += new EventHandler(PageClassBase_PreRenderComplete);
        }

        public string ErrorUrl {
            get { return (baseurl + errorurl); }
        }

        public string MsgUrl {
            get { return (baseurl + msgurl); }
        }

        void PageClassBase_PreRenderComplete(object sender, EventArgs e) {
            // PreRenderComplete comes before Render, so the operator is already disposed when the
            // page renders.
            if (OperatorBase != null)
                OperatorBase.Dispose();
        }

        /// <summary>
        /// 释放数据库连接和资源
        /// </summary>
        public override void Dispose() {
            if (OperatorBase != null)
                OperatorBase.Dispose();
            base.Dispose();
        }

        /// <summary>
        /// 错误跳转
        /// </summary>
        public void ErrorRedirect(string code, string message, string from) {
            if (OperatorBase != null)
                OperatorBase.Dispose();
            // The message travels in Session, not in the URL. Example: ErrorRedirect("404", "x",
            // "/a?b=1") goes to "/AI/func/errormsg.aspx?code=404&from=%2fa%3fb%3d1", and an empty
            // from adds no parameter.
            Session["message"] = message;
            // Response.Redirect with one argument also ends the response, so code after these
            // calls does not run.
            Response.Redirect(ErrorUrl + "?code=" + code + (from == "" ? "" : "&from=" + HttpUtility.UrlEncode(from)));
        }

        /// <summary>
        /// 正确跳转
        /// </summary>
        public void MsgRedirect(int code, string message, string from) {
            if (OperatorBase != null)
                OperatorBase.Dispose();
            Session["message"] = message;
            Response.Redirect(MsgUrl + "?code=" + code + (from == "" ? "" : "&from=" + HttpUtility.UrlEncode(from)));
        }

        public void ErrorRedirect(string code) {
            ErrorRedirect(code, "", "");
        }

        public void ErrorRedirect(int code) {
            ErrorRedirect(code.ToString(), "", "");
        }

        public void ErrorRedirect(int code, string message) {
            ErrorRedirect(code.ToString(), message, "");
        }

    }
}
