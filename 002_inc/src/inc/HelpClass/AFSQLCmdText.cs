/*
 * Runs a raw SQL string through the operator as a query, a non-query or a scalar command. For a
 * null or empty Sql each method returns a fixed result without touching the database: an empty
 * list, -1 or null.
 */
using System.Collections;
using System.Collections.Generic;
using incbase;

namespace inc.HelpClass {
    public class AFSQLCmdText : AFSQLHelper {

        private string _sql = "";

        public AFSQLCmdText(OperatorClass Operator) {
            this.Operator = Operator;
        }

        public AFSQLCmdText(OperatorClass Operator, string sql) {
            this.Operator = Operator;
            this.Sql = sql;
        }

        public string Sql {
            set {
                this._sql = value;
            }
            get {
                return _sql;
            }
        }

        public override List<Hashtable> Func_Exec() {
            if (string.IsNullOrEmpty(Sql)) {
                return new List<Hashtable>();
            }
            // The query path puts the text on the operator's shared DbCmd first; the other two
            // pass Sql to FuncClassBase directly.
            Operator.DbCmd.CommandText = Sql;
            return FuncClassBase.SQL_GetResults(Operator);
        }

        public override int Func_ExecNonQuery() {
            if (string.IsNullOrEmpty(Sql)) {
                return -1;
            }
            return FuncClassBase.SQL_ExecuteNonQuery(Operator, Sql);
        }

        public object Func_Scalar() {
            if (string.IsNullOrEmpty(Sql)) {
                return null;
            }
            return FuncClassBase.SQL_ExecuteScalar(Operator, Sql);
        }


    }
}
