/*
 * Provides generic create, read, update and delete operations, plus relationship-aware versions,
 * for one entity type over a shared asynchronous SQLite connection. Each data method has the same
 * shape: take a lock shared by all repositories of the same entity type, make one connection call,
 * and on a SQLiteException with result Busy or Constraint call itself again with a higher attempt
 * counter. Errors that are not retried, or that outlast the retries, are logged through
 * Common.PrintMessage and become a null, zero or silent return rather than being thrown. The
 * connection is read once in the constructor, and AsQueryable is the only query member that skips
 * the lock.
 */
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;
using SQLiteNetExtensionsAsync.Extensions;
using SQLiteNetExtensions.Extensions;

namespace EvleLio.Utils
{
    /// <summary>
    /// Callers get null, 0 or no effect both when the connection is missing and when an operation
    /// fails. So a null list cannot be told apart from a failed read, and a 0 count cannot be told
    /// apart from a failed write.
    /// </summary>
    public class Repository<T> : IRepository<T> where T : class, new()
    {
        /// <summary>
        /// Copied from the shared instance once, when the repository is built. If the shared
        /// instance or its database is null at that moment, this stays null, since nothing in this
        /// class assigns it again.
        /// </summary>
        protected SQLiteAsyncConnection db;
        // Number of iteration for Write locked Db table
        public const int RECURSION_ITERATION = 3;
        /// <summary>
        /// As a static field of a generic class, there is one lock per closed type T. Every
        /// repository instance for the same T shares it, so their calls run one at a time, while
        /// repositories for different T never wait on each other.
        /// </summary>
        private static readonly AsyncLock AsyncLock = new AsyncLock();
        public Repository()
        {
            // The null-conditional leaves db null, instead of throwing, when no shared instance
            // exists yet.
            db = SharedCodeUtils.Instance?.database;
        }
        /// <summary>
        /// Db Table Queryable
        /// </summary>
        /// <returns></returns>
        public AsyncTableQuery<T> AsQueryable()
        {
            // Returns a deferred query that runs later, outside AsyncLock, so queries built from
            // it are not serialized with the other methods. It is null when there is no
            // connection.
            return db?.Table<T>();
        }
        /// <summary>
        /// Get the Query for entity T
        /// </summary>
        /// <param name="recIteration"></param>
        /// <returns></returns>
        public async Task<List<T>> Get(int recIteration = 1)
        {
            try
            {
                // Disposing the lock releases it when this block exits, including when the awaited
                // call throws. So the catch blocks below, and any retry they start, run unlocked,
                // and the recursive call can take the lock again without deadlocking.
                using (await AsyncLock.LockAsync())
                {
                    // With a connection, this loads every row of T's table into a new list, which
                    // is empty, not null, for an empty table.
                    return db != null ? await db?.Table<T>().ToListAsync() : null;
                }
            }
            catch(SQLiteException ex)
            {
                // Only the Busy and Constraint result codes are retried. Any other SQLite result
                // falls straight through to logging.
                if (ex.Result == SQLite3.Result.Busy || ex.Result == SQLite3.Result.Constraint)
                {
                    // The counter starts at 1 and is incremented before each retry, so a call made
                    // with the default allows four attempts. Attempts 1, 2 and 3 fail and retry
                    // with 2, 3 and 4; the fourth failure finds 4 <= 3 false and is logged. The
                    // same count holds for every method below.
                    if (recIteration <= RECURSION_ITERATION)
                        return await Get(++recIteration);
                }

                Common.PrintMessage("------------Repository<T> Get SQLiteException------------");
                Common.PrintMessage(ex);
            }
            catch (Exception ex)
            {
                Common.PrintMessage("------------Repository<T> Get Exception------------");
                Common.PrintMessage(ex);
            }
            // Reached only after a logged failure, so null here means the read failed, not that
            // the table was empty.
            return null;
        }

