using SQLite;
using SQLiteNetExtensions.Attributes;

namespace talrerio.im.Db_Entity
{

}
