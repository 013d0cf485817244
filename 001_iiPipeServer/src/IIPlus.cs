/*
 * Acts as the single entry point for server requests and for the app's windows. Most request
 * methods call IIPlusDAL and hand the reply to Succeed, or any exception to Error, without
 * returning anything. Each window runs on its own STA thread with its own message loop. FormList
 * maps window names to forms and FormThread maps them to those threads, both guarded by lock
 * (FormList). Calls from other threads reach a window through Invoke in SetCenterBound, and
 * Dispose closes every listed window the same way, each on its own thread.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using inc.BaseClass;
using System.Threading;
using System.Runtime.CompilerServices;

namespace iiPipeServer
{
    public class IIPlus
    {
        private IIPlusDAL Dal;
        private Dictionary<string, Thread> FormThread;
        private form_mail fm;
        /// <summary>
        /// Keyed by form Name: "showmail", "tipform", or a FormType letter followed by an id. Window
        /// threads change it and FormThread as they close, so both are used under lock (FormList).
        /// </summary>
        Dictionary<string, Form> FormList;
        /// <summary>
        /// fm_FormClosed appends the thread of each window that closes.
        /// </summary>
        public List<Thread> ExpiredThread;

        public string token { get { return Dal.token; } }
        public int dytid { get { return Dal.dytid; } }
        public string lkey { get { return Dal.lkey; } }
        public string rsakey { get { return Dal.rsakey; } }
        /// <summary>
        /// Returns the DAL's own dictionary, so callers see users added later.
        /// </summary>
        public Dictionary<int, UserInfo> UserList
        {
            get { return Dal.GetUserList(); }
        }

        /// <summary>
        /// Set by the constructor to the newest instance; the mail list page's script object calls
        /// OpenMail through it.
        /// </summary>
        public static IIPlus Instance;
        public event OnSucceed Succeed;
        public event OnError Error;

        /// <summary>
        /// Each value's char is the prefix of a window name: 私信窗口 with mail 42 gives "b42".
        /// </summary>
        private enum FormType
        {
            发信窗口='a',
            私信窗口='b'
        }

        public enum IconType
        { 
            正确,警告,错误
        }

        public delegate void OnSucceed(CLSHashtable cls);
        public delegate void OnError(Exception e);

        public IIPlus(int dytid, string token)
        {
            this.FormList = new Dictionary<string, Form>();
            this.FormThread = new Dictionary<string, Thread>();
            this.ExpiredThread = new List<Thread>();
            this.Dal = new IIPlusDAL(dytid, token);
            IIPlus.Instance = this;
        }

        /// <summary>
        /// Exceptions thrown by a Succeed handler are caught as well and passed to Error, as in the
        /// other request methods below.
        /// </summary>
        public void Validate()
        {
            try
            {
                CLSHashtable cls = Dal.Validate();
                Succeed(cls);
            }
            catch (Exception e)
            {
                Error(e);
            }
        }

        /// <summary>
        /// The DAL keeps the new token and validates again, so lkey and rsakey are refreshed when
        /// that succeeds.
        /// </summary>
        public void SetToken(string token)
        {
            try
            {
                CLSHashtable cht = Dal.SetToken(token);
                Succeed(cht);
            }
            catch (Exception e)
            {
                Error(e);
            }
        }

        /// <summary>
        /// A cached friend list may come back without a server request; see IIPlusDAL.GetFriend.
        /// </summary>
        public void GetFriend()
        {
            try
            {
                CLSHashtable cht = Dal.GetFriend();
                Succeed(cht);
            }
            catch (Exception e)
            {
                Error(e);
            }
        }

        public void GetFate()
        {
            try
            {
                CLSHashtable cht = Dal.GetFate();
                Succeed(cht);
            }
            catch (Exception e)
            {
                Error(e);
            }
        }

        public void GetNewMailCount()
        {
            try
            {
                CLSHashtable cls = Dal.GetNewMailCount();
                Succeed(cls);
            }
            catch (Exception e)
            {
                Error(e);
            }
        }

        /// <summary>
        /// fm is assigned on the new thread, and ShowForm returns once that window is up, so the
        /// next call finds it. It is never reset afterward, and form_mail hides instead of closing,
        /// so later calls only show it again.
        /// </summary>
        public void ShowMail()
        {
            if (fm == null)
            {
                string formid = "showmail";
                ShowForm(formid, new ThreadStart(
                    delegate
                    {                        
                        fm = new form_mail();
                        fm.Name = formid;
                        fm.FormClosed += new FormClosedEventHandler(fm_FormClosed);
                        lock (FormList)
                        {
                            // Remove before Add replaces an entry left under the same name instead
                            // of throwing.
                            FormList.Remove(fm.Name);
                            FormList.Add(fm.Name, fm);
                        }
                        Application.EnableVisualStyles();
                        // Blocks this thread in the window's message loop. Because user closes
                        // only hide the form, it returns only when the form really closes, such as
                        // through Dispose.
                        Application.Run(fm);
                    }));
            }
            else
            {
                // Shows the hidden form again, marshalled onto its own thread.
                SetCenterBound(fm);
            }
        }

        /// <summary>
        /// Finds the user first, fetching them if they are not yet cached. When that fails, the
        /// failed reply goes to Succeed, not Error, and no window opens.
        /// </summary>
        public void ShowSendMail(int dytid)
        {
            CLSHashtable cht;
            UserInfo user = GetUser(dytid, out cht);
            if (user == null)
            {
                Succeed(cht);
            }
            else
            {
                // For dytid 1001 the name is "a1001", so a second call for the same user reuses
                // the open window.
                string formid = ((char)FormType.发信窗口) + dytid.ToString();
                Form open = GetForm(formid);
                if (open != null && !open.IsDisposed)
                {
                    SetCenterBound(open);
                }
                else
                {
                    form_sendmail fsm = new form_sendmail();
                    fsm.Name = formid;
                    fsm.FormClosed += new FormClosedEventHandler(fm_FormClosed);
                    CLSHashtable param = new CLSHashtable();
                    // ReSetData receives the user under the key "user" before the window's thread
                    // starts.
                    param["user"] = new CLSVData(user);
                    fsm.ReSetData(param);
                    ShowForm(fsm);
                    lock (FormList)
                    {
                        FormList.Remove(formid);
                        // Listed only after ShowForm returns, when the window is already running
                        // on its thread.
                        FormList.Add(formid, fsm);
                    }
                }
            }
        }

        public void OpenMail(int mailid)
        {
            // Mail 42 gives "b42"; an open, undisposed window for that mail is brought back
            // instead of opening a second one.
            string formid = ((char)FormType.私信窗口) + mailid.ToString();
            Form open = GetForm(formid);
            if (open != null && !open.IsDisposed)
            {
                SetCenterBound(open);
            }
            else
            {
                form_checkmail fcm = new form_checkmail();
                fcm.Name = formid;
                fcm.FormClosed += new FormClosedEventHandler(fm_FormClosed);
                CLSHashtable param = new CLSHashtable();
                param["mailid"] = (CLSVData)mailid;
                fcm.ReSetData(param);
                ShowForm(fcm);
                lock (FormList)
                {
                    FormList.Remove(formid);
                    FormList.Add(formid, fcm);
                }
            }
        }

        /// <summary>
        /// Unlike the methods around it, this returns the reply and lets exceptions reach the
        /// caller.
        /// </summary>
        public CLSInterfaceReturn SendMail(int dytid, string content)
        {
            CLSHashtable cht = Dal.SendMail(dytid, content);
            return initWithContentsOfString(cht);
        }

        public void BeFriend(int dytid)
        {
            try
            {
                CLSHashtable cht = Dal.BeFriend(dytid);
                Succeed(cht);
            }
            catch (Exception e)
            {
                Error(e);
            }
        }

        public void BeIIFriend(int dytid)
        {
            try
            {
                CLSHashtable cht = Dal.BeIIFriend(dytid);
                Succeed(cht);
            }
            catch (Exception e)
            {
                Error(e);
            } 
        }

        public void DealAppII(int dytid, bool agree)
        {
            try
            {
                CLSHashtable cht = Dal.DealAppII(dytid, agree);
                Succeed(cht);
            }
            catch (Exception e)
            {
                Error(e);
            }
        }

        public void GetLetterMan(int pagenum)
        {
            try
            {
                CLSHashtable cht = Dal.GetLetterMan(pagenum);
                Succeed(cht);
            }
            catch (Exception e)
            {
                Error(e);
            }
        }

        public void Search(string prov, string city, int minage, int maxage, int pagenum)
        {
            try
            {
                CLSHashtable cht = Dal.Search(prov, city, minage, maxage, pagenum);
                Succeed(cht);
            }
            catch (Exception e)
            {
                Error(e);
            }
        }

        public UserInfo GetUser(int dytid)
        {
            CLSHashtable cls;
            return GetUser(dytid, out cls);
        }
        /// <summary>
        /// Looks in the DAL cache first. On a miss it asks the server, whose reply SetUserInfo
        /// stores in UserList, and then reads the cache again. A cached user yields an empty cls, a
        /// failed request yields null, and a succeeded reply that does not list the user also
        /// yields null.
        /// </summary>
        public UserInfo GetUser(int dytid, out CLSHashtable cls)
        {
            UserInfo userinfo = Dal.GetUser(dytid);
            if (userinfo == null)
            {
                cls = Dal.GetUserInfo(dytid);
                if (!cls["Succeed"].ValueBool) return null;
            }
            else
            {
                cls = new CLSHashtable();
            }
            return Dal.GetUser(dytid);
        }

        /// <summary>
        /// Keeps one tip window: a later tip reuses it, running ReShow with the new icon and
        /// message on the tip's thread before it is shown again.
        /// </summary>
        public void ShowTip(IconType icontype, string msg)
        {
            string formid = "tipform";
            Form open = GetForm(formid);
            if (open != null)
            {
                TipForm tipform = (TipForm)open;
                SetCenterBound(tipform,
                    new ThreadStart(
                    delegate
                    {
                        tipform.ReShow(icontype, msg);
                    })
                    );
            }
            else
            {
                TipForm tipform = new TipForm(icontype, msg);
                tipform.Name = formid;
                tipform.FormClosed += new FormClosedEventHandler(fm_FormClosed);
                ShowForm(tipform);
                lock (FormList) FormList.Add(tipform.Name, tipform);
            }
        }

        /// <summary>
        /// Null while the user is not cached, has no photo, or their photo download has not
        /// finished or failed.
        /// </summary>
        public byte[] GetImg(int dytid)
        {
            byte[] img=null;
            UserInfo user = Dal.GetUser(dytid);
            if (user != null)
            {
                img = user.img;
            }
            return img;
        }

        private void SetCenterBound(Form form)
        {
            // An empty callback, so only the show-and-center step runs.
            SetCenterBound(form, new ThreadStart(() => { }));
        }
        private delegate void SetForm(Form form, ThreadStart func);
        /// <summary>
        /// From another thread this calls itself again through Invoke, which waits until it has run
        /// on the window's thread. There func runs first. Then a hidden window is centered and
        /// shown, and a visible one is restored from minimized and brought forward.
        /// </summary>
        private void SetCenterBound(Form form, ThreadStart func)
        {
            if (form.InvokeRequired)//判断是否跨线程操作
            {
                form.Invoke(new SetForm(SetCenterBound), form, func);//在主线程上执行
                return;
            }
            else
            {
                if (func != null)
                    func();
                if (!form.Visible)
                {
                    // Centers on the form's screen and keeps the size: a 1920-wide screen and a
                    // 591-wide form give x = 960 - 295 = 665.
                    form.SetBounds(Screen.GetBounds(form).Width / 2 - form.Width / 2,
                        Screen.GetBounds(form).Height / 2 - form.Height / 2,
                        form.Width, form.Height, BoundsSpecified.Location);
                    form.Show();
                }
                else
                {
                    form.WindowState = FormWindowState.Normal;
                    WindowsForm.ShowForm(form);
                }
            }
        }

        /// <summary>
        /// Moves the closing window's thread from FormThread to ExpiredThread and drops the window
        /// from FormList, all under one lock.
        /// </summary>
        private void fm_FormClosed(object sender, FormClosedEventArgs e)
        {
            Form form = (Form)sender;
            lock (FormList)
            {
                FormList.Remove(form.Name);
                Thread td = FormThread[form.Name];
                ExpiredThread.Add(td);
                FormThread.Remove(form.Name);
            }
        }

        public void Dispose()
        {
            // The keys are copied first because closing a form can remove its entry from FormList
            // while the loop runs. The null check then skips keys already removed.
            string[] formids;
            lock (FormList)
            {
                formids = new string[FormList.Keys.Count];
                FormList.Keys.CopyTo(formids, 0);
            }
            foreach (string formid in formids)
            {
                Form form = GetForm(formid);
                if (form == null) continue;
                if (!form.IsDisposed)
                {
                    // Invoke blocks until CloseForm has run on that window's thread, so windows
                    // close one after another.
                    form.Invoke(new SetForm(CloseForm), form, null);
                }
            }
        }

        #region 窗体操作
        private void ShowForm(Form form)
        {
            // Windows Forms windows, and the WebBrowser control in particular, need a
            // single-threaded apartment thread.
            Thread td = new Thread(new ParameterizedThreadStart(DoWork));
            td.SetApartmentState(ApartmentState.STA);
            // Keyed by form name, so Add throws if a thread is still registered under the same
            // name. The lock keeps the window's FormClosed waiting until its thread is registered.
            lock (FormList)
            {
                td.Start(form);
                FormThread.Add(form.Name, td);
            }
            // Callers Invoke on the window next. Until its thread has made the window, Invoke fails
            // or runs on the caller's thread, so this waits until Invoke reaches the window's own.
            SpinWait.SpinUntil(() => form.InvokeRequired || !td.IsAlive);
        }
        /// <summary>
        /// Application.Run returns when the form closes, which ends the thread.
        /// </summary>
        private void DoWork(object _form)
        {
            Form form = (Form)_form;
            Application.EnableVisualStyles();
            Application.Run(form);
        }
        /// <summary>
        /// Serves windows that func creates and lists itself. The thread is registered under key
        /// before func can take the lock, so FormClosed finds it.
        /// </summary>
        private void ShowForm(string key, ThreadStart func)
        {
            Thread thd_show = new Thread(func);
            thd_show.SetApartmentState(ApartmentState.STA);
            lock (FormList)
            {
                thd_show.Start();
                FormThread.Add(key, thd_show);
            }
            // As above, for the window that func makes and lists under key.
            SpinWait.SpinUntil(() =>
            {
                Form form = GetForm(key);
                // && binds tighter than ||: the wait stops once the listed form exists and lives
                // on another thread, or once the thread has ended.
                return form != null && form.InvokeRequired || !thd_show.IsAlive;
            });
        }
        /// <summary>
        /// The window listed under formid, or null.
        /// </summary>
        private Form GetForm(string formid)
        {
            Form form;
            lock (FormList) FormList.TryGetValue(formid, out form);
            return form;
        }
        private void CloseForm(Form form,ThreadStart func)
        {
            // Dispose passes null, so no callback runs on that path.
            if (func != null)
                func();
            // Close first, so FormClosed drops the window from FormList and FormThread.
            form.Close();
            form.Dispose();
            // Ends only this thread's message loop; Dispose closes each window on its own thread.
            Application.ExitThread();
        }
        #endregion

        #region 兼容OC
        /// <summary>
        /// Copies the reply's Succeed, Code and Message into typed fields and keeps the whole table
        /// in CHT_RC.
        /// </summary>
        public CLSInterfaceReturn initWithContentsOfString(CLSHashtable cls)
        {
            CLSInterfaceReturn tmp = new CLSInterfaceReturn();
            tmp.CHT_RC = cls;
            tmp.Succeed = cls["Succeed"].ValueBool;
            tmp.Code = cls["Code"].ValueInt;
            tmp.Message = cls["Message"].ValueString;
            return tmp;
        }
        #endregion
    }
}
