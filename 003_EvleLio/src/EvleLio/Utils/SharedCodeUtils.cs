/*
 * Owns the one SQLite connection the app shares, reached through the lazily built Instance.
 * Building it picks a database path, opens the connection, drops the schema when
 * Xamarin.Essentials reports the first launch of this app version, then creates the tables and
 * requests a set of indexes, blocking on each table call. The path comes from DatabasePath_iOS
 * when set; otherwise it comes from the documents folder, where the running app's bundle ID is
 * swapped for the field-service one so sibling apps open one shared file.
 * CopySqliteFileToSharedFolder can seed that file beforehand, and ClearDatabase later drops and
 * rebuilds the same tables.
 */
using System;
using System.IO;
using Xamarin.Essentials;
using SQLite;
using EvleLio.Entity.FS;
using System.Linq;
using EvleLio.Entity.Common;
using EvleLio.Models;
using EvleLio.Entity.FS.Estimate;

namespace EvleLio.Utils
{
    /// <summary>
    /// Instance hands out the shared object; the constructor is public, so each direct new opens
    /// its own connection and reruns the whole schema setup.
    /// </summary>
    public sealed class SharedCodeUtils
    {
        /// <summary>
        /// Set once by the constructor and used by ClearDatabase, which does nothing while it is
        /// null.
        /// </summary>
        public SQLiteAsyncConnection database;        
        private static SharedCodeUtils instance;        
        /// <summary>
        /// Lock object for the second null check in Instance, so threads racing on first access
        /// build one object.
        /// </summary>
        private static readonly object padlock = new object();
        /// <summary>
        /// Joined to whichever folder GetSqliteDatabasePath settles on, so sibling apps open the
        /// same file name.
        /// </summary>
        public const string DATABASE_FILE_NAME = "talrerio.db";
        /// <summary>
        /// These four bundle IDs are matched as substrings of the documents folder path to tell
        /// which app is running.
        /// </summary>
        private static string FSBundleID = "com.talrerio.field_service";
        private static string IMBundleID = "com.talrerio.app";
        private static string DrataViaBundleID = "com.drataviapro.supplyware";
        private static string RenmetixBundleID = "com.win.renmetix";
        /// <summary>
        /// Read only when running under the field-service bundle, to name a sibling folder to look
        /// in; when null or empty, no sibling is tried. It must be set before the first Instance
        /// access, because the path is resolved once.
        /// </summary>
        public static string SharedPackageName = null;
        public string DatabasePath { get; set; }
        /// <summary>
        /// When non-empty, this folder wins over all bundle-ID logic; CopySqliteFileToSharedFolder
        /// writes it, and passing an empty string there clears it.
        /// </summary>
        public static string DatabasePath_iOS { get; set; } = null;

        /// <summary>
        /// Blocks the caller until the schema steps in GetConnection finish, since the table calls
        /// wait on their tasks.
        /// </summary>
        public SharedCodeUtils()
        {
            database = GetConnection();
        }

        /// <summary>
        /// Double-checked locking: the outer test skips the lock once the object exists, and the
        /// inner test stops a second thread that also saw null from building another. The first
        /// access does all database setup on the calling thread.
        /// </summary>
        public static SharedCodeUtils Instance
        {
            get
            {
                if (instance == null)
                {
                    lock (padlock)
                    {
                        if (instance == null)
                        {
                            instance = new SharedCodeUtils();
                        }
                    }
                }
                return instance;
            }
        }

        /// <summary>
        /// Order matters: the path is fixed first and stored in DatabasePath, then a version-change
        /// drop runs before creation, so a new app version starts with tables built from the
        /// current entity classes; reversed, the fresh tables would be dropped and left missing.
        /// The true argument makes sqlite-net store DateTime values as ticks.
        /// </summary>
        private SQLiteAsyncConnection GetConnection()
        {
            DatabasePath = GetSqliteDatabasePath();
            Common.PrintMessage("Database Path:" + DatabasePath);
            SQLiteAsyncConnection connection = new SQLiteAsyncConnection(DatabasePath, true);
            Common.PrintMessage("Database Path --> " + DatabasePath);
            InitiateFirstLaunchForCurrentVersion(connection);
            CreateDatabaseTables(connection);
            return connection;
        }

