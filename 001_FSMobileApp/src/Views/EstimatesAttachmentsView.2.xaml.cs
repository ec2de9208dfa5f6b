using System;
using System.Collections.Generic;
using Telerik.XamarinForms.DataControls;
using Telerik.XamarinForms.DataControls.ListView;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace FSMobileApp.Views
{
    public partial class EstimatesAttachmentsView : Xamarin.Forms.ContentView
    {
        void __InitComponentRuntime()
        {
				Xamarin.Forms.Xaml.Extensions.LoadFromXaml (this, typeof(EstimatesAttachmentsView));
			// The lookups only find named elements after LoadFromXaml has run, so they must stay
			// after it.
			EstimateAttachmentView = Xamarin.Forms.NameScopeExtensions.FindByName<Xamarin.Forms.ContentView>(this, "EstimateAttachmentView");
			slideView = Xamarin.Forms.NameScopeExtensions.FindByName<Telerik.XamarinForms.Primitives.RadSlideView>(this, "slideView");
			pricebookSlideView = Xamarin.Forms.NameScopeExtensions.FindByName<Telerik.XamarinForms.Primitives.RadSlideView>(this, "pricebookSlideView");
        }
		[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
		Xamarin.Forms.ContentView EstimateAttachmentView;
		[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
		Telerik.XamarinForms.Primitives.RadSlideView slideView;
		[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
		Telerik.XamarinForms.Primitives.RadSlideView pricebookSlideView;

        private sealed partial class AttachmentFilesTemplate
        {
            internal object[] parentValues;
            internal EstimatesAttachmentsView root;

            internal object LoadDataTemplate()
            {
                var itemTemplate = new DataTemplate();
                var listView = new RadListView();
                var container = new Xamarin.Forms.ContentView();
                // A fresh name scope per slide keeps names in one slide's item content from
                // clashing with another slide or with the view's own scope.
                NameScope.SetNameScope(container, new NameScope());

                // Gives each slide its own automation id, e.g. AutomationIndex 2 yields
                // "ImagesView_SlideView_AttachmentFiles_2".
                listView.SetBinding(Element.AutomationIdProperty, new Binding("AutomationIndex", stringFormat: "ImagesView_SlideView_AttachmentFiles_{0}"));
                listView.SetValue(AutomationProperties.IsInAccessibleTreeProperty, new bool?(true));
                listView.SetBinding(RadListView.ItemsSourceProperty, new Binding("AttachmentFiles"));

                var fileTemplate = new AttachmentFileTemplate();
                // parentValues must be set before this runs, or this line throws.
                int parentCount = parentValues.Length;
                object[] values = new object[parentCount + 3];
                // Slots 0 to 2 hold this slide's template, list and container, and the inherited
                // chain is shifted after them, so the nested file template sees its nearest
                // ancestors first.
                Array.Copy(parentValues, 0, values, 3, parentCount);
                values[0] = itemTemplate;
                values[1] = listView;
                values[2] = container;
                fileTemplate.parentValues = values;
                fileTemplate.root = root;
                ((IDataTemplate)itemTemplate).LoadTemplate = fileTemplate.LoadDataTemplate;
                listView.ItemTemplate = itemTemplate;

                // Spacing is 10 on iOS and 5 on Android; any other platform gets the OnPlatform
                // default.
                var horizontalSpacing = new OnPlatform<double>();
                horizontalSpacing.Platforms.Add(new On { Platform = new List<string> { "iOS" }, Value = 10d });
                horizontalSpacing.Platforms.Add(new On { Platform = new List<string> { "Android" }, Value = 5d });

                var verticalSpacing = new OnPlatform<double>();
                verticalSpacing.Platforms.Add(new On { Platform = new List<string> { "iOS" }, Value = 10d });
                verticalSpacing.Platforms.Add(new On { Platform = new List<string> { "Android" }, Value = 5d });

                var layout = new ListViewGridLayout
                {
                    SpanCount = 3,
                    ItemLength = 250d,
                    HorizontalItemSpacing = horizontalSpacing,
                    VerticalItemSpacing = verticalSpacing
                };
                listView.LayoutDefinition = layout;

                container.Content = listView;
                return container;
            }

            internal sealed partial class AttachmentFileTemplate
            {
                internal object[] parentValues;
                internal EstimatesAttachmentsView root;
            }
        }
    }
}
