using System;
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
            File.WriteAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "tpl_include_test.html"), "inc:{#name}");
            CLSArrayList list = new CLSArrayList();
            list.Add(new CLSHashtable().Set("n", "a"));
            list.Add(new CLSHashtable().Set("n", "b"));
            CLSHashtable data = new CLSHashtable().Set("name", "Ann").Set("html", "<b>").Set("list", list).Set("flag", true).Set("no", false);

            string output = CLSTemplate.Transform2(
                "{#name} {#html[htmlencode]} {for in #list}[{#itemindex}:{#n}]{/for}"
                + " {if #flag==\"True\"}yes{else}no{/if}{if #no==\"True\"}yes{else}no{/if}"
                + " <!--cdata-->{#name}<!--/cdata--> {include tpl_include_test.html}", data);

            Assert.Equal("Ann &lt;b&gt; [1:a][2:b] yesno {#name} inc:Ann", output);
        }

        [Fact]
        public void LoopOverMissingListWritesNothingAndUnpairedEndReports()
        {
            Assert.Equal("<>", CLSTemplate.Transform2("<{for in #none}x{/for}>", new CLSHashtable()));
            Assert.Contains("for...end-for", CLSTemplate.Transform2("{/for}", new CLSHashtable()));
        }

        [Fact]
        public void WorkQueueRunsQueuedItems()
        {
            WorkQueue queue = new WorkQueue(3);
            int count = 0;
            CountdownEvent done = new CountdownEvent(20);
            queue.Enqueue(delegate { throw new Exception("a failed item"); });
            for (int i = 0; i < 20; i++)
                queue.Enqueue(delegate { Interlocked.Increment(ref count); done.Signal(); });

            Assert.True(done.Wait(10000));
            Assert.Equal(20, count);
        }
    }
}
