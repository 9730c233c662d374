/*
 * Builds matrices that move x coordinates between the RawOwt, Owt and Distance spaces, using the
 * provider's offsets and refraction index. It also lets callers react when any of those inputs
 * change. GetTransform gives identity for equal spaces, a direct table entry, or the inverse of
 * the entry for the opposite direction; other pairs throw NotSupportedException. RawOwt to
 * Distance is the product of the two single steps, so all three spaces stay consistent.
 */
using System;
using System.Linq;
using System.Diagnostics.CodeAnalysis;
using System.Linq.Expressions;

using Brasazo.PortableGeometry;
using Brasazo.SharedCommons.Lists;
using Brasazo.SharedCommons.Mvvm;
using Brasazo.SharedCommons.Mvvm.PropertyObserver;

using System.Collections.Generic;

namespace Brasazo.SorExaminer.DomainModel.Sor
{
    //
    // http://en.wikipedia.org/wiki/Three_spaces_%28software_engineering%29
    //
    
    public static class SpacesExt
    {
        /// <summary>
        /// Only one direction per pair is stored; GetTransform serves Owt to RawOwt, Distance to
        /// Owt and Distance to RawOwt by inverting these entries.
        /// </summary>
        private static readonly Dictionary<Tuple<Space, Space>, Func<ISpaceTrasnformationProvider, Matrix>> Conversions = new Dictionary<Tuple<Space, Space>, Func<ISpaceTrasnformationProvider, Matrix>>
        {
            {Tuple.Create(Space.RawOwt, Space.Owt), RawOwtToOwt},
            {Tuple.Create(Space.Owt, Space.Distance), OwtToDistance},
            {Tuple.Create(Space.RawOwt, Space.Distance), key => RawOwtToOwt(key) * OwtToDistance(key)},
        };

        private static Matrix OwtToDistance(this ISpaceTrasnformationProvider keyEventsProvider)
        {
            var refractionIndex = keyEventsProvider.RefractionIndex;
            // A zero refraction index cannot scale owt to length, so the transform refuses to
            // build.
            if (refractionIndex == 0)
            {
                throw new InvalidOperationException("RefractionIndex is not initialized!");
            }
            var matrix = Matrix.Identity;
            // Shifting by the user offset puts distance 0 at UserOffset; the scale then turns each
            // owt unit into its length at the refraction index.
            matrix.Translate(-keyEventsProvider.UserOffset, 0);
            matrix.Scale(new Owt(1).ToLen(refractionIndex), 1);
            return matrix;
        }

        private static Matrix RawOwtToOwt(this ISpaceTrasnformationProvider keyEventsProvider)
        {
            var matrix = Matrix.Identity;
            var acqOffset = keyEventsProvider.AcquisitionOffset;
            var amp = keyEventsProvider.FrontPanelOffset;
            // A non-zero acquisition offset takes precedence and is added. Only when it is zero is
            // the front panel offset subtracted; e.g. a front panel offset of 5 maps raw 12 to 7.
            if (acqOffset != (Owt)0)
            {
                matrix.Translate(acqOffset, 0);
            }
            else
            {
                matrix.Translate(-amp, 0);
            }
            return matrix;
        }

// ReSharper restore InconsistentNaming
        public static Matrix GetInverted(this Matrix m)
        {
            m.Invert();
            return m;
        }

        public static Matrix GetTransform(this ISpaceTrasnformationProvider keyEventsProvider, Space from, Space to) // if from == to matrix is identity
        {
            if (from == to)
            {
                return Matrix.Identity;
            }
            Func<ISpaceTrasnformationProvider, Matrix> transmatrix;
            if (Conversions.TryGetValue(Tuple.Create(from, to), out transmatrix))
            {
                return transmatrix(keyEventsProvider);
            }
            if (Conversions.TryGetValue(Tuple.Create(to, from), out transmatrix))
            {
                return (transmatrix(keyEventsProvider)).GetInverted();
            }
            throw new NotSupportedException();
        }
        
        public static IDisposable SubscribeTransormChanged(this ISpaceTrasnformationProvider sorData, Space @from, Space to, Action handle)
        {
            // Fires handle on a change to any of the four provider properties the matrices read.
            return CompositionObserver.TrackProp(sorData).RegisterHandler(d => d.UserOffset, _ => handle()).RegisterHandler(d => d.FrontPanelOffset, _ => handle()).RegisterHandler(d => d.RefractionIndex, _ => handle()).RegisterHandler(d => d.AcquisitionOffset, _ => handle());
        }

        public static IDisposable SubscribeTransormChangedWithAction(this ISpaceTrasnformationProvider sorData, Space @from, Space to, Action handle)
        {
            // Calling handle first lets the caller set up from the current transform before later
            // changes arrive.
            handle();
            return SubscribeTransormChanged(sorData, from, to, handle);
        }
    } 
}
