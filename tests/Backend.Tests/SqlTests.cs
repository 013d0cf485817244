/*
 * Tests the SQL builders with no database. OfflineOperator's connection fails at once, so DbCmd is
 * read afterwards for its text and parameters. Plain normalizes generated parameter names and
 * whitespace so expected SQL compares as text. The tests cover the where, insert, update and
 * paging builders, SqlClassBaseWeb rows and their XML, parameter types, the transaction count
 * after a failure, connection-string quoting and RetFor.
 */
using System;
using System.Collections;
using System.Data.SqlClient;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using inc;
using inc.BaseClass;
using inc.HelpClass;
using incbase;
using Xunit;

namespace Backend.Tests
{
    /// <summary>
    /// No SQL Server can be had here: an operator whose OnException takes the failed connection
    /// still hands out its SqlCommand, so the SQL text and parameters are checked.
    /// </summary>
    public class SqlTests
    {
        private class OfflineOperator : OperatorClass
        {
            public OfflineOperator()
            {
                // No connection string: opening fails at once instead of after SqlClient's retries.
                dbconn = new SqlConnection();
                OnException += delegate (Exception es, object sender, object args) { };
            }

            /// <summary>
            /// Exposes trannum so a test can check that a failed insert opened no transaction.
            /// </summary>
            public int OpenTransactions { get { return trannum; } }
        }

        private static OperatorClass Operator()
        {
            return new OfflineOperator();
        }

        /// <summary>
        /// The text with each generated parameter name replaced by @p.
        /// </summary>
        private static string Plain(string sql)
        {
            // For example, "a =\n @VAR_" followed by 32 hex digits becomes "a = @p", because
            // whitespace runs collapse to one space as well.
            return Regex.Replace(Regex.Replace(sql, "@VAR_[0-9a-f]{32}", "@p"), @"\s+", " ").Trim();
        }

        [Fact]
        public void MakeWhere3BuildsEachOperator()
        {
            OperatorClass op = Operator();
            // Values come in triples of field, operator and value. A triple with an empty field
            // adds only its operator, which is how (, OR and ) group conditions.
            string where = FuncClassBase.SQL_MakeWhere3(op, new object[] {
                "a", "=", 1,
                "b", "IN", new[] { "x", "y'z" },
                "c", "LIKE", "%q%",
                "d", "IS", "null",
                "e", "RAW>=", "5",
                "", "(", "",
                "f", "=", "v",
                "", "OR", "",
                "g", "<>", 2,
                "", ")", "",
                "h", "IN", new string[0] });

            // Worked through: a and g get parameters, IN lists are inlined with quotes doubled,
            // and LIKE and IS come out lowercase. RAW>= inlines 5 as written, OR replaces the
            // joining AND inside the group, and the empty IN list becomes 1=2, which matches no
            // row.
            Assert.Equal("a = @p AND b IN ('x','y''z') AND c like @p AND d is null AND e >= 5 AND ( f = @p OR g <> @p ) AND 1=2", Plain(where));
            SqlParameterCollection ps = op.DbCmd.Parameters;
            // Four parameters, 1, %q%, v and 2 in order, and the int keeps the Int type.
            Assert.Equal(4, ps.Count);
            Assert.Equal(new object[] { 1, "%q%", "v", 2 }, new[] { ps[0].Value, ps[1].Value, ps[2].Value, ps[3].Value });
            Assert.Equal(System.Data.SqlDbType.Int, ps[0].SqlDbType);
        }

