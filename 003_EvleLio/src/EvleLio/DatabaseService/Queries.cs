/*
 * Holds SQL text in SQLite dialect (ifnull, CREATE VIEW IF NOT EXISTS, three-argument like) for
 * reading price book, material, inventory, equipment, warranty, service agreement and estimate
 * data. No string is run here, and each has placeholders that must be filled before execution.
 * @InCondition stands for an IN list or an extra category clause. @LocationId and
 * @ServiceAgreementItemID sometimes sit inside quotes, where SQLite reads them as plain text. {0}
 * and {1} are composite format slots produced from the doubled braces of the $@ strings. Several
 * members are pieces: base SELECTs such as GetMaterialItemsBaseQuery and PriceBookSelectorQuery
 * have no WHERE of their own, and fragments starting with AND fit only after one starting with
 * Where.
 */
namespace EvleLio.DatabaseService
{
    /// <summary>
    /// Exposes only static string fields; the empty constructor adds nothing to an instance beyond
    /// what the static members already give.
    /// </summary>
    public class Queries
    {
        public Queries()
        {
        }

        public static string MaterialItemsWithoutInvs = @"	
        WITH CTE_ITEM (ID, ItemNumber)
	    AS
	    (
		    SELECT DISTINCT I.ID, I.ItemNumber FROM PriceBookItem PBI INNER JOIN  ServiceItem SI ON SI.PriceBookItemID = PBI.ID
		    INNER JOIN ServiceItemMaterial SIM ON SIM.ServiceItemID = SI.ID
		    INNER JOIN MaterialItem IM ON IM.ID = SIM.MaterialItemID
		    INNER JOIN Item I ON I.ID = IM.ItemID
		    WHERE PBI.ID IN (@InCondition)
		    UNION ALL
		    SELECT I.ID, I.ItemNumber FROM PriceBookItem PBI 
		    INNER JOIN MaterialItem MI ON MI.PriceBookItemID = PBI.ID
		    INNER JOIN Item I ON I.ID = MI.ItemID
		    WHERE PBI.ID IN (@InCondition)
	    )
	    SELECT ItemNumber FROM CTE_ITEM
	    WHERE ID NOT IN (SELECT ItemID FROM FS_Inventory WHERE InventoryLocationID = @LocationId AND ItemID IN (SELECT ID FROM CTE_ITEM))";

        public static string MaterialItemsWithoutInvAtBins = @"	
        WITH CTE_ITEM (ID, ItemNumber)
        AS
        (
            SELECT DISTINCT I.ID, I.ItemNumber FROM PriceBookItem PBI INNER JOIN  ServiceItem SI ON SI.PriceBookItemID = PBI.ID
            INNER JOIN ServiceItemMaterial SIM ON SIM.ServiceItemID = SI.ID
            INNER JOIN MaterialItem IM ON IM.ID = SIM.MaterialItemID
            INNER JOIN Item I ON I.ID = IM.ItemID
            WHERE PBI.ID IN (@InCondition)
            UNION ALL
            SELECT I.ID, I.ItemNumber FROM PriceBookItem PBI 
            INNER JOIN MaterialItem MI ON MI.PriceBookItemID = PBI.ID
            INNER JOIN Item I ON I.ID = MI.ItemID
            WHERE PBI.ID IN (@InCondition)
        )
        SELECT DISTINCT ItemNumber FROM CTE_ITEM C INNER JOIN FS_Inventory I ON C.ID = I.ItemId
        WHERE I.IsBinAssigned = 0 AND I.InventoryLocationID = @LocationId";

        /// <summary>
        /// Creates V_MaterialSelector with one row per material item and inventory row. Every join
        /// is LEFT OUTER, so a material with no stock still yields one row with NULL LocationID and
        /// zero quantities. Stock is divided by IssueConversionFactor: with Quantity 25 and factor
        /// 10, Quantity shows 2.5 if either column is real (2 if both are integers). Critical, Min,
        /// Max, ROQ and the open quantities are CAST to INT and show 2. A zero or NULL factor makes
        /// SQLite yield NULL, which ifnull turns into 0. IF NOT EXISTS leaves an existing view of
        /// that name as it is.
        /// </summary>
        public static string ViewMaterialSelector = @"
            CREATE VIEW IF NOT EXISTS V_MaterialSelector
            AS 
             SELECT MI.ID,
						I.ID as ItemID,
						I.ItemNumber,
						I.ShortDescription,
						I.LongDescription,
						I.Notes AS Note,
						I.StandardCost,
						I.RestrictedIssue,
						I.Returnable,
						I.ImagePath,
						I.OriginalImageFilePath,
                        I.PreferredSuplier,
                        I.PreferredSuplierItem,
						PBI.ID AS PriceBookItemId,
						PBI.IsFrequentlyUsed,
						PBI.CategoryID,
						PBI.CategoryPath,
						PBI.IsDescriptionEditAllowed,
						INV.InventoryLocationID AS LocationID,
						INV.IsBinAssigned,
						ifnull((INV.Quantity / INV.IssueConversionFactor),0) AS Quantity,
						CAST( ifnull((INV.Critical/INV.IssueConversionFactor),0) AS INT) AS Critical,
						CAST( ifnull((INV.Min / INV.IssueConversionFactor), 0) AS INT) AS Min,
						CAST( ifnull((INV.Max / INV.IssueConversionFactor), 0) AS INT) AS Max,
						CAST( ifnull((INV.ROQ / INV.IssueConversionFactor), 0) AS INT) AS ROQ,
						CAST( ifnull((INV.OpenRestockQuantity / INV.IssueConversionFactor), 0) AS INT) AS OpenRestockQuantity,
						CAST( ifnull((INV.OpenIssueQuantity / INV.IssueConversionFactor), 0) AS INT) AS OpenIssueQuantity,
						CAST( ifnull((INV.OpenTransferQuantityIn / INV.IssueConversionFactor), 0) AS INT) AS OpenTransferQuantityIn,
						CAST( ifnull((INV.OpenTransferQuantityOut / INV.IssueConversionFactor), 0) AS INT) AS OpenTransferQuantityOut,
						0 as ReqQty,
						IL.mnemonic as Mnemonic,
						IL.name as LocationName,
						IL.LocationType,
						CTS.ID AS IssueUOMID,
						CTS.Name AS IssueUOMName,
						CTS.Code As IssueUOMCode
			            FROM MaterialItem MI
			            LEFT OUTER JOIN Item I ON MI.ItemID = I.ID
			            LEFT OUTER JOIN PriceBookItem PBI ON MI.PriceBookItemID = PBI.ID
		                LEFT OUTER JOIN FS_Inventory INV ON MI.ItemID = INV.ItemID
			            LEFT OUTER JOIN LocationStock IL ON INV.InventoryLocationID = IL.LocationId
			            LEFT OUTER JOIN FS_CodeTypeSystem CTS ON INV.IssueUOMID = CTS.ID";

