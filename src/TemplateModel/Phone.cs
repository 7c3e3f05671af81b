/*
 * Wraps one phone number as text, for the customer's Phones list.
 */
namespace Brarovo.Front.Api.DeliverySms.TemplateModel
{
    public sealed class Phone
    {
        public Phone(string value)
        {
            Value = value;
        }

        public string Value { get; }
    }
}
