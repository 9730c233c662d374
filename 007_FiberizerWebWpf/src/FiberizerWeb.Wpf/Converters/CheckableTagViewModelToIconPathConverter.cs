/*
 * Picks a menu icon for a checkable tag from how many Parent steps separate it from a root-level
 * tag named Jobs. Convert walks up to four parents, each time asking IsJobsCollection whether that
 * ancestor is the Jobs node, and maps the first depth that matches to an icon path.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using Fiberizer.Common;
using FiberizerWeb.ViewModels.MoveDialog;

namespace FiberizerWeb.Converters
{
    public class CheckableTagViewModelToIconPathConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var tag = value as CheckableTagViewModel;

            if (tag == null)
            {
                return null;
            }

            // The checks run from depth 0 to 4, so the first match wins: the Jobs tag gets V_20, a
            // child gets the job icon, a grandchild the cable icon, and depths 3 and 4 the fiber
            // and test icons. Deeper tags and tags outside Jobs get the collection icon.
            if (IsJobsCollection(tag))
            {
                return ImageUriHelper.FiberizerWeb("Images/Menu/V_20.png");
            }
            if (IsJobsCollection(tag.Parent))
            {
                return ImageUriHelper.FiberizerWeb("Images/Menu/job_id_fc_20.png");
            }
            // A missing parent makes the ?. chain yield null, and IsJobsCollection returns false
            // for null.
            if (IsJobsCollection(tag.Parent?.Parent))
            {
                return ImageUriHelper.FiberizerWeb("Images/Menu/cable_id_fc_20.png");
            }
            if (IsJobsCollection(tag.Parent?.Parent?.Parent))
            {
                return ImageUriHelper.FiberizerWeb("Images/Menu/fiber_id_fc_20.png");
            }
            if (IsJobsCollection(tag.Parent?.Parent?.Parent?.Parent))
            {
                return ImageUriHelper.FiberizerWeb("Images/Menu/Test_ID_fc_20.png");
            }

            return ImageUriHelper.FiberizerWeb("Images/Menu/collection.png");
        }

        private static bool IsJobsCollection(CheckableTagViewModel checkableTagViewModel)
        {
            // The Parent.Parent null check limits a match to the root or a direct child of the
            // root, and the name must match Jobs under EqualsOrdinalIgnoreCase; a null tag or null
            // name gives false through ?? false.
            return checkableTagViewModel?.Parent?.Parent == null && (checkableTagViewModel?.Name?.EqualsOrdinalIgnoreCase("Jobs") ?? false);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
