#pragma warning disable 1591

using System.Reflection;

namespace FSMobileApp.Views {
    public partial class EstimatePresentationView : global::FSMobileApp.Views.WorkOrderBaseView {

        private sealed partial class EstimateAttachmentTemplates
        {
            internal sealed partial class AttachmentCellTemplate
            {
                internal object[] parentValues;
                internal EstimatePresentationView root;

                internal object LoadDataTemplate() {
                    var v = new global::Telerik.XamarinForms.DataControls.ListView.ListViewTemplateCell();
                    v.SetValue(Xamarin.Forms.AutomationProperties.IsInAccessibleTreeProperty, true);
                    var v1 = new global::Xamarin.Forms.StackLayout();
                    var padding = new Xamarin.Forms.OnPlatform<global::Xamarin.Forms.Thickness>();
                    padding.Platforms.Add(new Xamarin.Forms.On { Platform = new[] { "iOS" }, Value = new Xamarin.Forms.Thickness(0) });
                    padding.Platforms.Add(new Xamarin.Forms.On { Platform = new[] { "Android" }, Value = new Xamarin.Forms.Thickness(5) });
                    v1.SetValue(Xamarin.Forms.Layout.PaddingProperty, (global::Xamarin.Forms.Thickness)padding);
                    v1.SetValue(Xamarin.Forms.StackLayout.SpacingProperty, 0d);
                    v1.SetValue(Xamarin.Forms.View.VerticalOptionsProperty, global::Xamarin.Forms.LayoutOptions.FillAndExpand);
                    var v2 = new global::Xamarin.Forms.Frame();
                    v2.SetValue(Xamarin.Forms.VisualElement.VisualProperty, new global::Xamarin.Forms.VisualTypeConverter().ConvertFromInvariantString("Material"));
                    v2.SetValue(Xamarin.Forms.Frame.HasShadowProperty, true);
                    v2.SetValue(Xamarin.Forms.Layout.PaddingProperty, new Xamarin.Forms.Thickness(0));
                    v2.SetValue(Xamarin.Forms.Frame.CornerRadiusProperty, 5f);
                    v2.SetValue(Xamarin.Forms.View.VerticalOptionsProperty, global::Xamarin.Forms.LayoutOptions.FillAndExpand);
                    var v3 = new global::Xamarin.Forms.Grid();
                    v3.SetValue(Xamarin.Forms.Grid.RowSpacingProperty, 0d);
                    v3.SetValue(Xamarin.Forms.Grid.ColumnSpacingProperty, 0d);
                    v3.SetValue(Xamarin.Forms.View.VerticalOptionsProperty, global::Xamarin.Forms.LayoutOptions.FillAndExpand);
                    var v4 = new global::Xamarin.Forms.RowDefinition();
                    v4.SetValue(Xamarin.Forms.RowDefinition.HeightProperty, new Xamarin.Forms.GridLengthTypeConverter().ConvertFromInvariantString("*"));
                    v3.RowDefinitions.Add(v4);
                    var v5 = new global::Xamarin.Forms.RowDefinition();
                    v5.SetValue(Xamarin.Forms.RowDefinition.HeightProperty, new Xamarin.Forms.GridLengthTypeConverter().ConvertFromInvariantString("42"));
                    v3.RowDefinitions.Add(v5);
                    var v6 = new global::Xamarin.Forms.RowDefinition();
                    v6.SetValue(Xamarin.Forms.RowDefinition.HeightProperty, new Xamarin.Forms.GridLengthTypeConverter().ConvertFromInvariantString("35"));
                    v3.RowDefinitions.Add(v6);
                    var v7 = new global::Xamarin.Forms.ColumnDefinition();
                    v7.SetValue(Xamarin.Forms.ColumnDefinition.WidthProperty, new Xamarin.Forms.GridLengthTypeConverter().ConvertFromInvariantString("40"));
                    v3.ColumnDefinitions.Add(v7);
                    var v8 = new global::Xamarin.Forms.ColumnDefinition();
                    v8.SetValue(Xamarin.Forms.ColumnDefinition.WidthProperty, new Xamarin.Forms.GridLengthTypeConverter().ConvertFromInvariantString("*"));
                    v3.ColumnDefinitions.Add(v8);
                    var v9 = new global::Xamarin.Forms.ColumnDefinition();
                    v9.SetValue(Xamarin.Forms.ColumnDefinition.WidthProperty, new Xamarin.Forms.GridLengthTypeConverter().ConvertFromInvariantString("40"));
                    v3.ColumnDefinitions.Add(v9);
                    var v10 = new global::FFImageLoading.Forms.CachedImage();
                    var nameScope = new global::Xamarin.Forms.Internals.NameScope();
                    global::Xamarin.Forms.Internals.NameScope.SetNameScope(v, nameScope);
                    ((global::Xamarin.Forms.Internals.INameScope)nameScope).RegisterName("cachedImageView", v10);
                    if (v10.StyleId is null)
                        v10.StyleId = "cachedImageView";
                    {
                        var __bind = new global::Xamarin.Forms.Xaml.BindingExtension();
                        __bind.StringFormat = "ImagesView_AttachmentFiles_Image_{0}";
                        __bind.Path = "AutomationIndex";
                        var bindBase = ((global::Xamarin.Forms.Xaml.IMarkupExtension<global::Xamarin.Forms.BindingBase>)__bind).ProvideValue(null);
                        v10.SetBinding(Xamarin.Forms.Element.AutomationIdProperty, bindBase);
                    }
                    v10.SetValue(Xamarin.Forms.Grid.RowProperty, 0);
                    v10.SetValue(Xamarin.Forms.Grid.ColumnSpanProperty, 3);
                    {
                        var __bind = new global::Xamarin.Forms.Xaml.BindingExtension();
                        var __resource = new global::Xamarin.Forms.Xaml.StaticResourceExtension();
                        __resource.Key = "ImageFileToImageSourceConverter";
                        __bind.Converter = (global::Xamarin.Forms.IValueConverter)((global::Xamarin.Forms.Xaml.IMarkupExtension)__resource).ProvideValue(CreateServiceProvider(new object[] {
                            __bind,
                            v10,
                            v3,
                            v2,
                            v1,
                            v
                        }, typeof(global::Xamarin.Forms.Xaml.BindingExtension).GetRuntimeProperty("Converter"), nameScope, 1418, 93));
                        __bind.Path = "AttachmentPath";
                        var bindBase = ((global::Xamarin.Forms.Xaml.IMarkupExtension<global::Xamarin.Forms.BindingBase>)__bind).ProvideValue(null);
                        v10.SetBinding(FFImageLoading.Forms.CachedImage.SourceProperty, bindBase);
                    }
                    v10.SetValue(Xamarin.Forms.VisualElement.BackgroundColorProperty, global::Xamarin.Forms.Color.Transparent);
                    v10.SetValue(FFImageLoading.Forms.CachedImage.AspectProperty, global::Xamarin.Forms.Aspect.AspectFill);
                    v10.SetValue(Xamarin.Forms.VisualElement.HeightRequestProperty, 130d);
                    v10.SetValue(Xamarin.Forms.VisualElement.IsEnabledProperty, true);
                    v10.SetValue(FFImageLoading.Forms.CachedImage.CacheTypeProperty, global::FFImageLoading.Cache.CacheType.All);
                    var v11 = new global::Xamarin.Forms.TapGestureRecognizer();
                    {
                        var __bind = new global::Xamarin.Forms.Xaml.BindingExtension();
                        __bind.StringFormat = "ImagesView_AttachmentFiles_ExpandImageCommand_{0}";
                        __bind.Path = "AutomationIndex";
                        var bindBase = ((global::Xamarin.Forms.Xaml.IMarkupExtension<global::Xamarin.Forms.BindingBase>)__bind).ProvideValue(null);
                        v11.SetBinding(Xamarin.Forms.Element.AutomationIdProperty, bindBase);
                    }
                    {
                        var __bind = new global::Xamarin.Forms.Xaml.BindingExtension();
                        var __ref = new global::Xamarin.Forms.Xaml.ReferenceExtension();
                        __ref.Name = "EstimateOptionViewReference";
                        __bind.Source = ((global::Xamarin.Forms.Xaml.IMarkupExtension)__ref).ProvideValue(CreateServiceProvider(new object[] {
                            __bind,
                            v11,
                            v10,
                            v3,
                            v2,
                            v1,
                            v
                        }, typeof(global::Xamarin.Forms.Xaml.BindingExtension).GetRuntimeProperty("Source"), nameScope, 1426, 35));
                        __bind.Path = "BindingContext.SelectFullImageCommand";
                        var bindBase = ((global::Xamarin.Forms.Xaml.IMarkupExtension<global::Xamarin.Forms.BindingBase>)__bind).ProvideValue(null);
                        v11.SetBinding(Xamarin.Forms.TapGestureRecognizer.CommandProperty, bindBase);
                    }
                    {
                        var __bind = new global::Xamarin.Forms.Xaml.BindingExtension();
                        __bind.Path = ".";
                        var bindBase = ((global::Xamarin.Forms.Xaml.IMarkupExtension<global::Xamarin.Forms.BindingBase>)__bind).ProvideValue(null);
                        v11.SetBinding(Xamarin.Forms.TapGestureRecognizer.CommandParameterProperty, bindBase);
                    }
                    v11.SetValue(Xamarin.Forms.TapGestureRecognizer.NumberOfTapsRequiredProperty, 1);
                    v10.GestureRecognizers.Add(v11);
                    v3.Children.Add(v10);
                    var v12 = new global::Xamarin.Forms.Label();
                    {
                        var __bind = new global::Xamarin.Forms.Xaml.BindingExtension();
                        __bind.StringFormat = "ImagesView_AttachmentFiles_Description_{0}";
                        __bind.Path = "AutomationIndex";
                        var bindBase = ((global::Xamarin.Forms.Xaml.IMarkupExtension<global::Xamarin.Forms.BindingBase>)__bind).ProvideValue(null);
                        v12.SetBinding(Xamarin.Forms.Element.AutomationIdProperty, bindBase);
                    }
                    v12.SetValue(Xamarin.Forms.Grid.RowProperty, 1);
                    v12.SetValue(Xamarin.Forms.Grid.ColumnSpanProperty, 3);
                    {
                        var __bind = new global::Xamarin.Forms.Xaml.BindingExtension();
                        __bind.Path = "Description";
                        var bindBase = ((global::Xamarin.Forms.Xaml.IMarkupExtension<global::Xamarin.Forms.BindingBase>)__bind).ProvideValue(null);
                        v12.SetBinding(Xamarin.Forms.Label.TextProperty, bindBase);
                    }
                    {
                        var __resource = new global::Xamarin.Forms.Xaml.StaticResourceExtension();
                        __resource.Key = "DarkestGrayColor";
                        v12.TextColor = (global::Xamarin.Forms.Color)((global::Xamarin.Forms.Xaml.IMarkupExtension)__resource).ProvideValue(CreateServiceProvider(new object[] {
                            v12,
                            v3,
                            v2,
                            v1,
                            v
                        }, global::Xamarin.Forms.Label.TextColorProperty, nameScope, 1438, 89));
                    }
                    {
                        var __resource = new global::Xamarin.Forms.Xaml.StaticResourceExtension();
                        __resource.Key = "LittleSize";
                        v12.FontSize = (double)((global::Xamarin.Forms.Xaml.IMarkupExtension)__resource).ProvideValue(CreateServiceProvider(new object[] {
                            v12,
                            v3,
                            v2,
                            v1,
                            v
                        }, global::Xamarin.Forms.Label.FontSizeProperty, nameScope, 1439, 89));
                    }
                    v12.SetValue(Xamarin.Forms.View.MarginProperty, new Xamarin.Forms.Thickness(8, 5, 8, 10));
                    v12.SetValue(Xamarin.Forms.VisualElement.HeightRequestProperty, 42d);
                    v12.SetValue(Xamarin.Forms.Label.MaxLinesProperty, 3);
                    v12.SetValue(Xamarin.Forms.Label.LineBreakModeProperty, global::Xamarin.Forms.LineBreakMode.TailTruncation);
                    v3.Children.Add(v12);
                    var v13 = new global::Xamarin.Forms.Label();
                    {
                        var __bind = new global::Xamarin.Forms.Xaml.BindingExtension();
                        __bind.StringFormat = "ImagesView_AttachmentFiles_CreatedDateString_{0}";
                        __bind.Path = "AutomationIndex";
                        var bindBase = ((global::Xamarin.Forms.Xaml.IMarkupExtension<global::Xamarin.Forms.BindingBase>)__bind).ProvideValue(null);
                        v13.SetBinding(Xamarin.Forms.Element.AutomationIdProperty, bindBase);
                    }
                    v13.SetValue(Xamarin.Forms.Grid.RowProperty, 2);
                    v13.SetValue(Xamarin.Forms.Grid.ColumnProperty, 1);
                    {
                        var __resource = new global::Xamarin.Forms.Xaml.StaticResourceExtension();
                        __resource.Key = "LabelStyle";
                        v13.Style = (global::Xamarin.Forms.Style)((global::Xamarin.Forms.Xaml.IMarkupExtension)__resource).ProvideValue(CreateServiceProvider(new object[] {
                            v13,
                            v3,
                            v2,
                            v1,
                            v
                        }, global::Xamarin.Forms.VisualElement.StyleProperty, nameScope, 1449, 89));
                    }
                    {
                        var __bind = new global::Xamarin.Forms.Xaml.BindingExtension();
                        __bind.StringFormat = "{0:MM/dd/yyyy}";
                        __bind.Path = "CreateDate";
                        var bindBase = ((global::Xamarin.Forms.Xaml.IMarkupExtension<global::Xamarin.Forms.BindingBase>)__bind).ProvideValue(null);
                        v13.SetBinding(Xamarin.Forms.Label.TextProperty, bindBase);
                    }
                    v3.Children.Add(v13);
                    v2.SetValue(Xamarin.Forms.ContentView.ContentProperty, v3);
                    v1.Children.Add(v2);
                    v.View = v1;
                    return v;
                }

