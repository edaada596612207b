/*
 * Inline text styles for markdown segments: plain, bold or code.
 */
namespace FendeZa.UI.Markdown;

public enum MarkdownSegmentStyle { Normal, Bold, Code }