        /// <summary>
        /// Returns material rows for a list of price book ids in two shapes. The first branch
        /// treats the ids as service price book items: it walks ServiceItem to ServiceItemMaterial
        /// and takes ReqQty from SIM.Quantity. That branch reports the service's PriceBookItemId,
        /// CategoryID and CategoryPath (BPIS), while IsFrequentlyUsed comes from the material's own
        /// PBI. The second branch treats the ids as material price book items with ReqQty 0, and
        /// its WHERE on PBI.ID drops rows the outer joins left without a price book item. Both
        /// branches repeat a row per inventory location and per PricebookItemPrice row.
        /// </summary>
        public static string MaterialItemsForPriceBookItems = $@"       
            SELECT  MI.ID , I.ID as ItemID , I.ItemNumber, I.ShortDescription, I.LongDescription, I.Notes AS Note, I.StandardCost, I.RestrictedIssue, I.Returnable, I.ImagePath, I.OriginalImageFilePath,
            BPIS.ID AS PriceBookItemId, PBI.IsFrequentlyUsed,BPIS.CategoryID, BPIS.CategoryPath, PBI.IsDescriptionEditAllowed, INV.InventoryLocationID AS LocationID,   ifnull((INV.Quantity / INV.IssueConversionFactor),0) AS Quantity,
            INV.IsBinAssigned,
            CAST( ifnull((INV.Critical/INV.IssueConversionFactor),0) AS INT) AS Critical,
            CAST( ifnull((INV.Min / INV.IssueConversionFactor), 0) AS INT) AS Min,
            CAST( ifnull((INV.Max / INV.IssueConversionFactor), 0) AS INT) AS Max,
            CAST( ifnull((INV.ROQ / INV.IssueConversionFactor), 0) AS INT) AS ROQ,
            CAST( ifnull((INV.OpenRestockQuantity / INV.IssueConversionFactor), 0) AS INT) AS OpenRestockQuantity,
            CAST( ifnull((INV.OpenIssueQuantity / INV.IssueConversionFactor), 0) AS INT) AS OpenIssueQuantity,
            CAST( ifnull((INV.OpenTransferQuantityIn / INV.IssueConversionFactor), 0) AS INT) AS OpenTransferQuantityIn,
            CAST( ifnull((INV.OpenTransferQuantityOut / INV.IssueConversionFactor), 0) AS INT) AS OpenTransferQuantityOut,
            SIM.Quantity as ReqQty,
            P.Amount AS Price, CTS.ID AS IssueUOMID, CTS.Name AS IssueUOMName, CTS.Code As IssueUOMCode, IL.mnemonic as Mnemonic,  IL.name as LocationName,  IL.LocationType
            FROM ServiceItem SI 
            INNER JOIN PriceBookItem BPIS ON BPIS.ID = SI.PriceBookItemId
            INNER JOIN ServiceItemMaterial SIM ON SIM.ServiceItemID = SI.ID
            INNER JOIN MaterialItem MI ON MI.ID = SIM.MaterialItemID
            INNER JOIN PriceBookItem PBI ON PBI.ID = MI.PriceBookItemId
            INNER JOIN Item I ON I.ID = MI.ItemID
            LEFT OUTER JOIN PricebookItemPrice P ON P.PriceBookItemID = PBI.ID
            LEFT OUTER JOIN FS_Inventory INV ON INV.ItemID = I.ID
            LEFT OUTER JOIN LocationStock IL ON IL.LocationId = INV.InventoryLocationID
            LEFT OUTER JOIN FS_CodeTypeSystem CTS ON CTS.ID = INV.IssueUOMID
            LEFT OUTER JOIN ProductCategory CAT ON CAT.ID = PBI.CategoryID
            WHERE BPIS.ID IN (@InCondition)
            UNION ALL
            SELECT  MI.ID , I.ID as ItemID , I.ItemNumber, I.ShortDescription, I.LongDescription, I.Notes AS Note, I.StandardCost, I.RestrictedIssue, I.Returnable, I.ImagePath, I.OriginalImageFilePath,
            PBI.ID AS PriceBookItemId, PBI.IsFrequentlyUsed,PBI.CategoryID, PBI.CategoryPath, PBI.IsDescriptionEditAllowed, INV.InventoryLocationID AS LocationID,   ifnull((INV.Quantity / INV.IssueConversionFactor),0) AS Quantity,
            INV.IsBinAssigned,
            CAST( ifnull((INV.Critical/INV.IssueConversionFactor),0) AS INT) AS Critical,
            CAST( ifnull((INV.Min / INV.IssueConversionFactor), 0) AS INT) AS Min,
            CAST( ifnull((INV.Max / INV.IssueConversionFactor), 0) AS INT) AS Max,
            CAST( ifnull((INV.ROQ / INV.IssueConversionFactor), 0) AS INT) AS ROQ,
            CAST( ifnull((INV.OpenRestockQuantity / INV.IssueConversionFactor), 0) AS INT) AS OpenRestockQuantity,
            CAST( ifnull((INV.OpenIssueQuantity / INV.IssueConversionFactor), 0) AS INT) AS OpenIssueQuantity,
            CAST( ifnull((INV.OpenTransferQuantityIn / INV.IssueConversionFactor), 0) AS INT) AS OpenTransferQuantityIn,
            CAST( ifnull((INV.OpenTransferQuantityOut / INV.IssueConversionFactor), 0) AS INT) AS OpenTransferQuantityOut,
            0 as ReqQty,
            P.Amount AS Price, CTS.ID AS IssueUOMID, CTS.Name AS IssueUOMName, CTS.Code As IssueUOMCode, IL.mnemonic as Mnemonic,  IL.name as LocationName,  IL.LocationType
            FROM Item I  LEFT OUTER JOIN FS_Inventory INV ON INV.ItemID = I.ID
            LEFT OUTER JOIN LocationStock IL ON IL.LocationId = INV.InventoryLocationID
            LEFT OUTER JOIN FS_CodeTypeSystem CTS ON CTS.ID = INV.IssueUOMID
            LEFT OUTER JOIN MaterialItem MI ON MI.ItemID = I.ID 
            LEFT OUTER JOIN PriceBookItem PBI ON PBI.ID = MI.PriceBookItemID
            LEFT OUTER JOIN ProductCategory CAT ON CAT.ID = PBI.CategoryID
            LEFT OUTER JOIN PricebookItemPrice P ON P.PriceBookItemID = PBI.ID
            WHERE PBI.ID IN (@InCondition)";

