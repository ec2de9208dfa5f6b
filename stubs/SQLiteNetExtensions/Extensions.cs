// Stand-in for the SQLiteNetExtensions NuGet package, written from the calls in 003_EvleLio
// (Utils/Repository.cs and the entity classes): the *WithChildren reads and writes and the
// recursive deletes, on sqlite-net's SQLiteConnection and SQLiteAsyncConnection.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using SQLite;
using SQLiteNetExtensions.Attributes;
using SQLiteNetExtensions.Extensions;

namespace SQLiteNetExtensions.Extensions
{
    /// <summary>
    /// One relationship property of an entity, resolved to where its key lives.
    /// KeyOnOwner: the owner holds the related row's primary key in <see cref="Key"/> (ManyToOne,
    /// or a OneToOne such as Item.BaseUOM). Otherwise <see cref="Key"/> is a property of the
    /// related (child) type holding the owner's primary key (OneToMany, and OneToOne children such
    /// as WorkTicket.Payment through Payment.TicketID).
    /// </summary>
    internal sealed class Relationship
    {
        public PropertyInfo Property;
        public Type RelatedType;
        public bool IsList;
        public bool KeyOnOwner;
        public PropertyInfo Key;
        public CascadeOperation Cascade;
        public bool Has(CascadeOperation op) => (Cascade & op) == op;
    }

    public static class WriteOperations
    {
        private static readonly ConcurrentDictionary<Type, Relationship[]> Cache = new ConcurrentDictionary<Type, Relationship[]>();

        // ---------------------------------------------------------------- relationship resolution

        internal static Relationship[] RelationshipsOf(Type type) => Cache.GetOrAdd(type, Resolve);

        /// <summary>
        /// Only OneToMany, ManyToOne and OneToOne are resolved here; the package's ManyToMany and
        /// TextBlob relationships have no attribute or handling in this stub.
        /// </summary>
        private static Relationship[] Resolve(Type owner)
        {
            var result = new List<Relationship>();
            foreach (var prop in owner.GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                var attr = prop.GetCustomAttribute<RelationshipAttribute>(true);
                if (attr == null || !prop.CanRead || !prop.CanWrite) continue;
                var rel = new Relationship { Property = prop, Cascade = attr.CascadeOperations };
                var elem = ElementType(prop.PropertyType);
                rel.IsList = elem != null;
                rel.RelatedType = elem ?? prop.PropertyType;
                var names = new[] { attr.ForeignKey, attr.InverseForeignKey, attr.InverseProperty }
                    .Where(n => !string.IsNullOrEmpty(n)).ToArray();

                PropertyInfo ownerKey = Named(owner, names) ?? ForeignKeyTo(owner, rel.RelatedType, prop.Name);
                PropertyInfo childKey = rel.RelatedType == owner && !(attr is OneToManyAttribute)
                    ? null
                    : Named(rel.RelatedType, names) ?? ForeignKeyTo(rel.RelatedType, owner, owner.Name);

                if (attr is OneToManyAttribute || rel.IsList)
                {
                    rel.Key = childKey;
                }
                else if (attr is ManyToOneAttribute)
                {
                    rel.Key = ownerKey; rel.KeyOnOwner = true;
                }
                else if (Named(owner, names) != null)
                {
                    // OneToOne naming a property of its own class (Item.BaseUOM -> BaseUOMID).
                    rel.Key = Named(owner, names); rel.KeyOnOwner = true;
                }
                else if (childKey != null)
                {
                    // The child points back at the owner (WorkTicket.JobSite via JobSite.TicketID,
                    // Estimate.JobSite via JobSite.EstimateID).
                    rel.Key = childKey;
                }
                else
                {
                    rel.Key = ownerKey; rel.KeyOnOwner = true;
                }
                // A relationship whose key is not found is dropped from the list, so reads leave
                // its property as it was and writes skip it, unlike the package, which throws an
                // IncorrectRelationshipException for a relationship whose foreign key it cannot
                // find.
                if (rel.Key != null) result.Add(rel);
                // A relationship whose key cannot be found (e.g. WorkTicket.Attachments) is left alone.
            }
            return result.ToArray();
        }

