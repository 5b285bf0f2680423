/*
 * Defines three scope values; an unset DataConfine defaults to Global, value zero.
 */
namespace TelreNo
{
    public enum DataConfine
    {
        Global = 0,
        BalanceSystem = 1,
        ProcessOnly = 2
    }
}
