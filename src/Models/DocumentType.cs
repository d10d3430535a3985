/*
 * Names a document type and gives it a link.
 */
namespace Fusion.MobileHealthFund.Core.Models
{
    public class DocumentType
    {
        public string Name { get; set; }

        public string Url { get; set; }
    }
}
