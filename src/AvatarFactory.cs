using UnityEngine;

/// <summary>
/// Avatar prefabs (the drawn body of a character), each holding an AvatarInfo (Resources folder "Avatar").
/// </summary>
public class AvatarFactory : ResourceFactory
{
    private static AvatarFactory FactoryInstance = null;

    private AvatarFactory() : base("Avatar")
    {
    }

    public static AvatarFactory GetFactory()
    {
        if (FactoryInstance == null)
        {
            FactoryInstance = new AvatarFactory();
        }
        return FactoryInstance;
    }

    public AvatarInfo FindAvatar(string avatarName)
    {
        return FindPrefabComponent<AvatarInfo>(avatarName);
    }
}
