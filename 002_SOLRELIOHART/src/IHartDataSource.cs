/*
 * A disposable data source that also exposes a settable integer device address.
 */
using SOLRELIO.Network;

namespace SOLRELIO.HART
{
    public interface IHartDataSource : IDataSource, System.IDisposable
    {
        int Address { get; set; }
    }
}
