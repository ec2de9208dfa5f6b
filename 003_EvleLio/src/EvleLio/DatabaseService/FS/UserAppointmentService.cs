/*
 * Saves and edits appointments linked to either a work ticket or an estimate. Save inserts or
 * updates each appointment and then saves its user separately through AppointmentUserService.
 * Update changes only the Note of a stored appointment when its ticket or estimate ID matches.
 * UpdateWOUserAppointmentStatus flags a ticket's appointment as rescheduled.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using EvleLio.Entity.FS;
using EvleLio.Utils;

namespace EvleLio.DatabaseService.FS
{
    public class UserAppointmentService : Repository<UserAppointment>
    {
        public async Task Save(IList<UserAppointment> userAppointments, Guid? ticketId, Guid? estimateId = null, bool IsEstimate = false)
        {
            foreach (var userAppointment in userAppointments)
            {
                // Every appointment gets both IDs before the lookup. A ticket save leaves
                // EstimateID null unless estimateId is passed, and a null ticketId likewise clears
                // WorkTicketID.
                userAppointment.EstimateID = estimateId;
                userAppointment.WorkTicketID = ticketId;
                UserAppointment checkUserAppointment = null;
                // The existence check matches the ID plus the estimate or ticket ID. A row with
                // the same ID under another parent is not found here, so the appointment goes to
                // InsertWithChildren.
                if(IsEstimate)
                {
                    checkUserAppointment = await Get(x => x.ID == userAppointment.ID && x.EstimateID == estimateId);
                }
                else
                {
                    checkUserAppointment = await Get(x => x.ID == userAppointment.ID && x.WorkTicketID == ticketId);
                }
               
                if (checkUserAppointment != null)
                {
                    checkUserAppointment.ID = userAppointment.ID;
                    checkUserAppointment.AppointmentDate = userAppointment.AppointmentDate;
                    checkUserAppointment.AppointmentType = userAppointment.AppointmentType;
                    checkUserAppointment.StartTime = userAppointment.StartTime;
                    checkUserAppointment.EndTime = userAppointment.EndTime;
                    checkUserAppointment.Status = userAppointment.Status;
                    checkUserAppointment.SubStatus = userAppointment.SubStatus;
                    checkUserAppointment.WorkTicketID = userAppointment.WorkTicketID;
                    // A null incoming User keeps the stored one. Otherwise a fresh AppointmentUser
                    // copy is attached, tied to this appointment's ID.
                    checkUserAppointment.User = userAppointment.User == null ? checkUserAppointment.User : new AppointmentUser()
                    {
                        ID = userAppointment.User.ID,
                        FirstName = userAppointment.User.FirstName,
                        LastName = userAppointment.User.LastName,
                        MiddleName = userAppointment.User.MiddleName,
                        Phone = userAppointment.User.Phone,
                        UserAppointmentID = userAppointment.ID
                    };
                    await UpdateWithChildren(checkUserAppointment);
                }
                else
                {
                    await InsertWithChildren(userAppointment);
                }
                // This runs on both the insert and update paths. It links the incoming User to the
                // appointment ID and saves it separately, not the copy built above.
                if (userAppointment.User != null)
                {
                    userAppointment.User.UserAppointmentID = userAppointment.ID;
                    await DataManager.Instance.AppointmentUserService.Save(userAppointment.User);
                }
            }
        }

        public async Task Update(UserAppointment userAppointment, Guid ticketId, bool isEstimate)
        {
            var userAppointmentFromDb = await GetWithChildren(userAppointment.ID);
            // When isEstimate is set, the stored EstimateID must match ticketId. If that match
            // fails, control still falls through to the WorkTicketID comparison. In either case
            // only Note is copied.
            if (userAppointmentFromDb != null && isEstimate && userAppointmentFromDb != null && userAppointmentFromDb.EstimateID == ticketId)
            {
                userAppointmentFromDb.Note = userAppointment.Note;
                await Update(userAppointmentFromDb);
            }
            else if (userAppointmentFromDb != null && userAppointmentFromDb.WorkTicketID == ticketId)
            {
                userAppointmentFromDb.Note = userAppointment.Note;
                await Update(userAppointmentFromDb);
            }
        }

        public async Task UpdateWOUserAppointmentStatus(UserAppointment userAppointment, Guid ticketId)
        {
            var userAppointmentFromDb = await GetWithChildren(userAppointment.ID);
            // Only appointments that belong to the given ticket are changed. An unknown ID or
            // another ticket leaves the store unchanged.
            if (userAppointmentFromDb != null && userAppointmentFromDb.WorkTicketID == ticketId)
            {
                userAppointmentFromDb.Status = "actionRequired";
                userAppointmentFromDb.SubStatus = "rescheduled";
                await Update(userAppointmentFromDb);
            }
        }
    }
}
