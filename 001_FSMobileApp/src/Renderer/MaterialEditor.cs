/*
 * Editor that grows with its text and carries bindable settings for an optional icon image:
 * whether to show it, its source string, its size and its alignment. These values are only stored
 * here; drawing the image is left to whatever reads the properties. The public InvalidateLayout
 * lets outside code request a new measure pass, which calling the protected InvalidateMeasure
 * directly would not allow.
 */
using FSMobileApp.ViewModels.Base;
using FSMobileApp.Views.Templates;
using Xamarin.Forms;

namespace FSMobileApp.Renderer
{
    public class MaterialEditor : Editor
    {
        public static readonly BindableProperty IsImageIconProperty = BindableProperty.Create(
          propertyName: "IsImageIcon",
          returnType: typeof(bool),
          declaringType: typeof(MaterialEditor),
          defaultValue: default(bool));

        public static readonly BindableProperty ImageProperty = BindableProperty.Create(
            propertyName: "Image",
            returnType: typeof(string),
            declaringType: typeof(MaterialEditor),
            defaultValue: string.Empty);

        /// <summary>
        /// Image size defaults to 5 by 5, in whatever units the reader of these values applies.
        /// </summary>
        public static readonly BindableProperty ImageHeightProperty = BindableProperty.Create(
           propertyName: "ImageHeight",
           returnType: typeof(int),
           declaringType: typeof(MaterialEditor),
           defaultValue: 5);

        public static readonly BindableProperty ImageWidthProperty = BindableProperty.Create(
         propertyName: "ImageWidth",
         returnType: typeof(int),
         declaringType: typeof(MaterialEditor),
         defaultValue: 5);

        /// <summary>
        /// Default alignment here is Left, unlike MaterialEntry, which defaults to Top.
        /// </summary>
        public static readonly BindableProperty ImageAlignmentProperty = BindableProperty.Create(
         propertyName: "ImageAlignment",
         returnType: typeof(ConstantVariables.ImageAlignment),
         declaringType: typeof(MaterialEditor),
         defaultValue: ConstantVariables.ImageAlignment.Left);


        /// <summary>
        /// Public field, not bindable, so setting it raises no property change.
        /// </summary>
        public DropDownEntry dropDownEntry;     

        public MaterialEditor()
        {
            // TextChanges makes the editor remeasure its height as text is typed or set, instead
            // of keeping a fixed size.
            AutoSize = EditorAutoSizeOption.TextChanges;
        }
        /// <summary>
        /// Plain property with no change notification and no link to the text; it holds whatever a
        /// caller stores.
        /// </summary>
        public int LineCount { get; set; }

        public void InvalidateLayout()
        {
            InvalidateMeasure();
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
    }
}
