/*
 * Reads and writes the UI's locale setting as JSON in InstallerUI.settings. Load reads the file
 * next to the running assembly, treats a missing or empty file as empty settings, and always
 * returns a locale, 'en' by default. SaveToFolder writes the current values into a given folder.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.IO;

namespace InstallerUI.Infrastructure
{
    public class UISettings
    {
        public static readonly string FileName = "InstallerUI.settings";

        public string Locale { get; set; }

        public static UISettings Load()
        {
            // This is the folder of the executing assembly, taken from its CodeBase URI with
            // escapes such as %20 decoded.
            var myDocumentsFolder = Path.GetDirectoryName(Path.GetFullPath(Uri.UnescapeDataString(new Uri(System.Reflection.Assembly.GetExecutingAssembly().CodeBase).AbsolutePath)));
            var path = Path.Combine(myDocumentsFolder, FileName);
            UISettings settings;
            if (File.Exists(path))
            {
                var settingsContent = File.ReadAllText(path);
                // An empty file is parsed as '{}', so deserialization still yields an object.
                settings = JsonConvert.DeserializeObject<UISettings>(string.IsNullOrEmpty(settingsContent) ? "{}" : settingsContent);
            }
            else
            {
                settings = new UISettings();
            }
            return settings.Validate();
        }

        private UISettings Validate()
        {
            // Only a null or empty locale is replaced; any other value is kept unchecked.
            this.Locale = string.IsNullOrEmpty(this.Locale) ? "en" : this.Locale;

            return this;
        }

        public void SaveToFolder(string targetFolder)
        {
            var settings = this;
            // Null and default values are left out and enums are written as names, so a null
            // Locale is omitted from the file.
            var settingsJson = JsonConvert.SerializeObject(settings,
                new JsonSerializerSettings
                {
                    NullValueHandling = NullValueHandling.Ignore,
                    DefaultValueHandling = DefaultValueHandling.Ignore,
                    Converters = new[] { new StringEnumConverter() }
                });
            GrantAllUsersAccess.WriteAllText(Path.Combine(targetFolder, FileName), settingsJson);
        }
    }
}
