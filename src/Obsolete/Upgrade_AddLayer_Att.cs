/*
 * Two Grasshopper upgrade objects that each map one component ID to a replacement ID. When
 * Grasshopper upgrades a placed component, each swaps it for the new one through
 * GH_UpgradeUtil.SwapComponents. Both Upgrade methods work the same way and differ only in their
 * IDs.
 */
using System;

using Grasshopper.Kernel;

namespace Selreto.Obsolete
{
    public class Upgrade_BakeAtt : IGH_UpgradeObject
    {
        /// <summary>
        /// UpgradeFrom names the component to replace and UpgradeTo its replacement. Both must stay
        /// fixed for saved definitions to upgrade.
        /// </summary>
        public Guid UpgradeFrom
        {
            get { return new Guid("{E2B49016-D957-4BC9-9503-9F5C47FC7AF4}"); }
        }
        public Guid UpgradeTo
        {
            get { return new Guid("{772378D0-45F9-40A5-875A-8DFF08BFE315}"); }
        }
        public DateTime Version
        {
            get { return new DateTime(2016, 9, 13); }
        }
        public IGH_DocumentObject Upgrade(IGH_DocumentObject target, GH_Document document)
        {
            IGH_Component obsolete_old_comp = target as IGH_Component;
            // Anything that is not a component cannot be swapped, so null is returned for it.
            if (obsolete_old_comp == null) return null;

            IGH_Component new_comp = GH_UpgradeUtil.SwapComponents(obsolete_old_comp, UpgradeTo, true);

            return new_comp;

        }

    }

    public class Upgrade_RhinoAtt : IGH_UpgradeObject
    {
        public Guid UpgradeFrom
        {
            get { return new Guid("{0012A086-736F-4B1F-A147-EC9341F17063}"); }
        }
        public Guid UpgradeTo
        {
            get { return new Guid("{CD946524-7E5D-47AE-9206-DF4BB3835A30}"); }
        }
        public DateTime Version
        {
            get { return new DateTime(2016, 9, 13); }
        }
        public IGH_DocumentObject Upgrade(IGH_DocumentObject target, GH_Document document)
        {
            IGH_Component obsolete_old_comp = target as IGH_Component;
            if (obsolete_old_comp == null) return null;

            IGH_Component new_comp = GH_UpgradeUtil.SwapComponents(obsolete_old_comp, UpgradeTo, true);

            return new_comp;

        }

    }
}
