/*
 * Reads the whole text file at the given path into a string.
 */
using System.IO;


public class JsonUtils {

    public JsonUtils() { }


    public static string ToString(string filepath)
    {
        StreamReader reader = new StreamReader(filepath);
        string retStr = reader.ReadToEnd();
        reader.Close();

        return retStr;
    }
}
