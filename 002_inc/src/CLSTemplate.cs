/*
 * Renders a text template against a CLSHashtable data tree into a Stream or TextWriter. A static
 * Transform makes a fresh instance, whose four-argument Execute resets the per-render state; the
 * two-argument Execute then lifts cdata blocks out, splits the template into literal text and
 * brace commands, and walks the commands in order, writing the text between them. Output is gated
 * by one shared counter, _stopWrites, which if branches and empty loops raise and lower, while
 * open for loops form a stack of ContextInfo that end-for jumps back through. Variable references
 * are resolved by GetObject and substituted by InjectionVariables; expressions then run on a
 * JScript engine, and their results sit in a static cache shared across threads. Includes are read
 * as UTF-8 files, cached statically by lower-cased path and rendered recursively by the same
 * instance.
 */
using inc.BaseClass;
using Microsoft.JScript;
using Microsoft.JScript.Vsa;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Web;

/// <summary>
/// 模板解释类.
/// 只包含常用命令类型
/// 包含：for,if,include,call,out,cdata
/// </summary>
public class CLSTemplate
{
    #region 静态部分

    /// <summary>
    /// javascript代码的缓存最大执行量
    /// </summary>
    private static WorkQueue _ve_cache_wq = new WorkQueue(12);

    /// <summary>
    /// javascript代码的缓存的键值连接
    /// </summary>
    private static List<string> _ve_cache_keys = new List<string>();

    /// <summary>
    /// javascript代码的缓存的键值索引
    /// </summary>
    private static Dictionary<string, int> _ve_cache_keys_index = new Dictionary<string, int>();

    /// <summary>
    /// javascript代码的缓存
    /// </summary>
    private static Dictionary<string, object> _ve_cache = new Dictionary<string, object>();

    /// <summary>
    /// 缓存的同步锁
    /// </summary>
    private static object _ve_cache_lock = new object();

    /// <summary>
    /// 用于获取返回变量的正则表达式匹配规则
    /// </summary>
    private static readonly string regex_var_pattern = @"(#[\u0391-\uFFE5\w_\.\-]+)\s*(\[[^\]]+\])?";

    /// <summary>
    /// 转换内容ToString方法
    /// </summary>
    /// <param name="data">有可能是Hashtable,IList,IEnumerator,十进制字串,其它类型的对象(未测试原生的对象是否可用)</param>
    /// <param name="template">用于输出的HTML文件或TEXT文件的模板</param>
    /// <param name="stream">输出目的地</param>
    public static void Transform(string template, CLSHashtable data, Stream stream)
    {
        // Each render gets a new instance, so its JScript engine, regexes and per-render lists are
        // never shared between calls; only the static caches are.
        CLSTemplate cm = new CLSTemplate();
        // Passing null for the text writer makes Write fall through to the byte stream.
        cm.Execute(template, data, stream, null);
    }

    /// <summary>
    /// 转换内容ToString方法
    /// </summary>
    /// <param name="data">有可能是Hashtable,IList,IEnumerator,十进制字串,其它类型的对象(未测试原生的对象是否可用)</param>
    /// <param name="template">用于输出的HTML文件或TEXT文件的模板</param>
    /// <param name="textWriter">输出目的地</param>
    public static void Transform(string template, CLSHashtable data, TextWriter textWriter)
    {
        CLSTemplate cm = new CLSTemplate();
        // With a TextWriter the stream argument is null, and Write sends text without encoding it.
        cm.Execute(template, data, null, textWriter);
    }

    /// <summary>
    /// 转换内容ToString方法
    /// </summary>
    /// <param name="data">有可能是Hashtable,IList,IEnumerator,十进制字串,其它类型的对象(未测试原生的对象是否可用)</param>
    /// <param name="template">用于输出的HTML文件或TEXT文件的模板</param>
    public static string Transform2(string template, CLSHashtable data)
    {
        // Collects the whole rendering in memory and returns it as one string.
        StringWriter textWriter = new StringWriter();
        Transform(template, data, textWriter);
        return textWriter.ToString();
    }

    #endregion 静态部分

    /// <summary>
    /// javascript执行起
    /// </summary>
    private VsaEngine _ve = VsaEngine.CreateEngine();

    /// <summary>
    /// 用于获取返回变量的正则匹配正则表达式对象
    /// </summary>
    private Regex regex_var = new Regex(regex_var_pattern);

    /// <summary>
    /// 语句内替换变量的规则
    /// </summary>
    private Regex regex_var2 = new Regex(@"\{\s*" + regex_var_pattern + @"\s*\}");

    /// <summary>
    /// 转换执行对象
    /// </summary>
    /// <param name="template">模板部份</param>
    /// <param name="data">数据部份</param>
    /// <param name="stream">执行目的地(流)</param>
    /// <param name="textWriter">执行目的地(文本)</param>
    protected void Execute(string template, CLSHashtable data, Stream stream, TextWriter textWriter)
    {
        // Resets every per-render field before the run, so nothing left by an earlier render on
        // this instance carries over; the static caches are kept.
        _template = template;

        _data = data;
        _writer = stream;
        _textWriter = textWriter;
        // Output starts on. Every if whose branch is false and every loop that found nothing adds
        // one, and writing resumes only back at zero.
        _stopWrites = 0;

        _contexts = new List<ContextInfo>();
        _includes = new List<string>();
        _cdatas = new Dictionary<int, string>();
        // Ids restart per render, and nested include renders keep counting from here, so their
        // placeholders never collide.
        _cdatas_id = 0;

        // A null base directory makes top-level include paths resolve through Server.MapPath or
        // the application directory in TranslateUrl.
        Execute(_template, null);
    }

    #region 只读属性部分(用于传递中间结果)

