/*
 * Stores ticket discounts, either by discount ID through Save or by ticket through Update. Save
 * writes the incoming discount with its children, choosing update or insert by whether its ID is
 * stored. Update finds the row by TicketID, copies the incoming fields onto it and writes it with
 * children. When no row exists for that ticket, Update inserts the incoming discount stamped with
 * the ticket ID.
 */
using EvleLio.Entity.FS;
using EvleLio.Utils;
using System;
using System.Threading.Tasks;


namespace EvleLio.DatabaseService.FS
{
    /// <summary>
    /// TicketDiscountService
    /// </summary>
    public class TicketDiscountService : Repository<TicketDiscount>
    {

        #region Save
        /// <summary>
        /// Save
        /// </summary>
        /// <param name="discount"></param>
        /// <returns></returns>
        public async Task Save(TicketDiscount discount)
        {
            TicketDiscount ticketDiscountInDb = await Get(x => x.ID == discount.ID);
            if (ticketDiscountInDb != null)
            {
                // The incoming object itself is written; the stored row only decides the branch.
                await UpdateWithChildren(discount);
            }
            else
            {
                await InsertWithChildren(discount);
            }
        }
        #endregion

        #region Update
        /// <summary>
        /// Update
        /// </summary>
        /// <param name="ticketDiscount"></param>
        /// <param name="ticketID"></param>
        /// <returns></returns>
        public async Task Update(TicketDiscount ticketDiscount, Guid ticketID)
        {
            TicketDiscount ticketDiscountInDb = await Get(x => x.TicketID == ticketID);
            if (ticketDiscountInDb != null)
            {
                ticketDiscountInDb.TicketID = ticketID;
                // The ID is copied as well, because this row was found by TicketID rather than by
                // ID.
                ticketDiscountInDb.ID = ticketDiscount.ID;
                ticketDiscountInDb.CompanyID = ticketDiscount.CompanyID;
                ticketDiscountInDb.Name = ticketDiscount.Name;
                ticketDiscountInDb.Amount = ticketDiscount.Amount;
                ticketDiscountInDb.IsAmountEditable = ticketDiscount.IsAmountEditable;
                ticketDiscountInDb.IsNameEditable = ticketDiscount.IsNameEditable;
                ticketDiscountInDb.TypeID = ticketDiscount.TypeID;
                ticketDiscountInDb.IsActive = ticketDiscount.IsActive;
                ticketDiscountInDb.IsDeleted = ticketDiscount.IsDeleted;
                await UpdateWithChildren(ticketDiscountInDb);
            }
            else
            {
                ticketDiscount.TicketID = ticketID;
                // This insert is the plain one, without children, unlike the update branch above.
                await Insert(ticketDiscount);
            }
        }
        #endregion
    }


}