        private static Type ElementType(Type t)
        {
            if (t == typeof(string)) return null;
            if (t.IsArray) return t.GetElementType();
            if (t.IsGenericType && typeof(IEnumerable).IsAssignableFrom(t)) return t.GetGenericArguments()[0];
            return null;
        }

        private static PropertyInfo Named(Type type, string[] names)
        {
            foreach (var n in names)
            {
                var p = type.GetProperty(n, BindingFlags.Public | BindingFlags.Instance);
                if (p != null && p.CanRead && p.CanWrite && p.GetCustomAttribute<RelationshipAttribute>(true) == null) return p;
            }
            return null;
        }

        /// <summary>The property of <paramref name="type"/> marked [ForeignKey(typeof(target))]; with several, the one named like the hint.</summary>
        private static PropertyInfo ForeignKeyTo(Type type, Type target, string hint)
        {
            var candidates = type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.GetCustomAttribute<ForeignKeyAttribute>(true) is ForeignKeyAttribute fk
                            && fk.ForeignType != null && fk.ForeignType.IsAssignableFrom(target))
                .ToList();
            if (candidates.Count <= 1) return candidates.FirstOrDefault();
            return candidates.FirstOrDefault(p => string.Equals(p.Name, hint + "ID", StringComparison.OrdinalIgnoreCase))
                ?? candidates.FirstOrDefault(p => p.Name.StartsWith(hint, StringComparison.OrdinalIgnoreCase))
                ?? candidates[0];
        }

        // ---------------------------------------------------------------- key helpers

        internal static object PrimaryKey(SQLiteConnection conn, object obj)
        {
            var pk = conn.GetMapping(obj.GetType()).PK;
            return pk?.GetValue(obj);
        }

        internal static bool IsUnset(object key)
        {
            switch (key)
            {
                case null: return true;
                case Guid g: return g == Guid.Empty;
                case string s: return s.Length == 0;
                case int i: return i == 0;
                case long l: return l == 0;
                default: return false;
            }
        }

        /// <summary>Converts a key value (Guid, Guid?, int, long, string) to the type of the property that receives it.</summary>
        internal static bool TryConvert(object value, Type target, out object result)
        {
            result = null;
            var t = Nullable.GetUnderlyingType(target) ?? target;
            if (value == null) return !target.IsValueType || t != target;
            if (t.IsInstanceOfType(value)) { result = value; return true; }
            if (t == typeof(string)) { result = value.ToString(); return true; }
            if (t == typeof(Guid))
            {
                if (value is string s && Guid.TryParse(s, out var g)) { result = g; return true; }
                return false;
            }
            if (IsInteger(t) && IsInteger(value.GetType()))
            {
                try { result = Convert.ChangeType(value, t); return true; } catch (OverflowException) { return false; }
            }
            return false;
        }

        private static bool IsInteger(Type t) =>
            t == typeof(int) || t == typeof(long) || t == typeof(short) || t == typeof(byte) ||
            t == typeof(uint) || t == typeof(ulong) || t == typeof(ushort) || t == typeof(sbyte);

        internal static string KeyText(object key) => key is Guid g ? g.ToString("D") : Convert.ToString(key, System.Globalization.CultureInfo.InvariantCulture);

        private static void SetKey(object target, PropertyInfo keyProp, object value)
        {
            if (value != null && TryConvert(value, keyProp.PropertyType, out var converted))
                keyProp.SetValue(target, converted);
        }

        internal static IEnumerable<object> Items(Relationship rel, object owner)
        {
            var value = rel.Property.GetValue(owner);
            if (value == null) return Enumerable.Empty<object>();
            return rel.IsList ? ((IEnumerable)value).Cast<object>().Where(o => o != null).ToList() : new[] { value };
        }

        /// <summary>Rows of the child table whose key column equals the owner's primary key.</summary>
        internal static List<object> ChildRows(SQLiteConnection conn, Relationship rel, object ownerPk)
        {
            var map = conn.GetMapping(rel.RelatedType);
            var col = map.FindColumnWithPropertyName(rel.Key.Name);
            if (col == null || IsUnset(ownerPk) || !TryConvert(ownerPk, rel.Key.PropertyType, out var value) || value == null)
                return new List<object>();
            return conn.Query(map, $"select * from \"{map.TableName}\" where \"{col.Name}\" = ?", value);
        }