    /// <summary>
    /// The root data set, which GetObject tries last, after the loop levels.
    /// </summary>
    protected string _template;
    protected CLSHashtable _data;
    private Stream _writer;
    /// <summary>
    /// When set, it takes precedence over _writer in Write.
    /// </summary>
    private System.IO.TextWriter _textWriter;
    /// <summary>
    /// Stack of open for loops, innermost last. Nested include renders push onto this same list, so
    /// an include inside a loop still sees that loop's item.
    /// </summary>
    private List<ContextInfo> _contexts;
    /// <summary>
    /// Lower-cased paths of the includes now rendering. A path already here is refused, which stops
    /// an include from containing itself.
    /// </summary>
    private List<string> _includes;

    #endregion

    #region 操作中间执行对象(低级操作)

    private int _stopWrites = 0;

    /// <summary>
    /// Number of stack entries owned by enclosing templates while an include renders; subtracting
    /// it turns a stack depth into an index into the current template's for_index. Example: with
    /// one outer loop open this is 1, and the include's first loop, at depth 2, uses for_index[2 -
    /// 1 - 1] = for_index[0].
    /// </summary>
    private int _contexts_count = 0;

    /// <summary>
    /// cdata内容
    /// </summary>
    private Dictionary<int, string> _cdatas;
    /// <summary>
    /// Last placeholder id handed out by PretreatmentCdata.
    /// </summary>
    private int _cdatas_id;

    /// <summary>
    /// 写入方法
    /// </summary>
    /// <param name="str">需要写入的字串</param>
    protected virtual void Write(string str)
    {
        // Any open suppression drops the text, so skipped branches and unstarted loop bodies write
        // nothing.
        if (_stopWrites != 0)
            return;
        if (_textWriter != null)
            _textWriter.Write(str);
        else if (_writer != null)
        {
            // Stream output is encoded with Encoding.Default, whereas included files are read as
            // UTF-8.
            byte[] b = System.Text.Encoding.Default.GetBytes(str);
            _writer.Write(b, 0, b.Length);
        }
    }

    #endregion

    #region 表达式值判断及类型转换部分(需要增强)
    public static int VeCacheCount
    {
        // Counts the entries in the expression cache shared by all instances.
        get { return _ve_cache.Count; }

    }

    /// <summary>
    /// 获得表达式值
    /// </summary>
    /// <param name="exp">需要判断的表达式</param>
    /// <returns>返回表达式值</returns>
    protected virtual object GetExpressionValue(string exp)
    {
        // Substitutes #variables with quoted literals first, so the cache key is the final JScript
        // text and the same expression over different data is cached separately. Example: "#age >
        // 18" with age 20 becomes "\"20\" > 18".
        exp = InjectionVariables(exp, true);
        object ret = null;

        // The cache is read under the lock too, as adds, removals and the work queue's reorders
        // change it from other threads.
        bool cached;
        lock (_ve_cache_lock) cached = _ve_cache.TryGetValue(exp, out ret);
        if (!cached)
        {
            #region 缓存里面没有的情况,先执行,再缓存
            try
            {
                // A throwing expression leaves ret null, and that null is cached as well, so the
                // same text is not evaluated again.
                ret = Eval.JScriptEvaluate(exp, _ve);
            }
            catch { }
            
            lock (_ve_cache_lock)
            {
                // Checked again, because another thread may have stored the same text between the
                // two locks.
                if (!_ve_cache.ContainsKey(exp))
                {
                    _ve_cache.Add(exp, ret);
                    // _ve_cache_keys keeps keys oldest first, and _ve_cache_keys_index records the
                    // position each key had when it was added or last moved to the end.
                    _ve_cache_keys.Add(exp);
                    _ve_cache_keys_index.Add(exp, _ve_cache_keys.Count - 1);

                    // Past 102400 keys, each new addition queues the removal of one oldest key.
                    // The cache therefore shrinks by one per miss and can stay above the limit
                    // until the queue runs.
                    if (_ve_cache_keys.Count > 102400)
                    {
                        _ve_cache_wq.Enqueue(delegate
                        {
                            lock (_ve_cache_lock)
                            {
                                // Index 0 holds the oldest key, or the one least recently moved to
                                // the end.
                                _ve_cache.Remove(_ve_cache_keys[0]);
                                _ve_cache_keys_index.Remove(_ve_cache_keys[0]);
                                _ve_cache_keys.RemoveAt(0);
                            }
                        });
                    }
                }
            }
            #endregion
        }
        else
        {
            #region 已经缓存了的情况下,进行后台的异步处理内容
            int index = 0;
            lock (_ve_cache_lock) _ve_cache_keys_index.TryGetValue(exp, out index);
            // A hit whose recorded position is below 100, near the front that trimming removes,
            // queues a move to the end so that expressions in frequent use survive; other hits
            // change nothing.
            if (index < 100)
            {
                _ve_cache_wq.Enqueue(delegate
                {
                    lock (_ve_cache_lock)
                    {
                        // List.Remove scans the list, so this costs time in proportion to its
                        // length while holding the lock.
                        _ve_cache_keys.Remove(exp);
                        _ve_cache_keys.Add(exp);
                        _ve_cache_keys_index[exp] = _ve_cache_keys.Count - 1;
                    }
                
                });
            }
            #endregion
        }

        // Null when evaluation failed or the expression yielded null; callers turn it into an
        // empty string.
        return ret;
    }
    #endregion 表达式值判断及类型转换部分(需要增强)

