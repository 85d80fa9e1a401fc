using System;
using System.Linq;
using System.Drawing;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;
using Rhino.DocObjects;

namespace Selreto
{
    /// <summary>
    /// Conversion helpers that use Selreto wrapper types for annotations, hatches, text dots and
    /// blocks, and otherwise fall back to Grasshopper's own conversion.
    /// </summary>
    public sealed class EF_GH_Convert
    {
        /// <summary>
        /// Casts a class to an Selreto type of Grasshopper Goo.
        /// </summary>
        /// <param name="data">The object to cast.</param>
        /// <returns>
        /// A IGH_Goo object holding the cast data
        ///  or null on error.
        /// </returns>
        public static IGH_Goo ToGoo(object data)
        {
            if (data == null)
            {
                return null;
            }

            // Geometric conversion is tried first. GH_Convert.ToGoo then handles non-geometric
            // data.
            IGH_GeometricGoo cast = ToGeometricGoo(data);

            if (cast != null)
            {
                return cast;
            }

            return GH_Convert.ToGoo(data);
        }

        /// <summary>
        /// Casts a type of GH_Goo to an Rhino GeometryBase. 
        /// Does not support graft.
        /// </summary>
        /// <returns>GeometryBase on success or null on failure</returns>
        /// <param name="data"></param>
        public static GeometryBase ToGeometryBase(object data)
        {
            if (data == null)
            {
                return null;
            }

            // if we are dealing with a singular instance of a geometry type, don't muck around with goo
            if ((data as GeometryBase) != null)
            {
                return (GeometryBase)data;
            }

            // Selreto goo exposes its geometry directly. It is checked before the generic
            // fallback so wrapped annotations and hatches resolve to their own geometry.
            if ((data as IEF_GeometricGoo) != null)
            {
                IEF_GeometricGoo goo = data as IEF_GeometricGoo;
                if (goo != null)
                {
                    return goo.Geometry;
                }
            }

            // Attributed geometry is unwrapped one level, and its inner value follows the same
            // Selreto-first rule.
            if ((data as SelretoAttributedGeometry) != null)
            {
                SelretoAttributedGeometry goo = data as SelretoAttributedGeometry;
                if (goo.Value as IEF_GeometricGoo != null)
                {
                    IEF_GeometricGoo efgoo = goo.Value as IEF_GeometricGoo;
                    if (efgoo != null)
                    {
                        return efgoo.Geometry;
                    }
                }
                else
                {
                    return GH_Convert.ToGeometryBase(goo.Value);
                }
            }

            return GH_Convert.ToGeometryBase(data);
        }
        /// <summary>
        /// Protects GH's geometry conversion against null data being passed when an object is deleted
        /// </summary>
        /// <returns>Null if data is null otherwise we defer to the standard workflow.</returns>
        /// <param name="data">The data that should be converted.</param>
        public static GeometryBase ToDuplicateGeometryBase(object data)
        {
            //check that goo's value is not null
            if (data == null)
            {
                return null; // goo is null
            }

            if (data as GeometryBase != null)
            {
                return (GeometryBase)data;
            }
            else // if not, cast
            {
                IEF_GeometricGoo goo = data as IEF_GeometricGoo;
                if (goo != null)
                {
                    // Duplicated so callers can modify the result without altering the goo's
                    // stored geometry.
                    return goo.Geometry.Duplicate();
                }
                return GH_Convert.ToGeometryBase(data)?.Duplicate(); // Never convert to reference geometry
            }
        }
        
