/*
 * Power generation kinds; Fixed is the only member and also the zero default.
 */
namespace FendeZa.Core.Build;

public enum PowerGenerationKind
{
    Fixed = 0,
}