        public static string PriceBookSelectorQuery = @"
            WITH TEMP_CATS (ID, Name, ImagePath, IsVisible, SortOrder, isdeleted, IsImageStored, OriginalImageFilePath, Level, ParentID) AS (SELECT
        * 
    FROM
        ProductCategory CAT 
    WHERE
        CAT.IsDeleted = 0 
        @InCondition)
    Select
    * 
    FROM
        (SELECT
            PBI.ID AS PriceBookItemID,
            PBI.IsPriceEditAllowed,
            PBI.IsDescriptionEditAllowed,
            PBI.IsDiscountExcluded,
            PBI.IsAgreementExcluded,
            PBI.IsTaxable,
            PBI.IsFrequentlyUsed,
            P.Amount AS Price,
            P.Amount AS StandardPrice,
            I.ID AS ItemID,
            I.ItemNumber,
            I.ShortDescription AS Description,
            CAT.ID AS CategoryID,
            IA.Value AS ItemAliasVal,
            I.Notes,
            I.ImagePath AS ImageUrl,
            I.OriginalImageFilePath AS OriginalImageFilePath,
            NULL AS Quantity,
            ifnull((INV.Quantity / INV.IssueConversionFactor),
            0) AS QOH,
            INV.InventoryLocationID AS LocationID,
            CAT.ParentID AS ParentID,
            1 AS ItemType,
            PBI.CategoryPath AS CategoryPath,
            CTS.ID AS IssueUOMID,
            CTS.Name AS IssueUOMName,
            ifnull(CTS.Code,
            '') AS IssueUOMCode 
        FROM
            PricebookItem PBI 
        INNER JOIN
            TEMP_CATS CAT 
                ON CAT.ID = PBI.CategoryID 
        INNER JOIN
            MaterialItem MI 
                ON MI.PriceBookItemID = PBI.ID 
        INNER JOIN
            Item I 
                ON I.ID = MI.ItemID 
                AND I.IsDeleted = 0 
        Inner JOIN
            PricebookItemPrice P 
                ON P.PriceBookItemID = PBI.ID 
                AND P.IsDeleted = 0 
	 INNER JOIN 
	       PriceBucket PB 
		   ON PB.ID = P.PriceBucketID            
                 AND PB.Name = 'Standard'            
                 AND PB.IsDeleted = 0
        LEFT OUTER JOIN
            FS_Inventory INV 
                ON INV.ItemID = I.ID 
                AND INV.IsDeleted = 0 
                AND INV.InventoryLocationID = '@LocationId' 
        LEFT OUTER JOIN
            FS_CodeTypeSystem CTS 
                ON CTS.ID = INV.IssueUOMID 
        LEFT OUTER JOIN
            ItemAlias IA 
                ON IA.ItemId = I.ID 
                AND IA.IsDeleted = 0 
        UNION
        ALL SELECT
            PBI.ID AS PriceBookItemID,
            PBI.IsPriceEditAllowed,
            PBI.IsDescriptionEditAllowed,
            PBI.IsDiscountExcluded,
            PBI.IsAgreementExcluded,
            PBI.IsTaxable,
            PBI.IsFrequentlyUsed,
            P.Amount AS Price,
            P.Amount AS StandardPrice,
            SI.ID AS ItemID,
            SI.ItemNumber,
            SI.Description,
            CAT.ID AS CategoryID,
            NULL AS ItemAliasVal,
            SI.Note AS Notes,
            SI.ImagePath AS ImageUrl,
            SI.OriginalImageFilePath AS OriginalImageFilePath,
            0 AS Quantity,
            0 AS QOH,
            NULL AS LocationID,
            CAT.ParentID AS ParentID,
            3 AS ItemType,
            PBI.CategoryPath AS CategoryPath,
            NULL AS IssueUOMID,
            '' AS IssueUOMName,
            '' AS IssueUOMCode 
        FROM
            PricebookItem PBI 
        INNER JOIN
            TEMP_CATS CAT 
                ON CAT.ID = PBI.CategoryID 
        INNER JOIN
            ServiceItem SI 
                ON SI.PriceBookItemID = PBI.ID 
        LEFT OUTER JOIN
            PricebookItemPrice P 
                ON P.PriceBookItemID = PBI.ID 
                AND P.PriceBucketID IN (SELECT ID FROM PriceBucket WHERE Name = 'Standard' AND IsDeleted = 0)
	    LEFT OUTER JOIN 
	       PriceBucket PB 
		   ON PB.ID = P.PriceBucketID            
                 AND PB.Name = 'Standard'            
                 AND PB.IsDeleted = 0		
        UNION
        ALL SELECT
            PBI.ID AS PriceBookItemID,
            PBI.IsPriceEditAllowed,
            PBI.IsDescriptionEditAllowed,
            PBI.IsDiscountExcluded,
            PBI.IsAgreementExcluded,
            PBI.IsTaxable,
            PBI.IsFrequentlyUsed,
            P.Amount AS Price,
            P.Amount AS StandardPrice,
            LI.ID AS ItemID,
            LI.ItemNumber,
            LI.Description,
            CAT.ID AS CategoryID,
            NULL AS ItemAliasVal,
            LI.Note AS Notes,
            '' AS ImageUrl,
            '' AS OriginalImageFilePath,
            0 AS Quantity,
            0 AS QOH,
            NULL AS LocationID,
            CAT.ParentID AS ParentID,
            2 AS ItemType,
            PBI.CategoryPath AS CategoryPath,
            NULL AS IssueUOMID,
            '' AS IssueUOMName,
            '' AS IssueUOMCode 
        FROM
            PricebookItem PBI 
        INNER JOIN
            TEMP_CATS CAT 
                ON CAT.ID = PBI.CategoryID 
        INNER JOIN
            LaborItem LI 
                ON LI.PriceBookItemID = PBI.ID 
        LEFT OUTER JOIN
            PricebookItemPrice P 
                ON P.PriceBookItemID = PBI.ID
                AND P.PriceBucketID IN (SELECT ID FROM PriceBucket WHERE Name = 'Standard' AND IsDeleted = 0)
	    LEFT OUTER JOIN 
	       PriceBucket PB 
		   ON PB.ID = P.PriceBucketID            
                 AND PB.Name = 'Standard'            
                 AND PB.IsDeleted = 0
        UNION
        ALL SELECT
            PBI.ID AS PriceBookItemID,
            PBI.IsPriceEditAllowed,
            PBI.IsDescriptionEditAllowed,
            PBI.IsDiscountExcluded,
            PBI.IsAgreementExcluded,
            PBI.IsTaxable,
            PBI.IsFrequentlyUsed,
            P.Amount AS Price,
            P.Amount AS StandardPrice,
            SAI.ID AS ItemID,
            SAI.ItemNumber,
            SAI.Description,
            CAT.ID AS CategoryID,
            NULL AS ItemAliasVal,
            SAI.Note AS Notes,
            SAI.ImagePath AS ImageUrl,
            SAI.OriginalImageFilePath AS OriginalImageFilePath,
            0 AS Quantity,
            0 AS QOH,
            NULL AS LocationID,
            CAT.ParentID AS ParentID,
            4 AS ItemType,
            PBI.CategoryPath AS CategoryPath,
            NULL AS IssueUOMID,
            '' AS IssueUOMName,
            '' AS IssueUOMCode 
        FROM
            PricebookItem PBI 
        INNER JOIN
            TEMP_CATS CAT 
                ON CAT.ID = PBI.CategoryID 
        INNER JOIN
            ServiceAgreementItem SAI 
                ON SAI.PriceBookItemID = PBI.ID 
        LEFT OUTER JOIN
            PricebookItemPrice P 
                ON P.PriceBookItemID = PBI.ID
                AND P.PriceBucketID IN (SELECT ID FROM PriceBucket WHERE Name = 'Standard' AND IsDeleted = 0)
	    LEFT OUTER JOIN 
	       PriceBucket PB 
		   ON PB.ID = P.PriceBucketID            
                 AND PB.Name = 'Standard'            
                 AND PB.IsDeleted = 0
        ) ";

