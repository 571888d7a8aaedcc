using UnityEngine;

    /// <summary>
    /// Destroys its object once the Projectile on the same object reaches the target radius.
    /// </summary>
    public class ProjectileCollisionDestroyer : MonoBehaviour
    {
		private Projectile ObservingProjectile;

        // Use this for initialization
		void Start () 
        {
			ObservingProjectile = this.GetComponent<Projectile>();
		}
		
		// Update is called once per frame
		void Update () 
        {
			// Needs a Projectile on the same object; otherwise this is null every frame.
			if(ObservingProjectile.IsInTargetCollisionRadius())
				GameObject.Destroy(this.gameObject);
		}
	}
