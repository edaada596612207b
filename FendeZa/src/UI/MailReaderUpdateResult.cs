using FendeZa.Core.MarshallCarter;

namespace FendeZa.UI;

/// <param name="ModMailChoiceId">Pending choice from a mod-authored mail.</param>
public readonly record struct MailReaderUpdateResult(bool Handled, bool Deleted, string? MailId,
    MailReaderAction Action = MailReaderAction.None, McdCatalogGoods? McdGoods = null,
    string? ModMailChoiceId = null);