        public static string PriceBookSelectorViewQuery = $@"
              WITH TEMP_CATS (ID, Name, ImagePath, IsVisible, SortOrder, isdeleted, IsImageStored, OriginalImageFilePath, Level, ParentID)
                    AS 
            (       
	            SELECT * FROM ProductCategory CAT
	            WHERE CAT.IsDeleted = 0
	            @InCondition
            )

            SELECT * FROM V_PricebookSelector Where LocationID = '@LocationId'";

        /// <summary>
        /// Returns each listed item's stock per inventory location, in issue units: Quantity
        /// divided by IssueConversionFactor, or 0 when the factor is zero or no inventory exists.
        /// The LEFT joins keep an item with no FS_Inventory row as a single row with NULL location
        /// and unit fields. An item stocked at three locations gives three rows.
        /// </summary>
        public static string GetInventoryForMaterialItems = $@"       
            SELECT I.ID AS ItemID, INV.InventoryLocationID AS LocationID,  ifnull((INV.Quantity / INV.IssueConversionFactor),0) AS Quantity , INV.IsBinAssigned,
            L.Name as LocationName, L.LocationType,L.Mnemonic,
            CTS.ID AS IssueUOMID, CTS.Name AS IssueUOMName, CTS.Code As IssueUOMCode
            FROM Item I 
		    LEFT Outer JOIN	FS_Inventory INV ON I.ID = INV.ItemId
            LEFT OUTER JOIN LocationStock L ON L.LocationId = INV.InventoryLocationID
            LEFT OUTER JOIN FS_CodeTypeSystem CTS ON CTS.ID = INV.IssueUOMID 
            Where I.ID IN (@InCondition)";

