/*
 * Builds an instrument display name by joining a mainframe id and an optical module serial number
 * with "#", so "M1" and "S9" give "M1#S9".
 */
using FiberizerWeb.FiberizerWebDataOperationsService;
using FiberizerApi.Shared.Models;

namespace FiberizerWeb.ViewModels
{
    public static class OtdrEx
    {
        public static string FullName(this Otdr otdr) => FullName(otdr.MainframeId, otdr.OpticalModuleSerialNumber);
        public static string FullName(string mainframeId, string opticalModuleSn) => mainframeId + "#" + opticalModuleSn;
    }
} 
