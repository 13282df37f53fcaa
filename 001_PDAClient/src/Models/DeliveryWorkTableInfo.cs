/*
 * Plain data holder for one delivery work table's header: invoice, date, total, vendor and site,
 * the DSDHeaderModel edit-list and redemption modes, and whether new items are allowed.
 */
namespace PDAClient.Models
{
    public class DeliveryWorkTableInfo
    {
        public string InvoiceNum { get; set; }
        public string DeliveryDate { get; set; }
        public decimal TotalAmount { get; set; }
        public string VendorId { get; set; }
        public string SiteNum { get; set; }
        public DSDHeaderModel.ChangeListTypes EditListTyp { get; set; }
        public DSDHeaderModel.TrackRedemptionTypes RedemptionTyp { get; set; }
        public bool AllowNewItems { get; set; }
    }
}
