using System;
using System.Collections.Generic;

namespace Brasazo.SharedCommons.Lists
{
    /// <summary>
    /// Synch helpers that walk a destination list and a source sequence in step and edit the
    /// destination in place so it follows the source order.
    /// </summary>
    public static class SynchExtensions
    {
        #region equal, ordered collections

        #region just change

        /// <summary>
        /// Both sequences must be sorted ascending by Comparer&lt;T&gt;.Default. Afterwards dest
        /// holds exactly the source items, and equal items are kept rather than replaced. Example:
        /// dest [1,3,5] and source [1,2,5,6] give [1,2,5,6]: 2 is inserted before 3, 3 is removed,
        /// and 6 is appended.
        /// </summary>
        public static void OrderedSynch<T>(this IList<T> dest, IEnumerable<T> source)
        {
            IEnumerator<T> src = source.GetEnumerator();
            int iDest = 0;

            // An empty source empties dest.
            if (!src.MoveNext())
            {
                dest.Clear();
                return;
            }

            if (dest.Count == 0)
            {
                FinishAdding(dest, src);
                return;
            }

            T origP = src.Current;
            T destP = dest[iDest];
            int compare = Comparer<T>.Default.Compare(destP, origP);

            for (; ; )
            {
                // try to equal them
                if (compare == 0)
                {
                    // increment counters
                    iDest++;
                    if (!src.MoveNext())
                    {
                        FinishRemoving(dest, iDest);
                        return;
                    }
                    else
                        origP = src.Current;

                    // perform early exit if don't have more dest items: add the rest
                    if (iDest >= dest.Count)
                    {
                        FinishAdding(dest, src);
                        return;
                    }
                    // no need to change lists, just iterate further
                    destP = dest[iDest];
                    compare = Comparer<T>.Default.Compare(destP, origP);
                    continue;
                }

                // deletion
                if (compare < 0)
                {
                    // A dest item smaller than the current source item cannot appear later in the
                    // sorted source, so it is dropped. iDest stays put because RemoveAt shifts the
                    // next item into place.
                    do
                    {
                        // we need to delete element
                        dest.RemoveAt(iDest);

                        // perform early exit if don't have more dest items: add the rest
                        if (iDest >= dest.Count)
                        {
                            FinishAdding(dest, src);
                            return;
                        }
                        // handle another element if we have it
                        destP = dest[iDest];
                        compare = Comparer<T>.Default.Compare(destP, origP);
                    } while (compare < 0);
                    continue;
                }

                // addition
                if (compare > 0)
                {
                    // need to add all source elements that doesn't exist in dest yet
                    do
                    {
                        // A source item smaller than destP is missing from dest. Inserting at
                        // iDest and then incrementing leaves destP at dest[iDest], so destP need
                        // not be re-read.
                        dest.Insert(iDest++, origP);

                        if (!src.MoveNext())
                        {
                            FinishRemoving(dest, iDest);
                            return;
                        }

                        origP = src.Current;
                        compare = Comparer<T>.Default.Compare(destP, origP);
                    } while (compare > 0);
                    continue;
                }
            }
        }

        /// <summary>
        /// Trims dest to length i. Removing from the end avoids shifting elements.
        /// </summary>
        private static void FinishRemoving<T>(IList<T> dest, int i)
        {
            while (i < dest.Count)
                dest.RemoveAt(dest.Count - 1);
        }

        /// <summary>
        /// The caller must already have advanced src onto a valid item, so Current is added before
        /// the next MoveNext.
        /// </summary>
        private static void FinishAdding<T>(IList<T> dest, IEnumerator<T> src)
        {
            do
            {
                dest.Add(src.Current);
            } while (src.MoveNext());
        }

        #endregion just change

        #region change and converting

        /// <summary>
        /// Removes dest items that don't match and never adds. Each source item should match a dest
        /// item further on, in the same order. A source item with no match makes the loop remove
        /// every remaining dest item.
        /// </summary>
        public static void DelSynch<TDest, TSrc>(this IList<TDest> dest, IEnumerable<TSrc> source,
            Func<TDest, TSrc, bool> equals)
        {
            IEnumerator<TSrc> src = source.GetEnumerator();
            int iDest = 0;

            if (!src.MoveNext())
            {
                dest.Clear();
                return;
            }

            // There is nothing to remove.
            if (dest.Count == 0)
                return;

            TSrc  origP  = src.Current;
            TDest destP  = dest[iDest];
            bool  compare = equals(destP, origP);

            for (; ; )
            {
                // try to equal them
                if (compare)
                {
                    // increment counters
                    iDest++;
                    if (!src.MoveNext())
                    {
                        FinishRemoving(dest, iDest);
                        return;
                    }

                    origP = src.Current;

                    // perform early exit if don't have more dest items
                    if (iDest >= dest.Count)
                        return;

                    // no need to change lists, just iterate further
                    destP   = dest[iDest];
                    compare = equals(destP, origP);
                }
                else
                {
                    // deletion
                    do
                    {
                        // we need to delete element
                        dest.RemoveAt(iDest);

                        // perform early exit if don't have more dest items
                        if (iDest >= dest.Count)
                            return;

                        // handle another element if we have it
                        destP   = dest[iDest];
                        compare = equals(destP, origP);
                    } while (!compare);
                }
            }
        }