        /// <summary>The related row a key-on-owner relationship points at, or null.</summary>
        internal static object RelatedRow(SQLiteConnection conn, Relationship rel, object owner)
        {
            var fk = rel.Key.GetValue(owner);
            var map = conn.GetMapping(rel.RelatedType);
            if (IsUnset(fk) || map.PK == null || !TryConvert(fk, map.PK.ColumnType, out var pk) || pk == null) return null;
            return conn.Find(pk, map);
        }

        /// <summary>Writes only the child's key column (the link to its owner), leaving its other columns as stored.</summary>
        private static void WriteLink(SQLiteConnection conn, object child, PropertyInfo keyProp)
        {
            var map = conn.GetMapping(child.GetType());
            var col = map.FindColumnWithPropertyName(keyProp.Name);
            var pk = map.PK?.GetValue(child);
            if (col == null || map.PK == null || IsUnset(pk)) return;
            conn.Execute($"update \"{map.TableName}\" set \"{col.Name}\" = ? where \"{map.PK.Name}\" = ?", keyProp.GetValue(child), pk);
        }

        /// <summary>Stores a related row: an auto-increment row not yet numbered is inserted, any other replaces its stored copy.</summary>
        private static void SaveRow(SQLiteConnection conn, object obj)
        {
            var pk = conn.GetMapping(obj.GetType()).PK;
            if (pk != null && pk.IsAutoInc && pk.ColumnType != typeof(Guid) && IsUnset(pk.GetValue(obj)))
                conn.Insert(obj);
            else
                conn.InsertOrReplace(obj);
        }

        // ---------------------------------------------------------------- insert / update

        public static void InsertWithChildren(this SQLiteConnection conn, object element, bool recursive = false)
        {
            conn.RunInTransaction(() => InsertCore(conn, element, true, recursive, new HashSet<object>(ReferenceComparer.Instance)));
        }

        public static void InsertAllWithChildren(this SQLiteConnection conn, IEnumerable elements, bool recursive = false)
        {
            conn.RunInTransaction(() =>
            {
                var seen = new HashSet<object>(ReferenceComparer.Instance);
                foreach (var e in elements.Cast<object>().ToList())
                    if (e != null) InsertCore(conn, e, true, recursive, seen);
            });
        }

        private static void InsertCore(SQLiteConnection conn, object obj, bool top, bool recursive, HashSet<object> seen)
        {
            if (!seen.Add(obj)) return;
            var rels = RelationshipsOf(obj.GetType());

            // Related rows this entity points at: store them first (when cascaded) so their key is known.
            foreach (var rel in rels.Where(r => r.KeyOnOwner))
            {
                var related = rel.Property.GetValue(obj);
                if (related == null) continue;
                // With recursive false, a CascadeInsert relationship still saves its directly
                // related row here (the else branch), and the same holds for children below; the
                // package's non-recursive insert stores only the element and refreshes its keys.
                if (rel.Has(CascadeOperation.CascadeInsert) && !seen.Contains(related))
                {
                    if (recursive) InsertCore(conn, related, false, true, seen);
                    else { seen.Add(related); SaveRow(conn, related); }
                }
                SetKey(obj, rel.Key, PrimaryKey(conn, related));
            }

            // Related rows go through SaveRow, so one already stored is replaced instead of
            // failing, unlike the package, which inserts cascaded children with the same plain
            // Insert it uses for the element.
            if (top) conn.Insert(obj); else SaveRow(conn, obj);

            // Rows pointing at this entity: give them its key, then store them or just their link.
            var ownerPk = PrimaryKey(conn, obj);
            foreach (var rel in rels.Where(r => !r.KeyOnOwner))
            {
                foreach (var child in Items(rel, obj))
                {
                    SetKey(child, rel.Key, ownerPk);
                    if (rel.Has(CascadeOperation.CascadeInsert))
                    {
                        if (seen.Contains(child)) continue;
                        if (recursive) InsertCore(conn, child, false, true, seen);
                        else { seen.Add(child); SaveRow(conn, child); }
                    }
                    else
                    {
                        WriteLink(conn, child, rel.Key);
                    }
                }
            }
        }

