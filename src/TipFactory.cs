using UnityEngine;

/// <summary>
/// Tip prefabs shown on the loading screen, by tip id (Resources folder "Tip").
/// </summary>
public class TipFactory : ResourceFactory
{
    private static TipFactory FactoryInstance = null;

    private TipFactory() : base("Tip")
    {
    }

    public static TipFactory GetFactory()
    {
        if (FactoryInstance == null)
        {
            FactoryInstance = new TipFactory();
        }
        return FactoryInstance;
    }
}
