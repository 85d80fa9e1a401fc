/*
 * Keeps one shared, process-wide list of instance definitions, identified by name together with
 * the Grasshopper document id. AddInstanceDefinition either creates and stores a new definition or
 * returns the stored one. A stored definition is rebuilt from new input only after
 * EnableOverwriteAll has set its overwrite flag, and only once per setting.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Grasshopper.Kernel;
using Rhino.Geometry;
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.DocObjects;
using Grasshopper.Kernel.Attributes;
using Grasshopper.Kernel.Parameters;
using System.Windows.Forms;

namespace Selreto
{
	public static class EF_InstanceDefinitionTable
	{
		static List<EF_InstanceDefinition> defs = new List<EF_InstanceDefinition>();
	    public static EF_InstanceDefinition AddInstanceDefinition(List<IGH_GeometricGoo> goos, List<SelretoAttributes2> attributes, string name, Plane plane, Guid compId, Guid docId, string folder)
        {
			RhinoDoc doc = RhinoDoc.ActiveDoc;
	        // The lookup needs both the name and the document id, so two documents can each hold
	        // their own definition under the same name.
	        EF_InstanceDefinition existing = Find(name, docId);
	        var inst = doc.InstanceDefinitions.Find(name);
	        if (existing == null)
	        {
		        var def = new EF_InstanceDefinition(goos, attributes, name, plane, compId, docId, folder);
		        defs.Add(def);
		        return def;
			}
	        else
	        {
		        // Without the flag, the geometry and attributes passed in are ignored and the
		        // stored definition is returned unchanged.
		        if (existing.overwriteGhDef)
		        {
			        existing.SetDefinition(goos, attributes, name, plane, compId, docId, folder);
			        // Clearing the flag means the next call with this name and document id returns
			        // the stored definition again.
			        existing.overwriteGhDef = false;
		        }
                return existing;
			}
		}
	    public static List<EF_InstanceDefinition> InstanceDefinitions
	    {
		    get { return defs; }
		    set { defs = value; }
	    }
	    /// <summary>
	    /// This overload matches by name only, so when several documents use a name, the entry
	    /// added first is returned.
	    /// </summary>
	    public static EF_InstanceDefinition Find(string name)
	    {
		    var found = defs.Where(d => d.Name == name);
		    if (found != null && found.Count() != 0) return found.First();
		    return null;
	    }

		/// <summary>
		/// Only the first definition with this name is searched. If that definition has no
		/// attribute whose ObjectId equals id, the result is null, even if a later definition has
		/// one.
		/// </summary>
		public static SelretoAttributes2 FindAtt(string name, Guid id)
		{
			var found = defs.Where(d => d.Name == name);
			if (found != null && found.Count() != 0)
			{
				var definition = found.First();
				var matchingAtts = definition.atts.Where(a => a.Attributes.ObjectId == id).ToArray();
				if (matchingAtts != null && matchingAtts.Length != 0)
				{
					return matchingAtts.First();
				}
				return null;
			}
			return null;
		}

		public static EF_InstanceDefinition Find(string name, Guid docId)
	    {
	    var found = defs.Where(d => d.Name == name && d.ghDocId == docId);
	    if (found != null && found.Count() != 0) return found.First();
	    return null;
		}
		public static void Add(EF_InstanceDefinition def)
		{
			defs.Add(def);
		}
	    public static void Remove(EF_InstanceDefinition def)
	    {
		    defs.Remove(def);
	    }

		public static void EnableOverwriteAll()
		{
			foreach (var d in defs)
			{
				d.overwriteGhDef = true;
			}
		}

		/// <summary>
		/// Sets the Rhino-side flag on every entry; this class itself never reads it.
		/// </summary>
		public static void EnableOverwriteAllRh()
		{
			foreach (var d in defs)
			{
				d.overwriteRhDef = true;
			}
		}
	}
}