        /// <summary>
        /// On the first run after an install or update, as Xamarin.Essentials VersionTracking
        /// reports it, drops the tables so the create step that follows rebuilds them; later runs
        /// of that version do nothing here. Data in the dropped tables is lost, while ActiveSession
        /// and Session are not in the drop lists and keep their rows.
        /// </summary>
        public void InitiateFirstLaunchForCurrentVersion(SQLiteAsyncConnection db)
        {
            if (VersionTracking.IsFirstLaunchForCurrentVersion)
            {
                DropDatabaseTables(db);
            }
        }

        /// <summary>
        /// Empties the data by dropping and recreating, so afterwards the tables exist with no rows
        /// and the indexes are requested again; ActiveSession and Session keep their rows because
        /// the drop step skips them.
        /// </summary>
        public void ClearDatabase() 
        {
            if(database != null)
            {
                DropDatabaseTables(database);
                CreateDatabaseTables(database);
            }
        }

        /// <summary>
        /// Indexes come last because their statements name FS tables that must already exist.
        /// </summary>
        private void CreateDatabaseTables(SQLiteAsyncConnection db)
        {
            CreateCommonTables(db);
            CreateFSTables(db);
            CreateIndexes(db);
        }

        /// <summary>
        /// No index is dropped explicitly; SQLite removes a table's indexes when it drops the
        /// table.
        /// </summary>
        private void DropDatabaseTables(SQLiteAsyncConnection db)
        {
            DropCommonTables(db);
            DropFSTables(db);            
        }

        /// <summary>
        /// Seeds the database file from a stream and never overwrites: when a file already exists
        /// at the resolved path, it reads nothing. Setting DatabasePath_iOS first steers that path
        /// and also the connection's path, so this must run before Instance is first used. The
        /// reader is not closed here. Data moves in 2048-byte chunks until Read returns 0; a
        /// 5000-byte stream goes as 2048, 2048 and 904.
        /// </summary>
        public static void CopySqliteFileToSharedFolder(BinaryReader binaryReader, string iosFilePath = "")
        {
            DatabasePath_iOS = iosFilePath;
            string sqliteFilePath = GetSqliteDatabasePath();
            if (!File.Exists(sqliteFilePath))
            {
                using (BinaryWriter binaryWriter = new BinaryWriter(new FileStream(sqliteFilePath, FileMode.Create)))
                {
                    byte[] buffer = new byte[2048];
                    int length = 0;
                    while ((length = binaryReader.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        binaryWriter.Write(buffer, 0, length);
                    }
                }
            }
        }

        /// <summary>
        /// Apps in the family share one database file. Under a sibling app's bundle, the first
        /// choice is the same folder with that bundle ID swapped for the field-service one. For
        /// example, a folder path holding com.talrerio.app is checked as the
        /// com.talrerio.field_service path.
        /// </summary>
        private static string GetSqliteDatabasePath()
        {
            // A non-empty override skips the bundle lookup and the existence check, so the
            // connection creates the file there if it is absent.
            if (!string.IsNullOrEmpty(DatabasePath_iOS))
            {
                return Path.Combine(DatabasePath_iOS, DATABASE_FILE_NAME);
            }
            var folderPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments);
            string currentPath = null;
            string otherAppPath = null;
            // Running as the field-service app itself: its own folder comes first, and the sibling
            // named by SharedPackageName is the fallback.
            if (folderPath.Contains(FSBundleID))
            {
                currentPath = Path.Combine(folderPath, DATABASE_FILE_NAME);
                if (!string.IsNullOrEmpty(SharedPackageName))
                {
                    otherAppPath = Path.Combine(folderPath.Replace(FSBundleID, SharedPackageName), DATABASE_FILE_NAME);
                }
            }
            else if (folderPath.Contains(IMBundleID))
            {
                // Running as a sibling: the field-service folder comes first and this app's own
                // folder second; the two branches below do the same for their bundle IDs.
                currentPath = Path.Combine(folderPath.Replace(IMBundleID, FSBundleID), DATABASE_FILE_NAME);
                otherAppPath = Path.Combine(folderPath, DATABASE_FILE_NAME);
            }
            else if (folderPath.Contains(DrataViaBundleID))
            {
                currentPath = Path.Combine(folderPath.Replace(DrataViaBundleID, FSBundleID), DATABASE_FILE_NAME);
                otherAppPath = Path.Combine(folderPath, DATABASE_FILE_NAME);
            }
            else if (folderPath.Contains(RenmetixBundleID))
            {
                currentPath = Path.Combine(folderPath.Replace(RenmetixBundleID, FSBundleID), DATABASE_FILE_NAME);
                otherAppPath = Path.Combine(folderPath, DATABASE_FILE_NAME);
            }
            else
            {
                // Unknown bundle: both candidates are empty strings, File.Exists returns false for
                // them, and the result falls to this app's own folder.
                currentPath = otherAppPath = string.Empty;
            }
            // Picks the first existing file among the two candidates; if neither exists, it uses
            // this app's own folder even with no file there. Example: running under a sibling
            // bundle with no file in the field-service folder but one in its own folder,
            // otherAppPath wins; with neither file present, the own-folder path comes back and the
            // connection creates a new file there.
            return File.Exists(currentPath) ? currentPath : (File.Exists(otherAppPath) ? otherAppPath : Path.Combine(folderPath, DATABASE_FILE_NAME));
        }

