using AutoMapper;
using Xamarin.Forms;
using Entity = EvleLio.Entity.FS;
using LioModels = EvleLio.Models;

namespace FSMobileApp.Models.Base
{
    /// <summary>
    /// The maps behind ToAutoMap: each pair the app maps, and the pairs of their members that
    /// AutoMapperService's configuration check needs. Members are matched by name only
    /// (MemberList.None). A value mapped to its own type needs no map: AutoMapper hands back the
    /// same object (a new list of the same elements for a list).
    /// </summary>
    public class MappingProfile : Profile
    {
        public MappingProfile()
        {
            // Source extension methods stay out of name matching: AutoMapper 10 closes every
            // System.Linq method over each member type, and on .NET 7 and later that throws for
            // string (char breaks a generic constraint), so no map could be built.
            ShouldMapMethod = method => !method.IsStatic;
            // Nor are BindableObject's own BindingContext and Dispatcher copied between models.
            ShouldMapProperty = property => property.DeclaringType != typeof(BindableObject)
                && (property.GetMethod?.IsPublic == true || property.SetMethod?.IsPublic == true);

            // Work orders and estimates
            CreateMap<Entity.WorkTicket, Ticket.Ticket>(MemberList.None).ReverseMap();
            CreateMap<Entity.Estimate.Estimate, Ticket.Ticket>(MemberList.None);
            CreateMap<Entity.Estimate.Estimate, Estimate.Estimates>(MemberList.None);
            CreateMap<Entity.Estimate.EstimateLite, Estimate.EstimateLite>(MemberList.None).ReverseMap();
            CreateMap<Estimate.EstimateOption, Entity.Estimate.EstimateOption>(MemberList.None).ReverseMap();
            CreateMap<Entity.Estimate.EstimatePayment, Ticket.Payment>(MemberList.None);
            CreateMap<Ticket.Discount, Entity.Estimate.EstimateDiscount>(MemberList.None).ReverseMap();
            CreateMap<Entity.Customer, Ticket.Customer>(MemberList.None).ReverseMap();
            CreateMap<Entity.Contact, Ticket.Contact>(MemberList.None).ReverseMap();
            CreateMap<Entity.CustomerContact, Ticket.Contact>(MemberList.None).ReverseMap();
            CreateMap<Entity.JobSite, Ticket.JobSite>(MemberList.None).ReverseMap();
            CreateMap<Entity.Priority, Ticket.Priority>(MemberList.None).ReverseMap();
            CreateMap<Entity.ServiceType, Ticket.ServiceType>(MemberList.None).ReverseMap();
            CreateMap<Entity.PromisedTime, Ticket.PromisedTime>(MemberList.None).ReverseMap();
            CreateMap<Ticket.UserAppointment, Entity.UserAppointment>(MemberList.None).ReverseMap();
            CreateMap<Ticket.User, Entity.AppointmentUser>(MemberList.None).ReverseMap();

            // Items and materials
            CreateMap<LioModels.WorkTicketItemModel, Ticket.WorkTicketItem>(MemberList.None);
            CreateMap<LioModels.EstimateOptionItemModel, Ticket.WorkTicketItem>(MemberList.None);
            CreateMap<LioModels.WorkTicketMaterialItemModel, Ticket.MaterialsRequired>(MemberList.None).ReverseMap();
            CreateMap<LioModels.EstimateOptionMaterialItemModel, Ticket.MaterialsRequired>(MemberList.None);
            CreateMap<LioModels.MaterialItemModel, Material.MaterialItem>(MemberList.None);
            CreateMap<Entity.ProductCategory, Material.Categories>(MemberList.None);
            CreateMap<Entity.LocationStock, Ticket.StockingLocation>(MemberList.None).ReverseMap();
            CreateMap<Ticket.StockingLocation, Entity.Estimate.EstimateLocationStockInfo>(MemberList.None);
            CreateMap<Entity.CodeTypeSystem, Ticket.CodeTypeSystem>(MemberList.None).ReverseMap();
            CreateMap<Entity.CodeType, Ticket.CodeType>(MemberList.None).ReverseMap();

            // Payment, tax and discount
            CreateMap<Entity.Payment, Ticket.Payment>(MemberList.None).ReverseMap();
            CreateMap<Entity.PaidDetail, Ticket.PaidDetail>(MemberList.None).ReverseMap();
            CreateMap<Entity.TicketDiscount, Ticket.Discount>(MemberList.None).ReverseMap();
            CreateMap<Entity.Discount, Ticket.Discount>(MemberList.None);
            CreateMap<Entity.TaxGroup, Ticket.TaxGroupDTO>(MemberList.None);
            CreateMap<Entity.TaxCode, Ticket.TaxCodeDTO>(MemberList.None);

            // Attachments
            CreateMap<Entity.WorkOrderAttachmentLite, Ticket.FileData>(MemberList.None).ReverseMap();
            CreateMap<Entity.OfflineAttachments, Ticket.FileData>(MemberList.None).ReverseMap();
            CreateMap<Entity.Estimate.EstimateAttachment, Ticket.EstimateAttachmentModel>(MemberList.None).ReverseMap();
            CreateMap<Entity.Estimate.EstimateAttachment, Ticket.FileData>(MemberList.None);
            CreateMap<Ticket.EstimateAttachmentModel, Ticket.FileData>(MemberList.None).ReverseMap();
            CreateMap<Entity.ItemAttachments, Ticket.Attachment>(MemberList.None);

            // Equipment
            CreateMap<Entity.Equipment, Ticket.Equipment>(MemberList.None).ReverseMap();
            CreateMap<LioModels.EquipmentModel, Ticket.Equipment>(MemberList.None);
            CreateMap<Entity.EquipmentWarranty, Ticket.EquipmentWarranty>(MemberList.None).ReverseMap();
            CreateMap<Entity.EquipmentCategory, Ticket.EquipmentCategory>(MemberList.None);
            CreateMap<Entity.EquipmentManufacturers, Ticket.EquipmentCategory>(MemberList.None);
            CreateMap<LioModels.WarrantyTypeModel, Ticket.WarrantyType>(MemberList.None);
            CreateMap<Entity.ServiceAgreementEquipment, Ticket.ServiceAgreementEquipment>(MemberList.None).ReverseMap();

            // Service agreements
            CreateMap<Entity.ServiceAgreement, ServiceAgreements.ServiceAgreement>(MemberList.None).ReverseMap();
            CreateMap<Entity.ServiceAgreementAttachment, ServiceAgreements.ServiceAgreementAttachment>(MemberList.None).ReverseMap();
            CreateMap<Entity.ServiceAgreementItem, Ticket.ServiceAgreementItem>(MemberList.None);
            CreateMap<LioModels.ServiceAgreementCategory, ViewModels.ServiceAgreementItemTree>(MemberList.None);

            // Signed-in user
            CreateMap<Entity.User, UserInfo>(MemberList.None);
            CreateMap<Entity.Company, User.Company>(MemberList.None);
            CreateMap<Entity.SecurityRole, User.SecurityRoles>(MemberList.None);
        }
    }
}
