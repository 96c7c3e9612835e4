/*
 * Lists object kinds. Unknow has value zero and is the default.
 */
namespace SytaTro
{
    public enum ZalvarenObjectType
    {
        Unknow,
        Rate,
        Inventory,
        BookingRetrieval
    }
}
