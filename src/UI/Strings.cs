/*
 * Supplies the add-in's user-visible texts in English or Chinese, and picks between them on every
 * read instead of caching. Lang works out the active language from a value forced through
 * SetLanguage or, failing that, from the current UI culture. IsChinese reduces that to the single
 * test most members make. Fixed texts are read-only properties, while texts that take counts,
 * paths or error messages are methods that splice those values in. The three Ribbon methods map a
 * control id to its label, short tip and long tip, and Undo_Action maps an operation key to a
 * readable name. No call order is required, but SetLanguage only affects texts read after it.
 */
using System;
using System.Globalization;

namespace OneNoteGardeBex.UI
{
    /// <summary>
    /// Static and holding no state apart from one forced-language field, so any code can read a
    /// text without creating or passing an instance. Every member recomputes its text from
    /// IsChinese when read.
    /// </summary>
    public static class Strings
    {
        /// <summary>
        /// Language code set through SetLanguage. Null or empty means there is no override, so Lang
        /// falls back to the UI culture; any other value wins, even one that is neither "zh" nor
        /// "en".
        /// </summary>
        static string _forcedLang = null;
        /// <summary>
        /// Returns the override exactly as given, otherwise "zh" when the current UI culture's
        /// two-letter ISO name is "zh", and "en" for every other culture. Nothing is cached, so a
        /// change of the calling thread's UI culture shows up at the next read.
        /// </summary>
        public static string Lang
        {
            get
            {
                // IsNullOrEmpty rather than a plain null test, so SetLanguage("") clears the
                // override exactly as SetLanguage(null) does.
                if (!string.IsNullOrEmpty(_forcedLang)) return _forcedLang;
                // TwoLetterISOLanguageName drops the region, so zh-CN and zh-TW both yield "zh".
                // Any other language falls to "en": under de-DE with no override, Lang is "en",
                // IsChinese is false and every text below comes out in English.
                return CultureInfo.CurrentUICulture.TwoLetterISOLanguageName == "zh" ? "zh" : "en";
            }
        }
        /// <summary>
        /// Exact, case-sensitive comparison. An override of "ZH" or "zh-CN" does not equal "zh", so
        /// IsChinese is false and the English texts are shown. Each read re-runs Lang, including
        /// the culture lookup when no override is set.
        /// </summary>
        public static bool IsChinese { get { return Lang == "zh"; } }

        /// <summary>
        /// Forces the language for all later reads; passing null or an empty string returns to
        /// culture detection. Texts already fetched keep their old language, so UI built before the
        /// call shows the old texts until it reads them again.
        /// </summary>
        public static void SetLanguage(string lang)
        {
            // Stored verbatim with no check; an unrecognised code is kept and simply makes
            // IsChinese false, giving English.
            _forcedLang = lang;
        }

        public static string AppTitle { get { return IsChinese ? "OneNote 简整" : "OneNote GardeBex"; } }
        /// <summary>
        /// Caption of the Ribbon tab; RibbonLabel returns this same property for the id
        /// "tabGardeBex", so the two cannot drift apart.
        /// </summary>
        public static string TabGardeBex { get { return IsChinese ? "简整" : "GardeBex"; } }

        // Ribbon group titles
        public static string GrpPageManage { get { return IsChinese ? "页面管理" : "Page Manage"; } }
        /// <summary>
        /// Like GrpPageManage above, each group title is a property of its own and is also reached
        /// through RibbonLabel by its "grp..." id. Editing the property therefore changes the title
        /// wherever it is read.
        /// </summary>
        public static string GrpSectionManage { get { return IsChinese ? "分区管理" : "Section Manage"; } }
        public static string GrpEditEnhance { get { return IsChinese ? "编辑增强" : "Edit Enhance"; } }
        public static string GrpTodoTag { get { return IsChinese ? "待办标记" : "Todo & Tag"; } }
        public static string GrpExport { get { return IsChinese ? "导出" : "Export"; } }
        public static string GrpBatchTools { get { return IsChinese ? "批量工具" : "Batch Tools"; } }
        public static string GrpSafety { get { return IsChinese ? "安全" : "Safety"; } }

        /// <summary>
        /// Maps a Ribbon control id to its short visible label in the active language. Matching is
        /// exact and case-sensitive. An id with no case, null included, reaches the default branch
        /// and is returned as it came in, so a new button without a case here shows its raw id as
        /// its label.
        /// </summary>
        public static string RibbonLabel(string id)
        {
            switch (id)
            {
                // Group and tab ids delegate to the properties above instead of repeating the
                // texts, so RibbonLabel and direct property reads give the same string.
                case "grpPageManage": return GrpPageManage;
                case "grpSectionManage": return GrpSectionManage;
                case "grpEditEnhance": return GrpEditEnhance;
                case "grpTodoTag": return GrpTodoTag;
                case "grpExport": return GrpExport;
                case "grpBatchTools": return GrpBatchTools;
                case "grpSafety": return GrpSafety;
                case "tabGardeBex": return TabGardeBex;
                // Page sorting labels; the section sorting cases further down return the very same
                // words in both languages.
                case "btnPageSortAsc": return IsChinese ? "升序排序" : "Sort Asc";
                case "btnPageSortDesc": return IsChinese ? "降序排序" : "Sort Desc";
                case "btnPagePinTop": return IsChinese ? "置顶" : "Pin Top";
                case "btnPagePinBottom": return IsChinese ? "置尾" : "Pin Bottom";
                case "btnPageNumber": return IsChinese ? "编号" : "Number";
                case "btnPageMerge": return IsChinese ? "合并" : "Merge";
                case "btnPageSplit": return IsChinese ? "拆分" : "Split";
                case "btnPageRename": return IsChinese ? "重命名" : "Rename";
                case "btnPageStats": return IsChinese ? "统计" : "Stats";
                case "btnPageToc": return IsChinese ? "目录" : "TOC";
                case "btnPageMove": return IsChinese ? "移动页面" : "Move Page";
                // Same labels as the page sort buttons. The two pairs differ only in their ids,
                // their screentips and their supertips below.
                case "btnSectionSortAsc": return IsChinese ? "升序排序" : "Sort Asc";
                case "btnSectionSortDesc": return IsChinese ? "降序排序" : "Sort Desc";
                case "btnSectionNumber": return IsChinese ? "编号" : "Number";
                case "btnSectionColor": return IsChinese ? "颜色" : "Color";
                case "btnSectionStats": return IsChinese ? "统计" : "Stats";
                case "btnNotebookSort": return IsChinese ? "笔记本排序" : "Sort Notebooks";
                case "btnNotebookStats": return IsChinese ? "笔记本统计" : "Notebook Stats";
                case "btnFindReplace": return IsChinese ? "查找替换" : "Find/Replace";
                case "btnSectionFindReplace": return IsChinese ? "分区查找替换" : "Section Find/Replace";
                case "btnCleanEmpty": return IsChinese ? "清理空段" : "Clean Empty";
                case "btnCaseConvert": return IsChinese ? "大小写" : "Case";
                // Label for the pinyin button; the label and tips are translated like the others
                // even though the feature concerns Chinese text.
                case "btnInsertPinyin": return IsChinese ? "拼音" : "Pinyin";
                case "btnInsertHr": return IsChinese ? "水平线" : "HR";
                case "btnInsertCalendar": return IsChinese ? "日历" : "Calendar";
                case "btnInsertDateTime": return IsChinese ? "日期时间" : "Date/Time";
                case "btnCompleteTodos": return IsChinese ? "全部完成" : "Complete All";
                case "btnRestoreTodos": return IsChinese ? "恢复待办" : "Restore";
                case "btnHideCompleted": return IsChinese ? "置灰已完成" : "Gray Done";
                case "btnShowCompleted": return IsChinese ? "恢复已完成样式" : "Restore Done Style";
                case "btnExportTodos": return IsChinese ? "导出待办" : "Export Todos";
                // The three format names are identical in both languages, so these cases return a
                // constant without testing IsChinese; btnExportImage just below is still
                // translated.
                case "btnExportPdf": return "PDF";
                case "btnExportWord": return "Word";
                case "btnExportHtml": return "HTML";
                case "btnExportImage": return IsChinese ? "图片" : "Image";
                case "btnBatchImport": return IsChinese ? "批量导入" : "Import";
                // In English this label is the same word as the Export group title, while the
                // Chinese label adds a batch qualifier; the screentip below is what tells the two
                // apart in English.
                case "btnBatchExport": return IsChinese ? "批量导出" : "Export";
                case "btnBatchBackup": return IsChinese ? "备份" : "Backup";
                case "btnSectionSize": return IsChinese ? "分区大小" : "Section Size";
                case "btnUndo": return IsChinese ? "撤销" : "Undo";
                // Fallback returns the id itself, so a missing case shows the id rather than an
                // empty label.
                default: return id;
            }
        }

