/*
 * Holds the header fields of one inventory file: its site, department range and creation text.
 */
namespace PDAClient.Models
{
    public class InvHeaderModel
    {
        public int Id { get; set; }
        public string Filename { get; set; }
        public string SiteNumber { get; set; }
        public double startDepartment { get; set; }
        public double endDepartment { get; set; }
        public string Created { get; set; }

        public InvHeaderModel()
        {

        }
    }
}
