/*
 * Works on to-do tags of the current OneNote page by editing its page XML. A to-do is any Tag
 * whose index points to a TagDef with symbol 3. Complete and restore flip each tag's completed
 * attribute, hide and show wrap or unwrap the OE's text CDATA in a light-gray span, and export
 * writes the to-dos to a CSV or text file. The four edit commands share one path: read the full
 * page XML, parse it, change it in place, and count the changes. Only when the count is positive
 * is the original XML pushed to UndoManager and the edited page sent back with UpdatePage. Export
 * reads the parsed page model from GetCurrentPage instead of the raw XML.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml.Linq;
using Microsoft.Office.Interop.OneNote;
using OneNoteGardeBex.Logging;
using OneNoteGardeBex.OneNote;
using OneNoteGardeBex.OneNote.Models;
using OneNoteGardeBex.UI;

namespace OneNoteGardeBex.Features
{
    /// <summary>
    /// 管理"完成"待办项（TagDef symbol=3，内置标记 + symbol=3 组合）。
    /// 说明：OneNote COM API 没有"勾选"/"恢复"的标准操作，因此本功能通过
    /// 直接修改页面 XML（completed 属性）再回写实现。
    /// </summary>
    public static class TodoTagCommand
    {
        // OneNote 命名空间（页面 XML 使用此命名空间）
        private static readonly XNamespace OneNs =
            "http://schemas.microsoft.com/office/onenote/2013/onenote";

        // 内置"待办" TagDef.symbol 值
        private const int TodoSymbol = 3;

        // 置灰 span 包裹正则：匹配整段内容是单个 color:#C0C0C0 span 的 T 标签; the spans inside
        // it must balance, so the closing tag at the end is its own.
        private static readonly Regex GraySpanRegex = new Regex(
            @"^<span style=""color:#C0C0C0"">((?>[^<]+|<span\b[^>]*>(?<open>)|</span>(?<-open>)|<(?!/?span\b))*(?(open)(?!)))</span>$",
            RegexOptions.IgnoreCase | RegexOptions.Singleline);

        // 待办项字体颜色：浅灰色 C0C0C0
        private const string GrayStyle = "color:#C0C0C0";

        #region 完成/恢复

        public static void CompleteTodos() => SetTodosCompleted(completed: true);
        public static void RestoreTodos()  => SetTodosCompleted(completed: false);

        private static void SetTodosCompleted(bool completed)
        {
            var prov = ProviderFactory.GetProvider();
            if (prov == null) return;

            try
            {
                string pageId = prov.GetCurrentPageId();
                if (string.IsNullOrWhiteSpace(pageId))
                {
                    Msg.Warn(Strings.Todo_NoPage);
                    return;
                }

                string xml = prov.GetPageXml(pageId, PageInfo.piAll);
                var doc = XDocument.Parse(xml);

                // 找出所有 symbol=3 待办标记的 index
                var todoIndices = GetTodoIndices(doc);

                // Only tags whose state really changes are counted, so running the same command
                // twice yields zero and the "none" message the second time.
                int count = 0;
                foreach (var oe in doc.Descendants(OneNs + "OE"))
                {
                    // A Tag without an index attribute maps to -1, which is never in the set
                    // because GetTodoIndices drops negative values.
                    var tags = oe.Elements(OneNs + "Tag")
                        .Where(t => todoIndices.Contains((int?)t.Attribute("index") ?? -1));

                    foreach (var tag in tags)
                    {
                        // A missing attribute reads as null, so it counts as not completed. The
                        // comparison ignores case, so "True" is treated as completed.
                        string cur = (string)tag.Attribute("completed");
                        if (completed && !string.Equals(cur, "true", StringComparison.OrdinalIgnoreCase))
                        {
                            tag.SetAttributeValue("completed", "true");
                            count++;
                        }
                        else if (!completed && string.Equals(cur, "true", StringComparison.OrdinalIgnoreCase))
                        {
                            tag.SetAttributeValue("completed", "false");
                            // Passing null to SetAttributeValue removes completionDate entirely
                            // instead of leaving it empty.
                            tag.SetAttributeValue("completionDate", null);
                            count++;
                        }
                    }
                }

                if (count > 0)
                {
                    // The undo snapshot is the unedited XML string read at the start, and it is
                    // pushed before the page is written back.
                    UndoManager.PushPage(pageId, xml, Strings.Undo_Action(completed ? "todocomplete" : "todorestore"));
                    // DisableFormatting serializes without indentation, so no whitespace is added
                    // between elements of the page being written back.
                    prov.UpdatePage(doc.ToString(SaveOptions.DisableFormatting));
                    string action = completed ? "完成" : "恢复";
                    Logger.Info($"Todos {action}d: {count}");
                    Msg.Info(completed ? Strings.Todo_CompleteDone(count) : Strings.Todo_RestoreDone(count));
                }
                else
                {
                    Msg.Info(Strings.Todo_None);
                }
            }
            catch (Exception ex)
            {
                Logger.Error("SetTodosCompleted failed", ex);
                Msg.Error(Strings.Todo_Error(ex.Message));
            }
        }

        #endregion

        #region 置灰/恢复文字样式

        /// <summary>
        /// 将所有已完成待办项的文字设置为浅灰色字体（C0C0C0）
        /// </summary>
        public static void HideCompleted()  => SetCompletedVisibility(hide: true);

        /// <summary>
        /// 将所有已完成待办项的文字去掉浅灰色包裹，恢复原有样式
        /// </summary>
        public static void ShowCompleted()  => SetCompletedVisibility(hide: false);

        private static void SetCompletedVisibility(bool hide)
        {
            var prov = ProviderFactory.GetProvider();
            if (prov == null) return;

            try
            {
                string pageId = prov.GetCurrentPageId();
                if (string.IsNullOrWhiteSpace(pageId))
                {
                    Msg.Warn(Strings.Todo_NoPage);
                    return;
                }

                string xml = prov.GetPageXml(pageId, PageInfo.piAll);
                var doc = XDocument.Parse(xml);

                var todoIndices = GetTodoIndices(doc);

                int count = 0;
                // The OE elements are copied to a list before the loop, so the loop does not run
                // over the live tree while CDATA values are changed.
                foreach (var oe in doc.Descendants(OneNs + "OE").ToList())
                {
                    // An OE qualifies if any of its to-do tags has completed="true", whatever its
                    // other tags say.
                    bool isCompleted = oe.Elements(OneNs + "Tag")
                        .Any(t => todoIndices.Contains((int?)t.Attribute("index") ?? -1) &&
                                  string.Equals((string)t.Attribute("completed"), "true",
                                      StringComparison.OrdinalIgnoreCase));

                    if (!isCompleted) continue;

                    if (hide)
                    {
                        // 置灰：把 color:#C0C0C0 插入文字最外层（已有则跳过）
                        var tElem = oe.Element(OneNs + "T");
                        // Only the first T child of the OE is examined.
                        if (tElem == null) continue;

                        // T 标签内容可能是 CDATA
                        var cdata = tElem.FirstNode as XCData;
                        // Text is changed only when the T's first node is CDATA; other content is
                        // skipped without being counted.
                        if (cdata == null) continue;

                        string inner = cdata.Value;

                        // 如果已经是 color:#C0C0C0 包裹，跳过
                        if (GraySpanRegex.IsMatch(inner)) continue;

                        // 去除 HTML 标签后检查是否有内容
                        string plain = PageParser.StripHtml(inner);
                        // Content that is only markup or whitespace after stripping tags is left
                        // unwrapped.
                        if (string.IsNullOrWhiteSpace(plain)) continue;

                        // 用 color:#C0C0C0 包裹整个内容
                        cdata.Value = $"<span style=\"{GrayStyle}\">{inner}</span>";
                        // Each wrapped OE adds one to the count; an OE already wrapped was skipped
                        // above, so hiding twice changes nothing.
                        count++;
                    }
                    else
                    {
                        // 恢复正常样式
                        var tElem = oe.Element(OneNs + "T");
                        if (tElem == null) continue;

                        var cdata = tElem.FirstNode as XCData;
                        if (cdata == null) continue;

                        string inner = cdata.Value;
                        var m = GraySpanRegex.Match(inner);
                        // The regex must match the whole content, so text where the gray span
                        // covers only part of it is left as is.
                        if (!m.Success) continue;

                        // Group 1 is the inner content. For example, `<span
                        // style="color:#C0C0C0">a <span x>b</span></span>` becomes `a <span
                        // x>b</span>`, while `<span style="color:#C0C0C0">a</span> <span>b</span>`
                        // does not match because its first closing tag ends the gray span early.
                        cdata.Value = m.Groups[1].Value;
                        count++;
                    }
                }

                if (count > 0)
                {
                    UndoManager.PushPage(pageId, xml, Strings.Undo_Action(hide ? "todohide" : "todoshow"));
                    prov.UpdatePage(doc.ToString(SaveOptions.DisableFormatting));
                    string action = hide ? "置灰" : "恢复样式";
                    Logger.Info($"Completed todos {action}: {count}");
                    Msg.Info(hide ? Strings.Todo_HideDone(count) : Strings.Todo_ShowDone(count));
                }
                else
                {
                    Msg.Info(Strings.Todo_NoCompleted);
                }
            }
            catch (Exception ex)
            {
                Logger.Error("SetCompletedVisibility failed", ex);
                Msg.Error(Strings.Todo_Error(ex.Message));
            }
        }

        #endregion

        #region 导出

        /// <summary>导出当前页的所有待办项（txt 或 csv）</summary>
        public static void ExportTodos()
        {
            var prov = ProviderFactory.GetProvider();
            if (prov == null) return;

            try
            {
                string pageId = prov.GetCurrentPageId();
                if (string.IsNullOrWhiteSpace(pageId))
                {
                    Msg.Warn(Strings.Todo_NoPage);
                    return;
                }

                var page = prov.GetCurrentPage();
                // To-do indices come from the page model's TagDefs with symbol 3, mirroring
                // GetTodoIndices but without the XML.
                var todoIndices = new HashSet<int>(
                    page.TagDefs.Where(t => t.Symbol == TodoSymbol).Select(t => t.Index));

                // Blocks without a tag are dropped, and the remaining blocks keep the order
                // returned by GetTaggedBlocks.
                var todos = page.GetTaggedBlocks()
                    .Where(t => t.Tag != null && todoIndices.Contains(t.Tag.Index))
                    .ToList();

                // With no to-dos, the user gets a message and no dialog is shown.
                if (todos.Count == 0)
                {
                    Msg.Info(Strings.Todo_NoTags);
                    return;
                }

                using (var dlg = new SaveFileDialog())
                {
                    dlg.Filter   = Strings.Todo_ExportFilter;
                    dlg.FileName = Strings.Todo_ExportFileName;
                    dlg.Title    = Strings.Todo_ExportTitle;
                    if (DialogHost.Show(dlg) != DialogResult.OK) return;

                    var sb = new StringBuilder();

                    if (dlg.FilterIndex == 1)
                    {
                        // CSV
                        sb.AppendLine(Strings.Todo_ExportCsvHeader);
                        for (int i = 0; i < todos.Count; i++)
                        {
                            var block = todos[i];
                            string status = block.Tag?.Completed == true ? Strings.Completed : Strings.Pending;
                            // Quotes inside text are doubled for CSV. For example, `say "hi"` at
                            // row 1, indent 0 is written as `1,"say ""hi""","<status>",0`.
                            string text   = block.Text.Replace("\"", "\"\"");
                            sb.AppendLine($"{i + 1},\"{text}\",\"{status}\",{block.IndentLevel}");
                        }
                    }
                    else
                    {
                        // TXT
                        sb.AppendLine(Strings.Todo_ExportTxtHeader);
                        sb.AppendLine(Strings.Todo_ExportTxtPage + page.Title);
                        // The timestamp uses local time.
                        sb.AppendLine(Strings.Todo_ExportTxtTime + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                        sb.AppendLine();
                        for (int i = 0; i < todos.Count; i++)
                        {
                            var block  = todos[i];
                            string status = block.Tag?.Completed == true ? $"[{Strings.Completed}]" : $"[{Strings.Pending}]";
                            // Each indent level adds two spaces, so level 2 gives four.
                            string indent = new string(' ', block.IndentLevel * 2);
                            sb.AppendLine($"{indent}{status} {block.Text}");
                        }
                    }

                    // Encoding.UTF8 writes a byte-order mark, and an existing file at that path is
                    // overwritten.
                    File.WriteAllText(dlg.FileName, sb.ToString(), Encoding.UTF8);
                    Logger.Info("Todos exported to " + dlg.FileName);
                    Msg.Info(Strings.Todo_ExportDone(dlg.FileName));
                }
            }
            catch (Exception ex)
            {
                Logger.Error("ExportTodos failed", ex);
                Msg.Error(Strings.Todo_ExportError(ex.Message));
            }
        }

        #endregion

        #region 辅助方法

        private static HashSet<int> GetTodoIndices(XDocument doc)
        {
            // TagDefs are searched anywhere in the document, and several can carry symbol 3, so
            // the set may hold more than one index. A TagDef without an index is dropped through
            // the -1 value. A non-numeric symbol or index makes the int cast throw, and the
            // caller's catch reports it.
            return new HashSet<int>(
                doc.Descendants(OneNs + "TagDef")
                   .Where(t => (int?)t.Attribute("symbol") == TodoSymbol)
                   .Select(t => (int?)t.Attribute("index") ?? -1)
                   .Where(i => i >= 0));
        }

        #endregion
    }
}
