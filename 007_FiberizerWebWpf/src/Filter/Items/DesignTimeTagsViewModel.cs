/*
 * Provides a tags filter item for the designer, built on a fixed sample tree: a "MyTags" root with
 * two checked child tags. The constructor throws whenever it runs outside design mode, and it sets
 * a sample description.
 */
using Caliburn.Micro;
using FiberizerWeb.ViewModels.MoveDialog;

namespace FiberizerWeb.ViewModels.Filter.Items
{
    public class DesignTimeTagsViewModel : TagsViewModel
    {
        /// <summary>
        /// The base constructor call runs before the design-mode check, so the sample tree is built
        /// even when the exception follows.
        /// </summary>
        public DesignTimeTagsViewModel() : base(CreateTestTagCollection())
        {
            if (!Execute.InDesignMode)
            {
                throw new System.InvalidOperationException("DesignTimeTagsViewModel is for design time only");
            }

            Description = "and belongs to any of the following collections:";
        }

        /// <summary>
        /// Both children start checked, so the sample panel has selected tags to display.
        /// </summary>
        internal static CheckableTagViewModel CreateTestTagCollection()
        {
            var root = new CheckableTagViewModel
            {
                Name = "MyTags",
                Children =
                {
                    new CheckableTagViewModel
                    {
                        Name = "Tag1",
                        IsChecked = true
                    },
                    new CheckableTagViewModel
                    {
                        Name = "Tag2",
                        IsChecked = true
                    }
                }
            };

            return root;
        }
    }
}
