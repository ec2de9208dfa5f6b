/*
 * Saves jobsite equipment, records offline transactions against a work ticket, and fetches one
 * equipment's linked-item history. Through the alias, Equipment here always means the EvleLio
 * entity type.
 */
using FSMobileApp.Models.Ticket;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using EvleLio.Entity.FS;
using Equipment = EvleLio.Entity.FS.Equipment;
namespace FSMobileApp.Services.Equipments
{
    public interface IEquipmentService
    {
        Task<Equipment> SaveJobsiteEquipmentAsync(Equipment equipmentData);
        Task SaveOfflineTransactions(Guid workTicketID, string operation, Guid? equipmentId);

        Task<List<EquipmentLinkedItem>> GetEquipmentsLinkedHistory(Guid? equipmentId);
    }
}
