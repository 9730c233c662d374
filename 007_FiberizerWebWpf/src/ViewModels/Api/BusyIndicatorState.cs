namespace FiberizerWeb.Abstract
{
  using Fiberizer.Common;

  /// <summary>
  /// Types of <see cref="IBusyIndicator.SetState(BusyIndicatorState)" /> change for a better interface between
  /// the web-part and other parts that can notify the indicator about the upcoming changes.
  /// </summary>
  public enum BusyIndicatorState
  {
    None = 0,

    [DisplayName("IDS_Loading")] 
    Loading,

    [DisplayName("IDS_Saving")] 
    Saving,

    [DisplayName("IDS_Removing_files")] 
    RemovingFiles,

    [DisplayName("IDS_Copying")]
    Copying,
    
    [DisplayName("IDS_Analysing")] 
    Analysing,

    [DisplayName("IDS_Templating")] 
    Templating,

    [DisplayName("IDS_Downloading")] 
    Downloading,

    [DisplayName("IDS_Generating_report")] 
    GeneratingReport,

    [DisplayName("IDS_Creating_bidirectional_analysis_file")] 
    GeneratingBidir,

    [DisplayName("IDS_Generating_sor")] 
    GeneratingSor,

    [DisplayName("IDS_Generating_network_scheme")]
    GeneratingNetworkScheme,

    [DisplayName("IDS_Creating_traces_comparing_file")] 
    CreatingCompareMany,
    
    [DisplayName("IDS_Connecting")] 
    Connecting,

    [DisplayName("IDS_Synchronizing")] 
    Synchronizing,

    [DisplayName("IDS_Configuring")] 
    Configuring,

    [DisplayName("IDS_Test_connection")] 
    TestConnection,

    [DisplayName("IDS_Completing")] 
    Completing,

    [DisplayName("IDS_Preparing")] 
    Preparing
  }
}
