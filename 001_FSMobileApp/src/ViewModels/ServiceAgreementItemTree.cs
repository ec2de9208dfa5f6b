/*
 * Represents one node in a tree of service agreement items for data binding. Each node holds its
 * own ID, an optional parent ID, its level and a Children list of further nodes, so the tree is
 * recursive. Setting Name, IsSelected or IsExpanded notifies bound views.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using FSMobileApp.ViewModels.Base;

namespace FSMobileApp.ViewModels
{
    public class ServiceAgreementItemTree : ExtendedBindableObject
    {
        public ServiceAgreementItemTree()
        {
            // A new node starts expanded with an empty observable child collection, so children
            // added later appear in bound views without further setup.
            Children = new ObservableCollection<ServiceAgreementItemTree>();
            IsExpanded = true;
        }
        public Guid ID { get; set; }
        public Guid? ParentID { get; set; }
        public int Level { get; set; }
        string name;
        public string Name
        {
            get { return name; }
            set
            {
                name = value;
                RaisePropertyChanged(() => Name);
            }
        }
        bool isSelected;
        public bool IsSelected
        {
            get { return isSelected; }
            set
            {
                isSelected = value;
                RaisePropertyChanged(() => IsSelected);
            }
        }
        bool isExpanded;
        public bool IsExpanded
        {
            get
            {
                return isExpanded;
            }
            set
            {
                isExpanded = value;
                RaisePropertyChanged(() => IsExpanded);
            }
        }
        public IList<ServiceAgreementItemTree> Children { get; set; }
        /// <summary>
        /// Newtonsoft leaves this property out when serializing and deserializing the node.
        /// </summary>
        [JsonIgnore]
        public int AutomationIndex { get; set; }
    }
}
