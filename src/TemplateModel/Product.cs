/*
 * A product's descriptive, nutrition and price data as templates see it, read-only once built.
 * Category is a plain string here, where the front's IProduct holds an IProductCategory object.
 */
using System;

namespace Brarovo.Front.Api.DeliverySms.TemplateModel
{
    public sealed class Product
    {
        /// <summary>
        /// Fourteen positional arguments: six strings in a row, then four nutrition decimals and
        /// the price, so keep calls in parameter order.
        /// </summary>
        public Product(Guid id, string name, string fullName, string description, string foreignName, string descriptionForeign, string kitchenName, decimal foodValueFat, decimal foodValueProtein, decimal foodValueCarbohydrate, decimal foodValueCaloricity, decimal price, string number, string category)
        {
            Id = id;
            Name = name;
            FullName = fullName;
            Description = description;
            ForeignName = foreignName;
            DescriptionForeign = descriptionForeign;
            KitchenName = kitchenName;
            FoodValueFat = foodValueFat;
            FoodValueProtein = foodValueProtein;
            FoodValueCarbohydrate = foodValueCarbohydrate;
            FoodValueCaloricity = foodValueCaloricity;
            Price = price;
            Number = number;
            Category = category;
        }

        public Guid Id { get; }
        /// <summary>
        /// The example's cooking text joins this over all items, giving "Pizza Margherita, Greek
        /// salad".
        /// </summary>
        public string Name { get; }
        public string FullName { get; }
        public string Description { get; }
        public string ForeignName { get; }
        public string DescriptionForeign { get; }
        public string KitchenName { get; }
        public decimal FoodValueFat { get; }
        public decimal FoodValueProtein { get; }
        public decimal FoodValueCarbohydrate { get; }
        public decimal FoodValueCaloricity { get; }
        public decimal Price { get; }
        /// <summary>
        /// A string, as in the front's IProduct, not a numeric value.
        /// </summary>
        public string Number { get; }
        public string Category { get; }
    }
}
