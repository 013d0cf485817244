/*
 * Extends SqlClassBase with helpers that seed a row's Data from key or field values. Other helpers
 * turn the Fill flag into a result through the operator's RetFor, and others write objects as XML.
 * XML_Ojc and XML_Objects gather their arguments into NameValue pairs for XML_NameValues.
 * XML_NameValues writes a root with a Code child and hands each SqlClassBase value to
 * FuncClass.XML_SqlClassWeb. XML_ForNode writes one child element per non-empty field, formatting
 * the value by its type.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Text;
using incbase;
using incbase.BaseClass;
using System.Data.SqlClient;
using System.Xml;

namespace inc.BaseClass
{
    public class SqlClassBaseWeb : SqlClassBase
    {
        /// <summary>
        /// Lets an instance stand wherever an OperatorClass is expected by handing over its
        /// operator.
        /// </summary>
        public static implicit operator OperatorClass(SqlClassBaseWeb value)
        {
            return value.Operator;
        }

        /// <summary>
        /// OperatorBase is cast, so it must hold an OperatorClass whenever Operator is used.
        /// </summary>
        protected OperatorClass Operator { get { return (OperatorClass)OperatorBase; } }
        protected new void init(params object[] objs) { base.init(objs); }
        protected new void SQL_Fill(params object[] objs) { base.SQL_Fill(objs); }

        /// <summary>
        /// Pairs values with the columns of the key named pname by position, so a key on (a, b)
        /// with values (1, 2) gives Data {a:1, b:2]. A count mismatch is reported through
        /// Operator.ThrowException.
        /// </summary>
        public SqlClassBaseWeb initVOWithPrimary(string pname, params Object[] PrimaryValues)
        {
            Hashtable ht = new Hashtable();
            List<object> ps = SQL_GetAPrimary(1, pname);
            if (ps.Count != PrimaryValues.Length) Operator.ThrowException(new Exception("唯一键的字段个数应该与传递值个数相当,且位置对应"), pname);
            for (int i = 0; i < ps.Count; i++) ht.Add( ps[i].ToString(), PrimaryValues[i]);
            // This sets the same Fill flag that IsFill reads to true.
            Data = ht; Fill = true;
            return this;
        }

        protected SqlClassBaseWeb initVOWithField(string fieldname, Object Value)
        {
            Hashtable ht = new Hashtable();
            ht.Add(fieldname, Value);
            Data = ht; Fill = true;
            return this;
        }
        /// <summary>
        /// The index picks the column name from propertys.
        /// </summary>
        protected SqlClassBaseWeb initVOWithField(int fieldindex, Object Value) { return initVOWithField(propertys[fieldindex], Value); }
        protected SqlClassBaseWeb initVOWithFields(int[] fields, Object[] Values)
        {
            Hashtable ht = new Hashtable();
            if (fields.Length != Values.Length) Operator.ThrowException(new Exception("键的字段个数应该与传递值个数相当"), null);
            // fields holds indexes into propertys and is paired with Values by position. For
            // example, fields {0, 2} with values {x, y} gives Data {propertys[0]:x,
            // propertys[2]:y}.
            for (int i = 0; i < fields.Length; i++) ht.Add(propertys[fields[i]], Values[i]);
            Data = ht; Fill = true;
            return this;
        }

        public static bool IsFill(SqlClassBaseWeb sqlclass, string msg) { return IsFill(sqlclass, true, msg, "", -1); }
        public static bool IsFill(SqlClassBaseWeb sqlclass, string msg, int code) { return IsFill(sqlclass, true, msg, "", code); }
        public static bool IsFill(SqlClassBaseWeb sqlclass, bool wantret, string msg, int code) { return IsFill(sqlclass, wantret, msg, "", code); }
        public static bool IsFill(SqlClassBaseWeb sqlclass, string msgfalse, string msgtrue) { return IsFill(sqlclass, true, msgfalse, msgtrue, -1); }
        /// <summary>
        /// ret is true when the fill state matches what is wanted: wantret true with a filled
        /// object, or wantret false with an empty one. A match returns RetFor(true, msgtrue, 0),
        /// and a mismatch returns RetFor(false, msgfalse, code). The overloads without a code
        /// therefore pass -1. A null object gives false without calling RetFor.
        /// </summary>
        public static bool IsFill(SqlClassBaseWeb sqlclass, bool wantret, string msgfalse, string msgtrue, int code)
        {
            if (sqlclass == null) return false;
            bool fill = sqlclass.Fill; //刚刚一次的查询的值
            bool ret = false; if (fill && wantret) ret=true;
            if (!wantret && !fill) ret=true;
            if (!ret) return sqlclass.Operator.RetFor(false, msgfalse, code, sqlclass);
            return sqlclass.Operator.RetFor(true, msgtrue, 0, sqlclass);
        }


        public void XML_ForNode(ref XmlTextWriter WXF, bool writename, bool writeattrib) {
            if(writeattrib) WXF.WriteAttributeString("type", name);
            foreach (NameValue v in Value)
            {
                // Null entries, and values that are null or print as empty text, are left out, so
                // no empty element is written.
                if (v == null) continue; if (v.Value == null || v.Value.ToString() == "") continue;
                WXF.WriteStartElement(v.Name);
                // A nested SqlClassBase writes its own fields inside this element, called with
                // writename false and writeattrib true.
                if (v.Value is SqlClassBase) { ((SqlClassBase)v.Value).XML_ForNode(ref WXF, false, true); }
                else if (v.Value is Hashtable[]) { FuncClassBase.XML_HashTables((Hashtable[])v.Value, ref WXF);}
                else if (v.Value is Hashtable) {Hashtable ht = (Hashtable)v.Value; FuncClassBase.XML_HashTable(ht, ref WXF); }
                else if (v.Value is NameValue) {
                    NameValue p = (NameValue)v.Value;
                    WXF.WriteAttributeString("name", p.Name);
                    if (p.Attributes != null) { foreach (NameValue att in p.Attributes) { WXF.WriteAttributeString(att.Name, att.Value==null?"":att.Value.ToString()); } }
                }
                else if (v.Value is NameValue[]) { 
                    NameValue[] ns=(NameValue[])v.Value;
                    int i=0;
                    foreach (NameValue nv in ns) { 
                        i++;
                        if (nv.Value == null) { continue; }
                        // Array entries are numbered from 1 by position, so a skipped null leaves
                        // a gap. For example, (a, null, c) is written with index 1 and 3.
                        WXF.WriteStartElement(nv.Name); WXF.WriteAttributeString("index", i.ToString());
                        if (nv.Attributes != null) { foreach (NameValue att in nv.Attributes) { WXF.WriteAttributeString(att.Name, att.Value==null?"":att.Value.ToString()); } }
                        WXF.WriteString(nv.Value.ToString());
                        WXF.WriteEndElement();
                    }
                }
                //一个个拆分出来
                else if (v.Value is DateTime)
                {
                    DateTime d = (DateTime)v.Value;
                    // Dates use a fixed 24-hour form regardless of culture.
                    WXF.WriteString(d.ToString("yyyy-MM-dd HH:mm:ss"));
                }
                else if (v.Value is decimal)
                {
                    decimal d = (decimal)v.Value;
                    // Decimals always get two places, so 3.5 is written as 3.50.
                    WXF.WriteString(d.ToString("0.00"));
                }
                else
                {
                    WXF.WriteString(v.Value.ToString());
                }
                WXF.WriteEndElement();
            }
        }

        public string XML_NameValues(string RootName,int code,IEnumerable NVs) { 
            if(NVs==null) return "";
            System.IO.MemoryStream Stream = new System.IO.MemoryStream();
            XmlTextWriter WXF = new XmlTextWriter(Stream, Encoding.UTF8);
            WXF.Formatting = Formatting.Indented;

            WXF.WriteStartDocument();// 开始XML文档
            WXF.WriteStartElement(RootName);
            WXF.WriteElementString("Code", code.ToString());

            foreach (object NV in NVs) { 
                NameValue NVi=(NameValue)NV;
                string name = NVi.Name;
                object VALUE = NVi.Value;
                // Only SqlClassBase values are written and any other value is skipped. The cast
                // expects such values to be SqlClassBaseWeb.
                if (VALUE is SqlClassBase) FuncClass.XML_SqlClassWeb(name, (SqlClassBaseWeb)VALUE, ref WXF);
            }            
            WXF.WriteEndElement();
            WXF.WriteEndDocument(); // 结束XML文档
            WXF.Flush();
            // Flush pushes buffered output into the stream before it is read. Close comes after,
            // because closing the writer also closes the stream.
            string source = FuncClassBase.Convert_String(Stream);
            WXF.Close();
            return source;        
        }
        public string XML_Ojc(string RootName, int code, params object[] objs) {
            if(objs==null) throw new LibException("参数错误,null", "XML_Objects");
            NameValue[] Objs = new NameValue[objs.Length];
            for(int i=0;i<objs.Length;i++){
                // Every object's element is named after table, as text.
                Objs[i] = new NameValue(table.ToString(), objs[i]);
            }
            return XML_NameValues(RootName, code, Objs);
        }
        public string XML_Objects(string RootName, int code,params object[] objs) {
            if(objs!=null && objs.Length!=0){
                // objs alternates names and values, so ("a", x, "b", y) gives pairs a=x and b=y.
                // An odd count throws LibException.
                if(objs.Length%2!=0) throw new LibException("参数错误,"+objs.Length.ToString(), "incbase.FuncClassBase.XML_Objects");
            }
            NameValue[] Objs = new NameValue[objs.Length / 2];
            for (int i = 0; i < objs.Length; i += 2) {
                Objs[i / 2] = new NameValue(objs[i].ToString(), objs[i + 1]);
            }
            return XML_NameValues(RootName, code, Objs);
        }
    }
}
