using System;
using System.IO;
using System.Runtime.Serialization;
using System.Collections.Generic;

  /// <summary>
  /// Persists settings and string dictionaries. Save and Load serialize a cProfile with
  /// DataContractSerializer to the AppName.settings file in the user's application-data folder,
  /// inside Manager.RunSafe. Write and Read store a dictionary as an Int32 count followed by key
  /// and value strings, so both must keep that order.
  /// </summary>
  public static class Storage {
    public static string ConfigurationName {
      get {
        return Manager.getInstance().Ap.AppName+".settings";
      }
    }

    public static string SettingFileName {
      get {
        return  Path.Combine (Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) , ConfigurationName ); 
      }
    }

    public static void Save(cProfile Record) {
      Manager.getInstance().RunSafe (()=> {
        // FileMode.Create truncates an existing file, so each save replaces the previous profile.
        FileStream ws = new FileStream (SettingFileName, FileMode.Create);
        DataContractSerializer bf = new DataContractSerializer(typeof(cProfile));
        bf.WriteObject (ws, Record);
        ws.Flush ();
        ws.Close ();
      });
    }

    public static cProfile Load() {
      // Load returns null when no settings file exists.
      cProfile ret = null;
      Manager.getInstance().RunSafe (()=> {
        if (File.Exists(SettingFileName))
        {
        
            DataContractSerializer bf = new DataContractSerializer(typeof(cProfile));
            FileStream rs = new FileStream(SettingFileName, FileMode.Open);
            ret = (cProfile)bf.ReadObject(rs);
            rs.Close();
        }
    });
      return ret;
    }

    public static void Write(Dictionary<string, string> dictionary,string file)
    {
        // BinaryWriter.Write(string) writes length-prefixed strings, which ReadString in Read
        // expects.
        using (FileStream fs = File.OpenWrite(file))
        using (BinaryWriter writer = new BinaryWriter(fs))
        {
            // Put count.
            writer.Write(dictionary.Count);
            // Write pairs.
            foreach (var pair in dictionary)
            {
                writer.Write(pair.Key);
                writer.Write(pair.Value);
            }
        }
    }
    /// <summary>
    /// Read data into a Dictionary from file with BinaryReader.
    /// </summary>
    public static Dictionary<string, string> Read(string file)
    {
        var result = new Dictionary<string, string>();
        if (!File.Exists(file))
        {
            // A missing file yields an empty dictionary, not null.
            return result;
        }

        using (FileStream fs = File.OpenRead(file))
        using (BinaryReader reader = new BinaryReader(fs))
        {
            // Get count.
            int count = reader.ReadInt32();
            // Read in all pairs.
            for (int i = 0; i < count; i++)
            {
                string key = reader.ReadString();
                string value = reader.ReadString();
                // The indexer is used instead of Add, so a repeated key keeps its last value
                // instead of throwing.
                result[key] = value;
            }
        }
        return result;
    }
}
