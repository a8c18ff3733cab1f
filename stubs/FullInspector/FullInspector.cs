// Stand-in for the Full Inspector editor library (FullInspector attributes, FullSerializer): written
// from its callers in src/. The attributes only hold their arguments; nothing reads them here.
using System;

namespace FullInspector
{
    public enum CommentType
    {
        None,
        Info,
        Warning,
        Error
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class InspectorTooltipAttribute : Attribute
    {
        public readonly string tooltip;

        public InspectorTooltipAttribute(string tooltip)
        {
            this.tooltip = tooltip;
        }
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class ShowInInspectorAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class InspectorShowIfAttribute : Attribute
    {
        public readonly string memberName;

        public InspectorShowIfAttribute(string memberName)
        {
            this.memberName = memberName;
        }
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class InspectorCommentAttribute : Attribute
    {
        public readonly CommentType type;
        public readonly string comment;

        public InspectorCommentAttribute(CommentType type, string comment)
        {
            this.type = type;
            this.comment = comment;
        }
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class InspectorMarginAttribute : Attribute
    {
        public readonly int margin;

        public InspectorMarginAttribute(int margin)
        {
            this.margin = margin;
        }
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class InspectorHeaderAttribute : Attribute
    {
        public readonly string header;

        public InspectorHeaderAttribute(string header)
        {
            this.header = header;
        }
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class InspectorCategoryAttribute : Attribute
    {
        public readonly string category;

        public InspectorCategoryAttribute(string category)
        {
            this.category = category;
        }
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class InspectorOrderAttribute : Attribute
    {
        public readonly double order;

        public InspectorOrderAttribute(double order)
        {
            this.order = order;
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
