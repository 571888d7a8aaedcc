/*
 * Holds a weapon's class type and its base stats per star level, and turns them into JSON and
 * back. WeaponState is one typed stat value, StarWeaponStatus groups two lists of them under a
 * star level, and StarsWeaponStatus is the list of star levels. Each level exports and imports its
 * own children, so the component's ExportToJsonObject and ImportFromJsonObject cover the whole
 * tree. A separate export writes a differently named layout that holds only the non-fixed stats.
 */
using UnityEngine;
using System.Collections.Generic;
using System;


public class WeaponInfo : MonoBehaviour {

    // state of weapon
    [System.Serializable]
    public class WeaponState {
        public WEAPON_STATE_TYPE Type;
        public float Value = 0.0f;

        public WeaponState Duplicate() {
            // A shallow copy is enough because both fields are value types.
            return ( WeaponState )MemberwiseClone();
        }

        public JSONObject ExportToJsonObject() {
            JSONObject jsonObject = new JSONObject();
            // The type is stored by enum name, so saved data is matched by name rather than by
            // number.
            jsonObject.AddField( "Type", this.Type.ToString() );
            jsonObject.AddField( "Value", this.Value );

            return jsonObject;
        }

        /// <summary>
        /// Returns false without reading Value when the Type text does not name a WEAPON_STATE_TYPE
        /// member, leaving Type and Value unchanged.
        /// </summary>
        public bool ImportFromJsonObject( JSONObject jsonObject ) {
            string typeText = string.Empty;
            jsonObject.GetField( ref typeText, "Type", string.Empty );
            object typeObject = EnumTryParse.TryParse( typeof( WEAPON_STATE_TYPE ), typeText );
            if ( typeObject == null ) {
                return false;
            }
            this.Type = ( WEAPON_STATE_TYPE )typeObject;

            jsonObject.GetField( ref this.Value, "Value", 0.0f );

            return true;
        }
    };
    // weapon data
    [System.Serializable]
    public class StarWeaponStatus {
        public int StarLevel = 0;
        public List<WeaponState> WeaponStatus = new List<WeaponState>();
        public List<WeaponState> FixedWeaponStatus = new List<WeaponState>();

        public JSONObject ExportToJsonObject() {
            JSONObject jsonObject = new JSONObject();
            jsonObject.AddField( "StarLevel", this.StarLevel );

            JSONObject weaponStatusJsonObject = new JSONObject( JSONObject.Type.ARRAY );
            jsonObject.AddField( "WeaponStatus", weaponStatusJsonObject );
            foreach( WeaponState weaponState in this.WeaponStatus ) {
                weaponStatusJsonObject.Add( weaponState.ExportToJsonObject() );
            }

            JSONObject fixedWeaponStatusJsonObject = new JSONObject( JSONObject.Type.ARRAY );
            jsonObject.AddField( "FixedWeaponStatus", fixedWeaponStatusJsonObject );
            foreach( WeaponState weaponState in this.FixedWeaponStatus ) {
                fixedWeaponStatusJsonObject.Add( weaponState.ExportToJsonObject() );
            }
            return jsonObject;
        }
        /// <summary>
        /// Both lists are cleared and refilled in JSON order. An entry whose Type fails to parse is
        /// still added, keeping a fresh WeaponState's default Type and a Value of 0.
        /// </summary>
        public bool ImportFromJsonObject( JSONObject jsonObject ) {
            jsonObject.GetField( ref this.StarLevel, "StarLevel", 0 );
            JSONObject weaponStatusJsonObject = jsonObject.GetField( "WeaponStatus" );
            JSONObject fixedWeaponStatusJsonObject = jsonObject.GetField( "FixedWeaponStatus" );
            WeaponStatus.Clear();
            foreach( JSONObject weaponStatusObject in weaponStatusJsonObject.list ) {
                WeaponState weaponState = new WeaponState();
                weaponState.ImportFromJsonObject( weaponStatusObject );
                WeaponStatus.Add( weaponState );
            };

            FixedWeaponStatus.Clear();
            foreach( JSONObject weaponStatusObject in fixedWeaponStatusJsonObject.list ) {
                WeaponState weaponState = new WeaponState();
                weaponState.ImportFromJsonObject( weaponStatusObject );
                FixedWeaponStatus.Add( weaponState );
            };

            return true;
        }
    };

    [System.Serializable]
    public class StarsWeaponStatus {
        public List<StarWeaponStatus> StarLevels = new List<StarWeaponStatus>();

        public JSONObject ExportToJsonObject() {
            // Each star level becomes one array element, in list order.
            JSONObject jsonObject = new JSONObject( JSONObject.Type.ARRAY );

            foreach( StarWeaponStatus starWeaponStatus in StarLevels ) {
                jsonObject.Add( starWeaponStatus.ExportToJsonObject() );
            }

            return jsonObject;
        }

        /// <summary>
        /// Returns false and leaves StarLevels untouched when the JSON is not an array; otherwise
        /// it replaces them in order.
        /// </summary>
        public bool ImportFromJsonObject( JSONObject jsonObject ) {
            if ( !jsonObject.IsArray ) {
                return false;
            }

            StarLevels.Clear();
            foreach( JSONObject starWeaponStatusObject in jsonObject.list ) {
                StarWeaponStatus starWeaponStatus = new StarWeaponStatus();

                starWeaponStatus.ImportFromJsonObject( starWeaponStatusObject );
                StarLevels.Add( starWeaponStatus );
            }

            return true;
        }
    };

    public bool IsDefaultWeapon = false;

