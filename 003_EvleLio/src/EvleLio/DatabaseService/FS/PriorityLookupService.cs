/*
 * Saves priority lookups by loading all stored rows once and matching incoming rows against them
 * in memory by ID.
 */
using EvleLio.Entity.FS;
using EvleLio.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
namespace EvleLio.DatabaseService.FS
{
	public class PriorityLookupService : Repository<PriorityLookup>
	{
		public async Task Save(List<PriorityLookup> priorityLookups)
		{
			var priorityLookupsList = await Get();
			if (priorityLookupsList?.Count <= 0)
			{
				// An empty table is filled in a single InsertAll call.
				await InsertAll(priorityLookups);
			}
			else
			{
				for (int i = 0; i < priorityLookups.Count; i++)
				{
					// On a match, the stored row receives the six copied fields and is updated, so
					// columns not copied here keep their stored values. Unmatched rows are
					// inserted as given.
					var model = priorityLookupsList?.FirstOrDefault(x => x.ID == priorityLookups[i].ID);
					if (model == null)
						await Insert(priorityLookups[i]);
					else
					{
                        model.CompanyID = priorityLookups[i].CompanyID;
                        model.Name = priorityLookups[i].Name;
                        model.Description = priorityLookups[i].Description;
                        model.IsActive = priorityLookups[i].IsActive;
                        model.DeleteDate = priorityLookups[i].DeleteDate;
                        model.IsDeleted = priorityLookups[i].IsDeleted;
						await Update(model);
					}
				}
			}
		}
	}
}
