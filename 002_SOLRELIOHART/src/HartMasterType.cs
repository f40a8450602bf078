/*
 * Master identity as a bit: primary is 1, secondary 0.
 */
namespace SOLRELIO.HART
{
    public enum HartMasterType : int {
        PrimaryMaster = 0x01,
        SecondaryMaster = 0x00,
    }
}
