/*
 * JSON shapes for component data read with Newtonsoft.Json. Each repeated element sits under a
 * wrapper class whose one list property uses SingleOrArrayConverter, so the payload may give one
 * object or an array there. Component holds these wrappers, including Components itself, so a
 * bundle can nest child components to any depth. Of Component's properties, only _Qty raises
 * PropertyChanged, so bound views see quantity edits but no other change.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;

namespace talrerio.im.Entity
{
    /// <summary>
    /// {"Component": {...}} and {"Component": [{...},{...}]} both produce a list, of one and of two
    /// entries.
    /// </summary>
    public class Components
    {
        [JsonConverter(typeof(SingleOrArrayConverter<Component>))]
        public List<Component> Component { get; set; }
    }

    public class Component : INotifyPropertyChanged
    {
        public Component()
        {
        }

        /// <summary>
        /// CallerMemberName supplies the calling property's name, so the _Qty setter raises the
        /// event with "_Qty". The null check skips raising when no handler is attached.
        /// </summary>
        private void NotifyPropertyChanged([CallerMemberName] String propertyName = "")
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Strings are shared safely because they are immutable, but the nested wrapper objects are
        /// assigned by reference. A copy and its source therefore share the same lists, and edits
        /// to them show in both. A null argument leaves every member at its default.
        /// </summary>
        public Component(Component component)
        {
            if (component != null)
            {
                this._Id = component._Id;
                this._sDesc = component._sDesc;
                this._IDesc = component._IDesc;
                this._BaseUOM = component._BaseUOM;
                this._ImageUrl = component._ImageUrl;
                this._IsRequired = component._IsRequired;
                // Goes through the _Qty setter and so calls NotifyPropertyChanged. No handler can
                // be attached inside a constructor yet, so nothing fires.
                this._Qty = component._Qty;
                this._Udfs = component._Udfs;
                this._Locs = component._Locs;
                this._Suppliers = component._Suppliers;
                this._Classifications = component._Classifications;
                this._Aliases = component._Aliases;
                this._Components = component._Components;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public string _Id { get; set; }
        public string _sDesc { get; set; }
        public string _IDesc { get; set; }
        public string _BaseUOM { get; set; }
        public string _ImageUrl { get; set; }
        public bool _IsRequired { get; set; }


        /// <summary>
        /// Backing store for _Qty, held as a string, so callers must parse it before doing
        /// arithmetic.
        /// </summary>
        private string quantity;

        public string _Qty
        {
            get
            {
                return quantity;
            }
            set
            {
                this.quantity = value;
                this.NotifyPropertyChanged();
            }
        }
        public UDFs _Udfs { get; set; }
        public Locs _Locs { get; set; }
        public Suppliers _Suppliers { get; set; }
        public Classifications _Classifications { get; set; }
        public Aliases _Aliases { get; set; }
        public Components _Components { get; set; }
    }

    public class UDFs
    {
        [JsonConverter(typeof(SingleOrArrayConverter<UDF>))]
        public List<UDF> UDF { get; set; }
    }

    public class UDF
    {
        public string _Name { get; set; }
        public string _Desc { get; set; }
        public string _IsReq { get; set; }
        public string _ObjectName { get; set; }
        public string _DataType { get; set; }
        public string _DataValues { get; set; }
    }

    public class Locs
    {
        [JsonConverter(typeof(SingleOrArrayConverter<Loc>))]
        public List<Loc> Loc { get; set; }
    }

    /// <summary>
    /// Stock at one location as read from JSON: the location's identity plus the stocking fields
    /// Db_Entity.Inventory stores. All of them are strings except the two bool flags.
    /// </summary>
    public class Loc
    {
        public string _Name { get; set; }
        public string _CompanyMnemonic { get; set; }
        public string _Mnemonic { get; set; }
        public string _Type { get; set; }

        public Bins Bins { get; set; }
        public bool _AutoReplenish { get; set; }
        public bool _Blocked { get; set; }
        public string _UOMConvFactor { get; set; }
        public string _IssueUOM { get; set; }
        public string _QOH { get; set; }
        public string _ReplMethod { get; set; }
        public string _Crit { get; set; }
        public string _Min { get; set; }
        public string _Max { get; set; }
        public string _ROQ { get; set; }
        public string _PRestockQ { get; set; }
        public string _PXferInQ { get; set; }
        public string _PIssueQ { get; set; }
        public string _PXferOutQ { get; set; }

        /// <summary>
        /// For example, _Name "Main" and _Type "Store" give "Main (Store)". A null part becomes
        /// empty, as in "Main ()".
        /// </summary>
        public string DisplayName
        {
            get { return _Name + " (" + _Type + ")"; }
        }

        public bool IsSelected { get; set; }
    }

    public class Bins
    {
        [JsonConverter(typeof(SingleOrArrayConverter<Bin>))]
        public List<Bin> Bin { get; set; }
    }

    public class Bin
    {
        public string _ID { get; set; }
        public string _Map { get; set; }
        public int _QOH { get; set; }
    }

    /// <summary>
    /// JSON supplier entry, separate from Db_Entity.Supplier. Price, limits and _Blocked are
    /// strings while _PrefSupplier is a bool, and each supplier may carry its own UDFs.
    /// </summary>
    public class Supplier
    {
        public string _Name { get; set; }
        public string _Mnemonic { get; set; }
        public string _Id { get; set; }
        public string _Price { get; set; }
        public string _Currency { get; set; }
        public string _BaseUOM { get; set; }
        public string _UOMConvFactor { get; set; }
        public string _PurchUOM { get; set; }
        public string _PurchMin { get; set; }
        public string _PurchMult { get; set; }
        public string _Note { get; set; }
        public bool _PrefSupplier { get; set; }
        public string _Blocked { get; set; }
        public UDFs UDFs { get; set; }
    }

    public class Suppliers
    {
        [JsonConverter(typeof(SingleOrArrayConverter<Supplier>))]
        public List<Supplier> Supplier { get; set; }
    }

    /// <summary>
    /// Has no members, so Newtonsoft's default handling drops any content under this key.
    /// </summary>
    public class Classifications
    {
    }

    public class Aliases
    {
        [JsonConverter(typeof(SingleOrArrayConverter<Alias>))]
        public List<Alias> Alias { get; set; }
    }

    public class Alias
    {
        public string _Value { get; set; }
        public string _Notes { get; set; }
        public string _Type { get; set; }
        public string _SourceType { get; set; }
        public bool _IsActive { get; set; }
    }
}