        /// <summary>
        /// CreateTableAsync creates a table only if it is missing, so reruns are harmless; Wait
        /// blocks until each call finishes and rethrows any failure wrapped in an
        /// AggregateException.
        /// </summary>
        private void CreateCommonTables(SQLiteAsyncConnection db)
        {
            db.CreateTableAsync<EvleLio.Entity.Common.ActiveSession>().Wait();
            db.CreateTableAsync<EvleLio.Entity.Common.Session>().Wait();
            db.CreateTableAsync<EvleLio.Entity.Common.Setting>().Wait();
            db.CreateTableAsync<EvleLio.Entity.Common.Users>().Wait();
        }

        /// <summary>
        /// Only Setting and Users are dropped, so ActiveSession and Session rows survive both a
        /// version change and ClearDatabase.
        /// </summary>
        private void DropCommonTables(SQLiteAsyncConnection db)
        {
            db.DropTableAsync<EvleLio.Entity.Common.Setting>().Wait();
            db.DropTableAsync<EvleLio.Entity.Common.Users>().Wait();
        }

        private void CreateIMTables(SQLiteAsyncConnection db)
        {
        }

        private void DropIMTables(SQLiteAsyncConnection db)
        {
        }

        /// <summary>
        /// Each entity here has a matching drop in DropFSTables; a new entity needs an entry in
        /// both lists, or ClearDatabase and the version-change reset would leave its rows and old
        /// columns in place.
        /// </summary>
        private void CreateFSTables(SQLiteAsyncConnection db)
        {
            db.CreateTableAsync<EvleLio.Entity.FS.CodeType>().Wait();
            db.CreateTableAsync<EvleLio.Entity.FS.CodeTypeSystem>().Wait();
            db.CreateTableAsync<EvleLio.Entity.FS.Company>().Wait();
            db.CreateTableAsync<EvleLio.Entity.FS.Discount>().Wait();
            db.CreateTableAsync<EvleLio.Entity.FS.Inventory>().Wait();
            db.CreateTableAsync<EvleLio.Entity.FS.Item>().Wait();
            db.CreateTableAsync<EvleLio.Entity.FS.LaborItem>().Wait();
            db.CreateTableAsync<EvleLio.Entity.FS.LocationStock>().Wait();
            db.CreateTableAsync<EvleLio.Entity.FS.MaterialItem>().Wait();
            db.CreateTableAsync<EvleLio.Entity.FS.PricebookItem>().Wait();
            db.CreateTableAsync<EvleLio.Entity.FS.PricebookItemView>().Wait();
            db.CreateTableAsync<EvleLio.Entity.FS.PricebookItemPrice>().Wait();
            db.CreateTableAsync<EvleLio.Entity.FS.PriceBucket>().Wait();
            db.CreateTableAsync<EvleLio.Entity.FS.ProductCategory>().Wait();
            db.CreateTableAsync<EvleLio.Entity.FS.SecurityRole>().Wait();
            db.CreateTableAsync<EvleLio.Entity.FS.ServiceItem>().Wait();
            db.CreateTableAsync<EvleLio.Entity.FS.ServiceItemLabor>().Wait();
            db.CreateTableAsync<EvleLio.Entity.FS.ServiceItemMaterial>().Wait();
            db.CreateTableAsync<EvleLio.Entity.FS.TaxCode>().Wait();
            db.CreateTableAsync<EvleLio.Entity.FS.TaxGroup>().Wait();
            db.CreateTableAsync<EvleLio.Entity.FS.User>().Wait();
            db.CreateTableAsync<EvleLio.Entity.FS.WarrentyTerm>().Wait();
            db.CreateTableAsync<EvleLio.Entity.FS.ItemAttachments>().Wait();
            db.CreateTableAsync<EvleLio.Entity.FS.ItemAlias>().Wait();
            db.CreateTableAsync<EvleLio.Entity.FS.OfflineAttachments>().Wait();
            db.CreateTableAsync<EvleLio.Entity.FS.EquipmentCategory>().Wait();
            db.CreateTableAsync<EvleLio.Entity.FS.EquipmentManufacturers>().Wait();
            db.CreateTableAsync<EvleLio.Entity.FS.Equipment>().Wait();
            db.CreateTableAsync<EvleLio.Entity.FS.ServiceAgreementEquipment>().Wait();
            db.CreateTableAsync<EvleLio.Entity.FS.EquipmentWarranty>().Wait();
            db.CreateTableAsync<EvleLio.Entity.FS.WarrantyTypes>().Wait();
            db.CreateTableAsync<EvleLio.Entity.FS.ItemLinkedEquipment>().Wait();
            db.CreateTableAsync<EvleLio.Entity.FS.ServiceAgreementItem>().Wait();
            db.CreateTableAsync<EvleLio.Entity.FS.ServiceAgreementItemCategory>().Wait();
            db.CreateTableAsync<EvleLio.Entity.FS.ServiceAgreementItemAttachment>().Wait();
            db.CreateTableAsync<EvleLio.Entity.FS.PromisedTime>().Wait();
            db.CreateTableAsync<EvleLio.Entity.FS.JobSite>().Wait();
            db.CreateTableAsync<EvleLio.Entity.FS.Contact>().Wait();
            db.CreateTableAsync<EvleLio.Entity.FS.TicketItem>().Wait();
            db.CreateTableAsync<EvleLio.Entity.FS.LocationStockInfo>().Wait();
            db.CreateTableAsync<EvleLio.Entity.FS.TicketMaterialItem>().Wait();
            db.CreateTableAsync<EvleLio.Entity.FS.PaidDetail>().Wait();
            db.CreateTableAsync<EvleLio.Entity.FS.Payment>().Wait();
            db.CreateTableAsync<EvleLio.Entity.FS.TicketDiscount>().Wait();
            db.CreateTableAsync<EvleLio.Entity.FS.Priority>().Wait();
            db.CreateTableAsync<EvleLio.Entity.FS.ServiceType>().Wait();
            db.CreateTableAsync<EvleLio.Entity.FS.WorkTicket>().Wait();
            db.CreateTableAsync<EvleLio.Entity.FS.FailedTransactions>().Wait();
            db.CreateTableAsync<EvleLio.Entity.FS.OfflineTransaction>().Wait();
            db.CreateTableAsync<EvleLio.Entity.FS.Customer>().Wait();
            db.CreateTableAsync<EvleLio.Entity.FS.CustomerContact>().Wait();
            db.CreateTableAsync<EvleLio.Entity.FS.WorkOrderAttachmentLite>().Wait();
            db.CreateTableAsync<EvleLio.Entity.FS.ServiceAgreement>().Wait();
            db.CreateTableAsync<EvleLio.Entity.FS.ServiceAgreementAttachment>().Wait();
            db.CreateTableAsync<EvleLio.Entity.FS.UserAppointment>().Wait();
            db.CreateTableAsync<EvleLio.Entity.FS.AppointmentUser>().Wait();            
            db.CreateTableAsync<EvleLio.Entity.FS.Estimate.Estimate>().Wait();
            db.CreateTableAsync<EvleLio.Entity.FS.Estimate.EstimateAttachment>().Wait();
            db.CreateTableAsync<EvleLio.Entity.FS.Estimate.EstimateDiscount>().Wait();
            db.CreateTableAsync<EvleLio.Entity.FS.Estimate.EstimatePayment>().Wait();
            db.CreateTableAsync<EvleLio.Entity.FS.Estimate.EstimateExternalAttachment>().Wait();
            db.CreateTableAsync<EvleLio.Entity.FS.Estimate.EstimateItem>().Wait();
            db.CreateTableAsync<EvleLio.Entity.FS.Estimate.EstimateOption>().Wait();
            db.CreateTableAsync<EvleLio.Entity.FS.Estimate.EstimateTermsAndConditionTracker>().Wait();
            db.CreateTableAsync<EvleLio.Entity.FS.PriorityLookup>().Wait();
            db.CreateTableAsync<EvleLio.Entity.FS.Estimate.EstimateServiceType>().Wait();
            db.CreateTableAsync<EvleLio.Entity.FS.Departments>().Wait();
            db.CreateTableAsync<EvleLio.Entity.FS.Estimate.EstimateItemLinkedEquipment>().Wait();
            db.CreateTableAsync<EvleLio.Entity.FS.Estimate.EstimateMaterialItem>().Wait();
            db.CreateTableAsync<EvleLio.Entity.FS.Estimate.EstimateLocationStockInfo>().Wait();
            db.CreateTableAsync<EvleLio.Entity.FS.Estimate.EstimateLite>().Wait();
            db.CreateTableAsync<EvleLio.Entity.FS.PromisedTimeType>().Wait();
        }

