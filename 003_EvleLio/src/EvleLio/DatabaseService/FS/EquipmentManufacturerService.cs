/*
 * Syncs a list of equipment manufacturers the same way as the category list: one Get loads all
 * rows, an empty table takes the whole list through InsertAll, and otherwise each item is matched
 * by ID within that snapshot.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using EvleLio.Entity.FS;
using EvleLio.Utils;

namespace EvleLio.DatabaseService.FS
{
	public class EquipmentManufacturerService : Repository<EquipmentManufacturers>
	{
		public async Task Save(List<EquipmentManufacturers> manufacturers)
		{
			// Get all records
			var _equipmentManufacturers = await Get();

			if (_equipmentManufacturers?.Count <= 0) // If no data
			{
				// Save all
				await InsertAll(manufacturers);
			}
			else
			{
				// Save or update
				for (int i = 0; i < manufacturers.Count; i++)
				{
					// The snapshot is not refreshed inside the loop, so an ID repeated in the list
					// takes the insert path again.
					var _manufacturer = _equipmentManufacturers?.FirstOrDefault(x => x.ID == manufacturers[i].ID);

					if (_manufacturer == null)
					{
						// Save
						await Insert(manufacturers[i]);
					}
					else
					{
						//Update
						_manufacturer.CompanyID = manufacturers[i].CompanyID;
						_manufacturer.ID = manufacturers[i].ID;
						_manufacturer.Name = manufacturers[i].Name;
						_manufacturer.Description = manufacturers[i].Description;
						_manufacturer.DeleteDate = manufacturers[i].DeleteDate;
						_manufacturer.IsDeleted = manufacturers[i].IsDeleted;
						await Update(_manufacturer);
					}

				}
			}
		}
	}
}