        /// <summary>
        /// Same id space as RibbonLabel, but returns the short tooltip heading. Only button ids
        /// have cases, so group and tab ids fall to the default just like unknown ids and come back
        /// unchanged.
        /// </summary>
        public static string RibbonScreentip(string id)
        {
            switch (id)
            {
                // Page and section sort tips spell out the direction as A-Z or Z-A; the labels
                // only say Asc or Desc.
                case "btnPageSortAsc": return IsChinese ? "页面升序排序" : "Sort pages A-Z";
                case "btnPageSortDesc": return IsChinese ? "页面降序排序" : "Sort pages Z-A";
                case "btnPagePinTop": return IsChinese ? "页面置顶" : "Pin page to top";
                case "btnPagePinBottom": return IsChinese ? "页面置尾" : "Pin page to bottom";
                case "btnPageNumber": return IsChinese ? "页面编号" : "Number pages";
                case "btnPageMerge": return IsChinese ? "合并页面" : "Merge pages";
                case "btnPageSplit": return IsChinese ? "拆分页面" : "Split page";
                case "btnPageRename": return IsChinese ? "批量重命名" : "Batch rename";
                case "btnPageStats": return IsChinese ? "页面统计" : "Page statistics";
                case "btnPageToc": return IsChinese ? "生成目录页" : "Generate table of contents";
                case "btnPageMove": return IsChinese ? "移动页面" : "Move page";
                case "btnSectionSortAsc": return IsChinese ? "分区升序排序" : "Sort sections A-Z";
                case "btnSectionSortDesc": return IsChinese ? "分区降序排序" : "Sort sections Z-A";
                case "btnSectionNumber": return IsChinese ? "分区编号" : "Number sections";
                case "btnSectionColor": return IsChinese ? "分区颜色" : "Section color";
                case "btnSectionStats": return IsChinese ? "分区统计" : "Section statistics";
                case "btnNotebookSort": return IsChinese ? "笔记本排序" : "Sort notebooks";
                case "btnNotebookStats": return IsChinese ? "笔记本统计" : "Notebook statistics";
                case "btnFindReplace": return IsChinese ? "查找替换" : "Find and replace";
                case "btnSectionFindReplace": return IsChinese ? "分区查找替换" : "Find and replace in section";
                case "btnCleanEmpty": return IsChinese ? "清理空段落" : "Clean empty paragraphs";
                case "btnCaseConvert": return IsChinese ? "大小写转换" : "Case conversion";
                case "btnInsertPinyin": return IsChinese ? "插入拼音" : "Insert pinyin";
                case "btnInsertHr": return IsChinese ? "插入水平线" : "Insert horizontal rule";
                case "btnInsertCalendar": return IsChinese ? "插入日历" : "Insert calendar";
                case "btnInsertDateTime": return IsChinese ? "插入日期时间" : "Insert date/time";
                case "btnCompleteTodos": return IsChinese ? "完成待办" : "Complete todos";
                case "btnRestoreTodos": return IsChinese ? "恢复待办" : "Restore todos";
                case "btnHideCompleted": return IsChinese ? "置灰已完成" : "Gray completed";
                case "btnShowCompleted": return IsChinese ? "恢复已完成样式" : "Restore completed style";
                case "btnExportTodos": return IsChinese ? "导出待办列表" : "Export todo list";
                // Unlike RibbonLabel, the export-format screentips are translated because they
                // wrap the unchanged format name in a verb.
                case "btnExportPdf": return IsChinese ? "导出 PDF" : "Export PDF";
                case "btnExportWord": return IsChinese ? "导出 Word" : "Export Word";
                case "btnExportHtml": return IsChinese ? "导出 HTML" : "Export HTML";
                case "btnExportImage": return IsChinese ? "导出图片" : "Export image";
                case "btnBatchImport": return IsChinese ? "批量导入" : "Batch import";
                case "btnBatchExport": return IsChinese ? "批量导出" : "Batch export";
                case "btnBatchBackup": return IsChinese ? "备份" : "Backup";
                case "btnSectionSize": return IsChinese ? "分区大小统计" : "Section size";
                case "btnUndo": return IsChinese ? "撤销上一次操作" : "Undo last operation";
                // Same id-returning fallback as RibbonLabel, so a button with a label case but no
                // screentip case shows its id as the tooltip heading.
                default: return id;
            }
        }

