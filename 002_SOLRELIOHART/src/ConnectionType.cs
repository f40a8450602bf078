/*
 * Numbers the link kinds: Modbus RTU, ASCII and service are 0 to 2, and the two HART links are 3
 * and 4.
 */
namespace SOLRELIO.HART
{
    public enum ConnectionType : int {
        MODBUS_RTU = 0,
        MODBUS_ASCII = 1,
        MODBUS_SERVICE = 2,
        HART_RS485 = 3,
        HART_BEL202 = 4,
    }
}
