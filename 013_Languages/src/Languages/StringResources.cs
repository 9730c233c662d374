/*
 * Every StringResources object hands out one shared Strings instance.
 */
namespace Languages
{
    public class StringResources
    {

        public Strings Strings
        {
            get { return _strings; }
        }
        /// <summary>
        /// Static, so it is created once, not per object.
        /// </summary>
        private static readonly Strings _strings = new Strings();
    }
}
