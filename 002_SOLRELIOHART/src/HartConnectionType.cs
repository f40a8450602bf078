/*
 * Physical HART link kinds, each with a simulated variant; 0 means none.
 */
namespace SOLRELIO.HART
{
    public enum HartConnectionType : int {
        NONE = 0,
        RS_485 = 1,
        BEL_202 = 2,
        RS_485_SIM = 3,
        BEL_202_SIM = 4
    }
}
