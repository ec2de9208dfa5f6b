/*
 * Syncs a list of departments into storage: an empty table gets the whole list at once, otherwise
 * each incoming item is matched by ID against one snapshot loaded at the start and is inserted or
 * updated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using EvleLio.Entity.FS;
using EvleLio.Utils;

namespace EvleLio.DatabaseService.FS
{
	public class DepartmentsService : Repository<Departments>
	{
		public async Task Save(List<Departments> departments)
		{
			var _departments = await Get();

			// If Get returns null, the lifted comparison is false, so the per-item branch runs and
			// every item is inserted one by one.
			if (_departments?.Count <= 0) // If no data
			{
				// Save all
				await InsertAll(departments);
			}
			else
			{
				// Save or update
				for (int i = 0; i < departments.Count; i++)
				{
					var _department = _departments?.FirstOrDefault(x => x.ID == departments[i].ID);
					if (_department == null)
					{
						// Save
						await Insert(departments[i]);
					}
					else
					{
						//Update
						_department.CompanyID = departments[i].CompanyID;
						_department.Name = departments[i].Name;
						_department.Description = departments[i].Description;
						_department.DeleteDate = departments[i].DeleteDate;
						_department.IsDeleted = departments[i].IsDeleted;
						await Update(_department);
					}
				}
			}
		}
	}
}
