using System;
using System.IO;
using System.Linq;
using System.Text;

namespace Fiberizer.Tests.Native
{
    // A small SR-4731 issue 2 SOR by hand: Map, FxdParams (wavelength, group index) and KeyEvents blocks.
    internal static class TestSor
    {
        private const double GroupIndex = 1.468;

        public static byte[] Build(int wavelength, double[] eventKm, double[] eventLoss, double endToEndLoss, double orl)
        {
            var fxd = Block("FxdParams", w =>
            {
                w.Write(0); w.Write(Ascii("mt")); w.Write((short)(wavelength * 10)); w.Write(0); w.Write(0);
                w.Write((short)1); w.Write((short)10); w.Write(10000); w.Write(16000);
                w.Write((int)(GroupIndex * 100000)); w.Write(new byte[50]);
            });
            var events = Block("KeyEvents", w =>
            {
                w.Write((short)eventKm.Length);
                for (var i = 0; i < eventKm.Length; i++)
                {
                    w.Write((short)(i + 1)); w.Write((int)Math.Round(eventKm[i] * 1000 * GroupIndex / 299792458 * 1e10));
                    w.Write((short)0); w.Write((short)Math.Round(eventLoss[i] * 1000)); w.Write(0);
                    w.Write(Ascii("0F9999LS")); w.Write(new byte[20]); w.Write((byte)0);
                }
                w.Write((int)Math.Round(endToEndLoss * 1000)); w.Write(new byte[8]);
                w.Write((ushort)Math.Round(orl * 1000)); w.Write(new byte[8]);
            });
            var map = Block("Map", w =>
            {
                w.Write((short)200); w.Write(0); w.Write((short)3);
                w.Write(Ascii("FxdParams\0")); w.Write((short)200); w.Write(fxd.Length);
                w.Write(Ascii("KeyEvents\0")); w.Write((short)200); w.Write(events.Length);
            });
            BitConverter.GetBytes(map.Length).CopyTo(map, 6);
            return map.Concat(fxd).Concat(events).ToArray();
        }

        private static byte[] Ascii(string text) => Encoding.ASCII.GetBytes(text);

        private static byte[] Block(string name, Action<BinaryWriter> write)
        {
            var stream = new MemoryStream();
            using (var w = new BinaryWriter(stream))
            {
                w.Write(Ascii(name + "\0"));
                write(w);
            }
            return stream.ToArray();
        }
    }
}
