/*
 * Marks a point where a damage effect prefab is spawned and attached as a child.
 */
using UnityEngine;

public class DamagePoint : MonoBehaviour {
    public GameObject DamageEffectPrefab;
    public float DamageEffectDelayTime = 0.2f;
    
	// Use this for initialization
	void Awake () {
       // Disabled at Awake, so Update never runs, though SpawnAndAttachEffect can still be called.
       this.enabled = false;

    }
	
	void Start () {
	
	}

    void Update()
    {
    }

    public void SpawnAndAttachEffect()
    {
        // The prefab's local transform is copied first, so the effect keeps its authored offset
        // once it is parented here.
        GameObject BecomePointEffect = (GameObject)GameObject.Instantiate(DamageEffectPrefab);
        LocalTransformData.CopyLocalToLocal(DamageEffectPrefab.transform, BecomePointEffect.transform);
        LocalTransformData.AttachKeepingLocal(BecomePointEffect.transform, this.gameObject.transform);
    }
}
