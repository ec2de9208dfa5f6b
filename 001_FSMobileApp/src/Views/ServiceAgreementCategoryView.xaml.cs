/*
 * Reflects the selection flags of a tree of service-agreement items as check marks in a Telerik
 * tree view, and keeps each item's expanded flag in step with the control. Checking walks the
 * bound items recursively; expand and collapse events both flip the flag.
 */
using System.Collections.Generic;
using FSMobileApp.ViewModels;
using Telerik.XamarinForms.DataControls.TreeView;
using Xamarin.Forms;

namespace FSMobileApp.Views
{
    public partial class ServiceAgreementCategoryView : ContentView
    {
        public ServiceAgreementCategoryView()
        {
            InitializeComponent();
        }

        void CheckFirstItem()
        {
            // Runs only when the binding context is the item view model and an item source is
            // bound.
            if (BindingContext is ServiceAgreementItemViewModel && treeView.ItemsSource != null)
            {
                var list = treeView.ItemsSource as IList<ServiceAgreementItemTree>;

                MarkChildSelected(list);
            }
        }

        /// <summary>
        /// Depth-first, so a parent is checked before its children are visited.
        /// </summary>
        void MarkChildSelected(IList<ServiceAgreementItemTree> childItems)
        {
            foreach(var item in childItems)
            {
                if (item.IsSelected)
                {
                    treeView.CheckItem(item);
                }

                if (item.Children.Count > 0)
                {
                    MarkChildSelected(item.Children);
                }
            }
        }

        void UncheckFirstItem()
        {
            if (BindingContext is ServiceAgreementItemViewModel)
            {
                // Expects a non-empty list, and only the item at index 0 is unchecked.
                var itemTree = (treeView.ItemsSource as IList<ServiceAgreementItemTree>)[0];
                treeView.UncheckItem(itemTree);
            }
        }

        private void treeView_ItemExpanded(object sender, TreeViewItemEventArgs e)
        {
            ServiceAgreementItemTree itemTree = e.Item as ServiceAgreementItemTree;
            if (itemTree != null)
            {
                // Toggles rather than sets, so the flag matches the control only if both started
                // in the same state.
                itemTree.IsExpanded = !itemTree.IsExpanded;
            }
        }

        private void treeView_ItemCollapsed(object sender, TreeViewItemEventArgs e)
        {
            ServiceAgreementItemTree itemTree = e.Item as ServiceAgreementItemTree;
            if (itemTree != null)
            {
                itemTree.IsExpanded = !itemTree.IsExpanded;
            }
        }

    }
}
