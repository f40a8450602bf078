/*
 * Who currently holds the HART link: none, idle, or one of six master, slave or burst directions.
 */
namespace SOLRELIO.HART
{
    public enum NetworkUsageStatus : int {
        None = 0,
        Idle,
        PrimaryMasterToSlave,
        SecondaryMasterToSlave,
        SlaveToPrimaryMaster,
        SlaveToSecondaryMaster,
        BurstToPrimaryMaster,
        BurstToSecondaryMaster
    }
}
