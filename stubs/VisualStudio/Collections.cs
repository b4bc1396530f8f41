// Stand-in for Visual Studio (not a rebuild of it): the EnvDTE collections (Projects, ProjectItems, Properties,
// SelectedItems, Windows ...) over the stand-in's model.
namespace VisualStudio
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary> An EnvDTE-style collection: 1-based Item by index or by name, Count, enumeration. </summary>
    public class CollectionNode<T>
    {
        private readonly Func<IEnumerable<T>> items;
        private readonly Func<T, string> nameOf;

        public CollectionNode(Ide ide, object parent, Func<IEnumerable<T>> items, Func<T, string> nameOf)
        {
            Ide = ide;
            Parent = parent;
            this.items = items;
            this.nameOf = nameOf;
        }

        public Ide Ide { get; private set; }

        public object Parent { get; private set; }

        public EnvDTE.DTE DTE
        {
            get { return Ide.Dte; }
        }

        public int Count
        {
            get { return items().Count(); }
        }

        public T Item(object index)
        {
            List<T> list = items().ToList();
            if (index is string)
            {
                T found = list.FirstOrDefault(i => string.Equals(nameOf(i), (string)index, StringComparison.OrdinalIgnoreCase));
                if (found == null)
                {
                    throw new ArgumentException(string.Format("No item {0}.", index));
                }
                return found;
            }
            int position = Convert.ToInt32(index);
            if (position < 1 || position > list.Count)
            {
                throw new ArgumentException(string.Format("No item at {0}.", index));
            }
            return list[position - 1];
        }

        public IEnumerator GetEnumerator()
        {
            return items().ToList().GetEnumerator();
        }
    }

    /// <summary> EnvDTE.Properties: named values read and written through functions. </summary>
    public class PropertiesNode : CollectionNode<EnvDTE.Property>
    {
        public PropertiesNode(Ide ide, object parent, IDictionary<string, Tuple<Func<object>, Action<object>>> properties)
            : base(ide, parent, () => properties.Select(p => ComProxy.Create<EnvDTE.Property>(new PropertyNode(ide, p.Key, p.Value.Item1, p.Value.Item2))), p => p.Name)
        {
        }
    }

    /// <summary> EnvDTE.Property. </summary>
    public class PropertyNode
    {
        private readonly Func<object> get;
        private readonly Action<object> set;

        public PropertyNode(Ide ide, string name, Func<object> get, Action<object> set)
        {
            Ide = ide;
            Name = name;
            this.get = get;
            this.set = set;
        }

        public Ide Ide { get; private set; }

        public string Name { get; private set; }

        public object Value
        {
            get { return get(); }
            set
            {
                if (set == null)
                {
                    throw new InvalidOperationException(string.Format("The property {0} is read-only.", Name));
                }
                set(value);
            }
        }

        /// <summary>
        /// Only Name, Value and DTE are answered here; Visual Studio's Property also has members
        /// such as Parent, Collection and Object, and through ComProxy a call to any of them throws
        /// NotSupportedException because this class has no method of that name.
        /// </summary>
        public EnvDTE.DTE DTE
        {
            get { return Ide.Dte; }
        }
    }
}
