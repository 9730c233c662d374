/*
 * Picks a menu icon for a tag from its runtime type and the types of its parent and grandparent.
 * The tests run in a fixed order and the first match returns, so their order decides the icon when
 * several could apply.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using Fiberizer.Common;
using FiberizerWeb.ViewModels;

namespace FiberizerWeb.Converters
{
    public class TagViewModelToIconPathConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var tag = value as TagViewModel;

            if (tag == null)
            {
                return null;
            }

            if (tag is JobsTagViewModel)
            {
                return ImageUriHelper.FiberizerWeb("Images/Menu/V_20.png");
            }
            // This test comes before the JobCableTagViewModel test, so a JobCableTagViewModel
            // directly under a JobsTagViewModel gets the job icon, not the cable icon.
            if (tag.Parent is JobsTagViewModel)
            {
                return ImageUriHelper.FiberizerWeb("Images/Menu/job_id_fc_20.png");
            }
            if (tag is JobCableTagViewModel)
            {
                return ImageUriHelper.FiberizerWeb("Images/Menu/cable_id_fc_20.png");
            }
            if (tag.Parent is JobCableTagViewModel)
            {
                return ImageUriHelper.FiberizerWeb("Images/Menu/fiber_id_fc_20.png");
            }
            // A grandchild of a cable tag gets the test icon; the ?. returns null for a tag
            // without a parent, so that case falls through to the collection icon.
            if (tag.Parent?.Parent is JobCableTagViewModel)
            {
                return ImageUriHelper.FiberizerWeb("Images/Menu/Test_ID_fc_20.png");
            }

            return ImageUriHelper.FiberizerWeb("Images/Menu/collection.png");
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