        /// <summary>
        /// Get the Query for entity T
        /// </summary>
        /// <param name="predicate"></param>
        /// <param name="orderBy"></param>
        /// <param name="recIteration"></param>
        /// <returns></returns>
        public async Task<List<T>> Get<TValue>(Expression<Func<T, bool>> predicate = null, Expression<Func<T, TValue>> orderBy = null, int recIteration = 1)
        {
            try
            {
                using (await AsyncLock.LockAsync())
                {
                    // This overload does not check db for null. With no connection, the
                    // NullReferenceException lands in the general catch below, is logged, and null
                    // is returned.
                    var queryable = db.Table<T>();
                    // Either argument may be null; with both null, the whole table is read
                    // unsorted. Where is applied before OrderBy so the filter and the ascending
                    // sort go into the same query.
                    if (predicate != null)
                        queryable = queryable.Where(predicate);
                    if(orderBy != null)
                        queryable = queryable.OrderBy(orderBy);
                    return await queryable.ToListAsync();
                }
            }
            catch (SQLiteException ex)
            {
                if (ex.Result == SQLite3.Result.Busy || ex.Result == SQLite3.Result.Constraint)
                {
                    // The retry passes the same predicate and orderBy, and TValue is inferred
                    // again from orderBy's declared type.
                    if (recIteration <= RECURSION_ITERATION)
                        return await Get(predicate, orderBy, ++recIteration);
                }

                Common.PrintMessage("------------Repository<T> Get SQLiteException------------");
                Common.PrintMessage(ex);
            }
            catch (Exception ex)
            {
                Common.PrintMessage("------------Repository<T> Get Exception------------");
                Common.PrintMessage(ex);
            }
            return null;
        }

        /// <summary>
        /// Get Single enitity with this primary key
        /// </summary>
        /// <param name="pk"></param>
        /// <param name="recIteration"></param>
        /// <returns></returns>
        public async Task<T> Get(object pk, int recIteration = 1)
        {
            try
            {
                using (await AsyncLock.LockAsync())
                {
                    // FindAsync looks the row up by primary key and yields null when no row has
                    // that key, so null covers both "not found" and a logged failure. An int
                    // argument binds to Get(int recIteration) above instead, because int matches
                    // that parameter exactly. To reach this lookup, pass the key typed as object.
                    return db != null ? await db.FindAsync<T>(pk) : null;
                }
            }
            catch (SQLiteException ex)
            {
                if (ex.Result == SQLite3.Result.Busy || ex.Result == SQLite3.Result.Constraint)
                {
                    if (recIteration <= RECURSION_ITERATION)
                        return await Get(pk, ++recIteration);
                }

                Common.PrintMessage("------------Repository<T> Get SQLiteException------------");
                Common.PrintMessage(ex);
            }
            catch (Exception ex)
            {
                Common.PrintMessage("------------Repository<T> Get Exception------------");
                Common.PrintMessage(ex);
            }
            return null;
        }

