// Stand-in for DbLinq's DbLinq.Vendor.IVendor: names the database dialect a DataContext speaks.
namespace DbLinq.Vendor
{
    public interface IVendor
    {
        string VendorName { get; }
    }
}