        /// <summary>
        /// Longer tooltip body for each button, using the same ids and the same fallback as the two
        /// methods above. A new button needs a case in all three methods; any method without one
        /// shows the raw id for that part of the Ribbon.
        /// </summary>
        public static string RibbonSupertip(string id)
        {
            switch (id)
            {
                case "btnPageSortAsc": return IsChinese ? "按页面标题 A-Z 升序排列当前分区中的页面" : "Sort pages A-Z by title in current section";
                case "btnPageSortDesc": return IsChinese ? "按页面标题 Z-A 降序排列当前分区中的页面" : "Sort pages Z-A by title in current section";
                case "btnPagePinTop": return IsChinese ? "把当前页面移到分区顶部" : "Move current page to top of section";
                case "btnPagePinBottom": return IsChinese ? "把当前页面移到分区底部" : "Move current page to bottom of section";
                case "btnPageNumber": return IsChinese ? "为分区中的页面添加序号前缀" : "Add numeric prefix to pages";
                case "btnPageMerge": return IsChinese ? "将选中的多个页面合并到一个页面中" : "Merge multiple pages into one";
                // Supertips are the only Ribbon texts that say how an operation works, for
                // instance that splitting is keyed on Heading 1. The matching message
                // Page_SplitNoHeading repeats that rule.
                case "btnPageSplit": return IsChinese ? "按标题1将当前页面拆分为多个页面" : "Split page by Heading 1";
                case "btnPageRename": return IsChinese ? "为选中的页面标题添加前缀或后缀" : "Add prefix/suffix to page titles";
                case "btnPageStats": return IsChinese ? "统计当前页面的段落、字符、图片等信息" : "View page statistics";
                case "btnPageToc": return IsChinese ? "为当前分区生成一个带超链接的目录页面" : "Generate a hyperlinked table of contents page for the current section";
                // The English and Chinese supertips state the same scope here: the whole page with
                // its subpages, moved within the current notebook only.
                case "btnPageMove": return IsChinese ? "把当前页面移动到本笔记本的其他分区（含子页）" : "Move the current page (with subpages) to another section in this notebook";
                case "btnSectionSortAsc": return IsChinese ? "按名称 A-Z 分区排序" : "Sort sections A-Z by name";
                case "btnSectionSortDesc": return IsChinese ? "按名称 Z-A 分区排序" : "Sort sections Z-A by name";
                case "btnSectionNumber": return IsChinese ? "为笔记本中的分区添加序号前缀" : "Add numeric prefix to sections";
                case "btnSectionColor": return IsChinese ? "从调色板中选择分区颜色，突破内置16色限制" : "Choose section color from full palette";
                case "btnSectionStats": return IsChinese ? "统计当前分区的页面数量、字符等信息" : "View section statistics";
                case "btnNotebookSort": return IsChinese ? "对笔记本列表进行排序" : "Sort notebooks";
                case "btnNotebookStats": return IsChinese ? "统计当前笔记本的分区、页面数量和大小" : "View notebook statistics";
                case "btnFindReplace": return IsChinese ? "在当前页面中查找和替换文本" : "Find and replace text in current page";
                case "btnSectionFindReplace": return IsChinese ? "在当前分区的所有页面中查找和替换文本" : "Find and replace text across all pages in the current section";
                case "btnCleanEmpty": return IsChinese ? "删除页面中的多余空段落和空标题" : "Remove empty paragraphs and headings";
                case "btnCaseConvert": return IsChinese ? "转换选中文本的大小写" : "Convert text case";
                case "btnInsertPinyin": return IsChinese ? "为选中文字插入拼音标注" : "Insert pinyin annotation for Chinese text";
                case "btnInsertHr": return IsChinese ? "在当前位置插入水平分隔线" : "Insert horizontal separator line";
                case "btnInsertCalendar": return IsChinese ? "插入月历到当前页面" : "Insert monthly calendar";
                case "btnInsertDateTime": return IsChinese ? "插入当前日期和时间" : "Insert current date and time";
                case "btnCompleteTodos": return IsChinese ? "将页面中所有待办事项标记为已完成" : "Mark all todos as completed";
                case "btnRestoreTodos": return IsChinese ? "将已完成事项恢复为待办状态" : "Restore completed todos";
                case "btnHideCompleted": return IsChinese ? "仅将已完成待办事项置灰，不隐藏内容" : "Gray completed todos without hiding content";
                case "btnShowCompleted": return IsChinese ? "恢复本插件置灰的已完成待办事项" : "Restore completed todos grayed by this add-in";
                case "btnExportTodos": return IsChinese ? "将待办事项导出为 CSV 文件" : "Export todos to CSV file";
                case "btnExportPdf": return IsChinese ? "将当前页面导出为 PDF 文件" : "Export current page as PDF";
                case "btnExportWord": return IsChinese ? "将当前页面导出为 Word 文档" : "Export current page as Word document";
                case "btnExportHtml": return IsChinese ? "将当前页面导出为 HTML 文件" : "Export current page as HTML";
                case "btnExportImage": return IsChinese ? "将选中内容或页面导出为图片" : "Export page as image";
                case "btnBatchImport": return IsChinese ? "批量导入 OneNote 分区(.one)文件或 HTML 文件" : "Import .one or HTML files in batch";
                case "btnBatchExport": return IsChinese ? "批量导出页面为 HTML 或文本文件" : "Export pages to HTML in batch";
                case "btnBatchBackup": return IsChinese ? "将所有笔记本分区备份为 .one 文件" : "Back up all notebook sections as .one files";
                case "btnSectionSize": return IsChinese ? "列出所有分区的大小信息" : "List all section sizes";
                // The operations listed in this tip correspond to keys handled by Undo_Action at
                // the end of the class.
                case "btnUndo": return IsChinese ? "撤销最近一次整理操作（合并、拆分、排序、替换等）" : "Undo the last organizing operation (merge, split, sort, replace, etc.)";
                // Fallback identical to the two methods above.
                default: return id;
            }
        }

        // Common buttons
        public static string OK { get { return IsChinese ? "确定" : "OK"; } }
        /// <summary>
        /// Shared texts for dialog buttons and placeholders. Like every property here they are
        /// computed on each get, so a dialog that copies them into controls when it is built keeps
        /// the language it was built in.
        /// </summary>
        public static string Cancel { get { return IsChinese ? "取消" : "Cancel"; } }
        public static string SelectAll { get { return IsChinese ? "全选" : "Select All"; } }
        public static string ClearAll { get { return IsChinese ? "全不选" : "Clear All"; } }
        public static string Processing { get { return IsChinese ? "正在处理..." : "Processing..."; } }
        public static string Export { get { return IsChinese ? "导出" : "Export"; } }
        /// <summary>
        /// Untitled stands in for a page without a title and Unnamed for an item without a name;
        /// both are wrapped in parentheses in both languages.
        /// </summary>
        public static string Untitled { get { return IsChinese ? "(无标题)" : "(untitled)"; } }
        public static string Unnamed { get { return IsChinese ? "(无名称)" : "(unnamed)"; } }
        public static string Completed { get { return IsChinese ? "已完成" : "Completed"; } }
        public static string Pending { get { return IsChinese ? "待办" : "Pending"; } }
        /// <summary>
        /// One sentence in each language that tells the user OneNote must be running; it takes no
        /// parameter.
        /// </summary>
        public static string ProviderError { get { return IsChinese ? "无法连接到 OneNote，请确保 OneNote 正在运行。" : "Cannot connect to OneNote. Make sure OneNote is running."; } }

