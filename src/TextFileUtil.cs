/*
 * Reads and writes whole text files, joining the folder and the file name with "/".
 */
using System.IO;

public class TextFileUtil {

    // Loads text from file
    public static string LoadText(string fileLocation, string fileName) {
        // A missing file gives an empty string rather than an error. FileShare.ReadWrite lets the
        // read go ahead while another handle has the file open for writing.
        if ( !File.Exists(fileLocation + "/" + fileName) ) {
            return string.Empty;
        }

        string path = fileLocation + "/" + fileName;
        FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
        StreamReader reader = new StreamReader(stream);

        string text = reader.ReadToEnd();
        reader.Close();

        return (text);
    }

    // Saves the text out to file
    public static void SaveText(string text, string fileLocation, string fileName) {
        // Any existing file is deleted first, so the new text replaces it completely.
        StreamWriter writer;
        FileInfo t = new FileInfo(fileLocation + "/" + fileName);
        if (!t.Exists) {
            writer = t.CreateText();
        } else {
            t.Delete();
            writer = t.CreateText();
        }
        writer.Write(text);
        writer.Close();

        CDebug.Log("File written.");
    }

}
