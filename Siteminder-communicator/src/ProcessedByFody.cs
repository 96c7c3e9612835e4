/*
 * Records, as internal constants, the Fody and Costura version strings for this assembly.
 */
using System.Diagnostics.CodeAnalysis;

[SuppressMessage("ReSharper", "InconsistentNaming")]
class ProcessedByFody
{
    internal const string FodyVersion = "6.0.0.0";
    internal const string Costura = "4.1.0.0";
}