        // Page operations
        public static string Page_NoSection { get { return IsChinese ? "无法获取当前分区。" : "Cannot get current section."; } }
        public static string Page_NoPages { get { return IsChinese ? "当前分区中没有页面。" : "No pages in current section."; } }
        /// <summary>
        /// This class only holds the text; the two-page threshold it mentions is not enforced here,
        /// so changing the number in the wording changes no check.
        /// </summary>
        public static string Page_NeedTwoPages { get { return IsChinese ? "当前分区中少于 2 个页面，无需排序。" : "Fewer than 2 pages, no sorting needed."; } }
        public static string Page_SortDone { get { return IsChinese ? "页面排序完成。" : "Pages sorted."; } }
        /// <summary>
        /// Error methods prefix the caller's message and append msg as is. The Chinese prefix ends
        /// in a full-width colon and the English prefix in a colon and a space. A null msg
        /// concatenates as empty, giving just the prefix.
        /// </summary>
        public static string Page_SortError(string msg) { return IsChinese ? "排序页面时出错：" + msg : "Error sorting pages: " + msg; }
        public static string Page_NoPage { get { return IsChinese ? "无法获取当前页面。" : "Cannot get current page."; } }
        public static string Page_PinError(string msg) { return IsChinese ? "移动页面时出错：" + msg : "Error moving page: " + msg; }
        /// <summary>
        /// string.Format puts count at {0}; for example, 12 gives "Add number prefix to 12 pages.
        /// Continue?" in English and the same number inside the Chinese sentence.
        /// </summary>
        public static string Page_NumberConfirm(int count) { return IsChinese ? string.Format("将为 {0} 个页面添加序号前缀，确定继续？", count) : string.Format("Add number prefix to {0} pages. Continue?", count); }
        public static string Page_NumberDone { get { return IsChinese ? "页面编号完成。" : "Page numbering complete."; } }
        public static string Page_NumberError(string msg) { return IsChinese ? "页面编号时出错：" + msg : "Error numbering pages: " + msg; }
        public static string Page_MergeFirst { get { return IsChinese ? "请先选中要合并的页面中的一个。" : "Select one of the pages to merge first."; } }
        /// <summary>
        /// Dialog caption that tells the user the target page keeps its content; Page_MergeConfirm
        /// and Page_MergeDone further down add that source pages are kept.
        /// </summary>
        public static string Page_MergeTitle { get { return IsChinese ? "选择要合并的页面（目标页面将保留内容）" : "Select pages to merge (target page keeps content)"; } }
        public static string Page_MergeSelect { get { return IsChinese ? "请至少选择 2 个页面进行合并。" : "Select at least 2 pages to merge."; } }
        public static string Page_MergedPage { get { return IsChinese ? "合并页面" : "Merged page"; } }
        public static string Page_MergeError(string msg) { return IsChinese ? "合并页面时出错：" + msg : "Error merging pages: " + msg; }
        public static string Page_SplitFirst { get { return IsChinese ? "请先打开要拆分的页面。" : "Open the page to split first."; } }
        public static string Page_SplitNoHeading { get { return IsChinese ? "当前页面中没有找到可拆分的标题1，请确保使用了标题1样式。" : "No Heading 1 found. Make sure Heading 1 style is used."; } }
        /// <summary>
        /// The single count fills both placeholders, so the heading count and the page count in the
        /// text are always equal. For example, 3 gives "Split by 3 headings into 3 pages.
        /// Continue?".
        /// </summary>
        public static string Page_SplitConfirm(int count) { return IsChinese ? string.Format("将按 {0} 个标题拆分为 {1} 个页面，确定继续？", count, count) : string.Format("Split by {0} headings into {1} pages. Continue?", count, count); }
        /// <summary>
        /// count is the number of new pages created, placed at {0} in both languages.
        /// </summary>
        public static string Page_SplitDone(int count) { return IsChinese ? string.Format("拆分完成，共创建 {0} 个新页面。", count) : string.Format("Split complete. Created {0} new pages.", count); }
        public static string Page_SplitError(string msg) { return IsChinese ? "拆分页面时出错：" + msg : "Error splitting page: " + msg; }
        public static string Page_StatsFirst { get { return IsChinese ? "请先打开要统计的页面。" : "Open the page to check stats first."; } }
        public static string Page_StatsTitle { get { return IsChinese ? "页面统计" : "Page Statistics"; } }
        /// <summary>
        /// These statistics labels end in a colon and a space and carry no value, so a number must
        /// be appended to each. The two subtotal labels just below begin with two spaces so they
        /// indent under the total paragraphs line.
        /// </summary>
        public static string Page_StatsPageTitle { get { return IsChinese ? "页面标题: " : "Page title: "; } }
        public static string Page_StatsPageId { get { return IsChinese ? "页面 ID: " : "Page ID: "; } }
        public static string Page_StatsTotalPara { get { return IsChinese ? "段落总数: " : "Total paragraphs: "; } }
        public static string Page_StatsNonEmpty { get { return IsChinese ? "  非空段落: " : "  Non-empty: "; } }
        public static string Page_StatsEmpty { get { return IsChinese ? "  空段落: " : "  Empty: "; } }
        /// <summary>
        /// Two character totals: one counting spaces and one without, marked by the bracketed note
        /// in each language.
        /// </summary>
        public static string Page_StatsChars { get { return IsChinese ? "字符总数(含空格): " : "Total chars (w/ spaces): "; } }
        public static string Page_StatsCharsNoSpace { get { return IsChinese ? "字符总数(不含空格): " : "Total chars (w/o spaces): "; } }
        public static string Page_StatsImages { get { return IsChinese ? "图片数量: " : "Images: "; } }
        public static string Page_StatsAttachments { get { return IsChinese ? "附件数量: " : "Attachments: "; } }
        public static string Page_StatsError(string msg) { return IsChinese ? "统计页面时出错：" + msg : "Error getting page stats: " + msg; }
        public static string Page_RenameTitle { get { return IsChinese ? "批量重命名页面" : "Batch Rename Pages"; } }
        public static string Page_RenameDone(int count) { return IsChinese ? string.Format("已重命名 {0} 个页面。", count) : string.Format("{0} pages renamed.", count); }
        public static string Page_RenameError(string msg) { return IsChinese ? "重命名页面时出错：" + msg : "Error renaming pages: " + msg; }
        /// <summary>
        /// Rename dialog captions end with a colon and no trailing space in both languages, unlike
        /// the statistics labels above.
        /// </summary>
        public static string Page_RenamePrefix { get { return IsChinese ? "前缀:" : "Prefix:"; } }
        public static string Page_RenameSuffix { get { return IsChinese ? "后缀:" : "Suffix:"; } }
        public static string Page_RenameRemove { get { return IsChinese ? "删除:" : "Remove:"; } }
        public static string Page_RenameSelect { get { return IsChinese ? "选择要重命名的页面:" : "Select pages to rename:"; } }
        public static string Page_SelectTitle { get { return IsChinese ? "选择页面" : "Select Pages"; } }

