/*
 * Syncs a list of equipment categories against one snapshot loaded at the start: an empty table
 * receives the whole list through InsertAll, otherwise each item is matched by ID and either
 * inserted or merged into the stored row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using EvleLio.Entity.FS;
using EvleLio.Utils;

namespace EvleLio.DatabaseService.FS
{
	public class EquipmentCategoryService : Repository<EquipmentCategory>
	{
		public async Task Save(List<EquipmentCategory> categories)
		{
			var _equipmentCategory = await Get();

			// A null snapshot fails this comparison, so every item is then inserted one by one.
			if (_equipmentCategory?.Count <= 0) // If no data
			{
				// Save all
				await InsertAll(categories);
			}
			else
			{
				// Save or update
				for (int i = 0; i < categories.Count; i++)
				{
					var _category = _equipmentCategory?.FirstOrDefault(x => x.ID == categories[i].ID);

					if (_category == null)
					{
						// Save
						await Insert(categories[i]);
					}
					else
					{
						//Update
						_category.CompanyID = categories[i].CompanyID;
						_category.ID = categories[i].ID;
						_category.Name = categories[i].Name;
						_category.Description = categories[i].Description;
						_category.DeleteDate = categories[i].DeleteDate;
						_category.IsDeleted = categories[i].IsDeleted;
						await Update(_category);
					}

				}
			}
		}
	}
}
