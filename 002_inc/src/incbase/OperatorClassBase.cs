/*
 * Holds one SQL Server connection and command, opened lazily and reused, and wraps them in a
 * counted transaction. Callers put the SQL and parameters on DbCmd, then call an SQL_ method. That
 * method runs the command, clears the parameters and records the outcome in RetMsg. Tran_Begin,
 * Tran_Commit and Tran_Rollback share trannum and istranon, so nested begins open one real
 * transaction that only the outermost commit ends. With Debug on, command text collects as
 * <br>-separated HTML in SQL_QUERY, and SQL_TEXT reports the counters.
 */
using System;
using System.Text;

using System.Data;
using incbase.BaseClass;

namespace incbase
{
    /// <summary>
    /// 操作器的本质是实现方法
    /// 更确切地说是事务操作
    /// </summary>
    public class OperatorClassBase
    {
        StringBuilder sb = null;
        private StringBuilder SB { get { if (sb == null) sb = new StringBuilder(); return sb; } set { sb = value; } }
        const string 换行 = "<br>";
        protected bool isdebug = false;
        private int sqc_insert=0;
        private int sqc_identity=0;
        private int sqc_update=0;
        private int sqc_delete=0;
        private int sqc_select=0;
        private void logsql() { logsql(""); }
        /// <summary>
        /// With no text, this logs DbCmd's current command and each parameter, showing a null value
        /// as &lt;null&gt;. It runs from the counter setters, so incrementing SQC_Insert,
        /// SQC_Select, SQC_Update or SQC_Delete logs the command about to run. SQC_Identity's
        /// setter does not log.
        /// </summary>
        private void logsql(string text) {
            if (!isdebug) return;
            if (text == null || text == "")
            {
                logline(DbCmd.CommandText, false);
                foreach (System.Data.SqlClient.SqlParameter param in DbCmd.Parameters) {
                    string name = param.ParameterName;
                    string VALUE = param != null && param.Value != null ? param.Value.ToString() : "<null>";
                    logline("&nbsp;&nbsp;&nbsp;&nbsp;"+name + "\t\t" + VALUE);
                }
            }
            else logline(text, false);
        }
        public void logline(string line) { logline(line, true); }
        /// <summary>
        /// Lines are kept only in debug mode, and reline puts a &lt;br&gt; in front of the line.
        /// </summary>
        public void logline(string line, bool reline) { if (!isdebug) return; SB.Append((reline ? 换行 : "") + line); }
        public int SQC_Update { get { return this.sqc_update; } set { logsql(); this.sqc_update = value; } }
        public int SQC_Select { get { return sqc_select; } set { logsql(); this.sqc_select = value; } }
        public int SQC_Delete { get { return sqc_delete; } set { logsql(); this.sqc_delete = value; } }
        public int SQC_Identity { get { return this.sqc_identity; } set { this.sqc_identity = value; } }
        public int SQC_Insert { get { return sqc_insert; } set { logsql(); this.sqc_insert = value; } }
        public string SQL_TEXT
        {
            get
            {
                return String.Format("{0}Insert  --{1}{0}Select  --{2}{0}(Identity {3}){0}Update  --{4}{0}Delete  --{5}", 换行, SQC_Insert, SQC_Select, SQC_Identity, SQC_Update, SQC_Delete);
            }
        }
        public string SQL_QUERY { get { return SB.ToString(); } }
        public delegate void EventOnException(Exception es, object sender, object args);
        public event EventOnException OnException;
        protected inc.BaseClass.ReturnMessage retmsg;
        public inc.BaseClass.ReturnMessage RetMsg { get { return retmsg; } set { retmsg = value; } }

        public incbase.BaseClass.PageClassBase OPage { get; set; }
        public bool Debug { get { return isdebug; } set { isdebug = value; } }

        //包含从初始化到结束销毁的所有连接信息
        public OperatorClassBase() { }
        public OperatorClassBase(ConfigBase.DatabaseBase Database) 
        { this.Database = Database; }

        protected int trannum = 0;
        protected bool istranon = false;
        //可以每次重用的连接信息
        protected System.Data.SqlClient.SqlConnection dbconn;
        protected System.Data.SqlClient.SqlCommand dbcmd;
        protected ConfigBase.DatabaseBase Database;
        /// <summary>
        /// Each read makes sure the connection exists and is open, reopening it if it was closed. A
        /// failure to open goes to ThrowException. With an OnException handler attached, that
        /// returns and the connection comes back unopened; without one, the error is thrown.
        /// </summary>
        public System.Data.SqlClient.SqlConnection DbConn { get { if (dbconn == null) { dbconn = new System.Data.SqlClient.SqlConnection(this.Database.ConnectionString); }; if (dbconn.State != System.Data.ConnectionState.Open) { try { dbconn.Open(); } catch (Exception es) { ThrowException(es, null); } }; return dbconn; } }
        /// <summary>
        /// Created once, bound to the connection and then reused, so CommandText, Parameters and
        /// Transaction carry over between calls.
        /// </summary>
        public System.Data.SqlClient.SqlCommand DbCmd { get { if (dbcmd == null) { dbcmd = new System.Data.SqlClient.SqlCommand("", DbConn); }; return dbcmd; } }
        public void ThrowException(Exception es, object args) { if (OnException != null) OnException(es, this, args); else throw es; }

