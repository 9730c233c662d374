/*
 * Partial-update descriptors: each value is paired with an Include flag telling the updater
 * whether to apply it, so a null or default value can be written on purpose and is distinct from
 * leaving the field unchanged. Constructors that take a value also set its flag. A
 * default-constructed patch has every flag false, and NothingToUpdate is then true, letting
 * callers skip the update.
 */
using System;
using System.Collections.Generic;
using FiberizerApi.Shared.Models;

namespace Fiberizer.Dal
{
	public class PatchCollection : IPatch
	{
		public PatchCollection() {}

		public PatchCollection(string name)
		{
			IncludeName = true;
			Name = name;
		}

		/// <summary>
		/// A null parentId still sets IncludeParentId, so null itself is the value to apply. A bare
		/// null literal is ambiguous between this and the string overload and needs a cast, as in
		/// (Guid?)null.
		/// </summary>
		public PatchCollection(Guid? parentId)
		{
			IncludeParentId = true;
			ParentId = parentId;
		}

		public PatchCollection(string name, Guid? parentId)
		{
			IncludeName = true;
			Name = name;
			IncludeParentId = true;
			ParentId = parentId;
		}

		public bool IncludeName { get; set; }
		public bool IncludeParentId { get; set; }
		public string Name { get; set; }
		public Guid? ParentId { get; set; }

		public bool NothingToUpdate { get => !IncludeName && !IncludeParentId; }
	}

	/// <summary>
	/// Same shape and rules as PatchCollection, applied to files.
	/// </summary>
	public class PatchFile : IPatch
	{
		public PatchFile() { }

		public PatchFile(string name)
		{
			IncludeName = true;
			Name = name;
		}

		public PatchFile(Guid? parentId)
		{
			IncludeParentId = true;
			ParentId = parentId;
		}

		public PatchFile(string name, Guid? parentId)
		{
			IncludeName = true;
			Name = name;
			IncludeParentId = true;
			ParentId = parentId;
		}

		public bool IncludeName { get; set; }
		public bool IncludeParentId { get; set; }
		public string Name { get; set; }
		public Guid? ParentId { get; set; }

		public bool NothingToUpdate { get => !IncludeName && !IncludeParentId; }
	}

	/// <summary>
	/// Only the name can be patched; new PatchReport() reports NothingToUpdate.
	/// </summary>
	public class PatchReport : IPatch
	{
		public PatchReport() { }

		public PatchReport(string name)
		{
			IncludeName = true;
			Name = name;
		}

		public bool IncludeName { get; set; }
		public string Name { get; set; }

		public bool NothingToUpdate { get => !IncludeName; }
	}

	public class PatchUserProject : IPatch
	{
		public bool IncludeName { get; set; }
		public string Name { get; set; }

		public bool NothingToUpdate { get => !IncludeName; }
	}

	/// <summary>
	/// Each of the three values has its own flag; a null list with its flag set is still included.
	/// </summary>
	public class PatchNetRoute : IPatch
	{
		public bool IncludeName { get; set; }
		public string Name { get; set; }

		public bool IncludePath { get; set; }
		public List<string> Path { get; set; }

		public bool IncludeLocations { get; set; }
		public List<Guid> Locations { get; set; }

		public bool NothingToUpdate { get => !IncludeName && !IncludePath && !IncludeLocations; }
	}

	public class PatchRoute : IPatch
	{
		/// <summary>
		/// Both name flags are set, so both names are applied even when the ApiRoute value is null
		/// or unchanged.
		/// </summary>
		public static PatchRoute From(ApiRoute apiRoute)
		{
			return new PatchRoute
			{
				IncludeNameA = true,
				NameA = apiRoute.NameA,
				IncludeNameB = true,
				NameB = apiRoute.NameB
			};
		}

		public bool IncludeNameA { get; set; }
		public string NameA { get; set; }

		public bool IncludeNameB { get; set; }
		public string NameB { get; set; }

		public bool NothingToUpdate { get => !IncludeNameA && !IncludeNameB; }
	}

	/// <summary>
	/// PortNumber and InverseDirection are non-nullable, so only their flags tell an unset value
	/// from 0 or false; FiberNumber can be included as null.
	/// </summary>
	public class PatchRtuRouteConnection : IPatch
	{
		public bool IncludeRtuId { get; set; }
		public Guid RtuId { get; set; }

		public bool IncludePortNumber { get; set; }
		public int PortNumber { get; set; }

		public bool IncludeFiberNumber { get; set; }
		public int? FiberNumber { get; set; }

		public bool IncludeInverseDirection { get; set; }
		public bool InverseDirection { get; set; }

		public bool NothingToUpdate { get => !IncludeRtuId && !IncludePortNumber && !IncludeFiberNumber && !IncludeInverseDirection; }
	}
}
