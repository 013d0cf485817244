/*
 * Checks that CLSHashtable reads JSON text and writes it back. The typed readers fall back to
 * empty values, and ForceParse turns bad text into an exception. A CLSInterfaceReturn survives
 * being written to one line and parsed again. ParseByNSFile loads a config file whose db node
 * feeds DatabaseBase.ParseByCHTNode.
 */
using System.IO;
using inc.BaseClass;
using Xunit;

namespace Backend.Tests
{
    public class CLSHashtableTests
    {
        [Fact]
        public void ReplyTextParsesAndWritesBackTheSame()
        {
            // The text mixes a bool, an int, a non-ASCII string, an array holding both a table and
            // a bare string, and a null inside a nested table. The exact string check at the end
            // therefore also requires keys to keep their order and each value kind to be written
            // as it came in.
            string text = "{\"Succeed\":true,\"Code\":3,\"Message\":\"好\",\"list\":[{\"dytid\":7,\"sex\":false},\"x\"],\"ext\":{\"n\":null}}";
            CLSHashtable cht = new CLSHashtable().ForceParse.initWithNSString(text);

            Assert.True(cht["Succeed"].ValueBool);
            Assert.Equal(3, cht["Code"].ValueInt);
            Assert.Equal("好", (string)cht["Message"]);
            CLSArrayList list = cht["list"].ValueCLSArrayList;
            Assert.Equal(2, list.Count);
            Assert.Equal(7, list[0]["dytid"].ValueInt);
            Assert.False(list[0]["sex"].ValueBool);
            // The null inside ext still leaves ext read as a table rather than as null.
            Assert.True(cht["ext"].Value is CLSHashtable);
            Assert.Equal(text, cht.ToNSString());
        }

        [Fact]
        public void MissingKeysAndOtherTypesReadAsEmptyValues()
        {
            CLSHashtable cht = new CLSHashtable().initWithNSString("{\"a\":\"12\",\"b\":\"no\"}");

            // A missing key reads as false, the empty string and zero, and indexing further into
            // it still yields zero instead of throwing.
            Assert.False(cht["nothere"].ValueBool);
            Assert.Equal("", cht["nothere"].ValueString);
            Assert.Equal(0, cht["nothere"]["deeper"].ValueInt);
            // A string asked for as a list gives an empty list; the string "12" converts to 12,
            // while "no" converts to 0.
            Assert.Empty(cht["a"].ValueCLSArrayList);
            Assert.Equal(12, cht["a"].ValueInt);
            Assert.Equal(0, cht["b"].ValueInt);
            // Reading missing keys above did not add them to the table.
            Assert.False(cht.ContainsKey("nothere"));
        }

        [Fact]
        public void TextThatIsNotATableFailsOnlyWhenForced()
        {
            // Without ForceParse, markup and a top-level array both leave the table empty; with
            // it, markup and text trailing a valid table both throw.
            Assert.Equal(0, new CLSHashtable().initWithNSString("<html>").Count);
            Assert.Equal(0, new CLSHashtable().initWithNSString("[1,2]").Count);
            Assert.ThrowsAny<System.Exception>(() => new CLSHashtable().ForceParse.initWithNSString("<html>"));
            Assert.ThrowsAny<System.Exception>(() => new CLSHashtable().ForceParse.initWithNSString("{\"a\":1} x"));
        }

        [Fact]
        public void InterfaceReturnReadsBackFromItsText()
        {
            // Succeed comes out false from the first argument and Code 42 from the second, while
            // RetSucceed still reads true. The newline in the message must be escaped so the text
            // has no raw line break, yet parse back unchanged.
            CLSInterfaceReturn ret = new CLSInterfaceReturn().initWithArgs(false, 42, "line1\nline2");
            ret.CHT_RC["extdata"] = new CLSHashtable().Set("k", "v");
            string text = ret.ToString();

            Assert.DoesNotContain("\n", text);
            CLSHashtable back = new CLSHashtable().ForceParse.initWithNSString(text);
            Assert.True(back["RetSucceed"].ValueBool);
            Assert.False(back["Succeed"].ValueBool);
            Assert.Equal(42, back["Code"].ValueInt);
            Assert.Equal("line1\nline2", back["Message"].ValueString);
            Assert.Equal("v", back["extdata"]["k"].ValueString);
        }

        [Fact]
        public void ParseByNSFileReadsAConfigFile()
        {
            string path = Path.Combine(Path.GetTempPath(), "clshashtable_test.config");
            // The file uses spaces after colons, so the reader must accept JSON whitespace.
            File.WriteAllText(path, "{\"servercode\": 3, \"db\": {\"ip\": \"h\", \"ntlm\": true}}");

            CLSHashtable cht = CLSHashtable.ParseByNSFile(path);

            Assert.Equal(path, cht.FileName);
            Assert.Equal(3, cht["servercode"].ValueInt);
            // The db node is passed as its Value, the nested table, and must yield a database
            // setting.
            Assert.NotNull(incbase.ConfigBase.DatabaseBase.ParseByCHTNode(cht["db"].Value));
        }
    }
}
