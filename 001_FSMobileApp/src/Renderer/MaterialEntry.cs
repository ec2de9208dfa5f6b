/*
 * Entry extended with bindable settings for a search mode and an optional icon image, plus a labor
 * item type string and a plain Key. The bindable values are only stored here for renderers or
 * bindings to read. SearchPressed is a replaceable callback that starts as an empty action, so
 * invoking it before a handler is assigned does nothing instead of throwing.
 */
using FSMobileApp.ViewModels.Base;
using System;
using Xamarin.Forms;

namespace FSMobileApp.Renderer
{
    public class MaterialEntry : Entry
    {
        /// <summary>
        /// Defaults to an empty string rather than null.
        /// </summary>
        public static readonly BindableProperty LaborItemTypeProperty = BindableProperty.Create(
          propertyName: "LaborItemType",
          returnType: typeof(string),
          declaringType: typeof(MaterialEntry),
          defaultValue: string.Empty);
        /// <summary>
        /// IsSearch and IsImageIcon both default to false, so neither the search mode nor the icon
        /// is on unless set.
        /// </summary>
        public static readonly BindableProperty IsSearchProperty = BindableProperty.Create(
          propertyName: "IsSearch",
          returnType: typeof(bool),
          declaringType: typeof(MaterialEntry),
          defaultValue: default(bool));

        public static readonly BindableProperty IsImageIconProperty = BindableProperty.Create(
          propertyName: "IsImageIcon",
          returnType: typeof(bool),
          declaringType: typeof(MaterialEntry),
          defaultValue: default(bool));

        /// <summary>
        /// The image source is a string that defaults to empty, so an unset image is empty rather
        /// than null.
        /// </summary>
        public static readonly BindableProperty ImageProperty = BindableProperty.Create(
            propertyName: "Image",
            returnType: typeof(string),
            declaringType: typeof(MaterialEntry),
            defaultValue: string.Empty);

        /// <summary>
        /// Image height and width default to 5 each; alignment defaults to Top, unlike
        /// MaterialEditor's Left.
        /// </summary>
        public static readonly BindableProperty ImageHeightProperty = BindableProperty.Create(
           propertyName: "ImageHeight",
           returnType: typeof(int),
           declaringType: typeof(MaterialEntry),
           defaultValue: 5);

        public static readonly BindableProperty ImageWidthProperty = BindableProperty.Create(
         propertyName: "ImageWidth",
         returnType: typeof(int),
         declaringType: typeof(MaterialEntry),
         defaultValue: 5);

        public static readonly BindableProperty ImageAlignmentProperty = BindableProperty.Create(
         propertyName: "ImageAlignment",
         returnType: typeof(ConstantVariables.ImageAlignment),
         declaringType: typeof(MaterialEntry),
         defaultValue: ConstantVariables.ImageAlignment.Top);

        /// <summary>
        /// Ordinary property, not bindable: changes raise no notification and a binding cannot
        /// target it.
        /// </summary>
        public string Key { get; set; }
        public string LaborItemType
        {
            get { return (string)GetValue(LaborItemTypeProperty); }
            set { SetValue(LaborItemTypeProperty, value); }
        }
        /// <summary>
        /// Gets or sets a value that determines whether the Image is IsSeachImage
        /// </summary>
        public bool IsSearch
        {
            get { return (bool)GetValue(IsSearchProperty); }
            set { SetValue(IsSearchProperty, value); }
        }
        public bool IsImageIcon
        {
            get { return (bool)GetValue(IsImageIconProperty); }
            set { SetValue(IsImageIconProperty, value); }
        }
        public ConstantVariables.ImageAlignment ImageAlignment
        {
            get { return (ConstantVariables.ImageAlignment)GetValue(ImageAlignmentProperty); }
            set { SetValue(ImageAlignmentProperty, value); }
        }
        public int ImageWidth
        {
            get { return (int)GetValue(ImageWidthProperty); }
            set { SetValue(ImageWidthProperty, value); }
        }
        public int ImageHeight
        {
            get { return (int)GetValue(ImageHeightProperty); }
            set { SetValue(ImageHeightProperty, value); }
        }
        public string Image
        {
            get { return (string)GetValue(ImageProperty); }
            set { SetValue(ImageProperty, value); }
        }
        /// <summary>
        /// Public field holding a no-op delegate; assigning a new action replaces it, while += adds
        /// to it and keeps the empty call first.
        /// </summary>
        public Action SearchPressed = () =>
        {

        };
    }
}
