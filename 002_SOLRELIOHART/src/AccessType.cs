/*
 * Enumerates read-only, write-only or read-write access as ints 0 to 2.
 */
namespace SOLRELIO.HART
{
    public enum AccessType : int {
        Read = 0,
        Write = 1,
        ReadWrite = 2
    }
}
