/*
 * Holds a delivery address for templates as plain strings, set once by the constructor and
 * read-only afterwards. Region, Street and City are names here, where the front's IAddress holds
 * objects.
 */
namespace Brarovo.Front.Api.DeliverySms.TemplateModel
{
    /// <summary>
    /// Reduced is the short form that texts show.
    /// </summary>
    public sealed class Address
    {
        /// <summary>
        /// Eleven string arguments in a row, so swapping two still compiles; keep calls in
        /// parameter order.
        /// </summary>
        public Address(string reduced, string region, string street, string city, string house, string building, string flat, string entrance, string floor, string doorphone, string additionalInfo)
        {
            Reduced = reduced;
            Region = region;
            Street = street;
            City = city;
            House = house;
            Building = building;
            Flat = flat;
            Entrance = entrance;
            Floor = floor;
            Doorphone = doorphone;
            AdditionalInfo = additionalInfo;
        }

        /// <summary>
        /// The example's on-way template prints this value.
        /// </summary>
        public string Reduced { get; }
        public string Region { get; }
        public string Street { get; }
        public string City { get; }
        public string House { get; }
        public string Building { get; }
        public string Flat { get; }
        public string Entrance { get; }
        public string Floor { get; }
        public string Doorphone { get; }
        public string AdditionalInfo { get; }
    }
}
