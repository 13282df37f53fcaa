namespace PDAClient.Models
{
    /// <summary>
    /// What frmInv collected for a new delivery, handed to frmCentral.OpenNewDelivery.
    /// </summary>
    public class DeliveryDetails
    {
        public string InvoiceNumber { get; set; }
        public string InvoiceTotalAmmount { get; set; }
        public string Vendor { get; set; }
        public int SiteNumber { get; set; }
        public bool Clicked { get; set; }
        public bool Canceled { get; set; }
        public DSDHeaderModel.ChangeListTypes ChangeListType { get; set; }
        public DSDHeaderModel.TrackRedemptionTypes TrackRedemption { get; set; }
    }
}
