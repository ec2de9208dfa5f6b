/*
 * Upserts each code type system by ID, calling UpdateWithChildren when a row with that ID is found
 * and InsertWithChildren otherwise; CodeTypeService.Save calls it for each code type's systems.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using EvleLio.Entity.FS;
using EvleLio.Utils;

namespace EvleLio.DatabaseService.FS
{
	public class CodeTypeSystemService : Repository<CodeTypeSystem>
	{
		public async Task Save(List<CodeTypeSystem> codeTypeSystems)
		{
			await Get();
			foreach (var codeTypeSystem in codeTypeSystems)
			{
				var codeTypeSystemData = await Get(x => x.ID == codeTypeSystem.ID);

				if (codeTypeSystemData != null)
				{
					await UpdateWithChildren(codeTypeSystem);
				}
				else
				{
					await InsertWithChildren(codeTypeSystem);
				}
			}
		}
	}
}
