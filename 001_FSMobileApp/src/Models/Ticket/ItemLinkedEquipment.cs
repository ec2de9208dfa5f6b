/*
 * Links one work ticket price book item to a job site equipment record by their IDs.
 */
using System;

namespace FSMobileApp.Models.Ticket
{
    public class ItemLinkedEquipment 
    {
        public Guid? ID { get; set; }

        public Guid WorkticketPriceBookItemID { get; set; }

        public Guid? JobSiteEquipmentID { get; set; }

     
    }
}
