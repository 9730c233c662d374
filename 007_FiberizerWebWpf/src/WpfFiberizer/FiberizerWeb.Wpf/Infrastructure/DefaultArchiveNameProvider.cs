/*
 * Names an archive after the current local time, formatted from year to second with hyphens and no
 * colons.
 */
using System;
using FiberizerWeb.Abstract;

namespace FiberizerWeb.Infrastructure
{
    public class DefaultArchiveNameProvider : IDefaultArchiveNameProvider
    {
        public string GetName()
        {
            return DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss");
        }
    }
}