    #region 获取数据集合中一个变量值的功能
    /// <summary>
    /// 获取数据集合中一个变量值的功能
    /// </summary>
    /// <param name="fullpath">数据集合路径</param>
    /// <returns>返回基本数据类型以及IEnumerable的变量</returns>
    protected virtual object GetObject(string fullpath)
    {
        // string.Concat turns a null path into an empty one.
        fullpath = string.Concat(fullpath);
        string path = fullpath.TrimStart('#');
        // Example: "#user.name" gives the steps "user" and "name".
        List<string> paths = new List<string>(path.Split('.'));

        List<object> curContent = new List<object>();
        // With no loop open, only the root data is searched.
        if (_contexts.Count > 0)
        {
            #region 检测是否有向父节点移动
            int con_len = _contexts.Count;
            // "parent" steps count only with at least two loops open; with one, "parent" stays in
            // the path as an ordinary key.
            if (con_len > 1)
            {
                // The index is not advanced, because removing a consumed "parent" shifts the next
                // step into position 0.
                for (int i = 0; i < paths.Count; )
                {
                    string _p = paths[i];
                    if (_p == "parent")
                    {
                        // Each "parent" moves one level out and adds that level's ContextInfo
                        // itself, not its item, so the next step is read through the ContextInfo
                        // indexer. Example: with two loops open, "#parent.itemindex" adds
                        // _contexts[0] and reads its pass number.
                        con_len--;

                        // More "parent" steps than outer levels stop here, and the remaining ones
                        // stay in the path as ordinary keys.
                        if (con_len > 0)
                        {
                            // Each further step is tried before the nearer ones, so
                            // "parent.parent" reads the grandparent first.
                            curContent.Insert(0, _contexts[con_len - 1]);
                            paths.RemoveAt(i);
                        }
                        else
                            break;
                    }
                    else
                        break;
                }
            }
            #endregion

            // Resolution order: the loop levels chosen by "parent" steps, farthest first, then the
            // current loop item, then the root data. The first candidate that resolves the whole
            // path wins.
            curContent.Add(_contexts[_contexts.Count - 1].DataItem);
        }

        // The root data is always the last candidate.
        curContent.Add(_data);

        // Each candidate is walked with the whole path. A failing step abandons it, and the next
        // candidate starts again from the first step.
        foreach (object parent in curContent)
        {
            // A loop item can be null, for example a list element, and is then skipped.
            if (parent == null)
                continue;

            object obj = parent;
            bool suc = true;
            //逐级赋值	 
            foreach (string path_item in paths)
            {
                bool is_level_jump = false;
                // Hashtable and CLSVData nodes are looked up by the trimmed step name, and a
                // missing key fails this candidate.
                if (obj is CLSHashtable || obj is CLSVData)
                {
                    if (obj is CLSHashtable)
                    {
                        CLSHashtable tmp_obj = obj as CLSHashtable;

                        if (!tmp_obj.ContainsKey(path_item.Trim()))
                        {
                            suc = false;
                            break;
                        }

                        //obj为数据集合时取下一轮的复合
                        obj = tmp_obj[path_item.Trim()].Value;
                    }
                    else if (obj is CLSVData)
                    {
                        CLSVData obj_v = obj as CLSVData;

                        if (obj_v.Value is CLSHashtable)
                        {
                            CLSHashtable tmp_hs = obj_v.Value as CLSHashtable;

                            if (!tmp_hs.ContainsKey(path_item.Trim()))
                            {
                                suc = false;
                                break;
                            }
                            //obj为数据集合时取下一轮的复合
                            obj = tmp_hs[path_item.Trim()].Value;
                        }
                        else
                        {
                            // A CLSVData that wraps something other than a CLSHashtable is
                            // unwrapped, and the same step is then applied to the inner value by
                            // Lib.EvaluateValue below.
                            obj = obj_v.Value;
                            is_level_jump = true;
                        }
                    }
                }
                else if (obj is ContextInfo)
                {
                    //obj为自己实现的ContextInfo（foreach时的特定索引值）时取下一轮的复合
                    obj = (obj as ContextInfo)[path_item.Trim()];
                }
                else
                {
                    // A step below a null value finds nothing, so the next candidate root is tried.
                    if (obj == null)
                    {
                        suc = false;
                        break;
                    }
                    // Objects of other types may expose a public CLSGetValue method that takes the
                    // step name; its result replaces the current value.
                    System.Reflection.MethodInfo mi = obj.GetType().GetMethod("CLSGetValue");
                    if (mi != null)
                    {
                        obj = mi.Invoke(obj, new object[] { path_item });
                        // A result whose string form is empty, including null or an empty string,
                        // counts as not found.
                        if (string.IsNullOrEmpty(string.Concat(obj)))
                        {
                            suc = false;
                            break;
                        }
                        is_level_jump = false;
                    }
                    else
                    {
                        // Without CLSGetValue, the step goes to Lib.EvaluateValue.
                        is_level_jump = true;
                    }

                }
                if (is_level_jump)
                {
                    // A null or empty result from Lib.EvaluateValue fails this candidate in the
                    // same way.
                    obj = Lib.EvaluateValue(obj, path_item);
                    if (string.IsNullOrEmpty(string.Concat(obj)))
                    {
                        suc = false;
                        break;
                    }
                }
            }

            // A ContextInfo step with an unknown name yields null. If that is the last step, the
            // null is returned here and no later candidate is tried.
            if (suc)
                return obj;
        }

        // Null when no candidate resolves the whole path.
        return null;
    }
    #endregion

    #region 处理变量代替的相关功能

