/*
 * Upserts a single appointment user, matching a stored row on the pair of ID and UserAppointmentID
 * rather than on ID alone.
 */
using System;
using System.Threading.Tasks;
using EvleLio.Entity.FS;
using EvleLio.Utils;

namespace EvleLio.DatabaseService.FS
{
	public class AppointmentUserService:Repository<AppointmentUser>
	{
		public async Task Save(AppointmentUser appointmentUser)
		{
			var existingUser = await Get(x => x.ID == appointmentUser.ID && x.UserAppointmentID == appointmentUser.UserAppointmentID);

			if (existingUser != null)
			{
				// Both key fields already equal the match condition, so only the name and phone
				// copies change the stored row before it is written back.
				existingUser.ID = appointmentUser.ID;
				existingUser.FirstName = appointmentUser.FirstName;
				existingUser.LastName = appointmentUser.LastName;
				existingUser.MiddleName = appointmentUser.MiddleName;
				existingUser.Phone = appointmentUser.Phone;
				existingUser.UserAppointmentID = appointmentUser.UserAppointmentID;
				await Update(existingUser);
			}
			else
			{
				await Insert(appointmentUser);
			}
		}
	}
}
