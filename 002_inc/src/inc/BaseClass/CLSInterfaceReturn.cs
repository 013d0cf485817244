/*
 * Holds the outcome of a remote call as a CLSHashtable plus typed copies of its RetSucceed,
 * Succeed, Code and Message keys, whose setters write both the field and the table. Callers choose
 * the method with MGet or MPost (SetUploadValues switches to POST), then call
 * initWithContentsOfURL, which fetches with WebClient, decodes the bytes, parses the reply into
 * the table and copies the four keys back into the fields. URL_MakeQueryString builds GET URLs
 * from a base URL and name/value pairs. ToString serializes the table.
 */
using System;
using System.Collections.Generic;
using System.Text;
using incbase;

using inc.HelpClass;
namespace inc.BaseClass {
    /** 定义通用的接口返回值
     */
    public class CLSInterfaceReturn {
        /** 定义结果结构描述
         */
        private CLSHashtable m_cht_rc;
        /// <summary>
        /// Created on first use, so the property setters below also work before any request has
        /// filled the table.
        /// </summary>
        public CLSHashtable CHT_RC {
            get { if (m_cht_rc == null)m_cht_rc = new CLSHashtable(); return m_cht_rc; }
            set { m_cht_rc = value; }
        }
        private bool m_retsucceed = false;
        private bool m_succeed = false;
        /// <summary>
        /// Starts at -1000 and keeps that value when a reply has no Code key. Writing this public
        /// field directly updates neither the Code property's table entry nor the table.
        /// </summary>
        public int m_code = -1000;
        /// <summary>
        /// UrlLast and UrlLastRetStr record the URL and raw reply text of the latest request on
        /// this instance.
        /// </summary>
        public string UrlLast = "";
        public string UrlLastRetStr = "";
        private string m_message = "";
        /** 定义结果结构描述 */

        /** 定义访问方式:GET && POST
         */
        private string m_method = "GET";
        /** 定义访问方式:GET && POST */

        private System.Text.Encoding m_defcode =  System.Text.Encoding.UTF8;
        
        public CLSInterfaceReturn() {
        }

        /** 设置默认的编码
         */
        public CLSInterfaceReturn SetEncode(Encoding code) {
            // Used only to decode a successful reply. An error reply is always read as UTF-8.
            this.m_defcode = code;
            return this;
        }
        /** 设置默认的编码 */

        /** 设置默认post的请求参数
         */
        private System.Collections.Specialized.NameValueCollection m_data_uploadvalues;
        public CLSInterfaceReturn SetUploadValues(params object[] args) {
            // Arguments alternate name and value, for example ("id",5,"name",null), which gives
            // id=5 and name="".
            if (args == null || args.Length % 2 != 0)
                throw new Exception("CLSInterfaceReturn.SetUploadValues args error");
            var col = new System.Collections.Specialized.NameValueCollection();
            for(int i  =0; i< args.Length ;i+=2) {
                object v = args[i + 1];
                // Null and DBNull both become an empty string, so ToString never runs on null.
                if (v is DBNull || v == null) v = "";
                col.Add(args[i].ToString(), v.ToString());
            }
            return SetUploadValues(col);
        }
        public CLSInterfaceReturn SetUploadValues(System.Collections.Specialized.NameValueCollection data) {
            m_data_uploadvalues = data;
            // Returns through MPost, so storing upload values also switches the method to POST
            // until MGet is next read.
            return this.MPost;
        }

        /// <summary>
        /// Reading either property sets the method as a side effect and returns the same instance
        /// for chaining.
        /// </summary>
        public CLSInterfaceReturn MGet {
            get { m_method = "GET"; return this; }
        }

        public CLSInterfaceReturn MPost {
            get { m_method = "POST"; return this; }
        }
        /** 设置默认post的请求参数 */

        
        /** 自定义初始化结构体
         */
        public CLSInterfaceReturn initWithArgs(bool Succeed, int Code, string Message) {
            // A fresh table is created, so keys from an earlier reply are dropped.
            m_cht_rc = new CLSHashtable();
            // RetSucceed is always set to true here, whatever the arguments.
            this.RetSucceed = (bool)(m_cht_rc["RetSucceed"] = (CLSVData)true);
            this.Succeed = (bool)(m_cht_rc["Succeed"] = (CLSVData)Succeed);
            this.Code = (int)(m_cht_rc["Code"] = (CLSVData)Code);
            this.Message = (string)(m_cht_rc["Message"] = (CLSVData)Message);
            return this;
        }
        /** 自定义初始化结构体 */