        /// <summary>
        /// Get Single entity with predicate
        /// </summary>
        /// <param name="predicate"></param>
        /// <param name="recIteration"></param>
        /// <returns></returns>
        public async Task<T> Get(Expression<Func<T, bool>> predicate, int recIteration = 1)
        {
            try
            {
                using (await AsyncLock.LockAsync())
                {
                    // FindAsync with a predicate yields the first matching row, or null when none
                    // matches. No order is given, so when several rows match, which one comes back
                    // is not fixed here.
                    return db != null ? await db.FindAsync<T>(predicate) : null;
                }
            }
            catch (SQLiteException ex)
            {
                if (ex.Result == SQLite3.Result.Busy || ex.Result == SQLite3.Result.Constraint)
                {
                    if (recIteration <= RECURSION_ITERATION)
                        return await Get(predicate, ++recIteration);
                }

                Common.PrintMessage("------------Repository<T> Get SQLiteException------------");
                Common.PrintMessage(ex);
            }
            catch (Exception ex)
            {
                Common.PrintMessage("------------Repository<T> Get Exception------------");
                Common.PrintMessage(ex);
            }
            return null;
        }
       /// <summary>
       /// Insert Entity to Db
       /// </summary>
       /// <param name="entity"></param>
       /// <param name="recIteration"></param>
       /// <returns></returns>
        public async Task<int> Insert(T entity, int recIteration = 1)
        {
            try
            {
                using (await AsyncLock.LockAsync())
                {
                    // InsertAsync returns the number of rows inserted, so 0 means either no
                    // connection or a logged failure.
                    return db != null ? await db.InsertAsync(entity) : 0;
                }
            }
            catch (SQLiteException ex)
            {
                if (ex.Result == SQLite3.Result.Busy || ex.Result == SQLite3.Result.Constraint)
                {
                    // A Constraint failure is retried with the unchanged entity. Unless the
                    // conflicting row changes in between, each attempt hits the same violation
                    // before the error is finally logged.
                    if (recIteration <= RECURSION_ITERATION)
                        return await Insert(entity, ++recIteration);
                }

                Common.PrintMessage("------------Repository<T> Insert SQLiteException------------");
                Common.PrintMessage(ex);
            }
            catch (Exception ex)
            {
                Common.PrintMessage("------------Repository<T> Insert Exception------------");
                Common.PrintMessage(ex);
            }
            return 0;
        }

        /// <summary>
        /// Update Entity in Db
        /// </summary>
        /// <param name="entity"></param>
        /// <param name="recIteration"></param>
        /// <returns></returns>
        public async Task<int> Update(T entity, int recIteration = 1)
        {
            try
            {
                using (await AsyncLock.LockAsync())
                {
                    // UpdateAsync matches the row by the entity's primary key and returns the
                    // number of rows changed. So 0 also results when no row has that key, not only
                    // on failure.
                    return db != null ? await db.UpdateAsync(entity) : 0;
                }
            }
            catch (SQLiteException ex)
            {
                if (ex.Result == SQLite3.Result.Busy || ex.Result == SQLite3.Result.Constraint)
                {
                    if (recIteration <= RECURSION_ITERATION)
                        return await Update(entity, ++recIteration);
                }

                Common.PrintMessage("------------Repository<T> Update SQLiteException------------");
                Common.PrintMessage(ex);
            }
            catch (Exception ex)
            {
                Common.PrintMessage("------------Repository<T> Update Exception------------");
                Common.PrintMessage(ex);
            }
            return 0;
        }

        /// <summary>
        /// Delete enitity in Db
        /// </summary>
        /// <param name="entity"></param>
        /// <param name="recIteration"></param>
        /// <returns></returns>
        public async Task<int> Delete(T entity, int recIteration = 1)
        {
            try
            {
                using (await AsyncLock.LockAsync())
                {
                    // This call resolves to the connection's own single-row delete by primary key;
                    // related rows are left in place, unlike in DeleteWithChildren.
                    return db != null ? await db.DeleteAsync(entity) : 0;
                }
            }
            catch (SQLiteException ex)
            {
                if (ex.Result == SQLite3.Result.Busy || ex.Result == SQLite3.Result.Constraint)
                {
                    if (recIteration <= RECURSION_ITERATION)
                        return await Delete(entity, ++recIteration);
                }

                Common.PrintMessage("------------Repository<T> Delete SQLiteException------------");
                Common.PrintMessage(ex);
            }
            catch (Exception ex)
            {
                Common.PrintMessage("------------Repository<T> Delete Exception------------");
                Common.PrintMessage(ex);
            }
            // 0 here means a logged failure; a successful delete of a missing key also returns 0
            // from the line above.
            return 0;
        }

