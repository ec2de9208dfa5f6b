/*
 * Describes code types and the per-system entries under them, both bindable. CodeTypeSystem's Name
 * setter also derives Code. When the new name equals one of four localized titles from
 * AppResources, Code is replaced with ConstantVariables.GetStatus of that name. Any other name
 * leaves Code as it was.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace FSMobileApp.Models.Ticket
{
    public class CodeType : BindableObject
    {
        public Guid ID { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public Guid? NameResourceID { get; set; }
        public Guid? DescriptionResourceID { get; set; }
        public string Type { get; set; }
        public List<CodeTypeSystem> CodeTypeSystems { get; set; }
    }

    public class CodeTypeSystem : BindableObject
    {
        public Guid ID { get; set; }
        public CodeType CodeType { get; set; }
        public Guid? CodeTypeID { get; set; }
        public string Code { get; set; }
        public string Description { get; set; }
        public string CodeStatus { get; set; }
        private string _name = string.Empty;
        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                _name = value;
                // The match is exact and depends on the current language's resource strings. For
                // these four names, whichever of Name or Code is assigned last wins.
                if (_name == AppResources.ApprovedStatus || _name == AppResources.CompletedCheckBoxTitle || _name == AppResources.PartsNeededCheckBoxTitle || _name == AppResources.RescheduleCheckBoxTitle)
                {
                    Code = FSMobileApp.ViewModels.Base.ConstantVariables.GetStatus(_name);
                }
                OnPropertyChanged(nameof(Name));
            }
        }
    }
}
