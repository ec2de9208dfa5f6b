using System;
using System.Threading.Tasks;
using EvleLio.Entity.FS;
using EvleLio.Utils;

namespace EvleLio.DatabaseService.FS
{
	public class CustomerContactService : Repository<CustomerContact>
	{
		/// <summary>
		/// For update or insert a contact for a customer
		/// </summary>
		/// <param name="contact">Ticket's or Estimate's Customer data</param>
		public async Task Update(CustomerContact contact)
		{
			// Matches on CustomerID alone, so each customer has at most one contact that is
			// updated here.
			CustomerContact existingContact = await Get(x => x.CustomerID == contact.CustomerID);

			if (existingContact != null)
			{
				// The stored row takes the incoming ID; fields not listed keep their stored
				// values.
				existingContact.ID = contact.ID;
				existingContact.FirstName = contact.FirstName;
				existingContact.LastName = contact.LastName;
				existingContact.PhoneNumber = contact.PhoneNumber;
				existingContact.Description = contact.Description;
				existingContact.IsPrimary = contact.IsPrimary;

				await base.Update(existingContact);
			}
			else
			{
				await Insert(contact);
			}
		}
	}
}
