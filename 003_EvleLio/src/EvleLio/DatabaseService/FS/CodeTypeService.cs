/*
 * Upserts each code type by ID through UpdateWithChildren or InsertWithChildren, then hands that
 * type's CodeTypeSystems to the shared CodeTypeSystemService.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using EvleLio.Entity.FS;
using EvleLio.Utils;

namespace EvleLio.DatabaseService.FS
{
	public class CodeTypeService : Repository<CodeType>
	{
		public async Task Save(List<CodeType> codeType)
		{
			foreach (var cType in codeType)
			{
				var codeTypeData = await Get(x => x.ID == cType.ID);
				if (codeTypeData != null)
				{
					await UpdateWithChildren(cType);
				}
				else
				{
					await InsertWithChildren(cType);
				}

				// A null list makes this comparison false, so the call is skipped, as it is for an
				// empty list.
				if (cType.CodeTypeSystems?.Count > 0)
				{
					await DataManager.Instance.CodeTypeSystemService.Save(cType.CodeTypeSystems);
				}
			}
		}
	}
}
