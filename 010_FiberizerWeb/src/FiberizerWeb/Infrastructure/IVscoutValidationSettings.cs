namespace FiberizerWeb.Infrastructure
{
	public interface IVscoutValidationSettings
	{
		bool TryGetSpliceLoss(int wavelen, out double loss);
		bool TryGetConnectorLoss(int wavelen, out double loss);
		bool TryGetReflectance(int wavelen, out double refl);
		bool TryGetAttenuation(int wavelen, out double attn);

		bool EnableOtdrPassFail { get; }

		/// <summary>
		/// True if not set; false if database error
		/// </summary>
		bool ReflectanceActive { get; }

		/// <summary>
		/// True if not set; false if database error
		/// </summary>
		bool ConnectorLossActive { get; }

		/// <summary>
		/// True if not set; false if database error
		/// </summary>
		bool SpliceLossActive { get; }
	}
}