        [Fact]
        public void MakeInsertM2AndMakeUpdateBuildTheirStatements()
        {
            SqlCommand cmd = Operator().DbCmd;
            // All names come first, then all values: name, age and nick go with Ann, 30 and null,
            // and the null value drops nick from the statement.
            FuncClassBase.SQL_MakeInsertM2(cmd, "users", new object[] { "name", "age", "nick", "Ann", 30, null });
            Assert.Equal("INSERT users (name,age) VALUES(@name,@age);", cmd.CommandText);
            Assert.Equal("Ann", cmd.Parameters["@name"].Value);
            Assert.Equal(30, cmd.Parameters["@age"].Value);

            cmd.Parameters.Clear();
            // Triples again. A StringBuilder value is bound as a parameter, and the array { "+", 5
            // } gives score=score + @p.
            string set = FuncClassBase.SQL_MakeUpdate(cmd, new object[] { "name", "=", new StringBuilder("B"), "score", "=", new object[] { "+", 5 } }, 3);
            Assert.Equal("name=@p,score=score + @p", Plain(set));
            // Index 1 holds 5, so the StringBuilder took index 0.
            Assert.Equal(5, cmd.Parameters[1].Value);
            // A triple cut short throws LibException.
            Assert.Throws<LibException>(() => FuncClassBase.SQL_MakeUpdate(cmd, new object[] { "a", "=" }, 3));
        }

        [Fact]
        public void MakeWhere5JoinsTwoTables()
        {
            OperatorClass op = Operator();
            // Groups of five: side of the left name, left name, operator, side or 常数 for the right
            // value, and that value. The join t1.id=t2.uid comes first.
            string where = FuncClass.SQL_MakeWhere5(op, "t1", "t2", "id", "uid", new object[] {
                E.EUQT.表1字段, "name", "=", E.EUQT.常数, "x",
                E.EUQT.表2字段, "age", ">", E.EUQT.表1字段, "minage",
                E.EUQT.表1字段, "k", " IN ", E.EUQT.常数, new[] { 1, 2 },
                E.EUQT.表2字段, "d", "IS", E.EUQT.常数, null });

            // The two-int IN array gives two parameters and x gives one: three in all. The field
            // against t1.minage and the null test need none.
            Assert.Equal("t1.id=t2.uid AND t1.name=@p AND t2.age>t1.minage AND t1.k IN (@p,@p) AND t2.d is null", Plain(where));
            Assert.Equal(3, op.DbCmd.Parameters.Count);
            // E.EUQT.常数 in the left position throws.
            Assert.Throws<Exception>(() => FuncClass.SQL_MakeWhere5(op, "t1", "t2", "id", "uid", new object[] { E.EUQT.常数, "a", "=", E.EUQT.常数, 1 }));
        }

        private class UserRow : SqlClassBaseWeb
        {
            public UserRow(OperatorClass op, Hashtable ht, bool[] view)
            {
                // The third argument picks the key field: 0 here, so id. KeylessRow's -1 gives no
                // key, which AddWherePrimary rejects.
                initbase(new[] { "id", "name", "when", "price" }, "users", 0, "user");
                init(op, ht);
                if (view != null) init_set_propertysview(view);
            }
        }

        private static string Xml(UserRow row)
        {
            StringWriter sw = new StringWriter();
            XmlTextWriter w = new XmlTextWriter(sw);
            w.WriteStartElement("root");
            row.XML_ForNode(ref w, true, true);
            w.WriteEndElement();
            w.Flush();
            return sw.ToString();
        }

        [Fact]
        public void XmlForNodeWritesTheShownFields()
        {
            Hashtable ht = new Hashtable { { "id", 1 }, { "name", "A&B" }, { "when", new DateTime(2020, 1, 2, 3, 4, 5) }, { "price", 3.456m } };
            // The DateTime is written as yyyy-MM-dd HH:mm:ss, and the decimal is rounded to two
            // places: 3.456 gives 3.46.
            Assert.Equal("<root type=\"user\"><id>1</id><name>A&amp;B</name><when>2020-01-02 03:04:05</when><price>3.46</price></root>",
                Xml(new UserRow(Operator(), ht, null)));

            Hashtable ht2 = new Hashtable { { "id", 2 }, { "name", "" }, { "price", 1m } };
            // The last view flag hides price, when has no value, and the empty name is left out,
            // so only id remains.
            Assert.Equal("<root type=\"user\"><id>2</id></root>", Xml(new UserRow(Operator(), ht2, new[] { true, true, true, false })));
        }

        private class KeylessRow : SqlClassBaseWeb
        {
            public KeylessRow(OperatorClass op)
            {
                initbase(new[] { "name" }, "notes", -1, "note");
                init(op);
            }
        }