        /// <summary>
        /// Delete all entities in Table
        /// </summary>
        /// <param name="recIteration"></param>
        /// <returns></returns>
        public async Task DeleteAllFromTable(int recIteration = 1)
        {
            try
            {
                using (await AsyncLock.LockAsync())
                {
                    // The mapped table name: [Table("FS_...")] entities differ from their class name.
                    if (db != null)
                        await db.ExecuteScalarAsync<T>("DELETE FROM \"" + (await db.GetMappingAsync<T>()).TableName + "\"");
                }
            }
            catch (SQLiteException ex)
            {
                // Retries apply only to Busy or Constraint. The statement's scalar result is
                // discarded, so callers only learn that the call finished.
                if (ex.Result == SQLite3.Result.Busy || ex.Result == SQLite3.Result.Constraint)
                {
                    // When the retries run out, the error is logged, as in the methods that
                    // return a value.
                    if (recIteration <= RECURSION_ITERATION)
                    {
                        await DeleteAllFromTable(++recIteration);
                        // Returning here keeps this level from also logging the first error,
                        // because the retry has already succeeded or logged its own failure.
                        return;
                    }
                }

                Common.PrintMessage("------------Repository<T> DeleteAllFromTable SQLiteException------------");
                Common.PrintMessage(ex);
            }
            catch (Exception ex)
            {
                Common.PrintMessage("------------Repository<T> DeleteAllFromTable Exception------------");
                Common.PrintMessage(ex);
            }
        }

        /// <summary>
        /// Insert Single entity or list of entities with Associations
        /// </summary>
        /// <param name="entity"></param>
        /// <param name="recIteration"></param>
        /// <returns></returns>
        public async Task InsertWithChildren(T entity, int recIteration = 1)
        {
            try
            {
                using (await AsyncLock.LockAsync())
                {
                    // With recursive set to true, the related objects reachable through the
                    // entity's relationship properties are inserted along with it.
                    if (db != null)
                        await db.InsertWithChildrenAsync(entity, true);
                }
            }
            catch (SQLiteException ex)
            {
                if (ex.Result == SQLite3.Result.Busy || ex.Result == SQLite3.Result.Constraint)
                {
                    // With no result to return, a failure that lasts through every retry is only
                    // logged and the caller cannot see it.
                    if (recIteration <= RECURSION_ITERATION)
                    {
                        // The retry inserts the same entity object again, with whatever state the
                        // failed attempt left on it.
                        await InsertWithChildren(entity, ++recIteration);
                        return;
                    }
                }

                Common.PrintMessage("------------Repository<T> InsertWithChildren SQLiteException------------");
                Common.PrintMessage(ex);
            }
            catch (Exception ex)
            {
                Common.PrintMessage("------------Repository<T> InsertWithChildren Exception------------");
                Common.PrintMessage(ex);
            }
        }

        /// <summary>
        /// Retrieving a complete entity with its associated relationships
        /// </summary>
        /// <param name="pk"></param>
        /// <param name="recIteration"></param>
        /// <returns></returns>
        public async Task<T> GetWithChildren(object pk, int recIteration = 1)
        {
            try
            {
                using (await AsyncLock.LockAsync())
                {
                    // With recursive set to true, this loads the entity by key and fills in its
                    // relationship properties, following cascaded relations further down.
                    if (db != null)
                        return await db.GetWithChildrenAsync<T>(pk, true);
                    // Null at this point means only that there is no connection. Later nulls come
                    // from logged failures.
                    return null;
                }
            }
            catch (SQLiteException ex)
            {
                if (ex.Result == SQLite3.Result.Busy || ex.Result == SQLite3.Result.Constraint)
                {
                    if (recIteration <= RECURSION_ITERATION)
                        return await GetWithChildren(pk, ++recIteration);
                }

                Common.PrintMessage("------------Repository<T> GetWithChildren SQLiteException------------");
                Common.PrintMessage(ex);
            }
            catch (Exception ex)
            {
                Common.PrintMessage("------------Repository<T> GetWithChildren Exception------------");
                Common.PrintMessage(ex);
            }
            return null;
        }

