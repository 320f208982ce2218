using Newtonsoft.Json;
using System;
using System.IO;

namespace com.galnotia.sw.core.system.io
{
    public class Entity
    {
        /// <summary>
        /// Reads a stored entity from a JSON file. A blank folder is the program's base directory,
        /// a blank name typeof(T).Name and a blank extension ".json"; a missing file throws.
        /// </summary>
        public static T Read<T>(String Folder, String Name, String Extension)
        {
            if (String.IsNullOrWhiteSpace(Folder))
                Folder = AppContext.BaseDirectory;

            if (String.IsNullOrWhiteSpace(Name))
                Name = typeof(T).Name;

            if (String.IsNullOrWhiteSpace(Extension))
                Extension = ".json";

            return JsonConvert.DeserializeObject<T>(File.ReadAllText(Path.Combine(Folder, Name + Extension)));
        }
    }
}
