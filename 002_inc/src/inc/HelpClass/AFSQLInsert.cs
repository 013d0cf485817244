/*
 * Inserts one row built from ObjInserts, which lists every column name first and every value
 * after. After a successful insert with WantData set, the names and values are paired into
 * RetData, with StringBuilder values stored as text. The SqlClassBase overloads always collect
 * that data, copy it into the record and can store the new identity.
 */
using System;
using System.Collections;
using System.Linq;
using System.Text;
using incbase.BaseClass;
using incbase;

namespace inc.HelpClass {
    public class AFSQLInsert : AFSQLHelper {

        /// <summary>
        /// 程序主动请求返回数据
        /// </summary>
        private bool WantData = false;

        /// <summary>
        /// 返回
        /// </summary>
        private Hashtable m_retdata;

        public Hashtable RetData { 
            get {
                // Reading this before a successful insert with WantData set throws, since nothing
                // has filled the table yet.
                if (m_retdata == null)
                    throw new Exception("AFSQLInsert 没有数据,请检查执行过程或构造函数");
                return m_retdata;
            }
            set {
                m_retdata = value;
            }
        }

        public AFSQLHelper Base {
            get { return this; }
        }

        public AFSQLInsert(OperatorClass Operator, string table, bool WantData) {
            this.Operator = Operator;
            this.table = table;
            this.WantData = WantData;
        }

        public AFSQLInsert(OperatorClass Operator, string table) : this(Operator, table, true) {}

        public override int Func_ExecNonQuery() {
            // Needs an even count of at least two, e.g. ["name","age","bob",30]: valsCount is 2,
            // giving name=bob and age=30.
            if (ObjInserts.Count < 2 || ObjInserts.Count % 2 != 0)
                return -1;
            FuncClassBase.SQL_MakeInsertM2(Operator.DbCmd, table, ObjInserts);
            bool isOk = Operator.SQL_InsertForCreate();
            if (isOk && WantData) {
                int valsCount = ObjInserts.Count / 2;
                Hashtable retHT = new Hashtable();
                for (int i = 0; i < valsCount; i++)
                {
                    string key = ObjInserts[i].ToString();
                    object val = ObjInserts[i + valsCount];
                    if (val is StringBuilder)
                        val = val.ToString();
                    retHT.Add(key, val);
                }
                RetData = retHT;
            }
            // Success returns the operator's current RetMsg.Code; any failure returns -1.
            return isOk ? Operator.RetMsg.Code : -1;
        }

        public int Func_ExecNonQuery(SqlClassBase sqlclass) {
            return Func_ExecNonQuery(sqlclass, -1);
        }

        public int Func_ExecNonQuery(SqlClassBase sqlclass, int pkidindex) {
            WantData = true;
            int retcode = Func_ExecNonQuery();
            // Only a positive code fills sqlclass; a non-positive one leaves it untouched. The
            // identity is cast to int before it goes into column pkidindex, and the default -1
            // skips that step.
            if (retcode > 0) {
                sqlclass.Data = RetData;
                sqlclass.Fill = true;
                if (pkidindex > -1)
                    sqlclass[pkidindex] = (int)(Operator.SQL_GetIdentity());
            }
            return retcode;
        }

    }
}