        /// <summary>
        /// Update/Write complete entity with its associated relationships
        /// </summary>
        /// <param name="entity"></param>
        /// <param name="recIteration"></param>
        /// <returns></returns>
        public async Task UpdateWithChildren(T entity, int recIteration = 1)
        {
            try
            {
                using (await AsyncLock.LockAsync())
                {
                    // Unlike the other relationship calls in this class, no recursive argument is
                    // passed here.
                    if (db != null)
                        await db.UpdateWithChildrenAsync(entity);
                }
            }
            catch (SQLiteException ex)
            {
                if (ex.Result == SQLite3.Result.Busy || ex.Result == SQLite3.Result.Constraint)
                {
                    if (recIteration <= RECURSION_ITERATION)
                    {
                        await UpdateWithChildren(entity, ++recIteration);
                        return;
                    }
                }

                Common.PrintMessage("------------Repository<T> UpdateWithChildren SQLiteException------------");
                Common.PrintMessage(ex);
            }
            catch (Exception ex)
            {
                Common.PrintMessage("------------Repository<T> UpdateWithChildren Exception------------");
                Common.PrintMessage(ex);
            }
        }

        /// <summary>
        /// Loading all entities and their relationships from the Database
        /// </summary>
        /// <param name="filter"></param>
        /// <param name="recIteration"></param>
        /// <returns></returns>
        public async Task<List<T>> GetAllWithChildren(Expression<Func<T, bool>> filter = null, int recIteration = 1)
        {
            try
            {
                using (await AsyncLock.LockAsync())
                {
                    // The filter may be null, in which case every row of the table is loaded with
                    // its relationships.
                    if (db != null)
                        return await db.GetAllWithChildrenAsync<T>(filter, true);
                    return null;
                }
            }
            catch (SQLiteException ex)
            {
                if (ex.Result == SQLite3.Result.Busy || ex.Result == SQLite3.Result.Constraint)
                {
                    if (recIteration <= RECURSION_ITERATION)
                        return await GetAllWithChildren(filter, ++recIteration);
                }

                Common.PrintMessage("------------Repository<T> GetAllWithChildren SQLiteException------------");
                Common.PrintMessage(ex);
            }
            catch (Exception ex)
            {
                Common.PrintMessage("------------Repository<T> GetAllWithChildren Exception------------");
                Common.PrintMessage(ex);
            }
            return null;
        }

        /// <summary>
        /// Deleting a complete entity and their relationship
        /// </summary>
        /// <param name="entity"></param>
        /// <param name="recIteration"></param>
        /// <returns></returns>
        public async Task DeleteWithChildren(T entity, int recIteration = 1)
        {
            try
            {
                using (await AsyncLock.LockAsync())
                {
                    // The two-argument DeleteAsync with true is the extension method's recursive
                    // form, so cascaded related rows are removed too. The one-argument call in
                    // Delete binds to the connection's plain row delete instead.
                    if (db != null)
                        await db.DeleteAsync(entity, true);
                }
            }
            catch (SQLiteException ex)
            {
                if (ex.Result == SQLite3.Result.Busy || ex.Result == SQLite3.Result.Constraint)
                {
                    if (recIteration <= RECURSION_ITERATION)
                    {
                        await DeleteWithChildren(entity, ++recIteration);
                        return;
                    }
                }

                Common.PrintMessage("------------Repository<T> DeleteWithChildren SQLiteException------------");
                Common.PrintMessage(ex);
            }
            catch (Exception ex)
            {
                Common.PrintMessage("------------Repository<T> DeleteWithChildren Exception------------");
                Common.PrintMessage(ex);
            }
        }

