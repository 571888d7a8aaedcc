/*
 * Supplies avatar materials from a shared instance, found on first use, that holds prefab
 * materials keyed by material type, shear mode and clip mode, plus a default sprite material and a
 * default avatar shape. AvatarInfo first calls FindPrefabMaterial for an entry already tinted to
 * the wanted colour. Only on a miss does it call InstanticatePrefabMaterial, which copies a
 * matching entry and applies the tint.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class AvatarMaterialManager : MonoBehaviour {
	static AvatarMaterialManager AvatarMaterialManagerPrefagb = null;
	
    /// <summary>
    /// The first non-null result from ManualFactory is kept for later calls; a null result is not
    /// cached, so the lookup repeats until it succeeds.
    /// </summary>
    static public AvatarMaterialManager GetAvatarMaterialManager()
    {
        if ( AvatarMaterialManagerPrefagb == null ) 
        {
            ManualFactory manualFactory = ManualFactory.GetFactory();
            
            AvatarMaterialManagerPrefagb = manualFactory.FindPrefabComponent<AvatarMaterialManager>("AvatarMaterialManager");
        }
		
		return AvatarMaterialManagerPrefagb;
    }
	
	[Serializable]
    public class AvatarMaterialData {
        public AvatarInfo.MATERIAL_TYPE MaterialType;
        public AvatarInfo.SHEAR_TYPE ShearType;
        public AvatarInfo.CLIP_TYPE ClipType;
        public Material MaterialObject;
        
        /// <summary>
        /// Shallow copy; the copy shares the same Material object.
        /// </summary>
        public AvatarMaterialData Duplicate()
        {
            return this.MemberwiseClone() as AvatarMaterialData;
        }
    }
    
    public Material DefaultSpriteMaterial;
    public AvatarInfo.AvatarShape DefaultAvatarShape = new AvatarInfo.AvatarShape();
    public List< AvatarMaterialData > PrefabMaterials = new List< AvatarMaterialData >();
    
    /// <summary>
    /// Returns the first entry matching all three modes whose material colour equals the tint
    /// exactly, or null; no new material is made.
    /// </summary>
    public Material FindPrefabMaterial( AvatarInfo.MATERIAL_TYPE materialType, AvatarInfo.SHEAR_TYPE shearType, AvatarInfo.CLIP_TYPE clipType, Color tintColor )
    {
		AvatarMaterialManager.AvatarMaterialData avatarMaterialData = PrefabMaterials.Find((x)=>(
			x != null
			&& x.MaterialType == materialType
			&& x.ShearType == shearType
			&& x.ClipType == clipType
			&& x.MaterialObject != null
			&& x.MaterialObject.color == tintColor
        ));
        if ( avatarMaterialData == null ) {
            return null;
        }
        
        return avatarMaterialData.MaterialObject;
    }
	
    /// <summary>
    /// Matches on the three modes only, ignoring colour. It clones the first matching entry and
    /// sets the tint on the clone, so each call makes a new Material. Returns null when no entry
    /// matches.
    /// </summary>
    public Material InstanticatePrefabMaterial( AvatarInfo.MATERIAL_TYPE materialType, AvatarInfo.SHEAR_TYPE shearType, AvatarInfo.CLIP_TYPE clipType, Color tintColor )
    {
        AvatarMaterialManager.AvatarMaterialData avatarMaterialData = PrefabMaterials.Find((x)=>(
			x != null
			&& x.MaterialType == materialType
			&& x.ShearType == shearType
			&& x.ClipType == clipType
			&& x.MaterialObject != null
        ));
        if ( avatarMaterialData == null ) {
            return null;
        }
        
        Material instatinateMat = Material.Instantiate( avatarMaterialData.MaterialObject ) as Material;
        instatinateMat.color = tintColor;
        return instatinateMat;
    }
}
