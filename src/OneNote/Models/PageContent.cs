/*
 * Holds one page's extracted content as outlines of text blocks plus the page's tag definitions;
 * both methods flatten every outline's blocks in list order.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace OneNoteGardeBex.OneNote.Models
{
    public class PageContent
    {
        public string PageId { get; set; }
        public string Title { get; set; }
        public List<OutlineContent> Outlines { get; set; } = new List<OutlineContent>();
        public DateTime DateCreated { get; set; }
        public DateTime DateModified { get; set; }
        public List<TagDef> TagDefs { get; set; } = new List<TagDef>();

        /// <summary>
        /// Skips null, empty or whitespace-only block text and separates the rest with a blank
        /// line, so blocks A, empty, B give A, a blank line, then B.
        /// </summary>
        public string GetPlainText()
        {
            return string.Join(Environment.NewLine + Environment.NewLine,
                Outlines.SelectMany(o => o.TextBlocks).Select(b => b.Text).Where(t => !string.IsNullOrWhiteSpace(t)));
        }

        public List<TextBlock> GetTaggedBlocks()
        {
            // Any block with a non-null Tag counts, completed or not; the result is a new list.
            return Outlines.SelectMany(o => o.TextBlocks).Where(b => b.Tag != null).ToList();
        }
    }

    public class OutlineContent
    {
        public string OutlineId { get; set; }
        public List<TextBlock> TextBlocks { get; set; } = new List<TextBlock>();
    }

    public class TextBlock
    {
        public string ElementId { get; set; }
        public string Text { get; set; }
        public string RawHtml { get; set; }
        public int IndentLevel { get; set; }
        /// <summary>
        /// Null when the block carries no tag, which is what GetTaggedBlocks tests.
        /// </summary>
        public TagInfo Tag { get; set; }
    }

    public class TagDef
    {
        public int Index { get; set; }
        public string Name { get; set; }
        public int Type { get; set; }
        public int Symbol { get; set; }
    }

    public class TagInfo
    {
        public int Index { get; set; }
        public bool Completed { get; set; }
        public string TagName { get; set; }
    }
}
