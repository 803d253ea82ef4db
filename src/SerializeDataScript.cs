/*
 * Saves, loads and deletes objects as binary-formatted files in Unity's persistent data folder,
 * each addressed by the given file name. Saving reports success as a bool, loading returns null
 * when the file is absent or unreadable, and deleting ignores absent files. Errors inside each
 * method's try blocks are caught and dropped, so callers learn of failure only through these
 * return values.
 */
using UnityEngine;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;

public static class SerializeDataScript {
    public static bool SerializeData(string filename, object data)
    {
		// Stays false when data is null or when creating or writing the file throws, so one false
		// result covers both cases.
		bool success = false;
		
		string fileLocation = Application.persistentDataPath + "/" + filename;
		
		if( data != null )
		{
	        BinaryFormatter bf = new BinaryFormatter();
	        FileStream file = null;
	        try
	        {
	            //Create a file
	            file = File.Create(fileLocation);
	
	            //Serialize the data into the file
	            bf.Serialize(file, data);
				success = true;
	        }
	        catch { }
	        finally
	        {
	            // Closing in finally releases the handle even if Serialize throws partway through.
	            if (file != null)
	                file.Close();
	        }
		}
        return success;
    }

    public static object DeserializeData(string filename)
    {
        string fileLocation = Application.persistentDataPath + "/" + filename;

        object data = null;

        bool fileExists = false;

        try
        {
            //Check to see if the file exists
            if (File.Exists(fileLocation))
            {
                // If the existence check itself throws, this stays false and the method returns
                // null, just as for a missing file.
                fileExists = true;
            }
        }
        catch { }

        //If the file exists, load the data
        if (fileExists)
        {
            BinaryFormatter bf = new BinaryFormatter();
            FileStream file = null;

            // Any open or deserialize error resets the result to null, so a corrupt file reads the
            // same as a missing one.
            try
            {
                //Load the file
                file = File.Open(fileLocation, FileMode.Open);
                //Deserialize the content of the file into our object
                data = bf.Deserialize(file);
            }
            catch { data = null; }
            finally
            {
                if (file != null)
                    file.Close();
            }
        }
        return data;
    }

    public static void DeleteSerializedData(string filename)
    {
        string fileLocation = Application.persistentDataPath + "/" + filename;
        try
        {
            // Checking first makes deleting an already-absent file a silent no-op.
            if (File.Exists(fileLocation))
            {
                File.Delete(fileLocation);
            }
        }
        catch { }
    }
}
