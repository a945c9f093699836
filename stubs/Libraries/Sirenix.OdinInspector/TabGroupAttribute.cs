// Stand-in for Sirenix.OdinInspector.TabGroupAttribute (Odin Inspector): an editor-only attribute that puts a field on a tab of a tab group in the inspector.
using System;

namespace Sirenix.OdinInspector
{
    [AttributeUsage(AttributeTargets.All, AllowMultiple = true, Inherited = true)]
    public class TabGroupAttribute : Attribute
    {
        public string GroupId;
        public string TabName;
        // A tab nested within that tab, if any.
        public string SubTabName;

        public TabGroupAttribute(string group, string tab)
        {
            GroupId = group;
            TabName = tab;
        }

        public TabGroupAttribute(string group, string tab, string subTab)
        {
            GroupId = group;
            TabName = tab;
            SubTabName = subTab;
        }
    }
}
