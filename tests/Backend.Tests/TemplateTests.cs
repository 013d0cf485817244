/*
 * Tests CLSTemplate.Transform2 on a template string and a CLSHashtable of data. The commands
 * covered are variables, htmlencode, for-loops over lists, ranges and generators, if/else, cdata
 * blocks, and includes loaded from the test's base directory. Edge cases include missing or null
 * data, unpaired tags, loops that never run, nested parent lookups, and includes inside loops. A
 * last test checks that WorkQueue still runs queued work after one item throws.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using inc.BaseClass;
using Xunit;

namespace Backend.Tests
{
    public class TemplateTests
    {
        [Fact]
        public void Transform2RunsEachCommand()
        {
            // Include files are resolved against the application base directory, so the test
            // writes its files there.
            File.WriteAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "tpl_include_test.html"), "inc:{#name}");
            CLSArrayList list = new CLSArrayList();
            list.Add(new CLSHashtable().Set("n", "a"));
            list.Add(new CLSHashtable().Set("n", "b"));
            // The booleans are compared with the string True in the template, so true renders as
            // True.
            CLSHashtable data = new CLSHashtable().Set("name", "Ann").Set("html", "<b>").Set("list", list).Set("flag", true).Set("no", false);

            string output = CLSTemplate.Transform2(
                "{#name} {#html[htmlencode]} {for in #list}[{#itemindex}:{#n}]{/for}"
                + " {if #flag==\"True\"}yes{else}no{/if}{if #no==\"True\"}yes{else}no{/if}"
                + " <!--cdata-->{#name}<!--/cdata--> {include tpl_include_test.html}", data);

            // Trace: itemindex is 1-based, giving [1:a][2:b]; flag gives yes and no gives no; the
            // cdata block is emitted untouched; the included file's {#name} is filled in from the
            // same data.
            Assert.Equal("Ann &lt;b&gt; [1:a][2:b] yesno {#name} inc:Ann", output);
        }

        [Fact]
        public void LoopOverMissingListWritesNothingAndUnpairedEndReports()
        {
            Assert.Equal("<>", CLSTemplate.Transform2("<{for in #none}x{/for}>", new CLSHashtable()));
            // An end-for with no opening for writes a message naming for...end-for instead of
            // throwing.
            Assert.Contains("for...end-for", CLSTemplate.Transform2("{/for}", new CLSHashtable()));
        }

        private static void WriteTemplate(string name, string text)
        {
            File.WriteAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, name), text);
        }

        [Fact]
        public void IncludesInsideLoopsFollowEachItem()
        {
            WriteTemplate("tpl_item_a.html", "A");
            WriteTemplate("tpl_item_b.html", "B");
            // The inner template loops over the range 1,2, so each inclusion writes 12 and the
            // outer template wraps it as [12].
            WriteTemplate("tpl_outer.html", "[{include tpl_inner.html}]");
            WriteTemplate("tpl_inner.html", "{for 1,2}{#itemindex}{/for}");
            CLSArrayList list = new CLSArrayList();
            list.Add(new CLSHashtable().Set("f", "tpl_item_a.html"));
            list.Add(new CLSHashtable().Set("f", "tpl_item_b.html"));
            CLSHashtable data = new CLSHashtable().Set("list", list);

            // #f is looked up per item, so each pass includes a different file: A then B.
            Assert.Equal("AB", CLSTemplate.Transform2("{for in #list}{include #f}{/for}", data));
            Assert.Equal("[12][12]", CLSTemplate.Transform2("{for in #list}{include tpl_outer.html}{/for}", data));
        }

        private static IEnumerable<string> Generated()
        {
            yield return "p";
            yield return "q";
        }

        [Fact]
        public void LoopsThatNeverStartOrCannotResetAndCdataInLoops()
        {
            CLSArrayList list = new CLSArrayList();
            list.Add("x");
            list.Add("y");
            // seq is a compiler-built iterator, which cannot be reset, yet it must still be walked
            // once in order.
            CLSHashtable data = new CLSHashtable().Set("list", list).Set("seq", Generated());

            // A range that starts above its end runs zero times, and the text after the loop is
            // kept.
            Assert.Equal("<after>", CLSTemplate.Transform2("<{for 3,1}x{/for}after>", data));
            Assert.Equal("pq", CLSTemplate.Transform2("{for in #seq}{#dataitem}{/for}", data));
            // cdata inside a loop is copied literally on every pass, so {n} is never substituted.
            Assert.Equal("{n}{n}", CLSTemplate.Transform2("{for in #list}<!--cdata-->{n}<!--/cdata-->{/for}", data));
        }

        [Fact]
        public void VariablesReachTheGrandparentLoopAndPassNullSteps()
        {
            CLSArrayList two = new CLSArrayList();
            two.Add("a");
            two.Add("b");
            CLSArrayList one = new CLSArrayList();
            one.Add("c");
            CLSHashtable data = new CLSHashtable().Set("two", two).Set("one", one).Set("none", null);

            // Each level prefixes parent once more: the outer index runs 1 and 2 while both inner
            // single-item loops stay at 1, giving 111 and 211.
            Assert.Equal("111;211;", CLSTemplate.Transform2(
                "{for in #two}{for in #one}{for in #one}{#parent.parent.itemindex}{#parent.itemindex}{#itemindex};{/for}{/for}{/for}", data));
            // A path through a null value renders as nothing instead of failing.
            Assert.Equal("<>", CLSTemplate.Transform2("<{#none.deeper}>", data));
        }

        [Fact]
        public void WorkQueueRunsQueuedItems()
        {
            WorkQueue queue = new WorkQueue(3);
            int count = 0;
            CountdownEvent done = new CountdownEvent(20);
            // The throwing item is queued first; the countdown still reaching zero shows the
            // failure did not stop the later items.
            queue.Enqueue(delegate { throw new Exception("a failed item"); });
            for (int i = 0; i < 20; i++)
                queue.Enqueue(delegate { Interlocked.Increment(ref count); done.Signal(); });

            Assert.True(done.Wait(10000));
            // Interlocked keeps the count exact even though items may run at the same time.
            Assert.Equal(20, count);
        }
    }
}
