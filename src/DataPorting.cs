/*
 * Base component that saves JSON to, and loads it from, a file named after the GameObject under
 * the data_porting folder. Subclasses supply the content by overriding ExportToJsonObject and
 * ImportFromJsonObject.
 */
using UnityEngine;

public class DataPorting : MonoBehaviour
{
    private const string ExportedPath = "ResourceForge/data_porting";

    public virtual JSONObject ExportToJsonObject()
    {
        return null;
    }

    public virtual bool ImportFromJsonObject( JSONObject jsonObject )
    {
        return false;
    }

    public void ExportToJsonFile()
    {
        JSONObject jsonObj = ExportToJsonObject();
        string jsonText = jsonObj.print( true );

        TextFileUtil.SaveText(jsonText, ExportedPath, name + ".json" );

    }

    public void ImportFromJsonFile()
    {
        string jsonText = TextFileUtil.LoadText(ExportedPath, name + ".json");
        JSONObject jsonObj = new JSONObject(jsonText);
        if( jsonObj != null )
        {
            ImportFromJsonObject( jsonObj );
        }

    }
}