    #region 代替时在语句里处理成带变量名的语句
    /// <summary>
    /// 注入变量功能
    /// </summary>
    /// <param name="exp">表达式内容</param>
    /// <param name="returnConstString">是否需要引号的</param>
    /// <returns>返回结果内容</returns>
    protected virtual string InjectionVariables(string exp, bool returnConstString)
    {
        // Reads the innermost loop's pass number and current item once, for the #itemindex and
        // #dataitem names.
        int index;
        string itemindex = null;
        object dataitem = null;
        if (_contexts.Count > 0)
        {
            index = _contexts.Count;

            // ItemIndex counts from 1, since it is incremented before the first pass, so
            // #itemindex is 1 on the first item.
            itemindex = _contexts[index - 1].ItemIndex.ToString();
            dataitem = _contexts[index - 1].DataItem;
        }

        exp = string.Concat(exp);

        // Text without '#' has nothing to substitute and skips the regex.
        if (exp.IndexOf('#') != -1)
            exp = regex_var.Replace(exp, (Match m) =>
            {
                object retobj = null;
                string resultstring = string.Empty;
                string varname = m.Groups[1].Value;
                // Group 2 is the optional bracketed parameter, such as "[htmlencode]" in "#name
                // [htmlencode]".
                string parame = m.Groups[2].Value;

                // Only the bare name matches here; "#dataitem.x" is a path and goes to GetObject.
                if (varname == "#dataitem")
                {
                    retobj = dataitem;
                }
                else if (varname == "#itemindex")
                {
                    // Without a parameter, the index goes in unquoted even for JScript, so it
                    // stays numeric: "#itemindex % 2 == 0" on the third pass becomes "3 % 2 == 0".
                    if (string.IsNullOrEmpty(parame))
                        return itemindex;
                    retobj = itemindex;
                }
                else
                {
                    retobj = GetObject(varname);
                }

                // Formatting runs only on a found value, and if it throws, the unformatted value
                // is kept.
                if (!string.IsNullOrEmpty(parame) && retobj != null)
                {
                    // "[ yyyy-MM-dd ]" becomes "yyyy-MM-dd".
                    parame = parame.Trim('[', ']').Trim();
                    try
                    {
                        retobj = ExternalParam(retobj, parame);
                    }
                    catch { }
                }

                // For JScript, every value becomes a string literal through GetConstString; for
                // plain output it is inserted as its own text. Null becomes empty either way.
                return returnConstString ? Other.GetConstString(retobj) : string.Concat(retobj);
            });
        return exp;
    }
    #endregion

    #region 代替时冻结内部包含的带变量名的语句
    /// <summary>
    /// 外部调用
    /// </summary>
    /// <param name="obj">参数对象</param>
    /// <param name="param">参数</param>
    /// <returns>返回对象</returns>
    protected virtual object ExternalParam(object obj, string param)
    {
        // The two encoder names match in any letter case. Any other parameter is passed as the
        // single argument of the value's ToString method, such as "0.00" for a decimal or
        // "yyyy-MM-dd" for a DateTime.
        switch (param.ToLower())
        {
            case "htmlencode":
                return HttpUtility.HtmlEncode(string.Concat(obj));
            case "urlencode":
                return HttpUtility.UrlEncode(string.Concat(obj));
        }
        // A type without a matching ToString overload throws here, and InjectionVariables catches
        // it.
        return obj.GetType().InvokeMember("ToString", System.Reflection.BindingFlags.InvokeMethod, null, obj, new object[] { param });
    }
    #endregion

    #endregion

    #region 功能脚本读取及处理部分
    /// <summary>
    /// 【cdata】cmd_type_template
    /// </summary>
    /// <param name="template"></param>
    /// <param name="startStr"></param>
    /// <param name="endStr"></param>
    private void PretreatmentCdata(ref string template,
        string startStr, string endStr)
    {
        // Replaces each marked block with a {@cdata@ N} placeholder and keeps the body in _cdatas,
        // so braces inside the body are never parsed as commands. Example:
        // "a<!--cdata-->{#x}<!--/cdata-->b" becomes "a{@cdata@ 1}b", with body "{#x}" under id 1.
        System.Text.StringBuilder sb = new System.Text.StringBuilder();

        int last = 0;
        int current = 0;

        while (true)
        {
            // Markers are matched case-insensitively under the current culture, and each search
            // starts from the end of the previous block.
            current = template.IndexOf(startStr, last, StringComparison.CurrentCultureIgnoreCase);
            if (current == -1)
                break;

            int length = current - last;
            if (length > 0)
                sb.Append(template.Substring(last, length));

            int next = template.IndexOf(endStr, current, StringComparison.CurrentCultureIgnoreCase);
            int end = next;
            // A block with no end marker runs to the end of the template.
            if (next == -1)
                end = next = template.Length;
            else
                next += endStr.Length;

            last = next;

            // The body runs from the start marker to the end marker, or to the template's end.
            length = end - current - startStr.Length;

            // An empty body leaves no placeholder, so the markers simply vanish.
            if (length > 0)
            {
                string str = template.Substring(current + startStr.Length, length);
                _cdatas.Add(++_cdatas_id, str);
                sb.Append("{@cdata@ " + _cdatas_id + "}");
            }
        }

        // When no start marker was found, the template is left untouched.
        if (last > 0)
        {
            if (last < template.Length)
                sb.Append(template.Substring(last));

            template = sb.ToString();
        }
    }

