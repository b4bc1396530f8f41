namespace Jalrovel.Reegenerator.Language
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// The colour class of an atom. Each name, with "Rgt - " before it, is a classification type of the editor.
    /// The values follow the colourable items of the legacy colouriser (item 1 + value); DirectiveMarkerHighlighted
    /// is the brace-matching marker and is never given to an atom.
    /// </summary>
    public enum ColorFamily
    {
        /// <summary> <c>&lt;%@</c>, <c>&lt;%/</c>, <c>&lt;%</c>, <c>&lt;%=</c> and <c>%&gt;</c>. </summary>
        DirectiveMarker,

        /// <summary> The name of a directive, such as Template or Method. </summary>
        DirectiveName,

        /// <summary> An attribute name and its '='. </summary>
        Attribute,

        /// <summary> A quoted attribute value. </summary>
        String,

        /// <summary> The code inside <c>&lt;% %&gt;</c> or <c>&lt;%= %&gt;</c>. </summary>
        Script,

        /// <summary> Literal text that is written to the output. </summary>
        Text,

        DirectiveMarkerHighlighted,
    }

    /// <summary> A parse error: its message and the span of the template it concerns. </summary>
    public sealed class SyntaxError
    {
        internal SyntaxError(string message, int position, int length)
        {
            Message = message;
            Position = position;
            Length = length;
        }

        public string Message { get; private set; }

        public int Position { get; private set; }

        public int Length { get; private set; }
    }

    /// <summary> A coloured span of the template, owned by one element. </summary>
    public sealed class Atom
    {
        internal Atom(int position, int length, ColorFamily colorFamily, Element element)
        {
            Position = position;
            Length = length;
            ColorFamily = colorFamily;
            Element = element;
        }

        public int Position { get; private set; }

        public int Length { get; private set; }

        public ColorFamily ColorFamily { get; private set; }

        /// <summary> The 0-based colour index: the value of <see cref="ColorFamily"/>. </summary>
        public uint ColorIndex
        {
            get { return (uint)ColorFamily; }
        }

        public Element Element { get; private set; }

        /// <summary>
        /// Locates a position among atoms sorted by position that do not overlap: <see cref="HitTest.EType.Inner"/>
        /// when an atom holds it (Atom1 and Atom2 are that atom; an atom holds its start but not its end),
        /// otherwise <see cref="HitTest.EType.Between"/> with the atom before (Atom1) and the atom after (Atom2),
        /// either null at the ends; <see cref="HitTest.EType.None"/> when there are no atoms.
        /// </summary>
        public static HitTest GetHitTest(List<Atom> atoms, int position)
        {
            if (atoms == null || atoms.Count == 0)
            {
                return new HitTest(HitTest.EType.None, null, null, position);
            }

            // The last atom that starts at or before the position.
            int low = 0, high = atoms.Count - 1, last = -1;
            while (low <= high)
            {
                int middle = (low + high) / 2;
                if (atoms[middle].Position <= position)
                {
                    last = middle;
                    low = middle + 1;
                }
                else
                {
                    high = middle - 1;
                }
            }

            if (last >= 0 && position < atoms[last].Position + atoms[last].Length)
            {
                return new HitTest(HitTest.EType.Inner, atoms[last], atoms[last], position);
            }
            return new HitTest(HitTest.EType.Between, last >= 0 ? atoms[last] : null, last + 1 < atoms.Count ? atoms[last + 1] : null, position);
        }

        /// <summary> Where a position lies among the atoms; see <see cref="GetHitTest"/>. </summary>
        public sealed class HitTest
        {
            internal HitTest(EType type, Atom atom1, Atom atom2, int position)
            {
                Type = type;
                Atom1 = atom1;
                Atom2 = atom2;
                Position = position;
            }

            public enum EType
            {
                /// <summary> There are no atoms. </summary>
                None,

                /// <summary> The position lies in the gap after Atom1 and before Atom2. </summary>
                Between,

                /// <summary> The position lies inside the atom Atom1 (= Atom2). </summary>
                Inner,
            }

            public EType Type { get; private set; }

            public Atom Atom1 { get; private set; }

            public Atom Atom2 { get; private set; }

            /// <summary> The position that was tested. </summary>
            public int Position { get; private set; }
        }
    }

    /// <summary>
    /// A node of the parsed template. Its own <see cref="Atoms"/> are the spans it colours itself; its children
    /// colour the rest. Position and Length give the span of template text the element covers.
    /// </summary>
    public abstract class Element
    {
        private List<Atom> allAtoms;

        public Element Parent { get; private set; }

        public List<Atom> Atoms { get; } = new List<Atom>();

        public List<Element> Children { get; } = new List<Element>();

        public int Position { get; internal set; }

        public int Length { get; internal set; }

        /// <summary> The atoms of this element and of all its descendants, in text order (read after parsing). </summary>
        public List<Atom> AllAtoms
        {
            get
            {
                if (allAtoms == null)
                {
                    var atoms = new List<Atom>();
                    CollectAtoms(atoms);
                    allAtoms = atoms.OrderBy(a => a.Position).ToList();
                }
                return allAtoms;
            }
        }

        /// <summary> This element or its nearest ancestor of type T; null when there is none. </summary>
        public T GetElementOfType<T>() where T : Element
        {
            for (Element element = this; element != null; element = element.Parent)
            {
                if (element is T found)
                {
                    return found;
                }
            }
            return null;
        }

        /// <summary> This element and its descendants of type T, in tree order. </summary>
        public List<T> GetElementsOfType<T>() where T : Element
        {
            var found = new List<T>();
            CollectElements(found);
            return found;
        }

        internal int End
        {
            get { return Position + Length; }
        }

        internal Atom AddAtom(int position, int length, ColorFamily colorFamily)
        {
            var atom = new Atom(position, length, colorFamily, this);
            Atoms.Add(atom);
            return atom;
        }

        internal T Add<T>(T child) where T : Element
        {
            child.Parent = this;
            Children.Add(child);
            return child;
        }

        internal void SetSpan(int start, int end)
        {
            Position = start;
            Length = end - start;
        }

        /// <summary> The value of an attribute of a directive element (Children[0] is its Attributes). </summary>
        internal string AttributeValue(string name)
        {
            var attributes = Children.Count > 0 ? Children[0] as Attributes : null;
            return attributes == null ? null : attributes.GetValue(name);
        }

        private void CollectAtoms(List<Atom> atoms)
        {
            atoms.AddRange(Atoms);
            foreach (Element child in Children)
            {
                child.CollectAtoms(atoms);
            }
        }

        private void CollectElements<T>(List<T> found) where T : Element
        {
            if (this is T element)
            {
                found.Add(element);
            }
            foreach (Element child in Children)
            {
                child.CollectElements(found);
            }
        }
    }

    /// <summary> <c>&lt;%@ Template Language="C#|VB" ClassName="X" ... %&gt;</c>: the settings of the renderer class. </summary>
    public sealed class Template : Element
    {
        /// <summary> "C#" or "VB" as written; null when missing. </summary>
        public string Language
        {
            get { return AttributeValue("Language"); }
        }

        public string ClassName
        {
            get { return AttributeValue("ClassName"); }
        }
    }

    /// <summary> <c>&lt;%@ Import Namespace="..." %&gt;</c>: a using (Imports) of the generated class. </summary>
    public sealed class Import : Element
    {
    }

    /// <summary> <c>&lt;%@ Reference Assembly="..." %&gt;</c>: an assembly the project of the template must reference. </summary>
    public sealed class Reference : Element
    {
    }

    /// <summary> <c>&lt;%@ Include Path="..." %&gt;</c>: a template whose imports, text and methods are merged in. </summary>
    public sealed class Include : Element
    {
    }

    /// <summary> A directive that is unknown or not allowed where it stands; Atoms[1] is its name when it has one. </summary>
    public sealed class UnexpectedDirective : Element
    {
    }

    /// <summary> A method of the generated class: the implicit <see cref="RenderMethod"/> or a <see cref="Method"/>. </summary>
    public abstract class MethodBase : Element
    {
    }

    /// <summary> The template text before the methods; it becomes the body of Render(). </summary>
    public sealed class RenderMethod : MethodBase
    {
    }

    /// <summary>
    /// <c>&lt;%@ Method Name="M" ... %&gt;</c> parameters, body, <c>&lt;%/ Method %&gt;</c>. Children[0] is its
    /// Attributes, Children[1] its MethodParameters, then the body.
    /// </summary>
    public sealed class Method : MethodBase
    {
        public string Name
        {
            get { return AttributeValue("Name"); }
        }

        /// <summary> The header's <c>&lt;%@</c>. </summary>
        public Atom BeginHeaderAtom { get; internal set; }

        /// <summary> The header's <c>%&gt;</c>; null while it is missing. </summary>
        public Atom EndHeaderAtom { get; internal set; }

        /// <summary> The footer's <c>&lt;%/</c>; null while there is no footer. </summary>
        public Atom BeginFooterAtom { get; internal set; }

        /// <summary> The footer's <c>%&gt;</c>; null while it is missing. </summary>
        public Atom EndFooterAtom { get; internal set; }

        internal MethodParameters Parameters { get; set; }
    }

    /// <summary> The Parameter directives of a method (and unexpected directives among them). </summary>
    public sealed class MethodParameters : Element
    {
    }

    /// <summary> <c>&lt;%@ Parameter Name="p" Type="T" %&gt;</c>. </summary>
    public sealed class MethodParameter : Element
    {
        /// <summary> The closing <c>%&gt;</c>; null while it is missing. </summary>
        public Atom EndMarkerAtom { get; internal set; }
    }

    /// <summary> Literal text written to the output. </summary>
    public sealed class BodyScript : Element
    {
    }

    /// <summary> <c>&lt;% code %&gt;</c>: statements run while rendering. </summary>
    public sealed class Code : Element
    {
    }

    /// <summary> <c>&lt;%= expression %&gt;</c>: a value written to the output. </summary>
    public sealed class CodeExpression : Element
    {
    }

    /// <summary> The attributes of a directive, by name (names are compared ignoring case). </summary>
    public sealed class Attributes : Element
    {
        private readonly Dictionary<string, Attribute> byName = new Dictionary<string, Attribute>(StringComparer.OrdinalIgnoreCase);

        public bool ContainsKey(string name)
        {
            return byName.ContainsKey(name);
        }

        internal string GetValue(string name)
        {
            Attribute attribute;
            return byName.TryGetValue(name, out attribute) ? attribute.Value : null;
        }

        internal Attribute Get(string name)
        {
            Attribute attribute;
            return byName.TryGetValue(name, out attribute) ? attribute : null;
        }

        /// <summary> Registers the attribute under its name; false when the name is already taken. </summary>
        internal bool Register(Attribute attribute)
        {
            if (byName.ContainsKey(attribute.Name))
            {
                return false;
            }
            byName.Add(attribute.Name, attribute);
            return true;
        }
    }

    /// <summary> <c>Name="value"</c>. Atoms: the name, then '=' and the quoted value when present. </summary>
    public sealed class Attribute : Element
    {
        public string Name { get; internal set; }

        /// <summary> The text between the quotes; null when there is no quoted value. </summary>
        public string Value { get; internal set; }
    }
}
