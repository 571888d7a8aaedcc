/******************************************************
 * 맵 혹은 캐릭터 리소스 로딩을 담당한다.
 ******************************************************/
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class PreLoader_Resources : MonoBehaviour
{
	/// <summary>
	/// When IsCharacter is true the character route through CharacterFactory is taken and
	/// FactoryNameId is ignored; otherwise FactoryNameId picks the factory.
	/// </summary>
	public struct LoadingResource
	{
        public bool IsCharacter;
        public string FactoryNameId;
        public string ResourcePath;
    }

    /// <summary>
    /// Shared result slot: each load coroutine writes here and its caller reads it right after the
    /// yield, so loads must run one at a time or one result would overwrite another.
    /// </summary>
    UnityEngine.Object LoadingAsset;
    bool LoadingIsDone = false;
    /// <summary>
    /// While true, Resources.Load runs synchronously inside the coroutine instead of
    /// Resources.LoadAsync.
    /// </summary>
    bool ForceAsyncToSync = true;

    /// <summary>
    /// Starts loading and returns at once; callers poll IsLoadingDone. A null list counts as done
    /// immediately.
    /// </summary>
    public void LoadResources(List<LoadingResource> loadingResources)
    {
        CDebug.Log("Enter LoadSceneAssets ...");

        LoadingIsDone = false;
        if (loadingResources != null)
        {
            StartCoroutine(LoadCharactersRoutine(loadingResources));
        }
        else
        {
            LoadingIsDone = true;
        }
        CDebug.Log("Exit LoadSceneAssets ...");
    }

    public bool IsLoadingDone()
    {
        return LoadingIsDone;
    }

    /// <summary>
    /// Entries load strictly in order, and LoadingIsDone is set only after the last one.
    /// </summary>
    IEnumerator LoadCharactersRoutine(List<LoadingResource> loadingResources)
    {
        foreach (LoadingResource loadingResource in loadingResources)
        {
            if (loadingResource.IsCharacter)
            {
                yield return StartCoroutine(LoadCharacterPrefabsAsync(loadingResource.ResourcePath));
            }
            else
            {
                ResourceFactory resourceFactory = ResourceFactories.FindFactory(loadingResource.FactoryNameId);
                yield return StartCoroutine(LoadFactoryAssetAsync(resourceFactory, loadingResource.ResourcePath));
            }
        }

        LoadingIsDone = true;
    }

    /// <summary>
    /// Loads the character info prefab, its avatar, its skill trees, each distinct skill, each
    /// skill's animations and then its usual animations. A missing character info or avatar ends
    /// this character's load, though the outer loop moves on to the next entry; a missing skill
    /// tree or skill is skipped.
    /// </summary>
    IEnumerator LoadCharacterPrefabsAsync(string characterInfoName)
    {
        yield return StartCoroutine(LoadFactoryAssetAsync(CharacterFactory.GetFactory(), characterInfoName));
        if (LoadingAsset == null)
        {
            CDebug.Log("Loading Error");
            yield break;
        }
        // The character info asset must be a GameObject carrying CharacterInfo.
        GameObject characterInfoPrefab = (GameObject)LoadingAsset;
        {
            CharacterInfo characterInfo = characterInfoPrefab.GetComponent<CharacterInfo>();

            yield return StartCoroutine(LoadFactoryAssetAsync(AvatarFactory.GetFactory(), characterInfo.AvatarName));
            if (LoadingAsset == null)
            {
                CDebug.Log("Loading Error");
                yield break;
            }

            // skills
            {
                // Skill names are gathered across all trees first, so a skill shared by several
                // trees or levels loads once.
                List<string> skillNames = new List<string>();
                foreach (CharacterInfo.SkillTreeData skillTreeData in characterInfo.SkillTreeList)
                {
                    yield return StartCoroutine(LoadFactoryAssetAsync(SkillTreeFactory.GetFactory(), skillTreeData.SkillTreeName));
                    if (LoadingAsset == null)
                    {
                        CDebug.Log("Loading Error");
                        continue;
                    }
                    GameObject skillTreePrefab = (GameObject)LoadingAsset;
                    SkillTree skillTree = skillTreePrefab.GetComponent<SkillTree>();

                    foreach (var skills in skillTree.SkillTreeLevelList)
                    {
                        if (skills == null)
                        {
                            continue;
                        }
                        foreach (SkillTree.ChainSkillInfo chainSkillInfo in skills.ChainSkills)
                        {
                            if (skillNames.FindIndex(x => x == chainSkillInfo.SkillName) == -1)
                            {
                                skillNames.Add(chainSkillInfo.SkillName);
                            }
                        }
                    }
                }
                foreach (string skillName in skillNames)
                {
                    yield return StartCoroutine(LoadFactoryAssetAsync(SkillFactory.GetFactory(), skillName));
                    if (LoadingAsset == null)
                    {
                        CDebug.Log("Loading Error");
                        continue;
                    }

                    GameObject skillPrefab = (GameObject)LoadingAsset;
                    { 
                        Skill skill = skillPrefab.GetComponent<Skill>();
                        {
                            List<string> skillAnimationNames = skill.FindAllAnimationNames();
                            foreach (string animationName in skillAnimationNames)
                            {
                                // Animation load failures are skipped without logging.
                                yield return StartCoroutine(LoadFactoryAssetAsync(SkillAnimationFactory.GetFactory(), animationName));
                                if (LoadingAsset == null)
                                {
                                    continue;
                                }
                            }
                        }                        
                    }
                }
            }

            // animations
            foreach (CharacterInfo.UsualAnimation usualAnimation in characterInfo.UsualAnimations)
            {
                // Falls back through the explicit ClipName, then character name plus '_' plus
                // Name, then avatar name plus '_' plus Name, then Name alone, stopping at the
                // first that loads. For example, Name Idle with character Knight and avatar Human
                // tries Knight_Idle, Human_Idle and Idle. The clip is not kept here; the load only
                // fills the factory cache.
                string unualAnimationName = usualAnimation.Name;
                UnityEngine.Object animationClip = null;
                // An empty ClipName skips the explicit-clip step.
                if (usualAnimation.ClipName != string.Empty)
                {
                    yield return StartCoroutine(LoadFactoryAssetAsync(UsualAnimationFactory.GetFactory(), usualAnimation.ClipName));
                    animationClip = LoadingAsset;
                }
                if (animationClip == null)
                {
                    string animationName = characterInfo.name + "_" + unualAnimationName;
                    yield return StartCoroutine(LoadFactoryAssetAsync(UsualAnimationFactory.GetFactory(), animationName));
                    animationClip = LoadingAsset;
                }
                if (animationClip == null)
                {
                    string animationName = characterInfo.AvatarName + "_" + unualAnimationName;
                    yield return StartCoroutine(LoadFactoryAssetAsync(UsualAnimationFactory.GetFactory(), animationName));
                    animationClip = LoadingAsset;
                }
                if (animationClip == null)
                {
                    string animationName = unualAnimationName;
                    yield return StartCoroutine(LoadFactoryAssetAsync(UsualAnimationFactory.GetFactory(), animationName));
                    animationClip = LoadingAsset;
                }
            }
        }
    }

    /// <summary>
    /// Not an iterator itself, so the log and the clearing of LoadingAsset run when it is called,
    /// not when the returned routine starts.
    /// </summary>
    IEnumerator LoadAssetAsync(string asssetName)
    {
        CDebug.Log("LoadAssetAsync:" + asssetName);

        LoadingAsset = null;

        return LoadAsyncResource(asssetName);
    }

    /// <summary>
    /// Checks the factory cache by the short name first. On a miss it loads from the factory's
    /// folder plus '/' plus the name and adds the result to the factory, so later requests for the
    /// same name hit the cache.
    /// </summary>
    IEnumerator LoadFactoryAssetAsync(ResourceFactory factory, string asssetName)
    {
        CDebug.Log("Enter LoadFactoryAssetAsync:" + asssetName);

        LoadingAsset = null;

        string fullAsssetName = factory.GetFactoryFolder() + '/' + asssetName;

        LoadingAsset = factory.FindExistingObject(asssetName);
        if (LoadingAsset != null)
        {
            CDebug.Log("Existing Asset:" + fullAsssetName);
            yield break;
        }

        yield return StartCoroutine(LoadAsyncResource(fullAsssetName));

        if (LoadingAsset != null)
        {
            CDebug.Log("Async Loaded Asset:" + fullAsssetName);
            factory.AddObject(LoadingAsset);
        }

        CDebug.Log("Exit LoadFactoryAssetAsync:" + asssetName);
    }

    /// <summary>
    /// Both branches leave LoadingAsset null when the asset is not found.
    /// </summary>
    IEnumerator LoadAsyncResource(string asssetName)
    {
        CDebug.Log("Enter LoadAsyncResource:" + asssetName);
        if (ForceAsyncToSync)
        {
            LoadingAsset = Resources.Load(asssetName);
        }
        else
        {
            ResourceRequest request = Resources.LoadAsync(asssetName);
            yield return request;
            LoadingAsset = request.asset;
        }

        CDebug.Log("Exit LoadAsyncResource:" + asssetName);
    }
}