        // Section operations
        public static string Section_NoNotebook { get { return IsChinese ? "无法获取当前笔记本。" : "Cannot get current notebook."; } }
        /// <summary>
        /// Section texts mirror the page texts above but refer to the current notebook instead of
        /// the current section.
        /// </summary>
        public static string Section_NoSections { get { return IsChinese ? "当前笔记本中没有分区。" : "No sections in current notebook."; } }
        public static string Section_NeedTwoSections { get { return IsChinese ? "当前笔记本中少于 2 个分区，无需排序。" : "Fewer than 2 sections, no sorting needed."; } }
        public static string Section_SortDone { get { return IsChinese ? "分区排序完成。" : "Sections sorted."; } }
        public static string Section_SortError(string msg) { return IsChinese ? "排序分区时出错：" + msg : "Error sorting sections: " + msg; }
        /// <summary>
        /// Same shape as Page_NumberConfirm: count at {0}, for example 5 gives "Add number prefix
        /// to 5 sections. Continue?".
        /// </summary>
        public static string Section_NumberConfirm(int count) { return IsChinese ? string.Format("将为 {0} 个分区添加序号前缀，确定继续？", count) : string.Format("Add number prefix to {0} sections. Continue?", count); }
        public static string Section_NumberDone { get { return IsChinese ? "分区编号完成。" : "Section numbering complete."; } }
        public static string Section_NumberError(string msg) { return IsChinese ? "分区编号时出错：" + msg : "Error numbering sections: " + msg; }
        public static string Section_ColorFirst { get { return IsChinese ? "请先打开要修改颜色的分区。" : "Open the section to change color first."; } }
        public static string Section_ColorError(string msg) { return IsChinese ? "修改分区颜色时出错：" + msg : "Error changing section color: " + msg; }
        public static string Section_StatsFirst { get { return IsChinese ? "请先打开要统计的分区。" : "Open the section to check stats first."; } }
        public static string Section_StatsTitle { get { return IsChinese ? "分区统计" : "Section Statistics"; } }
        /// <summary>
        /// Section statistics format their own number through {0}, unlike the page statistics
        /// labels, which leave the value to be appended.
        /// </summary>
        public static string Section_StatsPages(int count) { return IsChinese ? string.Format("分区页面数: {0}", count) : string.Format("Pages in section: {0}", count); }
        public static string Section_StatsChars(int count) { return IsChinese ? string.Format("总字符数: {0}", count) : string.Format("Total chars: {0}", count); }
        public static string Section_StatsImages(int count) { return IsChinese ? string.Format("图片数量: {0}", count) : string.Format("Images: {0}", count); }
        public static string Section_StatsError(string msg) { return IsChinese ? "统计分区时出错：" + msg : "Error getting section stats: " + msg; }

        // Notebook operations
        public static string Notebook_NeedTwo { get { return IsChinese ? "笔记本数量少于 2 个，无需排序。" : "Fewer than 2 notebooks, no sorting needed."; } }
        /// <summary>
        /// Notebook texts have no "no notebook" message of their own; the only precondition text is
        /// the count check in Notebook_NeedTwo above.
        /// </summary>
        public static string Notebook_SortDone { get { return IsChinese ? "笔记本排序完成。" : "Notebooks sorted."; } }
        public static string Notebook_SortError(string msg) { return IsChinese ? "排序笔记本时出错：" + msg : "Error sorting notebooks: " + msg; }
        public static string Notebook_StatsTitle { get { return IsChinese ? "笔记本统计" : "Notebook Statistics"; } }
        /// <summary>
        /// Totals for notebooks, sections and pages, each with a single int at {0}.
        /// </summary>
        public static string Notebook_StatsTotal(int n) { return IsChinese ? string.Format("笔记本总数: {0}", n) : string.Format("Total notebooks: {0}", n); }
        public static string Notebook_StatsSections(int n) { return IsChinese ? string.Format("分区总数: {0}", n) : string.Format("Total sections: {0}", n); }
        public static string Notebook_StatsPages(int n) { return IsChinese ? string.Format("页面总数: {0}", n) : string.Format("Total pages: {0}", n); }
        /// <summary>
        /// Three values in fixed order. For example, name "Work", sec 4, pages 37 gives "Work: 4
        /// sections, 37 pages"; the Chinese form uses the same placeholders in the same order.
        /// </summary>
        public static string Notebook_StatsLine(string name, int sec, int pages) { return IsChinese ? string.Format("{0}: {1} 分区, {2} 页面", name, sec, pages) : string.Format("{0}: {1} sections, {2} pages", name, sec, pages); }
        public static string Notebook_StatsError(string msg) { return IsChinese ? "统计笔记本时出错：" + msg : "Error getting notebook stats: " + msg; }

