/*
 * Checks that AFSetTPLName switches a PageClassBaseWeb page between TIs模板页 and TIs普通页. Also checks
 * that FuncClassBase's URL encoding round-trips tabs, newlines, spaces and non-ASCII text, and
 * that Page_TableClone copies every row.
 */
using System;
using System.Web.UI.WebControls;
using inc.BaseClass;
using incbase;
using Xunit;

namespace Backend.Tests
{
    public class PageAndHelperTests
    {
        /// <summary>
        /// Smallest concrete page: each abstract member is a no-op or a fixed value, so no database
        /// or login is involved.
        /// </summary>
        private class NamedPage : PageClassBaseWeb
        {
            public override void AFOperator_OnException(Exception es, object sender, object args) { }
            public override void AFunc_Init() { }
            public override ConfigBase.DatabaseBase AFDBDefault { get { return null; } }
            public override bool AFIsLogin { get { return false; } }
        }

        [Fact]
        public void TemplateNameChoosesTheTemplateModeOnlyWhenGiven()
        {
            NamedPage page = new NamedPage();
            page.AFSetTPLName("maillist");
            Assert.True(page.TIs模板页);
            // An empty name sends the page back to the plain mode.
            page.AFSetTPLName("");
            Assert.True(page.TIs普通页);
        }

        [Fact]
        public void HexCodeAndTableCloneKeepEverything()
        {
            string text = "a\tb\nc 好";
            Assert.Equal(text, FuncClassBase.URL_GetDeCode(FuncClassBase.URL_GetEnCode(text)));

            Table from = new Table();
            from.Rows.Add(new TableRow());
            from.Rows.Add(new TableRow());
            Table to = new Table();
            FuncClassBase.Page_TableClone(from, to);
            Assert.Equal(2, to.Rows.Count);
        }
    }
}