        public static void UpdateWithChildren(this SQLiteConnection conn, object element)
        {
            conn.RunInTransaction(() =>
            {
                var rels = RelationshipsOf(element.GetType());
                foreach (var rel in rels.Where(r => r.KeyOnOwner))
                {
                    var related = rel.Property.GetValue(element);
                    if (related != null) SetKey(element, rel.Key, PrimaryKey(conn, related));
                }
                conn.Update(element);
                var ownerPk = PrimaryKey(conn, element);
                // Only the children now in the list get the owner's key written; rows still stored
                // with that key but gone from the list keep it, unlike the package, which sets
                // that key to null for them.
                foreach (var rel in rels.Where(r => !r.KeyOnOwner))
                    foreach (var child in Items(rel, element))
                    {
                        SetKey(child, rel.Key, ownerPk);
                        WriteLink(conn, child, rel.Key);
                    }
            });
        }

        // ---------------------------------------------------------------- delete

        public static void Delete(this SQLiteConnection conn, object element, bool recursive)
        {
            conn.RunInTransaction(() => DeleteCore(conn, element, recursive, new HashSet<string>()));
        }

        public static void DeleteAll(this SQLiteConnection conn, IEnumerable elements, bool recursive)
        {
            conn.RunInTransaction(() =>
            {
                var done = new HashSet<string>();
                foreach (var e in elements.Cast<object>().ToList())
                    if (e != null) DeleteCore(conn, e, recursive, done);
            });
        }

        private static void DeleteCore(SQLiteConnection conn, object obj, bool recursive, HashSet<string> done)
        {
            var pk = PrimaryKey(conn, obj);
            if (pk == null || !done.Add(obj.GetType().FullName + "|" + KeyText(pk))) return;

            var cascaded = new List<object>();
            if (recursive)
            {
                foreach (var rel in RelationshipsOf(obj.GetType()).Where(r => r.Has(CascadeOperation.CascadeDelete)))
                {
                    cascaded.AddRange(Items(rel, obj));
                    if (rel.KeyOnOwner)
                    {
                        var row = RelatedRow(conn, rel, obj);
                        if (row != null) cascaded.Add(row);
                    }
                    else
                    {
                        cascaded.AddRange(ChildRows(conn, rel, pk));
                    }
                }
            }
            conn.Delete(obj);
            foreach (var child in cascaded) DeleteCore(conn, child, true, done);
        }

        private sealed class ReferenceComparer : IEqualityComparer<object>
        {
            public static readonly ReferenceComparer Instance = new ReferenceComparer();
            public new bool Equals(object x, object y) => ReferenceEquals(x, y);
            public int GetHashCode(object obj) => RuntimeHelpers.GetHashCode(obj);
        }
    }

    public static class ReadOperations
    {
        public static T GetWithChildren<T>(this SQLiteConnection conn, object pk, bool recursive = false) where T : new()
        {
            var element = conn.Find<T>(pk);
            if (element != null) conn.GetChildren(element, recursive);
            return element;
        }

        public static List<T> GetAllWithChildren<T>(this SQLiteConnection conn, Expression<Func<T, bool>> filter = null, bool recursive = false) where T : new()
        {
            var query = conn.Table<T>();
            if (filter != null) query = query.Where(filter);
            var list = query.ToList();
            foreach (var e in list) conn.GetChildren(e, recursive);
            return list;
        }

        /// <summary>
        /// Fills every relationship of <paramref name="element"/>. When recursive, each object loaded
        /// gets its CascadeRead relationships filled too, and so on down; a row already being
        /// filled higher up the same path is not descended into again, so cycles end.
        /// </summary>
        private static void GetChildren(this SQLiteConnection conn, object element, bool recursive)
        {
            Load(conn, element, true, recursive, new HashSet<string>());
        }

        private static void Load(SQLiteConnection conn, object obj, bool top, bool recursive, HashSet<string> path)
        {
            var pk = WriteOperations.PrimaryKey(conn, obj);
            var id = obj.GetType().FullName + "|" + WriteOperations.KeyText(pk);
            if (!path.Add(id)) return;
            try
            {
                foreach (var rel in WriteOperations.RelationshipsOf(obj.GetType()))
                {
                    if (!top && !rel.Has(CascadeOperation.CascadeRead)) continue;
                    List<object> loaded;
                    if (rel.KeyOnOwner)
                    {
                        var row = WriteOperations.RelatedRow(conn, rel, obj);
                        rel.Property.SetValue(obj, row);
                        loaded = row == null ? new List<object>() : new List<object> { row };
                    }
                    else
                    {
                        loaded = WriteOperations.ChildRows(conn, rel, pk);
                        if (rel.IsList) SetList(rel, obj, loaded);
                        else rel.Property.SetValue(obj, loaded.FirstOrDefault());
                    }
                    if (recursive)
                        foreach (var o in loaded) Load(conn, o, false, true, path);
                }
            }
            finally
            {
                path.Remove(id);
            }
        }

        private static void SetList(Relationship rel, object owner, List<object> items)
        {
            var type = rel.Property.PropertyType;
            if (type.IsArray)
            {
                var array = Array.CreateInstance(rel.RelatedType, items.Count);
                for (int i = 0; i < items.Count; i++) array.SetValue(items[i], i);
                rel.Property.SetValue(owner, array);
                return;
            }
            var list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(rel.RelatedType));
            foreach (var i in items) list.Add(i);
            if (type.IsAssignableFrom(list.GetType())) rel.Property.SetValue(owner, list);
        }
    }
}

