// Stand-in for SettingsProviderNet (not available): keeps one settings object per type as an XML
// file in a folder under the roaming application-data folder.
using System;
using System.IO;
using System.Xml.Serialization;

namespace SettingsProviderNet
{
    public interface ISettingsStorage
    {
        string FolderPath { get; }
    }

    public class RoamingAppDataStorage : ISettingsStorage
    {
        public RoamingAppDataStorage(string folderName)
        {
            FolderPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                folderName.Replace('\\', Path.DirectorySeparatorChar));
        }

        public string FolderPath { get; private set; }
    }

    public class SettingsProvider
    {
        private readonly ISettingsStorage storage;

        /// <param name="fileName">settings file name; null gives the type's name with .xml</param>
        public SettingsProvider(ISettingsStorage storage, string fileName)
        {
            this.storage = storage;
            this.fileName = fileName;
        }

        private readonly string fileName;

        private string FileFor(Type type)
        {
            return Path.Combine(storage.FolderPath, fileName ?? type.Name + ".xml");
        }

        /// <summary>The saved object, or a new one when nothing is saved; fresh skips the saved file.</summary>
        public T GetSettings<T>(bool fresh) where T : new()
        {
            string file = FileFor(typeof(T));
            if (fresh || !File.Exists(file))
            {
                return new T();
            }
            using (FileStream fs = File.OpenRead(file))
            {
                return (T)new XmlSerializer(typeof(T)).Deserialize(fs);
            }
        }

        public void SaveSettings<T>(T settings)
        {
            string file = FileFor(typeof(T));
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            using (FileStream fs = File.Create(file))
            {
                new XmlSerializer(typeof(T)).Serialize(fs, settings);
            }
        }
    }
}
