/*
 * Keeps per-user settings in the current user's registry key and writes each change back as it
 * happens. Load builds an instance, copies every stored value into the matching public read/write
 * property, then subscribes to PropertyChanged so later changes to those properties are saved at
 * once. Password is stored as bytes protected for the current user, and enum values are parsed
 * back from their stored text. Only instances from Load get the write-back handler.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using Caliburn.Micro;
using Microsoft.Win32;
using Brasazo.SorExaminer.DomainModel.Sor;

namespace FiberizerWeb.Infrastructure
{
  public class LorvarelSettings : PropertyChangedBase
  {
    public const string RootKeyPath = @"SOFTWARE\Brasazo\Fiberizer\DesktopPlus";

    private string _locale;
    private UnitOfDistance _distanceUnit;
    private string _email;
    private string _password;
    private string _currentFceServer;

    #region Load/Save Settings
    static Dictionary<string, PropertyInfo> PersistedProperties { get; }

    static LorvarelSettings()
    {
      // Only read/write public instance properties declared here count, so IsLocaleWasInit is left
      // out; each property name is also its registry value name.
      PersistedProperties = typeof(LorvarelSettings).GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly).Where(pi => pi.CanRead && pi.CanWrite)
        .ToDictionary(pi => pi.Name, pi => pi);
    }

    public static LorvarelSettings Load()
    {
      var result = new LorvarelSettings();

      // CreateSubKey opens or creates the key, so on first run every value is null and the
      // defaults stay.
      using (var key = Registry.CurrentUser.CreateSubKey(RootKeyPath))
      {
        foreach (var pair in PersistedProperties)
        {
          var value = key.GetValue(pair.Key);
          if (value == null)
          {
            // load nothing here. leave this to request after loading
            continue;
          }

          if (value is byte[] protectedBytes) // the password, kept as the credentials cache keeps it
          {
            value = Encoding.UTF8.GetString(ProtectedData.Unprotect(protectedBytes, null, DataProtectionScope.CurrentUser));
          }

          if (pair.Value.PropertyType.IsEnum)
          {
            // Assumes the enum was stored by name, as the save handler leaves it when writing the
            // boxed enum.
            var enumValue = System.Enum.Parse(pair.Value.PropertyType, (string) value);
            pair.Value.SetValue(result, enumValue);
          }
          else
          {
            pair.Value.SetValue(result, value);
          }
        }
      }

      // Subscribed only after loading, so the property sets above don't write every value straight
      // back.
      result.PropertyChanged += (s, e) =>
      {
        if (!PersistedProperties.ContainsKey(e.PropertyName))
          return;

        using (var key = Registry.CurrentUser.CreateSubKey(RootKeyPath))
        {
          var value = PersistedProperties[e.PropertyName].GetValue(result);
          // Only Password is encrypted; other values are written as they are.
          if (e.PropertyName == nameof(Password) && value is string password)
            value = ProtectedData.Protect(Encoding.UTF8.GetBytes(password), null, DataProtectionScope.CurrentUser);
          key.SetValue(e.PropertyName, value);
        }
      };

      return result;
    }
    #endregion

    public string Locale
    {
      get
      {
        // An unset or empty locale reads as "en"; IsLocaleWasInit checks the field itself to tell
        // that fallback from a stored choice.
        if (!string.IsNullOrEmpty(_locale))
        {
          return _locale;
        }

        return "en";
      }
      set
      {
        if (Equals(value, _locale))
          return;
        _locale = value;
        NotifyOfPropertyChange(() => Locale);
      }
    }

    public UnitOfDistance DistanceUnit
    {
      get { return _distanceUnit; }
      set
      {
        if (Equals(value, _distanceUnit)) return;
        _distanceUnit = value;
        NotifyOfPropertyChange(() => DistanceUnit);
      }
    }

    public string Email
    {
      get { return _email; }
      set
      {
        if (value == _email) return;
        _email = value;
        NotifyOfPropertyChange(() => Email);
      }
    }

    public string Password
    {
      get { return _password; }
      set
      {
        if (value == _password) return;
        _password = value;
        NotifyOfPropertyChange(() => Password);
      }
    }

    public string CurrentFceServer
    {
      get { return _currentFceServer; }
      set
      {
        if (Equals(value, _currentFceServer)) return;
        _currentFceServer = value;
        NotifyOfPropertyChange(() => CurrentFceServer);
      }
    }

    [SuppressMessage("ReSharper", "ArrangeRedundantParentheses")]
    public bool IsLocaleWasInit => !string.IsNullOrEmpty(_locale);
  }
}
