/*
 * Plain data classes holding a list of SKUs, each pairing a product id with a float price.
 */
using UnityEngine;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace ZaltaZa 
{
    public class SkuDetails
    {
        public List<Sku> skus;
    }

    public class Sku
    {
        public string productId;
        public float priceValue;
    }
}
