/*
 * Collects the values of the ComponentType component on every target into one list and logs each
 * one as head path and value. It then turns the list into a CsvTable and logs its CSV text. All
 * targets share one path list, and each traversal pops what it pushed, so the next target starts
 * with an empty path.
 */
using System.Collections.Generic;
using UnityEngine;

public class CsvUtilObject : MonoBehaviour {
    public string ComponentType = string.Empty;
    public List<GameObject> TargetList = new List<GameObject>();

    public void TraverseGameObject() {
        List<string> path = new List<string>();
        bool targetObjectIsChanged = false;

        CsvUtil.TraverseDataList traverseDataList = new CsvUtil.TraverseDataList();

        foreach( GameObject targetObject in TargetList ) {
            CsvUtil.TraverseGameObject( targetObject, ComponentType, path, null, ref targetObjectIsChanged, traverseDataList );
        }

        string text = string.Empty;
        foreach( CsvUtil.DataInfo dataInfo in traverseDataList.DataInfoList ) {
            text = text + dataInfo.HeadStringPath + ":" + dataInfo.Value + "\n";

        }

        Debug.Log( text );

        CsvTable table = new CsvTable();
        table.ImportFromTraverseDataList( traverseDataList );

        string table_text = table.ExportToCsvText();

        Debug.Log( table_text );

    }



}