        /// <summary>
        /// Deleting a complete entity and their relationship
        /// </summary>
        /// <param name="entities"></param>
        /// <param name="recIteration"></param>
        /// <returns></returns>
        public async Task DeleteAllWithChildren(IEnumerable<T> entities, int recIteration = 1)
        {
            try
            {
                using (await AsyncLock.LockAsync())
                {
                    // Deletes every entity in the sequence together with its cascaded relations;
                    // an empty sequence deletes nothing.
                    if (db != null)
                        await db.DeleteAllAsync(entities, true);
                }
            }
            catch (SQLiteException ex)
            {
                if (ex.Result == SQLite3.Result.Busy || ex.Result == SQLite3.Result.Constraint)
                {
                    if (recIteration <= RECURSION_ITERATION)
                    {
                        await DeleteAllWithChildren(entities, ++recIteration);
                        return;
                    }
                }

                Common.PrintMessage("------------Repository<T> DeleteAllWithChildren SQLiteException------------");
                Common.PrintMessage(ex);
            }
            catch (Exception ex)
            {
                Common.PrintMessage("------------Repository<T> DeleteAllWithChildren Exception------------");
                Common.PrintMessage(ex);
            }
        }

        /// <summary>
        /// Performs a bulk insert operation using the default object mapper. All references between objects are respected
        /// </summary>
        /// <param name="entities"></param>
        /// <param name="recIteration"></param>
        /// <returns></returns>
        public async Task InsertAll(IEnumerable<T> entities, int recIteration = 1)
        {
            try
            {
                using (await AsyncLock.LockAsync())
                {
                    // All entities in the sequence are written by a single library call under one
                    // hold of the lock.
                    if (db != null)
                        await db.InsertAllAsync(entities, true);
                }
            }
            catch (SQLiteException ex)
            {
                if (ex.Result == SQLite3.Result.Busy || ex.Result == SQLite3.Result.Constraint)
                {
                    if (recIteration <= RECURSION_ITERATION)
                    {
                        // The same IEnumerable is passed to the retry, so a lazily produced
                        // sequence is enumerated again and may yield different items.
                        await InsertAll(entities, ++recIteration);
                        return;
                    }
                }

                Common.PrintMessage("------------Repository<T> InsertAll SQLiteException------------");
                Common.PrintMessage(ex);
            }
            catch (Exception ex)
            {
                Common.PrintMessage("------------Repository<T> InsertAll Exception------------");
                Common.PrintMessage(ex);
            }
        }

        /// <summary>
        /// Performs a bulk insert operation using the default object mapper. All references between objects are respected and 
        /// All POCO types used in associations will have all its columns updated or added
        /// </summary>
        /// <param name="entities"></param>
        /// <param name="recIteration"></param>
        /// <returns></returns>
        public async Task InsertAllWithChildren(IEnumerable<T> entities, int recIteration = 1)
        {
            try
            {
                using (await AsyncLock.LockAsync())
                {
                    // The synchronous InsertAllWithChildren runs inside RunInTransactionAsync, so
                    // the whole batch and its children are committed together, or rolled back
                    // together when it throws. A retry therefore starts from the state before the
                    // batch, not after a partial insert.
                    if (db != null)
                        await db.RunInTransactionAsync(conn => conn.InsertAllWithChildren(entities, true));
                }
            }
            catch (SQLiteException ex)
            {
                if (ex.Result == SQLite3.Result.Busy || ex.Result == SQLite3.Result.Constraint)
                {
                    // Once the attempt count passes 3, the batch is dropped and the error is logged.
                    if (recIteration <= RECURSION_ITERATION)
                    {
                        // The retry re-enumerates the same sequence and inserts the whole batch
                        // again in a new transaction.
                        await InsertAllWithChildren(entities, ++recIteration);
                        return;
                    }
                }

                Common.PrintMessage("------------Repository<T> InsertAllWithChildren SQLiteException------------");
                Common.PrintMessage(ex);
            }
            catch (Exception ex)
            {
                Common.PrintMessage("------------Repository<T> InsertAllWithChildren Exception------------");
                Common.PrintMessage(ex);
            }
        }
    }
}
