/*
 * Exposes one lazily created instance per process that builds SorAutoAnalyser and PdfManip on
 * first access, each given the directory holding a "Libs" folder. Default Lazy<T> mode constructs
 * each value at most once under concurrent access. If it throws, the exception is cached and
 * rethrown on later access.
 */
using System;
using System.IO;

namespace NativeFeatures
{
    internal sealed class NativeFeaturesLoader
    {
        private static readonly Lazy<NativeFeaturesLoader> Lazy =
            new Lazy<NativeFeaturesLoader>(() => new NativeFeaturesLoader());

        /// <summary>
        /// FindRootDir runs separately for each feature, once per Lazy.
        /// </summary>
        private readonly Lazy<SorAutoAnalyser> _sorAutoAnalyserLazy =
            new Lazy<SorAutoAnalyser>(() => new SorAutoAnalyser(FindRootDir()));

        private readonly Lazy<PdfManip> _pdfManipLazy =
            new Lazy<PdfManip>(() => new PdfManip(FindRootDir()));

        public static NativeFeaturesLoader Instance => Lazy.Value;

        private NativeFeaturesLoader()
        {
        }

        public SorAutoAnalyser AutoAnalyser => _sorAutoAnalyserLazy.Value;

        public PdfManip PdfManip => _pdfManipLazy.Value;

        private static string FindRootDir()
        {
            // The base directory is checked before its "bin" subfolder and the first one with a
            // "Libs" folder wins. If both have one, the base directory is returned.
            string[] candidatePaths =
            {
                AppDomain.CurrentDomain.BaseDirectory,
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "bin")
            };
            foreach (string rootDir in candidatePaths)
            {
                if (Directory.Exists(Path.Combine(rootDir, "Libs"))) return rootDir;
            }
            // Thrown from inside the Lazy factory, so the AutoAnalyser or PdfManip access fails on
            // this call and on every later one.
            throw new InvalidOperationException("couldn't find unmanaged dlls Libs folder");
        }
    }
}
