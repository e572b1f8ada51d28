/*
 * Wraps the view model in a dynamic object each time view data is set, so every member read on
 * Model is resolved at run time by reflection against the real model object.
 */
using System.Web.Mvc;
using System.Dynamic;
using System.Reflection;

namespace Allabex.MCUB
{
    // This allows us to write <%: Model.Property %> instead of <%: ((Type)Model).Property %> in user control views

    public class DynamicUserControl : ViewUserControl
    {
        private class ReflectionDynamicObject : DynamicObject
        {
            internal object RealObject { get; set; }

            public override bool TryGetMember(GetMemberBinder binder, out object result)
            {
                // Reads the named property, public or non-public, through reflection; a member
                // that does not exist makes InvokeMember throw rather than return false.
                result = RealObject.GetType().InvokeMember(binder.Name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.GetProperty, null, RealObject, null);
                return true;
            }
        }

        public new dynamic Model { get; private set; }

        protected override void SetViewData(ViewDataDictionary viewData)
        {
            base.SetViewData(viewData);
            Model = new ReflectionDynamicObject { RealObject = base.ViewData.Model };
        }
    }
}
