/*
 * Identifies which of the two PAL libraries is in use, with None meaning neither.
 */
namespace Keysight.SA.Ccl.Common
{
    internal enum PalAssemblyType
    {
        None, ACCL, CCL,
    }
}
