/*
 * Result codes: zero means no error and 1 means a read error.
 */
namespace SOLRELIO.HART
{
    public enum HartErrorCode : int {
        NoError = 0,
        READ_ERROR,
    }
}
