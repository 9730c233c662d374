/*
 * Strips recognized trailing extensions from a file name, one at a time, so stacked suffixes all
 * go while any other extension stops the loop.
 */
using System;
using System.Collections.Generic;
using System.IO;
using FiberizerWeb.Site.DataAccessLayer.Context;
using FiberizerWeb.Site.DataAccessLayer.Entities;

namespace Fiberizer.Dal
{
	public static class ODataInterceptorRules
	{
		public static string NormalizeFileName(string name)
		{
			var supportedExtensions = new List<string>() {".sor", ".pdf", ".oxscheme"};
			while (true)
			{
				string extension = Path.GetExtension(name);
				if (string.IsNullOrEmpty(extension))
				{
					break;
				}

				// Case-insensitive: "a.PDF.sor" becomes "a", but "a.txt.sor" stops at "a.txt";
				// stripping also drops any directory part.
				if (!supportedExtensions.Contains(extension.ToLower()))
				{
					break;
				}

				name = Path.GetFileNameWithoutExtension(name);
			}

			return name;
		}
	}
}
