/*
 * Base for a project's system settings: a derived class supplies the server code, project name,
 * default database, debug flag and Func_Init. Configuration lives under PathConfigBase and then a
 * folder per server code. The lv1 and lv2 files there load lazily into CLSHashtable tables, and
 * templates sit under a TPL folder. A file watcher on PathConfig raises OnConfigChange with a
 * changed file's name. Sys_OnConfigChange turns "x.config" into a call to a public parameterless
 * method named "fsw_config_x".
 */
using System;
using System.Text;
using incbase;
using System.IO;
using System.Diagnostics;
using inc.BaseClass;

namespace incbase.Ini {
    public abstract class SysBase {
        #region 用户定义基础参数

        /// <summary>
        /// 服务器代号
        /// </summary>
        public abstract int ServerCode { get; }

        /// <summary>
        /// 项目名称
        /// </summary>
        public abstract string ProjectName { get; }

        /// <summary>
        /// 默认数据库
        /// </summary>
        public abstract ConfigBase.DatabaseBase DBDefault { get; }

        /// <summary>
        /// 所有初始化操作在此进行
        /// </summary>
        public abstract void Func_Init();

        #endregion

        #region 基类内部使用参数

        protected CLSHashtable m_cht_inilv1;

        protected string m_inifilelv1 {
            get {
                // Relative to PathConfig; ProjectName "abc" gives "lv1\ini_lv1_abc.config".
                return string.Format("lv1\\ini_lv1_{0}.config", ProjectName);
            }
        }

        /// <summary>
        /// Kept so the watcher that raises OnConfigChange lives as long as this object.
        /// </summary>
        private FileSystemWatcher m_fsw;

        protected CLSHashtable m_cht_inilv2;

        protected string m_inifilelv2 {
            get {
                return string.Format("lv2\\ini_lv2_{0}.config", ProjectName);
            }
        }

        #endregion

        #region 基类直接使用的参数

        /// <summary>
        /// 是否处于开发调试状态
        /// </summary>
        public abstract bool IsDebug { get; }

        private Encoding m_defcode = Encoding.UTF8;

        private string m_pathconfigbase = "";

        #endregion

        #region 构造函数

        public SysBase() {
            // Order matters here. The handler is attached before Func_Init, and Func_Init runs
            // before any derived constructor body. So ProjectName, ServerCode and IsDebug must
            // already work when PathConfig is read below.
            OnConfigChange += new inc.EventOnConfigChange(Sys_OnConfigChange);
            Func_Init();
            // Watches PathConfig and its lv1\ and lv2\ folders; a changed *.config raises
            // OnConfigChange with the file's own name. Mono's watcher needs '/' on Linux.
            string watchpath = PathConfig.Replace('\\', Path.DirectorySeparatorChar);
            // Without an existing folder no watcher is created, and file changes never raise
            // OnConfigChange.
            if (Directory.Exists(watchpath)) {
                m_fsw = new FileSystemWatcher(watchpath, "*.config");
                m_fsw.IncludeSubdirectories = true;
                m_fsw.Changed += new FileSystemEventHandler(fsw_Changed);
                m_fsw.EnableRaisingEvents = true;
            }
        }

        /// <summary>
        /// Without a SynchronizingObject the watcher calls this on a thread-pool thread, not the
        /// thread that built the object.
        /// </summary>
        private void fsw_Changed(object sender, FileSystemEventArgs e) {
            // e.Name is relative to PathConfig, for example "lv1/ini_lv1_abc.config".
            OnConfigChange(Path.GetFileName(e.Name));
        }

        #endregion

        #region OnConfigChange事件

        public event inc.EventOnConfigChange OnConfigChange;

        #endregion

        #region 公开的设置和方法 基类直接使用的参数

        /// <summary>
        /// 获取配置文件父路径
        /// </summary>
        public virtual string PathConfigBase {
            get {
                // Computed on the first read and cached, so later changes to IsDebug or
                // ProjectName do not move it.
                if (string.IsNullOrEmpty(m_pathconfigbase)) {
                    string m_curpath = "";
                    if (IsDebug) {
                        // 开发状态相对当前站点
                        // 非开发状态绝对C盘
                        if (System.Web.HttpContext.Current != null)
                            m_curpath = System.Web.HttpContext.Current.Server.MapPath("~");
                        else {
                            // Outside a web request, the folder of the running executable is used.
                            FileInfo fiExe = new FileInfo(Process.GetCurrentProcess().MainModule.FileName);
                            m_curpath = fiExe.DirectoryName;
                        }
                        if (!m_curpath.EndsWith("\\"))
                            m_curpath += "\\";
                    }

                    // Examples for ProjectName "abc": debug with the site at D:\site gives
                    // "D:\site\webconfig\abc\"; otherwise "C:\webconfig\abc\".
                    m_pathconfigbase = string.Format((IsDebug ? m_curpath : "C:\\") + "webconfig\\{0}\\", ProjectName);
                }
                return m_pathconfigbase;
            }
        }