        [Fact]
        public void RowsKeepTheirOperatorAndNullFieldsAndNeedAKey()
        {
            OfflineOperator op = new OfflineOperator();
            // A null value from the table still becomes a field that can be set later.
            UserRow adopted = new UserRow(op, new Hashtable { { "id", 1 }, { "name", null } }, null);
            adopted["name"] = "B";
            Assert.Equal("B", adopted["name"]);

            UserRow empty = new UserRow(op, new Hashtable(), null);
            // The offline update fails before it sets an outcome, so one is set here.
            op.RetFor(false);
            empty.SQL_ExecUpdate(true, new AFSQLUpdate(op, "users").AddWhere("id", 5), "name", "x");
            // The update text is still built, with SET from the name/value pair and WHERE from
            // AddWhere.
            Assert.Equal("UPDATE users SET name=@p WHERE id = @p", Plain(op.DbCmd.CommandText));

            Assert.Throws<Exception>(() => new AFSQLUpdate(op, "notes").AddWherePrimary(new KeylessRow(op)));
        }

        [Fact]
        public void PagingOrdersRowsAndParametersGetTheirTypes()
        {
            OfflineOperator op = new OfflineOperator();
            // With no order column passed, ROW_NUMBER orders by (SELECT NULL).
            FuncClassBase.SQL_GetPage(op, 2, 10, "users");
            Assert.Contains("ROW_NUMBER() OVER (ORDER BY (SELECT NULL))", op.DbCmd.CommandText);

            // double, float, short and Guid map to Float, Real, SmallInt and UniqueIdentifier.
            FuncClassBase.SQL_MakeWhere3(op, new object[] { "a", "=", 1.5, "b", "=", 2.5f, "c", "=", (short)3, "d", "=", Guid.NewGuid() });
            SqlParameterCollection ps = op.DbCmd.Parameters;
            Assert.Equal(new[] { System.Data.SqlDbType.Float, System.Data.SqlDbType.Real, System.Data.SqlDbType.SmallInt, System.Data.SqlDbType.UniqueIdentifier },
                new[] { ps[0].SqlDbType, ps[1].SqlDbType, ps[2].SqlDbType, ps[3].SqlDbType });
        }

        [Fact]
        public void FailedInsertLeavesTheTransactionCountAlone()
        {
            OfflineOperator op = new OfflineOperator();
            FuncClassBase.SQL_MakeInsertM2(op.DbCmd, "users", new object[] { "name", "A" });
            // The insert fails on the dead connection, and the open-transaction count must stay 0
            // afterwards.
            Assert.Throws<LibException>(() => op.SQL_InsertForCreate());
            Assert.Equal(0, op.OpenTransactions);
        }

        [Fact]
        public void ConnectionStringKeepsSpecialCharactersInValues()
        {
            SqlConnectionStringBuilder cs = new SqlConnectionStringBuilder(
                new incbase.ConfigBase.DatabaseBase("h", "u", "p;w=\"x'", "d;b").ConnectionString);
            Assert.Equal("p;w=\"x'", cs.Password);
            Assert.Equal("d;b", cs.InitialCatalog);
            Assert.Equal("u", cs.UserID);
        }

        [Fact]
        public void RetForKeepsTheOutcome()
        {
            OperatorClass op = Operator();
            UserRow filled = new UserRow(op, new Hashtable { { "id", 1 } }, null);

            // A row counts as success with Code 1 and is kept as Data.
            Assert.True(op.RetFor(filled));
            Assert.Equal(1, op.RetMsg.Code);
            Assert.Same(filled, op.RetMsg.Data);

            Assert.False(op.RetFor(false, "no", 7));
            Assert.Equal("no", op.RetMsg.Message);
            Assert.Equal(7, op.RetMsg.Code);

            // A null row fails with Code -1 and clears Data but keeps the earlier message "no".
            Assert.False(op.RetFor((incbase.BaseClass.SqlClassBase)null));
            Assert.Equal(-1, op.RetMsg.Code);
            Assert.Equal("no", op.RetMsg.Message);
            Assert.Null(op.RetMsg.Data);
        }
    }
}
