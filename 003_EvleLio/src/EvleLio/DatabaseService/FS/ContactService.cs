using System;
using System.Threading.Tasks;
using EvleLio.Entity.FS;
using EvleLio.Utils;

namespace EvleLio.DatabaseService.FS
{
	public class ContactService : Repository<Contact>
	{
		/// <summary>
		/// For update or insert a contact record with ticketId or estimateID
		/// </summary>
		/// <param name="contact">Ticket's or Estimate's Contact data</param>
		/// <param name="ticketID">Ticket's id (optional)</param>
		/// <param name="estimateID">Estimate's id (optional)</param>
		/// <param name="IsEstimate">True, if estimateID is the foreign key for the record</param>
		public async Task Update(Contact contact, Guid? ticketID, Guid? estimateID = null, bool IsEstimate = false)
		{
			Contact existingContact = null;
			// The lookup key is estimateID when IsEstimate is true, otherwise ticketID. Only the
			// first contact found for that ticket or estimate is updated.
			if (IsEstimate)
			{
				existingContact = await Get(x => x.EstimateID == estimateID);
			}
			else
			{
				existingContact = await Get(x => x.TicketID == ticketID);
			}

			if (existingContact != null)
			{
				// Both foreign keys are overwritten with the arguments, so passing null for one
				// clears it on the stored row.
				existingContact.TicketID = ticketID;
				existingContact.EstimateID = estimateID;
				existingContact.FirstName = contact.FirstName;
				existingContact.LastName = contact.LastName;
				existingContact.PhoneNumber = contact.PhoneNumber;
				existingContact.Description = contact.Description;
				existingContact.IsPrimary = contact.IsPrimary;

				await base.Update(existingContact);
			}
			else
			{
				// New contacts get both foreign keys from the arguments, not from the incoming
				// object.
				contact.TicketID = ticketID;
				contact.EstimateID = estimateID;
				await Insert(contact);
			}
		}
	}
}
