using UnityEngine;

/// <summary>
/// Animation clips of the characters' usual moves (idle, walk, ...), by clip name (Resources
/// folder "UsualAnimation"). Each clip is a prefab whose AnimationClipObject holds it.
/// </summary>
public class UsualAnimationFactory : ResourceFactory
{
    private static UsualAnimationFactory FactoryInstance = null;

    private UsualAnimationFactory() : base("UsualAnimation")
    {
    }

    public static UsualAnimationFactory GetFactory()
    {
        if (FactoryInstance == null)
        {
            FactoryInstance = new UsualAnimationFactory();
        }
        return FactoryInstance;
    }
}
