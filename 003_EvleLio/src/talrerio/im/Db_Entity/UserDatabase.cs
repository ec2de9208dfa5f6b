/*
 * Container that gathers one user's local data into a single object: user detail, lookup tables,
 * requisitions and attachments. It carries no SQLite attributes and no key, and every property
 * stays null until assigned.
 */
using System.Collections.Generic;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace talrerio.im.Db_Entity
{
    public class UserDatabase
	{
		//==========================================================================
		//User database tables
        public UserDetail UserDetail { get; set; }
        public List<Permission> Permissions { get; set; }
		public List<Notification> Notifications { get; set; }
		public List<Company> Companies { get; set; }
		public List<Reference> References { get; set; }
		/// <summary>
		/// These seven lists hold the same Udf type, told apart only by which property holds them,
		/// one per transaction kind.
		/// </summary>
		public List<Udf> IssueUdfs { get; set; }
		public List<Udf> ReturnUdfs { get; set; }
		public List<Udf> TransferUdfs { get; set; }
		public List<Udf> TransferRecieveUdfs { get; set; }
		public List<Udf> DestockUdfs { get; set; }
		public List<Udf> SupplementalRestockUdfs { get; set; }
		public List<Udf> CycleCountUdfs { get; set; }
		public List<Location> Locations { get; set; }
		public List<UserList> Users { get; set; }
		//==========================================================================
		//Item lookup tables

		public List<ComponentItem> ComponentItems { get; set; }
		public List<Inventory> Inventories { get; set; }
		public List<InventoryBin> InventoryBins { get; set; }
		public List<Supplier> Suppliers { get; set; }
		public List<ItemAlias> ItemAliases { get; set; }
		public List<BundleComponent> BundleComponents { get; set; }
		//==========================================================================
		//Request tables

		public List<Requisition> RestockRequisitions { get; set; }
		public List<Requisition> TransferRequisitions { get; set; }
		public List<Requisition> OutboundTransferRequisitions { get; set; }
		public List<RequisitionLine> RestockRequisitionLines { get; set; }
		public List<RequisitionLine> TransferRequisitionLines { get; set; }
		public List<RequisitionLine> OutboundTransferRequisitionsLines { get; set; }
		//==========================================================================
		//Attachments tables

		public List<ItemAttachments> ItemAttachments { get; set; }
		//==========================================================================
	}
}
