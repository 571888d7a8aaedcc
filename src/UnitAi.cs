using UnityEngine;

public class UnitAi : MonoBehaviour
{
    // Use this for initialization
    void Start ()
    {
    }
    
    // Update is called once per frame
    void Update ()
    {
        // Runs every frame, but Think only acts when a UnitInfo component is present.
        Think();
    }
    
    
    #region Think
    
    private void Think()
    {
        UnitInfo unitInfo = this.gameObject.GetComponent<UnitInfo>();
        
        if(unitInfo != null)
            Think(unitInfo);
    }

    /// <summary>
    /// Currently does nothing with the unit info.
    /// </summary>
    private void Think(UnitInfo unitInfo)
    {
    }
    
    #endregion
}
