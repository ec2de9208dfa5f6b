/*
 * Holds the display state of one sync entry for data binding: busy, success and failure flags, a
 * progress pair shown as "lower out of upper", and a sync timestamp shown in local time. Each
 * settable property stores its value and raises a change notification through the base class. The
 * two read-only text properties are rebuilt on every read, so the LowerBound and SyncDate setters
 * also raise a change for the text built from them.
 */
using System;
using System.Linq.Expressions;
using AutoMapper;
using FSMobileApp.ViewModels.Base;
using FSMobileApp.Models;
using FSMobileApp.Views;
using Xamarin.Forms;
using FSMobileApp.Services;
using FSMobileApp.Extension;
using EvleLio.Entity.FS;
using Newtonsoft.Json;

namespace FSMobileApp.ViewModels
{
    public class SyncTemplateModel : ExtendedBindableObject
    {
        public string BusinessEntity { get; set; }
        bool _isBusy;
        public bool IsBusy
        {
            get => _isBusy;
            set
            {
                _isBusy = value;
                RaisePropertyChanged(() => IsBusy);
            }
        }
        bool _isSuccessfull;
        public bool IsSuccessFull
        {
            get => _isSuccessfull;
            set
            {
                _isSuccessfull = value;
                RaisePropertyChanged(() => IsSuccessFull);
            }
        }

        bool _isFailed;
        public bool IsFailed
        {
            get => _isFailed;
            set
            {
                _isFailed = value;
                RaisePropertyChanged(() => IsFailed);
            }
        }
        int _lowerBound;

        /// <summary>
        /// StreamCounter is raised here as well because its text is built from this value; with
        /// LowerBound 3 and UpperBound 10 it reads "3 out of 10".
        /// </summary>
        public int LowerBound
        {
            get => _lowerBound;
            set
            {
                _lowerBound = value;
                RaisePropertyChanged(() => LowerBound);
                RaisePropertyChanged(() => StreamCounter);
            }
        }
        int failedAtIndex;
        public int FailedAtIndex
        {
            get => failedAtIndex;
            set
            {
                failedAtIndex = value;
                RaisePropertyChanged(() => FailedAtIndex);
            }
        }
        int _upperBound;

        public int UpperBound
        {
            get => _upperBound;
            set
            {
                _upperBound = value;
                RaisePropertyChanged(() => UpperBound);
            }
        }
        DateTime syncDate;
        /// <summary>
        /// Expected to be in UTC: LastSyncDate passes it to TimeZoneInfo.ConvertTimeFromUtc, which
        /// throws for a value whose Kind is Local.
        /// </summary>
        public DateTime SyncDate
        {
            get => syncDate;
            set
            {
                syncDate = value;
                RaisePropertyChanged(() => SyncDate);
                RaisePropertyChanged(() => LastSyncDate);
            }
        }
        bool visibleLastDate;
        public bool VisibleLastDate
        {
            get => visibleLastDate;
            set
            {
                visibleLastDate = value;
                RaisePropertyChanged(() => VisibleLastDate);
            }
        }
        public string StreamCounter
        {
            get
            {
                return LowerBound + " out of " + UpperBound;
            }
        }
        /// <summary>
        /// Recomputed on each read: SyncDate is shifted from UTC to the device's local zone and
        /// formatted as month/day/four-digit year with a 12-hour clock and AM/PM designator, after
        /// the "Last Sync " prefix.
        /// </summary>
        public string LastSyncDate
        {
            get
            {
                return "Last Sync " + TimeZoneInfo.ConvertTimeFromUtc(SyncDate, TimeZoneInfo.Local).ToString("MM/dd/yyyy hh:mm tt"); ;
            }
        }
        /// <summary>
        /// Left out of Newtonsoft.Json serialization, and starts at 0 for each new instance.
        /// </summary>
        [JsonIgnore]
        public int AutomationIndex { get; set; } = 0;
        public SyncTemplateModel()
        {

        }
    }
}
