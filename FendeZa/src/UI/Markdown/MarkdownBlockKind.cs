/*
 * Kinds of block-level elements that parsed markdown text can produce.
 */
namespace FendeZa.UI.Markdown;

public enum MarkdownBlockKind
{
    DocumentTitle,
    Heading2,
    Heading3,
    Paragraph,
    Bullet,
    Spacer
}