namespace SQLiteNetExtensionsAsync.Extensions
{
    /// <summary>
    /// The async calls Repository.cs makes. Writes run one at a time (each in the savepoint of its
    /// synchronous call): the async connection is opened FullMutex, so
    /// SQLiteConnectionWithLock.SkipLock is true and Lock() alone does not keep two writes on the
    /// shared connection apart. Reads run like sqlite-net's own reads, under Lock().
    /// </summary>
    public static class AsyncExtensions
    {
        private static Task<TResult> Read<TResult>(SQLiteAsyncConnection conn, Func<SQLiteConnection, TResult> work)
        {
            return Task.Factory.StartNew(() =>
            {
                var c = conn.GetConnection();
                using (c.Lock())
                {
                    return work(c);
                }
            }, CancellationToken.None, TaskCreationOptions.DenyChildAttach, TaskScheduler.Default);
        }

        /// <summary>
        /// Static, so writes on different connections also wait for one another, unlike the
        /// package, whose async writes run under the Lock() of their own connection.
        /// </summary>
        private static readonly object WriteGate = new object();

        /// <summary>
        /// Writes one at a time, without a transaction of sqlite-net's: its BEGIN fails, and can leave
        /// the shared connection's transaction count stuck, while another caller's InsertAll holds a
        /// savepoint on the same connection.
        /// </summary>
        private static Task Write(SQLiteAsyncConnection conn, Action<SQLiteConnection> work)
        {
            return Task.Factory.StartNew(() =>
            {
                var c = conn.GetConnection();
                lock (WriteGate)
                {
                    work(c);
                }
            }, CancellationToken.None, TaskCreationOptions.DenyChildAttach, TaskScheduler.Default);
        }

        public static Task InsertWithChildrenAsync(this SQLiteAsyncConnection conn, object element, bool recursive = false) =>
            Write(conn, c => c.InsertWithChildren(element, recursive));

        public static Task UpdateWithChildrenAsync(this SQLiteAsyncConnection conn, object element) =>
            Write(conn, c => c.UpdateWithChildren(element));

        public static Task<T> GetWithChildrenAsync<T>(this SQLiteAsyncConnection conn, object pk, bool recursive = false) where T : new() =>
            Read(conn, c => c.GetWithChildren<T>(pk, recursive));

        public static Task<List<T>> GetAllWithChildrenAsync<T>(this SQLiteAsyncConnection conn, Expression<Func<T, bool>> filter = null, bool recursive = false) where T : new() =>
            Read(conn, c => c.GetAllWithChildren(filter, recursive));

        public static Task DeleteAsync(this SQLiteAsyncConnection conn, object element, bool recursive) =>
            Write(conn, c => c.Delete(element, recursive));

        public static Task DeleteAllAsync(this SQLiteAsyncConnection conn, IEnumerable elements, bool recursive) =>
            Write(conn, c => c.DeleteAll(elements, recursive));
    }
}
