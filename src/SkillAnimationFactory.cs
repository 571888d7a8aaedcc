using UnityEngine;

/// <summary>
/// Animation clips of the skills, by animation name (Resources folder "SkillAnimation"). Each
/// clip is a prefab whose AnimationClipObject holds it.
/// </summary>
public class SkillAnimationFactory : ResourceFactory
{
    private static SkillAnimationFactory FactoryInstance = null;

    private SkillAnimationFactory() : base("SkillAnimation")
    {
    }

    public static SkillAnimationFactory GetFactory()
    {
        if (FactoryInstance == null)
        {
            FactoryInstance = new SkillAnimationFactory();
        }
        return FactoryInstance;
    }
}
