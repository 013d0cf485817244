using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Security.Cryptography;

namespace inc.BaseClass {
    /** 定义一个远程进行console.aspx接口的方法
     */
    public abstract class CLSInterfaceRemote : CLSInterfaceReturn {
        protected abstract string Url { get; }

        /** 定义远程接口请求类
         */
        protected CLSInterfaceRemote() { }
        /** 远程进行console.aspx接口的方法 post模式 */
        public CLSInterfaceRemote Exec(params object[] args) {
            // Exec defaults to POST.
            return ExecPost(args);
        }
        public CLSInterfaceRemote ExecPost(params object[] args) {
            // SetUploadValues switches the method to POST before the request, so an earlier MGet
            // has no effect here.
            this.SetUploadValues(args).initWithContentsOfURL(this.Url);
            return this;
        }
        public CLSInterfaceRemote ExecGet(params object[] args) {
            List<object> list = new List<object>();
            // The URL goes first so URL_MakeQueryString sees base plus pairs. This is the same
            // shape as (Url,"k","v").
            list.Add(this.Url);
            list.AddRange(args);
            // URL_MakeQueryString builds the URL but does not change m_method, so MGet sets it:
            // an earlier POST on this instance does not turn this request into one.
            string url = this.URL_MakeQueryString(list.ToArray());
            this.MGet.initWithContentsOfURL(url);
            return this;
        }

        //加密方法
        public string md5(string toCryString) {
            MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
            // The hex string is lowercase with the dashes stripped, giving 32 characters.
            return BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(toCryString))).Replace("-", "").ToLower();
        }
    }
}
