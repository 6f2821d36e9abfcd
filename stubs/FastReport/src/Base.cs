// Stand-in for FastReport's Base: a named report object in the report's object tree.
using System.Collections.Generic;

namespace FastReport
{
    public abstract class Base
    {
        public string Name { get; set; }

        public Base Parent { get; internal set; }

        /// <summary>
        /// A new list on every call, so the caller may delete objects while walking it.
        /// </summary>
        public virtual List<Base> ChildObjects => new List<Base>();

        public Report Report => this as Report ?? Parent?.Report;

        public ReportPage Page => this as ReportPage ?? Parent?.Page;

        /// <summary>
        /// Searches the objects below this one, depth first.
        /// </summary>
        public virtual Base FindObject(string name)
        {
            foreach (var child in ChildObjects)
            {
                var found = child.Name == name ? child : child.FindObject(name);

                if (found != null)
                {
                    return found;
                }
            }

            return null;
        }

        public virtual void RemoveChild(Base child)
        {
        }

        public void Delete()
        {
            Parent?.RemoveChild(this);
        }

        /// <summary>
        /// Makes this object the parent of the new child, taking it from its former parent.
        /// </summary>
        internal T Adopt<T>(T oldChild, T newChild) where T : Base
        {
            if (oldChild != null && oldChild != newChild)
            {
                oldChild.Parent = null;
            }

            if (newChild != null && newChild.Parent != this)
            {
                newChild.Parent?.RemoveChild(newChild);
                newChild.Parent = this;
            }

            return newChild;
        }
    }
}
