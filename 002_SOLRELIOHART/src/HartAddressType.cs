/*
 * Chooses short or long HART addressing, stored as int 0 or 1.
 */
namespace SOLRELIO.HART
{
    public enum HartAddressType : int {
        Short = 0,
        Long = 1
    }
}
