/*
 * Status of one RTU port, declared outside any namespace.
 */
using System;

public class ApiRtuPortStatus
{
    public int Port { get; set; }
    public DateTime MeasurementDate { get; set; }
    public string Status { get; set; }
    public double? BreakLocation { get; set; }
}
