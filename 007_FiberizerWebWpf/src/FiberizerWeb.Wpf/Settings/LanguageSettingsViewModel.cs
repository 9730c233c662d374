/*
 * Lets the user pick the UI language from a fixed list of eight locales and stores the choice in
 * LorvarelSettings.Locale. The initial selection comes from the stored locale, falling back to
 * English when nothing matches. The restart messages are looked up in the culture of the stored
 * locale, not the running UI culture, so after a change they appear in the newly chosen language.
 * RestartApplication launches a new process and shuts down the current one so the new locale takes
 * effect.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Windows;
using Caliburn.Micro;
using FiberizerWeb.Infrastructure;
using Languages;

namespace FiberizerWeb.Shared.ViewModels.Settings
{
    public class LanguageSettingsViewModel : SettingsPartViewModel
    {
        private readonly LorvarelSettings _lorvarelSettings;

        private bool _localeWasChanged;
        private LanguageViewModel _selectedLanguage;

        public List<LanguageViewModel> Languages { get; }

        public LanguageSettingsViewModel(LorvarelSettings lorvarelSettings) : base(Strings.IDS_Language)
        {
            _lorvarelSettings = lorvarelSettings;
            var english = new LanguageViewModel {DisplayName = "English", Locale = "en"};
            Languages = new List<LanguageViewModel>
                    {
                        english,
                        new LanguageViewModel {DisplayName = "Русский", Locale = "ru"},
                        new LanguageViewModel {DisplayName = "Deutsch", Locale = "de"},
                        new LanguageViewModel {DisplayName = "Polskie", Locale = "pl"},
                        new LanguageViewModel {DisplayName = "Italiano", Locale = "it"},
                        new LanguageViewModel {DisplayName = "Español", Locale = "es"},
                        new LanguageViewModel {DisplayName = "Portugues", Locale = "pt-BR"},
                        new LanguageViewModel {DisplayName = "中文", Locale = "zh"}
                    };

            // The list is shown alphabetically by display name, ignoring case. The insertion order
            // above is therefore not kept.
            Languages.Sort(
                (a, b) => string.Compare(a.DisplayName, b.DisplayName, StringComparison.InvariantCultureIgnoreCase));

            // The match is an exact string comparison, so a stored "pt" would not match "pt-BR"
            // and would fall back to English.
            var selectedLanguage = Languages.FirstOrDefault(item => item.Locale == _lorvarelSettings.Locale);

            // This assigns the field rather than the property, so construction neither calls
            // ChangeLanguage nor sets LocaleWasChanged.
            _selectedLanguage = selectedLanguage ?? english;
        }

        public bool LocaleWasChanged
        {
            get => _localeWasChanged;
            set
            {
                if (value == _localeWasChanged)
                {
                    return;
                }

                _localeWasChanged = value;
                NotifyOfPropertyChange(() => LocaleWasChanged);
            }
        }

        public string RestartNowMessage
        {
            get
            {
                // The locale is read fresh on each get, so the text follows whatever
                // ChangeLanguage just stored.
                var settings = IoC.Get<LorvarelSettings>();
                var currentCulture = new CultureInfo(settings.Locale);
                var message = Strings.ResourceManager.GetString("IDS_Restart_now", currentCulture);
                return message;
            }
        }

        public string ChangesWillBeApplyedAfterRestartMessage
        {
            get
            {
                var settings = IoC.Get<LorvarelSettings>();

                var currentCulture = new CultureInfo(settings.Locale);

                var message = Strings.ResourceManager.GetString("IDS_Changes_will_be_applied_after_restart", currentCulture);

                return message;
            }
        }

        public LanguageViewModel SelectedLanguage
        {
            get => _selectedLanguage;
            set
            {
                if (value == _selectedLanguage)
                {
                    return;
                }

                _selectedLanguage = value;
                // The new locale is stored before SelectedLanguage is announced. Listeners
                // reacting to the selection therefore already see the updated setting.
                ChangeLanguage();
                NotifyOfPropertyChange(() => SelectedLanguage);
            }
        }

        private void ChangeLanguage()
        {
            _lorvarelSettings.Locale = SelectedLanguage?.Locale;

            // Nothing in this class sets the flag back to false. Once any language is picked, it
            // stays true for this instance.
            LocaleWasChanged = true;

            // Both messages depend on the stored locale, so they are re-announced to pull the text
            // in the new language.
            NotifyOfPropertyChange(() => ChangesWillBeApplyedAfterRestartMessage);
            NotifyOfPropertyChange(() => RestartNowMessage);
        }

        public static void RestartApplication()
        {
            // The new instance is started from the resource assembly's location before the current
            // application shuts down.
            Process.Start(Application.ResourceAssembly.Location);
            Application.Current.Shutdown();
        }

    }
}