        /// <summary>
        /// 获取配置文件路径
        /// </summary>
        public virtual string PathConfig {
            get {
                // ServerCode 3 gives "C:\webconfig\abc\3\" in the non-debug case.
                return string.Format("{0}{1}\\", PathConfigBase, ServerCode);
            }
        }

        /// <summary>
        /// 获取模板配置文件路径
        /// </summary>
        public virtual string TemplateConfig {
            get {
                return string.Format("{0}{1}\\", PathConfig, "TPL");
            }
        }

        /// <summary>
        /// 模板文件后缀名
        /// </summary>
        public virtual string TemplateFileExt {
            get { return "html"; }
        }

        /// <summary>
        /// 默认皮肤名
        /// </summary>
        public virtual string SkinNameDefault {
            get { return "default"; }
        }

        /// <summary>
        /// 增加对程序服务器的支持
        /// </summary>
        public virtual bool IsProg {
            get {
                // Only server code 101 counts as a program server.
                return ServerCode == 101;
            }
        }

        /// <summary>
        /// 获取一级配置项
        /// </summary>
        public virtual CLSHashtable CHT_INI {
            get {
                // A missing file gives an empty table whose FileName is set to the expected path;
                // the table is then reused until the field is set back to null.
                if (m_cht_inilv1 == null) {
                    string configpath = GetConfigPath(m_inifilelv1);
                    if (File.Exists(configpath))
                        m_cht_inilv1 = CLSHashtable.ParseByNSFile(configpath);
                    else {
                        m_cht_inilv1 = new CLSHashtable();
                        m_cht_inilv1.FileName = configpath;
                    }
                }
                return m_cht_inilv1;
            }
        }

        /// <summary>
        /// 获取二级配置项
        /// </summary>
        public virtual CLSHashtable CHT_IniLV2 {
            get {
                if (m_cht_inilv2 == null) {
                    string filename = m_inifilelv2;
                    string configpath = GetConfigPath(filename);
                    if (File.Exists(configpath))
                        m_cht_inilv2 = CLSHashtable.ParseByNSFile(configpath);
                    else {
                        m_cht_inilv2 = new CLSHashtable();
                        m_cht_inilv2.FileName = configpath;
                    }
                }
                return m_cht_inilv2;
            }
        }

        /// <summary>
        /// 获取默认编码
        /// </summary>
        public virtual Encoding DefaultCode {
            get { return m_defcode; }
            set { m_defcode = value; }
        }

        /// <summary>
        /// 获取可用的配置文件路径
        /// </summary>
        public virtual string GetConfigPath(string filename) {
            // Names are joined to PathConfig as given, so they may include a subfolder such as
            // "lv2\".
            return PathConfig + filename;
        }

        /// <summary>
        /// 获取可用的模板路径
        /// </summary>
        public virtual string GetTemplatePath(string tplname) {
            return GetTemplatePath(tplname, SkinNameDefault);
        }

        /// <summary>
        /// 获取可用的模板路径
        /// </summary>
        public virtual string GetTemplatePath(string tplname, string skinname) {
            // With the default skin, "info" maps to "C:\webconfig\abc\3\TPL\default\info.html" in
            // the non-debug example.
            return string.Format("{0}{1}\\{2}.{3}", TemplateConfig, skinname, tplname, TemplateFileExt);
        }

        /// <summary>
        /// 从基础文件里获取服务器代码
        /// </summary>
        public virtual int GetServerCodeDefault() {
            // Reads inibase.config straight under PathConfigBase, outside any server-code folder,
            // and returns its "servercode" entry as an int.
            string fn = PathConfigBase + "inibase.config";
            CLSHashtable cht = CLSHashtable.ParseByNSFile(fn);
            return cht["servercode"].ValueInt;
        }

        /// <summary>
        /// 自定义配置文件动态加载重载方法
        /// </summary>
        /// <param name="inifilename">xxx.config</param>
        public virtual void Sys_OnConfigChange(string inifilename) {
            if (string.IsNullOrEmpty(inifilename))
                return;

            // 重置配置值后，需要重新再次读取配置信息
            string inifuncname = System.Text.RegularExpressions.Regex.Replace(inifilename, @"(.*)\.config", "$1"); // 去掉config之类的后缀
            inifuncname = "fsw_config_" + inifuncname;
            // GetMethod(string) finds public methods only and Invoke passes no arguments, so a
            // handler must be public and parameterless; a file with no matching method is ignored.
            var mi = this.GetType().GetMethod(inifuncname);
            if (mi == null)
                return;
            mi.Invoke(this, null);
        }

        #endregion

    }
}
