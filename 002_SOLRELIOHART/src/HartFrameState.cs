/*
 * Steps of parsing a frame, in the order its fields arrive, ending at Ready.
 */
namespace SOLRELIO.HART
{
    public enum HartFrameState : int {
        None = 0,
        Preample = 1,
        Delimiter = 2,
        Address = 3,
        Command = 4,
        ByteCount = 5,
        Status = 6,
        Data = 7,
        CheckByte = 8,
        Ready = 9
    }
}
