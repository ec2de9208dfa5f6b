using EvleLio.Entity.FS;
using EvleLio.Models;
using EvleLio.Utils;
using SQLiteNetExtensionsAsync.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace EvleLio.DatabaseService.FS
{
    /// <summary>
    /// class for Saving Equipment
    /// </summary>
    public class EquipmentService : Repository<Equipment>
    {

        /// <summary>
        /// Saves the specified equipments in Local database
        /// </summary>
        /// <param name="equipments">Equipments</param>
        /// <returns></returns>
        public async Task Save(IList<Equipment> equipments)
        {
            await Get();
            foreach (var equipment in equipments)
            {
                // New equipment is inserted before its children so they can reference its ID;
                // existing equipment goes through UpdateIfExist, which also refreshes children.
                if (await Get(x => x.ID == equipment.ID) == null)
                {
                    await Insert(equipment);
                    await AddChildRecords(equipment);
                }
                else { await UpdateIfExist(equipment); }

            }
        }

        /// <summary>
        /// Update Equipment If exists in Local DB
        /// </summary>
        /// <param name="equipment">Equipment Details to Update</param>
        /// <returns></returns>
        public async Task UpdateIfExist(Equipment equipment)
        {
            var local = await Get(x => x.ID == equipment.ID);
            if (local != null)
            {
                //Basic Information          
                local.IsActive = equipment.IsActive;
                // ID is the lookup key, so it already equals the incoming value.
                local.ID = equipment.ID;
                local.JobSiteID = equipment.JobSiteID;
                local.PriceBookID = equipment.PriceBookID;
                local.ManufacturerID = equipment.ManufacturerID;
                local.ModelNumber = equipment.ModelNumber;
                local.SerialNumber = equipment.SerialNumber;
                local.CategoryID = equipment.CategoryID;
                local.InstallDate = equipment.InstallDate;
                local.InstalledByID = equipment.InstalledByID;
                local.Location = equipment.Location;
                local.Size = equipment.Size;
                local.UnitOfMeasureID = equipment.UnitOfMeasureID;
                local.ApproximateYear = equipment.ApproximateYear;
                local.Note = equipment.Note;
                local.DeleteDate = equipment.DeleteDate;
                local.IsDeleted = equipment.IsDeleted;
                local.IsPreviouslyLinked = equipment.IsPreviouslyLinked;

                await Update(local);
            }
            // Children are refreshed even when no local row was found, so warranties and
            // agreements can be written for equipment not stored here.
            await AddChildRecords(equipment);
        }

        private async Task AddChildRecords(Equipment equipment)
        {
            // Warranties for this equipment are removed first, so the save below leaves exactly
            // the incoming set. Agreements are not removed; they are upserted by ID.
            await DeleteRecordsBeforeUpdating(equipment.ID);
            // A null or empty warranty list leaves the equipment with no warranties after the
            // delete above.
            if (equipment.EquipmentWarranties?.Count > 0)
            {
                await DataManager.Instance.EquipmentWarrantiesService.Save(equipment.EquipmentWarranties, equipment.ID);
            }
            if (equipment.ServiceAgreementEquipments?.Count > 0)
            {
                await DataManager.Instance.EquipmentAgreementService.Save(equipment.ServiceAgreementEquipments, equipment.ID);
            }
        }

        /// <summary>
        /// Deleting Previously available stuffs inside equipment
        /// </summary>
        /// <param name="equipmentId">Equipment Id to Delete inside EquipmentID</param>
        /// <returns></returns>
        public async Task DeleteRecordsBeforeUpdating(Guid equipmentId)
        {
            //Equipment Warranty
            var existingRecords = await DataManager.Instance.EquipmentWarrantiesService.Get();
            // Filtering happens in memory after loading every warranty row.
            existingRecords = existingRecords?.Where(x => x.EquipmentID == equipmentId).ToList();
            if (existingRecords?.Count > 0)
            {
                await DataManager.Instance.EquipmentWarrantiesService.DeleteAllWithChildren(existingRecords);
            }
        }

        /// <summary>
        /// Method with rrturns equipment list associated with particular jobsite for listing purpose
        /// </summary>
        /// <param name="jobSiteID">Job Site ID</param>
        /// <returns>List of equipments</returns>
        public async Task<List<EquipmentModel>> GetEquipmentModel(Guid jobSiteID)
        {
            // The job site ID is formatted into the query text, not bound as a parameter.
            var equipmentsmListDB = await db.QueryAsync<EquipmentModel>(string.Format(Queries.GetEquipmentsModel, jobSiteID));

            await GetAllEquipmentWarranties(equipmentsmListDB);

            return equipmentsmListDB;
        }


        /// <summary>
        /// Method to Get Warranties and agreements for equipment and attach to respective equipment which we see for  details in App
        /// </summary>
        /// <param name="equipmentsmListDB">Equipment Details data</param>
        /// <returns></returns>
        public async Task GetAllEquipmentWarranties(List<EquipmentModel> equipmentsmListDB)
        {
            if (equipmentsmListDB != null)
            {
                // For IDs a and b the joined text is "'a','b'"; an empty list gives "''", which
                // matches no rows.
                var ids = equipmentsmListDB?.Select(x => x.ID);
                string inCoditionForEquipmentIds = "'" + string.Join("','", ids) + "'";
                var warrantiesList = await GetWarrantyForEquipment(inCoditionForEquipmentIds);
                // Each equipment gets only the warranties with its own ID. If the query returns
                // null, every EquipmentWarranties becomes null rather than an empty list.
                equipmentsmListDB.ForEach(x => x.EquipmentWarranties = warrantiesList?.Where(y => y.EquipmentID == x.ID)?.ToList());
                var agreementsList = await GetServiceAgreementsForEquipment(inCoditionForEquipmentIds);
                equipmentsmListDB.ForEach(x => x.ServiceAgreementEquipments = agreementsList.Where(y => y.EquipmentID == x.ID).ToList());
            }
        }

        /// <summary>
        /// Async method to get Equipment Warranties
        /// </summary>
        /// <returns>Warranty list for equipment</returns>
        public async Task<List<EquipmentWarranty>> GetWarrantyForEquipment(string equipmentIds)
        {
            // The quoted ID list is spliced into the query text by plain string replacement of the
            // @InCondition token.
            var sQuery = Queries.GetWarrantiesForEquipments.Replace("@InCondition", equipmentIds);
            Console.WriteLine("all query " + sQuery);
            return await db.QueryAsync<EquipmentWarranty>(sQuery);
        }

        /// <summary>
        /// Async method to get Equipment Service Agreements
        /// </summary>
        /// <returns>Service agreement list for equipment</returns>
        public async Task<List<ServiceAgreementEquipment>> GetServiceAgreementsForEquipment(string equipmentIds)
        {
            var sQuery = Queries.GetServiceAgreementsForEquipments.Replace("@InCondition", equipmentIds);
            Console.WriteLine("all query " + sQuery);
            return await db.QueryAsync<ServiceAgreementEquipment>(sQuery);
        }

        /// <summary>
        /// Same shape as GetEquipmentModel but for one equipment, so the list normally holds zero
        /// or one item with children attached.
        /// </summary>
        public async Task<List<EquipmentModel>> GetEquipmentModelWithEquipmentID(Guid equipmentID)
        {
            var equipmentsmListDB = await db.QueryAsync<EquipmentModel>(string.Format(Queries.GetEquipmentsModelWithEquipmentID, equipmentID));

            await GetAllEquipmentWarranties(equipmentsmListDB);

            return equipmentsmListDB;
        }
    }
}
