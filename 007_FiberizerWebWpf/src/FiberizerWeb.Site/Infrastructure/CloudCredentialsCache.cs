/*
 * Keeps a list of cloud account records (name, email, password) in the current user's registry,
 * encrypted with Windows DPAPI for the current user. The list is read once on first use and then
 * kept in memory. TryGet looks up by name, AddOrUpdate inserts or replaces, and SyncNames drops
 * records whose names are no longer listed; the last two write the whole list back only when
 * something changed. Names match case-insensitively, and load or save failures are logged rather
 * than thrown, so an unreadable value acts as an empty list.
 */
using Fiberizer.Common;
using InventoryProj.Common.PCL.Utils;
using Microsoft.Win32;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace FiberizerWeb.Infrastructure
{
    public class CloudCredentialsCache
    {
        public struct Record
        {
            public string Name { get; set; }

            public string Email { get; set; }

            public string Password { get; set; }
        }

        private const string SubKeyPath = "SOFTWARE\\Brasazo\\Fiberizer\\DesktopPlus";

        private readonly IApplicationLogger _logger;

        private List<Record> _cache;
        /// <summary>
        /// Loaded from the registry on first access and reused afterwards; a failed load leaves the
        /// empty list cached.
        /// </summary>
        private List<Record> Cache => _cache ?? (_cache = LoadCache());

        public CloudCredentialsCache(IApplicationLogger logger)
        {
            _logger = logger;
        }

        public bool TryGet(string name, out Record record)
        {
            var index = Cache.FindIndex(r => r.Name.Equals(name, StringComparison.InvariantCultureIgnoreCase));
            if (index < 0)
            {
                // On a miss the out value is an empty Record with all fields null.
                record = new Record();
                return false;
            }
            record = Cache[index];
            return true;
        }
        
        public void AddOrUpdate(Record record)
        {
            var shouldSaveCache = false;
            try
            {
                var index = Cache.FindIndex(r => r.Name.Equals(record.Name, StringComparison.InvariantCultureIgnoreCase));
                if (index < 0)
                {
                    Cache.Add(record);
                    shouldSaveCache = true;
                    return;
                }
                var existingRecord = Cache[index];
                // Identical email and password means nothing changed, so the registry is not
                // rewritten.
                if (existingRecord.Email == record.Email && existingRecord.Password == record.Password)
                    return;
                shouldSaveCache = true;
                Cache[index] = record;

            }
            catch (Exception e)
            {
                _logger.Error(e, $"Failed to update Cloud credentials cache");
            }
            finally
            {
                // This also runs after the early return on insert, so a new record is saved in
                // that path too.
                if (shouldSaveCache)
                {
                    SaveCache(Cache);
                }
            }
        }

        public void SyncNames(string[] names)
        {
            var shouldSaveCache = false;
            // Iterates a copy because removing from the list being enumerated would throw.
            var cacheArray = Cache.ToArray();
            foreach (var r in cacheArray)
            {
                if (!names.Any(n => n.Equals(r.Name, StringComparison.InvariantCultureIgnoreCase)))
                {
                    shouldSaveCache = true;
                    Cache.Remove(r);
                }
            }
            if (shouldSaveCache)
            {
                SaveCache(Cache);
            }
        }

        private List<Record> LoadCache()
        {
            try
            {
                using (var key = Registry.CurrentUser.CreateSubKey(SubKeyPath))
                {
                    var value = key.GetValue("CloudCredentialsCache");
                    // Values written by SaveCache are binary and DPAPI-protected; a string value
                    // is read as plain JSON.
                    var protectedBytes = value as byte[];
                    if (protectedBytes != null)
                    {
                        var json = Encoding.UTF8.GetString(ProtectedData.Unprotect(protectedBytes, null, DataProtectionScope.CurrentUser));
                        return JsonConverterHelper.Deserialize<List<Record>>(json);
                    }
                    if (value != null)
                        return JsonConverterHelper.Deserialize<List<Record>>((string) value);
                }
            }
            catch (Exception e)
            {
                _logger.Error(e, $"Failed to load Cloud credentials cache");
            }
            return new List<Record>();
        }

        private void SaveCache(List<Record> records)
        {
            try
            {
                var value = JsonConverterHelper.Serialize(records);
                var protectedValue = ProtectedData.Protect(Encoding.UTF8.GetBytes(value), null, DataProtectionScope.CurrentUser);
                using (var key = Registry.CurrentUser.CreateSubKey(SubKeyPath))
                    key.SetValue("CloudCredentialsCache", protectedValue, RegistryValueKind.Binary);
            }
            catch (Exception e)
            {
                _logger.Error(e, $"Failed to save Cloud credentials cache");
            }
        }
    }
}
