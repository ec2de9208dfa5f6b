/*
 * Offers only the inherited Repository operations for Company records and adds no members.
 */
using EvleLio.Entity.FS;
using EvleLio.Utils;

namespace EvleLio.DatabaseService.FS
{
	public class CompanyService : Repository<Company>
	{

	}
}