        /// <summary>
        /// Base SELECT for the material selector, with the same columns and unit conversion as
        /// V_MaterialSelector plus a join to non-deleted ItemAlias rows, so that
        /// MaterialScanSearchQuery can test IA.Value. It has no WHERE; the fragments below supply
        /// one and use the aliases IL, PBI and IA defined here. The alias join is one-to-many, so a
        /// material with two aliases and one inventory row comes back as two identical rows.
        /// </summary>
        public static string GetMaterialItemsBaseQuery = $@"
            SELECT MI.ID,
						I.ID as ItemID,
						I.ItemNumber,
						I.ShortDescription,
						I.LongDescription,
						I.Notes AS Note,
						I.StandardCost,
						I.RestrictedIssue,
						I.Returnable,
						I.ImagePath,
						I.OriginalImageFilePath,
                        I.PreferredSuplier,
                        I.PreferredSuplierItem,
						PBI.ID AS PriceBookItemId,
						PBI.IsFrequentlyUsed,
						PBI.CategoryID,
						PBI.CategoryPath,
						PBI.IsDescriptionEditAllowed,
						INV.InventoryLocationID AS LocationID,
						INV.IsBinAssigned,
						ifnull((INV.Quantity / INV.IssueConversionFactor),0) AS Quantity,
						CAST( ifnull((INV.Critical/INV.IssueConversionFactor),0) AS INT) AS Critical,
						CAST( ifnull((INV.Min / INV.IssueConversionFactor), 0) AS INT) AS Min,
						CAST( ifnull((INV.Max / INV.IssueConversionFactor), 0) AS INT) AS Max,
						CAST( ifnull((INV.ROQ / INV.IssueConversionFactor), 0) AS INT) AS ROQ,
						CAST( ifnull((INV.OpenRestockQuantity / INV.IssueConversionFactor), 0) AS INT) AS OpenRestockQuantity,
						CAST( ifnull((INV.OpenIssueQuantity / INV.IssueConversionFactor), 0) AS INT) AS OpenIssueQuantity,
						CAST( ifnull((INV.OpenTransferQuantityIn / INV.IssueConversionFactor), 0) AS INT) AS OpenTransferQuantityIn,
						CAST( ifnull((INV.OpenTransferQuantityOut / INV.IssueConversionFactor), 0) AS INT) AS OpenTransferQuantityOut,
						0 as ReqQty,
						IL.mnemonic as Mnemonic,
						IL.name as LocationName,
						IL.LocationType,
						CTS.ID AS IssueUOMID,
						CTS.Name AS IssueUOMName,
						CTS.Code As IssueUOMCode
			FROM MaterialItem MI
			LEFT OUTER JOIN Item I ON MI.ItemID = I.ID
			LEFT OUTER JOIN PriceBookItem PBI ON MI.PriceBookItemID = PBI.ID
		    LEFT OUTER JOIN FS_Inventory INV ON MI.ItemID = INV.ItemID
			LEFT OUTER JOIN LocationStock IL ON INV.InventoryLocationID = IL.LocationId
			LEFT OUTER JOIN FS_CodeTypeSystem CTS ON INV.IssueUOMID = CTS.ID
            LEFT OUTER JOIN ItemAlias IA ON IA.ItemId = I.ID  AND IA.IsDeleted = 0";

        /// <summary>
        /// WHERE fragment for frequently used materials at one location. The doubled braces become
        /// {0}, the format slot for the location id. Filtering on IL after the outer joins keeps
        /// only materials with an inventory row at that location.
        /// </summary>
        public static string GetMaterialSelectorFrequentlyUsedItems = $@" Where IL.LocationID = '{{0}}'  AND PBI.IsFrequentlyUsed = '1'";

        public static string GetHiearichyMaterialItems = $@" Where IL.LocationID = '{{0}}' AND PBI.CategoryID IN (@InCondition)";