    // The class type of weapon
    public WeaponClassType.CLASS_TYPE WeaponClassType;
    // 基礎ステータス情報
    public StarsWeaponStatus WeaponBaseStatus;

    public string GetItemClassType() {
        return "ItemClass_Weapon";
    }

    /// <summary>
    /// Writes each star level's "star_level" and "star_status" into the same root object, with
    /// "type" and "value" keys per stat; FixedWeaponStatus is not written.
    /// </summary>
    JSONObject ExportWeaponToDbRuleJsonData( StarsWeaponStatus weaponStatus ) {
        JSONObject rootJsonObject = new JSONObject();

        foreach( StarWeaponStatus starWeaponStatus in weaponStatus.StarLevels ) {
            JSONObject starParam = new JSONObject();

            rootJsonObject.AddField( "star_level", starWeaponStatus.StarLevel );
            JSONObject starParamList = new JSONObject( JSONObject.Type.ARRAY );
            rootJsonObject.AddField( "star_status", starParamList );

            for( int i = 0; i < starWeaponStatus.WeaponStatus.Count ; ++i ) {
                JSONObject param = new JSONObject();
                param.AddField( "type", starWeaponStatus.WeaponStatus[i].Type.ToString() );
                param.AddField( "value", starWeaponStatus.WeaponStatus[i].Value );

                starParamList.list.Add( param );
            }
        }

        return rootJsonObject;
    }

    /// <summary>
    /// Wraps that export under "base_status".
    /// </summary>
    public JSONObject ExportWeaponToDbRuleJsonData() {
        JSONObject rootJsonObject = new JSONObject();

        JSONObject jsonObject = ExportWeaponToDbRuleJsonData( this.WeaponBaseStatus );
        rootJsonObject.AddField( "base_status", jsonObject );

        return rootJsonObject;
    }

    /// <summary>
    /// For a game object named "Sword" this gives "Item_Sword".
    /// </summary>
    public string ToWeaponItemNameId() {
        string itemNameId = "Item_" + gameObject.name;
        return itemNameId;
    }

    /// <summary>
    /// The enum member name, e.g. "knight".
    /// </summary>
    public string GetItemSubClassType() {
        return WeaponClassType.ToString();
    }

    // 指定した星レベルが存在するかどうかを確認する。
    public bool HasStarLevel( int starLevel ) {
        // False when WeaponBaseStatus is unassigned; otherwise true if any entry has that level.
        if ( WeaponBaseStatus != null && WeaponBaseStatus.StarLevels.Find( x => x.StarLevel == starLevel ) != null ) {
            return true;
        }
        return false;
    }
    // 星レベルの最小値と最大値を取得する
    public bool GetMinMaxStarLevel( out int minStarLevel, out int maxStarLevel ) {
        // Level 0 entries are skipped, and -1 marks that no level has been seen yet. For levels
        // [0, 3, 1, 5] the result is 1 and 5 with true; when only level 0 exists, both stay -1 and
        // false is returned.
        minStarLevel = -1;
        maxStarLevel = -1;

        if ( WeaponBaseStatus == null ) return false;
        if ( WeaponBaseStatus.StarLevels ==null ) return false;

        for( int i = 0; i < WeaponBaseStatus.StarLevels.Count ; ++i ) {
            // skip default-weapon
            if ( WeaponBaseStatus.StarLevels[i].StarLevel == 0 ) continue;

            if ( minStarLevel == -1 ) {
                minStarLevel = WeaponBaseStatus.StarLevels[i].StarLevel;
                maxStarLevel = WeaponBaseStatus.StarLevels[i].StarLevel;
            }
            else {
                if ( WeaponBaseStatus.StarLevels[i].StarLevel < minStarLevel ) {
                    minStarLevel = WeaponBaseStatus.StarLevels[i].StarLevel;
                }
                if ( maxStarLevel < WeaponBaseStatus.StarLevels[i].StarLevel ) {
                    maxStarLevel = WeaponBaseStatus.StarLevels[i].StarLevel;
                }
            }
        }

        if ( maxStarLevel == -1 ) {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Requires WeaponBaseStatus to be assigned; the class type is written by enum name.
    /// </summary>
    public JSONObject ExportToJsonObject() {
        JSONObject jsonObject = new JSONObject();
        jsonObject.AddField( "WeaponClassType", this.WeaponClassType.ToString() );
        jsonObject.AddField( "WeaponBaseStatus", this.WeaponBaseStatus.ExportToJsonObject() );
        return jsonObject;
    }

    /// <summary>
    /// Reads the class type by name first and returns false before touching the base status if it
    /// does not parse; otherwise it returns the base status import result.
    /// </summary>
    public bool ImportFromJsonObject( JSONObject jsonObject ) {
        JSONObject weaponClassTypeObject = jsonObject.GetField( "WeaponClassType" );
        JSONObject weaponBaseStatusObject = jsonObject.GetField( "WeaponBaseStatus" );

        // The text must match a CLASS_TYPE member name such as "archer".
        object weaponClassTypeValue = EnumTryParse.TryParse( typeof( WeaponClassType.CLASS_TYPE ), weaponClassTypeObject.str );
        if ( weaponClassTypeValue == null ) {
            return false;
        }
        this.WeaponClassType = ( WeaponClassType.CLASS_TYPE )weaponClassTypeValue;

        return this.WeaponBaseStatus.ImportFromJsonObject( weaponBaseStatusObject );
    }
    public MultiLanguage.ProperLangText GetWeaponNameText() {
        MultiLanguage.ProperLangText langText = MultiLanguage.KeyToText( gameObject, "WeaponName" );
        return langText;
    }
};
