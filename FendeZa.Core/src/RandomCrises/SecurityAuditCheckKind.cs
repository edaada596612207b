/*
 * Kinds of check a security audit covers; None = 0 is the unset default.
 */
using YamlDotNet.Serialization;
using YamlDotNet.Serialization.NamingConventions;

namespace FendeZa.Core.RandomCrises;

public enum SecurityAuditCheckKind
{
    None = 0,
    KeyPostBackup,
    HczEthicsTraining,
    ObservationRotation,
    ShiftCoverage
}
