/*
 * Attribute for properties that records the name of a permission, set once through the
 * constructor.
 */
namespace Peak.Tools
{
    [AttributeUsage(AttributeTargets.Property)]
    public class DependsOnPermissionAttribute : Attribute
    {
        public string? Permission { get; private set; }

        public DependsOnPermissionAttribute(string permission)
        {
            this.Permission = permission;
        }
    }
}
