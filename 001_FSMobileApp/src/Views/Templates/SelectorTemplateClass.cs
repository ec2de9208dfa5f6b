using FSMobileApp.Models.Material;

namespace FSMobileApp.Views.Templates
{
    /// <summary>A selector template class.</summary>
    public class SelectorTemplateClass
    {
        /// <summary>Gets or sets the category.</summary>
        /// <value>The category.</value>
        public Categories Category { get; set; }
        
        /// <summary>Gets or sets the item.</summary>
        /// <value>The item.</value>
        public object Item { get; set; }
        
        /// <summary>Gets or sets a value indicating whether the show header.</summary>
        /// <value>True if show header, false if not.</value>
        public bool ShowHeader { get; set; }
    }
}
