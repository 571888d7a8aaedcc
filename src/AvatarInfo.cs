/*
 * Configures a layered sprite avatar: it picks which parts show for a level, swaps its material
 * and weapons, and orders its sprite renderers. A level change walks the AvatarPart components
 * under the child named "root" and enables or destroys them. ChangeAvatarShape then asks
 * AvatarMaterialManager for a material matching the shape's material type, the shear and clip
 * modes, and the shape's tint. MakeAvatar runs a level change and then CollectPartSortingLayers.
 * PaintAvatar and SortChildSprites act only on the renderer list that CollectPartSortingLayers
 * caches, so they do nothing until it has been filled. BuildDefaultSpriteOrder instead rewrites
 * sorting orders from a fixed name list.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class AvatarInfo : MonoBehaviour {
    /// <summary>
    /// Settings kept for one avatar level; ChangeAvatarShape reads the MaterialType and TintColor
    /// of the shape whose AvatarLevel matches.
    /// </summary>
    [Serializable]
    public class AvatarShape {
        public int AvatarLevel = 1;
        public AvatarInfo.MATERIAL_TYPE MaterialType = AvatarInfo.MATERIAL_TYPE.RGB;
        /// <summary>
        /// Holds a material instance made for this shape by ChangeAvatarShape; being non-public,
        /// Unity does not serialize it.
        /// </summary>
        UnityEngine.Material ClonedAvatarMaterial = null;
        public UnityEngine.Color TintColor = Color.white;
        public float AvatarScale = 1f;

        /// <summary>
        /// Shallow copy, with the cached material cleared so the copy does not share the instance
        /// made for the original.
        /// </summary>
        public AvatarInfo.AvatarShape Duplicate()
        {
            AvatarInfo.AvatarShape cloned = this.MemberwiseClone() as AvatarInfo.AvatarShape;
            cloned.ClonedAvatarMaterial = null;
            return cloned;
        }

        public void SetClonedAvatarMaterial(UnityEngine.Material avatarMaterialInstance)
        {
            this.ClonedAvatarMaterial = avatarMaterialInstance;
        }

        public UnityEngine.Material GetClonedAvatarMaterial()
        {
            return this.ClonedAvatarMaterial;
        }
    }

    public float BossScale = 1f;
    /// <summary>
    /// Searched by FindAvatarShape, so only the first entry for a given level is ever used.
    /// </summary>
    public List<AvatarInfo.AvatarShape> AvatarShapes = new List<AvatarInfo.AvatarShape>();
    public GameObject ShadowGameObject;

	public enum MATERIAL_TYPE
	{
		RGB  = 0,
		HSV  = 1,
	}
	
	public enum SHEAR_TYPE
	{
		ONE_TO_ONE = 0,
		SHEAR      = 1,
	}
	
	public enum CLIP_TYPE
	{
		CLIP_NO   = 0,
		CLIP_RECT = 1,
	}
    
    /// <summary>
    /// GUI path: never shears and never destroys parts, so hidden parts stay available for a later
    /// level change.
    /// </summary>
    public void ChangeAvatarLevelInGui( int avatarLevel, CLIP_TYPE clipType )
    {
        ChangeAvatarLevel( avatarLevel, SHEAR_TYPE.ONE_TO_ONE, clipType, false );
    }
    
    /// <summary>
    /// In the scene, shear follows the SceneConfig SpriteIsShear flag and falls back to one-to-one
    /// when no SceneConfig exists; clipping is always off.
    /// </summary>
    public void ChangeAvatarLevelInWorld( int avatarLevel, bool destroyNonLevel )
    {
        SceneConfig sceneConfig = SceneConfig.GetSceneConfig();
        if ( sceneConfig == null )
        {
            ChangeAvatarLevel( avatarLevel, SHEAR_TYPE.ONE_TO_ONE, CLIP_TYPE.CLIP_NO, destroyNonLevel );
        }
        else {
            SHEAR_TYPE shearType = SHEAR_TYPE.ONE_TO_ONE;
            if ( sceneConfig.SpriteIsShear ) {
                shearType = SHEAR_TYPE.SHEAR;
            }
            ChangeAvatarLevel( avatarLevel, shearType, CLIP_TYPE.CLIP_NO, destroyNonLevel );
        }
    }

    /// <summary>
    /// Returns the first shape with this level, or null when none matches.
    /// </summary>
    public AvatarShape FindAvatarShape( int avatarLevel )
    {
        return AvatarShapes.Find((x)=>x.AvatarLevel == avatarLevel);
    }

    /// <summary>
    /// Nothing happens when the manager cannot be found. When the level has no shape, the manager's
    /// DefaultAvatarShape is used, so any instance made then is stored on that shared default.
    /// Lookup first tries a prefab entry whose colour already equals the tint; only on a miss is a
    /// new instance made and remembered on the shape.
    /// </summary>
    public void ChangeAvatarShape( int avatarLevel, SHEAR_TYPE shearType, CLIP_TYPE clipType )
    {
        AvatarShape avatarShape = FindAvatarShape( avatarLevel );
        AvatarMaterialManager avatarMaterialManager = AvatarMaterialManager.GetAvatarMaterialManager();
        if ( avatarMaterialManager == null ) {
            return;
        }
        
        if ( avatarShape == null ) {
            avatarShape = avatarMaterialManager.DefaultAvatarShape;
        }
        
        bool isCloned = false;
        UnityEngine.Material instantiateMaterial = avatarMaterialManager.FindPrefabMaterial( 
            avatarShape.MaterialType, shearType, clipType, avatarShape.TintColor );
        if ( instantiateMaterial == null ) {
            instantiateMaterial = avatarMaterialManager.InstanticatePrefabMaterial(
                avatarShape.MaterialType, shearType, clipType, avatarShape.TintColor );
            isCloned = true;
            avatarShape.SetClonedAvatarMaterial( instantiateMaterial );
        }

        // Rect clipping hands the material to ShaderRectClipper instead of assigning it to
        // renderers; the second argument is true only when the material is the prefab's own rather
        // than a new instance.
        if ( clipType == CLIP_TYPE.CLIP_RECT ) {
            ShaderRectClipper shaderRectClipper = this.gameObject.GetComponent<ShaderRectClipper>();
            shaderRectClipper.ApplyOnStart = false;
            shaderRectClipper.ChangeMaterialPrefab( instantiateMaterial, !isCloned );
        }
        else {
			// Without clipping, every Renderer from this object down gets the material.
			ChangeAvatarMaterial( transform, instantiateMaterial );
        }
    }
    
    /// <summary>
    /// Wraps star levels onto 1..3: star 4 gives ((4-1)%3)+1 = 1 and star 6 gives 3. Star 0 gives
    /// 0, because the C# remainder of -1 keeps its sign.
    /// </summary>
    static public int StarLevelToAvatarLevel( int starLevel ) {
        int avatarLevel = (( starLevel - 1 ) % 3 )+1;
        return avatarLevel;
    }
    
    /// <summary>
    /// Parts outside the level are destroyed first, and only then is the renderer list collected
    /// from what remains; PaintAvatar and SortChildSprites depend on that list.
    /// </summary>
    public void MakeAvatar( int avatarLevel )
    {
        ChangeAvatarLevelInWorld( avatarLevel, true );
        CollectPartSortingLayers();
    }

    /// <summary>
    /// Depth-first collection of every AvatarPart in the subtree, including the start transform
    /// itself.
    /// </summary>
    void GatherAllAvatarParts( Transform targetTransform, List<AvatarPart> avatarParts )
    {
        AvatarPart avatarPart = targetTransform.gameObject.GetComponent<AvatarPart>();
        if ( avatarPart != null )
        {
            avatarParts.Add( avatarPart );
        }
        
        foreach ( Transform childTransform in targetTransform ) {
            GatherAllAvatarParts( childTransform, avatarParts );
        }
    }

    /// <summary>
    /// Only parts under the direct child named "root" are considered; without that child the method
    /// returns before touching parts or material.
    /// </summary>
    public void ChangeAvatarLevel( int avatarLevel, SHEAR_TYPE shearType, CLIP_TYPE clipType, bool destroyNonLevel )
    {
		const bool ENABLED_VALUE = true;
        
        List<AvatarPart> avatarParts = new List<AvatarPart>();
        Transform rootTransform = this.transform.Find("root");
        if ( rootTransform == null ) {
            return;
        }

        GatherAllAvatarParts( rootTransform, avatarParts );
        
        // Same wrap as StarLevelToAvatarLevel, e.g. 5 becomes 2.
        avatarLevel = ((avatarLevel-1)%3)+1;
        foreach ( var avatarPart in avatarParts ) {
            // A part is on only if the flag for this level is set; a wrapped level of 0 or below
            // matches no flag, so every part counts as off.
            bool enabled = ( avatarLevel == 1 && avatarPart.Level1 )
                        || ( avatarLevel == 2 && avatarPart.Level2 )
                        || ( avatarLevel == 3 && avatarPart.Level3 == ENABLED_VALUE );
            // Unity destroys the object only at the end of the frame; detaching it first takes it
            // out of the hierarchy at once, so CollectPartSortingLayers, run right after in
            // MakeAvatar, does not pick it up.
            if ( !enabled && destroyNonLevel ) {
                avatarPart.transform.parent = null;
                UnityEngine.Object.Destroy( avatarPart.gameObject );
            }
            else {
                // Kept parts are shown only when they are enabled for the level and also marked
                // DefaultActive.
                avatarPart.gameObject.SetActive( enabled && avatarPart.DefaultActive );
            }
        }

        ChangeAvatarShape( avatarLevel, shearType, clipType );
    }

    /// <summary>
    /// Same depth-first walk as GatherAllAvatarParts, for AvatarWeapon markers.
    /// </summary>
    void GatherAllAvatarWeapons( Transform targetTransform, List<AvatarWeapon> avatarWeapons ) 
    {
        AvatarWeapon avatarWeapon = targetTransform.gameObject.GetComponent<AvatarWeapon>();
        if ( avatarWeapon != null )
        {
            avatarWeapons.Add( avatarWeapon );
        }
        
        foreach ( Transform childTransform in targetTransform ) {
            GatherAllAvatarWeapons( childTransform, avatarWeapons );
        }
    }
    
    /// <summary>
    /// Replaces each AvatarWeapon under "root" with a copy of the prefab's "AvatarWeapon" child, or
    /// of its descendant named by the marker's PartName. The copy takes the old renderer's sorting
    /// order, the old name and the old local transform, then goes under the old parent. Markers are
    /// gathered before any replacement, so the new objects are not visited in the same call.
    /// </summary>
    public void ChangeAvatarWeapon( GameObject weaponPrefab, string layerName, string sortingLayerName )
    {
        if ( weaponPrefab == null ) {
            return;
        }
        
        Transform rootTransform = this.transform.Find("root");
        if ( rootTransform == null ) {
            return;
        }

        List<AvatarWeapon> avatarWeapons = new List<AvatarWeapon>();
        GatherAllAvatarWeapons( rootTransform, avatarWeapons );
        
        Transform weaponTransform = weaponPrefab.transform.Find("AvatarWeapon");
        // -1 means leave the copy's layer as instantiated; NameToLayer also returns -1 for an
        // unknown name, with the same effect.
        int layer = -1;
        if ( layerName != string.Empty ) {
            layer = LayerMask.NameToLayer( layerName );
        }
        
        foreach ( var avatarWeapon in avatarWeapons ) {
            // An empty PartName uses the whole AvatarWeapon child of the prefab.
            Transform targetTransform = weaponTransform;
            if ( avatarWeapon.PartName != string.Empty ) {
                targetTransform = weaponTransform.transform.Find( avatarWeapon.PartName );
            }
            if ( targetTransform == null ) {
                continue;
            }
            
            GameObject newWeaponObject = GameObject.Instantiate( targetTransform.gameObject ) as GameObject;
            if ( newWeaponObject == null ) {
                continue;
            }
            
            if ( layer != -1 ) {
                newWeaponObject.layer = layer;
            }
            
            // The parent is read now because the old object is detached and destroyed below.
            Transform parentTransform = avatarWeapon.transform.parent;
            SpriteRenderer oldSpriteRenderer = avatarWeapon.GetComponent<SpriteRenderer>();
            SpriteRenderer newSpriteRenderer = newWeaponObject.gameObject.GetComponent<SpriteRenderer>();
            if ( oldSpriteRenderer == null || newSpriteRenderer == null ) {
                continue;
            }
            newSpriteRenderer.sortingOrder = oldSpriteRenderer.sortingOrder;
            
            // An empty sortingLayerName keeps the copy's own sorting layer.
            if ( sortingLayerName != string.Empty ) {
                newSpriteRenderer.sortingLayerName = sortingLayerName;
            }
            
            newWeaponObject.name = avatarWeapon.name;
            LocalTransformData.CopyLocalToLocal( avatarWeapon.transform, newWeaponObject.transform );

            // Detaching and destroying at once keeps the old weapon from sitting beside its
            // replacement under the same parent for the rest of the frame.
            avatarWeapon.transform.parent = null;
            GameObject.DestroyImmediate( avatarWeapon.gameObject );
            
            LocalTransformData.AttachKeepingLocal( newWeaponObject.transform, parentTransform );
        }
    }
    
    /// <summary>
    /// Looks the prefab up by id through WeaponFactory; an unknown id leaves the avatar unchanged.
    /// </summary>
    public void ChangeAvatarWeapon( string avatarWeaponNameId, string layerName, string sortingLayerName )
    {
        WeaponFactory weaponFactory = WeaponFactory.GetFactory();
        GameObject weaponPrefab = weaponFactory.FindPrefab( avatarWeaponNameId );
        if ( weaponPrefab == null ) {
            return;
        }
        
        ChangeAvatarWeapon( weaponPrefab, layerName, sortingLayerName );
    }

    /// <summary>
    /// Sets the sorting order of every SpriteRenderer found by TransformUtil.FindAllDescendant,
    /// using a fixed back-to-front name list. A renderer's rank is its name's index in the list;
    /// after sorting, positions become orders 10, 20, 30 and so on. Example: "body" (index 12),
    /// "head" (41) and an unlisted "cape" (55) get 10, 20 and 30. The cached PartSortingLayers list
    /// is not touched.
    /// </summary>
    public void BuildDefaultSpriteOrder()
    {
        string[] defaultListArray = {
            "body_back",
            "right_thigh",
            "right_leg",
            "right_foot",
            "right_hand",
            "right_arm",
            "riding_right_arm",
            "riding_right_hand",
            "riding_right_thigh",
            "riding_right_leg",
            "riding_body",
            "riding_head",
            "body",
            "riding_left_arm",
            "riding_left_hand",
            "riding_left_thigh",
            "riding_left_leg",
            "left_thigh",
            "neck2_0",
            "neck2_1",
            "neck2_2",
            "neck2_3",
            "neck2_4",
            "neck1_0",
            "neck1_1",
            "neck1_2",
            "neck1_3",
            "neck1_4",
            "neck1_5",
            "neck1_6",
            "neck0_0",
            "neck0_1",
            "neck0_2",
            "neck0_3",
            "neck0_4",
            "neck0_5",
            "neck0_6",
            "left_arm",
            "left_leg",
            "left_foot",
            "body_front",
            "head",
            "head_front",
            "head2",
            "head1",
            "head0",
            "riding_tail",
            "riding_head_front",
            "bow",
            "arrow",
            "club",
            "left_hand",
            "tail",
            "tail0",
            "tail1",
        };
        
        List<string> defaultList = new List<string>( defaultListArray );
        List<PartSortingLayer> partSortingLayers = new List<PartSortingLayer>();
        // Unlisted names take ranks from the list length upward, one per renderer in discovery
        // order, so they never tie with a listed name.
        int startPrivateSortingOrder = defaultListArray.Length;

        List<Transform> transformList = new List<Transform>();
        TransformUtil.FindAllDescendant( this.transform, transformList );
        foreach ( Transform childTransform in transformList ) {
            SpriteRenderer spriteRenderer = childTransform.gameObject.GetComponent<SpriteRenderer>();
            if ( spriteRenderer == null ) {
                continue;
            }
            int findIndex = defaultList.FindIndex( (s)=> (s == childTransform.gameObject.name) );
            int privateSortingOrder = findIndex;
            if ( privateSortingOrder == -1 ) {
                privateSortingOrder = startPrivateSortingOrder;
                startPrivateSortingOrder ++;
            }

            PartSortingLayer item = new PartSortingLayer();
            item.Renderer = spriteRenderer;
            item.PrivateSortingOrder = privateSortingOrder;
            partSortingLayers.Add( item );
        }
        
        // Ties, such as two renderers with the same listed name, may end in either order because
        // List.Sort is not stable.
        partSortingLayers.Sort((x,y)=>x.PrivateSortingOrder - y.PrivateSortingOrder);
        for ( int i = 0; i < partSortingLayers.Count; i ++ ) {
            SpriteRenderer spriteRenderer = partSortingLayers[i].Renderer;
            if ( spriteRenderer == null ) {
                continue;
            }
            
            // Only the position after sorting counts, not the rank; steps of 10 leave nine unused
            // orders between neighbouring parts.
            const int SPACE_OF_SORTING_LAYER = 10;
            spriteRenderer.sortingOrder = ( i + 1 ) * SPACE_OF_SORTING_LAYER;
        }
    }
    
    /// <summary>
    /// Tints only renderers in the cached list, so it has no effect before CollectPartSortingLayers
    /// runs; destroyed renderers compare equal to null in Unity and are skipped.
    /// </summary>
    public void PaintAvatar( Color color )
    {
        foreach ( PartSortingLayer part in this.PartSortingLayers )
        {
            SpriteRenderer renderer = part.Renderer;
            if ( renderer != null ) {
                renderer.color = color;
            }
        }
    }

    /// <summary>
    /// Filled by CollectPartSortingLayers and kept sorted by each renderer's sortingOrder at
    /// collection time.
    /// </summary>
    private List<PartSortingLayer> PartSortingLayers = new List<PartSortingLayer>();
    /// <summary>
    /// Pairs a renderer with its sort key: a name rank in BuildDefaultSpriteOrder, the existing
    /// sortingOrder in CollectPartSortingLayers.
    /// </summary>
    public struct PartSortingLayer {
        public SpriteRenderer Renderer;
        public int PrivateSortingOrder;
    }

    /// <summary>
    /// Rebuilds the cache from scratch, then sorts it ascending by the sortingOrder each renderer
    /// had when collected.
    /// </summary>
    public void CollectPartSortingLayers()
    {
        PartSortingLayers.Clear();
        CollectPartSortingLayers( this.transform, PartSortingLayers );
        PartSortingLayers.Sort((x,y)=>x.PrivateSortingOrder - y.PrivateSortingOrder);
    }
    
    private void CollectPartSortingLayers( Transform targetTransform, List<PartSortingLayer> partSortingLayers )
    {
        // A transform with a Skill component stops the walk, so neither it nor anything beneath it
        // is collected.
        Skill skill = targetTransform.GetComponent<Skill>();
        if ( skill != null ) {
            return;
        }
        SpriteRenderer spriteRenderer = targetTransform.GetComponent<SpriteRenderer>();
        if ( spriteRenderer != null ) {
            PartSortingLayer item = new PartSortingLayer();
            item.Renderer = spriteRenderer;
            item.PrivateSortingOrder = spriteRenderer.sortingOrder;
            partSortingLayers.Add( item );
        }
        
        foreach( Transform childTransform in targetTransform ) {
            CollectPartSortingLayers( childTransform, partSortingLayers );
        }
    }

    /// <summary>
    /// Returns the cached list itself, not a copy; a later CollectPartSortingLayers call changes
    /// what the caller holds.
    /// </summary>
    public List<PartSortingLayer> GetPartSortingLayers()
    {
        return PartSortingLayers;
    }

    /// <summary>
    /// Gives the cached renderers consecutive orders starting at baseSortingOrder and returns the
    /// next free value, which can serve as the base of another call. Example: base 100 with three
    /// live renderers sets 100, 101 and 102 and returns 103; null renderers are skipped without
    /// using up a number.
    /// </summary>
    public int SortChildSprites( int baseSortingOrder )
    {
        int sortingOrder = baseSortingOrder;
        for ( int i = 0; i < PartSortingLayers.Count; i ++ ) {
            SpriteRenderer spriteRenderer = PartSortingLayers[i].Renderer;
            if ( spriteRenderer != null ) {
                spriteRenderer.sortingOrder = sortingOrder;
                sortingOrder ++;
            }
        }
        
        return sortingOrder;
    }
    
    /// <summary>
    /// Assigns the material to the Renderer on targetTransform, then to every descendant, depth
    /// first.
    /// </summary>
    public void ChangeAvatarMaterial( Transform targetTransform, Material newMaterial )
    {
        if ( targetTransform.GetComponent<Renderer>() != null ) {
            targetTransform.GetComponent<Renderer>().material = newMaterial;
        }
        
        foreach ( Transform childTransform in targetTransform ) {
            ChangeAvatarMaterial( childTransform, newMaterial );
        }
    }
    
    /// <summary>
    /// Resets the whole avatar to the manager's DefaultSpriteMaterial; does nothing if the manager
    /// is missing.
    /// </summary>
    public void ChangeAvatarMaterialToDefault()
    {
        AvatarMaterialManager materialManager = AvatarMaterialManager.GetAvatarMaterialManager();
        if ( materialManager == null ) {
            return;
        }
        
        ChangeAvatarMaterial( transform, materialManager.DefaultSpriteMaterial );
    }
    
	/// <summary>
	/// Distance from this object's pivot down to the bottom of the CharacterController capsule, in
	/// local units. Example: height 2 and center.y 0.5 give 1 - 0.5 = 0.5. Without a
	/// CharacterController the result is 0.
	/// </summary>
	public float ComputeAvatarBaseToCenter()
	{
		CharacterController cc = gameObject.GetComponent< CharacterController >();
		if( cc == null ){
			return 0f;
		}

		float length = cc.height * 0.5f - cc.center.y;
		return length;
	}
}
