/*
 * Describes one service agreement item for display. The duration, description, note and interval
 * texts notify on change; the IDs, pricing and image fields are plain properties. The features
 * text is wrapped for a web view when read.
 */
using System;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace FSMobileApp.Models.Ticket
{
    public class ServiceAgreementItem : BindableObject
    {
        #region Private variables
        /// <summary>
        /// Backing fields for the text properties that raise change notifications.
        /// </summary>
        private string durationType, description, note, lengthWithDuration,intervalType;
        #endregion
        #region Properties

        public Guid ID { get; set; }
        public string ItemNumber { get; set; }
        public int Length { get; set; }
        public Guid DurationTypeID { get; set; }
        public string DurationType { get { return durationType; } set { durationType = value; OnPropertyChanged("DurationType"); } }
        public string Description { get { return description; } set { description = value; OnPropertyChanged("Description"); } }
        public string Note { get { return note; } set { note = value; OnPropertyChanged("Note"); } }
        /// <summary>
        /// Stored separately from Length and DurationType, and not derived from them, so callers
        /// must keep it in step.
        /// </summary>
        public string LengthWithDurationType { get { return lengthWithDuration; } set { lengthWithDuration = value; OnPropertyChanged("LengthWithDurationType"); } }
        public Guid IntervalTypeID { get; set; }
        public string IntervalType { get { return intervalType; } set { intervalType = value; OnPropertyChanged("IntervalType"); } }
        public string Type { get; set; }
        public string FeaturesAndBenefits { get; set; }
        public double Discount { get; set; }
        public Guid? PriceBookItemID { get; set; }
        public string ImagePath { get; set; }
        public bool IsImageStored { get; set; }
        public string OriginalImageFilePath { get; set; }
        /// <summary>
        /// Builds a new HtmlWebViewSource on every read from the current FeaturesAndBenefits text;
        /// no notification is raised when that text changes.
        /// </summary>
        public HtmlWebViewSource FeaturesAndBenefitsHTML { get { return new HtmlWebViewSource() { Html = FeaturesAndBenefits }; } }
        #endregion
    }
}
