/*
 * Builds one JSON object from every prefab that WeaponFactory.LoadAll returns, with one field per
 * prefab name whose value is the JSON produced by that prefab's WeaponInfo component. Entries with
 * no prefab or no WeaponInfo are skipped.
 */
using UnityEngine;
using System.Collections.Generic;

public class WeaponStatusUtil : DataPorting
{
    public override JSONObject ExportToJsonObject()
    {
        WeaponFactory weaponFactory = WeaponFactory.GetFactory();
        List<PrefabInfo> prefabInfoList = weaponFactory.LoadAll();

        JSONObject jsonObj = new JSONObject();

        foreach (PrefabInfo prefabInfo in prefabInfoList)
        {
            if (prefabInfo == null) continue;
            if (prefabInfo.Prefab == null) continue;

            WeaponInfo src = prefabInfo.Prefab.GetComponent<WeaponInfo>();
            if (src == null) continue;

            JSONObject childObject = src.ExportToJsonObject();

            jsonObj.AddField( prefabInfo.PrefabName, childObject );
        }

        return jsonObj;
    }

    public override bool ImportFromJsonObject(JSONObject jsonObject)
    {

        return false;
    }
}
