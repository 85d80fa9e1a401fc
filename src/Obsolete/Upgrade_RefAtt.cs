/*
 * Four Grasshopper upgrade objects, each naming an old and a new component ID and swapping a
 * placed old component for the new one through GH_UpgradeUtil.SwapComponents. Upgrade_RefNick and
 * Upgrade_FilterUT also switch the new component's third input to tree access after the swap. The
 * other two return the swapped component as is.
 */
using System;

using Grasshopper.Kernel;

namespace Selreto.Obsolete
{
    public class Upgrade_RefNick : IGH_UpgradeObject
    {
        public Guid UpgradeFrom
        {
            get { return new Guid("{51af5f79-e3b3-483d-b228-9f41341a7327}"); }
        }
        public Guid UpgradeTo
        {
            get { return new Guid("{7caec0d1-a590-4de8-b34c-3f484aba85ab}"); }
        }
        public DateTime Version
        {
            get { return new DateTime(2013, 12, 27, 15, 00, 00); }
        }
        public IGH_DocumentObject Upgrade(IGH_DocumentObject target, GH_Document document)
        {
            IGH_Component obsolete_old_comp = target as IGH_Component;
            // A target that is not a component gives null, meaning no swap takes place.
            if (obsolete_old_comp == null) return null;
            IGH_Component new_comp = GH_UpgradeUtil.SwapComponents(obsolete_old_comp, UpgradeTo, true);
            // Index 2 is the third input, so the replacement must have at least three inputs. Tree
            // access makes that input receive whole data trees instead of single items.
            new_comp.Params.Input[2].Access = GH_ParamAccess.tree;
            return new_comp;
        }
    }
    public class Upgrade_FilterUT : IGH_UpgradeObject
    {
        public Guid UpgradeFrom
        {
            get { return new Guid("{3807d00b-854d-4a83-93a4-416b8bc0e726}"); }
        }
        public Guid UpgradeTo
        {
            get { return new Guid("{9599af01-d5ee-4905-bad5-904c2d665908}"); }
        }
        public DateTime Version
        {
            get { return new DateTime(2013, 12, 27, 15, 00, 00); }
        }
        public IGH_DocumentObject Upgrade(IGH_DocumentObject target, GH_Document document)
        {
            IGH_Component obsolete_old_comp = target as IGH_Component;
            if (obsolete_old_comp == null) return null;
            // Unlike Upgrade_RefNick, this swap uses the overload without the extra true argument,
            // and then sets the third input to tree access.
            IGH_Component new_comp = GH_UpgradeUtil.SwapComponents(obsolete_old_comp, UpgradeTo);
            new_comp.Params.Input[2].Access = GH_ParamAccess.tree;
            return new_comp;
        }
    }

    public class Upgrade_GetUV : IGH_UpgradeObject
    {
        /// <summary>
        /// Each property is written on one line but has the same role as in the classes above.
        /// </summary>
        public Guid UpgradeFrom { get { return new Guid("{8ff6823c-3a23-41f9-b64e-fdd36a45d30d}");} }
        public Guid UpgradeTo { get { return new Guid("{214d226d-90dc-4362-aeab-1282b865d20d}"); } }
        public DateTime Version { get { return new DateTime(2016, 9, 13); } }
        public IGH_DocumentObject Upgrade(IGH_DocumentObject target, GH_Document document)
        {
            IGH_Component obsolete_old_comp = target as IGH_Component;
            if (obsolete_old_comp == null) return null;
            // A plain swap: the replacement's parameters keep the access they were created with.
            IGH_Component new_comp = GH_UpgradeUtil.SwapComponents(obsolete_old_comp, UpgradeTo);

            return new_comp;
        }
    }
    public class Upgrade_GetUT : IGH_UpgradeObject
    {
        public Guid UpgradeFrom {get { return new Guid("{1f777fd5-126d-4333-a590-34f793d601a9}");} }
        public Guid UpgradeTo { get { return new Guid("{f77049e8-9b33-40eb-925c-b85c10a7b7fc}"); } }
        public DateTime Version { get { return new DateTime(2016, 9, 13); } }
        public IGH_DocumentObject Upgrade(IGH_DocumentObject target, GH_Document document)
        {
            IGH_Component obsolete_old_comp = target as IGH_Component;
            if (obsolete_old_comp == null) return null;
            // Same plain swap as Upgrade_GetUV, with its own pair of IDs.
            IGH_Component new_comp = GH_UpgradeUtil.SwapComponents(obsolete_old_comp, UpgradeTo);

            return new_comp;
        }
    }
}
