// Stand-in for the Full Inspector editor library (FullInspector attributes, FullSerializer): written
// from its callers in src/. The attributes only take their arguments; they keep nothing.
using System;

namespace FullInspector
{
    public enum CommentType
    {
        None,
        Info
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class InspectorTooltipAttribute : Attribute
    {
        public InspectorTooltipAttribute(string tooltip)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class ShowInInspectorAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class InspectorShowIfAttribute : Attribute
    {
        public InspectorShowIfAttribute(string memberName)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class InspectorCommentAttribute : Attribute
    {
        public InspectorCommentAttribute(CommentType type, string comment)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class InspectorMarginAttribute : Attribute
    {
        public InspectorMarginAttribute(int margin)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class InspectorHeaderAttribute : Attribute
    {
        public InspectorHeaderAttribute(string header)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class InspectorCategoryAttribute : Attribute
    {
        public InspectorCategoryAttribute(string category)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class InspectorOrderAttribute : Attribute
    {
        public InspectorOrderAttribute(double order)
        {
        }
    }
}

namespace FullSerializer
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class fsIgnoreAttribute : Attribute
    {
    }
}
