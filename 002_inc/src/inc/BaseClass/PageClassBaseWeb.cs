/*
 * Base for web pages that reads request values by key, ends responses in several formats, and
 * renders either normally or through a template. Operator builds the database operator on first
 * use from the abstract AFDBDefault. PageMode steers retforcomm: interface pages answer with XML,
 * D2 pages with a "code|key=value&..." line, and template pages fill TPL and switch to the "info"
 * template. Render later transforms that template instead of rendering the page's controls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Text;
using incbase;
using incbase.BaseClass;

namespace inc.BaseClass {
    public abstract class PageClassBaseWeb : PageClassBase {

        public abstract void AFOperator_OnException(Exception es, Object sender, object args);
        public abstract void AFunc_Init();
        /// <summary>
        /// Connection settings for the operator that Operator creates on first use.
        /// </summary>
        public abstract ConfigBase.DatabaseBase AFDBDefault { get; }
        public abstract bool AFIsLogin { get; }

        /// <summary>
        /// 供OperateClass对象隐式转换
        /// </summary>
        public static implicit operator OperatorClass(PageClassBaseWeb value) {
            // Reading Operator here creates the operator if it does not exist yet, so a page can
            // be passed wherever an OperatorClass is expected.
            return value.Operator;
        }

        /// <summary>
        /// Default for the endResponse argument of the retforcomm overloads that do not take one;
        /// when false, retforcomm only returns Succeed and writes nothing.
        /// </summary>
        protected bool IsAutoRedir = true; // 自动决定end

        /// <summary>
        /// Name handed to AFGetTemplatePath by Render when the page is in template mode; retforinfo
        /// sets it to "info".
        /// </summary>
        public string TPLName = "";

        /// <summary>
        /// Backing table for TPL, the data passed to CLSTemplate.Transform in Render.
        /// </summary>
        private inc.BaseClass.CLSHashtable _cht = new inc.BaseClass.CLSHashtable();

        protected static readonly int PAGETYPE_NORMAL = 1;
        protected static readonly int PAGETYPE_TEMPLATE = 2;
        protected static readonly int PAGETYPE_INTERFACE = 3;
        protected static readonly int PAGETYPE_INTERFACED2 = 4;

        /// <summary>
        /// 当前页面类型 1:普通  2:模板  3:接口  4:接口D2
        /// </summary>
        public int PageMode = PAGETYPE_NORMAL;

        public PageClassBaseWeb() {
            // Because AFunc_Init is abstract and called here, it runs after derived field
            // initializers but before any derived constructor body.
            AFunc_Init();
        }

        public OperatorClass Operator {
            get {
                // Created once per page; PageClassBase disposes OperatorBase at PreRenderComplete,
                // on Dispose and before its redirects.
                if (OperatorBase == null) {
                    OperatorBase = new OperatorClass(AFDBDefault);
                    OperatorBase.OnException += new OperatorClassBase.EventOnException(AFOperator_OnException);
                    OperatorBase.OPage = this;
                }
                return (OperatorClass)OperatorBase;
            }
        }

        /// <summary>
        /// The base version returns an empty path; Render wraps whatever this returns as "{include
        /// path}".
        /// </summary>
        public virtual string AFGetTemplatePath(string TPLName) {
            return "";
        }

        #region 结束响应（替代Response.End();）

        #region 多种方式直接调用

        protected void EndFor(string str) {
            Response.Write(str);
            // Response.End stops the rest of the page from running, so nothing after an EndFor
            // call executes.
            Response.End();
        }

        protected void EndFor(object obj) {
            EndFor(obj == null ? "null" : obj.ToString());
        }

        protected void EndFor(CLSInterfaceReturn clsift) {
            // Marks the body as UTF-8 XML before writing the interface return's string form.
            Response.ContentType = "text/xml";
            Response.ContentEncoding = System.Text.Encoding.UTF8;
            EndFor(clsift.ToString());
        }

        /// <summary>
        /// 以CLSInterfaceReturn接口方式结束响应
        /// </summary>
        /// <param name="Succeed">是否成功</param>
        /// <param name="Code">错误代码</param>
        /// <param name="Message">错误信息</param>
        /// <returns>是否成功</returns>
        protected bool EndForCIR(bool Succeed, int Code, string Message) {
            EndFor(new inc.BaseClass.CLSInterfaceReturn().initWithArgs(Succeed, Code, Message));
            return Succeed;
        }

        /// <summary>
        /// Writes the code, then "|" and key=value pairs joined by "&amp;" from alternating key and
        /// value arguments; an odd argument count throws. Example: EndForD2(0, "id", 5, "msg",
        /// "ok") writes "0|id=5&amp;msg=ok", and EndForD2(3) writes just "3".
        /// </summary>
        public void EndForD2(int code, params object[] args) {
            if (args.Length % 2 != 0)
                throw new Exception("EndForD2 参数数量不正确");

            var sb = new StringBuilder();
            sb.Append(code);

            if (args.Length > 0)
                sb.Append("|");

            for (int i = 0; i < args.Length; i += 2) {
                if (i != 0) sb.Append("&");
                // Keys go through ToString, so a null key throws; string.Format writes a null
                // value as empty.
                string key = args[i].ToString();
                object val = args[i + 1];
                sb.Append(string.Format("{0}={1}", key, val));
            }

            EndFor(sb.ToString());
        }

        #endregion

        #region 通过QS、FROM... 快速赋值

        protected CLSObject _(string key) {
            return this[key];
        }

        /// <summary>
        /// 一个键值快速取值
        /// </summary>
        public CLSObject this[string key] {
            // Keys are "source,name" with source qs, form, rqs or *, or a bare name meaning "*".
            // Example: "qs,id" reads only the query string; "a|b" tries a in the query string then
            // the form, then b, and the first non-empty value wins. More than one comma or an
            // unknown source yields an empty string.
            get {
                // 键值拆分
                string[] args = key.Split(',');

                // 拆分whereis
                if (args.Length == 1) args = new string[2] { "*", key };

                // 过滤非法参数
                if (args.Length != 2)
                    return "";

                string name = args[1];
                string whereis = args[0]; // form/qs/*
                string value = "";

                switch (whereis) {
                    case "qs":
                        value = FuncClassBase.Page_GetQS(this, name);
                        break;
                    case "form":
                        value = FuncClassBase.Page_GetForm(this, name);
                        break;
                    case "rqs":
                        value = FuncClassBase.Page_GetRawQS(this, name);
                        break;
                    case "*":
                        foreach (string k in name.Split('|')) {
                            value = FuncClassBase.Page_GetQS(this, k);
                            if (value == "") value = FuncClassBase.Page_GetForm(this, k);
                            if (value != "") break;
                        } break;
                    default:
                        value = ""; break;
                }

                return value;
            }
        }

        #endregion

        #endregion

        #region 模板中直接操作

        /// <summary>
        /// Values a template page exposes to CLSTemplate.Transform in Render; retforcomm and
        /// retforinfo write jump and message entries into it.
        /// </summary>
        public CLSHashtable TPL {
            get { return _cht; }
        }

        /// <summary>
        /// These four properties are the template-facing view of PageMode; at most one reads true,
        /// since each compares with a different constant.
        /// </summary>
        public bool TIs普通页 {
            get {
                return PageMode == PAGETYPE_NORMAL;
            }
            set {
                PageMode = PAGETYPE_NORMAL;
            }
        }

        public bool TIs模板页 {
            get {
                return PageMode == PAGETYPE_TEMPLATE;
            }
            set {
                PageMode = PAGETYPE_TEMPLATE;
            }
        }

        public bool TIs接口页 {
            get {
                return PageMode == PAGETYPE_INTERFACE;
            }
            set {
                PageMode = PAGETYPE_INTERFACE;
            }
        }

        public bool TIs接口页D2 {
            get {
                return PageMode == PAGETYPE_INTERFACED2;
            }
            set {
                PageMode = PAGETYPE_INTERFACED2;
            }
        }

        /// <summary>
        /// 设置模板名称
        /// </summary>
        public void AFSetTPLName(string TPLName) {
            // An empty name leaves the page a normal one; the mode setters ignore their value.
            PageMode = TPLName.Length > 0 ? PAGETYPE_TEMPLATE : PAGETYPE_NORMAL;
            this.TPLName = TPLName;
        }

        /// <summary>
        /// 结束并设定页面为 接口类型
        /// </summary>
        public void AFSetInterface() {
            // Only switches PageMode; the response ends later, when retforcomm or an EndFor method
            // runs.
            TIs接口页 = true;
        }

        #endregion

        #region 直接返回调用

        /// <summary>
        /// Overloads without endResponse use IsAutoRedir, except the jump overload below, which
        /// always passes true.
        /// </summary>
        protected bool retforcomm(bool Succeed, int Code, string Message) {
            return retforcomm(IsAutoRedir, Succeed, Code, Message, null, "", "");
        }
        protected bool retforcomm(bool endResponse, bool Succeed, int Code, string Message) {
            return retforcomm(endResponse, Succeed, Code, Message, null, "", "");
        }
        protected bool retforcomm(bool Succeed, int Code, string Message, string jumpname, string jumpurl) {
            return retforcomm(true, Succeed, Code, Message, null, jumpname, jumpurl);
        }
        protected bool retforcomm(bool Succeed, int Code, string Message, CLSHashtable cht_rcdata, string jumpname, string jumpurl) {
            return retforcomm(IsAutoRedir, Succeed, Code, Message, cht_rcdata, jumpname, jumpurl);
        }

        /// <summary>
        /// 通用返回函数 Web专有 可以直接输出信息
        /// </summary>
        /// <param name="Succeed">是否成功</param>
        /// <param name="Code">代码</param>
        /// <param name="Message">消息</param>
        /// <param name="cht_rcdata">程序需返回数据</param>
        /// <param name="jumpname">如果需要跳转 取值名称</param>
        /// <param name="jumpurl">如果需要跳转 目标链接</param>
        /// <param name="endResponse">不使用接口返回时也不输出消息</param>
        /// <returns>是否成功</returns>
        protected bool retforcomm(bool endResponse, bool Succeed, int Code, string Message, CLSHashtable cht_rcdata, string jumpname, string jumpurl) {
            // With endResponse false, or on a normal page, this only returns Succeed. Interface
            // pages end with XML carrying cht_rcdata as "extdata", D2 pages end with every
            // cht_rcdata pair plus a final msg pair, and template pages go through retforinfo.
            if (!endResponse) {
                return Succeed;
            }
            else if (TIs接口页) { // 接口类型页面
                var retinterface = new inc.BaseClass.CLSInterfaceReturn().initWithArgs(Succeed, Code, Message);
                // 加入 extdata
                if (cht_rcdata != null)
                    retinterface.CHT_RC["extdata"] = cht_rcdata;
                EndFor(retinterface);
            }
            else if (TIs接口页D2) {

                var list = new List<Object>();
                if (cht_rcdata != null) {
                    // Pairs follow KeyArray order, so cht_rcdata {id=5}, Code 0 and Message "ok"
                    // give "0|id=5&msg=ok".
                    string[] keys = cht_rcdata.KeyArray;
                    foreach (string k in keys) {
                        list.Add(k);
                        list.Add(cht_rcdata[k].ValueRaw);
                    }
                }
                list.AddRange(new Object[] { 
                        "msg" , Message
                    });
                EndForD2(Code, list.ToArray());
            }
            else {
                if (TIs模板页) { // 模板类型页面
                    // The jump fields are set only when jumpurl is non-empty; both branches then
                    // show Message on the info template, flagged as an error when Succeed is
                    // false.
                    if (!string.IsNullOrEmpty(jumpurl)) { // 基于模板的跳转
                        TPL.Set("jumpname", jumpname);
                        TPL.Set("jumpurl", jumpurl);
                        TPL.Set("autojump", "True");
                        return retforinfo(!Succeed, Message);
                    }
                    else // 错误提示
                        return retforinfo(!Succeed, Message);
                }
            }
            return Succeed;
        }

        /// <summary>
        /// template-info自动跳转Message
        /// </summary>
        /// <param name="error">是否是错误提示</param>
        /// <param name="msg">提示内容</param>
        /// <returns>是否成功</returns>
        protected bool retforinfo(bool error, string msg) {
            // Turns the page into a template page using the "info" template, so Render shows msg
            // after this request's code finishes; the return value is the inverse of error.
            if (AFIsLogin)
                TPL.Set("islogin", "True");
            TIs模板页 = true;
            TPLName = "info";
            TPL.Set("error", error);
            TPL.Set("msg", msg);
            return (!error);
        }
        #endregion

        #region 重写渲染方式，以达到使用模板的目的

        protected override void Render(HtmlTextWriter writer) {
            // Template pages bypass the control tree: the template path is wrapped as "{include
            // path}" and transformed with TPL straight into the writer.
            if (TIs模板页) {
                string tplpath = AFGetTemplatePath(TPLName);
                string template = "{include " + tplpath + "}";
                CLSTemplate.Transform(template, TPL, writer);
            }
            else
                base.Render(writer);
        }

        #endregion

    }
}
