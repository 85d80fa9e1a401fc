/*
 * Wraps Rhino block definitions and block instances as Grasshopper geometry. EF_InstanceDefinition
 * holds geometry and attributes in Grasshopper memory. SyncBlockDefIndex turns that definition
 * into a matching Rhino instance definition, adding or rewriting it and exporting or linking it to
 * a .3dm file through scripted commands. SelretoBlock is a goo that points at either a Rhino
 * InstanceDefinition, an EF_InstanceDefinition or a referenced document object, plus a transform.
 * It builds previews, bounding boxes, baked instances and exploded geometry from whichever source
 * is set. Nested SelretoBlocks inside an EF definition are synced before the parent definition, so
 * their Rhino definitions exist first.
 */
using GH_IO.Serialization;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Selreto
{
  /// <summary>
  /// Block definition held in Grasshopper, synced on demand into the active Rhino document's
  /// instance definition table, which it finds by Name.
  /// </summary>
  public class EF_InstanceDefinition
  {
    /// <summary>
    /// Per-object attributes, paired by position with Goos when the Rhino definition is written and
    /// when the block is exploded, so it needs at least as many entries as Goos.
    /// </summary>
    public List<SelretoAttributes2> atts { get; set; }
    public string Folder { get; set; }
    /// <summary>
    /// Geometry already re-based by SetDefinition; each item is a duplicate, so the caller's input
    /// goos are not changed later.
    /// </summary>
    public List<Grasshopper.Kernel.Types.IGH_GeometricGoo> Goos { get; set; }
    public Rhino.Geometry.Plane Plane { get; set; }
    public String Name { get; set; }
    public Guid creatorId { get; set; }
    public Guid ghDocId { get; set; }
    /// <summary>
    /// Id of the Rhino definition, set by AddRhBlockDef or ModifyRhBlockDef and read by
    /// SelretoBlock.LoadEFGeometry to build the instance reference.
    /// </summary>
    public Guid rhInstanceId { get; set; }
    /// <summary>
    /// When true, SyncBlockDefIndex only looks up or imports the definition from Folder and never
    /// adds or rewrites it; SetDefinition resets it to false.
    /// </summary>
    public bool imported { get; set; }
    /// <summary>
    /// Set to true by SetDefinition and cleared by SyncBlockDefIndex once the Rhino definition is
    /// added or rewritten, so each new definition is written into Rhino only once.
    /// </summary>
    public bool overwriteRhDef = true;
    public bool overwriteGhDef = true;

    /// <summary>
    /// Captured from the active document when the object is built; SyncBlockDefIndex reads update
    /// types through it, while the other methods look up the active document again.
    /// </summary>
    Rhino.RhinoDoc doc = Rhino.RhinoDoc.ActiveDoc;
    /// <summary>
    /// Passed to every RunScript call so the scripted commands echo on the Rhino command line.
    /// </summary>
    bool echo = true;

    public EF_InstanceDefinition(List<Grasshopper.Kernel.Types.IGH_GeometricGoo> goos, List<Rhino.DocObjects.ObjectAttributes> attributes, string name, Rhino.Geometry.Plane plane, Guid compId, Guid docId, string folder)
    {
      // Wraps each Rhino attribute set so both constructors feed the same SetDefinition path.
      List<SelretoAttributes2> selretoAtts = attributes.ConvertAll(a => new SelretoAttributes2(a)).ToList();
      SetDefinition(goos,selretoAtts,name,plane, compId, docId, folder);
    }
    public EF_InstanceDefinition(List<Grasshopper.Kernel.Types.IGH_GeometricGoo> goos, List<SelretoAttributes2> attributes, string name, Rhino.Geometry.Plane plane, Guid compId, Guid docId, string folder)
    {
      SetDefinition(goos,attributes,name,plane, compId, docId, folder);
    }

    /// <summary>
    /// A definition counts as linked unless Folder is the empty string; linked definitions are
    /// exported to Folder + Name + ".3dm" when synced.
    /// </summary>
    public bool IsLinked
    {
      get {
        if (Folder == "")
        {
          return false;
        }
        return true;
      }
    }
    public void SetDefinition(List<Grasshopper.Kernel.Types.IGH_GeometricGoo> goos, List<SelretoAttributes2> attributes, string name, Rhino.Geometry.Plane plane, Guid compId, Guid docId, string folder)
    {
      // Duplicates first so the change of basis below never alters the caller's goos.
      List<Grasshopper.Kernel.Types.IGH_GeometricGoo> transformedGoos = goos.ConvertAll(g => g.DuplicateGeometry());
      foreach (var g in transformedGoos)
      {
        // Applies the change of basis between world XY and the given plane, so the stored geometry
        // is expressed relative to that plane as the block's base.
        g.Transform(Rhino.Geometry.Transform.ChangeBasis(Rhino.Geometry.Plane.WorldXY, plane));
      }
      this.Goos = transformedGoos;
      this.atts = attributes;
      this.Name = name;
      this.Plane = plane;
      this.creatorId = compId;
      this.ghDocId = docId;
      this.Folder = folder;
      // Marks the Rhino definition as stale so the next SyncBlockDefIndex rewrites it;
      // overwriteGhDef is left as it is.
      this.overwriteRhDef = true;
      this.imported = false;
    }

    /// <summary>
    /// Looks up by Name in the active document and returns -1 when no definition has that name.
    /// </summary>
    public int GetRhBlockIndex()
    {
      var rhBlockDef = Rhino.RhinoDoc.ActiveDoc.InstanceDefinitions.Find(Name);
      if (rhBlockDef == null)
      {
        return (-1);
      }
      return (rhBlockDef.Index);
    }

    /// <summary>
    /// Syncs every nested EF block first, so its Rhino definition exists and its instance reference
    /// (m_value) is rebuilt before the parent's geometry is converted.
    /// </summary>
    void SyncNestedInstanceDefinition()
    {
      foreach (var g in Goos)
      {
        SelretoBlock block = g as SelretoBlock;
        if (block != null)
        {
          if (block.IsEfBlock)
          {
            block.efInstanceDef.SyncBlockDefIndex();
            block.LoadEFGeometry();
          }
        }
      }
    }


    int AddRhBlockDef()
    {
      var doc = Rhino.RhinoDoc.ActiveDoc;
      // Nested definitions must be in the document before this definition's geometry refers to
      // them.
      SyncNestedInstanceDefinition();
      List<Rhino.Geometry.GeometryBase> gbGoos = Goos.ConvertAll(g => EF_GH_Convert.ToDuplicateGeometryBase(g));
      for (int i = 0; i < atts.Count; i++)
      {
        // Replaces each entry so layers and materials exist in the document and their indices are
        // written into the attributes before the definition is added.
        atts[i] = SetBakeAttributes(atts[i]);// sets the material/layer preset based upon definition for rh blocks. 
      }
      if (Name == string.Empty)
      {
        // An empty Name is replaced by a name Rhino reports as unused, and the object keeps that
        // name from then on.
        Name = doc.InstanceDefinitions.GetUnusedInstanceDefinitionName();
      }
      int index = -1;
      {
        // Name serves as both name and description; the base point is the origin because
        // SetDefinition already re-based the geometry.
        index = doc.InstanceDefinitions.Add(Name,
                               Name,
                               Rhino.Geometry.Point3d.Origin,
                               gbGoos,
                              atts.ConvertAll(a=>a.Attributes).ToArray());
        rhInstanceId = doc.InstanceDefinitions[index].Id;
      }
      return (index);
    }

    int ModifyRhBlockDef(int index)
    {
      var doc = Rhino.RhinoDoc.ActiveDoc;
      SyncNestedInstanceDefinition();
      List<Rhino.Geometry.GeometryBase> gbGoos = Goos.ConvertAll(g => EF_GH_Convert.ToDuplicateGeometryBase(g));
      for (int i = 0; i < atts.Count; i++)
      {
        atts[i] = SetBakeAttributes(atts[i]);
      }
      // Replaces the geometry of the existing definition in place, so its index and id stay the
      // same and placed instances pick up the new geometry.
      doc.InstanceDefinitions.ModifyGeometry(index, gbGoos, atts.ConvertAll(a=>a.Attributes).ToArray());
      rhInstanceId = doc.InstanceDefinitions[index].Id;
      return (index);
    }

    /// <summary>
    /// Returns the Rhino definition index for this block, creating, rewriting, importing, exporting
    /// or linking as needed; the result can still be -1 for an imported block whose file insert
    /// found nothing.
    /// </summary>
    public int SyncBlockDefIndex()
    {
      int index = GetRhBlockIndex();
      // Imported definitions are never rebuilt from Goos; a missing one is inserted from its file,
      // then looked up again by name.
      if (imported)
      {
        if (index == -1)
        { 
          ImportBlock();
          index = GetRhBlockIndex();
        }
        return index;
      }
      if (index == -1)
      {
        // No definition with this name yet: add it, then make it linked or embedded to match
        // IsLinked.
        index = AddRhBlockDef();
        
        if (IsLinked)
        {
          ExportAndLink();
        }
        else
        {
          Unlink();
        }
        overwriteRhDef = false;
      }
      else if (overwriteRhDef)
      {
        // The definition exists and SetDefinition marked it stale: rewrite its geometry, then
        // relink or unlink.
        ModifyRhBlockDef(index);
        if (IsLinked)
        {
          ExportAndLink();
        }
        else
        {
          Unlink();
        }
        overwriteRhDef = false;
      }
      if (IsLinked)
      {
        /// feature: check if file exists. if not, export 
        if (!System.IO.File.Exists(Folder + Name + ".3dm"))
        {
          Export();
        }
       
      }
      // Only inside a running command (the right-click bake path) are these update-type mismatches
      // reported instead of changed.
      if (Rhino.Commands.Command.InCommand())
      {
        if (doc.InstanceDefinitions[index].UpdateType == Rhino.DocObjects.InstanceDefinitionUpdateType.Static && IsLinked)
        {
          Rhino.RhinoApp.WriteLine("Block: " + doc.InstanceDefinitions[index].Name + " cannot be linked. Right click bake operation does not change the update type of the block. Please use the Bake component if you intend to change the update type of the block.");
        }
        if (doc.InstanceDefinitions[index].UpdateType == Rhino.DocObjects.InstanceDefinitionUpdateType.Linked && !IsLinked)
        {
          Rhino.RhinoApp.WriteLine("Block: " + doc.InstanceDefinitions[index].Name + " cannot be embedded. Right click bake operation does not change the update type of the block. Please use the Bake component if you intend to change the update type of the block.");
        }
      }

        return (index);
    }

    public void ImportBlock()
    {
      // Path is Folder + Name + ".3dm" quoted as one argument, so Folder must end with a
      // separator; for example Folder "D:\\blocks\\" and Name "Door" gives "D:\\blocks\\Door.3dm".
      string bfolderName = "\""+ Folder + Name + ".3dm" + "\"";
      Rhino.RhinoApp.RunScript($" -Insert  F  L  L {bfolderName} B  0,0,0  1  0  Enter ", echo);
      Rhino.RhinoApp.RunScript($" SelNone", echo);
      // The insert also places one instance; selecting the last created object and deleting it
      // leaves only the definition in the document.
      Rhino.RhinoApp.RunScript($" SelLast", echo);
      Rhino.RhinoApp.RunScript($" Delete", echo);
    }

    /// <summary>
    /// Sends the named definition through the block manager properties script; SyncBlockDefIndex
    /// calls it when the definition has no Folder.
    /// </summary>
    public void Unlink()
    {
      string name = "\"" + Name + "\"";
      Rhino.RhinoApp.RunScript($" -Blockmanager  P {name} p  E  Enter  Enter ", echo);
    }

    /// <summary>
    /// Export must run first so the file exists before the definition is linked to it.
    /// </summary>
    public void ExportAndLink()
    {
      Export();
      Link();
    }

    public void Export()
    {
      // An empty or null Folder skips folder creation; the export script still runs with the bare
      // Name path.
      if(!string.IsNullOrEmpty(Folder))
      {
        if(!System.IO.Directory.Exists(Folder))
        {
          try
          {
            System.IO.Directory.CreateDirectory(Folder);
          }
          catch
          {
            // Any failure to create the folder becomes a BlockException with a message for the
            // user, and the export script is not run.
            throw new BlockException("folder " + Folder + " could not be created. Try setting a local folder.");
          }
        }
        
      }
      string name = "\""+ Name + "\"";
      string folderName = "\"" + Folder + Name + ".3dm" +"\"";
      // Names and paths are quoted so spaces in them don't split the script arguments.
      Rhino.RhinoApp.RunScript($" -Blockmanager  E {name} {folderName} Enter ", echo);
    }

    public void Link()
    {
      string name = "\"" + Name + "\"";
      string folderName = "\"" + Folder + Name + ".3dm" + "\"";
      // Points the named definition at its exported file through the block manager properties
      // script.
      Rhino.RhinoApp.RunScript($" -Blockmanager  P {name} p  i {folderName} p  i  Enter  Enter ", echo);
    }


    /// <summary>
    /// sets the layer and material of the attributes for baking, with per object wire density
    /// </summary>
    /// <param name="objAtt"></param>
    /// <returns></returns>
    SelretoAttributes2 SetBakeAttributes(SelretoAttributes2 objAtt )
    {
      var doc = Rhino.RhinoDoc.ActiveDoc;
      if (objAtt.Attributes == null)
      {
        // With no attributes, default document attributes are returned instead, and the wrapper's
        // layer and material are ignored.
        var att = doc.CreateDefaultAttributes();
        att.WireDensity = -1;// per object wire density
        return new SelretoAttributes2(att);
      }
      var tmpLayer = new SelretoLayer();
      tmpLayer.CopyFromEfLayer(objAtt.Layer);
      // Gets the index of the layer matching the stored one, adding or re-initializing it in the
      // document.
      var layerIndex = FrontUTFunctions.addLayer(tmpLayer, doc, true);//adds or re-initializes layers.
      objAtt.Attributes.LayerIndex = layerIndex;
      objAtt.Attributes.MaterialIndex = FrontUTFunctions.findMaterialIndex(objAtt.Material, doc);
      // The material source is switched only when a material was found; with -1 the object keeps
      // its layer's material.
      if (objAtt.Attributes.MaterialIndex > -1)
      {
        objAtt.Attributes.MaterialSource = Rhino.DocObjects.ObjectMaterialSource.MaterialFromObject;
      }
      objAtt.Attributes.WireDensity = -1;// per object wire density
      return objAtt;
    }
  }
  /// <summary>
  /// Goo for one block instance. Its source is instanceDef for Rhino definitions, efInstanceDef for
  /// definitions held in Grasshopper, or a referenced object id; xform places it.
  /// </summary>
  public class SelretoBlock : EF_GeometricGoo<Rhino.Geometry.InstanceReferenceGeometry>
  {
   
    

    public enum ExplodeMode
    {
      Recursive=0,
      OneLevel=1
    }
    public enum ReferenceMode
    {
      TopLevel=0,
      All=1
    }
    //properties
    public Rhino.DocObjects.InstanceDefinition instanceDef { get; private set; }
    /// <summary>
    /// Shared with copies made by DuplicateGeometry, so changes to the definition are seen by every
    /// copy.
    /// </summary>
    public EF_InstanceDefinition efInstanceDef { get; private set; }
    /// <summary>
    /// Full placement transform; Transform composes new transforms into it.
    /// </summary>
    public Rhino.Geometry.Transform xform { get; private set; }


    /// <summary>
    /// Based on instanceDef only, so an EF block counts as loaded only after LoadEFGeometry found
    /// its Rhino definition.
    /// </summary>
    public override bool IsGeometryLoaded { get { if (instanceDef != null) return true; else return false; } }
    public string DefName
    {
      get
      {
        // A non-EF block with no instanceDef, such as a bare referenced block, would dereference
        // null here.
        if(!IsEfBlock)
        return instanceDef.Name;

        return efInstanceDef.Name;
      }
    }

    public bool IsEfBlock
    {
      get {
        if (efInstanceDef != null) return true;
        return false;
      }
    }
    //constructors

    public SelretoBlock(EF_InstanceDefinition efInstanceDef, Rhino.Geometry.Transform xform)
    {
      this.efInstanceDef = efInstanceDef;
      this.xform = xform;
    }
    public SelretoBlock(EF_InstanceDefinition efInstanceDef, Rhino.Geometry.Transform xform, Rhino.Geometry.InstanceReferenceGeometry ins)
    {
      this.efInstanceDef = efInstanceDef;
      this.xform = xform;
      m_value = ins;
    }
    public SelretoBlock(Rhino.DocObjects.InstanceDefinition instanceDef, Rhino.Geometry.Transform xform) : base()
      {
      // Not referenced: the instance reference is built right away from the definition id and the
      // transform.
      m_ref_guid = Guid.Empty;
      m_value = new Rhino.Geometry.InstanceReferenceGeometry(instanceDef.Id, xform);
        this.instanceDef = instanceDef;
        this.xform = xform;
      }
    public SelretoBlock(Guid id) : base() 
    {
        m_ref_guid = id;
    }
    /// <summary>
    /// The definitions are shared by reference, while the instance reference and each preview item
    /// are duplicated so transforming the copy leaves the original alone.
    /// </summary>
    public SelretoBlock(SelretoBlock other) : base()
    {
      if (other == null) throw new ArgumentNullException("other");
      if (other.m_value != null)
      {
        m_value = other.m_value.Duplicate() as Rhino.Geometry.InstanceReferenceGeometry;
        instanceDef = other.instanceDef;
      }
     
      if (other.efInstanceDef != null)
      {
        efInstanceDef = other.efInstanceDef;
      }
      
      ReferenceID = other.ReferenceID;
      if(other.m_value != null || other.efInstanceDef != null)
      {
        xform = other.xform;
        previewData = new List<Grasshopper.Kernel.IGH_PreviewData>();
        foreach (var item in other.previewData)
        {
          // Each preview item is duplicated through its goo interface, since preview data itself
          // has no duplicate call.
          var preview = (item as Grasshopper.Kernel.Types.IGH_GeometricGoo).Duplicate() as Grasshopper.Kernel.IGH_PreviewData;
          previewData.Add(preview);
        }
      }
    }

    public SelretoBlock() : base()
    {
    }
    //methods

    public override bool Write(GH_IWriter writer)
    {
      // Writes the reference id every time; block data is added only for a non-referenced block
      // with an instance reference. EF definitions are not serialized.
      writer.SetGuid("RefID", m_ref_guid);
      if(ReferenceID == Guid.Empty && m_value != null)
      {
        //write guids
        writer.SetGuid("DefID", m_value.ParentIdefId);
        // Row-major order, so item i*4+j is M(i,j); DoubleToTransform reads it back the same way.
        double[] array = {xform.M00, xform.M01, xform.M02, xform.M03,
                        xform.M10, xform.M11, xform.M12, xform.M13,
                        xform.M20, xform.M21, xform.M22, xform.M23,
                        xform.M30, xform.M31, xform.M32, xform.M33};
        writer.SetDoubleArray("Xform", array);
      }
      return true;
    }
    public override bool Read(GH_IReader reader)
    {
      m_ref_guid = Guid.Empty;
      m_value = null;
      m_ref_guid = reader.GetGuid("RefID");
      // Both keys are needed; a referenced block written without them is restored from RefID
      // alone.
      if (reader.ItemExists("DefID") && reader.ItemExists("Xform"))//if contains some item
      {
        Guid iDef = reader.GetGuid("DefID");
        // The definition must already be in the active Rhino document; it is found by id, and a
        // missing one is an error, not an empty block.
        var efDef = Rhino.RhinoDoc.ActiveDoc.InstanceDefinitions.Find(iDef,true);
        if (efDef == null)
        {
          throw new Exception("Block defenition not found in file. Internalize Block does not internalize the block definition. Block definition must be in Rhino file.");
        }
        instanceDef = efDef;
        var xform = DoubleToTransform(reader.GetDoubleArray("Xform"));
        this.xform = xform;
        m_value = new Rhino.Geometry.InstanceReferenceGeometry(instanceDef.Id, xform);
      }

      return true;
    }
    /// <summary>
    /// Inverse of the array written by Write: array[i*4+j] goes to row i, column j, so array[3]
    /// becomes M03, the x translation. The new Transform starts all zero and every entry is
    /// overwritten.
    /// </summary>
    public static Rhino.Geometry.Transform DoubleToTransform(double[] array)
    {
      if (array.Length != 16)
      {
        throw new Exception("Cannot tranform double array that does not have 16 items.");
      }
        Rhino.Geometry.Transform m;
        m = new Rhino.Geometry.Transform();
        for (int i = 0; i < 4; i++)
        {
            for (int j = 0; j < 4; j++)
            {
                m[i, j] = array[i * 4 + j];
            }
        }
        return m;
    }

    public void LoadEFGeometry()
    {
      if (efInstanceDef == null)
      {
        return;
      }
      // rhInstanceId is set only when AddRhBlockDef or ModifyRhBlockDef ran. With an empty id the block is left
      // unchanged.
      var id = efInstanceDef.rhInstanceId;
      if (id != Guid.Empty)
      {
        instanceDef = Rhino.RhinoDoc.ActiveDoc.InstanceDefinitions.Find(id,true);
        if (instanceDef != null)
        {
          m_value = new Rhino.Geometry.InstanceReferenceGeometry(id, xform);
        }
      }
    }

    public override bool LoadGeometry(Rhino.RhinoDoc doc)
    {
      // Succeeds only when ReferenceID names a block instance in the given document; its
      // definition, transform and geometry then replace this goo's state.
      var obj = doc.Objects.Find(ReferenceID);
      if (obj == null)
      {
        return false;
      }
      var inst = obj as Rhino.DocObjects.InstanceObject;
      if (inst == null)
      {
        return false;
      }

      this.instanceDef = inst.InstanceDefinition;
      this.xform = inst.InstanceXform;
      this.m_value = inst.Geometry as Rhino.Geometry.InstanceReferenceGeometry;
      return true;
    }
    /// <summary>
    /// Rhino-definition blocks are placed straight from instanceDef; EF blocks sync their
    /// definition first, which may add, rewrite, export or link it, and then place at the returned
    /// index.
    /// </summary>
    public override bool BakeGeometry(Rhino.RhinoDoc doc, Rhino.DocObjects.ObjectAttributes att, out Guid obj_guid)
    {
      if (!IsEfBlock)
      {
        var guid = doc.Objects.AddInstanceObject(instanceDef.Index, xform, att);
        obj_guid = guid;
        // Success is judged only by a non-empty object id.
        if (guid != Guid.Empty) { return true; }
        return false;
      }
      int index = efInstanceDef.SyncBlockDefIndex();
      var newGuid = doc.Objects.AddInstanceObject(index, xform, att);
      obj_guid = newGuid;
      if (newGuid != Guid.Empty) { return true; }
      return false;
    }
    public override Rhino.Geometry.BoundingBox Boundingbox
    {
      get {
        var bb = Rhino.Geometry.BoundingBox.Empty;
        // Builds the preview lazily when a definition is available, so the box comes from the
        // transformed preview items.
        if (!IsPreviewLoaded && (IsEfBlock || instanceDef != null))
        {
          SetPreviewData();
        }
        if (IsPreviewLoaded)
        {
          foreach (var item in previewData)
          {
            bb.Union(item.ClippingBox);
          }
        }
        else
        {
          // Without a preview, a referenced block uses the live document object's box and returns
          // an empty box when that object is gone or not a block instance.
          if (IsReferencedGeometry)
          {
            var rhObj = Rhino.RhinoDoc.ActiveDoc.Objects.Find(ReferenceID);
            if (rhObj == null)                  
            {
              return bb;
            }
            if (!(rhObj is Rhino.DocObjects.InstanceObject))
            {
              return bb;
            }
            bb = rhObj.Geometry.GetBoundingBox(false);
              
          }
          else
          {
            if (IsEfBlock)
            {
              // EF fallback unions the stored goos with the identity transform, so xform is not
              // applied to this box.
              foreach (var item in efInstanceDef.Goos)
              {
                bb.Union(item.GetBoundingBox(Rhino.Geometry.Transform.Identity));
              }
            }
            else
            {
              foreach (var item in previewData)
              {
                bb.Union(item.ClippingBox);
              }
            }

          }
        }
        return bb;    
      }
    }
    /// <summary>
    /// Rebuilds previews from scratch: a Rhino definition is exploded recursively with xform, and
    /// an EF definition has each goo duplicated and moved by xform. Items that can't be previewed
    /// are dropped.
    /// </summary>
    public override void SetPreviewData()
    {
      previewData = new List<Grasshopper.Kernel.IGH_PreviewData>();
      if (efInstanceDef == null)
      {
        foreach (var item in ExplodeInstanceNested(instanceDef, xform))
        {
          var preview = item as Grasshopper.Kernel.IGH_PreviewData;
          if (preview != null)
          {
            previewData.Add(preview);
          }
        }
      }
      else
      {
        foreach (var item in efInstanceDef.Goos)
        {
          var item2 = item.DuplicateGeometry();
          item2.Transform(xform);
          var preview = item2 as Grasshopper.Kernel.IGH_PreviewData;
          if (preview != null)
          {
            previewData.Add(preview);
          }
        }
      }
    }
    /// <summary>
    /// Moves each existing preview item in place by the given transform, which shadows the xform
    /// property here.
    /// </summary>
    public override void TransformPreviewData(Rhino.Geometry.Transform xform)
    {
      foreach (Grasshopper.Kernel.IGH_PreviewData item in previewData)
      {
        (item as Grasshopper.Kernel.Types.IGH_GeometricGoo).Transform(xform);
      }
    }
    public override string ToString()
    {
      // Referenced blocks are named by reference id first, then by Rhino definition, then by EF
      // definition.
      if (IsReferencedGeometry)
      {
        return "Referenced Block: " + m_ref_guid.ToString();
      }
      if (instanceDef != null)
      {
        return "Block: " + instanceDef.Name;
      }
      if (efInstanceDef != null)
      {
        return "Block: " + efInstanceDef.Name;
      }
      return "Invalid Block";
    }
    #region Transformation
    /// <summary>
    /// Provides custom morphing implementation. Morphing is 
    /// a non-affine transformation such as bending a box 
    /// along a curve. Selreto does not support geometry morphing. This method will always throw an exception.
    /// </summary>
    /// <param name="xmorph"></param>
    /// <returns></returns>
    public override Grasshopper.Kernel.Types.IGH_GeometricGoo Morph(Rhino.Geometry.SpaceMorph xmorph)
    {
      throw new Exception("Block Component does not support morph.");
    }
    /// <summary>
    /// Provides custom transformation implementation. This
    /// implementation may transform both the
    /// geometry and its previews all at once.
    /// </summary>
    public override Grasshopper.Kernel.Types.IGH_GeometricGoo Transform(Rhino.Geometry.Transform xform)
    {
      // The new transform is multiplied on the left, so it acts after the existing placement; an
      // existing move by (1,0,0) followed by a move of (0,2,0) gives a total move of (1,2,0).
      this.xform = xform * this.xform;
      base.Transform(xform);
      // Returns this same object, changed in place, rather than a copy.
      return this;
    }
    #endregion
    #region Duplication
    /// <summary>
    /// Returns a deep copy of this instance.
    /// </summary>
    public override Grasshopper.Kernel.Types.IGH_GeometricGoo DuplicateGeometry()
    {
      return new SelretoBlock(this);
    }
    /// <summary>
    /// Gets a copy of the boundingbox coordinates associated with this reference.
    /// </summary>
    /// <param name="xform">Transformation to apply to the boundingbox.</param>
    /// <returns>The transformed boundingbox if successful.</returns>
    public override Rhino.Geometry.BoundingBox GetBoundingBox(Rhino.Geometry.Transform xform)
    {
      // The box is computed from the current preview and then transformed, giving an axis-aligned
      // box around the transformed corners.
      var box = Boundingbox;
      box.Transform(xform);
      return box;
    }
    /// <summary>
    /// Gets the name of the type of this instance.
    /// </summary>
    /// <returns>Name of this type, or <c>null</c> on error.</returns>
    public override string TypeName
    {
      get { return "Block"; }
    }
    /// <summary>
    /// Gets the name of this type (class).
    /// </summary>
    public override string TypeDescription
    {
      get { return "This is a block"; }
    }
    #endregion
    /// <summary>
    /// Returns null when no definition is set. With explode false only the first level is returned;
    /// with true nested blocks are expanded recursively.
    /// </summary>
    public IEnumerable<Grasshopper.Kernel.Types.IGH_GeometricGoo> ExplodeBlock(bool explode)
    {
      if(instanceDef == null && efInstanceDef == null)
      {
        return null;
      }
      List<Grasshopper.Kernel.Types.IGH_GeometricGoo> flatList = new List<Grasshopper.Kernel.Types.IGH_GeometricGoo>();
      if (!explode)
      {
        if (IsEfBlock)
        {
          flatList = ExplodeEfInstanceTopLevel(efInstanceDef);
        }
        else
        {
          flatList = ExplodeInstanceTopLevel(instanceDef);
        }

      }
      else
      {
        if (efInstanceDef != null)
        {
          flatList = ExplodeEfInstanceNested(efInstanceDef, xform);
        }
        else
        {
          flatList = ExplodeInstanceNested(instanceDef, xform);
        }
      }
      
      return flatList;


    }
    /// <summary>
    /// Depth first: a nested instance is exploded with its own InstanceXform and the results are
    /// then moved by this level's xform. For example, a point at the origin inside a nested block
    /// moved by (0,5,0), in a block moved by (10,0,0), ends at (10,5,0).
    /// </summary>
    public List<Grasshopper.Kernel.Types.IGH_GeometricGoo> ExplodeInstanceNested(Rhino.DocObjects.InstanceDefinition def, Rhino.Geometry.Transform xform)
    {
      var objs = def.GetObjects();
      var flatList = new List<Grasshopper.Kernel.Types.IGH_GeometricGoo>();

      foreach (var obj in objs)
      {
        if (obj.ObjectType == Rhino.DocObjects.ObjectType.InstanceReference)
        {
           var inst = obj as Rhino.DocObjects.InstanceObject;
          var tmp = ExplodeInstanceNested(inst.InstanceDefinition, inst.InstanceXform);
          foreach (var item in tmp)
          {
            item.Transform(xform);
          }

          flatList.AddRange(tmp);
        }
        else
        {
          // Plain objects are converted with this level's transform; objects the converter can't
          // turn into goo are skipped.
          var geo = EF_GH_Convert.ObjToGooWithAtt(obj, xform);
          if (geo != null)
          {
            flatList.Add(geo);
          }
        }
      }
      return flatList;
    }
    /// <summary>
    /// Nested instances stay as single items, and the block's own xform property is used for
    /// placement.
    /// </summary>
    public List<Grasshopper.Kernel.Types.IGH_GeometricGoo> ExplodeInstanceTopLevel(Rhino.DocObjects.InstanceDefinition def)
    {
      var objs = def.GetObjects();
      var flatList = new List<Grasshopper.Kernel.Types.IGH_GeometricGoo>();

      foreach (var obj in objs)
      {
        var geo = EF_GH_Convert.ObjToGooWithAtt(obj, xform);
        if(geo != null)
        {
          flatList.Add(geo);
        }
      }
      return flatList;
    }
    public List<Grasshopper.Kernel.Types.IGH_GeometricGoo> ExplodeEfInstanceTopLevel(EF_InstanceDefinition def)
    {
      var clonedGoos = def.Goos.ConvertAll(g => g.DuplicateGeometry());
      // Object ids are taken by position, so atts must have at least as many entries as Goos.
      var ids = def.atts.ConvertAll(a => a.Attributes.ObjectId);
      for (int i = 0; i < clonedGoos.Count; i++)
      {
        clonedGoos[i] = EF_GH_Convert.GooToGooWithAtt(clonedGoos[i], ids[i],def.Name);
      }
      foreach (var item in clonedGoos)
      {
        item.Transform(xform);
      }
      return clonedGoos;
    }
    /// <summary>
    /// Nested EF or Rhino blocks are expanded with their own xform, and then every collected item,
    /// nested results included, is moved by this level's xform, which gives the same composition as
    /// ExplodeInstanceNested.
    /// </summary>
    public List<Grasshopper.Kernel.Types.IGH_GeometricGoo> ExplodeEfInstanceNested(EF_InstanceDefinition def, Rhino.Geometry.Transform xform)
    {
      var clonedGoos = def.Goos.ConvertAll(g => g.DuplicateGeometry());
      var ids = def.atts.ConvertAll(a => a.Attributes.ObjectId);
      var flatList = new List<Grasshopper.Kernel.Types.IGH_GeometricGoo>();
      for (int i = 0; i < clonedGoos.Count; i++)
      {
        var goo = clonedGoos[i];
        // Blocks are detected by TypeName. Block goos that are not SelretoBlock contribute
        // nothing.
        if (goo.TypeName == "Block")
        {
          SelretoBlock nestedBlock = goo as SelretoBlock;
          if (nestedBlock != null)
          {
            if (nestedBlock.IsEfBlock)
            {
              flatList.AddRange(nestedBlock.ExplodeEfInstanceNested(nestedBlock.efInstanceDef, nestedBlock.xform));
            }
            else
            {
              flatList.AddRange(nestedBlock.ExplodeInstanceNested(nestedBlock.instanceDef, nestedBlock.xform));
            }


          }
        }
        else
        {
          // Only non-block items get the object id and definition name attached here; nested items
          // got theirs at their own level.
          flatList.Add(EF_GH_Convert.GooToGooWithAtt(clonedGoos[i], ids[i], def.Name));
        }
      }

      foreach (var item in flatList)
      {
        item.Transform(xform);
      }


      return flatList;
    }
    //helpers
    public List<string> GetNestedBlockName()
    {
      if(instanceDef == null && efInstanceDef == null)
      {
        return new List<string>();
      }
      List<string> flatList = new List<string>();
      if (efInstanceDef != null)
      {
        flatList = ExplodeEfInstanceNameNested(efInstanceDef);
      }
      else
      {
        flatList = ExplodeInstanceNameNested(instanceDef);
      }

      return flatList;
    }
    /// <summary>
    /// Names are collected depth first and duplicates are kept, so a block A holding two instances
    /// of B gives A, B, B.
    /// </summary>
    public List<string> ExplodeEfInstanceNameNested(EF_InstanceDefinition def)
    {
      var clonedGoos = def.Goos.ConvertAll(g => g.DuplicateGeometry());
      var flatList = new List<string>();
      flatList.Add(def.Name);
      foreach (var goo in clonedGoos)
      {
        if (goo.TypeName == "Block")
        {
          SelretoBlock nestedBlock = goo as SelretoBlock;
          if (nestedBlock != null)
          {
            if (nestedBlock.IsEfBlock)
            {
              flatList.AddRange(nestedBlock.ExplodeEfInstanceNameNested(nestedBlock.efInstanceDef));
            }
            else
            {
              flatList.AddRange(nestedBlock.ExplodeInstanceNameNested(nestedBlock.instanceDef));
            }


          }
        }
      }
      return flatList;
    }
    /// <summary>
    /// Same order as the EF variant: the definition's own name first, then the names from each
    /// nested instance in object order.
    /// </summary>
    public List<string> ExplodeInstanceNameNested(Rhino.DocObjects.InstanceDefinition def)
    {
      var objs = def.GetObjects();
      var flatList = new List<string>();
      flatList.Add(def.Name);
      foreach (var obj in objs)
      {
        if (obj.ObjectType == Rhino.DocObjects.ObjectType.InstanceReference)
        {
          var inst = obj as Rhino.DocObjects.InstanceObject;
          flatList.AddRange(ExplodeInstanceNameNested(inst.InstanceDefinition));
        }
      }
      return flatList;
    }
  }

}