        // Edit enhance
        public static string Edit_OpenPage { get { return IsChinese ? "请先打开页面。" : "Open a page first."; } }
        /// <summary>
        /// Find/replace prompts: Edit_OpenFindReplace asks for a page and Edit_FindInput for search
        /// text, and the labels below caption the dialog fields.
        /// </summary>
        public static string Edit_OpenFindReplace { get { return IsChinese ? "请先打开要查找替换的页面。" : "Open the page for find/replace first."; } }
        public static string Edit_FindInput { get { return IsChinese ? "请输入要查找的文本。" : "Enter text to find."; } }
        public static string Edit_FindTitle { get { return IsChinese ? "查找替换" : "Find and Replace"; } }
        public static string Edit_FindLabel { get { return IsChinese ? "查找:" : "Find:"; } }
        public static string Edit_ReplaceLabel { get { return IsChinese ? "替换:" : "Replace:"; } }
        public static string Edit_ReplaceAll { get { return IsChinese ? "替换全部" : "Replace All"; } }
        public static string Edit_MatchCase { get { return IsChinese ? "区分大小写" : "Match case"; } }
        /// <summary>
        /// count at {0}; for example, 5 gives "Replaced 5 occurrence(s)." The English text writes
        /// the plural as "(s)" so one wording fits every count.
        /// </summary>
        public static string Edit_FindDone(int count) { return IsChinese ? string.Format("已完成替换，共替换 {0} 处。", count) : string.Format("Replaced {0} occurrence(s).", count); }
        public static string Edit_FindNone { get { return IsChinese ? "未找到匹配的文本。" : "No matching text found."; } }
        public static string Edit_FindError(string msg) { return IsChinese ? "查找替换时出错：" + msg : "Error in find/replace: " + msg; }
        public static string Edit_CleanFirst { get { return IsChinese ? "请先打开要清理的页面。" : "Open the page to clean first."; } }
        public static string Edit_CleanDone(int removed, int headings) { return IsChinese ? string.Format("清理完成：删除了 {0} 个空段落，处理了部分空标题。", removed) : string.Format("Cleaned: removed {0} empty paragraphs, handled empty headings.", removed); }
        public static string Edit_CleanError(string msg) { return IsChinese ? "清理空段落时出错：" + msg : "Error cleaning empty paragraphs: " + msg; }
        public static string Edit_CaseTitle { get { return IsChinese ? "大小写转换" : "Case Conversion"; } }
        public static string Edit_CasePrompt { get { return IsChinese ? "请选择转换方式:" : "Select conversion:"; } }
        /// <summary>
        /// The English option names are written in the case each option produces, so a new option
        /// should follow the same pattern.
        /// </summary>
        public static string Edit_CaseUpper { get { return IsChinese ? "大写" : "UPPERCASE"; } }
        public static string Edit_CaseLower { get { return IsChinese ? "小写" : "lowercase"; } }
        public static string Edit_CaseSentence { get { return IsChinese ? "句首大写" : "Sentence case"; } }
        public static string Edit_CaseTitleCase { get { return IsChinese ? "每个单词首字母大写" : "Title Case"; } }
        public static string Edit_CaseToggle { get { return IsChinese ? "切换大小写" : "tOGGLE cASE"; } }
        /// <summary>
        /// count is a number of paragraphs, not of words or characters, in both languages.
        /// </summary>
        public static string Edit_CaseDone(int count) { return IsChinese ? string.Format("已转换 {0} 个段落的文字。", count) : string.Format("Converted {0} paragraph(s).", count); }
        public static string Edit_CaseNone { get { return IsChinese ? "没有需要转换的文本。" : "No text to convert."; } }
        public static string Edit_CaseError(string msg) { return IsChinese ? "大小写转换时出错：" + msg : "Error converting case: " + msg; }
        public static string Edit_PinyinFirst { get { return IsChinese ? "请先选中要添加拼音的文字。" : "Select text to annotate with pinyin first."; } }
        public static string Edit_PinyinNone { get { return IsChinese ? "未检测到可转换的中文字符。" : "No Chinese characters detected."; } }
        /// <summary>
        /// Prefix with no value of its own; the English one ends in a space, while the Chinese one
        /// ends in a full-width colon with no space.
        /// </summary>
        public static string Edit_PinyinPrefix { get { return IsChinese ? "拼音：" : "Pinyin: "; } }
        public static string Edit_PinyinError(string msg) { return IsChinese ? "插入拼音时出错：" + msg : "Error inserting pinyin: " + msg; }
        public static string Edit_HrError(string msg) { return IsChinese ? "插入水平线时出错：" + msg : "Error inserting HR: " + msg; }
        public static string Edit_CalError(string msg) { return IsChinese ? "插入日历时出错：" + msg : "Error inserting calendar: " + msg; }
        public static string Edit_DateTimeError(string msg) { return IsChinese ? "插入日期时间时出错：" + msg : "Error inserting date/time: " + msg; }

        // Todo / Tag
        public static string Todo_CompleteDone(int count) { return IsChinese ? string.Format("已完成 {0} 个待办事项。", count) : string.Format("Completed {0} todo(s).", count); }
        public static string Todo_RestoreDone(int count) { return IsChinese ? string.Format("已恢复 {0} 个待办事项。", count) : string.Format("Restored {0} todo(s).", count); }
        public static string Todo_None { get { return IsChinese ? "没有需要操作的待办事项。" : "No todos to process."; } }
        public static string Todo_HideDone(int count) { return IsChinese ? string.Format("已置灰 {0} 个已完成待办事项。", count) : string.Format("Grayed {0} completed todo(s).", count); }
        public static string Todo_ShowDone(int count) { return IsChinese ? string.Format("已恢复 {0} 个已完成待办事项的样式。", count) : string.Format("Restored the style of {0} completed todo(s).", count); }
        public static string Todo_NoCompleted { get { return IsChinese ? "没有已完成待办事项需要操作。" : "No completed todos to process."; } }
        public static string Todo_Error(string msg) { return IsChinese ? "操作待办事项时出错：" + msg : "Error processing todos: " + msg; }
        public static string Todo_NoPage { get { return IsChinese ? "请先打开页面。" : "Open a page first."; } }
        public static string Todo_NoTags { get { return IsChinese ? "当前页面没有待办标签内容。" : "No todo-tagged content on this page."; } }
        public static string Todo_ExportTitle { get { return IsChinese ? "导出待办列表" : "Export Todo List"; } }
        /// <summary>
        /// File dialog filter string: descriptions and patterns alternate, separated by '|', giving
        /// two choices with CSV first. Only the descriptions are translated; the patterns are
        /// identical in both languages.
        /// </summary>
        public static string Todo_ExportFilter { get { return IsChinese ? "CSV 文件 (*.csv)|*.csv|文本文件 (*.txt)|*.txt" : "CSV files (*.csv)|*.csv|Text files (*.txt)|*.txt"; } }
        /// <summary>
        /// DateTime.Now is read on each get and formatted as yyyyMMdd, eight digits with no
        /// separators, so the suggested name changes at midnight. No extension is added here.
        /// </summary>
        public static string Todo_ExportFileName { get { return IsChinese ? string.Format("待办列表_{0:yyyyMMdd}", DateTime.Now) : string.Format("todos_{0:yyyyMMdd}", DateTime.Now); } }
        /// <summary>
        /// Four header columns, each wrapped in double quotes, in the same order in both languages:
        /// number, content, status and indent.
        /// </summary>
        public static string Todo_ExportCsvHeader { get { return IsChinese ? "\"序号\",\"内容\",\"状态\",\"缩进\"" : "\"#\",\"Content\",\"Status\",\"Indent\""; } }
        /// <summary>
        /// Plain-text export headings; the page and time labels end with a colon and space, so
        /// their value goes straight after them.
        /// </summary>
        public static string Todo_ExportTxtHeader { get { return IsChinese ? "=== 待办列表 ===" : "=== Todo List ==="; } }
        public static string Todo_ExportTxtPage { get { return IsChinese ? "页面: " : "Page: "; } }
        public static string Todo_ExportTxtTime { get { return IsChinese ? "导出时间: " : "Exported: "; } }
        /// <summary>
        /// The path goes on its own line after the "\n"; Export_PdfDone and Export_Done below use
        /// the same layout.
        /// </summary>
        public static string Todo_ExportDone(string path) { return IsChinese ? "待办列表已导出到:\n" + path : "Todos exported to:\n" + path; }
        public static string Todo_ExportError(string msg) { return IsChinese ? "导出待办列表时出错：" + msg : "Error exporting todos: " + msg; }

