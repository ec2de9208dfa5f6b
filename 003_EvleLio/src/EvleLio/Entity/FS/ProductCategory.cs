/*
 * Category tree node. ParentID points to another ProductCategory, so ParentCategory goes up one
 * level and ProductCategories lists the children whose ParentID equals this ID. PricebookItems
 * lists the items placed in this category.
 */
using SQLite;
using SQLiteNetExtensions.Attributes;
using System;
using System.Collections.Generic;

namespace EvleLio.Entity.FS
{
    public class ProductCategory
    {
        [PrimaryKey, NotNull]
        public Guid ID { get; set; }
        public string Name { get; set; }
        public string ImagePath { get; set; }
        public bool IsVisible { get; set; }
        public int? SortOrder { get; set; }
        public bool IsDeleted { get; set; }

        public bool IsImageStored { get; set; }

        public string OriginalImageFilePath { get; set; }

        public int Level { get; set; }

        /// <summary>
        /// Null at the top of the tree; Level is stored separately and is not derived from this
        /// link.
        /// </summary>
        [ForeignKey(typeof(ProductCategory))]
        public Guid? ParentID { get; set; }

        [ManyToOne]
        public ProductCategory ParentCategory { get; set; }

        [OneToMany]
        public List<ProductCategory> ProductCategories { get; set; }

        [OneToMany]
        public List<PricebookItem> PricebookItems { get; set; }
    }
}
