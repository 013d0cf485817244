/*
 * Fluent SQL builder for one table on an OperatorClass. It collects where, update and insert
 * entries in lists, together with TOP, field and ORDER BY settings. Execution goes through the
 * virtual Func_Exec and Func_ExecNonQuery: the base versions return an empty list and -1, and
 * subclasses override them. Implicit conversions to List<Hashtable>, SqlClassCollection or int run
 * those methods, so assigning a helper runs the query. AFSQLDelete overrides the non-query form to
 * delete the rows matched by the where list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using inc.BaseClass;
using incbase;
using System.Collections;

namespace inc.HelpClass {
    public class AFSQLHelper {
        /** 成员变量结构
         */
        protected string dbtype = "sqlserver";
        protected string table;
        protected string orderby;
        protected OperatorClass Operator;
        private string m_fields = "*";
        protected int topcount = 0;
        /// <summary>
        /// Created on first use. SetWhere can replace it with a caller's list, which is then
        /// shared, not copied.
        /// </summary>
        protected ArrayList ObjWheres {
            get { if (m_whereobjs == null)m_whereobjs = new ArrayList(); return m_whereobjs; }
            set { m_whereobjs = value; }
        }
        protected ArrayList ObjUpdates {
            get { if (m_updateobjs == null)m_updateobjs = new ArrayList(); return m_updateobjs; }
            set { m_updateobjs = value; }
        }
        protected List<object> ObjInserts {
            get { if (m_insertobjs == null)m_insertobjs = new List<object>(); return m_insertobjs; }
            set { m_insertobjs = value; }
        }
        private ArrayList m_whereobjs;
        private ArrayList m_updateobjs;
        private List<object> m_insertobjs;
        /** 成员变量结构 */

        /** 自定义查询的字段
         */
        protected string Fields {
            // For example, SetTop(10) with the default fields gives "TOP 10 *". A count of zero or
            // less leaves the fields unchanged.
            get {
                return topcount > 0 ?
                    string.Format("TOP {0} {1}",topcount,m_fields) : m_fields;
            }
        }
        /** 自定义查询的字段 */


        public AFSQLHelper() { }
        public AFSQLHelper(OperatorClass Operator , string table) {
            this.Operator = Operator;
            this.table = table;
        }


        /** 定义运算符重载
         */
        public static implicit operator List<Hashtable>(AFSQLHelper sqlhelp) {
            // Each conversion executes again, so converting the same helper twice runs the query
            // twice.
            return sqlhelp.Func_Exec();
        }
        public static implicit operator SqlClassCollection(AFSQLHelper sqlhelp) {
            List<Hashtable> htlist = sqlhelp.Func_Exec();
            // The rows are wrapped with the same Operator that ran the query.
            return new SqlClassCollection().initWithData(sqlhelp.Operator, htlist);
        }
        public static implicit operator int(AFSQLHelper sqlhelp) {
            return sqlhelp.Func_ExecNonQuery();
        }
        /** 定义运算符重载 */

        public virtual List<Hashtable> Func_Exec() { return new List<Hashtable>(); }
        public virtual int Func_ExecNonQuery() { return -1; }

        /** 自定义orderby
         */
        public AFSQLHelper SetOrderBy(string orderby) {
            // The check ignores case: "id desc" becomes "ORDER BY id desc", while "order by id" is
            // kept as given. A null argument throws.
            if (!orderby.ToUpper().StartsWith("ORDER BY")) orderby = "ORDER BY " + orderby;
            this.orderby = orderby; return this;
        }
        /** 自定义orderby */

        /**  自定义查询的字段  */
        public AFSQLHelper SetFields(string fields) {
            this.m_fields = fields;
            return this;
        }



        /** 添加where条件
         */
        public AFSQLHelper AddWhere(bool add, string oname, object ovalue) {
            // The bool overloads let callers chain optional filters without breaking the chain.
            if (add)
                this.AddWhere(oname, ovalue);
            return this;
        }
        public AFSQLHelper AddWhere(string oname, object ovalue) {
            ArrayList objs = this.ObjWheres;
            // This form passes no operator, so Make_ObjForSQLPara handles the two-value case
            // itself.
            FuncClassBase.Make_ObjForSQLPara(ref objs, oname, ovalue);
            return this;
        }

        public AFSQLHelper AddWhere(bool add, string oname, string oop, object ovalue) {
            if (add)
                this.AddWhere(oname, oop, ovalue);
            return this;
        }
        public AFSQLHelper AddWhere(string oname, string oop, object ovalue) {
            ArrayList objs = this.ObjWheres;
            FuncClassBase.Make_ObjForSQLPara(ref objs, oname, oop, ovalue);
            return this;
        }

        public AFSQLHelper AddExprOR() {
            ArrayList objs = this.ObjWheres;
            // OR and the bracket methods add an entry whose name and value are empty, with the
            // token carried in the operator slot.
            FuncClassBase.Make_ObjForSQLPara(ref objs, "", "OR", "");
            return this;
        }

        public AFSQLHelper AddExprBracketLeft() {
            ArrayList objs = this.ObjWheres;
            FuncClassBase.Make_ObjForSQLPara(ref objs, "", "(", "");
            return this;
        }

        public AFSQLHelper AddExprBracketRight() {
            ArrayList objs = this.ObjWheres;
            FuncClassBase.Make_ObjForSQLPara(ref objs, "", ")", "");
            return this;
        }

        /** 数据索引我们称之为主键 添加条件 */
        public AFSQLHelper AddWherePrimary(SqlClassBaseWeb sqlclass, int primaryindex) {
            //获取主键
            List<object> objs = sqlclass.SQL_GetAPrimary(3, primaryindex);
            // The primary key list is read in triples of name, operator and value.
            return AddWherePrimary(sqlclass, objs);
        }
        public AFSQLHelper AddWherePrimary(SqlClassBaseWeb sqlclass, string pname) {
            return AddWherePrimary(sqlclass, 0);
        }
        public AFSQLHelper AddWherePrimary(SqlClassBaseWeb sqlclass) {
            return AddWherePrimary(sqlclass, 0);
        }
        private AFSQLHelper AddWherePrimary(SqlClassBaseWeb sqlclass, List<object> objs) {
            //获取主键
            if (objs.Count == 0 || objs.Count % 3 != 0)
                throw new Exception("AFSQLHelper.AddWherePrimary error,primary is no exist");
            for (int i = 0; i < objs.Count; i += 3) {
                // For example, {"id","=",5} adds the condition id = 5.
                this.AddWhere(objs[i].ToString(), objs[i + 1].ToString(), objs[i + 2]);
            }
            return this;
        }

        public ArrayList GetWhere() { return this.ObjWheres; }
        /** 添加where条件 */


        /** 添加update条件
         */
        public AFSQLHelper AddUpdate(string oname, object ovalue) {
            ArrayList objs = this.ObjUpdates;
            // The two-argument form always uses "=".
            FuncClassBase.Make_ObjForSQLPara(ref objs, oname, "=", ovalue);
            return this;
        }

        public AFSQLHelper AddUpdateOpt(string oname, string opt, object ovalue) {
            // The operator and value are packed into a two-element array, stored as the value
            // under "=".
            return AddUpdate(oname, new object[] { opt, ovalue });
        }

        public AFSQLHelper AddUpdate(string oname, string oop, object ovalue) {
            ArrayList objs = this.ObjUpdates;
            FuncClassBase.Make_ObjForSQLPara(ref objs, oname, oop, ovalue);
            return this;
        }
        /** 添加update条件 */

        /** 添加insert条件
         */
        public AFSQLHelper AddInsert(params object[] objs) {
            // Values are appended flat in the order given, with no check on pairing.
            this.ObjInserts.AddRange(objs);
            return this;
        }
        /** 添加insert条件 */

        /** 设置需要查询的顶部数量
         */
        public AFSQLHelper SetTop(int topcount) {
            this.topcount = topcount;
            return this;
        }
        /** 设置需要查询的顶部数量 */
        

        /**  设置 where条件  */
        public AFSQLHelper SetWhere(ArrayList ObjWheres) {
            this.ObjWheres = ObjWheres;
            return this;
        }
    }

    public class AFSQLDelete:AFSQLHelper{


        /// <summary>
        /// Returns this same instance typed as the base class.
        /// </summary>
        public AFSQLHelper Base { get { return this; } }
       

        public AFSQLDelete(OperatorClass Operator, string table) {
            this.Operator = Operator;
            this.table = table;
        }

        public override int Func_ExecNonQuery() {
            // With fewer than three where entries, nothing is deleted and -1 is returned, so a
            // delete cannot run with an empty condition list.
            if (ObjWheres.Count < 3)return -1;
            // On success the result is Operator.RetMsg.Code. A failed delete gives -1.
            return FuncClassBase.SQL_Delete(Operator, table, ObjWheres) ? Operator.RetMsg.Code:-1;
        }

    }
}
