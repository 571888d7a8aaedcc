using UnityEngine;

/// <summary>
/// Weapon prefabs, each holding a WeaponInfo (Resources folder "Weapon").
/// </summary>
public class WeaponFactory : ResourceFactory
{
    private static WeaponFactory FactoryInstance = null;

    private WeaponFactory() : base("Weapon")
    {
    }

    public static WeaponFactory GetFactory()
    {
        if (FactoryInstance == null)
        {
            FactoryInstance = new WeaponFactory();
        }
        return FactoryInstance;
    }
}
