/*
 * Persists product categories and reads them back as flat lists, name-sorted selections or
 * parent/child trees. Save upserts incoming categories and marks their images as not yet stored,
 * and UpdateImagePath later records the stored path and sets IsImageStored. The hierarchy readers
 * share one recursive walk over ParentID: GetCategoryWithChildrenTreeAsList collects a category
 * with its descendants, GetCategoyWithChildrenIDList reduces that to distinct IDs, and
 * GetCategoriesHierarichally filters by those IDs. GetCategoryTreeAsList instead links each node's
 * ProductCategories in place, and GetServiceAgreementCategory runs raw SQL through the
 * repository's db connection.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using EvleLio.Entity.FS;
using System.Threading.Tasks;
using EvleLio.Utils;
using EvleLio.Extension;
using EvleLio.Utils.Connection;

namespace EvleLio.DatabaseService.FS
{
    public class ProductCategoryService : Repository<ProductCategory>
    {

        public async Task Save(List<ProductCategory> productCategories)
        {
            //set original image value to image path.First time it will be same.
            productCategories?.ForEach(item =>
            {
                // OriginalImageFilePath keeps the incoming path, because UpdateImagePath later
                // overwrites ImagePath only, so the original survives after the image is stored.
                item.OriginalImageFilePath = item.ImagePath;
            });

            var categories = await Get(DBType.Default);


            // When nothing is stored yet, all incoming rows go in one bulk insert; otherwise each
            // one is matched by ID against the stored list and inserted or updated.
            if (categories?.Count <= 0)
            {
                await InsertAll(productCategories, DBType.Default);
            }
            else
            {

                for (int i = 0; i < productCategories.Count; i++)
                {
                    var category = categories.FirstOrDefault(x => x.ID == productCategories[i].ID);
                    if (category == null)
                    {
                        await Insert(productCategories[i], DBType.Default);
                    }
                    else
                    {
                        category.Name = productCategories[i].Name;
                        category.ImagePath = productCategories[i].ImagePath;
                        category.OriginalImageFilePath = productCategories[i].ImagePath;
                        category.IsVisible = productCategories[i].IsVisible;
                        category.SortOrder = productCategories[i].SortOrder;
                        category.IsDeleted = productCategories[i].IsDeleted;
                        // Resetting IsImageStored, together with OriginalImageFilePath above,
                        // marks the image as pending until UpdateImagePath sets the flag back to
                        // true.
                        category.IsImageStored = false;
                        category.Level = productCategories[i].Level;
                        category.ParentID = productCategories[i].ParentID;
                        await Update(category, DBType.Default);
                    }
                }
            }

        }



        //It is used to store the image path of the product category
        public async Task UpdateImagePath(Guid categoryID, string imagePath)
        {
            // An ID with no row is a silent no-op; a found row gets the new path and IsImageStored
            // = true, while OriginalImageFilePath stays as Save set it.
            var srv = await Get(x => x.ID == categoryID, DBType.Default);
            if (srv != null)
            {
                srv.ImagePath = imagePath;
                srv.IsImageStored = true;
                await Update(srv, DBType.Default);
            }
        }

        /// <summary>
        /// Get Categories
        /// </summary>
        /// <param name="parentId">if null, the categories of the given level are returned</param>
        /// <returns></returns>
        public async Task<List<ProductCategory>> GetCategories(Guid? parentId, int level = 2)
        {
            var categories = await Get(DBType.Default);
            // Deleted categories are dropped before either filter, so neither branch can return
            // them.
            categories = categories.Where(x => x.IsDeleted == false).ToList();
            if (parentId != null)
            {
                // With a parent ID the level argument is ignored, and only direct children of that
                // parent are returned, ordered by Name.
                return categories.Where(x => x.ParentID == parentId).OrderBy(x => x.Name).ToList();
            }
            // Without a parent, GetCategories(null) returns every non-deleted level-2 category,
            // sorted by name.
            return categories.Where(x => x.Level == level).OrderBy(x => x.Name).ToList();
        }




        /// <summary>
        /// This  method will get the category list for fieldEquipment>Terminology  Screen
        /// </summary>
        /// <param name="categoryID">current category id</param>
        /// <param name="text">textbox text</param>
        /// <returns></returns>
        public async Task<List<ProductCategory>> GetCategoriesHierarichally(Guid? categoryId, string text)
        {
            var categories = await Get(DBType.Default);
            // The IDs come from the recursive walk and cover the category plus all of its
            // non-deleted descendants. With a null categoryId no row's ID equals null, so the list
            // is empty and this method returns an empty result.
            List<Guid> categoryIds = await DataManager.Instance.ProductCategoryService.GetCategoyWithChildrenIDList(categoryId);

            // Removing the category's own ID leaves only its descendants in the result.
            if (categoryId != null)
                categoryIds?.Remove(categoryId.Value);

            categories = categories.Where(x => categoryIds.Contains(x.ID)).ToList();

            if (!string.IsNullOrEmpty(text))
            {
                // Matching is a case-insensitive substring test on the trimmed text; categories
                // with a null Name never match.
                categories = categories.Where(x => x.Name?.ToLower().Contains(text.Trim().ToLower()) == true).ToList();
            }

            categories = categories.DistinctBy(x => x.ID).ToList();
            //sorting basd on name
            categories = categories.OrderBy(x => x.Name).ToList();
            return categories;
        }






        /// <summary>
        /// Gets category ID's including with children  
        /// </summary>
        /// <param name="categoryID"></param>
        /// <returns></returns>

        public async Task<List<Guid>> GetCategoyWithChildrenIDList(Guid? categoryID)
        {
            var categories = await Get(DBType.Default);
            var tempCategoryLsit = GetCategoryWithChildrenTreeAsList(categories.ToList(), categoryID);

            // An empty list comes back when the category is missing or deleted.
            if (tempCategoryLsit.Count < 1)
                return new List<Guid>();


            List<Guid> categoryIds = new List<Guid>();

            foreach (ProductCategory category in tempCategoryLsit)
            {
                categoryIds.Add(category.ID);
            }


            // The tree walk lists descendants more than once, so Distinct is needed to return each
            // ID a single time.
            return categoryIds.Distinct().ToList();
        }


        /// <summary>
        /// This method will return the category list with its children...
        /// </summary>
        /// <param name="categories"></param>
        /// <param name="categoryID"></param>
        /// <returns></returns>
        public List<ProductCategory> GetCategoryWithChildrenTreeAsList(List<ProductCategory> categories, Guid? categoryID)
        {
            List<ProductCategory> finalCategories = new List<ProductCategory>();

            // Deleted categories count as absent, and because children are filtered the same way,
            // a deleted node cuts off its whole subtree.
            ProductCategory category = categories.FirstOrDefault(c => c.ID == categoryID && c.IsDeleted == false);

            if (category == null)
                return finalCategories;

            finalCategories.Add(category);

            List<ProductCategory> subCategories = categories.Where(c => c.ParentID == categoryID && c.IsDeleted == false).ToList();

            if (subCategories.Count == 0)
                return finalCategories;

            finalCategories.AddRange(subCategories);

            // Each child is also the first entry of its own recursive result, so it appears twice.
            // Example: A with children B and C, and D under B, gives A, B, C, B, D, D, C.
            foreach (var currentCategory in subCategories)
            {
                List<ProductCategory> subCategoyTempList = GetCategoryWithChildrenTreeAsList(categories, currentCategory.ID);

                if (subCategoyTempList.Count > 0)
                {
                    finalCategories.AddRange(subCategoyTempList);
                }
            }

            return finalCategories;
        }

        //getting all categories as list form caegory model entity
        public async Task<IList<ProductCategory>> GetCategoryTreeAsList(int level = 1)
        {

            //  Get all child categories first. 
            var categories = await GetAllWithChildren(x => x.IsDeleted == false, DBType.Default);
            //Get all level 1 categories.assigning child categories based on parent level.
            var data = categories.Where(x => x.Level == level).OrderBy(x => x.Level);
            // data is a deferred query, but it yields the same category objects each time it is
            // enumerated, so the children linked here are still attached when data.ToList() runs
            // again on return.
            GetChildCategoryTreeAsList(categories, data.ToList());

            return data.ToList();
        }

        // Recursively method of Method GetCategoryTreeAsList which return list of menucategory with child category.
        private static void GetChildCategoryTreeAsList(IList<ProductCategory> categoryList, IList<ProductCategory> categories)
        {
            foreach (var item in categories)
            {
                // Direct children are found by scanning the whole flat list, replacing any
                // ProductCategories value already present, and then the walk recurses depth-first
                // into them.
                item.ProductCategories = categoryList.Where(x => x.ParentID == item.ID).ToList();
                GetChildCategoryTreeAsList(categoryList, item.ProductCategories);
            }
        }



        //this method to get the selected category to display selected check box
        public async Task<IList<Models.ServiceAgreementCategory>> GetServiceAgreementCategory(Guid ServiceAgreementId)
        {
            // The LEFT OUTER JOIN returns every ProductCategory row, deleted ones included;
            // IsSelected comes from the matching ServiceAgreementItemCategory row for the given
            // item and is NULL where no such row exists.
            var sqlStr = string.Format(@"SELECT pc.ID,
                                  pc.ParentID,
                                  pc.Level,
                                  pc.Name,
                                  sc.IsSelected
                          FROM ProductCategory pc
                          LEFT OUTER JOIN ServiceAgreementItemCategory sc ON pc.ID = sc.CategoryID AND
                                                                             sc.ServiceAgreementItemID = '{0}'", ServiceAgreementId);

            return await db.QueryAsync<Models.ServiceAgreementCategory>(sqlStr);
        }

    }
}
