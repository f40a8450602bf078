/*
 * Kinds of data source; the values are 0, 2 and 4, not consecutive.
 */
namespace SOLRELIO.HART
{
    public enum DataSourceType : int {
        Device = 0,
        Static = 2,
        Reserved = 4
    }
}