    /// <summary>
    /// 执行函数
    /// </summary>
    /// <param name="template"></param>
    /// <param name="baseDir"></param>
    protected void Execute(string template, string baseDir)
    {
        #region 解释上下文

        // Blocks are lifted out before splitting, so their contents cannot match the command
        // pattern.
        PretreatmentCdata(ref template, "<!--cdata-->", "<!--/cdata-->");

        //分解命令
        List<CmdInfo> cmds = new List<CmdInfo>();
        // Group 1 is the command word, or "#" for a variable output, and group 2 is the rest up to
        // the closing brace. Example: "{if #n > 1}" gives "if " and "#n > 1".
        const string reg_str = @"\{(include\s+|call\s+|for\s+|if\s+|out\s+|#|end\-for|/for|else|end\-if|/if|@cdata@)([^\}]+)?\}";
        // ExplicitCapture keeps Regex.Split from inserting the unnamed groups into its result. So
        // arrs holds only the text between commands: arrs[k] precedes command k, and the last
        // entry follows the final command.
        const RegexOptions reg_opt = RegexOptions.ExplicitCapture;

        string[] arrs = Regex.Split(template, reg_str, reg_opt);
        // Matched without ExplicitCapture, so the groups are available for each command.
        MatchCollection mcs = Regex.Matches(template, reg_str);

        int i = 1;
        foreach (Match m in mcs)
        {
            CmdInfo ci = new CmdInfo();
            ci.Id = i++;
            ci.Source = m.Groups[0].Value;

            string cmd = m.Groups[1].Value.Trim();
            switch (cmd)
            {
                case "include":
                    ci.Type = CmdType.Include; break;
                case "call":
                    ci.Type = CmdType.Call; break;
                case "for":
                    ci.Type = CmdType.For; break;
                case "/for":
                case "end-for":
                    ci.Type = CmdType.For_end; break;
                case "if":
                    ci.Type = CmdType.If; break;
                case "else":
                    ci.Type = CmdType.Else; break;
                case "/if":
                case "end-if":
                    ci.Type = CmdType.If_end; break;
                case "out":
                    ci.Type = CmdType.Out; break;
                case "#":
                    ci.Type = CmdType.Out2; break;
                case "@cdata@":
                    ci.Type = CmdType.Cdata; break;
                default:
                    continue;
            }

            // The parameter text after the keyword; for "{#name}" it is "name".
            ci.Param = m.Groups[2].Value;

            cmds.Add(ci);
        }

        if (cmds.Count == 0)
        {
            #region 小内容处理
            // With no commands the template is written whole, still subject to suppression.
            Write(template);

            #endregion 小内容处理
        }
        else
        {
            #region 执行
            // Positions in cmds of the for commands open in this template, outermost first;
            // end-for jumps back by setting i to one of them.
            List<int> for_index = new List<int>();

            // The loop stack is shared with enclosing templates, hence the _contexts_count offset
            // in each for_index lookup.
            List<ContextInfo> ctxs = _contexts;
            // The current branch flag of each open if in this template, innermost last.
            List<bool> ifs = new List<bool>();

            // End-for reassigns i, and the loop's increment then resumes at the command right
            // after the for.
            for (i = 0; i < cmds.Count; i++)
            {
                // The literal text before this command, dropped while output is suppressed.
                Write(arrs[i]);

                CmdInfo ci = cmds[i];

                switch (ci.Type)
                {
                    case CmdType.Cdata:
                        // Commands that produce output run only while output is on, so a skipped
                        // branch reads no include file and evaluates no out expression.
                        if (_stopWrites == 0)
                        {
                            Execute_cdata(ci);
                        }
                        break;

                    case CmdType.Include:
                        if (_stopWrites == 0)
                        {
                            Execute_include(ci, baseDir);
                        }
                        break;
                    case CmdType.Call:
                        if (_stopWrites == 0)
                        {
                            Execute_call(ci);
                        }
                        break;
                    case CmdType.Out:
                        if (_stopWrites == 0)
                        {
                            Execute_out(ci);
                        }
                        break;
                    case CmdType.Out2:
                        if (_stopWrites == 0)
                        {
                            Execute_out2(ci);
                        }
                        break;
                    case CmdType.For:
                        //第一次执行for时
                        if (!for_index.Contains(i))
                        {
                            for_index.Add(i);

                            // A loop met while output is off is still pushed, with ItemIndex 0 and
                            // no enumerator, so its end-for pops the right level.
                            ContextInfo newctx = new ContextInfo();

                            if (_stopWrites == 0)
                            {
                                IEnumerator ie = Execute_for(ci, newctx);
                                // The counter is raised before looking for a first item and
                                // lowered again only if one exists, so an empty loop's body is
                                // walked once with output off.
                                _stopWrites++;

                                if (ie != null)
                                {
                                    // A fresh enumerator is already at its start, so one that
                                    // does not support Reset, such as a generated sequence's,
                                    // goes on without it.
                                    try { ie.Reset(); }
                                    catch (NotSupportedException) { }
                                    if (ie.MoveNext())
                                    {
                                        // The first item is loaded here; later ones come from
                                        // end-for.
                                        newctx.DataItem = ie.Current;
                                        newctx.ItemIndex++;
                                        newctx.Enumerator = ie;

                                        _stopWrites--;
                                    }
                                }
                                else
                                {
                                    // Both bounds are inclusive: "{for 1,3}" passes the numbers 1,
                                    // 2 and 3 as the item.
                                    if (newctx.ForStart <= newctx.ForEnd)
                                    {
                                        newctx.DataItem = newctx.ForStart;
                                        newctx.ItemIndex++;
                                        _stopWrites--;
                                    }
                                }
                            }

                            // Pushed in every case, so each end-for has a level to pop.
                            ctxs.Add(newctx);
                        }
                        break;
                    case CmdType.For_end:
                        // A stray end-for writes itself and an error note, then stops this
                        // template, dropping the rest of its text.
                        if (ctxs.Count == 0)
                        {
                            Write(ci.Source);
                            Write("\r\n执行报错：出现不成对的 for...end-for！");
                            return;
                        }

                        int j = ctxs.Count;
                        ContextInfo ctx = ctxs[j - 1];

                        if (ctx.Enumerator != null)
                        {
                            if (ctx.Enumerator.MoveNext())
                            {
                                // Jumps back to the for command; the item and pass number advance
                                // for the new pass.
                                i = for_index[j - _contexts_count - 1];

                                ctx.DataItem = ctx.Enumerator.Current;
                                ctx.ItemIndex++;
                            }
                            else
                            {
                                // Once the enumerator is done, the loop leaves for_index and the
                                // stack. Output is already on, because the first item lowered the
                                // counter.
                                for_index.RemoveAt(j - _contexts_count - 1);
                                ctxs.RemoveAt(j - 1);
                            }
                        }
                        else
                        {
                            // A loop that never started undoes its earlier suppression here: an
                            // "in" loop over a missing or empty collection (Execute_for's markers
                            // 0 and -1) or a range whose start is past its end. A loop pushed
                            // while output was already off keeps 0 and 0 and undoes nothing.
                            if (ctx.ItemIndex == 0 && ctx.ForStart > ctx.ForEnd)
                            {
                                _stopWrites--;

                                for_index.RemoveAt(j - _contexts_count - 1);
                                ctxs.RemoveAt(j - 1);
                            }
                            else
                            {
                                // A range loop keeps its current number in ForStart. Example: for
                                // 1,3, the increment after the pass with 3 gives 4, which is past
                                // 3, so the loop ends.
                                int x = ++ctx.ForStart;
                                if (x <= ctx.ForEnd)
                                {
                                    i = for_index[j - _contexts_count - 1];

                                    ctx.DataItem = ctx.ForStart;
                                    ctx.ItemIndex++;
                                }
                                else
                                {
                                    // A range that ran out leaves no suppression open.
                                    for_index.RemoveAt(j - _contexts_count - 1);
                                    ctxs.RemoveAt(j - 1);
                                }
                            }
                        }
                        break;
                    case CmdType.If:
                        // The condition is evaluated even inside a suppressed region, though the
                        // result cannot turn output on there.
                        bool b = Execute_if(ci);
                        ifs.Add(b);
                        // Every if adds one and a true branch removes it again, so nested ifs
                        // inside a suppressed region stay off whatever their result.
                        _stopWrites++;
                        if (b)
                        {
                            _stopWrites--;
                        }
                        break;
                    case CmdType.Else:
                        // An else or end-if without an open if writes itself and an error note,
                        // then stops this template.
                        if (ifs.Count == 0)
                        {
                            Write(ci.Source);
                            Write("\r\n执行报错：出现不成组的 if...else...end-if！");
                            return;
                        }
                        int ifcount = ifs.Count;
                        b = ifs[ifcount - 1];
                        // The flag is flipped so end-if knows which branch is current. Example: a
                        // false if raises the counter to 1, else lowers it to 0 and stores true,
                        // and end-if then changes nothing.
                        ifs[ifcount - 1] = !b;
                        if (b)
                        {
                            _stopWrites++;
                        }
                        else
                        {
                            _stopWrites--;
                        }

                        break;
                    case CmdType.If_end:
                        if (ifs.Count == 0)
                        {
                            Write(ci.Source);
                            Write("\r\n执行报错：出现不成组的 if...else...end-if！");
                            return;
                        }
                        ifcount = ifs.Count;
                        b = ifs[ifcount - 1];
                        // Only a false branch still holds a count to release. Example: a true if
                        // leaves 0, else raises it to 1 and stores false, and end-if lowers it
                        // back to 0.
                        if (!b)
                        {
                            _stopWrites--;
                        }
                        ifs.RemoveAt(ifcount - 1);
                        break;
                }
            }

            // The text after the last command; the error returns above skip it.
            Write(arrs[arrs.Length - 1]);

            #endregion 执行
        }

        #endregion 解释上下文
    }