        /// <summary>
        /// Search fragment starting with AND, so it fits only after one of the Where fragments. It
        /// uses SQLite's like(pattern, value, escape) with '\' as the escape character, and the
        /// backslash sits just before {1}, so the first character of the search text matches
        /// literally. For the text %ab the pattern becomes %\%ab%, which finds values containing
        /// '%ab' rather than any 'ab'. Slot {1} pairs with fragments whose {0} is the location.
        /// </summary>
        public static string MaterialSearchQuery = $@" AND
            (LIKE('%\{{1}}%', Lower(ItemNumber), '\')=1 OR LIKE('%\{{1}}%',Lower(ShortDescription), '\')=1)";

        /// <summary>
        /// Exact-match fragment for scanned codes at one location ({0}). Lower is applied only to
        /// the columns, so {1} must already be lowercase: a stored ABC-1 becomes abc-1 and never
        /// equals ABC-1. Matching any alias relies on the ItemAlias join in
        /// GetMaterialItemsBaseQuery.
        /// </summary>
        public static string MaterialScanSearchQuery = $@" Where IL.LocationID = '{{0}}'  AND
            (Lower(ItemNumber) = '{{1}}' OR Lower(IA.Value) = '{{1}}')";

        /// <summary>
        /// Counts rows over the same joins as GetMaterialItemsBaseQuery without ItemAlias, giving
        /// one row per material and inventory row. With no IA alias it can take the Where fragments
        /// that use IL and PBI, but not MaterialScanSearchQuery.
        /// </summary>
        public static string MaterialsCountBaseQuery = $@"SELECT Count(*)
			FROM MaterialItem MI
			LEFT OUTER JOIN Item I ON MI.ItemID = I.ID
			LEFT OUTER JOIN PriceBookItem PBI ON MI.PriceBookItemID = PBI.ID
		    LEFT OUTER JOIN FS_Inventory INV ON MI.ItemID = INV.ItemID
			LEFT OUTER JOIN LocationStock IL ON INV.InventoryLocationID = IL.LocationId
			LEFT OUTER JOIN FS_CodeTypeSystem CTS ON INV.IssueUOMID = CTS.ID ";

        /// <summary>
        /// WHERE fragment on a column of the price book selector result; it has no location or
        /// search slot.
        /// </summary>
        public static string PricebookSelectorFrequentlyUsedItems = $@" Where IsFrequentlyUsed = '1'";

        /// <summary>
        /// Search fragment beginning with AND for use after PricebookSelectorFrequentlyUsedItems.
        /// It escapes the first character of {0} the same way MaterialSearchQuery does and tests
        /// ItemNumber and Description.
        /// </summary>
        public static string PricebookFrequentlyUsedSearch = $@" AND
            (LIKE('%\{{0}}%', Lower(ItemNumber), '\')=1 OR LIKE('%\{{0}}%',Lower(Description), '\')=1)";

        /// <summary>
        /// Standalone WHERE form of PricebookFrequentlyUsedSearch for searching all price book
        /// rows, with {0} as the search text.
        /// </summary>
        public static string PricebookSearchQuery = $@" Where
            (LIKE('%\{{0}}%', Lower(ItemNumber), '\')=1 OR LIKE('%\{{0}}%',Lower(Description), '\')=1)";

        /// <summary>
        /// Exact match on item number or alias in the price book result; {0} must be lowercase to
        /// match. Only material rows carry an ItemAliasVal, so a scanned alias can match only
        /// materials. The OR is not parenthesized, so an AND appended after it binds to the alias
        /// test alone.
        /// </summary>
        public static string PricebookScanSearchQuery = $@"  Where Lower(ItemNumber) = '{{0}}' OR Lower(ItemAliasVal) = '{{0}}'";

        /// <summary>
        /// Loads one piece of equipment by id ({0}) with its category and manufacturer names. The
        /// LEFT joins return the equipment even when either lookup row is missing, leaving that
        /// name NULL.
        /// </summary>
        public static string GetEquipmentsModelWithEquipmentID = $@"       
            SELECT e.ID, e.IsActive,e.JobSiteID  ,e.IsPreviouslyLinked, e.PriceBookID,e.ManufacturerID,e.ModelNumber,e.SerialNumber,e.CategoryID,
            e.InstallDate,e.InstalledByID,e.Size,e.Location,e.ApproximateYear,e.Note,e.isdeleted as IsDeleted ,
            e.DeleteDate, ec.Name AS EquipmentCategoryType,em.Name AS ManufacturerName
            FROM Equipment e
            LEFT OUTER JOIN EquipmentCategory ec ON e.CategoryID = ec.ID
            LEFT OUTER JOIN EquipmentManufacturers em ON e.ManufacturerID = em.ID
            WHERE e.ID='{{0}}'";

        /// <summary>
        /// Same columns and joins as GetEquipmentsModelWithEquipmentID, but returns every equipment
        /// row of the job site in {0}. Nothing filters isdeleted here, so deleted rows come back
        /// too.
        /// </summary>
        public static string GetEquipmentsModel = $@"       
            SELECT e.ID, e.IsActive,e.JobSiteID  ,e.IsPreviouslyLinked, e.PriceBookID,e.ManufacturerID,e.ModelNumber,e.SerialNumber,e.CategoryID,
            e.InstallDate,e.InstalledByID,e.Size,e.Location,e.ApproximateYear,e.Note,e.isdeleted as IsDeleted ,
            e.DeleteDate, ec.Name AS EquipmentCategoryType,em.Name AS ManufacturerName
            FROM Equipment e
            LEFT OUTER JOIN EquipmentCategory ec ON e.CategoryID = ec.ID
            LEFT OUTER JOIN EquipmentManufacturers em ON e.ManufacturerID = em.ID
            WHERE e.JobSiteID='{{0}}'";

        public static string GetWarrantiesForEquipments = $@"       
            SELECT EW.ID, EW.InstallDate , EW.EquipmentID, 
            EW.WarrantyTypeID , EW.ExpirationDate,EW.CreateDate,
            EW.ModifyDate , EW.isdeleted as IsDeleted , EW.DeleteDate 
            FROM EquipmentWarranty EW 
            Where EquipmentID IN (@InCondition)";

        /// <summary>
        /// Returns the links between service agreements and the listed equipment ids, reusing the
        /// alias EW from the warranty query.
        /// </summary>
        public static string GetServiceAgreementsForEquipments = $@"       
            SELECT EW.ID, EW.ServiceAgreementID , EW.EquipmentID, 
             EW.isdeleted as IsDeleted , EW.DeleteDate 
            FROM ServiceAgreementEquipment EW 
            Where EquipmentID IN (@InCondition)";

        /// <summary>
        /// Returns warranty types that are active and have no DeleteDate, with the duration unit's
        /// name and code. A type without a matching duration type still appears, with NULL names.
        /// </summary>
        public static string GetActiveWarrantiesModel = $@"
        SELECT e.ID, e.CompanyID, e.Name  , e.Description, e.DurationTypeID, e.DurationValue, e.LifetimeWarranty, e.UsedInID,
            e.Active, e.DeleteDate, ec.Name as DurationType, ec.Code as  DurationCode
            FROM WarrantyTypes e
            LEFT OUTER JOIN FS_CodeTypeSystem ec ON e.DurationTypeID = ec.ID
            WHERE e.Active = '1' and e.DeleteDate is null";

        /// <summary>
        /// Same shape as GetActiveWarrantiesModel but with no WHERE, so inactive and deleted
        /// warranty types are included.
        /// </summary>
        public static string GetAllWarrantiesModel = $@"
        SELECT e.ID, e.CompanyID, e.Name  , e.Description, e.DurationTypeID, e.DurationValue, e.LifetimeWarranty, e.UsedInID,
            e.Active, e.DeleteDate, ec.Name as DurationType, ec.Code as  DurationCode
            FROM WarrantyTypes e
            LEFT OUTER JOIN FS_CodeTypeSystem ec ON e.DurationTypeID = ec.ID";

        /// <summary>
        /// Returns the service agreements of one job site ({0}), oldest EffectiveDate first. The
        /// inner join drops any agreement whose ServiceAgreementItemID has no matching item, and
        /// ItemNumber comes from that item.
        /// </summary>
        public static string GetServiceAgreementModel = $@"       
            SELECT S.ID, S.AgreementID,S.JobSiteID ,S.Discount, S.CategoryPath, S.ServiceAgreementItemID, S.ItemNote, S.ItemDescription, S.Interval, S.ItemPrice, S.ItemFeaturesAndBenifits, S.EffectiveDate, S.ExpirationDate, SI.ItemNumber
            FROM ServiceAgreement S
            INNER JOIN ServiceAgreementItem SI ON S.ServiceAgreementItemID = SI.ID
            WHERE S.JobsiteID='{{0}}'
            ORDER BY S.EffectiveDate";

        /// <summary>
        /// Maps one ServiceAgreementItem ({0}) onto the field names of GetServiceAgreementModel,
        /// such as ItemNumber as AgreementID and Note as ItemNote. CategoryPath comes from its
        /// price book item when one exists.
        /// </summary>
        public static string GetServiceAgreementItemModel = $@"       
            SELECT SI.ID AS ServiceAgreementItemID, SI.Discount, SI.ItemNumber AS AgreementID, SI.Description AS ItemDescription, SI.Note AS ItemNote, SI.FeaturesAndBenefits AS ItemFeaturesAndBenifits, 
            PBI.CategoryPath
		    FROM ServiceAgreementItem SI
			LEFT OUTER JOIN PriceBookItem PBI ON SI.PriceBookItemID = PBI.ID
			WHERE SI.ID = '{{0}}'";

        public static string GetServiceAgreementItemsByID = "SELECT * from ServiceAgreementItem WHERE Id IN (@InCondition)";

        /// <summary>
        /// Lists selected category links for every service agreement item, with the item's number
        /// and discount. The LEFT join keeps a selected link whose item is missing, with NULL
        /// number and discount.
        /// </summary>
        public static string SelectedCategoriesForAllServiceAgreements = $@"Select SAIC.ServiceAgreementItemId, SAIC.CategoryID ,SAI.ItemNumber, SAI.Discount
                                                                        FROM ServiceAgreementItemCategory  SAIC
                                                                        Left OUTER JOIN ServiceAgreementItem SAI ON SAIC.ServiceAgreementItemId = SAI.ID 
                                                                        Where SAIC.IsSelected = '1'";

        /// <summary>
        /// Like GetServiceAgreementItemModel, but adds ItemPrice and the interval name from
        /// IntervalTypeID. The price join has no bucket filter, so an item whose price book entry
        /// has prices in two buckets comes back as two rows.
        /// </summary>
        public static string GetServiceAgreement = $@"       
                 SELECT SI.ID AS ServiceAgreementItemID, SI.Discount, SI.ItemNumber AS AgreementID, SI.Description AS ItemDescription, SI.Note AS ItemNote, SI.FeaturesAndBenefits AS ItemFeaturesAndBenifits, P.Amount AS ItemPrice, PBI.CategoryPath, CTS.Name AS Interval
                 FROM ServiceAgreementItem SI
                 LEFT OUTER JOIN PriceBookItem PBI ON SI.PriceBookItemID = PBI.ID
                 LEFT OUTER JOIN PricebookItemPrice P ON P.PriceBookItemID = PBI.ID
                 LEFT OUTER JOIN FS_CodeTypeSystem CTS ON CTS.ID = SI.IntervalTypeID
                 WHERE SI.ID = '{{0}}'";

        public static string GetServiceAgreementItem = $@"
        WITH TEMP_CATS (ID, Name, ImagePath, IsVisible, SortOrder, isdeleted, IsImageStored, OriginalImageFilePath, Level, ParentID) AS (SELECT
            * 
        FROM
            ProductCategory CAT 
        WHERE
            CAT.IsDeleted = 0)
        Select
        * 
        FROM
            (
            SELECT
                PBI.ID AS PriceBookItemID,
                PBI.IsPriceEditAllowed,
                PBI.IsDescriptionEditAllowed,
                PBI.IsDiscountExcluded,
                PBI.IsAgreementExcluded,
                PBI.IsTaxable,
                PBI.IsFrequentlyUsed,
                P.Amount AS Price,
                P.Amount AS StandardPrice,
                SAI.ID AS ItemID,
                SAI.ItemNumber,
                SAI.Description,
                CAT.ID AS CategoryID,
                NULL AS ItemAliasVal,
                SAI.Note AS Notes,
                SAI.ImagePath AS ImageUrl,
                SAI.OriginalImageFilePath AS OriginalImageFilePath,
                0 AS Quantity,
                0 AS QOH,
                NULL AS LocationID,
                CAT.ParentID AS ParentID,
                4 AS ItemType,
                PBI.CategoryPath AS CategoryPath,
                NULL AS IssueUOMID,
                '' AS IssueUOMName,
                '' AS IssueUOMCode 
            FROM
                PricebookItem PBI 
            INNER JOIN
                TEMP_CATS CAT 
                    ON CAT.ID = PBI.CategoryID 
            INNER JOIN
                ServiceAgreementItem SAI 
                    ON SAI.PriceBookItemID = PBI.ID 
            LEFT OUTER JOIN
                PricebookItemPrice P 
                    ON P.PriceBookItemID = PBI.ID
                    AND P.PriceBucketID IN (SELECT ID FROM PriceBucket WHERE Name = 'Standard' AND IsDeleted = 0)
	        LEFT OUTER JOIN 
	           PriceBucket PB 
		       ON PB.ID = P.PriceBucketID            
                     AND PB.Name = 'Standard'            
                     AND PB.IsDeleted = 0
            WHERE SAI.ID = '@ServiceAgreementItemID')";

        /// <summary>
        /// Returns estimate lines joined to their price book entry and type-specific item, with the
        /// ItemType codes of PriceBookSelectorQuery (1 material, 3 service, 2 labor, 4 service
        /// agreement). Each branch inner-joins, so a line appears only in branches whose item kind
        /// exists for its price book item. StandardPrice repeats OriginalPrice, and TotalPrice is
        /// the stored Total. No WHERE limits rows to one ticket; TicketID comes with each row.
        /// </summary>
        public static string GetEstimateOptionItems = $@"
                    SELECT TI.ID, TI.TicketID, TI.LineCounter, TI.Description, TI.Price, TI.AgreementPrice, TI.ServiceAgreementID,TI.IsUsedToOverridePrice , TI.OriginalPrice , TI.OriginalPrice AS StandardPrice, TI.Quantity, TI.Total AS TotalPrice, TI.Note, 
                    1 AS ItemType, TI.PriceBookItemID, I.ImagePath, I.OriginalImageFilePath, I.ID AS ItemID, I.ItemNumber,
                    PBI.IsPriceEditAllowed, PBI.CategoryID, PBI.CategoryPath, PBI.IsDescriptionEditAllowed, PBI.IsDiscountExcluded, PBI.IsAgreementExcluded, PBI.IsTaxable, NULL AS IssueUOMID,
                    NULL AS IssueUOMName, NULL IssueUOMCode
                    FROM EstimatePriceBookItem TI                   
                    INNER JOIN PricebookItem PBI ON PBI.ID = TI.PriceBookItemID
                    INNER JOIN MaterialItem MI ON MI.PriceBookItemId = PBI.ID
                    INNER JOIN Item I ON I.ID = MI.ItemId
                    UNION ALL
                    SELECT TI.ID, TI.TicketID, TI.LineCounter, TI.Description, TI.Price, TI.AgreementPrice, TI.ServiceAgreementID,TI.IsUsedToOverridePrice , TI.OriginalPrice , TI.OriginalPrice AS StandardPrice , TI.Quantity, TI.Total AS TotalPrice, TI.Note, 
                    3 AS ItemType, TI.PriceBookItemId, SI.ImagePath AS ImagePath, SI.OriginalImageFilePath AS OriginalImageFilePath, SI.ID as ItemID, SI.ItemNumber,
                    PBI.IsPriceEditAllowed, PBI.CategoryID, PBI.CategoryPath, PBI.IsDescriptionEditAllowed, PBI.IsDiscountExcluded, PBI.IsAgreementExcluded, PBI.IsTaxable, NULL AS IssueUOMID,
                    NULL AS IssueUOMName, NULL IssueUOMCode
                    FROM EstimatePriceBookItem TI 
                    INNER JOIN PricebookItem PBI ON PBI.ID = TI.PriceBookItemID
                    INNER JOIN ServiceItem SI ON SI.PriceBookItemId = PBI.ID
                    UNION ALL
                    SELECT TI.ID, TI.TicketID, TI.LineCounter, TI.Description, TI.Price, TI.AgreementPrice, TI.ServiceAgreementID,TI.IsUsedToOverridePrice , TI.OriginalPrice , TI.OriginalPrice AS StandardPrice , TI.Quantity, TI.Total AS TotalPrice, TI.Note, 
                    2 AS ItemType, TI.PriceBookItemId, '' AS ImagePath, '' AS OriginalImageFilePath, LI.ID as ItemID, LI.ItemNumber,
                    PBI.IsPriceEditAllowed, PBI.CategoryID, PBI.CategoryPath, PBI.IsDescriptionEditAllowed, PBI.IsDiscountExcluded, PBI.IsAgreementExcluded, PBI.IsTaxable, NULL AS IssueUOMID,
                    NULL AS IssueUOMName, NULL IssueUOMCode
                    FROM EstimatePriceBookItem TI 
                    INNER JOIN PricebookItem PBI ON PBI.ID = TI.PriceBookItemID
                    INNER JOIN LaborItem LI ON LI.PriceBookItemId = PBI.ID
                    UNION ALL
                    SELECT TI.ID, TI.TicketID, TI.LineCounter, TI.Description, TI.Price, TI.AgreementPrice, TI.ServiceAgreementID,TI.IsUsedToOverridePrice , TI.OriginalPrice , TI.OriginalPrice AS StandardPrice , TI.Quantity, TI.Total AS TotalPrice, TI.Note, 
                    4 AS ItemType, TI.PriceBookItemId, SAI.ImagePath AS ImagePath, SAI.OriginalImageFilePath AS OriginalImageFilePath, SAI.ID as ItemID, SAI.ItemNumber,
                    PBI.IsPriceEditAllowed, PBI.CategoryID, PBI.CategoryPath, PBI.IsDescriptionEditAllowed, PBI.IsDiscountExcluded, PBI.IsAgreementExcluded, PBI.IsTaxable, NULL AS IssueUOMID,
                    NULL AS IssueUOMName, NULL IssueUOMCode
                    FROM EstimatePriceBookItem TI 
                    INNER JOIN PricebookItem PBI ON PBI.ID = TI.PriceBookItemID
                    INNER JOIN ServiceAgreementItem SAI ON SAI.PriceBookItemID = TI.PriceBookItemID";

        /// <summary>
        /// Returns the estimates of one job site ({0}) that have no origin work ticket, with the
        /// status name from FS_CodeTypeSystem.
        /// </summary>
        public static string GetEstimatesForJobSite = $@"       
                    Select  E.ID, E.EstimateNo , E.Description , E.OriginWorkTicketID ,E.JobSiteId , E.Total , E.CreatedDate, CTS.Name as Status
                    FROM Estimate E
                    LEFT OUTER JOIN FS_CodeTypeSystem CTS ON CTS.ID = E.StatusID
                    WHERE E.JobSiteID = '{{0}}' AND E.OriginWorkTicketID is NULL";


        /// <summary>
        /// Returns the estimates created from the work ticket whose id fills {0}, whatever their
        /// job site.
        /// </summary>
        public static string GetEstimatesForWorkOrder = $@"       
                 Select  E.ID, E.EstimateNo , E.Description , E.OriginWorkTicketID ,E.JobSiteId , E.Total , E.CreatedDate, CTS.Name as Status
                    FROM Estimate E
                    LEFT OUTER JOIN FS_CodeTypeSystem CTS ON CTS.ID = E.StatusID
                    WHERE  E.OriginWorkTicketID = '{{0}}'";



    }
}
