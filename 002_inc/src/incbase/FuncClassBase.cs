/*
 * Static helpers for an ASP.NET WebForms application. They serialize SqlClassBase objects,
 * self-describing hashtables, NameValue lists and WebForms tables to XML, and they build and run
 * SQL Server statements from flat object arrays. Other helpers cover the HttpRuntime cache, URLs,
 * the request and session, IP and bit conversions, HTML rows, month lengths and hashing or
 * symmetric encryption. The XML writers share one XmlTextWriter passed by ref and must be called
 * while the right parent element is open. The SQL helpers all work on one OperatorClassBase.DbCmd:
 * clear its parameters, let a builder such as SQL_MakeWhere3 append parameters and text, set
 * CommandText, then execute, in that order.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Xml;
using System.Xml.Schema;
using System.Web.UI;
using System.Web;
using System.Xml.Xsl;
using System.Xml.XPath;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;
using incbase.BaseClass;

namespace incbase
{
	/// <summary>
	///功能类
	/// </summary>

	public class FuncClassBase
	{
		/// <summary>
		/// Format for the href of the xml-stylesheet instruction that XML_NameValues writes; {0} is
		/// replaced by the xsl name. It is a public static field, so a change applies to every
		/// later call in the process.
		/// </summary>
		public static string xslpathformat = "/xxx/xxx/{0}";

		#region 标准XML的Node输出
		/// <summary>
		/// Writes nothing at all, not even the wrapper element, for a null or empty array. Null
		/// entries are skipped, and every other object renders itself inside the wrapper through
		/// XML_ForNode.
		/// </summary>
		public static void XML_SqlClasses(string NodeName, SqlClassBase[] SqlClasses, ref XmlTextWriter WXF)
		{
			if (SqlClasses != null && SqlClasses.Length > 0)
			{
				WXF.WriteStartElement(NodeName);
				foreach (SqlClassBase m in SqlClasses)
				{
					if (m == null)
						continue;
					m.XML_ForNode(ref WXF, true, false);
				}
				WXF.WriteEndElement();
			}
		}
		/// <summary>
		/// Unlike XML_SqlClasses, this always writes the element, so a null object still produces
		/// an empty element named NodeName.
		/// </summary>
		public static void XML_SqlClass(string NodeName, SqlClassBase SqlClass, ref XmlTextWriter WXF)
		{
			WXF.WriteStartElement(NodeName);
			if (SqlClass != null)
				SqlClass.XML_ForNode(ref WXF, true, false);
			WXF.WriteEndElement();
		}
		/// <summary>
		/// The caller must pass a non-null array. Each table goes through XML_HashTable, which may
		/// write nothing for a table that has no published data.
		/// </summary>
		public static void XML_HashTables(Hashtable[] HTs, ref XmlTextWriter WXF)
		{
			if (HTs.Length == 0)
				return;
			// The wrapper name comes from the first table only. For example, "#name" = "User"
			// gives a root of "UserInfo", and a missing "#name" gives "Info".
			string RootName = HTs[0]["#name"] == null ? "Info" : HTs[0]["#name"].ToString() + "Info";
			WXF.WriteStartElement(RootName);
			foreach (Hashtable HT in HTs)
				XML_HashTable(HT, ref WXF);
			WXF.WriteEndElement();
		}
		/// <summary>
		/// A table describes itself: "#name" is its element name, "#ps" is a string[] of keys that
		/// may be written, and "#pspub" is a bool[] that says, at the same index, whether that key
		/// is published. The lock on HT makes this write wait for other code that locks the same
		/// table. Keys come out in hashtable enumeration order, not in the order of "#ps".
		/// </summary>
		public static void XML_HashTable(Hashtable HT, ref XmlTextWriter WXF)
		{
			lock (HT)
			{
				// All three meta keys are required. A Count of exactly 3 means the table holds
				// nothing but them, so no element is written.
				if (HT["#pspub"] == null || HT["#ps"] == null || HT["#name"] == null || HT.Count - 3 == 0)
					return;

				WXF.WriteStartElement(HT["#name"].ToString());
				bool[] pspubs = (bool[])HT["#pspub"];
				string[] pss = (string[])HT["#ps"];
				foreach (string key in HT.Keys)
				{
					// The meta keys are written only if "#ps" lists them. pspubs is indexed with
					// positions from pss, so it must be at least as long as pss.
					int i = Array.IndexOf(pss, key);
					if (i == -1 || pspubs[i] == false)
						continue;
					// The writer is chosen by runtime type. An array of tables recurses with its
					// own "…Info" wrapper, and a single table recurses directly. NameValue items
					// are written under their own Name rather than the key, and anything else goes
					// out as text under the key. A published value must be non-null, because the
					// last branch calls ToString on it.
					if (HT[key] is Hashtable[])
						XML_HashTables((Hashtable[])HT[key], ref WXF);
					else
						if (HT[key] is Hashtable)
							XML_HashTable((Hashtable)HT[key], ref WXF);
						else
							if (HT[key] is NameValue)
								XML_NameValue((NameValue)HT[key], ref WXF);
							else if (HT[key] is NameValue[])
							{
								NameValue[] NVs = (NameValue[])HT[key];
								foreach (NameValue NV in NVs)
									XML_NameValue(NV, ref WXF);
							}
							else
								XML_String(key, HT[key].ToString(), ref WXF);
				}
				WXF.WriteEndElement();
			}
		}
		/// <summary>
		/// A null or empty string produces no element, so empty fields are omitted rather than
		/// written as empty elements.
		/// </summary>
		public static void XML_String(string NodeName, string str, ref XmlTextWriter WXF)
		{
			if (str == null || str == "")
				return;
			WXF.WriteStartElement(NodeName);
			WXF.WriteString(str);
			WXF.WriteEndElement();
		}
		/// <summary>
		/// Copies every entry of a WebForms AttributeCollection onto the current element, so it
		/// must run after WriteStartElement and before any content.
		/// </summary>
		public static void XML_WriteAttributes(AttributeCollection Attributes, ref XmlTextWriter WXF)
		{
			foreach (string key in Attributes.Keys)
			{
				WXF.WriteAttributeString(key, Attributes[key]);
			}
		}
		/// <summary>
		/// Takes alternating name, value arguments. With a null array or an odd count nothing is
		/// written. A value is skipped when it is null, an empty Unit, the int 0 or an empty
		/// string. For example, ("ID","t1","maxlength",0,"Width",Unit.Empty) writes only ID="t1".
		/// </summary>
		public static void XML_WriteAttributes(ref XmlTextWriter WXF, params object[] objs)
		{
			if (objs == null || objs.Length % 2 != 0)
				return;
			for (int i = 0; i < objs.Length; i += 2)
			{
				if (objs[i + 1] == null ||
					(objs[i + 1] is System.Web.UI.WebControls.Unit && ((System.Web.UI.WebControls.Unit)objs[i + 1]).IsEmpty) ||
					(objs[i + 1] is int && (int)objs[i + 1] == 0) ||
					(objs[i + 1] is string && ((string)objs[i + 1] == null || (string)objs[i + 1] == ""))
					)
					continue;
				WXF.WriteAttributeString(objs[i].ToString(), objs[i + 1].ToString());
			}
		}
		/// <summary>
		/// A Label adds its text as content of the currently open element. A TextBox becomes an
		/// &lt;input&gt; element. Any other control type writes nothing.
		/// </summary>
		public static void XML_WriteControl(ref XmlTextWriter WXF, Control con)
		{
			if (con is System.Web.UI.WebControls.Label)
			{
				WXF.WriteString(((System.Web.UI.WebControls.Label)con).Text);
			}
			if (con is System.Web.UI.WebControls.TextBox)
			{
				System.Web.UI.WebControls.TextBox t = (System.Web.UI.WebControls.TextBox)con;
				WXF.WriteStartElement("input");
				// The ID serves as both the id and the form name. MaxLength 0, empty Height or
				// Width, and Columns 0 are dropped by the skip rules of XML_WriteAttributes.
				XML_WriteAttributes(ref WXF,
					"type", "text",
					"ID", t.ID,
					"name", t.ID,
					"maxlength", t.MaxLength,
					"Height", t.Height,
					"Width", t.Width,
					"size", t.Columns,
					"value", t.Text);
				// The text appears twice: once in the value attribute and once as the element's
				// content.
				WXF.WriteString(((System.Web.UI.WebControls.TextBox)con).Text);
				WXF.WriteEndElement();
			}
		}
		/// <summary>
		/// Mirrors a WebForms Table as Table, tr and td elements, each carrying its ID, Height and
		/// Width when set. The Table element also carries the table's extra attributes.
		/// </summary>
		public static void XML_Table(System.Web.UI.WebControls.Table table, ref XmlTextWriter WXF)
		{
			WXF.WriteStartElement("Table");
			XML_WriteAttributes(ref WXF, "ID", table.ID, "Height", table.Height, "Width", table.Width);
			XML_WriteAttributes(table.Attributes, ref WXF);
			foreach (System.Web.UI.WebControls.TableRow row in table.Rows)
			{
				WXF.WriteStartElement("tr");
				XML_WriteAttributes(ref WXF, "ID", row.ID, "Height", row.Height, "Width", row.Width);
				foreach (System.Web.UI.WebControls.TableCell celllbl in row.Cells)
				{
					WXF.WriteStartElement("td");
					XML_WriteAttributes(ref WXF, "ID", celllbl.ID, "Height", celllbl.Height, "Width", celllbl.Width);
					// A cell's Text is used only when the cell has no child controls. Once it has
					// controls, only the controls are rendered.
					if (celllbl.Controls.Count == 0 && celllbl.Text != null && celllbl.Text != "")
						WXF.WriteString(celllbl.Text);
					else
						foreach (Control o in celllbl.Controls)
						{
							XML_WriteControl(ref WXF, o);
						}
					WXF.WriteEndElement();
				}
				WXF.WriteEndElement();
			}
			WXF.WriteEndElement();
		}
		/// <summary>
		/// Writes an element named NV.Name. A null value writes nothing, and so does a value whose
		/// string is empty, through XML_String.
		/// </summary>
		public static void XML_NameValue(NameValue NV, ref XmlTextWriter WXF)
		{
			if (NV.Value != null)
				XML_String(NV.Name, NV.Value.ToString(), ref WXF);
		}
		#endregion
		#region 标准XML文档输出
		public static string XML_NameValues(string RootName, IEnumerable NVs)
		{
			return FuncClassBase.XML_NameValues(RootName, "", NVs);
		}
		/// <summary>
		/// Builds a complete indented XML document in memory, using ConfigBase.DefaultEncoding, and
		/// returns it as a string. A null sequence gives "". Items that are not NameValue are
		/// ignored.
		/// </summary>
		public static string XML_NameValues(string RootName, string xsl, IEnumerable NVs)
		{
			if (NVs == null)
				return "";
			MemoryStream ms = new MemoryStream();
			XmlTextWriter WXF = new XmlTextWriter(ms, ConfigBase.DefaultEncoding);
			WXF.Formatting = Formatting.Indented;
			WXF.WriteStartDocument();
			// With xsl = "list.xsl", the instruction is type='text/xsl' with an href equal to
			// xslpathformat after {0} is replaced by "list.xsl".
			if (xsl != null && xsl != "")
				WXF.WriteProcessingInstruction("xml-stylesheet", String.Format("type='text/xsl' href='" + FuncClassBase.xslpathformat + "' ", xsl));

			WXF.WriteStartElement(RootName);
			foreach (object o in NVs)
			{
				if (!(o is NameValue))
					continue;
				NameValue NV = (NameValue)o;
				string Name = NV.Name;
				object Value = NV.Value;
				// Each value's runtime type selects the writer. A value of any type not listed,
				// such as an int or a DateTime, writes nothing.
				if (Value is string)
					XML_String(Name, (string)Value, ref WXF);
				else if (Value is SqlClassBase)
					XML_SqlClass(Name, (SqlClassBase)Value, ref WXF);
				else if (Value is SqlClassBase[])
					XML_SqlClasses(Name, (SqlClassBase[])Value, ref WXF);
				else if (Value is NameValue[] ||
					Value is ArrayList)
				{
					// A NameValue[] or ArrayList becomes a wrapper element named Name, with one
					// child per item named by the item's Name. Every non-null ArrayList item must
					// be a NameValue or the foreach cast throws, and each item's Value must be
					// non-null for its text.
					WXF.WriteStartElement(Name);
					IEnumerable ary = (IEnumerable)Value;
					foreach (NameValue nv in ary)
					{
						if (nv == null)
							continue;
						WXF.WriteStartElement(nv.Name);
						// The optional NV pair adds one attribute through the skip rules, so an
						// empty value is dropped. Entries in Attributes are always written, with a
						// null value written as "".
						if (nv.NV != null)
							XML_WriteAttributes(ref WXF, nv.NV.Name, nv.NV.Value.ToString());
						if (nv.Attributes != null)
						{
							foreach (NameValue NVA in nv.Attributes)
							{
								WXF.WriteAttributeString(NVA.Name, NVA.Value == null ? "" : NVA.Value.ToString());
							}
						}
						WXF.WriteString(nv.Value.ToString());
						WXF.WriteEndElement();
					}
					WXF.WriteEndElement();
				}
				else if (Value is System.Web.UI.WebControls.Table)
					XML_Table((System.Web.UI.WebControls.Table)Value, ref WXF);
			}
			WXF.WriteEndElement();
			WXF.WriteEndDocument();
			// The flush pushes buffered output into the MemoryStream before Convert_String rewinds
			// and reads it. The writer is closed only after reading, because closing it also
			// closes the stream.
			WXF.Flush();
			string str = Convert_String(ms);
			WXF.Close();
			return str;
		}
		/// <summary>
		/// Turns alternating name, value arguments into NameValues for XML_NameValues. For example,
		/// ("Title","Hi","Rows",rows) gives two entries, and an odd count throws LibException with
		/// the count.
		/// </summary>
		public static string XML_Objects(string RootName, params object[] objs)
		{
			if (objs != null && objs.Length != 0 && objs.Length % 2 != 0)
				throw new LibException("参数错误," + objs.Length.ToString(), "incbase.FuncClassBase.XML_Objects");
			NameValue[] NVs = new NameValue[objs.Length / 2];
			for (int i = 0; i < objs.Length; i += 2)
			{
				NVs[i / 2] = new NameValue(objs[i].ToString(), objs[i + 1]);
			}
			return FuncClassBase.XML_NameValues(RootName, NVs);
		}
		/// <summary>
		/// The PageViewBase is enumerated as the NameValue sequence, and its xsl member selects the
		/// stylesheet.
		/// </summary>
		public static string XML_PageView(string RootName, PageViewBase PVB)
		{
			return FuncClassBase.XML_NameValues(RootName, PVB.xsl, PVB);
		}
		#endregion

		/// <summary>
		/// Prefixes the current local time and appends the line to ListLog while holding ListLog's
		/// own lock.
		/// </summary>
		private static void Log(string logmsg)
		{
			lock (ListLog) ListLog.Add(string.Format("{0} {1}", DateTime.Now, logmsg));
		}
		private static void Log(string strformat, params object[] args)
		{
			Log(string.Format(strformat, args));
		}
		/// <summary>
		/// When set, cache reads and writes are recorded in ListLog.
		/// </summary>
		public static bool IsProg = false;
		/// <summary>
		/// Shared by all requests. Code that enumerates or clears it should lock the list, just as
		/// Log does.
		/// </summary>
		public static List<string> ListLog = new List<string>();
		#region Cache
		/// <summary>
		/// Returns null when the key is missing or the item has expired.
		/// </summary>
		public static object Cache_GetObj(string key)
		{
			if (IsProg)
			{
				Log("获取Cache_GetObj {0}", key);
			}
			return HttpRuntime.Cache.Get(key);
		}
		/// <summary>
		/// 添加或更改Cache,默认时间20分钟
		/// </summary>
		/// <param name="key"></param>
		/// <param name="value"></param>
		public static void Cache_SetObj(string key, object value)
		{
			Cache_SetObj(key, value, 20, 0);
		}
		/// <summary>
		/// The cache is application-wide, so keys are shared by all users. Seconds of 60 or more
		/// are carried into minutes: min 20, sec 90 becomes 21 min 30 s, which is also what gets
		/// logged.
		/// </summary>
		public static void Cache_SetObj(string key, object value, int min, int sec)
		{
			if (sec >= 60)
			{
				min += sec / 60;
				sec %= 60;
			}

			if (IsProg)
			{
				Log("设置Cache_SetObj {0},{1},{2}", min, sec, key);
			}
			// Cache.Add leaves an existing entry in place, so the old item is removed first so
			// that the new value replaces it.
			HttpRuntime.Cache.Remove(key);
			// Sliding expiration only: the item disappears after min:sec without any access, and
			// each read restarts that window. There is no dependency and no removal callback.
			HttpRuntime.Cache.Add(key, value, null, System.Web.Caching.Cache.NoAbsoluteExpiration, new TimeSpan(0, min, sec), System.Web.Caching.CacheItemPriority.Normal, null);
		}
		public static void Cache_RemoveObj(string key)
		{
			HttpRuntime.Cache.Remove(key);
		}
		#endregion
		#region SQL
		public static void SQL_MakeSQLCmd(params object[] objs)
		{
			if (objs.Length < 2 || objs.Length % 3 != 2)
			{
				throw new LibException("参数错误," + objs.Length.ToString(), "incbase.FuncClass.MakeSQLCmd");
			}
			SqlCommand cmd = (SqlCommand) objs[0];
			cmd.Parameters.Clear();
			cmd.CommandText = (string)objs[1];
			for (int i = 2; i < objs.Length; i += 3)
			{
				cmd.Parameters.Add((string)objs[i], (SqlDbType)objs[i + 1]).Value = objs[i + 2];
			}
		}
		#region SqlBuilder
		/// <summary>
		/// Returns the first row or an empty Hashtable, never null, so callers test for keys rather
		/// than for null.
		/// </summary>
		public static Hashtable SQL_GetResult(OperatorClassBase OperatorBase)
		{
			List<Hashtable> htres = FuncClassBase.SQL_GetResults(OperatorBase);
			if (htres.Count > 0)
				return htres[0];
			else
				return new Hashtable();
		}
		/// <summary>
		/// Runs whatever text and parameters DbCmd currently holds. Each row becomes a Hashtable
		/// keyed by column name, with SQL NULL stored as DBNull.Value rather than null.
		/// </summary>
		public static List<Hashtable> SQL_GetResults(OperatorClassBase OperatorBase)
		{
			List<Hashtable> retlist = new List<Hashtable>();
			SqlDataReader reader = null;
			try
			{
				// Counts the query on the operator before executing it.
				OperatorBase.SQC_Select++;
				reader = OperatorBase.DbCmd.ExecuteReader();
				// With no rows the list stays empty. Column names are read once, from the first
				// row.
				if (reader.Read())
				{
					string[] readerkeys = new string[reader.FieldCount];
					for (int j = 0; j < reader.FieldCount; j++)
					{
						readerkeys[j] = reader.GetName(j);
					}

					do
					{
						Hashtable rowret = new Hashtable();
						for (int i = 0; i < readerkeys.Length; i++)
						{
							// The null check keeps the first entry when a result set has two
							// columns with the same name.
							if (rowret[readerkeys[i]] == null)
								rowret.Add(readerkeys[i], reader[readerkeys[i]]);
						}
						retlist.Add(rowret);
					} while (reader.Read());
				}
				// The reader is closed before anything else can use the connection. Parameters are
				// cleared only on success, which leaves the command ready for the next builder.
				reader.Close();
				OperatorBase.DbCmd.Parameters.Clear();
			}
			catch (Exception e)
			{
				// On failure the reader is closed and the exception is handed to ThrowException.
				// If that returns, the rows gathered so far are returned.
				if (reader != null) reader.Close();
				OperatorBase.ThrowException(e, null);
			}
			return retlist;
		}
		#endregion
		/// <summary>
		/// 获取一条记录
		/// </summary>
		/// <param name="table"></param>
		/// <param name="fname"></param>
		/// <param name="fvalue"></param>
		/// <returns></returns>
		public static Hashtable SQL_GetOneLine(OperatorClassBase OperatorBase, string table, string fname, object fvalue)
		{
			// Wraps a single column and value as one pair for the array overload.
			object[] objs = new object[] { fname, fvalue };
			return FuncClassBase.SQL_GetOneLine(OperatorBase, table, objs);
		}
		/// <summary>
		/// Same pairs and WHERE shape as SQL_GetOneLine, but each value is written into the SQL
		/// text by SQL_UnSafe_GetWhere, and no parameters are added.
		/// </summary>
		public static Hashtable SQL_UnSafe_GetOneLine(OperatorClassBase OperatorBase, string table, object[] objs)
		{
			if (objs.Length < 2 || objs.Length % 2 != 0)
				throw new LibException("参数错误," + objs.Length.ToString(), "incbase.FuncClass.SQL_GetOneLine");
			string Where = "";
			SqlCommand cmd = OperatorBase.DbCmd;
			cmd.Parameters.Clear();
			for (int i = 0; i < objs.Length; i += 2)
			{
				string oname = objs[i].ToString();
				object ovalue = objs[i + 1];
				if (ovalue == null)
					continue;
				// For example, ("id",5,"name",null,"type","a") gives " id=5 AND type='a'". Pairs
				// with a null value are left out of the condition.
				Where += (Where != "" ? " AND" : "");
				Where += FuncClassBase.SQL_UnSafe_GetWhere(oname, ovalue);
			}
			// Throws when every value was null, so no unfiltered TOP 1 is run.
			if (Where == "")
				throw new LibException("参数错误," + objs.Length.ToString(), "incbase.FuncClass.SQL_GetOneLine WhereString is null");

			string sqlstr = string.Format("SELECT TOP 1 * FROM {0} WHERE {1};", table, Where);
			cmd.CommandText = sqlstr;

			return FuncClassBase.SQL_GetResult(OperatorBase);
		}
		public static Hashtable SQL_GetOneLine(OperatorClassBase OperatorBase, string table, object[] objs)
		{
			if (objs.Length < 2 || objs.Length % 2 != 0)
				throw new LibException("参数错误," + objs.Length.ToString(), "incbase.FuncClass.SQL_GetOneLine");
			string Where = "";
			SqlCommand cmd = OperatorBase.DbCmd;
			cmd.Parameters.Clear();
			for (int i = 0; i < objs.Length; i += 2)
			{
				string oname = objs[i].ToString();
				object ovalue = objs[i + 1];
				if (ovalue == null)
					continue;
				Where += (Where != "" ? " AND" : "");
				// For example, ("id",5,"state","a") on table T gives "SELECT TOP 1 * FROM T WHERE
				// id=@id AND state=@state;".
				Where += string.Format(" {0}=@{0}", objs[i].ToString());
				cmd.Parameters.Add("@" + oname, FuncClassBase.GetSqlDbType(ovalue)).Value = ovalue;
			}
			if (Where == "")
				throw new LibException("参数错误," + objs.Length.ToString(), "incbase.FuncClass.SQL_GetOneLine WhereString is null");

			string sqlstr = string.Format("SELECT TOP 1 * FROM {0} WHERE {1};", table, Where);
			cmd.CommandText = sqlstr;

			return FuncClassBase.SQL_GetResult(OperatorBase);
		}
		public static int SQL_GetCount(OperatorClassBase OperatorBase, string table, ArrayList AL_Objs)
		{
			return SQL_GetCount(OperatorBase, table, Convert_Objs(AL_Objs));
		}
		/// <summary>
		/// Reads count(*) through SQL_GetTopOne using the same condition triples as SQL_MakeWhere3.
		/// It returns 0 when no int "lines" column came back.
		/// </summary>
		public static int SQL_GetCount(OperatorClassBase OperatorBase, string table, object[] objs)
		{
			Hashtable tb = SQL_GetTopOne(OperatorBase, table, "", "count(*) as lines", objs);
			if (tb["lines"] == null || !(tb["lines"] is int))
				return 0;
			return (int)tb["lines"];
		}
		public static Hashtable SQL_GetTopOne(OperatorClassBase OperatorBase, string table, string orderby, string selectfields, ArrayList AL_Objs)
		{
			return SQL_GetTopOne(OperatorBase, table, orderby, selectfields, Convert_Objs(AL_Objs));
		}
		public static Hashtable SQL_GetTopOne(OperatorClassBase OperatorBase, string table, string orderby, string selectfields, object[] objs)
		{
			// "TOP 1 " is put in front of the select list. orderby must be a complete "ORDER BY …"
			// clause or "", since it is inserted verbatim.
			List<Hashtable> htres = SQL_GetSomeLine(OperatorBase, table, orderby, "TOP 1 " + selectfields, objs);
			return htres.Count > 0 ? htres[0] : new Hashtable();
		}
		public static Hashtable SQL_GetTopOne(OperatorClassBase OperatorBase, string table, string orderby, object[] objs)
		{
			return SQL_GetTopOne(OperatorBase, table, orderby, "*", objs);
		}
		public static Hashtable SQL_GetTopOne(OperatorClassBase OperatorBase, string table, string orderby, ArrayList AL_Objs)
		{
			return SQL_GetTopOne(OperatorBase, table, orderby, Convert_Objs(AL_Objs));
		}

		public static object SQL_GetScalar(OperatorClassBase OperatorBase, string table, string orderby, string selectfields, ArrayList AL_Objs)
		{
			return SQL_GetScalar(OperatorBase, table, orderby, selectfields, Convert_Objs(AL_Objs));
		}
		/// <summary>
		/// Returns the first column of the first row from ExecuteScalar: null when there are no
		/// rows, DBNull for SQL NULL.
		/// </summary>
		public static object SQL_GetScalar(OperatorClassBase OperatorBase, string table, string orderby,string selectfields,object[] objs)
		{
			// A null or empty condition array is accepted and means no WHERE. Otherwise the length
			// must be a positive multiple of 3.
			if (objs != null && (objs.Length != 0 && objs.Length < 3 || objs.Length >= 3 && objs.Length % 3 != 0))
				throw new LibException("参数错误," + objs.Length.ToString(), "incbase.FuncClass.SQL_GetSomeLine");
			OperatorBase.DbCmd.Parameters.Clear();
			string where = FuncClassBase.SQL_MakeWhere3(OperatorBase, objs);
			if (selectfields == "")
				selectfields = "*";
			if (where != "")
				where = " WHERE " + where;

			// Placeholders: {0} table, {1} where, {2} orderby, {3} fields. For example, T with
			// ("a","=",1) and "ORDER BY id" gives "SELECT * FROM T  WHERE  a = @VAR_… ORDER BY id;
			// ". The parameters added by SQL_MakeWhere3 stay on DbCmd for SQL_ExecuteScalar.
			string sqlstr = string.Format("SELECT {3} FROM {0} {1} {2}; ", table, where, orderby, selectfields);
			return SQL_ExecuteScalar(OperatorBase, sqlstr);
		}

		public static List<Hashtable> SQL_GetSomeLine(OperatorClassBase OperatorBase, string table, object[] objs)
		{
			return FuncClassBase.SQL_GetSomeLine(OperatorBase, table, "", objs);
		}
		/// <summary>
		/// Same validation and SQL shape as SQL_GetScalar, but every row is returned as a Hashtable
		/// through SQL_GetResults.
		/// </summary>
		public static List<Hashtable> SQL_GetSomeLine(OperatorClassBase OperatorBase, string table, string orderby, string selectfields, object[] objs)
		{
			if (objs != null && (objs.Length != 0 && objs.Length < 3 || objs.Length >= 3 && objs.Length % 3 != 0))
				throw new LibException("参数错误," + objs.Length.ToString(), "incbase.FuncClass.SQL_GetSomeLine");
			OperatorBase.DbCmd.Parameters.Clear();
			string where = FuncClassBase.SQL_MakeWhere3(OperatorBase, objs);
			if (selectfields == "")
				selectfields = "*";
			if (where != "")
				where = " WHERE " + where;

			string sqlstr = string.Format("SELECT {3} FROM {0} {1} {2}; ", table, where, orderby, selectfields);
			OperatorBase.DbCmd.CommandText = sqlstr;
			return FuncClassBase.SQL_GetResults(OperatorBase);
		}
		public static List<Hashtable> SQL_GetSomeLine(OperatorClassBase OperatorBase, string table, string orderby, object[] objs)
		{
			return FuncClassBase.SQL_GetSomeLine(OperatorBase, table, orderby, "*", objs);
		}
		public static List<Hashtable> SQL_GetSomeLine(OperatorClassBase OperatorBase, string table, ArrayList AL_Objs)
		{
			return FuncClassBase.SQL_GetSomeLine(OperatorBase, table, "", AL_Objs);
		}
		public static List<Hashtable> SQL_GetSomeLine(OperatorClassBase OperatorBase, string table, string orderby, string selectfields, ArrayList AL_Objs)
		{
			return FuncClassBase.SQL_GetSomeLine(OperatorBase, table, orderby, selectfields, FuncClassBase.Convert_Objs(AL_Objs));
		}
		public static List<Hashtable> SQL_GetSomeLine(OperatorClassBase OperatorBase, string table, string orderby, ArrayList AL_Objs)
		{
			return FuncClassBase.SQL_GetSomeLine(OperatorBase, table, orderby, "*", FuncClassBase.Convert_Objs(AL_Objs));
		}

		public static List<Hashtable> SQL_GetGroupBy(OperatorClassBase OperatorBase, string table, string groupby, string orderby, string selectfields, object[] objs)
		{
			if (objs != null && (objs.Length != 0 && objs.Length < 3 || objs.Length >= 3 && objs.Length % 3 != 0))
				throw new LibException("参数错误," + objs.Length.ToString(), "incbase.FuncClass.SQL_GetSomeLine");
			OperatorBase.DbCmd.Parameters.Clear();
			string where = FuncClassBase.SQL_MakeWhere3(OperatorBase, objs);
			if (selectfields == "")
				selectfields = "*";
			if (where != "")
				where = " WHERE " + where;
			// WHERE ({4}) comes before groupby ({1}) and orderby ({2}). Both must include their
			// own keywords, as in "GROUP BY type".
			string str = "select {3} from {0} {4} {1} {2}";
			string sqlstr = string.Format(str, table, groupby, orderby, selectfields, where);
			OperatorBase.DbCmd.CommandText = sqlstr;
			return FuncClassBase.SQL_GetResults(OperatorBase);
		}
		/// <summary>
		/// Pages are numbered from 1, and a page of 0 or below becomes page 1. The inner query
		/// numbers the filtered rows with ROW_NUMBER, and the outer query keeps one window of them.
		/// </summary>
		public static List<Hashtable> SQL_GetPage(OperatorClassBase OperatorBase, int page, int LineInPage, string table, string orderby, string selectfields, object[] objs)
		{
			if (page <= 0)
				page = 1;
			// For page 3 with 20 lines per page, topnum is 60 and botnum is 41, so rows 41 to 60
			// are returned.
			int topnum = page * LineInPage;
			int botnum = topnum - (LineInPage - 1);
			if (objs != null && (objs.Length != 0 && objs.Length < 3 || objs.Length >= 3 && objs.Length % 3 != 0))
				throw new LibException("参数错误," + objs.Length.ToString(), "incbase.FuncClass.SQL_GetPage");
			OperatorBase.DbCmd.Parameters.Clear();
			string where = FuncClassBase.SQL_MakeWhere3(OperatorBase, objs);
			if (selectfields == "")
				selectfields = "*";
			// ROW_NUMBER needs an ordering; without one the rows keep the order the table gives.
			if (orderby == "")
				orderby = "ORDER BY (SELECT NULL)";
			if (where != "")
				where = " WHERE " + where;
			// The inner query selects * plus RowNo, so selectfields must name columns of the table
			// or RowNo itself. orderby must be a complete "ORDER BY …", because it sits inside
			// OVER().
			string sqlstr = string.Format("SELECT top {1} {3} FROM (SELECT *,ROW_NUMBER() OVER ({2}) AS RowNo FROM {0} {4}) AS A WHERE RowNo >={5} and RowNo<={6}; ",
				table, LineInPage, orderby, selectfields, where, botnum, topnum);
			OperatorBase.DbCmd.CommandText = sqlstr;
			return FuncClassBase.SQL_GetResults(OperatorBase);
		}
		public static List<Hashtable> SQL_GetPage(OperatorClassBase OperatorBase, int page, int LineInPage, string table)
		{
			return SQL_GetPage(OperatorBase, page, LineInPage, table, "", "", new object[] { });
		}
		public static List<Hashtable> SQL_GetPage(OperatorClassBase OperatorBase, int page, int LineInPage, string table, string orderby, object[] objs)
		{
			return SQL_GetPage(OperatorBase, page, LineInPage, table, orderby, "", objs);
		}
		public static List<Hashtable> SQL_GetPage(OperatorClassBase OperatorBase, int page, int LineInPage, string table, string orderby, ArrayList AL_Objs)
		{
			return FuncClassBase.SQL_GetPage(OperatorBase, page, LineInPage, table, orderby, "", Convert_Objs(AL_Objs));
		}
		public static List<Hashtable> SQL_GetPage(OperatorClassBase OperatorBase, int page, int LineInPage, string table, string orderby, string selectfields, ArrayList AL_Objs)
		{
			return FuncClassBase.SQL_GetPage(OperatorBase, page, LineInPage, table, orderby, selectfields, FuncClassBase.Convert_Objs(AL_Objs));
		}
		public static bool SQL_Move(OperatorClassBase OperatorBase, string table_from, string table_to, ArrayList AL_Objs)
		{
			return FuncClassBase.SQL_Move(OperatorBase, table_from, table_to, Convert_Objs(AL_Objs));
		}
		/// <summary>
		/// Refuses to act when more than 1000 rows match: RetMsg is set to false with code -1.
		/// Otherwise it copies the matching rows and then deletes them using the same condition. It
		/// reports success only when the insert affected rows and the delete removed some.
		/// </summary>
		public static bool SQL_Move(OperatorClassBase OperatorBase, string table_from, string table_to, object[] objs)
		{
			int count = SQL_GetCount(OperatorBase, table_from, objs);
			if (count > 1000)
			{
				OperatorBase.RetMsg = new inc.BaseClass.ReturnMessage(false, "移动数量超限", -1);
				return false;
			}
			OperatorBase.DbCmd.Parameters.Clear();
			// Parameters are cleared before the condition is rebuilt, so the command holds only
			// the parameters of this WHERE.
			string Where = FuncClassBase.SQL_MakeWhere3(OperatorBase, objs);
			// "INSERT to SELECT * FROM from" requires both tables to have compatible columns in
			// the same order.
			string sqlstr = "INSERT " + table_to + " SELECT * FROM " + table_from + (Where == "" ? "" : " WHERE " + Where) + ";";
			OperatorBase.DbCmd.CommandText = sqlstr;
			int retint = OperatorBase.DbCmd.ExecuteNonQuery();
			bool IA = retint > 0;
			// SQL_Delete rebuilds the same WHERE with new parameter names. The condition array
			// must hold at least one triple, since SQL_Delete rejects empty conditions.
			bool del = FuncClassBase.SQL_Delete(OperatorBase, table_from, objs);
			OperatorBase.RetMsg = new inc.BaseClass.ReturnMessage(!IA ? false : del, "SQL_Move Succeed", retint);
			return OperatorBase.RetMsg.Succeed;
		}
		public static bool SQL_Delete(OperatorClassBase OperatorBase, string table, ArrayList AL_Objs)
		{
			return FuncClassBase.SQL_Delete(OperatorBase, table, FuncClassBase.Convert_Objs(AL_Objs));
		}
		/// <summary>
		/// Requires at least one condition triple, so the statement always carries a WHERE.
		/// Exceptions raised inside the try, including its own LibException, go to ThrowException,
		/// and false is returned if that call returns.
		/// </summary>
		public static bool SQL_Delete(OperatorClassBase OperatorBase, string table, object[] objs)
		{
			if (objs == null || objs.Length < 3 || objs.Length % 3 != 0)
				throw new LibException("参数错误," + objs.Length.ToString(), "incbase.FuncClass.SQL_Delete");
			try
			{
				OperatorBase.DbCmd.Parameters.Clear();
				string Where = FuncClassBase.SQL_MakeWhere3(OperatorBase, objs);
				// Conditions can add no text. For example, ("name","LIKE",5) adds nothing because
				// LIKE needs a string, and a WHERE shorter than 3 characters is rejected instead
				// of deleting every row.
				if (Where.Length < 3)
					throw new LibException("参数错误," + objs.Length.ToString(), "incbase.FuncClass.SQL_Delete");
				OperatorBase.DbCmd.CommandText = "DELETE FROM " + table + (Where == "" ? "" : " WHERE " + Where) + ";";
				int retint = OperatorBase.DbCmd.ExecuteNonQuery();
				OperatorBase.RetMsg = new inc.BaseClass.ReturnMessage(true, "SQL_Delete Succeed", retint);
				// RetMsg reports success even when no row matched, while the return value is true
				// only if rows were deleted.
				return retint > 0;
			}
			catch (Exception e)
			{
				OperatorBase.ThrowException(e, null);
				return false;
			}
		}
		/// <summary>
		/// Both arrays are triples of column, operator and value. The WHERE comes from
		/// SQL_MakeWhere3 and the SET from SQL_MakeUpdate with a group length of 3, and both add
		/// parameters to the same DbCmd after one Clear.
		/// </summary>
		public static bool SQL_UpdateLines(OperatorClassBase OperatorBase, string table, object[] objswhere, object[] objsupdate)
		{
			if (objswhere == null || objswhere.Length == 0 || objswhere.Length % 3 != 0)
				throw new LibException("参数错误 where " + objswhere.Length.ToString(), "incbase.FuncClass.SQL_UpdateLines");
			if (objsupdate == null || objsupdate.Length == 0 || objsupdate.Length % 3 != 0)
				throw new LibException("参数错误 update " + objsupdate.Length.ToString(), "incbase.FuncClass.SQL_UpdateLines");
			try
			{
				OperatorBase.DbCmd.Parameters.Clear();
				string where = FuncClassBase.SQL_MakeWhere3(OperatorBase, objswhere);
				string set = FuncClassBase.SQL_MakeUpdate3(OperatorBase, objsupdate);
				OperatorBase.DbCmd.CommandText = "UPDATE " + table + " SET " + set + " WHERE " + where;
				int retint = OperatorBase.DbCmd.ExecuteNonQuery();
				// Here success means at least one row changed, so an UPDATE that matched nothing
				// returns false.
				OperatorBase.RetMsg = new inc.BaseClass.ReturnMessage(retint > 0, "SQL_UpdateLines Succeed", retint);
				return OperatorBase.RetMsg.Succeed;
			}
			catch (Exception e)
			{
				OperatorBase.ThrowException(e, null);
				return false;
			}
		}
		public static bool SQL_UpdateLines(OperatorClassBase OperatorBase, string table, ArrayList AL_Where, ArrayList AL_Update)
		{
			return SQL_UpdateLines(OperatorBase, table, Convert_Objs(AL_Where), Convert_Objs(AL_Update));
		}
		/// <summary>
		/// 返回的条件语句
		/// </summary>
		/// <param name="objs">格式A1,S2,V3,A4,S5,V6... 
		///    * A1 参数名
		///    * S2 运算符
		///    * V3 数值
		/// 运算符:	=,>=,<=,<>,LIKE,NOT LIKE,CONTAINS  参数化传输
		///			IN,NOT IN  传输 string 或 集合
		///         IS数值 null,notnull
		///         RAW相等数值 例如RAW=
		/// 参数名为空且运算符为 AND,OR,(,) 时表示逻辑表达式
		/// </param>
		/// <returns></returns>
		public static string SQL_MakeWhere3(OperatorClassBase OperatorBase, object[] objs)
		{
			// The connector is always AND. The only way to get OR is an explicit special-word
			// triple with an empty column name.
			string[] SpecialWords = new string[] { "AND", "OR", "(", ")" };
			string logic = "AND";
			string Where = "";
			SqlCommand cmd = OperatorBase.DbCmd;
			if (objs != null && objs.Length != 0)
			{
				// After "(", the automatic AND is suppressed until ")", so conditions inside
				// parentheses need explicit AND or OR triples. For example, ("", "(", null,
				// "a","=",1, "", "OR", null, "b","=",2, "", ")", null, "c","=",3) gives "( a = @p1
				// OR b = @p2 ) AND c = @p3".
				bool openparenthes = false;
				for (int i = 0; i < objs.Length; i += 3)
				{
					string colname = objs[i].ToString();
					// optshow is uppercased for keyword matching. opt keeps the caller's case and
					// adds surrounding spaces, so ">=" is written as " >= ".
					string optshow = objs[i + 1].ToString().ToUpper();
					string opt = " " + objs[i + 1].ToString() + " ";
					// A new GUID gives every triple its own parameter name, so the same column can
					// be filtered twice, and names never collide across builders on one command.
					string parame = "@VAR_" + System.Guid.NewGuid().ToString().Replace("-", "");
					object value = objs[i + 2];

					// A special word is recognized only when the column name is exactly "". Such a
					// triple is written as is and adds no parameter.
					if (colname == "" && Array.IndexOf(SpecialWords, optshow) != -1)
					{
						if (optshow == "(")
						{
							openparenthes = true;
							if (Where != "")
								Where += " " + logic + " ";
						}
						if (optshow == ")")
							openparenthes = false;
						Where += " " + optshow + " ";
						continue;
					}
					if (Where != "" && !openparenthes)
					{
						Where += " " + logic + " ";
					}
					// EndsWith("IN") matches both IN and NOT IN. A string value is placed verbatim
					// inside the parentheses, so "1,2,3" gives " id IN (1,2,3)".
					if (opt.Trim().ToUpper().EndsWith("IN"))
					{
						if (value is string)
						{
							Where += " " + colname + opt + "(" + (string)value + ")";
						}
						// Each collection item is quoted, with embedded single quotes doubled:
						// {"a","o'k"} gives ('a','o''k'). An empty collection becomes " 1=2 ", so
						// the condition matches no rows.
						if (value is ICollection)
						{
							ICollection cfi = (ICollection)value;
							string valuelist = "";
							foreach (object o in cfi)
							{
								valuelist += (valuelist == "" ? "" : ",") + "'" + o.ToString().Replace("'", "''") + "'";
							}
							if (valuelist == "")
							{
								Where += " 1=2 ";
							}
							else
								Where += " " + colname + opt + "(" + valuelist + ")";
						}
					}
					else if (opt.Trim().ToUpper() == "NOT LIKE")
					{
						// LIKE, NOT LIKE and CONTAINS apply only to string values. The value is
						// sent as a parameter, so wildcards such as "%abc%" must already be part
						// of the value.
						if (value is string)
						{
							Where += string.Format("{0} not like {1}", colname, parame);
							cmd.Parameters.Add(parame, GetSqlDbType(value)).Value = value;
						}
					}
					else if (opt.Trim().ToUpper() == "LIKE")
					{
						if (value is string)
						{
							Where += string.Format("{0} like {1}", colname, parame);
							cmd.Parameters.Add(parame, GetSqlDbType(value)).Value = value;
						}
					}
					else if (opt.Trim().ToUpper() == "CONTAINS")
					{
						if (value is string)
						{
							// CONTAINS is the SQL Server full-text predicate, so the column needs
							// a full-text index.
							Where += string.Format("CONTAINS({0},{1})", colname, parame);
							cmd.Parameters.Add(parame, GetSqlDbType(value)).Value = value;
						}
					}
					else if (opt.Trim().ToUpper().EndsWith("IS"))
					{
						// Spaces are removed before the comparison, which is case-sensitive.
						// "null", "" or a non-string value gives IS NULL, "not null" gives IS NOT
						// NULL, and "NULL" in capitals adds nothing.
						string dbvalue = value is string ? (string)value : "";
						dbvalue = dbvalue.Replace(" ", "");
						if (dbvalue == "" || dbvalue == "null")
							Where += string.Format(" {0} is null", colname);
						else if (dbvalue == "notnull")
							Where += string.Format(" {0} is not null", colname);
					}
					else if (opt.Trim().ToUpper().StartsWith("RAW"))
					{
						// The three-letter prefix is removed and the rest is the operator. The
						// value is written as text, so ("age","RAW>=",18) gives " age >= 18" and
						// ("a","RAW=","b") compares against whatever b names in SQL.
						string rawopt = opt.Trim().Remove(0, 3);
						Where += string.Format(" {0} {1} {2}", colname, rawopt, value);
					}
					else
					{
						// Any other operator (=, <>, >=, <=) is written as given between the
						// column and a parameter typed by GetSqlDbType.
						Where += " " + colname + opt + parame;
						cmd.Parameters.Add(parame, GetSqlDbType(value)).Value = value;
					}
				}
			}
			return Where;
		}
		/// <summary>
		/// Returns "" for a null or empty array. Otherwise it builds the SET list on the operator's
		/// DbCmd, using triples.
		/// </summary>
		public static string SQL_MakeUpdate3(OperatorClassBase OperatorBase, object[] objs)
		{
			string set = "";
			SqlCommand cmd = OperatorBase.DbCmd;
			if (objs != null && objs.Length != 0)
			{
				set = SQL_MakeUpdate(OperatorBase.DbCmd, objs, 3);
			}
			return set;
		}
		#region SQL组装
		public static void SQL_MakeUpdateM1(SqlCommand cmd, string table, string Primary, object PrimaryValue, object[] objs)
		{
			if (objs == null || objs.Length < 2 || objs.Length % 2 != 0)
				throw new LibException("参数出错", "FuncClass.SQL_MakeUpdate");
			cmd.Parameters.Clear();
			string sqlstr = "UPDATE " + table + " SET ";
			for (int i = 0; i < objs.Length; i += 2)
			{
				string colname = objs[i].ToString();
				object opvalue = objs[i + 1];
				// Parameters are named after their columns, so a column may appear only once and
				// must differ from Primary.
				if (opvalue is object[] && ((object[])(opvalue)).Length == 2)
				{
					object[] para = (object[])opvalue;
					string optas = para[0].ToString();
					object optvalue = para[1];
					sqlstr += colname + "=" + colname + optas + "@" + colname + (i + 2 < objs.Length ? "," : "");
					cmd.Parameters.Add("@" + colname, GetSqlDbType(optvalue)).Value = optvalue;
				}
				else
				{
					sqlstr += colname + "=@" + colname + (i + 2 < objs.Length ? "," : "");
					if (opvalue is StringBuilder)
						cmd.Parameters.Add("@" + colname, GetSqlDbType(opvalue)).Value = opvalue.ToString();
					else
						cmd.Parameters.Add("@" + colname, GetSqlDbType(opvalue)).Value = opvalue;
				}
			}
			// The comma logic above adds a comma only when another pair follows, so the list ends
			// cleanly before WHERE.
			sqlstr += " WHERE " + Primary + "=@" + Primary + ";";
			cmd.Parameters.Add("@" + Primary, FuncClassBase.GetSqlDbType(PrimaryValue)).Value = PrimaryValue;
			cmd.CommandText = sqlstr;
		}
		/// <summary>
		/// 组装Update语句
		/// </summary>
		/// <param name="objs"></param>
		public static string SQL_MakeUpdate(SqlCommand cmd, object[] objs, int splitlength)
		{
			// The group length 2 means column, value, and 3 means column, operator, value. The
			// value is always the last item of the group. Existing parameters are kept, so the
			// caller clears the command first.
			if (objs == null || objs.Length < splitlength || objs.Length % splitlength != 0)
				throw new LibException("参数出错", "FuncClass.SQL_MakeUpdate");
			string set = "";
			for (int i = 0; i < objs.Length; i += splitlength)
			{
				string colname = objs[i].ToString();
				string colop = (splitlength == 3 ? objs[i + 1].ToString() : "=");
				// Each parameter name is built from inc.Config.GUID, so two columns get distinct
				// parameters only if that value changes between reads.
				string parname = "@VAR_" + inc.Config.GUID;
				object opvalue = objs[i + (splitlength - 1)];
				// Here too, a 2-element {operator, operand} value becomes "col=col op param", and
				// commas separate the assignments.
				if (opvalue is object[] && ((object[])(opvalue)).Length == 2)
				{
					object[] para = (object[])opvalue;
					string optas = para[0].ToString();
					object optvalue = para[1];
					set += (set == "" ? "" : ",") + string.Format("{0}={0} {1} {2}", colname, optas, parname);
					cmd.Parameters.Add(parname, GetSqlDbType(optvalue)).Value = optvalue;
				}
				else
				{
					set += (set == "" ? "" : ",") + string.Format(" {0}={1}", colname, parname);
					cmd.Parameters.Add(parname, GetSqlDbType(opvalue)).Value = opvalue;
				}
			}
			return set;
		}
		public static void SQL_MakeInsertM1(SqlCommand cmd, string table, object[] objs)
		{
			if (objs.Length % 2 != 0)
				throw new LibException("参数出错", "FuncClass.SQL_MakeInsertM1");
			string cols = "";
			string vars = "";
			cmd.Parameters.Clear();
			for (int i = 0; i < objs.Length; i += 2)
			{
				if (objs[i + 1] == null)
					continue;
				cols += (cols == "" ? "" : ",") + objs[i].ToString();
				vars += (vars == "" ? "" : ",") + "@" + objs[i].ToString();
				string col = objs[i].ToString();
				object var = objs[i + 1];
				if (var is StringBuilder)
					cmd.Parameters.Add("@" + col, GetSqlDbType(var)).Value = var.ToString();
				else
					cmd.Parameters.Add("@" + col, GetSqlDbType(var)).Value = var;
			}
			string sqlstr = string.Format("INSERT {0} ({1}) VALUES({2});", table, cols, vars);
			cmd.CommandText = sqlstr;
		}
		public static void SQL_MakeInsertM2(SqlCommand cmd, string table, object[] objs)
		{
			// Accepts all columns first, then all values, and interleaves them. With
			// (c1,c2,c3,v1,v2,v3) the indexes map to c1,v1,c2,v2,c3,v3, so v1 comes from position
			// (1+1)/2+3-1 = 3. An odd length is rejected by SQL_MakeInsertM1.
			object[] newobjs = new object[objs.Length];
			for (int i = 0; i < newobjs.Length; i++)
			{
				if (i % 2 == 1)
					newobjs[i] = objs[(i + 1) / 2 + objs.Length / 2 - 1];
				else
					newobjs[i] = objs[(i + 2) / 2 - 1];
			}
			FuncClassBase.SQL_MakeInsertM1(cmd, table, newobjs);
		}
		public static void SQL_MakeInsertM2(SqlCommand cmd, string table, List<object> LI_Objs)
		{
			object[] newobjs = new object[LI_Objs.Count];
			for (int i = 0; i < newobjs.Length; i++)
			{
				if (i % 2 == 1)
					newobjs[i] = LI_Objs[(i + 1) / 2 + LI_Objs.Count / 2 - 1];
				else
					newobjs[i] = LI_Objs[(i + 2) / 2 - 1];
			}
			FuncClassBase.SQL_MakeInsertM1(cmd, table, newobjs);
		}
		#endregion
		/// <summary>
		/// These run the text with whatever parameters DbCmd already holds; they neither add nor
		/// clear any.
		/// </summary>
		public static int SQL_ExecuteNonQuery(OperatorClassBase Operatorbase, string sqltext)
		{
			Operatorbase.DbCmd.CommandText = sqltext;
			return Operatorbase.DbCmd.ExecuteNonQuery();
		}
		public static object SQL_ExecuteScalar(OperatorClassBase Operatorbase, string sqltext)
		{
			Operatorbase.DbCmd.CommandText = sqltext;
			return Operatorbase.DbCmd.ExecuteScalar();
		}
		#endregion
		#region URL
		/// <summary>
		/// 格式化成 模块,参数,数值,参数,数值
		/// </summary>
		/// <param name="objs"></param>
		/// <returns></returns>
		public static string URL_MakeQueryString(params object[] objs)
		{
			// Unwraps an object[] passed as the single first argument, then converts every item
			// with ToString, so no item may be null.
			object[] newobjs = objs;
			if (objs.Length > 0 && objs[0] is object[])
				newobjs = (object[])(objs[0]);
			string[] newos = new string[newobjs.Length];
			for (int i = 0; i < newobjs.Length; i++)
				newos[i] = newobjs[i].ToString();
			return URL_MakeQueryString(newos);
		}
		public static string URL_MakeQueryString(string[] objs)
		{
			// Expects the page followed by name, value pairs: ("list.aspx","id","5","p","2") gives
			// "list.aspx?id=5&p=2". Values are joined as given, without URL encoding.
			if (objs.Length < 3 || objs.Length % 2 != 1)
				throw new LibException("参数错误," + objs.Length.ToString(), "incbase.FuncClass.URL_MakeQueryString");
			string querystr = objs[0].ToString() + "?";
			for (int i = 1; i < objs.Length; i += 2)
			{
				querystr += (i == 1 ? "" : "&") + objs[i].ToString() + "=" + objs[i + 1].ToString();
			}
			return querystr;
		}
		/// <summary>
		/// 编辑解码 成字符串
		/// </summary>
		/// <param name="str">编辑解码字符串</param>
		/// <returns></returns>
		public static string URL_GetDeCode(string str)
		{
			// Reverses URL_GetEnCode: every two hex digits become one byte, decoded with
			// Encoding.Default, so "4142" gives "AB". An odd length returns "", and non-hex digits
			// make int.Parse throw.
			if (str.Length % 2 != 0)
				return "";
			byte[] bytes = new byte[str.Length / 2];
			for (int i = 0; i < str.Length; i += 2)
			{
				bytes[i / 2] = (byte)int.Parse(str.Substring(i, 2), System.Globalization.NumberStyles.HexNumber);
			}
			return System.Text.Encoding.Default.GetString(bytes);
		}
		/// <summary>
		/// 编辑成 字符串编辑解码
		/// </summary>
		/// <param name="str">要编辑解码字符串</param>
		/// <returns></returns>
		public static string URL_GetEnCode(string str)
		{
			// Each byte of the Encoding.Default form becomes two uppercase hex digits, for example
			// "AB" gives "4142". Both sides must share the same default code page.
			byte[] bytes = System.Text.Encoding.Default.GetBytes(str);
			string hexString = "";
			foreach (byte b in bytes)
			{
				hexString += b.ToString("x2").ToUpper();
			}
			return hexString;
		}
		#endregion
		#region Page
		public static string Page_GetForm(Page page, string name)
		{
			// These return "" instead of null for a missing field or parameter.
			string valuestr = page.Request.Form[name];
			return valuestr == null ? "" : valuestr;
		}
		public static string Page_GetQS(Page page, string name)
		{
			string valuestr = page.Request.QueryString[name];
			return valuestr == null ? "" : valuestr;
		}
		/// <summary>
		/// Reads the raw URL without decoding. Splitting on ?, = and &amp; gives [path, name1,
		/// value1, name2, value2, …], and names are checked at the odd indexes. For
		/// "/a.aspx?x=1&amp;y=%20" with name "y" the result is "%20". Each parameter must have the
		/// form name=value to keep the pairs aligned.
		/// </summary>
		public static string Page_GetRawQS(Page page, string name)
		{
			string[] ary = page.Request.RawUrl.Split("?=&".ToCharArray());
			for (int i = 1; i < ary.Length - 1; i += 2)
			{
				if (ary[i] == name)
					return ary[i + 1];
			}
			return "";
		}
		/// <summary>
		/// When clear is true the value is removed after reading, which makes it a one-time value.
		/// A missing entry gives "".
		/// </summary>
		public static string Page_GetSession(Page page, string name, bool clear)
		{
			object o = page.Session[name];
			if (clear)
				page.Session.Remove(name);
			return o == null ? "" : o.ToString();
		}
		public static object Page_GetSessionObject(Page page, string name, bool clear)
		{
			object o = page.Session[name];
			if (clear)
				page.Session.Remove(name);
			return o;
		}
		/// <summary>
		/// Takes a snapshot of the application-wide HttpRuntime cache at the moment of the call.
		/// </summary>
		public static ArrayList Page_GetCacheKeys()
		{
			ArrayList AL = new ArrayList();
			foreach (System.Collections.DictionaryEntry de in HttpRuntime.Cache)
			{
				AL.Add(de.Key);
			}
			return AL;
		}
		public static ArrayList Page_GetCaches()
		{
			ArrayList AL = new ArrayList();
			foreach (System.Collections.DictionaryEntry de in HttpRuntime.Cache)
			{
				AL.Add(de);
			}
			return AL;
		}
		public static void Page_TableClone(System.Web.UI.WebControls.Table from, System.Web.UI.WebControls.Table to)
		{
			// Rows are moved rather than copied, so "from" ends with no rows.
			to.Rows.Clear();
			// A copy of the rows, as adding a row to "to" takes it out of "from".
			foreach (System.Web.UI.WebControls.TableRow row in new ArrayList(from.Rows))
			{
				to.Rows.Add(row);
			}
		}
		/// <summary>
		/// Copies the layout properties and the CSS class, makes "to" visible, then moves every row
		/// across.
		/// </summary>
		public static void Page_TableClone(System.Web.UI.HtmlControls.HtmlTable from, System.Web.UI.HtmlControls.HtmlTable to)
		{
			to.Visible = true;
			to.Width = from.Width;
			to.Border = from.Border;
			to.BgColor = from.BgColor;
			to.CellPadding = from.CellPadding;
			to.CellSpacing = from.CellSpacing;
			to.Attributes["class"] = from.Attributes["class"];
			to.Rows.Clear();
			ArrayList AL = new ArrayList();
			// The rows are gathered first because adding one to "to" takes it out of "from".
			// Gathering in reverse and then adding in reverse restores the order: r0,r1,r2 are
			// stored as r2,r1,r0 and added as r0,r1,r2.
			for (int i = from.Rows.Count - 1; i >= 0; i--)
			{
				AL.Add(from.Rows[i]);
			}
			for (int i = AL.Count - 1; i >= 0; i--)
			{
				to.Rows.Add((System.Web.UI.HtmlControls.HtmlTableRow)AL[i]);
			}
		}
		#endregion
		#region ConvertsTo
		/// <summary>
		/// Any parse failure (null, non-numeric text or overflow) gives -1, which cannot be told
		/// apart from the input "-1".
		/// </summary>
		public static int Convert_Int32(string int32str)
		{
			try
			{
				return Int32.Parse(int32str);
			}
			catch
			{
				return -1;
			}
		}
		/// <summary>
		/// Copies the list into an array in the same order, for the object[] overloads.
		/// </summary>
		public static object[] Convert_Objs(ArrayList AL_Objs)
		{
			object[] objs = new object[AL_Objs.Count];
			for (int i = 0; i < AL_Objs.Count; i++)
				objs[i] = AL_Objs[i];
			return objs;
		}
		/// <summary>
		/// A null array or an odd count gives an empty array instead of throwing, unlike
		/// XML_Objects.
		/// </summary>
		public static NameValue[] Convert_NVs(params object[] objs)
		{
			if (objs == null || objs.Length % 2 != 0)
				return new NameValue[0];
			NameValue[] NVs = new NameValue[objs.Length / 2];
			for (int i = 0; i < objs.Length; i += 2)
				NVs[i / 2] = new NameValue(objs[i].ToString(), objs[i + 1]);
			return NVs;
		}
		/// <summary>
		/// Keys must be non-null and unique, because Hashtable.Add throws on a duplicate.
		/// </summary>
		public static Hashtable Make_Hashtable(params object[] objs)
		{
			Hashtable HT = new Hashtable();
			if (objs.Length < 2 || objs.Length % 2 != 0)
				throw new LibException("参数错误," + objs.Length.ToString(), "incbase.FuncClass.MakeHashtable");
			for (int i = 0; i < objs.Length; i += 2)
			{
				HT.Add(objs[i], objs[i + 1]);
			}
			return HT;
		}
		/// <summary>
		/// Appends a (name, "=", value) triple only when the value is a real filter. A negative
		/// Int32 is skipped, so the -1 from Convert_Int32 means "no filter", while 0 is kept. Empty
		/// strings and null are also skipped.
		/// </summary>
		public static void Make_ObjForSQLPara(ref ArrayList AL_Objs, string oname, object ovalue)
		{
			if (ovalue is Int32)
			{
				if (!((Int32)ovalue < 0))
				{
					AL_Objs.Add(oname);
					AL_Objs.Add("=");
					AL_Objs.Add(ovalue);
				}
			}
			else if (ovalue is string)
			{
				if (((String)ovalue) != "")
				{
					AL_Objs.Add(oname);
					AL_Objs.Add("=");
					AL_Objs.Add(ovalue);
				}
			}
			else if (ovalue != null)
			{
				AL_Objs.Add(oname);
				AL_Objs.Add("=");
				AL_Objs.Add(ovalue);
			}
		}
		/// <summary>
		/// IN and NOT IN are checked with EndsWith, as in SQL_MakeWhere3. Other operators are
		/// always appended, even with a null value.
		/// </summary>
		public static void Make_ObjForSQLPara(ref ArrayList AL_Objs, string oname, string oop, object ovalue)
		{
			if (oop.ToUpper().EndsWith("IN"))
			{
				if (ovalue == null)
					return;
				// An empty array drops the condition, so the query matches every row. An empty
				// collection passed to SQL_MakeWhere3 directly would instead match none through
				// 1=2.
				if (ovalue is Array && ((Array)ovalue).Length == 0)
					return;
				if (ovalue is string && ((string)ovalue == ""))
					return;
			}
			AL_Objs.Add(oname);
			AL_Objs.Add(oop);
			AL_Objs.Add(ovalue);
		}
		/// <summary>
		/// Maps CLR values to parameter types. Types not listed, including null and DBNull, map to
		/// Binary.
		/// </summary>
		public static SqlDbType GetSqlDbType(object value)
		{
			if (value is Int32) return SqlDbType.Int;
			if (value is Int64) return SqlDbType.BigInt;
			if (value is string)
			{
				// A string of 4000 characters or more becomes Text, and a shorter one becomes
				// VarChar (non-Unicode). "abc" is therefore VarChar.
				if (((string)value).Length >= 4000) return SqlDbType.Text;
				return SqlDbType.VarChar;
			}
			if (value is DateTime) return SqlDbType.DateTime;
			if (value is Decimal) return SqlDbType.Decimal;
			if (value is StringBuilder) return SqlDbType.Text;
			if (value is byte[]) return SqlDbType.Binary;
			if (value is bool) return SqlDbType.Bit;
			if (value is double) return SqlDbType.Float;
			if (value is float) return SqlDbType.Real;
			if (value is short) return SqlDbType.SmallInt;
			if (value is Guid) return SqlDbType.UniqueIdentifier;
			return SqlDbType.Binary;
		}
		#endregion
		#region NoneBase
		/// <summary>
		/// True for every built-in numeric type and for char. SQL_UnSafe_GetWhere uses it to pick
		/// an unquoted literal.
		/// </summary>
		private static bool Helper_CCDecimal(object value)
		{
			return value is decimal ||
				   value is sbyte ||
				   value is byte ||
				   value is short ||
				   value is ushort ||
				   value is int ||
				   value is uint ||
				   value is long ||
				   value is ulong ||
				   value is char ||
				   value is float ||
				   value is double;
		}
		/// <summary>
		/// Builds one " name=literal" term for SQL_UnSafe_GetOneLine. Numbers are written with
		/// ToString and no quotes. Every other value is quoted, with embedded single quotes
		/// doubled.
		/// </summary>
		private static string SQL_UnSafe_GetWhere(string fname, object fvalue)
		{
			if (FuncClassBase.Helper_CCDecimal(fvalue))
				return string.Format(" {0}={1}", fname, fvalue);
			else if (fvalue is DateTime)
			{
				// A DateTime is converted to UTC and written in the sortable yyyy-MM-ddTHH:mm:ss
				// form followed by Z.
				return string.Format(" {0}='{1}'", fname, ((DateTime)fvalue).ToUniversalTime().ToString("s") + "Z");
			}
			else if (fvalue is string)
				return string.Format(" {0}='{1}'", fname, fvalue.ToString().Replace("'", "''"));
			else
				return string.Format(" {0}='{1}'", fname, fvalue.ToString().Replace("'", "''"));
		}
		#endregion
		#region 远程采集
		/// <summary>
		/// Downloads the URL, decodes it with Encoding.Default and splits it into lines, then each
		/// line into comma fields. The first field of the first line is the status code. For
		/// "1,ok\nx,y" the code is 1 and the data is [["1","ok"],["x","y"]]. Any failure, network
		/// or parse, sets RetMsg to false with -1.
		/// </summary>
		public static inc.BaseClass.ReturnMessage Remote_Exec(OperatorClassBase OperatorBase, string url)
		{
			try
			{
				System.Net.WebClient MyWebClient = new System.Net.WebClient();

				Byte[] pageData = MyWebClient.DownloadData(url); //从指定网站下载数据
				string pageHtml = System.Text.Encoding.Default.GetString(pageData);

				string[] brr = pageHtml.Split("\n".ToCharArray());
				ArrayList ARes = new ArrayList();
				foreach (string s in brr)
				{
					string[] crr = s.Split(",".ToCharArray());
					ARes.Add(crr);
				}
				// Throws into the catch when the first field is not an integer, which turns any
				// badly formed response into the failure message.
				int ressucceed = Int32.Parse(((string[])(ARes[0]))[0]);

				OperatorBase.logline(url);
				OperatorBase.logline(pageHtml);
				OperatorBase.RetMsg = new inc.BaseClass.ReturnMessage(true, pageHtml, ressucceed, ARes);
				return OperatorBase.RetMsg;
			}
			catch
			{
				OperatorBase.RetMsg = new inc.BaseClass.ReturnMessage(false, "获取失败或返回数据格式错误", -1);
				return OperatorBase.RetMsg;
			}
		}
		/// <summary>
		/// Saves the download to the given path. RetMsg is set only on failure, so a successful
		/// call leaves the previous RetMsg in place.
		/// </summary>
		public static bool Remote_dlfile(OperatorClassBase OperatorBase, string url, string file)
		{
			try
			{
				System.Net.WebClient myWebClient = new System.Net.WebClient();
				myWebClient.DownloadFile(url, file);
				return true;
			}
			catch
			{
				OperatorBase.RetMsg = new inc.BaseClass.ReturnMessage(false, "获取失败或返回数据格式错误", -1);
				return false;
			}
		}
		#endregion
		#region Format
		/// <summary>
		/// The int is read as unsigned, and its lowest byte becomes the first octet: 0x0100007F
		/// gives 127.0.0.1. This is the inverse of ip2long.
		/// </summary>
		public static string long2ip(int iplong)
		{
			uint ip = (uint)iplong;
			byte[] bytes = new byte[4];
			for (int i = 0; i < 4; i++)
			{
				bytes[i] = (byte)(ip % 256);
				ip /= 256;
			}
			System.Net.IPAddress address = new System.Net.IPAddress(bytes);
			return address.ToString();
		}
		public static long ip2Int64(string ip)
		{
			byte[] b = System.Net.IPAddress.Parse(ip).GetAddressBytes();
			long x = 0;
			if (b.Length == 4)
			{
				for (int i = b.Length - 1; i >= 0; i--)
					x += (long)(System.Math.Pow(256, b.Length - i - 1) * b[i]);
			}
			return x;
		}
		public static int ip2long(string ip)
		{
			try
			{
				long ret = System.Net.IPAddress.Parse(ip).Address;
				return (int)ret;
			}
			catch
			{
				return 0;
			}
		}
		public static string Int642ip(long ip64)
		{
			long ip1 = ip64 % 256;
			ip64 = ip64 >> 8;
			long ip2 = ip64 % 256;
			ip64 = ip64 >> 8;
			long ip3 = ip64 % 256;
			ip64 = ip64 >> 8;
			long ip4 = ip64 % 256;
			return string.Format("{0}.{1}.{2}.{3}", ip4, ip3, ip2, ip1);
		}
		public static bool Format_IsNotNum(string str)
		{
			return !FuncClassBase.Format_IsNum(str);
		}
		/// <summary>
		/// Only characters 0 to 9 count as digits; signs, spaces and decimal points make it false.
		/// An empty string is reported as numeric.
		/// </summary>
		public static bool Format_IsNum(string str)
		{
			foreach (byte b in str)
			{
				if (b < '0' || b > '9')
					return false;
			}
			return true;
		}
		/// <summary>
		/// Every argument must be a string, or the foreach cast throws. The result is false as soon
		/// as one contains "/", so "a/b" fails.
		/// </summary>
		public static bool Format_Valid_Recv(params object[] objs)
		{
			foreach (string vr in objs)
			{
				if (vr.Split("/".ToCharArray()).Length != 1)
					return false;
			}
			return true;
		}
		/// <summary>
		/// Pads on the left with zeros up to the length: ("7", 3) gives "007". Longer strings are
		/// returned unchanged.
		/// </summary>
		public static string Format_StrLen(string str, int length)
		{
			while (str.Length < length)
				str = "0" + str;
			return str;
		}
		#endregion
		#region Convert
		/// <summary>
		/// Big-endian split, most significant byte first: 0x01020304 gives [1,2,3,4]. getint
		/// reverses it.
		/// </summary>
		private static byte[] getbyte(int vint)
		{
			uint uivint = (uint)vint;
			byte[] back = new byte[4];
			back[3] = (byte)(uivint % 256);
			uivint /= 256;
			back[2] = (byte)(uivint % 256);
			uivint /= 256;
			back[1] = (byte)(uivint % 256);
			uivint /= 256;
			back[0] = (byte)(uivint % 256);
			return back;
		}
		/// <summary>
		/// Any length other than 4 gives 0.
		/// </summary>
		private static uint getint(byte[] bytes)
		{
			if (bytes.Length != 4)
				return 0;
			uint back = (uint)bytes[3];
			back += (uint)(Math.Pow(256, 1) * bytes[2]);
			back += (uint)(Math.Pow(256, 2) * bytes[1]);
			back += (uint)(Math.Pow(256, 3) * bytes[0]);
			return back;
		}
		private bool AllowUnsafeBlocks
		{
			get
			{
				return true;
			}
		}
		public static void Pic_Remark()
		{

		}
		#endregion
		#region bit方法
		/// <summary>
		/// Element i is bit i, least significant first: 5 gives true, false, true, and then false
		/// for the rest. Exactly 32 shifts read each original bit once, even for negative values.
		/// </summary>
		public static bool[] Convert_Bools(int int32)
		{
			bool[] bs = new bool[32];
			for (int i = 0; i < 32; i++)
			{
				bs[i] = ((int32 & 1) == 1);
				int32 >>= 1;
			}
			return bs;
		}
		public static bool[] Convert_Bools(long int64)
		{
			bool[] bs = new bool[64];
			for (int i = 0; i < 64; i++)
			{
				bs[i] = ((int64 & 1) == 1);
				int64 >>= 1;
			}
			return bs;
		}
		/// <summary>
		/// If any string fails to parse the result is an empty array, never a partial one.
		/// </summary>
		public static Int64[] Convert_Array_Int64(string[] strs)
		{
			try
			{
				Int64[] argue = new Int64[strs.Length];
				for (int i = 0; i < strs.Length; i++)
					argue[i] = Int64.Parse(strs[i]);
				return argue;
			}
			catch
			{
				return new Int64[0];
			}
		}
		#endregion
		#region Convert
		public static string Convert_String(MemoryStream ms)
		{
			return Convert_String(ms, ConfigBase.DefaultEncoding);
		}
		/// <summary>
		/// Rewinds the stream to the start before reading. Closing the reader closes the
		/// MemoryStream too, so the stream cannot be used afterwards.
		/// </summary>
		public static string Convert_String(MemoryStream ms, System.Text.Encoding code)
		{
			ms.Position = 0;
			StreamReader sr = new StreamReader(ms, code);
			string str = sr.ReadToEnd();
			sr.Close();
			return str;
		}
		#endregion
		#region HTML
		/// <summary>
		/// Applies the same horizontal alignment to every cell of every row.
		/// </summary>
		public static void HTML_SetAttAlign(System.Web.UI.HtmlControls.HtmlTable htmltable, string align)
		{
			foreach (System.Web.UI.HtmlControls.HtmlTableRow htmltablerow in htmltable.Rows)
			{
				foreach (System.Web.UI.HtmlControls.HtmlTableCell htmltablecell in htmltablerow.Cells)
				{
					htmltablecell.Align = align;
				}
			}
		}
		public static System.Web.UI.HtmlControls.HtmlTableRow HTML_Record_AddLine(System.Web.UI.HtmlControls.HtmlTable TRecord, params object[] objs)
		{
			return HTML_Record_AddLine(TRecord, -1, objs);
		}
		/// <summary>
		/// Each argument becomes one cell. Strings and ints become Labels, an object[] adds each
		/// element as a control, a Control is added directly, and anything else is shown through
		/// ToString. An index of 0 or more inserts the row at that position, and -1 appends it.
		/// </summary>
		public static System.Web.UI.HtmlControls.HtmlTableRow HTML_Record_AddLine(System.Web.UI.HtmlControls.HtmlTable TRecord, int index, params object[] objs)
		{
			System.Web.UI.HtmlControls.HtmlTableRow HTR = new System.Web.UI.HtmlControls.HtmlTableRow();
			foreach (object o in objs)
			{
				System.Web.UI.HtmlControls.HtmlTableCell HTC = new System.Web.UI.HtmlControls.HtmlTableCell();
				HTC.BgColor = "#FFFFFF";
				// A ready-made cell replaces the new one, so it keeps its own background instead
				// of the white default.
				if (o is System.Web.UI.HtmlControls.HtmlTableCell)
				{
					HTC = (System.Web.UI.HtmlControls.HtmlTableCell)(o);
				}
				else
				{
					if (o is String)
					{
						System.Web.UI.WebControls.Label lc = new System.Web.UI.WebControls.Label();
						lc.Text = (String)(o);
						HTC.Controls.Add(lc);
					}
					else if (o is Int32)
					{
						System.Web.UI.WebControls.Label lc = new System.Web.UI.WebControls.Label();
						lc.Text = o.ToString();
						HTC.Controls.Add(lc);
					}
					else if (o is object[])
					{
						object[] os = (object[])o;
						foreach (object o1 in os)
							HTC.Controls.Add((System.Web.UI.Control)o1);
					}
					else
					{
						if (o is System.Web.UI.Control)
							HTC.Controls.Add((System.Web.UI.Control)o);
						else
						{
							System.Web.UI.WebControls.Label lc = new System.Web.UI.WebControls.Label();
							lc.Text = o.ToString();
							HTC.Controls.Add(lc);
						}
					}
				}
				HTR.Cells.Add(HTC);
			}
			if (index >= 0)
				TRecord.Rows.Insert(index, HTR);
			else
				TRecord.Rows.Add(HTR);
			return HTR;
		}
		/// <summary>
		/// Follows the same argument rules for a WebForms Table, with a default border width of 1.
		/// The row is always appended.
		/// </summary>
		public static System.Web.UI.WebControls.TableRow HTML_Record_AddLine(System.Web.UI.WebControls.Table TRecord, params object[] objs)
		{
			System.Web.UI.WebControls.TableRow HTR = new System.Web.UI.WebControls.TableRow();
			foreach (object o in objs)
			{
				System.Web.UI.WebControls.TableCell HTC = new System.Web.UI.WebControls.TableCell();
				HTC.BorderWidth = 1;
				if (o is System.Web.UI.WebControls.TableCell)
				{
					HTC = (System.Web.UI.WebControls.TableCell)(o);
				}
				else
				{
					if (o is String)
					{
						System.Web.UI.WebControls.Label lc = new System.Web.UI.WebControls.Label();
						lc.Text = (String)(o);
						HTC.Controls.Add(lc);
					}
					else if (o is Int32)
					{
						System.Web.UI.WebControls.Label lc = new System.Web.UI.WebControls.Label();
						lc.Text = o.ToString();
						HTC.Controls.Add(lc);
					}
					else if (o is object[])
					{
						object[] os = (object[])o;
						foreach (object o1 in os)
							HTC.Controls.Add((System.Web.UI.Control)o1);
					}
					else
					{
						if (o is System.Web.UI.Control)
							HTC.Controls.Add((System.Web.UI.Control)o);
						else
						{
							System.Web.UI.WebControls.Label lc = new System.Web.UI.WebControls.Label();
							lc.Text = o.ToString();
							HTC.Controls.Add(lc);
						}
					}
				}
				HTR.Cells.Add(HTC);
			}
			TRecord.Rows.Add(HTR);
			return HTR;
		}
		public static string HTML_MakeLink(string text, string url)
		{
			return HTML_MakeLink(text, url, "_blank");
		}
		/// <summary>
		/// Text, URL and target are inserted as given, so any quotes or markup in them must already
		/// be HTML-encoded by the caller.
		/// </summary>
		public static string HTML_MakeLink(string text, string url, string target)
		{
			return "<a href=\"" + url + "\" target=\"" + target + "\">" + text + "</a>";
		}
		public static string HTML_MakeFont(string text, string color)
		{
			return "<font color=\"" + color + "\">" + text + "</font>";
		}
		#endregion
		#region Time
		/// <summary>
		/// 获取指定年份月份的天数
		/// </summary>
		/// <param name="year"></param>
		/// <param name="month"></param>
		/// <returns></returns>
		public static int Time_GetMonthDays(int year, int month)
		{
			// Outside 1 to 12 the result is 0. For other months, months after July are shifted by
			// one before the odd test: 1→31, 4→30, 7→31, 8→31, 9→30, 12→31.
			if (1 <= month && month <= 12)
			{
				if (month != 2)
					return 30 + (((month <= 7) ? month : (month + 1)) % 2);
				else
				{
					// Leap rule: a year divisible by 4 has 29 days unless it is a century not
					// divisible by 400, so year 100 gives 28 and year 400 gives 29.
					if (year % 4 == 0 &&
						(year % 100 == 0 ? year % 400 == 0 : true))
						return 29;
					else
						return 28;
				}
			}
			else
				return 0;
		}
		#endregion
		#region Encrypt
		/// <summary>
		/// The key and IV must fit the given algorithm. The text is written with WriteLine, so a
		/// line break ends up in the ciphertext.
		/// </summary>
		public static byte[] Encrypt(string PlainText, System.Security.Cryptography.SymmetricAlgorithm key, byte[] KEY_64, byte[] IV_64)
		{
			MemoryStream m = new MemoryStream();
			System.Security.Cryptography.CryptoStream encStream = new System.Security.Cryptography.CryptoStream(m, key.CreateEncryptor(KEY_64, IV_64), System.Security.Cryptography.CryptoStreamMode.Write);
			StreamWriter ewriter = new StreamWriter(encStream);
			ewriter.WriteLine(PlainText);
			// Closing the writer and the crypto stream writes the final padded block. ToArray
			// still works on the closed MemoryStream.
			ewriter.Close();
			encStream.Close();
			byte[] ret = m.ToArray();
			m.Close();
			return ret;
		}
		public static string Decrypt(byte[] CypherText, System.Security.Cryptography.SymmetricAlgorithm key, byte[] KEY_64, byte[] IV_64)
		{
			MemoryStream m = new MemoryStream(CypherText);
			System.Security.Cryptography.CryptoStream cStream = new System.Security.Cryptography.CryptoStream(m, key.CreateDecryptor(KEY_64, IV_64), System.Security.Cryptography.CryptoStreamMode.Read);
			StreamReader sr = new StreamReader(cStream);
			// Reads only the first line, matching the WriteLine in Encrypt. Plaintext that
			// contained a line break comes back cut at the break.
			string ret = sr.ReadLine();
			sr.Close();
			cStream.Close();
			m.Close();
			return ret;
		}
		/// <summary>
		/// Hashes the UTF-8 bytes and returns 32 lowercase hex digits, with the dashes from
		/// BitConverter removed.
		/// </summary>
		public static string MD5(string toCryString)
		{
			System.Security.Cryptography.MD5CryptoServiceProvider MD5 = new System.Security.Cryptography.MD5CryptoServiceProvider();
			string str = System.BitConverter.ToString(MD5.ComputeHash(System.Text.Encoding.UTF8.GetBytes(toCryString))).Replace("-", "").ToLower();
			return str;
		}
		/// <summary>
		/// Iterates 1000 times: each round hashes the previous 32-digit hex result with key
		/// appended. Changing pd or the order of data and key changes every result.
		/// </summary>
		public static string CLSMD5(string key, string data)
		{
			int pd = 1000;
			for (int i = 0; i < pd; i++)
			{
				data = MD5(data + key);
			}
			return data;
		}
		#endregion
	}
}
