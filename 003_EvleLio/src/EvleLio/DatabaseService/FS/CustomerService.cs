using System;
using System.Threading.Tasks;
using EvleLio.Entity.FS;
using EvleLio.Utils;

namespace EvleLio.DatabaseService.FS
{
	public class CustomerService : Repository<Customer>
	{
		/// <summary>
		/// For update or insert a customer record with ticketId or estimateID
		/// </summary>
		/// <param name="customer">Ticket's or Estimate's Customer data</param>
		/// <param name="ticketID">Ticket's id (optional)</param>
		/// <param name="estimateID">Estimate's id (optional)</param>
		/// <param name="IsEstimate">True, if estimateID is the foreign key for the record</param>
		public async Task Save(Customer customer, Guid? ticketID, Guid? estimateID = null, bool IsEstimate = false)
		{
			Customer existingCustomer = null;
			if (IsEstimate)
			{
				// A customer is matched by its ID together with the estimate or ticket, so the
				// same customer can have one row per ticket or estimate.
				existingCustomer = await Get(x => x.ID == customer.ID && x.EstimateID == estimateID);
			}
			else
			{
				existingCustomer = await Get(x => x.ID == customer.ID && x.TicketID == ticketID);
			}

			if (existingCustomer == null) // new
			{
				customer.TicketID = ticketID;
				customer.EstimateID = estimateID;
				await InsertWithChildren(customer);
			}
			else // existing
			{
				// Only the listed address and name fields are copied; other stored columns are
				// kept.
				existingCustomer.TicketID = ticketID;
				existingCustomer.EstimateID = estimateID;
				existingCustomer.DisplayName = customer.DisplayName;
				existingCustomer.StreetNo = customer.StreetNo;
				existingCustomer.Unit = customer.Unit;
				existingCustomer.City = customer.City;
				existingCustomer.State = customer.State;
				existingCustomer.ZipCode = customer.ZipCode;
				await Update(existingCustomer);
			}

			// do contact to if contact is not null
			if (customer.Contact != null)
			{
				// CustomerID is set before saving the contact because CustomerContactService looks
				// the contact up by it.
				customer.Contact.CustomerID = customer.ID;
				await DataManager.Instance.CustomerContactService.Update(customer.Contact);
			}
		}
	}
}
