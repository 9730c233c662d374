/*
 * Keeps an ordered list of Area objects and applies each transformation call to every one of them,
 * returning the same composer so calls can chain. The last area acts as the current one:
 * DuplicateLast copies it, SetLastTransformation changes it, and the Bounds and Transformation
 * properties read from it.
 */
namespace Brasazo.SorExaminer.ChartViewModelFactory
{
    #region Using Directives

    using Brasazo.PortableGeometry;
    using System.Collections.ObjectModel;
    using System.Linq;


    #endregion

    public class AreaComposer : Collection<Area>
    {
        #region Constructors

        public AreaComposer(Rect bounds)
            : this(new Area(bounds))
        { }
        public AreaComposer(Rect bounds, Matrix transformation)
            : this(new Area(bounds, transformation))
        { }

        /// <summary>
        /// ToList copies the array into a new list, so later changes to the caller's array do not
        /// reach the composer.
        /// </summary>
        public AreaComposer(params Area[] list)
            : base(list.ToList())
        { }

        #endregion
        #region Public Methods
        public AreaComposer Transform(Matrix m)
        { foreach (var i in Items) { i.Transform(m); } return this; }
        public AreaComposer FlipVertical()
        { foreach (var i in Items) { i.FlipVertical(); } return this; }
        public AreaComposer FlipHorizontal()
        { foreach (var i in Items) { i.FlipHorizontal(); } return this; }
        public AreaComposer FlipHorizontal(double around)
        { foreach (var i in Items) { i.FlipHorizontal(around); } return this; }
        public AreaComposer To(Rect r)
        { foreach (var i in Items) { i.To(r); } return this; }
        public AreaComposer ToNorm()
        { foreach (var i in Items) { i.ToNorm(); } return this; }

        public AreaComposer FromRectToNorm(Rect r)
        { foreach (var i in Items) { i.FromRectToNorm(r); } return this; }

        /// <summary>
        /// Needs at least one area: on an empty composer Count - 1 is -1 and the indexer throws.
        /// The appended copy becomes the new last area.
        /// </summary>
        public AreaComposer DuplicateLast()
        {
            Area copy = Items[Count - 1].Copy();
            Items.Add(copy);
            return this;
        }

        public AreaComposer SetLastTransformation(Matrix m)
        {
            Items[Count - 1].Transformation = m;
            return this;
        }

        public AreaComposer SetAllBounds(Rect r)
        {
            foreach (var i in Items) { i.Bounds = r; }
            return this;
        }

        /// <summary>
        /// Reads only the last area; the other areas can have different bounds unless SetAllBounds
        /// has made them equal.
        /// </summary>
        public Rect Bounds { get { return Items[Count - 1].Bounds; } }

        public Matrix Transformation { get { return Items[Count - 1].Transformation; } }

        # endregion
    }
}
