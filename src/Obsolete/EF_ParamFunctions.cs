/*
 * Copies nicknames along wires. propagateAllNames takes the nickname of the parameter's last
 * source when that source's type name is EF_Data or EF_Geometry. renameAllRecipients then gives
 * every downstream input recipient the same nickname.
 */
using System;
using Grasshopper.Kernel;
namespace Selreto.Obsolete
{
    class EF_ParamFunctions
    {
        
        public static void propagateAllNames(IGH_Param currParam, string oldNick )
        {   //check if it has a previous link and get the parent values
            int count = currParam.SourceCount;
            if ( count > 0)
            {
                // When several wires feed the parameter, only the last source is consulted.
                IGH_Param lastSource = currParam.Sources[count - 1];
                //when we change names, these components ALWAYS output EF_Data
                if ( lastSource.TypeName == "EF_Data" ||  lastSource.TypeName == "EF_Geometry")
                {
                    currParam.NickName = lastSource.NickName;
                }
            }
            // This runs even when there are no sources, so the current nickname still spreads
            // downstream.
            renameAllRecipients(currParam);
        }
        public static void renameAllRecipients(IGH_Param currParam)
        {
            foreach (IGH_Param recip in currParam.Recipients)
            {                
                if (recip.Kind.Equals(GH_ParamKind.input))
                {
                    recip.NickName = currParam.NickName;
                    // The recursion carries the name past direct recipients to every input further
                    // down the chain.
                    renameAllRecipients(recip);
                }
            }

        }
    }
}