        /// <summary>
        /// Drops the same set as CreateFSTables in a slightly different order, including the
        /// offline and failed transaction tables, so any rows queued there are lost on reset.
        /// </summary>
        private void DropFSTables(SQLiteAsyncConnection db)
        {
            db.DropTableAsync<EvleLio.Entity.FS.CodeType>().Wait();
            db.DropTableAsync<EvleLio.Entity.FS.CodeTypeSystem>().Wait();
            db.DropTableAsync<EvleLio.Entity.FS.Company>().Wait();
            db.DropTableAsync<EvleLio.Entity.FS.Discount>().Wait();
            db.DropTableAsync<EvleLio.Entity.FS.Inventory>().Wait();
            db.DropTableAsync<EvleLio.Entity.FS.Item>().Wait();
            db.DropTableAsync<EvleLio.Entity.FS.LaborItem>().Wait();
            db.DropTableAsync<EvleLio.Entity.FS.LocationStock>().Wait();
            db.DropTableAsync<EvleLio.Entity.FS.MaterialItem>().Wait();
            db.DropTableAsync<EvleLio.Entity.FS.PricebookItem>().Wait();
            db.DropTableAsync<EvleLio.Entity.FS.PricebookItemView>().Wait();
            db.DropTableAsync<EvleLio.Entity.FS.PricebookItemPrice>().Wait();
            db.DropTableAsync<EvleLio.Entity.FS.PriceBucket>().Wait();
            db.DropTableAsync<EvleLio.Entity.FS.ProductCategory>().Wait();
            db.DropTableAsync<EvleLio.Entity.FS.SecurityRole>().Wait();
            db.DropTableAsync<EvleLio.Entity.FS.ServiceItem>().Wait();
            db.DropTableAsync<EvleLio.Entity.FS.ServiceItemLabor>().Wait();
            db.DropTableAsync<EvleLio.Entity.FS.ServiceItemMaterial>().Wait();
            db.DropTableAsync<EvleLio.Entity.FS.TaxCode>().Wait();
            db.DropTableAsync<EvleLio.Entity.FS.TaxGroup>().Wait();
            db.DropTableAsync<EvleLio.Entity.FS.User>().Wait();
            db.DropTableAsync<EvleLio.Entity.FS.WarrentyTerm>().Wait();
            db.DropTableAsync<EvleLio.Entity.FS.ItemAttachments>().Wait();
            db.DropTableAsync<EvleLio.Entity.FS.OfflineAttachments>().Wait();
            db.DropTableAsync<EvleLio.Entity.FS.ItemAlias>().Wait();
            db.DropTableAsync<EvleLio.Entity.FS.EquipmentCategory>().Wait();
            db.DropTableAsync<EvleLio.Entity.FS.EquipmentManufacturers>().Wait();
            db.DropTableAsync<EvleLio.Entity.FS.Equipment>().Wait();
            db.DropTableAsync<EvleLio.Entity.FS.ServiceAgreementEquipment>().Wait();
            db.DropTableAsync<EvleLio.Entity.FS.EquipmentWarranty>().Wait();
            db.DropTableAsync<EvleLio.Entity.FS.WarrantyTypes>().Wait();
            db.DropTableAsync<EvleLio.Entity.FS.ItemLinkedEquipment>().Wait();
            db.DropTableAsync<EvleLio.Entity.FS.ServiceAgreementItem>().Wait();
            db.DropTableAsync<EvleLio.Entity.FS.ServiceAgreementItemCategory>().Wait();
            db.DropTableAsync<EvleLio.Entity.FS.ServiceAgreementItemAttachment>().Wait();
            db.DropTableAsync<EvleLio.Entity.FS.UserAppointment>().Wait();
            db.DropTableAsync<EvleLio.Entity.FS.AppointmentUser>().Wait();
            db.DropTableAsync<EvleLio.Entity.FS.PromisedTime>().Wait();
            db.DropTableAsync<EvleLio.Entity.FS.JobSite>().Wait();
            db.DropTableAsync<EvleLio.Entity.FS.Contact>().Wait();
            db.DropTableAsync<EvleLio.Entity.FS.TicketItem>().Wait();
            db.DropTableAsync<EvleLio.Entity.FS.LocationStockInfo>().Wait();
            db.DropTableAsync<EvleLio.Entity.FS.TicketMaterialItem>().Wait();
            db.DropTableAsync<EvleLio.Entity.FS.PaidDetail>().Wait();
            db.DropTableAsync<EvleLio.Entity.FS.Payment>().Wait();
            db.DropTableAsync<EvleLio.Entity.FS.TicketDiscount>().Wait();
            db.DropTableAsync<EvleLio.Entity.FS.Priority>().Wait();
            db.DropTableAsync<EvleLio.Entity.FS.ServiceType>().Wait();
            db.DropTableAsync<EvleLio.Entity.FS.WorkTicket>().Wait();
            db.DropTableAsync<EvleLio.Entity.FS.FailedTransactions>().Wait();
            db.DropTableAsync<EvleLio.Entity.FS.OfflineTransaction>().Wait();
            db.DropTableAsync<EvleLio.Entity.FS.Customer>().Wait();
            db.DropTableAsync<EvleLio.Entity.FS.CustomerContact>().Wait();
            db.DropTableAsync<EvleLio.Entity.FS.WorkOrderAttachmentLite>().Wait();
            db.DropTableAsync<EvleLio.Entity.FS.ServiceAgreement>().Wait();
            db.DropTableAsync<EvleLio.Entity.FS.ServiceAgreementAttachment>().Wait();
            db.DropTableAsync<EvleLio.Entity.FS.Estimate.Estimate>().Wait();
            db.DropTableAsync<EvleLio.Entity.FS.Estimate.EstimateAttachment>().Wait();
            db.DropTableAsync<EvleLio.Entity.FS.Estimate.EstimateDiscount>().Wait();
            db.DropTableAsync<EvleLio.Entity.FS.Estimate.EstimatePayment>().Wait();
            db.DropTableAsync<EvleLio.Entity.FS.Estimate.EstimateExternalAttachment>().Wait();
            db.DropTableAsync<EvleLio.Entity.FS.Estimate.EstimateItem>().Wait();
            db.DropTableAsync<EvleLio.Entity.FS.Estimate.EstimateOption>().Wait();
            db.DropTableAsync<EvleLio.Entity.FS.Estimate.EstimateTermsAndConditionTracker>().Wait();
            db.DropTableAsync<EvleLio.Entity.FS.PriorityLookup>().Wait();
            db.DropTableAsync<EvleLio.Entity.FS.Estimate.EstimateServiceType>().Wait();
            db.DropTableAsync<EvleLio.Entity.FS.Departments>().Wait();
            db.DropTableAsync<EvleLio.Entity.FS.Estimate.EstimateItemLinkedEquipment>().Wait();
            db.DropTableAsync<EvleLio.Entity.FS.Estimate.EstimateMaterialItem>().Wait();
            db.DropTableAsync<EvleLio.Entity.FS.Estimate.EstimateLocationStockInfo>().Wait();
            db.DropTableAsync<EvleLio.Entity.FS.Estimate.EstimateLite>().Wait();
            db.DropTableAsync<EvleLio.Entity.FS.PromisedTimeType>().Wait();
        }

