/*
 * About-screen model exposing three values: the version, read once at construction; a contact URL
 * that notifies on every set; and a build date formatted as a short date in the current culture.
 */
using Caliburn.Micro;

namespace Fiberizer.Common
{
    public class FiberizerAboutViewModel : PropertyChangedBase
    {
        private string _contactUsUrl;

        public FiberizerAboutViewModel()
        {
            Version = VersionHelper.GetVersion();
        }

        public string Version { get; }

        public string ContactUsUrl
        {
            get => _contactUsUrl;
            set
            {
                _contactUsUrl = value;
                NotifyOfPropertyChange(() => ContactUsUrl);
            }
        }

        /// <summary>
        /// Resolves IBuildDatetimeGetter from the container on every read.
        /// </summary>
        public string BuildDateTimeStr => IoC.Get<IBuildDatetimeGetter>().Get().ToString("d");
    }
}
