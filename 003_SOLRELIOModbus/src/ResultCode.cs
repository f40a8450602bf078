/*
 * DATA_READ_SUCCESS, value 0, is the one result code declared here.
 */
namespace SOLRELIO.Modbus
{
    public enum ResultCode
    {
        DATA_READ_SUCCESS = 0
    }
}