    #endregion

    #region 枚举相关

    /// <summary>
    /// Out evaluates its parameter as JScript, while Out2 is the "{#name}" form that only
    /// substitutes variables.
    /// </summary>
    protected enum CmdType
    {
        Include,
        Call,
        For,
        For_end,
        If,
        Else,
        If_end,
        Out,
        Out2,
        Cdata
    }

    /// <summary>
    /// One parsed command: its kind, its parameter text and the full source text that is written
    /// back on errors.
    /// </summary>
    protected class CmdInfo
    {
        private int _id;

        public int Id
        {
            get { return _id; }
            set { _id = value; }
        }

        private CmdType _type;

        public CmdType Type
        {
            get { return _type; }
            set { _type = value; }
        }

        private string _param;

        public string Param
        {
            get { return _param; }
            set { _param = value; }
        }

        private string _source;

        public string Source
        {
            get { return _source; }
            set { _source = value; }
        }

        private ContextInfo _context = new ContextInfo();

        public ContextInfo Context
        {
            get { return _context; }
            set { _context = value; }
        }
    }

    /// <summary>
    /// State of one open for loop, read by GetObject and InjectionVariables and advanced at
    /// end-for.
    /// </summary>
    protected class ContextInfo
    {
        private object _context;

        public object this[string key]
        {
            get
            {
                // Lets a path step read these fields by name in any letter case, as in
                // "#parent.dataitem.name"; unknown names give null.
                switch (key.ToLower())
                {
                    case "content":
                        return _context;
                    case "dataitem":
                        return _dataItem;
                    case "itemindex":
                        return _itemIndex;
                    case "enumerator":
                        return _enumerator;
                    case "forstart":
                        return _forStart;
                    case "forend":
                        return _forEnd;
                }
                return null;
            }
        }

        public object Context
        {
            get { return _context; }
            set { _context = value; }
        }

        private object _dataItem;

        /// <summary>
        /// The current element of an "in" loop, or the current number of a range loop.
        /// </summary>
        public object DataItem
        {
            get { return _dataItem; }
            set { _dataItem = value; }
        }

        private int _itemIndex;

        /// <summary>
        /// Passes started so far, counted from 1; 0 means the loop never started.
        /// </summary>
        public int ItemIndex
        {
            get { return _itemIndex; }
            set { _itemIndex = value; }
        }

        private IEnumerator _enumerator;

        /// <summary>
        /// Set only when an "in" loop had a first item, so null marks a range loop or an unstarted
        /// one.
        /// </summary>
        public IEnumerator Enumerator
        {
            get { return _enumerator; }
            set { _enumerator = value; }
        }

        private int _forStart;

        /// <summary>
        /// The current number of a range loop, incremented at each end-for. "in" loops set 0 here
        /// and -1 in ForEnd.
        /// </summary>
        public int ForStart
        {
            get { return _forStart; }
            set { _forStart = value; }
        }

        private int _forEnd;

        public int ForEnd
        {
            get { return _forEnd; }
            set { _forEnd = value; }
        }
    }

    #endregion
    /// <summary>
    /// 一些简单静态化的实现
    /// </summary>
    public class Other
    {
        public static string GetConstString(object obj)
        {
            // Builds a double-quoted JScript string literal. Backslashes are doubled first, so the
            // backslashes added for quotes and line breaks are not doubled again. Example: a"b
            // becomes "a\"b".
            string tobj = string.Concat(obj);

            tobj = tobj.Replace("\\", "\\\\");
            tobj = tobj.Replace("\"", "\\\"");
            tobj = tobj.Replace("\r", "\\r");
            tobj = tobj.Replace("\n", "\\n");

            return "\"" + tobj + "\"";
        }