        // Export
        public static string Export_OpenPage { get { return IsChinese ? "请先打开要导出的页面。" : "Open the page to export first."; } }
        /// <summary>
        /// Each export filter is a single description|pattern pair. HTML offers only .htm and
        /// images only .emf.
        /// </summary>
        public static string Export_PdfFilter { get { return IsChinese ? "PDF 文件 (*.pdf)|*.pdf" : "PDF files (*.pdf)|*.pdf"; } }
        public static string Export_PdfTitle { get { return IsChinese ? "导出为 PDF" : "Export as PDF"; } }
        public static string Export_WordFilter { get { return IsChinese ? "Word 文档 (*.docx)|*.docx" : "Word documents (*.docx)|*.docx"; } }
        public static string Export_HtmlFilter { get { return IsChinese ? "HTML 文件 (*.htm)|*.htm" : "HTML files (*.htm)|*.htm"; } }
        public static string Export_ImageFilter { get { return IsChinese ? "EMF 图片 (*.emf)|*.emf" : "EMF images (*.emf)|*.emf"; } }
        public static string Export_ImageTitle { get { return IsChinese ? "导出为图片" : "Export as Image"; } }
        public static string Export_DialogTitle { get { return IsChinese ? "导出文件" : "Export File"; } }
        public static string Export_PdfDone(string path) { return IsChinese ? "PDF 导出完成:\n" + path : "PDF exported:\n" + path; }
        public static string Export_Done(string path) { return IsChinese ? "导出完成:\n" + path : "Exported:\n" + path; }
        public static string Export_PdfError(string msg) { return IsChinese ? "PDF 导出失败：" + msg : "PDF export failed: " + msg; }
        public static string Export_ImageError(string msg) { return IsChinese ? "图片导出失败：" + msg : "Image export failed: " + msg; }
        public static string Export_Error(string msg) { return IsChinese ? "导出失败：" + msg : "Export failed: " + msg; }
        public static string Export_GenericError(string msg) { return IsChinese ? "导出时出错：" + msg : "Error exporting: " + msg; }
        /// <summary>
        /// ext is appended directly after the timestamp, so it must include its leading dot, as in
        /// ".pdf". The stamp is DateTime.Now as yyyyMMdd_HHmmss on a 24-hour clock, so two names
        /// made within the same second are identical.
        /// </summary>
        public static string Export_FileName(string ext) { return IsChinese ? string.Format("页面_{0:yyyyMMdd_HHmmss}{1}", DateTime.Now, ext) : string.Format("page_{0:yyyyMMdd_HHmmss}{1}", DateTime.Now, ext); }

        // Batch
        public static string Batch_ImportFilter { get { return IsChinese ? "OneNote 分区文件 (*.one)|*.one|HTML 文件 (*.html;*.htm)|*.html;*.htm|所有文件 (*.*)|*.*" : "OneNote sections (*.one)|*.one|HTML files (*.html;*.htm)|*.html;*.htm|All files (*.*)|*.*"; } }
        /// <summary>
        /// The import filter above holds three description|pattern pairs. The HTML pair joins two
        /// extensions with ';', and the last pair matches any file.
        /// </summary>
        public static string Batch_ImportTitle { get { return IsChinese ? "选择要导入的文件" : "Select files to import"; } }
        public static string Batch_ImportSection { get { return IsChinese ? "请先打开要导入到的分区。" : "Open the target section first."; } }
        /// <summary>
        /// ok and fail are separate counts placed at {0} and {1}.
        /// </summary>
        public static string Batch_ImportDone(int ok, int fail) { return IsChinese ? string.Format("批量导入完成：成功 {0} 个，失败 {1} 个。", ok, fail) : string.Format("Import complete: {0} success, {1} failed.", ok, fail); }
        public static string Batch_ImportError(string msg) { return IsChinese ? "批量导入时出错：" + msg : "Error importing: " + msg; }
        public static string Batch_ExportSection { get { return IsChinese ? "请先打开要导出的分区。" : "Open the section to export first."; } }
        public static string Batch_ExportFolder { get { return IsChinese ? "选择导出目标文件夹" : "Select export destination folder"; } }
        public static string Batch_ExportNoPages { get { return IsChinese ? "当前分区中没有页面。" : "No pages in current section."; } }
        /// <summary>
        /// The path sits on its own line, followed by an empty line from "\n\n" and then the
        /// question. count goes at {0} and path at {1} in both languages.
        /// </summary>
        public static string Batch_ExportConfirm(int count, string path) { return IsChinese ? string.Format("将导出 {0} 个页面到:\n{1}\n\n确定继续？", count, path) : string.Format("Export {0} pages to:\n{1}\n\nContinue?", count, path); }
        /// <summary>
        /// firstError is optional. When it is null nothing is added; any other value, even an empty
        /// string, adds a final line with a label and that value. For example, ok 9, fail 1 and
        /// firstError "x" give three lines, the last reading "First error: x".
        /// </summary>
        public static string Batch_ExportDone(int ok, int fail, string path, string firstError = null) { return IsChinese ? string.Format("批量导出完成：成功 {0} 个，失败 {1} 个。\n保存到: {2}", ok, fail, path) + (firstError == null ? "" : "\n首个错误：" + firstError) : string.Format("Export complete: {0} success, {1} failed.\nSaved to: {2}", ok, fail, path) + (firstError == null ? "" : "\nFirst error: " + firstError); }
        public static string Batch_ExportError(string msg) { return IsChinese ? "批量导出时出错：" + msg : "Error exporting: " + msg; }
        public static string Batch_BackupFolder { get { return IsChinese ? "选择备份目标文件夹" : "Select backup destination folder"; } }
        /// <summary>
        /// ok and total are shown as a fraction; for example, 5 and 6 give "Backup complete: 5/6
        /// sections." with the path on the next line.
        /// </summary>
        public static string Batch_BackupDone(int ok, int total, string path) { return IsChinese ? string.Format("备份完成：成功备份 {0}/{1} 个分区。\n保存到: {2}", ok, total, path) : string.Format("Backup complete: {0}/{1} sections.\nSaved to: {2}", ok, total, path); }
        public static string Batch_BackupError(string msg) { return IsChinese ? "备份时出错：" + msg : "Error backing up: " + msg; }
        public static string Batch_SizeNoNotebook { get { return IsChinese ? "请先打开要查看的笔记本。" : "Open the notebook first."; } }
        public static string Batch_SizeNoSections { get { return IsChinese ? "当前笔记本中没有分区。" : "No sections in current notebook."; } }
        public static string Batch_SizeTitle { get { return IsChinese ? "分区大小统计" : "Section Size"; } }
        public static string Batch_SizeHeader { get { return IsChinese ? "笔记本分区大小列表" : "Notebook Section Sizes"; } }
        /// <summary>
        /// size arrives as an already formatted string, so units and rounding are chosen elsewhere.
        /// pages is an int and name goes first, as in Notebook_StatsLine.
        /// </summary>
        public static string Batch_SizeLine(string name, int pages, string size) { return IsChinese ? string.Format("{0}: {1} 页, {2}", name, pages, size) : string.Format("{0}: {1} pages, {2}", name, pages, size); }
        public static string Batch_SizeError(string msg) { return IsChinese ? "获取分区大小时出错：" + msg : "Error getting section sizes: " + msg; }

