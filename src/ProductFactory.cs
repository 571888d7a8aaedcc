using UnityEngine;

/// <summary>
/// Shop product prefabs, each holding a Product (Resources folder "Product").
/// </summary>
public class ProductFactory : ResourceFactory
{
    private static ProductFactory FactoryInstance = null;

    private ProductFactory() : base("Product")
    {
    }

    public static ProductFactory GetFactory()
    {
        if (FactoryInstance == null)
        {
            FactoryInstance = new ProductFactory();
        }
        return FactoryInstance;
    }

    public Product FindProduct(string productId)
    {
        return FindPrefabComponent<Product>(productId);
    }
}
