using Caliburn.Micro;

namespace SchemeEditor.ViewModels
{
    /// <summary>
    /// The parameters of an element at one wavelength.
    /// </summary>
    public abstract class WavelengthParametersViewModel : PropertyChangedBase
    {
        protected WavelengthParametersViewModel(WavelengthParameterizedViewModel parent, double wavelength)
        {
            Wavelength = wavelength;
        }

        public double Wavelength { get; }
    }
}