        public static string Batch_Confirm(string msg) { return IsChinese ? "确定继续？" : "Continue?"; }

        /// <summary>
        /// The target title is wrapped in corner brackets in Chinese and in escaped double quotes
        /// in English. For example, 3 and "Notes" give: Merge content from 3 page(s) into "Notes"?
        /// Source pages will be kept.
        /// </summary>
        public static string Page_MergeConfirm(int count, string target) { return IsChinese ? string.Format("将把 {0} 个页面的内容合并到「{1}」。源页面会保留，确定继续？", count, target) : string.Format("Merge content from {0} page(s) into \"{1}\"? Source pages will be kept.", count, target); }
        /// <summary>
        /// total is the number of pages whose content was merged; the text repeats that the source
        /// pages are kept.
        /// </summary>
        public static string Page_MergeDone(int total) { return IsChinese ? string.Format("已合并 {0} 个页面的内容，源页面仍在原处。", total) : string.Format("Merged content from {0} page(s). Source pages remain in place.", total); }
        public static string Move_Title { get { return IsChinese ? "选择目标分区" : "Choose Target Section"; } }
        /// <summary>
        /// Move texts: Move_NoTarget for a notebook with no other section, and Move_NotFound when
        /// the page or target section cannot be found.
        /// </summary>
        public static string Move_NoTarget { get { return IsChinese ? "当前笔记本中没有其他分区可移动。" : "No other sections in this notebook."; } }
        public static string Move_Done { get { return IsChinese ? "页面已移动到目标分区。" : "Page moved to the target section."; } }
        public static string Move_Error(string msg) { return IsChinese ? "移动页面时出错：" + msg : "Error moving page: " + msg; }
        public static string Move_NotFound { get { return IsChinese ? "未找到页面或目标分区。" : "Page or target section not found."; } }
        public static string Toc_Title { get { return IsChinese ? "目录" : "Table of Contents"; } }
        /// <summary>
        /// count is the number of page links the contents page will hold, at {0}.
        /// </summary>
        public static string Toc_Confirm(int count) { return IsChinese ? string.Format("将生成包含 {0} 个页面链接的目录页。确定继续？", count) : string.Format("Generate a TOC page with {0} page links. Continue?", count); }
        public static string Toc_Done { get { return IsChinese ? "目录页已生成。" : "TOC page created."; } }
        public static string Toc_Error(string msg) { return IsChinese ? "生成目录页时出错：" + msg : "Error generating TOC: " + msg; }
        /// <summary>
        /// count at {0} and pages at {1}. For example, 7 and 2 give "Section find/replace complete:
        /// 7 occurrence(s) across 2 page(s)."
        /// </summary>
        public static string Edit_FindSectionDone(int count, int pages) { return IsChinese ? string.Format("分区查找替换完成：共替换 {0} 处，涉及 {1} 个页面。", count, pages) : string.Format("Section find/replace complete: {0} occurrence(s) across {1} page(s).", count, pages); }
        /// <summary>
        /// The confirmation states that the change can be undone; the matching undo name is
        /// Undo_Action("sectionfindreplace").
        /// </summary>
        public static string Edit_FindSectionConfirm(int pages) { return IsChinese ? string.Format("将替换当前分区 {0} 个页面中匹配的文本，可撤销。是否继续？", pages) : string.Format("Replace matching text in {0} page(s) of the current section? This can be undone.", pages); }
        public static string Edit_FindSectionError(string msg) { return IsChinese ? "分区查找替换时出错：" + msg : "Error in section find/replace: " + msg; }
        public static string Edit_CleanNone { get { return IsChinese ? "页面中没有需要清理的内容。" : "Nothing to clean on this page."; } }
        /// <summary>
        /// Progress text with the notebook name appended; the Chinese prefix ends in a full-width
        /// colon and the English prefix in a colon and a space.
        /// </summary>
        public static string Notebook_StatsProgress(string nbName) { return IsChinese ? "正在统计：" + nbName : "Scanning: " + nbName; }
        public static string Undo_Empty { get { return IsChinese ? "没有可撤销的操作。" : "Nothing to undo."; } }
        public static string Undo_Failed(string msg) { return IsChinese ? "撤销失败：" + msg : "Undo failed: " + msg; }
        /// <summary>
        /// description is appended as given. Passing the result of Undo_Action yields, for example,
        /// "Undone: Merge pages" for the key "merge".
        /// </summary>
        public static string Undo_Done(string description) { return IsChinese ? "已撤销：" + description : "Undone: " + description; }
        /// <summary>
        /// Maps an undo key to a readable operation name. Keys are lowercase and matched exactly.
        /// An unknown key comes back unchanged, so it still shows in Undo_Done rather than
        /// vanishing. Several names equal a Ribbon label or tip, but they are separate strings and
        /// must be edited separately.
        /// </summary>
        public static string Undo_Action(string key)
        {
            switch (key)
            {
                case "merge": return IsChinese ? "合并页面" : "Merge pages";
                case "split": return IsChinese ? "拆分页面" : "Split page";
                case "sortpages": return IsChinese ? "页面排序" : "Sort pages";
                // pinpage covers both pin to top and pin to bottom, so one name serves both
                // directions.
                case "pinpage": return IsChinese ? "页面置顶/置尾" : "Pin page";
                case "numberpages": return IsChinese ? "页面编号" : "Number pages";
                case "renamepages": return IsChinese ? "批量重命名" : "Rename pages";
                case "sortsections": return IsChinese ? "分区排序" : "Sort sections";
                case "numbersections": return IsChinese ? "分区编号" : "Number sections";
                case "sectioncolor": return IsChinese ? "分区颜色" : "Section color";
                case "sortnotebooks": return IsChinese ? "笔记本排序" : "Sort notebooks";
                case "findreplace": return IsChinese ? "查找替换" : "Find/replace";
                // Kept apart from "findreplace" so undoing a section-wide replace is named
                // differently from a single-page one.
                case "sectionfindreplace": return IsChinese ? "分区查找替换" : "Section find/replace";
                case "clean": return IsChinese ? "清理空段落" : "Clean empty paragraphs";
                case "caseconvert": return IsChinese ? "大小写转换" : "Case conversion";
                case "todocomplete": return IsChinese ? "完成待办" : "Complete todos";
                case "todorestore": return IsChinese ? "恢复待办" : "Restore todos";
                case "todohide": return IsChinese ? "置灰已完成" : "Gray completed";
                case "todoshow": return IsChinese ? "恢复已完成样式" : "Restore completed style";
                case "toc": return IsChinese ? "生成目录" : "Generate TOC";
                case "movepage": return IsChinese ? "移动页面" : "Move page";
                // Same identity fallback as the Ribbon methods: an unlisted key is returned as it
                // came in.
                default: return key;
            }
        }
    }
}
