namespace FiberizerWeb.Abstract
{
  public interface IChecksWavelength
  {
    /// <summary>
    /// Check that the wavelength value is not already used in the traces or filter.
    /// </summary>
    bool IsWavelengthUsed(double value);
  }
}
