/*
 * Keeps one database row in a Hashtable keyed by column name, with `propertys` giving the accepted
 * columns and their positions. A derived class calls initbase (and optionally init_addprimary,
 * init_cachesetting, init_set_propertysview) to set columns, table, name and key sets, then init
 * to attach an OperatorClassBase and starting values. SQL_Fill loads a row by field/value pairs
 * through FuncClassBase, first trying a cache entry named from the class name and those pairs when
 * caching is on. SQL_ExecUpdate, the inserts, SQL_Delete and SQL_ReFill build their conditions
 * from the current values of a key set and copy results back into the row. XML_ForNode writes the
 * row's values out as XML elements.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using inc.HelpClass;
using inc.BaseClass;

namespace incbase.BaseClass
{
    /// <summary>
    /// initbase has to run before init or the indexers, because propertys has no initial value and
    /// both read its Length.
    /// </summary>
    public class SqlClassBase
    {
        public OperatorClassBase OperatorBase;
        /// <summary>
        /// 属性
        /// </summary>
        public string[] propertys;
        protected string table = "";

        #region 成员
        /// <summary>
        /// Passed into every SCDataBase built by Value, and stored in the row under "#pspub" by
        /// init_set_propertysview.
        /// </summary>
        private bool[] propertysview = null;
        #region fill得知是否填充过
        private bool m_fill = false;
        public bool Fill { get { return m_fill; } set { m_fill = value; } }
        #endregion
        /// <summary>
        /// When true, SQL_Fill and SQL_ReFill go through the FuncClassBase cache; cachetimeout is
        /// passed as the last argument of Cache_SetObj.
        /// </summary>
        private bool cachethis = false;
        private bool cachemust = false;
        private int cachetimeout = 20 * 60;
        #region 存储数据的实体类
        private Hashtable ht_this = new Hashtable();
        public Hashtable Data
        {
            get { return ht_this; }
            set { ht_this = value; }
        }
        public SCDataBase Value
        {
            // Built on each access from the table held at that moment, so a refill or a new Data
            // shows.
            get { return new SCDataBase(ht_this, propertys, propertysview); }
        }
        #endregion

        /// <summary>
        /// Parallel lists: primarynames[i] names the key set primarylist[i], whose ints index
        /// propertys. Entry 0 is the key used by the one-argument SQL_GetAPrimary, by "auto", by
        /// SQL_Delete() and by SQL_ReFill.
        /// </summary>
        private List<string> primarynames = new List<string>();
        private List<int[]> primarylist = new List<int[]>();

        /// <summary>
        /// Static, so one instance is shared by every SqlClassBase; only CacheIn writes to it.
        /// </summary>
        private static CacheClass CC = new CacheClass();

        protected string name = "";
        private string errormsg = "参数错误";
        private string errorfunc = "";
        #endregion

        #region 构造函数
        public SqlClassBase()
        {

        }

        protected void init(params object[] objs)
        {
            // bret records whether objs matches one of the three accepted shapes; errorback always
            // throws, so a mismatch stops before OperatorBase or the row is touched.
            bool bret = false;
            if (objs.Length == propertys.Length + 1) bret = true;
            if (objs.Length == 1 && objs[0] is OperatorClassBase) bret = true;
            if (objs.Length == 2 && objs[0] is OperatorClassBase && (objs[1] is Hashtable)) bret = true;
            // 为1,表示是最简状态，只取第一个作为Operator，后面没有内容了
            // 为2 第一个 operator类型，第二个为hashtable需要直接转化为内容
            // 为n + 1 自动解析
            if(!bret)
                errorback();
            if (objs.Length == 2 && objs[0] is OperatorClassBase && (objs[1] is Hashtable))
            {
                Hashtable hashtable = (Hashtable)objs[1];
                OperatorBase = (OperatorClassBase)objs[0];
                // An empty table returns early and leaves Fill unchanged.
                if (hashtable.Count == 0) return;
                // The caller's Hashtable itself becomes the row, so later indexer writes also
                // change the caller's table.
                ht_this = hashtable;
                Fill = true;
            }
            else
            {
                OperatorBase = (OperatorClassBase)objs[0];
                // Values go in by position: with propertys {"id","title"}, objs {op, 5, "a"} sets
                // id=5 and title="a"; a null value removes that column instead.
                for (int i = 1; i < objs.Length; i++)
                    this[i - 1] = objs[i];
                // Fill is set whenever any values were given, even if all of them were null.
                if (objs.Length != 1) Fill = true;
            }

        }

        

        /// <summary>
        /// 重载古老时期初始化基础数据
        /// </summary>
        protected void initbase(string[] ps, string table, int primary, string name, int cachetimeout)
        {
            propertys = ps;
            this.table = table;
            this.name = name;
            errorfunc = name;
            this.cachetimeout = cachetimeout;
            // A negative primary means no key set; otherwise it is appended as "default", which is
            // entry 0 only if no set was added before.
            if (primary >= 0)
            {
                init_addprimary("default", new int[] { primary });
            }
        }
        protected void initbase(string[] ps, string table, int primary, string name)
        {
            // 古老时期的不会使用缓存方案的，反而会出现问题。所以改动之
            cachemust = false;
            // The timeout of 0 replaces any value set earlier, so init_cachesetting has to come
            // after initbase to take effect.
            initbase(ps, table, primary, name, 0);
        }
        protected void init_addprimary(string pname, int[] primaryadd)
        {
            lock (this.primarylist)
            {
                lock (this.primarynames)
                {
                    // "auto" is reserved because SQL_GetAPrimary maps it to entry 0; duplicate
                    // names are accepted, and lookup by name finds the first.
                    if (pname.ToLower() == "auto") throw new Exception("init_addprimary异常,auto 是保留字");
                    primarylist.Add(primaryadd);
                    primarynames.Add(pname);
                }
            }
        }
        protected void init_cachesetting(bool cachethis)
        {
            init_cachesetting(cachethis, 20 * 60);
        }
        protected void init_cachesetting(bool cachethis, int cachetimeout)
        {
            this.cachethis = cachethis;
            this.cachetimeout = cachetimeout;
        }
        /// <summary>
        /// 初始化时，配置显示字段
        /// </summary>
        protected void init_set_propertysview(bool[] propertysview)
        {
            // The three "#" keys are not in propertys, so the name indexer can read but not write
            // them; a later SQL_Fill that replaces the row drops them unless the loaded table
            // holds them.
            this.propertysview = propertysview;
            lock (ht_this)
            {
                // 添加显示字段参数
                if (!ht_this.ContainsKey("#pspub")) ht_this.Add("#pspub", propertysview);
                // 老参数
                if (!ht_this.ContainsKey("#ps")) ht_this.Add("#ps", propertys);
                // 替换名称
                if (!ht_this.ContainsKey("#name")) ht_this.Add("#name", name);
            }
        }
        protected void errorback()
        {
            errorback(errormsg, errorfunc);
        }
        protected void errorback(string errormsg, string errorfunc)
        {
            throw new LibException(errormsg, errorfunc);
        }
        #endregion

        /// <summary>
        /// 回写并且更新database,根据当前的唯一键来确定。
        /// </summary>
        public void SQL_ExecUpdate(bool NoPrimary, AFSQLHelper afsql, params object[] objs)
        {
            if (objs == null || objs.Length < 2) return;
            // Counted before the update runs, so failed updates are counted too.
            OperatorBase.SQC_Update += 1;
            List<object> parameters = new List<object>();
            if (!NoPrimary)
                parameters.AddRange(SQL_GetAPrimary(3));
            if (afsql != null)
            {
                parameters.AddRange(afsql.GetWhere().ToArray());
            }
            object[] parray = parameters.ToArray();
            List<object> pinsert = new List<object>();
            for (int i = 0; i < objs.Length; i += 2)
            {
                pinsert.Add(objs[i]);
                pinsert.Add("=");
                pinsert.Add(objs[i + 1]);
            }
            object[] pinsertarray = pinsert.ToArray();
            FuncClassBase.SQL_UpdateLines(OperatorBase, table, parray, pinsertarray);
            // The row changes only after a successful update; StringBuilder values are stored as
            // strings, object[] values are not stored, and fields not in propertys are dropped by
            // the indexer.
            if (OperatorBase.RetMsg.Succeed)
            {
                for (int i = 0; i < objs.Length; i += 2)
                {
                    object o1 = objs[i + 1];
                    if (o1 is StringBuilder) o1 = o1.ToString();
                    if (!(o1 is object[]))
                        this[objs[i].ToString()] = o1;
                }
            }
        }

        private int SQL_InsertAndGetId(params object[] objs)
        {
            FuncClassBase.SQL_MakeInsertM2(OperatorBase.DbCmd, table, objs);

            // 设置HT中的值
            foreach (System.Data.SqlClient.SqlParameter sp in OperatorBase.DbCmd.Parameters)
            {
                string p = sp.ParameterName.Remove(0, 1);
                this[p] = sp.Value;
            }


            int ret = (int)OperatorBase.SQL_InsertAndGetId();
            return ret;
        }
        private bool SQL_InsertForCreate(params object[] objs)
        {
            FuncClassBase.SQL_MakeInsertM2(OperatorBase.DbCmd, table, objs);

            // 设置HT中的值
            foreach (System.Data.SqlClient.SqlParameter sp in OperatorBase.DbCmd.Parameters)
            {
                string p = sp.ParameterName.Remove(0, 1);
                this[p] = sp.Value;
            }


            bool ret = OperatorBase.SQL_InsertForCreate();
            return ret;
        }

        /// <summary>
        /// 得到基于主键的参数列表
        /// 方式，1 属性名   2 属性名和值   3 拼装语句模式(属性名,"=",值)
        /// </summary>
        public List<object> SQL_GetAPrimary(int retformat, int index)
        {
            if (index < 0) index = 0;
            List<object> parameters = new List<object>();
            if (primarylist.Count <= index) return parameters;
            int[] rets = primarylist[index];

            foreach (int ri in rets)
            {
                string p = propertys[ri];

                if (retformat == 1 || retformat == 2 || retformat == 3)
                {
                    parameters.Add(p);
                }
                if (retformat == 3)
                {
                    parameters.Add("=");
                }
                if (retformat == 2 || retformat == 3)
                {
                    // Read through the indexer, so a column absent from the row yields null.
                    parameters.Add(this[p]);
                }
            }
            return parameters;
        }
        /// <summary>
        /// 通过唯一键名获取参数，
        /// </summary>
        public List<object> SQL_GetAPrimary(int retformat, string pname)
        {
            // Only "auto" is matched ignoring case; other names must match exactly. An unknown
            // name gives -1, which the next overload would treat as 0 if ThrowException returns.
            int index = pname.ToLower() == "auto" ? 0 : primarynames.IndexOf(pname);
            if (index < 0)
                OperatorBase.ThrowException(new Exception(string.Format("指定的唯一键不存在,{0},{1}", primarynames.Count, pname)), pname);
            return SQL_GetAPrimary(retformat, index);
        }
        /// <summary>
        /// def method
        /// </summary>
        public List<object> SQL_GetAPrimary(int retformat)
        {
            return SQL_GetAPrimary(retformat, 0);
        }
        
        /// <summary>
        /// 迅速删除一行属性
        /// </summary>
        protected bool SQL_Delete()
        {
            // Deletes by the default key in (name,"=",value) form.
            object[] objs = SQL_GetAPrimary(3).ToArray();
            return SQL_Delete(objs);
        }
        /// <summary>
        /// 删除类有关的一行
        /// </summary>
        protected bool SQL_Delete(params object[] objs)
        {
            return FuncClassBase.SQL_Delete(OperatorBase, table, objs);
        }
        public void SQL_ReFill()
        {
            // Reloads by the default key in name/value form.
            object[] objs = SQL_GetAPrimary(2).ToArray();
            Hashtable ht_new = FuncClassBase.SQL_GetOneLine(OperatorBase, table, objs);
            if (ht_new.Count > 0)
            {
                // Only keys already in the row are updated, and only with non-null new values;
                // columns new to ht_new are not added, and an empty result leaves the row as it
                // was.
                string[] keys = new string[ht_this.Keys.Count];
                ht_this.Keys.CopyTo(keys, 0);
                foreach (string key in keys)
                {
                    object o = ht_new[key];
                    if (o != null) ht_this[key] = o;
                }
                // Each key set's cache entry is overwritten only if it already exists; no new
                // entries are created here.
                if (cachethis)
                {
                    // 为所有的UNIQUE的KEY进行刷新
                    for (int i = 0; i < this.primarylist.Count; i++)
                    {
                        objs = SQL_GetAPrimary(2,i).ToArray();
                        string cachename = "";
                        string cachekey = "";
                        Cache_MakeNameKey(ref cachename, ref cachekey, objs);
                        string fullstring = GetCacheKey(cachename, cachekey);
                        if (FuncClassBase.Cache_GetObj(fullstring) != null)
                            FuncClassBase.Cache_SetObj(fullstring, ht_this, 0, cachetimeout);
                    }
                }
            }
            
        }
        private void Cache_MakeNameKey(ref string name,ref string key, object[] objs)
        {
            // For {"id",7,"type","a"} this gives name "id-type" and key "7-a"; an odd count leaves
            // both empty. A pair with a null is skipped, but the separator still depends on the
            // position, so {"a",null,"b",2} gives name "-b".
            name = key = "";
            if (objs.Length % 2 != 0) return;
            for (int i = 0; i < objs.Length; i += 2)
            {
                if (objs[i] == null || objs[i + 1] == null)
                { continue; }
                name = name + (i == 0 ? "" : "-") + objs[i].ToString();
                key = key + (i == 0 ? "" : "-") + objs[i + 1].ToString();
            }
        }
        /// <summary>
        /// 参数是开放的，objs.length是不固定的2n，奇数出现的是属性，偶数出现的是属性对应的值
        /// </summary>
        protected void SQL_Fill(params object[] objs)
        {
            // A null or odd-length objs leaves the row, Fill and RetMsg untouched.
            if (objs == null || objs.Length % 2 != 0) return;
            string fullstring = "";

            if(cachethis)
            {
                
                string cachename = "";
                string cachekey = "";
                Cache_MakeNameKey(ref cachename, ref cachekey, objs);
                fullstring = GetCacheKey(cachename, cachekey);
                object o = FuncClassBase.Cache_GetObj(fullstring);
                // On a cache hit the cached table becomes the row and Fill is set, but RetMsg is
                // not updated on this path.
                if (o != null && o is Hashtable)
                {
                    Hashtable ht = (Hashtable)o;
                    this.ht_this = ht;
                    this.Fill = true;
                    return;
                }
            }
            
            ht_this = FuncClassBase.SQL_GetOneLine(OperatorBase, table, objs);

            // Only a found row is cached; fullstring is still empty when caching is off.
            if (ht_this.Count > 0 && cachethis && fullstring.Length > 0)
            {
                FuncClassBase.Cache_SetObj(fullstring, ht_this, 0, cachetimeout);
            }
            // The loaded table replaces the row even when empty, so a miss drops earlier values
            // and clears Fill.
            this.Fill = ht_this.Count > 0;
            OperatorBase.RetMsg = new ReturnMessage(this.Fill);
        }

        protected void SQL_Fill_UnSafe(params object[] objs)
        {
            if (objs == null || objs.Length % 2 != 0) return;
            // Same as SQL_Fill without the cache, read through SQL_UnSafe_GetOneLine.
            ht_this = FuncClassBase.SQL_UnSafe_GetOneLine(OperatorBase, table, objs);
            this.Fill = ht_this.Count > 0;
            OperatorBase.RetMsg = new ReturnMessage(this.Fill);
        }

        /// <summary>
        /// Like SQL_Fill, but never sets Fill and caches with the two-argument Cache_SetObj.
        /// </summary>
        private void SQL_Fill_Old(params object[] objs)
        {
            if (objs == null || objs.Length % 2 != 0) return;
            string fullstring = "";

            if (cachethis)
            {

                string cachename = "";
                string cachekey = "";
                Cache_MakeNameKey(ref cachename, ref cachekey, objs);
                fullstring = GetCacheKey(cachename, cachekey);
                object o = FuncClassBase.Cache_GetObj(fullstring);
                if (o != null && o is Hashtable)
                {
                    Hashtable ht = (Hashtable)o;
                    this.ht_this = ht;
                    return;
                }
            }

            ht_this = FuncClassBase.SQL_GetOneLine(OperatorBase, table, objs);

            

            if (ht_this.Count > 0 && cachethis && fullstring.Length > 0)
            {
                FuncClassBase.Cache_SetObj(fullstring, ht_this);
            }
            OperatorBase.RetMsg = new ReturnMessage(ht_this.Count>0);
        }


        private string GetCacheKey(string fieldname, string fieldvalue)
        {
            // With name "user", field "id-type" and value "7-a" this gives "user_id-type-7-a".
            return name + "_" + fieldname + "-" + fieldvalue;
        }
        private bool CacheIn(string fieldname, string fieldvalue)
        {
            // An empty field or value stores nothing and returns false.
            if (fieldname == "" || fieldvalue == "") return false;
            string cachekey = GetCacheKey(fieldname, fieldvalue);
            CC[cachekey] = ht_this;
            return true;
        }
        #region 通过indexer访问hashtable
        /// <summary>
        /// 通过indexer访问hashtable
        /// </summary>
        public object this[string name]
        {
            get
            {
                return ht_this[name];
            }
            set
            {
                // Names not in propertys are ignored on write, while the getter reads any key, "#"
                // keys included.
                int index = Array.IndexOf<string>(propertys, name);
                if (index != -1) this[index] = value;
            }
        }
        /// <summary>
        /// 通过数字来访问indexer
        /// </summary>
        public object this[int index]
        {
            get
            {
                // Past the end gives null rather than an error; the setter throws instead.
                if (propertys.Length <= index) return null;
                string tostr = propertys[index];
                return ht_this[tostr];

            }
            set
            {
                if (propertys.Length <= index) errorback("超出范围", "this[]");
                string tostr = propertys[index];
                // Removing on null makes a null value and a missing column read the same.
                if (value == null)
                    ht_this.Remove(tostr);
                else
                {
                    // Add only for a key the row does not hold; one held with a null value, as in
                    // an adopted table, is overwritten.
                    if (!ht_this.ContainsKey(tostr))
                        ht_this.Add(tostr, value);
                    else
                        ht_this[tostr] = value;
                }
            }
        }
        #endregion

        public override string ToString()
        {
            return base.ToString();
        }
        /// <summary>
        /// 其实整个hashtable是一个XML文档，所以WXF需要注入进来参数
        /// </summary>
        public void XML_ForNode(ref System.Xml.XmlTextWriter WXF, bool writename, bool writeattrib)
        {
            string typef = name;
            if ((writeattrib)) WXF.WriteAttributeString("type", typef);
            if (writename) WXF.WriteStartElement(typef);

            // Null fields produce no element at all.
            foreach (NameValue o in this.Value)
            {
                if (o == null) continue;
                if (o.Value == null) continue;

                WXF.WriteStartElement(o.Name);

                // A nested row writes its fields as children of this field's element, tagged with
                // its own type.
                if (o.Value is SqlClassBase)
                {
                    ((SqlClassBase)o.Value).XML_ForNode(ref WXF, false, true);
                }
                else if (o.Value is SqlClassBase[])
                {
                    SqlClassBase[] classbases = (SqlClassBase[])o.Value;
                    foreach (SqlClassBase sqlclass in classbases)
                    {
                        // Each array item gets its own element with the field's name, nested
                        // inside the outer element of that name.
                        WXF.WriteStartElement(o.Name);
                        sqlclass.XML_ForNode(ref WXF, false, true);
                        WXF.WriteEndElement();
                    }
                }
                else if (o.Value is Hashtable[])
                {
                    FuncClassBase.XML_HashTables((Hashtable[])o.Value, ref WXF);
                }
                else if (o.Value is Hashtable)
                {
                    Hashtable ht = (Hashtable)o.Value;
                    FuncClassBase.XML_HashTable(ht, ref WXF);
                }
                else if (o.Value is NameValue)
                {
                    NameValue nvalue = (NameValue)o.Value;
                    WXF.WriteAttributeString("name", nvalue.Name);
                    if (nvalue.Attributes != null)
                        foreach (NameValue nv in nvalue.Attributes)
                        {
                            WXF.WriteAttributeString(nv.Name, nv.Value == null ? "" : nv.Value.ToString());
                        }
                    // The name and extra attributes are always written; text only when the value
                    // is non-null.
                    if(nvalue.Value!=null)
                    WXF.WriteString(nvalue.Value.ToString());
                }
                else if (o.Value is NameValue[])
                {
                    NameValue[] nvalues = (NameValue[])o.Value;
                    // The 1-based index counts skipped null entries too, so {a,null,c} gives
                    // indexes 1 and 3.
                    int index = 0;
                    foreach (NameValue nvalue in nvalues)
                    {
                        index++;
                        if (nvalue.Value == null) continue;
                        WXF.WriteStartElement(nvalue.Name);
                        WXF.WriteAttributeString("index", index.ToString());
                        if (nvalue.Attributes != null)
                            foreach (NameValue nv in nvalue.Attributes)
                            {
                                WXF.WriteAttributeString(nv.Name, nv.Value == null ? "" : nv.Value.ToString());
                            }
                        WXF.WriteString(nvalue.Value.ToString());
                        WXF.WriteEndElement();
                    }
                }
                else if (o.Value is DateTime)
                {
                    DateTime dtm = (DateTime)o.Value;
                    WXF.WriteString(dtm.ToString("yyyy-MM-dd HH:mm:ss"));
                }
                else if (o.Value is decimal)
                {
                    decimal dec = (decimal)o.Value;
                    // Two fixed decimals, e.g. 3.456m becomes 3.46, with the current culture's
                    // decimal separator.
                    WXF.WriteString(dec.ToString("0.00"));
                }
                else
                {
                    WXF.WriteString(o.Value.ToString());
                }
                WXF.WriteEndElement();
            }

            if (writename) WXF.WriteEndElement();
        }
        /// <summary>
        /// A new LibObject wrapping this row on each access.
        /// </summary>
        public LibObject SQL_SOP { get { return new LibObject(this); } }
        /// <summary>
        /// Null-safe check: a null row counts as not filled.
        /// </summary>
        public static bool IsFill(SqlClassBase sqlclass)
        {
            if (sqlclass == null) return false;
            return sqlclass.Fill;
        }
        /// <summary>
        /// Two-generation cache. At the first write 1200 seconds or more after the last rotation,
        /// the current table becomes the previous one and a new current starts; reads check
        /// current, then previous. An entry is dropped at the second rotation after its last write,
        /// and without writes nothing expires.
        /// </summary>
        private class CacheClass
        {
            private Hashtable HT_Cache = new Hashtable();
            private Hashtable HT_CacheLastTime = new Hashtable();
            private DateTime LastTime = DateTime.Now;
            public object this[string key]
            {
                set
                {
                    DateTime dt = DateTime.Now;
                    TimeSpan ts = dt - LastTime;
                    if (ts.TotalSeconds >= 1200)
                    {
                        LastTime = dt;
                        lock (HT_CacheLastTime)
                        {
                            lock (HT_Cache)
                            {
                                // LastTime is set before the swap and the following Add or Remove
                                // runs outside these locks.
                                HT_CacheLastTime = HT_Cache;
                                HT_Cache = new Hashtable();
                            }
                        }
                    }
                    // Removing with null clears only the current table, so an older copy in the
                    // previous table stays readable until the next rotation.
                    if (value == null)
                        HT_Cache.Remove(key);
                    else
                    {
                        if (!HT_Cache.ContainsKey(key))
                            HT_Cache.Add(key, value);
                        else
                            HT_Cache[key] = value;
                    }
                 }
                get
                {
                    object o = HT_Cache[key];
                    if (o != null) return o;
                    o = HT_CacheLastTime[key];
                    return o;
                }
            }
        }
    }
}