        /// <summary>
        /// Inserts converted source items in front of the dest item they precede and never removes.
        /// Dest items left after the source ends remain. A dest item that matches no source item
        /// gets all remaining source items inserted before it.
        /// </summary>
        public static void AddSynch<TDest, TSrc>(this IList<TDest> dest, IEnumerable<TSrc> source,
            Func<TDest, TSrc, bool> equals, Func<TSrc, TDest> convert)
        {
            IEnumerator<TSrc> src = source.GetEnumerator();
            int iDest = 0;

            // An empty source leaves dest unchanged.
            if (!src.MoveNext())
            {
                return;
            }

            if (dest.Count == 0)
            {
                FinishAdding(dest, src, convert);
                return;
            }

            TSrc  origP  = src.Current;
            TDest destP  = dest[iDest];
            bool  compare = equals(destP, origP);

            for (; ; )
            {
                // try to equal them
                if (compare)
                {
                    // increment counters
                    iDest++;
                    if (!src.MoveNext())
                    {
                        return;
                    }

                    origP = src.Current;

                    // perform early exit if don't have more dest items: add the rest
                    if (iDest >= dest.Count)
                    {
                        FinishAdding(dest, src, convert);
                        return;
                    }

                    // no need to change lists, just iterate further
                    destP   = dest[iDest];
                    compare = equals(destP, origP);
                    continue;
                }
                else
                {
                    // addition
                    // need to add all source elements that doesn't exist in dest yet
                    do
                    {
                        dest.Insert(iDest++, convert(origP));

                        if (!src.MoveNext())
                        {
                            return;
                        }

                        origP   = src.Current;
                        // destP is not re-read, because the inserts shift it right and iDest
                        // follows it.
                        compare = equals(destP, origP);
                    } while (!compare);
                }
            }
        }

        /// <summary>
        /// Lazily yields the converted items AddSynch would insert, without modifying dest. Nothing
        /// runs until enumeration starts, and dest is read as it stands then, so changes made to it
        /// meanwhile affect the result. convert runs again on every enumeration.
        /// </summary>
        public static IEnumerable<TDest> GetAdded<TDest, TSrc>(this IList<TDest> dest,
            IEnumerable<TSrc> source, Func<TDest, TSrc, bool> equals, Func<TSrc, TDest> convert)
        {
            IEnumerator<TSrc> src = source.GetEnumerator();
            int iDest = 0;

            if (!src.MoveNext())
            {
                yield break;
            }

            if (dest.Count == 0)
            {
                do
                {
                    yield return convert(src.Current);
                } while (src.MoveNext());
                yield break;
            }

            TSrc  origP = src.Current;
            TDest destP = dest[iDest];
            bool  compare = equals(destP, origP);

            for (; ; )
            {
                // try to equal them
                if (compare)
                {
                    // increment counters
                    iDest++;
                    if (!src.MoveNext())
                    {
                        yield break;
                    }

                    origP = src.Current;

                    // perform early exit if don't have more dest items: return the rest
                    if (iDest >= dest.Count)
                    {
                        do
                        {
                            yield return convert(src.Current);
                        } while (src.MoveNext());
                        yield break;
                    }

                    // no need to change lists, just iterate further
                    destP   = dest[iDest];
                    compare = equals(destP, origP);
                    continue;
                }
                else
                {
                    // addition
                    // need to add all source elements that doesn't exist in dest yet
                    do
                    {
                        yield return convert(origP);

                        if (!src.MoveNext())
                        {
                            yield break;
                        }

                        origP   = src.Current;
                        compare = equals(destP, origP);
                    } while (!compare);
                }
            }
        }

        private static void FinishAdding<TDest, TSrc>(IList<TDest> dest,
            IEnumerator<TSrc> src, Func<TSrc, TDest> convert)
        {
            do
            {
                dest.Add(convert(src.Current));
            } while (src.MoveNext());
        }

        #endregion change and converting

        #endregion equal, ordered collections
    }
}