        /** 结果是否正确  */
        public bool RetSucceed {
            get { return m_retsucceed; }
            // Each setter writes the field and the table key together. The getters read only the
            // field, so a change made to CHT_RC directly is not seen through them.
            set { m_retsucceed = (bool)(CHT_RC["RetSucceed"] = (CLSVData)value); }
        }
        public bool Succeed {
            get { return m_succeed; }
            set { m_succeed = (bool)(CHT_RC["Succeed"] = (CLSVData)value); }
        }
        public int Code {
            get { return m_code; }
            set { m_code = (int)(CHT_RC["Code"] = (CLSVData)value); }
        }
        public string Message {
            get { return m_message; }
            set { m_message = (string)(CHT_RC["Message"] = (CLSVData)value); }
        }

        /** 请求返回结果 初始化
         */
        public CLSInterfaceReturn initWithContentsOfURL(string url) {
            this.UrlLast = url;
            System.Net.WebClient client = new System.Net.WebClient();
            byte[] ret = new byte[0];
            // An error status's reply is read in the WebException handler. A request that gets no
            // reply at all throws out of this method.
            try {
                if (this.m_method == "GET")
                    ret = client.DownloadData(url);
                else if (this.m_method == "POST")
                    ret = client.UploadValues(url, this.m_data_uploadvalues);

                string xml = this.m_defcode.GetString(ret);
                this.UrlLastRetStr = xml;
                // The success path parses with ForceParse, while the error path below does not.
                this.m_cht_rc = new CLSHashtable().ForceParse.initWithNSString(xml);
            } catch (System.Net.WebException webEx) when (webEx.Response != null) {
                System.IO.Stream stream = webEx.Response.GetResponseStream();
                System.Text.Encoding encoding = System.Text.Encoding.GetEncoding("utf-8");
                System.IO.StreamReader reader = new System.IO.StreamReader(stream, encoding);
                String result = reader.ReadToEnd();
                reader.Close();
                this.UrlLastRetStr = result;
                // The error reply is the result; one that is not a table gives an empty one.
                this.m_cht_rc = new CLSHashtable().initWithNSString(result);
            }

            // A reply that is not a table throws from the parse above, so the flags below always
            // come from this request.
            this.RetSucceed = m_cht_rc["RetSucceed"].ValueBool;
            this.Succeed = m_cht_rc["Succeed"].ValueBool;
            // With no Code key the previous value stays, for example -1000 on a fresh instance.
            this.Code = m_cht_rc.Has("Code") ? m_cht_rc["Code"].ValueInt : this.Code;
            this.Message = m_cht_rc["Message"].ValueString;
            return this;
        }

        /**  初始化 请求返回结果 带指定字符编码  */
        public CLSInterfaceReturn initWithContentsOfURL(string url, Encoding encode) {
            // The encoding stays set on the instance for later calls.
            return this.SetEncode(encode).initWithContentsOfURL(url);
        }



        /**  通过传入的数组对象合并成url  */
        public string URL_MakeQueryString(params object[] objs) {
            object[] args = objs;
            // If the first element is itself an object[], only that array is used and any further
            // arguments are ignored.
            if (objs.Length > 0 && objs[0] is object[]) args = (object[])objs[0];
            string[] arr = new String[args.Length];
            for (int i = 0; i < args.Length; i++) arr[i] = args[i].ToString();
            return URL_MakeQueryString(arr);
        }

        /**  通过传入的List对象合并成url  */
        public string URL_MakeQueryString(List<string> objs) {
            return URL_MakeQueryString(objs.ToArray());
        }
        
        /**  通过传入的数组合并成url  */
        public string URL_MakeQueryString(string[] objs) {
            // The layout must be base URL followed by name/value pairs, so the count must be odd
            // and at least 3. For example, {"a.aspx","k","1","m","2"} gives "a.aspx?k=1&m=2".
            // Values are URL-encoded.
            if (objs.Length < 3 || objs.Length % 2 != 1)
                throw new Exception("参数错误," + objs.Length + ".incbase.FuncClass.URL_MakeQueryString");
            string url = objs[0].ToString() + "?";
            for (int i = 1; i < objs.Length; i += 2) {
                // Only values are URL-encoded. Names are copied as given.
                url += (i == 1 ? "" : "&") + objs[i].ToString() + "=" + System.Web.HttpUtility.UrlEncode(objs[i + 1].ToString());
            }
            return url;
        }

        /**  输出json字符串  */
        public override string ToString() {
            // The text comes from the table, not the typed fields. They agree as long as the
            // fields are changed through their properties.
            return this.CHT_RC.ToNSString();
        }

}
}
