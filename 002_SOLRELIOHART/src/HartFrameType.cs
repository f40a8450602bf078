/*
 * Long or short frame; here Long is 0, unlike in HartAddressType.
 */
namespace SOLRELIO.HART
{
    public enum HartFrameType : int {
        Long = 0,
        Short = 1,
    }
}
