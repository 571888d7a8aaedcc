/*
 * Keeps one pool of DamageText objects for each DAMAGE_SHAPE_TYPE, indexed by the enum's int
 * value. CreateDamageText reuses the most recently returned text of that shape or creates one from
 * the matching prefab, sets its colour and passes along the running RenderingOrder.
 * RestoreDamageText hides a text and puts it back. The manager itself is a lazily created
 * singleton.
 */
using UnityEngine;
using System.Collections.Generic;

public class DamageTextManager : MonoBehaviour {
    public enum DAMAGE_COLOR_TYPE : int
    {
        COLOR_ENEMY_NORMAL,
		COLOR_ENEMY_CRITICAL,
		COLOR_MYTEAM_NORMAL,
		COLOR_MYTEAM_CRITICAL,
		COLOR_HEAL,
    }

    public enum DAMAGE_SHAPE_TYPE : int {
        DAMAGE_NORMAL,
		DAMAGE_ENEMY_CRITICAL,
		DAMAGE_MYTEAM_CRITICAL,
		DAMAGE_MISS,
		DAMAGE_HEAL,
	}


    public GameObject NormalDamagePrefab;
	public GameObject EnemyCriticalDamagePrefab;
	public GameObject MyTeamCriticalDamagePrefab;
	public GameObject MissDamagePrefab;
	public GameObject HealDamagePrefab;

    public class DamageTextPool
    {
        public List<DamageText> DamageTextObjects = new List<DamageText>();
    }
    /// <summary>
    /// Entry i holds the pool for the DAMAGE_SHAPE_TYPE whose value is i.
    /// </summary>
    List<DamageTextPool> DamagePools = new List<DamageTextPool>();

    public static DamageTextManager DamageTextManagerInstance = null;

	public float CriticalDamageTextHeight = 250.0f;

	public Color DamageColor_EnemyNormal = Color.white;
	public Color DamageColor_EnemyCritical = Color.white;
	public Color DamageColor_MyTeamNormal = Color.white;
	public Color DamageColor_MyTeamCritical = Color.white;
	public Color DamageColor_Heal = Color.white;

	/// <summary>
	/// Grows with every created text and is never reset here, so newer texts draw above older ones.
	/// </summary>
	int RenderingOrder = 0;

    private DamageTextManager()
    {
        // Creates one empty pool per DAMAGE_SHAPE_TYPE value, five in all.
        int DamageKind = System.Enum.GetValues(typeof(DAMAGE_SHAPE_TYPE)).Length;
        for (int i = 0; i < DamageKind; ++i)
        {
            DamageTextPool pool = new DamageTextPool();
            DamagePools.Add(pool);
        }
    }

    public static DamageTextManager GetDamageTextManager()
    {
        if (DamageTextManagerInstance == null)
        {
            ManualFactory Factory = ManualFactory.GetFactory();
            // Obtained once and cached in the static field; later calls return the cached
            // component.
            GameObject DamageTextManager = Factory.CreatePrefab("DamageTextManager");

            DamageTextManagerInstance = DamageTextManager.GetComponent<DamageTextManager>();
        }

        return DamageTextManagerInstance;
    }

	Color DamageColorTypeToColor( DAMAGE_COLOR_TYPE damageColorType )
	{
		switch( damageColorType )
		{
		case DAMAGE_COLOR_TYPE.COLOR_ENEMY_NORMAL:
			return DamageColor_EnemyNormal;
		case DAMAGE_COLOR_TYPE.COLOR_ENEMY_CRITICAL :
			return DamageColor_EnemyCritical;
		case DAMAGE_COLOR_TYPE.COLOR_MYTEAM_NORMAL:
			return DamageColor_MyTeamNormal;
		case DAMAGE_COLOR_TYPE.COLOR_MYTEAM_CRITICAL:
			return DamageColor_MyTeamCritical;
		case DAMAGE_COLOR_TYPE.COLOR_HEAL:
			return DamageColor_Heal;
		default:
			return Color.white;
		}
	}

	public DamageText CreateDamageText( DAMAGE_SHAPE_TYPE damageShapeType, DAMAGE_COLOR_TYPE damageColorType, int damageValue )
    {
        // An out-of-range shape value throws from the list indexer.
        var pool = DamagePools[(int)damageShapeType];
        if (pool == null)
        {
            return null;
        }

		Color rgb = DamageColorTypeToColor( damageColorType );

        if (0 < pool.DamageTextObjects.Count)
        {
            // Takes from the end of the list, so the most recently returned text is reused first.
            DamageText pooledText = pool.DamageTextObjects[pool.DamageTextObjects.Count - 1];
            pool.DamageTextObjects.RemoveAt(pool.DamageTextObjects.Count - 1);
			RenderingOrder = pooledText.InitDamageText(RenderingOrder, rgb );
            return pooledText;
        }

        // 새로생성
        GameObject DamagePrefab = null;
        switch (damageShapeType)
        {
        case DAMAGE_SHAPE_TYPE.DAMAGE_NORMAL:
                DamagePrefab = NormalDamagePrefab;
            break;
		case DAMAGE_SHAPE_TYPE.DAMAGE_ENEMY_CRITICAL :
			DamagePrefab = EnemyCriticalDamagePrefab;
			break;
		case DAMAGE_SHAPE_TYPE.DAMAGE_MYTEAM_CRITICAL :
			DamagePrefab = MyTeamCriticalDamagePrefab;
			break;
		case DAMAGE_SHAPE_TYPE.DAMAGE_MISS:
			DamagePrefab = MissDamagePrefab;
			break;
		case DAMAGE_SHAPE_TYPE.DAMAGE_HEAL:
			DamagePrefab = HealDamagePrefab;
			break;
        }

        if (DamagePrefab == null)
        {
            return null;
        }

        // Newly created texts join a pool only when RestoreDamageText is called for them.
        GameObject damageObject = (GameObject)GameObject.Instantiate(DamagePrefab);
        
        DamageText damageText = damageObject.GetComponent<DamageText>();
        damageText.SetPrefabDamageText(DamagePrefab);
		RenderingOrder = damageText.InitDamageText(RenderingOrder, rgb );
        
        // New texts are parented under the manager.
        LocalTransformData.AttachKeepingLocal(damageObject.transform, transform);
        return damageText;
    }

    public void RestoreDamageText(DamageText damageText)
    {
        damageText.gameObject.SetActive(false);
        // The pool is chosen by the text's own DamageShapeType field, so each prefab must set the
        // same shape it is created for.
        DamagePools[(int)damageText.DamageShapeType].DamageTextObjects.Add(damageText);
    }
}
