/*
 * Two abstract component bases, one built on EF_RefComponent and one on EF_Component. Both give
 * their components a button by installing AttributesButton in CreateAttributes, and SolveInstance
 * code can then poll that button through ButtonActivate. Subclasses must still supply the GUID and
 * both parameter registrations, which are redeclared abstract here.
 */
using System;
using Grasshopper.Kernel;

namespace Selreto
{
    public abstract class EF_RefButtonComponent : EF_RefComponent //  RhinoGet/GH REF BUTTON
    {
        public EF_RefButtonComponent(
            string name,
            string nickname,
            string description,
            string category,
            string subCategory) : base(name, nickname, description, category, subCategory) { }

        public abstract override Guid ComponentGuid { get; }

        protected abstract override void RegisterInputParams(GH_InputParamManager pManager);

        protected abstract override void RegisterOutputParams(GH_OutputParamManager pManager);

        /// <summary>
        /// Returns false whenever the attributes are not an AttributesButton, for example before
        /// CreateAttributes has run, so callers need no null check.
        /// </summary>
        protected bool ButtonActivate()
        {
            var a = m_attributes as AttributesButton;
            return (a != null && a.Activate);
        }

        public override void CreateAttributes()
        {
            // The label "Update" is the only difference from the button attributes of
            // EF_ButtonComponent below, which use "Activate".
            m_attributes = new AttributesButton(this, "Update");
        }
    }

    public abstract class EF_ButtonComponent : EF_Component // GH BUTTON
    {
        public EF_ButtonComponent(
            string name,
            string nickname,
            string description,
            string category,
            string subCategory) : base(name, nickname, description, category, subCategory) { }

        public abstract override Guid ComponentGuid { get; }

        protected abstract override void RegisterInputParams(GH_InputParamManager pManager);

        protected abstract override void RegisterOutputParams(GH_OutputParamManager pManager);

        protected bool ButtonActivate()
        {
            var a = m_attributes as AttributesButton;
            return (a != null && a.Activate);
        }
        
        public override void CreateAttributes()
        {
            m_attributes = new AttributesButton(this, "Activate");
        }
    }
}
