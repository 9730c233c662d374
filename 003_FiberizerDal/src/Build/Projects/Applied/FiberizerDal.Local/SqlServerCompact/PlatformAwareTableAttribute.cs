/*
 * Maps a table name to its stored form: dots become underscores ("a.b" gives "a_b"), and any name
 * without a dot gets a "dbo_" prefix.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;

namespace Fiberizer.Dal {
	public class PlatformAwareTableAttribute : TableAttribute {

		public PlatformAwareTableAttribute(string name)
			: base( NormalizeName(name) ) { }

		public static string NormalizeName(string name) {
			if( name.Any( c => c == '.' ) ) {
				return name.Replace(".", "_");
			} else {
				return $"dbo_{name}";
			}
		}
	}
}
