/*
 * Equality and hashing rest only on Code, so two instances with the same Code, including both
 * null, are equal whatever their Name.
 */
namespace Fusion.MobileHealthFund.Core.Models
{
    public class MessageType : ISelectableItem
    {
        public string Code { get; set; }
        public string Name { get; set; }

        public override bool Equals(object obj)
        {
            var item = obj as MessageType;
            // Null or any other type makes item null, so the result is false.
            return item is object && item.Code == Code;
        }

        public override int GetHashCode()
        {
            return Code?.GetHashCode() ?? 0;
        }
    }
}