        /// <summary>
        /// Turns the ObjRef into a GeometricGoo (a GH Type)
        /// </summary>
        /// <param name="objRef">The object reference to convert.</param>
        /// <returns>
        /// A IGH_GeometricGoo object holding the referenced data.
        /// </returns>
        public static IGH_GeometricGoo ObjRefToGeometry(ObjRef objRef)
        {
            RhinoObject obj = objRef.Object();
            if (objRef == null)
            {
                return null;
            }

            // Dispatches on the referenced geometry's object type. Annotations are then split by
            // exact runtime type, so subclasses of these types match no branch.
            ObjectType type = objRef.Geometry().ObjectType; // what kind of object is being referenced?
            IGH_GeometricGoo goo = null;
            if (type == ObjectType.InstanceReference)
            {
                goo = new SelretoBlock(objRef.ObjectId);
            }
            else if (type == ObjectType.Annotation)
            {
                AnnotationBase casted = obj.Geometry as AnnotationBase;
                if (casted.GetType() == typeof(AngularDimension)) {
                    goo = new SelretoAngularDimension(objRef.ObjectId);
                } else if (casted.GetType() == typeof(LinearDimension)) {
                    goo = new SelretoLinearDimension(objRef.ObjectId);
                } else if (casted.GetType() == typeof(TextEntity)) {
                    goo = new SelretoText(objRef.ObjectId);
                } else if (casted.GetType() == typeof(Leader)) {
                    goo = new SelretoLeader(objRef.ObjectId);
                } else if (casted.GetType() == typeof(RadialDimension)) {
                    goo = new SelretoRadialDimension(objRef.ObjectId);
                }
            }
            else if (type == ObjectType.Hatch)
            {
                goo = new SelretoHatch(objRef.ObjectId);
            }
            else if (type == ObjectType.TextDot)
            {
                goo = new SelretoTextDot(objRef.ObjectId);
            }

            // Wrappers built from an id hold no geometry until LoadGeometry pulls it from the
            // document.
            if (goo != null)
            {
                goo.LoadGeometry();
                return goo;
            }

            // Grasshopper's own reference goo is used for other types. SelretoUnknownGoo is the
            // last resort when Grasshopper cannot convert the reference.
            goo = GH_Convert.ObjRefToGeometry(objRef);
            if (goo != null)
            {
                return goo;
            }

            goo = new SelretoUnknownGoo(objRef.ObjectId);
            goo.LoadGeometry();
            return goo;
        }

        /// <summary>
        /// Converts data to GH_Goo.
        /// </summary> 
        /// <param name="data">Required. The data that should be converted to IGH_GeometricGoo.</param>
        /// <returns>A IGH_GeometricGoo object holding the cast data or null on error.</returns>
        public static IGH_GeometricGoo InputToGeometricGoo(object data) {
            if (data == null)
            {
                return null;
            }

            // Unlike ToGeometricGoo, raw geometry and other data return null here; only existing
            // geometric goo and GUIDs are accepted.
            if (data is IGH_GeometricGoo)
            {
                return (IGH_GeometricGoo) data;
            }

            if(data is GH_Guid)
            {
                return IDToGoo(((GH_Guid)data).Value);
            }
            return null;
        }

        /// <summary>
        /// Converts data to GH_GeometricGoo.
        /// </summary>
        /// <param name="data">Required. The data that should be converted to IGH_GeometricGoo.</param>
        /// <returns>A IGH_GeometricGoo object holding the cast data or null on error.</returns>
        public static IGH_GeometricGoo ToGeometricGoo(object data)
        {
            if (data == null)
            {
                return null;
            }

            if (data is IGH_GeometricGoo)
            {
                return (IGH_GeometricGoo)data;
            }

            if (data is GH_Guid)
            {
                return IDToGoo(((GH_Guid)data).Value);
            }

            IGH_GeometricGoo goo = null;

            // Grasshopper's conversion runs before the Selreto types, so only geometry it rejects
            // reaches the type switch below.
            goo = GH_Convert.ToGeometricGoo(data);
            if (goo != null)
            {
                return goo;
            }
            else if ((data as GeometryBase) != null)
            {
                ObjectType type = ((GeometryBase)data).ObjectType;
                if (type == ObjectType.Annotation)
                {
                    // Exact type match. An annotation of any other type leaves goo null, and null
                    // is returned.
                    AnnotationBase casted = data as AnnotationBase;
                    if (casted.GetType() == typeof(AngularDimension))
                    {
                        goo = new SelretoAngularDimension((AngularDimension)data);
                    }
                    else if (casted.GetType() == typeof(LinearDimension))
                    {
                        goo = new SelretoLinearDimension((LinearDimension)data);
                    }
                    else if (casted.GetType() == typeof(TextEntity))
                    {
                        goo = new SelretoText((TextEntity)data);
                    }
                    else if (casted.GetType() == typeof(Leader))
                    {
                        goo = new SelretoLeader((Leader)data);
                    }
                    else if (casted.GetType() == typeof(RadialDimension))
                    {
                        goo = new SelretoRadialDimension((RadialDimension)data);
                    }
                }
                else if (type == ObjectType.Hatch)
                {
                    goo = new SelretoHatch((Hatch)data);
                }
                else if (type == ObjectType.TextDot)
                {
                    goo = new SelretoTextDot((TextDot)data);
                }
                else
                {
                    // Any other non-annotation geometry gets the catch-all wrapper.
                    goo = new SelretoUnknownGoo(data as GeometryBase);
                }
                return goo;

            }
            else
            {
                return null;
            }
  
        }

