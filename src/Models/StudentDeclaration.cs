/*
 * A student declaration: year, optional concluding year, institution and study period.
 */
namespace Fusion.MobileHealthFund.Core.Models
{
    public class StudentDeclaration
    {
        public int Year {get;set;}
        public int? ConcludesYear { get; set; }
        public string Institution { get; set; }
        public string StudyPeriod { get; set; }
    }
}
