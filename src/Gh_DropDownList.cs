/*
 * Provides a value list whose double-click does nothing and whose right-click menu gets no extra
 * items. The constructor copies the name, nickname, description, category and subcategory from the
 * given description and empties the item list.
 */
using System.Windows.Forms;

namespace Selreto
{

    using Grasshopper.GUI.Canvas;

    using Grasshopper.Kernel;
    using Grasshopper.Kernel.Special;

    public class EF_DropDownList : GH_ValueList
    {
        public EF_DropDownList(GH_InstanceDescription tag)
        {
            ListItems.Clear();
            this.Name = tag.Name;
            this.NickName = tag.NickName;
            this.Description = tag.Description;
            this.Category = tag.Category;
            this.SubCategory = tag.SubCategory;
        }

        // Changing the default attributes in order to override double-click command
        public override void CreateAttributes()
        {
            // Swapping in EFDropListAttributes here is what routes double-clicks to the override
            // below.
            m_attributes = new EFDropListAttributes(this);
        }

        public override void AppendAdditionalMenuItems(ToolStripDropDown menu)
        {
            // Every item already in the menu passed to this method is removed.
            menu.Items.Clear();
        }
    }

    public class EFDropListAttributes : GH_ValueListAttributes
    {
        // Setting the new container Attributes to the component
        public EFDropListAttributes(GH_ValueList owner) : base(owner)
        {
        }

        // Overriding the double-click to do nothing
        public override GH_ObjectResponse RespondToMouseDoubleClick(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            // Ignore leaves the double-click unhandled, so nothing opens.
            return GH_ObjectResponse.Ignore;
        }
    }
}
