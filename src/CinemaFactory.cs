using UnityEngine;

/// <summary>
/// Cinema prefabs (stories and tutorials) by story id (Resources folder "Cinema").
/// </summary>
public class CinemaFactory : ResourceFactory
{
    private static CinemaFactory FactoryInstance = null;

    private CinemaFactory() : base("Cinema")
    {
    }

    public static CinemaFactory GetFactory()
    {
        if (FactoryInstance == null)
        {
            FactoryInstance = new CinemaFactory();
        }
        return FactoryInstance;
    }
}
