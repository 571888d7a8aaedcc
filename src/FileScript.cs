/*
 * Saves and loads objects as XML files under Application.dataPath. SaveObject serializes with
 * XmlSerializer to a UTF-8 string and writes it to the file, replacing any existing one.
 * LoadObject checks FileExists, reads the whole file and deserializes it. The T given to
 * LoadObject must match the type that was saved, because each serializer is built from typeof(T).
 */
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using UnityEngine;

/// <summary>
/// This class allows Monobehaviors to write and Read XML
/// files that use XML Serialization. Another Option
/// would be to write them manually with an XML writer.
/// </summary>
public class FileScript
{
    public FileScript()
    {
    }

    #region HelperFunctions
    static private string SerializeObject<T>(T pObject)
    {
        string XmlizedString = null;
        MemoryStream memoryStream = new MemoryStream();
        XmlSerializer xs = new XmlSerializer(typeof(T));
        XmlTextWriter xmlTextWriter = new XmlTextWriter(memoryStream, Encoding.UTF8);

        xs.Serialize(xmlTextWriter, pObject);
        // The writer's BaseStream is the MemoryStream passed to it above, so this reads back the
        // bytes just serialized.
        memoryStream = (MemoryStream)xmlTextWriter.BaseStream;
        XmlizedString = StringUtil.UTF8ByteArrayToString(memoryStream.ToArray());
        return XmlizedString;
    }

    static private T DeserializeObject<T>(string pXmlizedString)
    {
        XmlSerializer xs = new XmlSerializer(typeof(T));
        MemoryStream memoryStream = new MemoryStream(StringUtil.StringToUTF8ByteArray(pXmlizedString));
        return (T)xs.Deserialize(memoryStream);
    }

    static private void CreateXML(string stringData,string fileName)
    {
        string path = Application.dataPath;
        StreamWriter writer;
        // An existing file is deleted and then recreated, so none of its old contents remain after
        // a shorter write.
        FileInfo t = new FileInfo(path + "\\" + fileName);
        if (!t.Exists)
        {
            writer = t.CreateText();
        }
        else
        {
            t.Delete();
            writer = t.CreateText();
        }
        writer.Write(stringData);
        writer.Close();
        CDebug.Log("File written.");
    }

    static private string LoadXML(string fileName)
    {
        string path = Application.dataPath;
        {
            // File.OpenText throws if the file is missing; LoadObject avoids this by calling
            // FileExists first.
            StreamReader r = File.OpenText(path + "\\" + fileName);
            string info = r.ReadToEnd();
            r.Close();
            CDebug.Log("File Read");
            return info;
        }
    }
    #endregion

    #region Functions
    public static void SaveObject<T>(T data, string fileName)
    {
        string stringData = SerializeObject(data);
        CreateXML(stringData , fileName);
    }

    public static T LoadObject<T>(string fileName)
    {
        // A missing file gives default(T), which is null for reference types. A file that exists
        // but holds malformed XML still throws from Deserialize.
        if (FileExists(fileName) == false)
        {
            return default(T);
        }

        string stringData = LoadXML(fileName);
        T gotData = DeserializeObject<T>(stringData);
        return gotData;
    }

    public static bool FileExists(string fileName)
    {
        string path = Application.dataPath;
        return System.IO.File.Exists(path + "\\" + fileName);
    }
    #endregion
}
