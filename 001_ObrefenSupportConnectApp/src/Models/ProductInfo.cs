/*
 * ProductData wraps a data list of ProductInfo items, each carrying one product name string.
 */
using System.Collections.Generic;

namespace Obrefen.Support.ConnectApp.Models
{
    public class ProductInfo
    {
        public string DB_Product_Name { get; set; }
    }
    public class ProductData
    {
        public List<ProductInfo> data { get; set; }
    }

}