        /// <summary>
        /// Looks only in the active document and returns null when the id is not found there.
        /// </summary>
        public static IGH_GeometricGoo IDToGoo(Guid id)
        {
            RhinoObject refObj = Rhino.RhinoDoc.ActiveDoc.Objects.Find(id);
            if (refObj == null)
            {
                return null;
            }
            ObjRef nobj = new ObjRef(id);
            return ObjRefToGeometry(nobj);
        }

        /// <summary>
        /// Returns null both for unknown ids and for objects that are not block instances.
        /// </summary>
        public static SelretoBlock IDToBlock(Guid id)
        {
            RhinoObject refObj = Rhino.RhinoDoc.ActiveDoc.Objects.Find(id);
            if (refObj != null)
            {
                if (refObj is InstanceObject)
                {
                    return new SelretoBlock(id);

                }
                else
                {
                    return null;
                }
            }
            else { return null; }
            
        }
        /// <summary>
        /// Converts a document object to goo tagged with its id under "(OBJECT_ID)", then applies
        /// xform to the goo.
        /// </summary>
        public static IGH_GeometricGoo ObjToGooWithAtt(RhinoObject obj,  Transform xform)
        {
            
            IGH_GeometricGoo bgoo = ObjRefToGeometry(new ObjRef(obj));
            var g = EF_GH_Convert.ToGeometryBase(bgoo);

            // The id is stored as a user string on the geometry, so goo rebuilt from g below
            // carries it.
            g.SetUserString("(OBJECT_ID)", obj.Id.ToString());
            // Selreto goo is kept as is. Other goo is rebuilt from g, so the result comes from
            // the geometry holding the user string.
            if (bgoo.GetType().GetInterfaces().Contains(typeof(IEF_GeometricGoo)))
            {

            }
            else
            {
                bgoo = GH_Convert.ToGeometricGoo(g);
            }

            if (bgoo == null)
            {
                return null;
            }

            bgoo = bgoo.Transform(xform);
            // Points are rewrapped so the tagged Point geometry stays reachable; a GH_Point alone
            // holds only a coordinate.
            GH_Point castg = bgoo as GH_Point;
            if (castg != null)
            {
                bgoo = new SelretoPoint(castg, g as Rhino.Geometry.Point);
            }
            
            return bgoo;

        }

        /// <summary>
        /// Same tagging as ObjToGooWithAtt, plus the definition name under "(DEF_NAME)". No
        /// transform is applied.
        /// </summary>
        public static IGH_GeometricGoo GooToGooWithAtt(IGH_GeometricGoo goo, Guid id, string defName)
        {

            GeometryBase g = EF_GH_Convert.ToGeometryBase(goo);
            g.SetUserString("(OBJECT_ID)", id.ToString());

            g.SetUserString("(DEF_NAME)", defName.ToString());

            if (goo.GetType().GetInterfaces().Contains(typeof(IEF_GeometricGoo)))
            {

            }
            else
            {
                goo = GH_Convert.ToGeometricGoo(g);
            }

            if (goo == null)
            {
                return null;
            }

            GH_Point castg = goo as GH_Point;
            if (castg != null)
            {
                goo = new SelretoPoint(castg, g as Rhino.Geometry.Point);
            }

            return goo;

        }

		/// <summary>
		/// Writes the object's resolved draw colour as "R,G,B" (for example "255,0,0"), plus its
		/// layer index and name, as user strings on geo.
		/// </summary>
		private static void CopyAttToGB(ObjectAttributes att, GeometryBase geo)
		{
			att.GetUserStrings();
			Color c = att.DrawColor(Rhino.RhinoDoc.ActiveDoc);
			geo.SetUserString("Rhino(Color)", c.R.ToString() + "," + c.G.ToString() + "," + c.B.ToString());
			geo.SetUserString("Rhino(LayerIndex)", att.LayerIndex.ToString());
			geo.SetUserString("Rhino(Name)", att.Name);

		}
    }
}