        /// <summary>
        /// IF NOT EXISTS makes these statements harmless to rerun on every start. The ExecuteAsync
        /// tasks are not awaited, so the method returns before the indexes are built, and the catch
        /// only sees exceptions thrown while queuing the statements. The table names in the SQL
        /// must match the names the entity classes map to.
        /// </summary>
        public void CreateIndexes(SQLiteAsyncConnection db)
        {
            try
            {
                db.ExecuteAsync("CREATE INDEX If Not EXISTS fs_codetypesystem_idx_id ON FS_CodeTypeSystem (ID);");
                db.ExecuteAsync("CREATE INDEX If Not EXISTS fs_inventory_idx_isdeleted_inventoryl_itemid ON FS_Inventory (IsDeleted,InventoryLocationID,ItemID);");
                db.ExecuteAsync("CREATE INDEX If Not EXISTS item_idx_isdeleted_id ON Item (IsDeleted,ID);");
                db.ExecuteAsync("CREATE INDEX If Not EXISTS itemalias_idx_isdeleted_itemid ON ItemAlias (IsDeleted,ItemId);");
                db.ExecuteAsync("CREATE INDEX If Not EXISTS laboritem_idx_pricebookitemid ON LaborItem (PriceBookItemID);");
                db.ExecuteAsync("CREATE INDEX If Not EXISTS materialitem_idx_pricebookitemid ON MaterialItem (PriceBookItemID);");
                db.ExecuteAsync("CREATE INDEX If Not EXISTS pricebookitemprice_idx_isdeleted_pricebookitemid ON PricebookItemPrice (IsDeleted,PriceBookItemID);");
                db.ExecuteAsync("CREATE INDEX If Not EXISTS pricebookitemprice_idx_pricebookitemid ON PricebookItemPrice (PriceBookItemID);");
                db.ExecuteAsync("CREATE INDEX If Not EXISTS productcategory_idx_isdeleted_id ON ProductCategory (IsDeleted,ID);");
                db.ExecuteAsync("CREATE INDEX If Not EXISTS serviceitem_idx_pricebookitemid ON ServiceItem (PriceBookItemID);");
            }
            catch (Exception)
            {

            }
        }
    }
}