                Xamarin.Forms.Xaml.Internals.XamlServiceProvider CreateServiceProvider(object[] values, object targetProperty, global::Xamarin.Forms.Internals.INameScope nameScope, int lineNumber, int linePosition) {
                    var objectAndParents = new object[values.Length + parentValues.Length];
                    values.CopyTo(objectAndParents, 0);
                    parentValues.CopyTo(objectAndParents, values.Length);
                    var valueTargetProvider = new Xamarin.Forms.Xaml.Internals.SimpleValueTargetProvider(objectAndParents, targetProperty, nameScope);
                    var serviceProvider = new Xamarin.Forms.Xaml.Internals.XamlServiceProvider();
                    serviceProvider.Add(typeof(Xamarin.Forms.Xaml.IProvideValueTarget), valueTargetProvider);
                    serviceProvider.Add(typeof(Xamarin.Forms.Xaml.IReferenceProvider), valueTargetProvider);
                    var namespaceResolver = new Xamarin.Forms.Xaml.Internals.XmlNamespaceResolver();
                    namespaceResolver.Add("", "http://xamarin.com/schemas/2014/forms");
                    namespaceResolver.Add("x", "http://schemas.microsoft.com/winfx/2009/xaml");
                    namespaceResolver.Add("views", "clr-namespace:FSMobileApp.Views");
                    namespaceResolver.Add("viewModelBase", "clr-namespace:FSMobileApp.ViewModels.Base;assembly=FSMobileApp");
                    namespaceResolver.Add("local", "clr-namespace:FSMobileApp.ViewModels.Base");
                    namespaceResolver.Add("renderer", "clr-namespace:FSMobileApp.Renderer");
                    namespaceResolver.Add("i18n", "clr-namespace:FSMobileApp.Extension;assembly=FSMobileApp");
                    namespaceResolver.Add("telerikPrimitives", "clr-namespace:Telerik.XamarinForms.Primitives;assembly=Telerik.XamarinForms.Primitives");
                    namespaceResolver.Add("behaviors", "clr-namespace:FSMobileApp.Behaviors");
                    namespaceResolver.Add("telerikDataControls", "clr-namespace:Telerik.XamarinForms.DataControls;assembly=Telerik.XamarinForms.DataControls");
                    namespaceResolver.Add("telerikListView", "clr-namespace:Telerik.XamarinForms.DataControls.ListView;assembly=Telerik.XamarinForms.DataControls");
                    namespaceResolver.Add("cell", "clr-namespace:FSMobileApp.Views.Templates.Cells");
                    namespaceResolver.Add("signForms", "clr-namespace:SignaturePad.Forms;assembly=SignaturePad.Forms");
                    namespaceResolver.Add("ffimageloading", "clr-namespace:FFImageLoading.Forms;assembly=FFImageLoading.Forms");
                    namespaceResolver.Add("telerikInput", "clr-namespace:Telerik.XamarinForms.Input;assembly=Telerik.XamarinForms.Input");
                    namespaceResolver.Add("templates", "clr-namespace:FSMobileApp.Views.Templates");
                    namespaceResolver.Add("signBehv", "clr-namespace:FSMobileApp.Helpers");
                    serviceProvider.Add(typeof(Xamarin.Forms.Xaml.IXamlTypeResolver), new Xamarin.Forms.Xaml.Internals.XamlTypeResolver(namespaceResolver, typeof(global::FSMobileApp.Views.EstimatePresentationView.EstimateAttachmentTemplates.AttachmentCellTemplate).GetTypeInfo().Assembly));
                    serviceProvider.Add(typeof(Xamarin.Forms.Xaml.IXmlLineInfoProvider), new Xamarin.Forms.Xaml.Internals.XmlLineInfoProvider(new Xamarin.Forms.Xaml.XmlLineInfo(lineNumber, linePosition)));
                    return serviceProvider;
                }
            }
        }
    }
}