        public static string TranslateUrl(string url)
        {
            return TranslateUrl(url, null);
        }

        public static string TranslateUrl(string url, string baseDir)
        {
            if (string.IsNullOrEmpty(url)) url = "";

            // A relative path with a base is resolved from the directory of the base, which is the
            // including file's own path. Example: base C:\site\tpl\page.inc and "../x.inc" give
            // C:\site\x.inc.
            if (!string.IsNullOrEmpty(baseDir) && !url.StartsWith("~/") && !url.StartsWith("/"))
            {
                baseDir = Path.GetDirectoryName(baseDir);
                if (HttpContext.Current != null)
                    url = Path.GetFullPath(baseDir + @"\" + url);
                else
                    url = Path.GetFullPath(Path.Combine(baseDir, url));
            }
            else
            {
                // Paths containing a drive separator are returned as they are. Others go through
                // Server.MapPath when an HttpContext exists, or else under the application
                // directory with outer backslashes and tildes trimmed.
                if (url.IndexOf(@":\") == -1)
                {
                    if (HttpContext.Current != null)
                        url = HttpContext.Current.Server.MapPath(url);
                    else
                        url = Path.GetFullPath(AppDomain.CurrentDomain.BaseDirectory + @"\" + url.Trim('\\', '~'));
                }
            }

            return url;
        }

        public static string ReadTextFile(string path)
        {
            #region 获取返回内容
            byte[] bs = ReadFile(path);
            // UTF8.GetString keeps a byte order mark as the character U+FEFF, so it is trimmed
            // from the start.
            return System.Text.Encoding.UTF8.GetString(bs).TrimStart('\ufeff');
            #endregion

        }
        public static byte[] ReadFile(string path)
        {
            /* 打开文件并转化为内容 */
            #region

            // A path that is already a file stays as it is: on Linux a physical path starts with
            // "/" and would otherwise be mapped again as an application path.
            if (!File.Exists(path))
                path = TranslateUrl(path);

            // A missing file gives an empty array, so ReadTextFile returns an empty string.
            if (File.Exists(path))
            {
                string file = path;

                int k = 0;
                byte[] nowbyte = new byte[8192];
                MemoryStream ms = new MemoryStream();

                using (FileStream fstream = new FileStream(file, FileMode.OpenOrCreate, FileAccess.Read))
                {

                    while (true)
                    {
                        // Reads in 8192-byte chunks until Read returns no more bytes.
                        k = fstream.Read(nowbyte, 0, nowbyte.Length);
                        if (k <= 0)
                        {
                            break;
                        }
                        else
                        {
                            ms.Write(nowbyte, 0, k);
                            continue;
                        }
                    }
                    fstream.Close();
                }
                nowbyte = ms.ToArray();
                ms.Close();

                return nowbyte;
            }
            else
                return new byte[] { };
            #endregion

        }
    }

    #region 各功能函数
    #region 一般执行命令

    #region execute cdata

    /// <summary>
    /// 执行其它内容<\br>
    /// 【cdata】 cmd_type_template
    /// </summary>
    private void Execute_cdata(CmdInfo cmd)
    {
        int id;
        // Param is the number after "@cdata@", and int.TryParse accepts its leading space. An
        // unknown id writes the placeholder as it stands.
        if (!int.TryParse(cmd.Param, out id) || !_cdatas.ContainsKey(id))
        {
            Write(cmd.Source);
        }
        else
        {
            // The body is written raw, so commands inside it never run.
            Write(_cdatas[id]);
            // A body inside a loop is written again on each pass, so it is kept while a loop is
            // open; elsewhere it is written once and dropped.
            if (_contexts.Count == 0)
                _cdatas.Remove(id);
        }
    }
    #endregion

    #region 函数 inc缓存

    /// <summary>
    /// When false, new reads are not stored, but entries already cached are still used.
    /// </summary>
    public static bool IsCacheInclude = true;
    /// <summary>
    /// Shared by all renders; holds each file's text, keyed by its lower-cased resolved path.
    /// </summary>
    private static Dictionary<string, string> _incCache = new Dictionary<string, string>();
    private static object _incCache_lock = new object();

    public static void RemoveIncludeCache(string path)
    {
        // Keys are the lower-cased paths produced by TranslateUrl, so callers must pass the same
        // resolved form to hit an entry.
        path = string.Concat(path).ToLower();
        /* 清除之前可能添加的缓存 */
        lock (_incCache_lock)
        {
            if (_incCache.ContainsKey(path))
            {
                _incCache.Remove(path);
            }
        }
    }

    #endregion 函数 inc缓存

    #region 是否显示错误的相关提示信息
    /// <summary>
    /// When true, a failed include also shows the command's source text.
    /// </summary>
    public static bool IsViewDebugInfo = false;
    #endregion 是否显示错误的相关提示信息

    #region execute include

    /// <summary>
    /// 执行包含<\br>
    /// 【include file="../file.inc"】
    /// </summary>
    private void Execute_include(CmdInfo cmd, string baseDir)
    {
        // A path from a variable is read anew on each pass, as in a loop; the command keeps it.
        string param = cmd.Param;
        // A "#" parameter goes through JScript, so its value arrives quoted and is evaluated back
        // to plain text. Example: file "a.inc" becomes "\"a.inc\"", which evaluates to a.inc. Any
        // other parameter is used literally.
        if (param.StartsWith("#")) param = string.Concat(GetExpressionValue(param));
        // The path is lower-cased for the cache and recursion checks, so paths that differ only
        // in case share one entry; the file itself is read under its own case.
        string path = Other.TranslateUrl(param, baseDir);
        string include = path.ToLower();

        string ext = string.Concat(Path.GetExtension(include)).ToLower();

        // Only these extensions, compared in lower case, are included.
        if (ext == ".inc" || ext == ".htm"
            || ext == ".html" || ext == ".js" || ext == ".css")
        {
            if (_includes.Contains(include))
            {
                Write("不可循环调用 " + cmd.Source);
                return;
            }

            string inc = null;

            // A cached empty file and an uncached empty file both produce no output. The cache is
            // read under its lock, as other renders add to it.
            bool cached;
            lock (_incCache_lock) cached = _incCache.TryGetValue(include, out inc);
            if (!cached)
            {
                // The existence check and the read use the path in its own case.
                if (File.Exists(path))
                {
                    #region 获取include文件的内容

                    inc = Other.ReadTextFile(path);

                    #endregion

                    #region add cache
                    lock (_incCache_lock)
                    {
                        // Checked again, because another render may have added the same file
                        // meanwhile.
                        if (!_incCache.ContainsKey(include) && IsCacheInclude)
                        {
                            _incCache.Add(include, inc);
                        }
                    }
                    #endregion
                }
                else
                {
                    Write("include 失败 " + (IsViewDebugInfo ? cmd.Source : string.Empty));
                    return;
                }
            }

            // An empty file, read or cached, is skipped without a nested render.
            if (!string.IsNullOrEmpty(inc))
            {
                // Sets the context count at entry so that the nested Execute indexes its own loops
                // from zero. The enclosing template's count comes back after it returns.
                int contexts_count = _contexts_count;
                _contexts_count = _contexts.Count;

                _includes.Add(include);
                // The include renders through this instance with its own path as the base, so its
                // relative includes resolve from its own folder. Output, suppression, cdata bodies
                // and the loop stack are shared with the enclosing template.
                Execute(inc, path);
                // Removed after the nested render, so the same file may be included again later as
                // long as it is not inside itself.
                _includes.Remove(include);

                _contexts_count = contexts_count;
            }
        }
        else
            Write("include 只能包含扩展名为 .inc;.htm;.html;.js;.css; 的文件 " + cmd.Source);
    }

    #endregion

    #region execute call

    /// <summary>
    /// 执行调用<\br>
    /// 待定
    /// </summary>
    private void Execute_call(CmdInfo cmd)
    {
        // Writes the command back followed by a fixed note; nothing is invoked.
        Write(cmd.Source + "(待现实)");
    }

    #endregion

    #region execute out

    /// <summary>
    /// 输出表达式的值(#1)
    /// </summary>
    private void Execute_out(CmdInfo cmd)
    {
        // A null result writes nothing. Example: "{out #a + 1}" with a = 2 becomes "\"2\" + 1",
        // which JScript joins into "21".
        Write(string.Concat(GetExpressionValue(cmd.Param)));
    }

    #endregion

    #region execute out2

    /// <summary>
    /// 输出表达式的值(##1)
    /// </summary>
    private void Execute_out2(CmdInfo cmd)
    {
        // The source must hold a braced variable reference; anything else, such as "{# }", is
        // written back literally.
        if (regex_var2.IsMatch(cmd.Source))
        {
            // "{#name [htmlencode]}" becomes "#name [htmlencode]", and the substitution is then
            // inserted as plain text.
            string exp = cmd.Source.Trim('{', '}');
            Write(InjectionVariables(exp, false));
        }
        else
            Write(cmd.Source);
    }
    #endregion
    #endregion

    #region 流程控制命令

    #region execute for

    /// <summary>
    /// 执行循环
    /// </summary>
    private IEnumerator Execute_for(CmdInfo cmd, ContextInfo ci)
    {
        IEnumerator ie = null;
        const string reg_str = @"\s*(in)\s+";
        //判断是否foreach形式
        if (Regex.IsMatch(cmd.Param, reg_str))
        {
            // Removes the "in" keyword: "in #list" becomes "#list".
            string exp = Regex.Replace(cmd.Param, reg_str, string.Empty);
            string[] exps = exp.Split(',');

            // A single part is a path looked up with GetObject, and a CLSVData result is unwrapped
            // to its value.
            if (exps.Length == 1)
            {
                object obj = GetObject(exp);

                if (obj != null)
                {
                    if (obj is CLSVData)
                    {
                        obj = (obj as CLSVData).Value;
                    }

                    // A string is not iterated by character. Like any non-enumerable value, it
                    // leaves no enumerator, so the loop does not run.
                    if (!(obj is string))
                    {
                        IEnumerable lie = obj as System.Collections.IEnumerable;
                        if (lie != null)
                        {
                            ie = lie.GetEnumerator();
                        }
                    }
                }
            }
            else
            {
                // Several comma-separated parts are each evaluated as JScript and iterated in
                // order. Example: "in 1,2,3" yields three items.
                List<object> list = new List<object>();
                for (int i = 0; i < exps.Length; i++)
                {
                    list.Add(GetExpressionValue(exps[i]));
                }

                ie = list.GetEnumerator();
            }
            ci.ForStart = 0;
            ci.ForEnd = -1;
        }
        else
        {
            // The range form needs exactly two parts, start and end.
            string[] exp = cmd.Param.Split(',');
            if (exp.Length != 2)
            {
                Write(cmd.Source);
                Write("\r\n执行报错：参数错误！");
            }
            else
            {
                int fs;
                // Non-numeric results parse as 0. Example: "{for 1,#n}" with n = 3 evaluates "1"
                // and "\"3\"" to the bounds 1 and 3.
                int.TryParse(string.Concat(GetExpressionValue(exp[0])), out fs);
                ci.ForStart = fs;

                int.TryParse(string.Concat(GetExpressionValue(exp[1])), out fs);
                ci.ForEnd = fs;
            }
        }

        return ie;
    }
    #endregion

    #region excute if

    /// <summary>
    /// 执行判断
    /// </summary>
    private bool Execute_if(CmdInfo cmd)
    {
        bool b;
        object exp = GetExpressionValue(cmd.Param);
        // Only a result whose text parses as a boolean counts, such as True from a JScript
        // comparison; numbers, null and failed evaluations are false.
        bool.TryParse(string.Concat(exp), out b);
        return b;
    }

    #endregion
    #endregion

    #endregion 各功能函数
}
