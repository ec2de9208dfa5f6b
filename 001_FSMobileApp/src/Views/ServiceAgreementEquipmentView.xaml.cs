/*
 * Builds the equipment screen of a service agreement as a work-order page and supplies, in code,
 * the header row for its equipment list. The constructor loads the compiled XAML, hides the
 * inherited more button, sets the view-model auto-wire flag and turns off the navigation bar. The
 * nested EquipmentHeaderTemplate lays out six translated, styled column headings over a divider
 * line. Each heading's text and style come from markup extensions run through
 * ProvideTemplateValue, which hands each extension a parent chain of the element's own ancestors
 * followed by parentValues, so parentValues must be set before LoadDataTemplate is called.
 */
using Xamarin.Forms;
using FSMobileApp.ViewModels.Base;
using FSMobileApp.Extension;
using System;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.Xaml.Internals;
using FSMobileApp.Models;
using FSMobileApp.ViewModels;
using FSMobileApp.Views;

namespace FSMobileApp.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ServiceAgreementEquipmentView : WorkOrderBaseView
    {
        public ServiceAgreementEquipmentView()
        {
            // InitializeComponent creates the named XAML elements, so MoreButton is null until
            // this call has run.
            InitializeComponent();
            MoreButton.IsVisible = false;

            // Sets the attached auto-wire flag from ViewModelLocator on this page.
            this.SetValue(ViewModelLocator.AutoWireViewModelProperty, true);

            // remove default navigation bar
            NavigationPage.SetHasNavigationBar(this, false);
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
        }

        /// <summary>
        /// Fixed name for this page, matching the class name.
        /// </summary>
        public string CurrentPage
        {
            get { return "ServiceAgreementEquipmentView"; }
        }

        private sealed partial class EquipmentHeaderTemplate
        {
            internal object[] parentValues;
            internal ServiceAgreementEquipmentView root;
            /// <summary>
            /// Builds a fresh header each time it is called: a ContentView with its own name scope,
            /// holding a two-row grid.
            /// </summary>
            internal object LoadDataTemplate()
            {
                var content = new ContentView();
                var nameScope = new NameScope();
                // The name scope is passed to every extension below, so they resolve against this
                // header's scope.
                NameScope.SetNameScope(content, nameScope);

                // One fixed 60-unit column, then five star columns weighted 2.5, 1.2, 2.8, 1.2 and
                // 2.3, a total of 10. At a width of 1060, five gaps of 10 and the fixed column
                // leave 950, so the first star column gets 237.5. Row 0 is 30 high for the
                // headings and row 1 is 1 high for the line. The Auto or Star fallback is used
                // only if a string does not convert to a GridLength.
                var grid = new Grid
                {
                    ColumnSpacing = 10,
                    Padding = new Thickness(0, 5),
                    RowSpacing = 0,
                    ColumnDefinitions =
                    {
                        (new ColumnDefinition
                        {
                            Width = new GridLengthTypeConverter().ConvertFromInvariantString("60") as GridLength? ??
                                GridLength.Auto
                        }),
                        (new ColumnDefinition
                        {
                            Width = new GridLengthTypeConverter().ConvertFromInvariantString("2.5*") as GridLength? ??
                                GridLength.Auto
                        }),
                        (new ColumnDefinition
                        {
                            Width = new GridLengthTypeConverter().ConvertFromInvariantString("1.2*") as GridLength? ??
                                GridLength.Auto
                        }),
                        (new ColumnDefinition
                        {
                            Width = new GridLengthTypeConverter().ConvertFromInvariantString("2.8*") as GridLength? ??
                                GridLength.Auto
                        }),
                        (new ColumnDefinition
                        {
                            Width = new GridLengthTypeConverter().ConvertFromInvariantString("1.2*") as GridLength? ??
                                GridLength.Auto
                        }),
                        (new ColumnDefinition
                        {
                            Width = new GridLengthTypeConverter().ConvertFromInvariantString("2.3*") as GridLength? ??
                                GridLength.Auto
                        })
                    },
                    RowDefinitions =
                    {
                        (new RowDefinition
                        {
                            Height = new GridLengthTypeConverter().ConvertFromInvariantString("30") as GridLength? ??
                                GridLength.Star
                        }),
                        (new RowDefinition
                        {
                            Height = new GridLengthTypeConverter().ConvertFromInvariantString("1") as GridLength? ??
                                GridLength.Star
                        })
                    }
                };

                // The first column is centered, and the five text columns are start-aligned.
                grid.Children.Add(CreateHeadingLabel("ServiceAgreementEquipmentView_Linked", 0, "Linked", TextAlignment.Center, grid, content, nameScope));

                // The label gets its translated Text from the helper, but the FormattedText set
                // below takes precedence when it is displayed.
                var manufacturerLabel = CreateHeadingLabel("ServiceAgreementEquipmentView_Manufacturer", 1, "Manufacturer", TextAlignment.Start, grid, content, nameScope);
                var formattedText = new FormattedString();
                var manufacturerSpan = new Span();
                // The parent chain runs from the innermost element outward: the span, its
                // formatted string, the label, the grid, then the content view.
                manufacturerSpan.Text = (string)ProvideTemplateValue(new TranslateExtension { Text = "Manufacturer" }, nameScope, Span.TextProperty,
                    manufacturerSpan, formattedText, manufacturerLabel, grid, content);
                formattedText.Spans.Add(manufacturerSpan);
                // The separator is a literal, so it is not translated.
                formattedText.Spans.Add(new Span { Text = "/" });
                var modelSpan = new Span();
                modelSpan.Text = (string)ProvideTemplateValue(new TranslateExtension { Text = "ModelNum" }, nameScope, Span.TextProperty,
                    modelSpan, formattedText, manufacturerLabel, grid, content);
                formattedText.Spans.Add(modelSpan);
                manufacturerLabel.FormattedText = formattedText;
                grid.Children.Add(manufacturerLabel);

                grid.Children.Add(CreateHeadingLabel("ServiceAgreementEquipmentView_TypeTitle", 2, "TypeTitle", TextAlignment.Start, grid, content, nameScope));
                grid.Children.Add(CreateHeadingLabel("ServiceAgreementEquipmentView_SerialNum", 3, "SerialNum", TextAlignment.Start, grid, content, nameScope));
                grid.Children.Add(CreateHeadingLabel("ServiceAgreementEquipmentView_InstallDate", 4, "InstallDate", TextAlignment.Start, grid, content, nameScope));
                grid.Children.Add(CreateHeadingLabel("ServiceAgreementEquipmentView_Location", 5, "Location", TextAlignment.Start, grid, content, nameScope));

                // A BoxView in the 1-high row, spanning all six columns, serves as the divider
                // under the headings.
                var line = new BoxView();
                Grid.SetRow(line, 1);
                Grid.SetColumnSpan(line, 6);
                line.Style = (Style)ProvideTemplateValue(new StaticResourceExtension { Key = "LineStyle" }, nameScope, VisualElement.StyleProperty,
                    line, grid, content);
                grid.Children.Add(line);

                content.Content = grid;
                return content;
            }

            /// <summary>
            /// Places a label in one column and fills its text from the translation key and its
            /// style from the shared HeadingLabelStyle resource, without adding it to the grid. The
            /// caller adds it, which lets the manufacturer label be changed first.
            /// </summary>
            private Label CreateHeadingLabel(string automationId, int column, string textKey, TextAlignment alignment,
                Grid grid, ContentView content, INameScope nameScope)
            {
                var label = new Label
                {
                    AutomationId = automationId,
                    HorizontalTextAlignment = alignment
                };
                Grid.SetColumn(label, column);
                label.Text = (string)ProvideTemplateValue(new TranslateExtension { Text = textKey }, nameScope, Label.TextProperty,
                    label, grid, content);
                label.Style = (Style)ProvideTemplateValue(new StaticResourceExtension { Key = "HeadingLabelStyle" }, nameScope, VisualElement.StyleProperty,
                    label, grid, content);
                return label;
            }

            /// <summary>
            /// Joins the caller's chain and parentValues into one array. For example, three parents
            /// and two parent values give five entries: the three parents first, then the two
            /// parent values.
            /// </summary>
            private object ProvideTemplateValue(IMarkupExtension extension, INameScope nameScope, BindableProperty property, params object[] parents)
            {
                var objectAndParents = new object[parents.Length + parentValues.Length];
                Array.Copy(parents, 0, objectAndParents, 0, parents.Length);
                Array.Copy(parentValues, 0, objectAndParents, parents.Length, parentValues.Length);

                // One target provider is registered under both service types, so each extension
                // gets the same target property, parent chain and name scope through either
                // interface.
                var valueTarget = new SimpleValueTargetProvider(objectAndParents, property, nameScope);
                var serviceProvider = new XamlServiceProvider();
                serviceProvider.Add(typeof(IProvideValueTarget), valueTarget);
                serviceProvider.Add(typeof(IReferenceProvider), valueTarget);
                return extension.ProvideValue(serviceProvider);
            }
        }
    }
}