        public bool Tran_Begin()
        {
            // Each begin adds one, and only the first opens a real transaction. For begin, begin,
            // commit, commit, trannum goes 1, 2, 1, 0, and only the last call commits.
            trannum++;
            if (!istranon)
            {
                logsql("真实事务开始");
                istranon = true;
                DbCmd.Transaction = DbConn.BeginTransaction();
            }
            else logsql("伪事务（事务中的事务）开始，当前记数（增加后）："+trannum);
            return true;
        }
        /// <summary>
        /// Counts down like a commit, but with must true it rolls back at once at any depth. After
        /// that istranon is false, so outer commits and rollbacks find no transaction to end.
        /// </summary>
        public bool Tran_Rollback(bool must) { trannum--; if (must || trannum == 0) { if (istranon) { DbCmd.Transaction.Rollback(); istranon = false; logsql("事务被回滚"); } else { logsql("尝试回滚，但并不在事务中"); } }; return true; }
        public void Tran_Rollback() { Tran_Rollback(false); }
        public void Tran_Commit() { trannum--; if (istranon && trannum == 0) { DbCmd.Transaction.Commit(); istranon = false; logsql("真实事务结束"); } else logsql("伪事务结束或当前不处在事务中，当前记数："+trannum); }
        /// <summary>
        /// Commits when commit is true and rolls back otherwise, returning the flag unchanged.
        /// </summary>
        public bool Tran_Commit(bool commit) { if (commit) Tran_Commit(); else Tran_Rollback(); return commit; }

        public decimal SQL_GetIdentity()
        {
            // @@IDENTITY is read on the same command, so it sees the insert just made on this
            // connection and transaction. SQL Server returns it as numeric, which is why it is
            // unboxed as decimal.
            DbCmd.CommandText = "select @@IDENTITY as id;";
            SQC_Identity += 1;
            object o = FuncClassBase.SQL_GetResult(this)["id"];
            try
            {
                // A null or non-decimal result becomes a LibException.
                return (decimal)o;
            }catch{
                throw new LibException("获取id出错","OperatorClassBase.SQL_GetIdentity");
            }
        }
        public decimal SQL_InsertAndGetId()
        {
            //开始事务
            Tran_Begin();
            // The insert and the identity read share one transaction level. If the caller already
            // began one, the commit below only counts down, and the caller's commit makes the
            // insert permanent.
            try
            {
                SQC_Insert += 1;
                int r = DbCmd.ExecuteNonQuery();
                // Cleared straight away so that the identity query below runs without the insert's
                // parameters.
                DbCmd.Parameters.Clear();
                if (r <= 0)
                {
                    // The catch below rolls back, once.
                    RetMsg = new inc.BaseClass.ReturnMessage(false, "Query Failed", r);
                    throw new LibException("Insert Failed", "SQL_InsertAndGetId");
                }
                decimal id = SQL_GetIdentity();
                Tran_Commit();
                RetMsg = new inc.BaseClass.ReturnMessage(true, "Query Succeed", r, id);
                return id;
            }
            catch (Exception es)
            {
                Tran_Rollback();
                // The rethrown message includes the SQL text that failed.
                throw new LibException("Insert Failed" + es.Message + DbCmd.CommandText, "SQL_InsertAndGetId" + es.Message);
            }
        }

        public bool SQL_InsertForCreate()
        {
            SQC_Insert += 1;
            int afr = 0;
            try
            {
                afr = DbCmd.ExecuteNonQuery();
            }
            catch (Exception es) { ThrowException(es, null); }
            DbCmd.Parameters.Clear();
            // No transaction is begun here, so none is rolled back: the caller that began one
            // rolls it back on the exception.
            if(afr <= 0) 
            { 
                RetMsg = new inc.BaseClass.ReturnMessage(false, "Query Failed", afr); 
                throw new LibException("Insert Failed", "SQL_InsertForCreate"); 
            }

            RetMsg = new inc.BaseClass.ReturnMessage(true, "Query Succeed", afr);
            
            return RetMsg.Succeed;
        }
        public decimal SQL_InsertAndGetId(string tablename, object[] objs)
        {
            // SQL_MakeInsertM2 loads DbCmd with the insert for tablename built from objs before
            // the shared insert path runs.
            FuncClassBase.SQL_MakeInsertM2(DbCmd,tablename,objs);
            //开始事务
            return SQL_InsertAndGetId();
        }
        public void SQL_NonQuery() { SQL_NonQuery("操作成功", "操作失败"); }
        public void SQL_NonQuery(string SucceedMsg, string FailedMsg) {
            try
            {
                int r = DbCmd.ExecuteNonQuery();
                DbCmd.Parameters.Clear();
                // Any non-negative row count counts as success, zero included; -1 does not.
                RetMsg= new inc.BaseClass.ReturnMessage(r>=0, r >= 0 ? SucceedMsg : FailedMsg, r);
            }
            catch (Exception es) { RetMsg = new inc.BaseClass.ReturnMessage(false, FailedMsg, -1); throw new LibException("ExecNonQuery Failed " + es.Message + this.SQL_QUERY, "SQL_NonQuery"); }
        }

        /// <summary>
        /// 释放当前对象的连接信息
        /// </summary>
        public void Dispose()
        {
            // Only an open connection is rolled back and closed. The rollback undoes a transaction
            // still one level deep. dbconn is kept, so DbConn can reopen it later.
            if (dbconn != null)
            {
                if (dbconn.State == System.Data.ConnectionState.Open)
                {
                    Tran_Rollback();
                    dbconn.Close();
                }
            }
        }
    }

    /// <summary>
    /// Carries the failing function's name alongside the message. The one-argument constructor
    /// leaves both public fields empty.
    /// </summary>
    public class LibException:Exception
    {
        public LibException(string message, string function) : this(message) { this.message = message; this.function = function; }
        public string message = "";
        public string function = "";
        public LibException(string message) : base(message) { }
    }
}
