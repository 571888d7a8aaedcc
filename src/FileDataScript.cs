using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Holds two integers and a nested struct that carries a list of sub records; WriteTestingData
/// fills all of them with fixed sample values.
/// </summary>
public class FileDataScript  {
    public void WriteTestingData()
    {
        a = 1;
        b = 3;
        d.a = 4;
        d.b = 5;
        // A new list replaces any earlier one, so repeated calls still leave exactly one sub
        // entry.
        d.SubData = new List<StructedSubData>();
        StructedSubData sub = new StructedSubData();
        sub.s = "sub data string";
        sub.a = 6;
        d.SubData.Add(sub);
    }

    public int a;
    public int b;
public struct StructedSubData
      {
          public string s;
          public int a;
      }
        
    public struct StructedData
    {
        public int a;
        public int b;
        public List<StructedSubData> SubData;
    }
    public StructedData d;
}
