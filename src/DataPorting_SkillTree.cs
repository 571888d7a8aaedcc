/*
 * Builds one JSON object from every prefab that SkillTreeFactory.LoadAll returns, with one field
 * per prefab name whose value is the JSON produced by that prefab's SkillTree component. Entries
 * with no prefab or no SkillTree are skipped.
 */
using UnityEngine;
using System.Collections.Generic;

public class DataPorting_SkillTree : DataPorting {

    public override JSONObject ExportToJsonObject()
    {
        SkillTreeFactory skillTreeFactory = SkillTreeFactory.GetFactory();
        List<PrefabInfo> prefabInfoList = skillTreeFactory.LoadAll();

        JSONObject jsonObj = new JSONObject();

        foreach (PrefabInfo prefabInfo in prefabInfoList)
        {
            if (prefabInfo == null) continue;
            if (prefabInfo.Prefab == null) continue;

            SkillTree src = prefabInfo.Prefab.GetComponent<SkillTree>();
            if (src == null) continue;

            JSONObject treeJsonObj = src.ExportToJsonObject();

            jsonObj.AddField(prefabInfo.PrefabName, treeJsonObj );
        }

        return jsonObj;
    }

    public override bool ImportFromJsonObject(JSONObject jsonObject)
    {

        return false;
    }
}
