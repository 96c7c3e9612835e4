/*
 * Wraps either parsed notification model in one struct tagged with its kind. Callers switch on
 * ObjectType and then read the matching typed property, which returns null for the other kind. Any
 * other argument, null included, is stored as null with ObjectType Unknow.
 */
using SytaTro.Model;


namespace SytaTro
{ 
    public struct ZalvarenObject
    {
        private object obj;
        public ZalvarenObjectType ObjectType;

        public ZalvarenObject( object param)
        {
            if (param is VHotelRateAmountNotifRQ)
            {
                this.obj = param;
                this.ObjectType = ZalvarenObjectType.Rate;
                return;
            }

            if (param is VHotelInvCountNotifRQ)
            {
                this.obj = param;
                this.ObjectType = ZalvarenObjectType.Inventory;
                return;
            }

            this.obj = null;
            this.ObjectType = ZalvarenObjectType.Unknow;

        }

        public VHotelRateAmountNotifRQ hotelRateAmountNotifRQ
        {
            get { return this.obj as VHotelRateAmountNotifRQ; }
        }
        public VHotelInvCountNotifRQ hotelInvCountNotifRQ
        {
            get { return this.obj as VHotelInvCountNotifRQ; }
        }
    }
}
