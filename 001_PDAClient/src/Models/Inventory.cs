/*
 * Exposes the inherited inventory_no under the name ref_no.
 */
namespace PDAClient.Models
{
    public class Inventory : ScannedItem 
    {
        public string ref_no
        {
            get { return inventory_no; }
            set { inventory_no = value; }
        }
    }
}
