/*
 * Pairs a geographic point with a list of names; it raises no change notifications.
 */
using System.Collections.Generic;
using System.Windows;
using FiberizerWeb.AbstractUi.Utils;

namespace FiberizerWeb.ViewModels
{
    public class SorOnMapViewModel
    {
        public Point GeoPoint { get; set; }

        public List<string> Names { get; set; }
    }
}
