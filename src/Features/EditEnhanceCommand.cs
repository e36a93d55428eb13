/*
 * Implements the editing commands that act on the current OneNote page or section through the
 * provider from ProviderFactory. Find/replace, empty-paragraph cleanup and case conversion all
 * follow the same path: read the page XML, edit the HTML held in the CDATA of T elements, push the
 * unchanged XML string to UndoManager, then write the edited document back with UpdatePage. The
 * insert commands (Pinyin, rule, calendar, date/time) skip the undo step and instead append one
 * new outline through PageWriter. Every public command returns silently when there is no provider,
 * and it logs and reports any exception through Logger and Msg.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml.Linq;
using OneNoteGardeBex.Logging;
using OneNoteGardeBex.OneNote;
using Microsoft.Office.Interop.OneNote;
using OneNoteGardeBex.UI;
using Strings = OneNoteGardeBex.UI.Strings;

namespace OneNoteGardeBex.Features
{
    /// <summary>
    /// Editing enhancement features: find/replace, clean empty paragraphs,
    /// case conversion, insert Pinyin, calendar, date/time.
    /// </summary>
    public static class EditEnhanceCommand
    {
        /// <summary>
        /// OneNote page XML namespace; T, OE, OEChildren, Outline and Title are all looked up in
        /// it, so elements in any other namespace are ignored.
        /// </summary>
        private static readonly XNamespace OneNs = "http://schemas.microsoft.com/office/onenote/2013/onenote";
        /// <summary>
        /// Local names of non-text content; an element with one of these names keeps a paragraph
        /// from being counted as empty, whatever its namespace.
        /// </summary>
        private static readonly string[] ContentNames = { "Image", "Table", "InkParagraph", "InkWord", "InsertedFile", "MediaFile" };

        /// <summary>
        /// Runs find/replace on the current page: it asks for options in a dialog, rewrites the
        /// text of every T element through ReplaceVisibleText and saves only when at least one
        /// match was replaced.
        /// </summary>
        public static void FindReplace()
        {
            var provider = ProviderFactory.GetProvider();
            if (provider == null) return;

            try
            {
                var pageId = provider.GetCurrentPageId();
                if (string.IsNullOrWhiteSpace(pageId))
                {
                    Msg.Warn(Strings.Edit_OpenFindReplace);
                    return;
                }

                using (var dlg = new FindReplaceDialog())
                {
                    if (Msg.ShowDialog(dlg) != DialogResult.OK) return;

                    var find = dlg.FindText;
                    var replace = dlg.ReplaceText;
                    var replaceAll = dlg.ReplaceAll;
                    var matchCase = dlg.MatchCase;

                    if (string.IsNullOrEmpty(find))
                    {
                        Msg.Warn(Strings.Edit_FindInput);
                        return;
                    }

                    var xml = provider.GetPageXml(pageId, PageInfo.piAll);
                    var doc = XDocument.Parse(xml);
                    var count = 0;

                    // Only T elements whose first node is CDATA are searched. With Replace All
                    // off, the loop stops at the first T after a replacement has been made, so at
                    // most one occurrence is replaced on the page.
                    foreach (var t in doc.Descendants(OneNs + "T"))
                    {
                        var cdata = t.FirstNode as XCData;
                        if (cdata == null) continue;
                        if (!replaceAll && count > 0) break;
                        cdata.Value = ReplaceVisibleText(cdata.Value, find, replace, replaceAll, matchCase, out var replacements);
                        count += replacements;
                    }

                    if (count > 0)
                    {
                        // The XML read before editing is what goes on the undo stack, so an undo
                        // restores the page exactly as it was.
                        UndoManager.PushPage(pageId, xml, Strings.Undo_Action("findreplace"));
                        provider.UpdatePage(doc.ToString(SaveOptions.DisableFormatting));
                        Logger.Info($"FindReplace: {count} occurrences replaced");
                        Msg.Info(Strings.Edit_FindDone(count));
                    }
                    else
                    {
                        Msg.Info(Strings.Edit_FindNone);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error("FindReplace failed", ex);
                Msg.Error(Strings.Edit_FindError(ex.Message));
            }
        }

        /// <summary>
        /// Runs the same find/replace over every page of the current section after a confirmation.
        /// All changed pages share a single undo entry.
        /// </summary>
        public static void SectionFindReplace()
        {
            var provider = ProviderFactory.GetProvider();
            if (provider == null) return;

            try
            {
                var sectionId = provider.GetCurrentSectionId();
                if (string.IsNullOrWhiteSpace(sectionId))
                {
                    Msg.Warn(Strings.Edit_OpenFindReplace);
                    return;
                }

                using (var dlg = new FindReplaceDialog())
                {
                    if (Msg.ShowDialog(dlg) != DialogResult.OK) return;

                    var find = dlg.FindText;
                    var replace = dlg.ReplaceText;
                    var replaceAll = dlg.ReplaceAll;
                    var matchCase = dlg.MatchCase;

                    if (string.IsNullOrEmpty(find))
                    {
                        Msg.Warn(Strings.Edit_FindInput);
                        return;
                    }

                    var pages = provider.GetSectionPages(sectionId);
                    if (pages.Count == 0)
                    {
                        Msg.Info(Strings.Page_NoPages);
                        return;
                    }

                    // The confirmation shows the number of pages, counting pages that may turn out
                    // to have no match.
                    if (!Msg.Confirm(Strings.Edit_FindSectionConfirm(pages.Count))) return;

                    var batch = new UndoEntry { Description = Strings.Undo_Action("sectionfindreplace") };
                    var totalCount = 0;
                    var processedPages = 0;

                    foreach (var page in pages)
                    {
                        var pageId = OneNoteHelper.GetId(page);
                        if (string.IsNullOrWhiteSpace(pageId)) continue;

                        string xml;
                        // A page whose XML cannot be read is skipped, and the remaining pages are
                        // still processed.
                        try { xml = provider.GetPageXml(pageId, PageInfo.piAll); }
                        catch { continue; }

                        var doc = XDocument.Parse(xml);
                        var pageCount = 0;

                        foreach (var t in doc.Descendants(OneNs + "T"))
                        {
                            var cdata = t.FirstNode as XCData;
                            if (cdata == null) continue;
                            if (!replaceAll && pageCount > 0) break;
                            cdata.Value = ReplaceVisibleText(cdata.Value, find, replace, replaceAll, matchCase, out var replacements);
                            pageCount += replacements;
                        }

                        if (pageCount > 0)
                        {
                            batch.PageSnapshots.Add(new PageSnapshot { PageId = pageId, XmlBefore = xml });
                            // The batch goes to UndoManager only once, when the first changed page
                            // is added; later pages add their snapshots to that same batch object,
                            // and a section with no match pushes no undo entry.
                            if (batch.PageSnapshots.Count == 1) UndoManager.PushOperation(batch);
                            provider.UpdatePage(doc.ToString(SaveOptions.DisableFormatting));
                            totalCount += pageCount;
                            processedPages++;
                        }

                        // With Replace All off, processing ends at the first page that had a
                        // replacement, so the whole section gets at most one replacement.
                        if (!replaceAll && totalCount > 0) break;
                    }

                    if (totalCount > 0)
                    {
                        Logger.Info($"SectionFindReplace: {totalCount} occurrences across {processedPages} pages");
                        Msg.Info(Strings.Edit_FindSectionDone(totalCount, processedPages));
                    }
                    else
                    {
                        Msg.Info(Strings.Edit_FindNone);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error("SectionFindReplace failed", ex);
                Msg.Error(Strings.Edit_FindSectionError(ex.Message));
            }
        }

        /// <summary>
        /// Replaces find with replace only in the visible text of an HTML fragment, leaving tags
        /// and character entities as they are. It returns the new HTML and reports the number of
        /// replacements through count. Empty html or an empty find returns html unchanged with
        /// count 0.
        /// </summary>
        internal static string ReplaceVisibleText(string html, string find, string replace, bool replaceAll, bool matchCase, out int count)
        {
            count = 0;
            if (string.IsNullOrEmpty(html) || string.IsNullOrEmpty(find)) return html;

            // The search text is escaped, so it is matched literally and never read as a pattern.
            var flags = RegexOptions.CultureInvariant;
            if (!matchCase) flags |= RegexOptions.IgnoreCase;
            var regex = new Regex(Regex.Escape(find), flags);
            var result = new StringBuilder(html.Length);
            var replacements = 0;

            // Splits the HTML into whole tags, runs of text and single '<' characters. A lone '<'
            // does not end with '>', so it is handled as text. For example, "<b>ab</b>c" yields
            // "<b>", "ab", "</b>" and "c".
            foreach (Match visibleMatch in Regex.Matches(html, "<[^>]*>|[^<]+|<"))
            {
                var visible = visibleMatch.Value;
                if (visible.StartsWith("<") && visible.EndsWith(">"))
                {
                    result.Append(visible);
                    continue;
                }
                // In single-replace mode, once one match is done every remaining text run is
                // copied as it is.
                if (!replaceAll && replacements > 0)
                {
                    result.Append(visible);
                    continue;
                }
                // Splits each text run into entities such as "&amp;" or "&#38;", runs without '&',
                // and lone '&'. Entities are copied unchanged, so the characters they stand for
                // are never searched; finding "&" does not match "&amp;", and a match cannot span
                // an entity or a tag.
                foreach (Match entityMatch in Regex.Matches(visible, "&(?:#[0-9]+|#x[0-9a-fA-F]+|[a-zA-Z][a-zA-Z0-9]+);|[^&]+|&"))
                {
                    var value = entityMatch.Value;
                    if (value.Length > 1 && value[0] == '&' && value[value.Length - 1] == ';')
                    {
                        result.Append(value);
                        continue;
                    }
                    // Regex.Replace with a count of 0 returns its input unchanged. For example,
                    // with Replace All off and one replacement already made, the limit is Max(0, 1
                    // - 1) = 0, so no further replacements happen.
                    var limit = replaceAll ? int.MaxValue : Math.Max(0, 1 - replacements);
                    result.Append(regex.Replace(value, match =>
                    {
                        replacements++;
                        // The replacement is HTML-encoded because it is written back into HTML;
                        // for example "a<b" becomes "a&lt;b". A null replacement counts as empty,
                        // so matches are deleted.
                        return WebUtility.HtmlEncode(replace ?? string.Empty);
                    }, limit));
                }
            }
            count = replacements;
            return result.ToString();
        }

        /// <summary>
        /// Removes paragraphs that are empty from the current page, outside the title, and saves
        /// only if something changed.
        /// </summary>
        public static void CleanEmptyParagraphs()
        {
            var provider = ProviderFactory.GetProvider();
            if (provider == null) return;

            try
            {
                var pageId = provider.GetCurrentPageId();
                if (string.IsNullOrWhiteSpace(pageId))
                {
                    Msg.Warn(Strings.Edit_CleanFirst);
                    return;
                }

                var xml = provider.GetPageXml(pageId, PageInfo.piAll);
                var doc = XDocument.Parse(xml);
                var emptyCount = 0;
                var headingCount = 0;
                var toRemove = new List<XElement>();
                var headingsToStrip = new List<XElement>();

                // The paragraphs are collected into a list first, and removals happen after the
                // scan, so the tree is never changed while it is being walked.
                foreach (var oe in doc.Descendants(OneNs + "OE").ToList())
                {
                    if (oe.Ancestors(OneNs + "Title").Any()) continue;
                    var t = oe.Element(OneNs + "T");
                    // A paragraph counts as empty when it has no T element or its text, with HTML
                    // removed, is only whitespace, and neither it nor its child paragraphs hold an
                    // image, table, ink, file or text.
                    if (t == null || string.IsNullOrWhiteSpace(PageParser.StripHtml(t.Value)))
                    {
                        if (oe.Descendants().Any(e => ContentNames.Contains(e.Name.LocalName)
                            || e.Name == OneNs + "T" && !string.IsNullOrWhiteSpace(PageParser.StripHtml(e.Value)))) continue;
                        toRemove.Add(oe);
                        emptyCount++;
                        continue;
                    }
                    var qs = (string)oe.Attribute("quickStyleIndex");
                    if (qs != "1" && qs != "2" && PageParser.StripHtml(t.Value).Length == 0)
                    {
                        headingsToStrip.Add(oe);
                        headingCount++;
                    }
                }

                // Removing a paragraph can leave its OEChildren container empty; that container is
                // removed too, and if its Outline then has no OEChildren left, the outline is
                // removed as well. This keeps empty containers from staying on the page.
                foreach (var oe in toRemove)
                {
                    var parent = oe.Parent;
                    oe.Remove();
                    if (parent != null && parent.Name == OneNs + "OEChildren" && !parent.HasElements)
                    {
                        var outline = parent.Parent;
                        parent.Remove();
                        if (outline != null && outline.Name == OneNs + "Outline" && !outline.Elements(OneNs + "OEChildren").Any())
                            outline.Remove();
                    }
                }

                foreach (var oe in headingsToStrip)
                {
                    if (oe.Parent != null)
                    {
                        oe.SetAttributeValue("quickStyleIndex", "0");
                        headingCount--;
                    }
                }

                // When nothing was found, the page is neither written nor added to the undo stack.
                if (emptyCount == 0 && headingCount == 0)
                {
                    Msg.Info(Strings.Edit_CleanNone);
                    return;
                }

                UndoManager.PushPage(pageId, xml, Strings.Undo_Action("clean"));
                provider.UpdatePage(doc.ToString(SaveOptions.DisableFormatting));
                Logger.Info($"Cleaned {emptyCount} empty paragraphs, {Math.Max(0, headingCount)} headings");
                Msg.Info(Strings.Edit_CleanDone(emptyCount, Math.Max(0, headingCount)));
            }
            catch (Exception ex)
            {
                Logger.Error("CleanEmptyParagraphs failed", ex);
                Msg.Error(Strings.Edit_CleanError(ex.Message));
            }
        }

        /// <summary>
        /// Changes the letter case of every non-title and title paragraph on the current page,
        /// using the style the user picks from a choice dialog.
        /// </summary>
        public static void CaseConvert()
        {
            var provider = ProviderFactory.GetProvider();
            if (provider == null) return;

            try
            {
                var pageId = provider.GetCurrentPageId();
                if (string.IsNullOrWhiteSpace(pageId))
                {
                    Msg.Warn(Strings.Edit_OpenPage);
                    return;
                }

                var options = new[] { Strings.Edit_CaseUpper, Strings.Edit_CaseLower,
                    Strings.Edit_CaseSentence, Strings.Edit_CaseTitleCase, Strings.Edit_CaseToggle };
                // -1 means the dialog was closed without picking a button.
                var idx = ShowChoiceDialog(Strings.Edit_CaseTitle, Strings.Edit_CasePrompt, options);
                if (idx < 0) return;

                var xml = provider.GetPageXml(pageId, PageInfo.piAll);
                var doc = XDocument.Parse(xml);
                var convertedCount = 0;

                foreach (var oe in doc.Descendants(OneNs + "OE"))
                {
                    var t = oe.Element(OneNs + "T");
                    if (t == null) continue;
                    var cdata = t.FirstNode as XCData;
                    if (cdata == null) continue;

                    var html = cdata.Value;
                    // Case is converted on the text with HTML removed, then laid back over the
                    // visible characters of the HTML in order, so tags and entities stay as they
                    // are; a paragraph counts only when its HTML changed.
                    var text = PageParser.StripHtml(html);
                    if (string.IsNullOrWhiteSpace(text)) continue;

                    string result;
                    switch (idx)
                    {
                        // ToUpper and ToLower without arguments use the current culture's casing
                        // rules.
                        case 0: result = text.ToUpper(); break;
                        case 1: result = text.ToLower(); break;
                        // Sentence case works on the whole paragraph, not on each sentence: only
                        // its first character is capitalised. For example, "hELLO. wORLD" becomes
                        // "Hello. world".
                        case 2:
                            result = text.Length > 0 ? char.ToUpper(text[0]) + text.Substring(1).ToLower() : text;
                            break;
                        case 3:
                            // The text is lowered first because ToTitleCase leaves all-uppercase
                            // words as they are; with that step, "hELLO WORLD" becomes "Hello
                            // World".
                            result = System.Globalization.CultureInfo.CurrentCulture.TextInfo.ToTitleCase(text.ToLower());
                            break;
                        case 4:
                            result = SwapCase(text);
                            break;
                        default: continue;
                    }

                    var converted = LayOverVisibleText(html, result);
                    // Comparing the HTML means a paragraph that was already in the chosen case is
                    // not counted and does not trigger a save.
                    if (converted != html)
                    {
                        cdata.Value = converted;
                        convertedCount++;
                    }
                }

                if (convertedCount > 0)
                {
                    UndoManager.PushPage(pageId, xml, Strings.Undo_Action("caseconvert"));
                    provider.UpdatePage(doc.ToString(SaveOptions.DisableFormatting));
                    Logger.Info($"CaseConvert: {convertedCount} paragraphs converted");
                    Msg.Info(Strings.Edit_CaseDone(convertedCount));
                }
                else
                {
                    Msg.Info(Strings.Edit_CaseNone);
                }
            }
            catch (Exception ex)
            {
                Logger.Error("CaseConvert failed", ex);
                Msg.Error(Strings.Edit_CaseError(ex.Message));
            }
        }

        /// <summary>
        /// Writes text, as long as the visible text of html, over html's visible characters in
        /// order; tags and entities pass through unchanged, each entity standing for as many
        /// characters as it decodes to.
        /// </summary>
        private static string LayOverVisibleText(string html, string text)
        {
            var result = new StringBuilder(html.Length);
            var index = 0;
            // Example: for html "a<b>b</b>&amp;c" and text "AB&C", the result is
            // "A<b>B</b>&amp;C". The entity is copied unchanged and moves index past the one
            // character it decodes to.
            foreach (Match match in Regex.Matches(html, "<[^>]*>|&[^&;<]*;|[^<&]+|[<&]"))
            {
                var value = match.Value;
                if (value.Length > 1 && (value[0] == '<' || value[0] == '&'))
                {
                    result.Append(value);
                    if (value[0] == '&') index += WebUtility.HtmlDecode(value).Length;
                    continue;
                }
                // text must be at least as long as the visible text; otherwise Append throws
                // ArgumentOutOfRangeException.
                result.Append(text, index, value.Length);
                index += value.Length;
            }
            return result.ToString();
        }

        /// <summary>
        /// Swaps the case of each letter; characters that are neither upper nor lower case, such as
        /// digits and punctuation, are kept as they are.
        /// </summary>
        private static string SwapCase(string text)
        {
            var sb = new StringBuilder(text.Length);
            foreach (var c in text)
            {
                if (char.IsUpper(c)) sb.Append(char.ToLower(c));
                else if (char.IsLower(c)) sb.Append(char.ToUpper(c));
                else sb.Append(c);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Builds Pinyin annotation for the selected text on the current page and appends it as a
        /// new outline with a localised prefix.
        /// </summary>
        public static void InsertPinyin()
        {
            var provider = ProviderFactory.GetProvider();
            if (provider == null) return;

            try
            {
                var pageId = provider.GetCurrentPageId();
                if (string.IsNullOrWhiteSpace(pageId))
                {
                    Msg.Warn(Strings.Edit_OpenPage);
                    return;
                }

                // With piSelection the page XML marks selected runs. Only T elements marked
                // selected="all" (compared ignoring case) are used, so a partly selected run adds
                // nothing.
                var xml = provider.GetPageXml(pageId, PageInfo.piSelection);
                if (string.IsNullOrWhiteSpace(xml))
                {
                    Msg.Warn(Strings.Edit_PinyinFirst);
                    return;
                }

                var doc = XDocument.Parse(xml);
                var selectedParts = new List<string>();
                foreach (var t in doc.Descendants(OneNs + "T"))
                {
                    if (string.Equals((string)t.Attribute("selected"), "all", StringComparison.OrdinalIgnoreCase))
                    {
                        var text = PageParser.StripHtml(t.Value);
                        if (!string.IsNullOrWhiteSpace(text))
                            selectedParts.Add(text);
                    }
                }

                if (selectedParts.Count == 0)
                {
                    Msg.Warn(Strings.Edit_PinyinFirst);
                    return;
                }

                // The selected runs are joined with no separator before annotation.
                var selectedText = string.Join("", selectedParts);
                var annotated = PinyinHelper.Annotate(selectedText);
                // An empty result, or one identical to the input, means there was nothing to
                // annotate, and nothing is inserted.
                if (string.IsNullOrWhiteSpace(annotated) || annotated == selectedText)
                {
                    Msg.Info(Strings.Edit_PinyinNone);
                    return;
                }

                var writer = new PageWriter();
                writer.AppendOutline(pageId, $"{Strings.Edit_PinyinPrefix}{annotated}");
                Logger.Info("Pinyin inserted: " + annotated);
            }
            catch (Exception ex)
            {
                Logger.Error("InsertPinyin failed", ex);
                Msg.Error(Strings.Edit_PinyinError(ex.Message));
            }
        }

        public static void InsertHorizontalRule()
        {
            var provider = ProviderFactory.GetProvider();
            if (provider == null) return;

            try
            {
                var pageId = provider.GetCurrentPageId();
                if (string.IsNullOrWhiteSpace(pageId))
                {
                    Msg.Warn(Strings.Edit_OpenPage);
                    return;
                }

                var writer = new PageWriter();
                // The rule is a plain-text line of 40 box-drawing characters in its own outline.
                writer.AppendOutline(pageId, new string('─', 40));
                Logger.Info("Horizontal rule inserted");
            }
            catch (Exception ex)
            {
                Logger.Error("InsertHorizontalRule failed", ex);
                Msg.Error(Strings.Edit_HrError(ex.Message));
            }
        }

        /// <summary>
        /// Appends a plain-text calendar of the current month, with today in brackets. The header
        /// and weekday row are in Chinese or English depending on Strings.IsChinese.
        /// </summary>
        public static void InsertCalendar()
        {
            var provider = ProviderFactory.GetProvider();
            if (provider == null) return;

            try
            {
                var pageId = provider.GetCurrentPageId();
                if (string.IsNullOrWhiteSpace(pageId))
                {
                    Msg.Warn(Strings.Edit_OpenPage);
                    return;
                }

                var now = DateTime.Now;
                var firstDay = new DateTime(now.Year, now.Month, 1);
                var daysInMonth = DateTime.DaysInMonth(now.Year, now.Month);
                var startDow = (int)firstDay.DayOfWeek; // 0 = Sunday

                var sb = new StringBuilder();
                sb.AppendLine($"📅 {now.Year} {(Strings.IsChinese ? "年" : "")} {now.Month} {(Strings.IsChinese ? "月" : "")}");
                sb.AppendLine(Strings.IsChinese ? "日  一  二  三  四  五  六" : "Su  Mo  Tu  We  Th  Fr  Sa");

                // Leading spaces for first row
                sb.Append(new string(' ', startDow * 4));

                // Every day cell is four characters wide, " 5 " or "[ 5]" for today, matching the
                // four-character weekday columns and the startDow * 4 leading spaces.
                for (var day = 1; day <= daysInMonth; day++)
                {
                    if (day == now.Day)
                        sb.Append($"[{day,2}]");
                    else
                        sb.Append($" {day,2} ");

                    // A line ends after each Saturday cell. For example, when the 1st is a
                    // Wednesday (startDow 3), day 4 gives (3 + 4) % 7 == 0. No break follows the
                    // last day, so there is no trailing empty line.
                    if ((startDow + day) % 7 == 0 && day < daysInMonth)
                        sb.AppendLine();
                }

                var writer = new PageWriter();
                // TrimEnd drops the trailing space of the last day cell.
                writer.AppendOutline(pageId, sb.ToString().TrimEnd());
                Logger.Info("Calendar inserted");
            }
            catch (Exception ex)
            {
                Logger.Error("InsertCalendar failed", ex);
                Msg.Error(Strings.Edit_CalError(ex.Message));
            }
        }

        /// <summary>
        /// Appends the current local date and time as a new outline on the current page.
        /// </summary>
        public static void InsertDateTime()
        {
            var provider = ProviderFactory.GetProvider();
            if (provider == null) return;

            try
            {
                var pageId = provider.GetCurrentPageId();
                if (string.IsNullOrWhiteSpace(pageId))
                {
                    Msg.Warn(Strings.Edit_OpenPage);
                    return;
                }

                var now = DateTime.Now;
                // 24-hour, zero-padded format. In a .NET custom format ':' is the culture's time
                // separator, so the output can differ by culture.
                var text = now.ToString("yyyy-MM-dd HH:mm:ss");
                var writer = new PageWriter();
                writer.AppendOutline(pageId, text);
                Logger.Info("DateTime inserted");
            }
            catch (Exception ex)
            {
                Logger.Error("InsertDateTime failed", ex);
                Msg.Error(Strings.Edit_DateTimeError(ex.Message));
            }
        }

        // ── Helpers ──

        private static int ShowChoiceDialog(string title, string prompt, string[] options)
        {
            // The form grows by 32 pixels for each option, leaving room for one 28-pixel button
            // per row below the prompt.
            using (var form = new Form
            {
                Text = title,
                ClientSize = new System.Drawing.Size(320, 50 + options.Length * 32),
                FormBorderStyle = FormBorderStyle.FixedDialog,
                MaximizeBox = false, MinimizeBox = false,
                StartPosition = FormStartPosition.CenterParent
            })
            {
                var promptLabel = new Label { Text = prompt, Top = 12, Left = 12, AutoSize = true };
                var panel = new FlowLayoutPanel
                {
                    Top = 36, Left = 12, Width = 296,
                    FlowDirection = FlowDirection.TopDown, AutoSize = true
                };
                // Stays -1 unless a button is clicked, so closing the form some other way returns
                // -1.
                var result = -1;
                foreach (var opt in options)
                {
                    // Array.IndexOf returns the first equal entry, so two options with the same
                    // text would both return the first one's index.
                    var btn = new Button { Text = opt, Width = 280, Height = 28, Tag = Array.IndexOf(options, opt) };
                    // The handler writes to the captured local variable and closes the form, which
                    // ends the modal ShowDialog call so the chosen index is returned.
                    btn.Click += (s, e) => { result = (int)((Button)s).Tag; form.Close(); };
                    panel.Controls.Add(btn);
                }
                form.Controls.Add(promptLabel);
                form.Controls.Add(panel);
                Msg.ShowDialog(form);
                return result;
            }
        }
    }

    /// <summary>
    /// Modal dialog that collects the search text, the replacement and the two option flags for
    /// FindReplace and SectionFindReplace, which read its properties inside their using block after
    /// ShowDialog returns OK.
    /// </summary>
    internal class FindReplaceDialog : Form
    {
        private TextBox txtFind;
        private TextBox txtReplace;
        private CheckBox chkReplaceAll;
        private CheckBox chkMatchCase;
        private Button btnOk;
        private Button btnCancel;

        public FindReplaceDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// These read the controls directly, so they hold whatever the user left in the dialog and
        /// must be read before the form is disposed.
        /// </summary>
        public string FindText => txtFind.Text;
        public string ReplaceText => txtReplace.Text;
        public bool ReplaceAll => chkReplaceAll.Checked;
        public bool MatchCase => chkMatchCase.Checked;

        /// <summary>
        /// Lays out the controls by fixed position. The OK and Cancel buttons have DialogResult
        /// set, so clicking either one closes the modal form and returns that result to the caller.
        /// </summary>
        private void InitializeComponent()
        {
            this.Text = Strings.Edit_FindTitle;
            this.ClientSize = new System.Drawing.Size(360, 185);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.StartPosition = FormStartPosition.CenterParent;

            var findLabel = new Label { Text = Strings.Edit_FindLabel, Top = 12, Left = 12, AutoSize = true };
            txtFind = new TextBox { Top = 10, Left = 60, Width = 280 };

            var replLabel = new Label { Text = Strings.Edit_ReplaceLabel, Top = 42, Left = 12, AutoSize = true };
            txtReplace = new TextBox { Top = 40, Left = 60, Width = 280 };

            chkReplaceAll = new CheckBox { Text = Strings.Edit_ReplaceAll, Top = 72, Left = 60, AutoSize = true };
            chkMatchCase = new CheckBox { Text = Strings.Edit_MatchCase, Top = 97, Left = 60, AutoSize = true };

            btnCancel = new Button { Text = Strings.Cancel, DialogResult = DialogResult.Cancel, Top = 135, Left = 270, Width = 70 };
            btnOk = new Button { Text = Strings.OK, DialogResult = DialogResult.OK, Top = 135, Left = 190, Width = 70 };

            this.Controls.AddRange(new Control[] { findLabel, txtFind, replLabel, txtReplace, chkReplaceAll, chkMatchCase, btnOk, btnCancel });
        }
    }
}
