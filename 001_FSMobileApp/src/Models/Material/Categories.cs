/*
 * Category node in a hierarchy, linked to its parent by ParentID and carrying a Level and a
 * Hierarchy string. It derives from BindableObject but raises no change notifications, so later
 * changes are not pushed to bindings. ItemImageUrl supplies a placeholder image when ImagePath is
 * empty.
 */
using System;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace FSMobileApp.Models.Material
{
    public class Categories : BindableObject
    {
        public Guid? ID { get; set; }

        public string ImagePath { get; set; }

        public string OriginalImageFilePath { get; set; }

        public string Name { get; set; }

        public int SortOrder { get; set; }

        public Guid? ParentID { get; set; }

        public int Level { get; set; }
        public string previousCategory
        {
            get; set;
        }

        public string Type { get; set; }

        /// <summary>
        /// Falls back to "dummy.png" when ImagePath is null or empty.
        /// </summary>
        public string ItemImageUrl
        {
            get
            {
                if (!string.IsNullOrEmpty(ImagePath))
                {
                    return ImagePath;
                }
                return "dummy.png";
            }
        }
        public string Hierarchy { get; set; }
        [JsonIgnore]
        public bool IsGridLayout { get; set; }
        [JsonIgnore]
        public int AutomationIndex { get; set; }
    }
}
