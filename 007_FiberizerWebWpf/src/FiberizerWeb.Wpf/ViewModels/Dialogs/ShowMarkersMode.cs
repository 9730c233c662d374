namespace FiberizerWeb.ViewModels.Dialogs
{
    // The markers a report's trace image shows; the number heads the part's MarkersModeAndSettings (ImageGetter reads it).
    public enum ShowMarkersMode
    {
        None,
        SpanBeginAndEnd,
        TwoPointLsa,
        FivePointMarkers
    }
}
