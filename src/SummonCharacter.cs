/*
 * Raises a spawned character's transform upward each frame by UpSpeed times the frame time. Once
 * the character's base position rises above SummonBasePosition.y, it applies the stored physics
 * type, enables AI and destroys this object. While the object or its Character component is
 * missing, nothing happens.
 */
using UnityEngine;

public class SummonCharacter : MonoBehaviour
{
    public CHARACTER_PHYSICS_TYPE	SpawnedCharacterPhysicsType;
    public Vector3	SummonBasePosition;
    public GameObject SpawnedCharacterObject;
    public float UpSpeed;

    // Use this for initialization
    void Start ()
    {
    }
    
    // Update is called once per frame
    void Update ()
    {
        if(SpawnedCharacterObject == null)
            return;

        Character spawnedCharacter = SpawnedCharacterObject.GetComponent<Character>();
        if(spawnedCharacter == null)
            return;
            
        Vector3 characterBasePos = spawnedCharacter.GetCharacterBasePosition();
        // The comparison is strict, so a character exactly at the target height moves one more
        // step. With UpSpeed 2 and a 0.5 s frame, each step adds 1.
        if(SummonBasePosition.y < characterBasePos.y)
        {    
            spawnedCharacter.CharacterPhysicsType = SpawnedCharacterPhysicsType;
            spawnedCharacter.SetAiIsAllowed(true);
            Destroy(this.gameObject);
        }
        else
        {
            float moveY  = UpSpeed * Time.deltaTime;
            Vector3 characterPos = spawnedCharacter.transform.position;
            characterPos.y += moveY;
            spawnedCharacter.transform.position = characterPos;
        }
    }
}
