/*
 * Supplies completion entries for generation-template buffers in the Visual Studio editor. When a
 * session starts, AugmentCompletionSession takes the buffer's editing script and hit-tests the
 * caret against the script's atoms. It then walks the static DeclarationProvider tree from the
 * Script root down the caret element's parent chain to pick the deepest handler. Each DP handler
 * reads the hit test (Atom1, the optional Atom2, and whether the caret sits Between them) and
 * returns the directive snippets and attribute names that fit that spot. The results become one
 * CompletionSet whose span covers the text before the caret that still prefixes some entry's
 * insertion text.
 */
using Jalrovel.Reegenerator.Language;
using Microsoft.VisualStudio.Language.Intellisense;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using Attribute = Jalrovel.Reegenerator.Language.Attribute;

namespace Jalrovel.Reegenerator.VsPackage.LanguageService
{
    /// <summary>
    /// Holds the services it was created with. All completion logic is static apart from the glyph
    /// service, which is handed to every DeclarationCompletion built here.
    /// </summary>
    internal class CompletionSource : ICompletionSource, IDisposable
    {
        #region Members

        private readonly ITextBuffer textBuffer;

        private readonly IGlyphService glyphService;

        private readonly IServiceProvider serviceProvider;

        #endregion Members

        #region Static and Constant Members

        /// <summary>
        /// Each row is an attribute name and its description. Column 0 is offered and checked
        /// against the attributes already written; column 1 becomes the entry's description. Row
        /// order is the order in which entries are added.
        /// </summary>
        private static readonly string[,] TemplateAttributes = new[,] { 
                {"Language", "The template is being transformed into a class in the Designer child project item. This attribute determines its language."},
                {"ClassName", "The name of the class to be created in the Designer child project item."},
                {"ParentClass", "The class created in the Designer child project item will inherit from this parent class."},
                {"DefaultExtension", "The extension that will be assigned by default when project items are associated with this generation template."},
                {"DisplayName", "The name displayed in the dialog where the user asssociates project items with templates."},
                {"Description", "The description displayed in the dialog where the user asssociates project items with templates."},
                {"HideInDialog", "If this is true, this template will not be shown to the user when associated project items with generation templates."},
                {"RequiresGlobalServices", "If this is true, this template will require global services."},
            };

        /// <summary>
        /// Same name/description layout as TemplateAttributes, used for the Import directive.
        /// </summary>
        private static readonly string[,] ImportAttributes = new[,] { 
                {"Namespace", "The namespace of the imported assembly. Simmilar to \"using Namespace;\""},
            };

        /// <summary>
        /// Same layout, used for the Method start directive.
        /// </summary>
        private static readonly string[,] MethodAttributes = new[,] { 
                {"Name", "The method name. Must be unique per template. Translates into a method of the class in the Designer child project item."},
                {"ReturnType", "The method's return type."},
                {"EndsWithNewLine", "Determines whether the execution of the method will render an additional new line."},
                {"DefineOutputParameter", "Determines whether the method defines the output parameter that will be used for renderering instead of the code renderer's."},
            };

        /// <summary>
        /// Same layout, used for the Parameter directive inside a method.
        /// </summary>
        private static readonly string[,] MethodParameterAttributes = new[,] { 
                {"Name", "The method parameter name. Must be unique per method. Translates into a method parameter of the class in the Designer child project item."},
                {"Type", "The parameter's type."},
            };

        /// <summary>
        /// Display name of the single set added per session. It is a mutable static, so changing it
        /// affects every later session.
        /// </summary>
        internal static string CompletionSetName = "Reegenerator Completion";

        /// <summary>
        /// True only when the caret lies inside or at the end of the first atom of the Attribute
        /// found from Atom1's element. With that atom at 10 and length 4, positions 11 to 14 return
        /// true, while 10 (before its first character) and 15 return false.
        /// </summary>
        private static bool ShouldProvideAttributeIntellisense(Atom.HitTest hitTest)
        {
            if (hitTest.Atom1 == null) return false;

            Attribute attribute = hitTest.Atom1.Element.GetElementOfType<Attribute>();
            if (attribute == null) return false;
            Atom firstAtom = attribute.Atoms[0];

            if (hitTest.Position <= firstAtom.Position) return false;
            if (hitTest.Position > firstAtom.Position + firstAtom.Length) return false;
            return true;
        }

        /// <summary>
        /// Runs two independent passes, and both can add entries for the same hit. The first offers
        /// whole name="" snippets after a directive name or value. The second offers bare names
        /// while an attribute's name is being typed.
        /// </summary>
        private static void AddAttributesWithQuotes(List<DeclarationCompletion> declarations, string[,] attributeNames, Attributes attributes, Atom.HitTest hitTest, IGlyphService glyphService)
        {
            if (hitTest.Type == Atom.HitTest.EType.Between && hitTest.Atom1 != null &&
                (
                    hitTest.Atom1.ColorFamily == ColorFamily.DirectiveName ||
                    hitTest.Atom1.ColorFamily == ColorFamily.String
                ))
            {
                // The caret must be past the end of the directive's name or of an attribute value, so the
                // position right after the atom gets nothing. Only attributes not yet written are
                // offered, each as name="" ready to fill.
                if (hitTest.Position > hitTest.Atom1.Position + hitTest.Atom1.Length)
                {
                    for (int i = 0; i < attributeNames.GetLength(0); i++)
                    {
                        if (!attributes.ContainsKey(attributeNames[i, 0]))
                        {
                            declarations.Add(new DeclarationCompletion(glyphService, DeclarationCompletion.EType.Attribute, attributeNames[i, 0], attributeNames[i, 0] + "=\"\"", attributeNames[i, 1]));
                        }
                    }
                }
            }

            // The second pass is for renaming or completing an attribute in place. The cast
            // requires Atom1's element to be the Attribute itself.
            if (ShouldProvideAttributeIntellisense(hitTest))
            {
                Attribute attribute = (Attribute)hitTest.Atom1.Element;
                for (int i = 0; i < attributeNames.GetLength(0); i++)
                {
                    // Keeps the attribute being edited in the list even though it is already
                    // present. Example: with Name and ReturnType written and the caret in
                    // ReturnType, Name is dropped, ReturnType stays, and the two absent attributes
                    // are added.
                    if (attribute.Name == attributeNames[i, 0] || !attributes.ContainsKey(attributeNames[i, 0]))
                    {
                        // A null text leaves the insertion text to DeclarationCompletion's own
                        // handling of the display name.
                        declarations.Add(new DeclarationCompletion(glyphService, DeclarationCompletion.EType.Attribute, attributeNames[i, 0], text: null, description: attributeNames[i, 1]));
                    }
                }
            }
        }

        /// <summary>
        /// Tree mirroring the element nesting: Script at the root, then directives, render-method
        /// parts and method parts. A node with a null delegate only passes matching on to its
        /// children. Body elements appear twice so that render-method and ordinary-method bodies
        /// get different handlers.
        /// </summary>
        private static readonly DeclarationProvider root = new DeclarationProvider(
                typeof(Script), null, new[] {
                new DeclarationProvider(typeof(Template), DPTemplate),
                new DeclarationProvider(typeof(Import), DPImport),
                new DeclarationProvider(typeof(UnexpectedDirective), DPUnexpectedDirectiveInScript),
                new DeclarationProvider(typeof(RenderMethod), null,
                    new DeclarationProvider(typeof(BodyScript), DPRenderMethodBody),
                    new DeclarationProvider(typeof(Code), DPRenderMethodBody),
                    new DeclarationProvider(typeof(CodeExpression), DPRenderMethodBody)
                ),
                new DeclarationProvider(typeof(Method), DPMethod,
                    new DeclarationProvider(typeof(MethodParameters), null,
                        new DeclarationProvider(typeof(UnexpectedDirective), DPUnexpectedDirectiveInMethod),
                        new DeclarationProvider(typeof(MethodParameter), DPMethodParameter)
                    ),
                    new DeclarationProvider(typeof(BodyScript), DPMethodBody),
                    new DeclarationProvider(typeof(Code), DPMethodBody),
                    new DeclarationProvider(typeof(CodeExpression), DPMethodBody)
                ),
            });

        /// <summary>
        /// One tree node, pairing an exact element type with an optional handler and the providers
        /// allowed for that element's children.
        /// </summary>
        private class DeclarationProvider
        {
            internal readonly Type Type;
            internal readonly GetDeclarationsDelegate GetDeclarationsMethod;
            internal readonly DeclarationProvider[] SubProviders;

            public DeclarationProvider(Type type, GetDeclarationsDelegate getDeclarationsMethod, params DeclarationProvider[] subProviders)
            {
                Type = type;
                GetDeclarationsMethod = getDeclarationsMethod;
                SubProviders = subProviders;
            }

            /// <summary>
            /// Matches the element's ancestor chain top-down against the tree and returns the
            /// deepest matched node that has a handler. Example: an Attributes element inside a
            /// Method. Script matches the root (no handler), and Method matches with DPMethod.
            /// Attributes has no node under Method, so DPMethod's node is returned. If the
            /// outermost ancestor is not a Script, null is returned. A null element throws.
            /// </summary>
            internal static DeclarationProvider GetElementDeclarationProvider(Element element)
            {
                if (element == null) throw new ArgumentNullException("element");

                // Pushing from the element up to the root makes the root come off the stack first,
                // so matching starts at root.
                Stack<Element> stack = new Stack<Element>();

                for (; element != null; element = element.Parent)
                {
                    stack.Push(element);
                }

                DeclarationProvider[] declarationProviders = new[] { root };
                DeclarationProvider result = null;
                while (stack.Count > 0)
                {
                    element = stack.Pop();

                    DeclarationProvider declarationProvider = null;
                    for (int i = 0; i < declarationProviders.Length; i++)
                    {
                        // Compares exact runtime types, so a subclass of a listed type does not
                        // match its node.
                        if (declarationProviders[i].Type == element.GetType())
                        {
                            declarationProvider = declarationProviders[i];
                            break;
                        }
                    }
                    if (declarationProvider == null)
                    {
                        // Stops at the first unmatched level; any deeper elements are ignored in
                        // favour of the last handler found.
                        return result;
                    }

                    // Nodes without a handler are walked through but never become the result, so
                    // an ancestor's handler stays in force.
                    if (declarationProvider.GetDeclarationsMethod != null)
                    {
                        result = declarationProvider;
                    }

                    declarationProviders = declarationProvider.SubProviders;
                }

                return result;
            }

            /// <summary>
            /// Handler contract: it gets the whole script and the caret hit test, and may return
            /// null, which callers treat as no entries.
            /// </summary>
            internal delegate IList<DeclarationCompletion> GetDeclarationsDelegate(Script script, Atom.HitTest hitTest, IGlyphService glyphService);
        }

        #endregion

        #region Constructor

        internal CompletionSource(ITextBuffer textBuffer, IGlyphService glyphService, IServiceProvider serviceProvider)
        {
            this.textBuffer = textBuffer;
            this.glyphService = glyphService;
            this.serviceProvider = serviceProvider;
        }

        #endregion

        #region ICompletionSource Members

        /// <summary>
        /// Never returns null. A null script or an unmatched position yields an empty list, or only
        /// the Template snippet.
        /// </summary>
        private IList<DeclarationCompletion> GetDeclarationsFromPosition(Script script, int position, IGlyphService glyphService)
        {
            List<DeclarationCompletion> result = new List<DeclarationCompletion>();

            if (script == null)
            {
                return result;
            }

            Atom.HitTest hitTest = Atom.GetHitTest(script.AllAtoms, position);

            // With no atom at the caret, only a missing Template directive is worth offering;
            // anything else needs an element for context.
            if (hitTest.Type == Atom.HitTest.EType.None || hitTest.Atom1 == null)
            {
                if (script.TemplateDirective == null)
                {
                    result.Add(new DeclarationCompletion(glyphService, DeclarationCompletion.EType.Directive, "<%@ Template", "<%@ Template Language=\"\" ClassName=\"\" %>", "Template"));
                }
                return result;
            }

            // Throws if Atom1 has no element, because GetElementDeclarationProvider rejects null.
            DeclarationProvider declarationProvider = CompletionSource.DeclarationProvider.GetElementDeclarationProvider(hitTest.Atom1.Element);
            if (declarationProvider != null && declarationProvider.GetDeclarationsMethod != null)
            {
                IList<DeclarationCompletion> declarations = declarationProvider.GetDeclarationsMethod(script, hitTest, glyphService);
                if (declarations != null)
                {
                    result.AddRange(declarations);
                }
            }

            return result;
        }

        /// <summary>
        /// Builds entries for the trigger point, then sizes the replaced span by how much of the
        /// text before the caret still matches an entry. Returns without adding a set if the
        /// snapshot or trigger point is missing.
        /// </summary>
        void ICompletionSource.AugmentCompletionSession(ICompletionSession session, IList<CompletionSet> completionSets)
        {
            ITextBuffer textBuffer = session.TextView.TextBuffer;
            ITextSnapshot snapshot = textBuffer.CurrentSnapshot;
            if (snapshot == null)
            {
                return;
            }

            SnapshotPoint? point = session.GetTriggerPoint(snapshot);
            if (!point.HasValue)
            {
                return;
            }

            SnapshotPoint currentPoint = point.Value;
            ITextSnapshotLine line = currentPoint.GetContainingLine();
            TextBufferScript bufferScript = textBuffer.GetScript();
            // The editing script is read once and then cleared. A null script here just produces
            // an empty list.
            IList<DeclarationCompletion> declarations = GetDeclarationsFromPosition(bufferScript.EditingScript, currentPoint.Position, glyphService);
            bufferScript.EditingScript = null;

            SnapshotPoint start = currentPoint;

            // Grows a suffix of the current line one character at a time, moving start left while
            // some insertion text begins with that suffix. It stops at the first length that
            // fails. Example: if the character before the caret is "T" and an entry's insertion
            // text starts with "T", start moves back one. If the next character makes " T",
            // nothing matches and the span stays at one character.
            string wordStart = string.Empty;
            while (start > line.Start)
            {
                char c = (start - 1).GetChar();
                wordStart = c + wordStart;
                if (!declarations.Any(a => a.InsertionText.StartsWith(wordStart)))
                {
                    break;
                }
                start -= 1;
            }

            // EdgeInclusive lets the span grow as the user keeps typing at its ends during the
            // session.
            ITrackingSpan applicableTo = snapshot.CreateTrackingSpan(new SnapshotSpan(start, currentPoint), SpanTrackingMode.EdgeInclusive);

            // The builder list is passed straight in, so set order is the order in which the
            // handlers added entries.
            CompletionSet completionSet = new CompletionSet("IRgenCompletion", CompletionSetName, applicableTo, declarations, null);

            completionSets.Add(completionSet);
        }

        #endregion

        #region IDisposable Members

        public void Dispose()
        {

        }

        #endregion

        #region DP

        /// <summary>
        /// Handles the Method directive and its body. It first adds attribute entries, then either
        /// the closing "%&gt;" of an unfinished header, or parameter, body, method and footer
        /// snippets according to where the caret sits relative to the header and footer atoms.
        /// </summary>
        private static IList<DeclarationCompletion> DPMethod(Script script, Atom.HitTest hitTest, IGlyphService glyphService)
        {
            Method method = hitTest.Atom1.Element.GetElementOfType<Method>();
            if (method == null) return null;

            List<DeclarationCompletion> declarations = new List<DeclarationCompletion>();

            AddAttributesWithQuotes(declarations, MethodAttributes, (Attributes)method.Children[0], hitTest, glyphService); // Children[0] is the method start directive attributes

            // While the header has no end atom, only "%>" is offered, and only once the caret is
            // past the end of the current atom.
            if (method.EndHeaderAtom == null)
            {
                if (hitTest.Position > hitTest.Atom1.Position + hitTest.Atom1.Length)
                {
                    declarations.Add(new DeclarationCompletion(glyphService, DeclarationCompletion.EType.Directive, "%>", null, null));
                }
                return declarations;
            }
            else if (method.EndHeaderAtom != null && hitTest.Position > method.EndHeaderAtom.Position &&
                hitTest.Atom2 == null && method.EndHeaderAtom == method.AllAtoms[method.AllAtoms.Count - 1]
                ||
                hitTest.Atom2 != null && (hitTest.Atom2.Element is MethodParameter || hitTest.Atom2.Element is Code || hitTest.Atom2.Element is CodeExpression || hitTest.Atom2.Element is BodyScript)
                ||
                hitTest.Atom2 != null && hitTest.Atom2.Element is Method && method.EndHeaderAtom != null && hitTest.Position > method.EndHeaderAtom.Position && method.BeginFooterAtom != null && hitTest.Position < method.BeginFooterAtom.Position
            )
            {
                // Reached in three cases, since && binds tighter than ||. First, the caret is
                // after a closed header that is the method's last atom, with no Atom2. Second,
                // Atom2 belongs to a parameter, code, expression or body script. Third, Atom2
                // belongs to the Method itself and the caret lies between header end and footer
                // start.
                AddMethodParameterSnippet(script, declarations, hitTest, glyphService);
                // Body snippets are withheld when Atom2 belongs to a parameter.
                if (hitTest.Atom2 == null || !(hitTest.Atom2.Element is MethodParameter)) AddMethodBodyScriptSnippets(declarations, glyphService);
            }

            // A new method is offered when Atom2 lies outside this method, including when it is in
            // no method at all, since null differs from method.
            if (hitTest.Atom2 != null)
            {
                Method afterMethod = hitTest.Atom2.Element.GetElementOfType<Method>();
                if (method != afterMethod) AddMethodSnippet(declarations, glyphService);
            }
            else if (method.EndFooterAtom != null)
            {
                // With nothing after the caret, a new method is offered only once this method's
                // footer is complete.
                AddMethodSnippet(declarations, glyphService);
            }

            // A closed header with no footer yet and nothing after the caret means the method
            // still needs its closing directive.
            if (method.EndHeaderAtom != null && method.BeginFooterAtom == null && hitTest.Atom2 == null)
            {
                declarations.Add(new DeclarationCompletion(glyphService, DeclarationCompletion.EType.Directive, "<%/ Method %>", null, null));
            }
            return declarations;
        }

        /// <summary>
        /// Always adds the same Parameter snippet with empty Name and Type. The script and hit test
        /// are not read.
        /// </summary>
        private static void AddMethodParameterSnippet(Script script, IList<DeclarationCompletion> declarations, Atom.HitTest hitTest, IGlyphService glyphService)
        {
            declarations.Add(new DeclarationCompletion(glyphService, DeclarationCompletion.EType.Directive, string.Format("<%@ {0}", "Parameter"), string.Format("<%@ {0} Name=\"\" Type=\"\" %>", "Parameter"), "Defines a parameter for a method."));
        }

        /// <summary>
        /// An unexpected directive inside a method's parameter area can only be a Parameter, so
        /// that is the sole name offered.
        /// </summary>
        private static IList<DeclarationCompletion> DPUnexpectedDirectiveInMethod(Script script, Atom.HitTest hitTest, IGlyphService glyphService)
        {
            return new List<DeclarationCompletion>()
            {
                new DeclarationCompletion(glyphService, DeclarationCompletion.EType.Directive, "Parameter"),
            };
        }

        /// <summary>
        /// Mirrors DPMethod for a Parameter directive: attributes, then "%&gt;" while the parameter
        /// is unclosed, then parameter and body snippets once the caret is past its end.
        /// </summary>
        private static IList<DeclarationCompletion> DPMethodParameter(Script script, Atom.HitTest hitTest, IGlyphService glyphService)
        {
            MethodParameter methodParameter = hitTest.Atom1.Element.GetElementOfType<MethodParameter>();
            if (methodParameter == null) return null;

            List<DeclarationCompletion> declarations = new List<DeclarationCompletion>();

            AddAttributesWithQuotes(declarations, MethodParameterAttributes, (Attributes)methodParameter.Children[0], hitTest, glyphService); // Children[0] is the method parameter start directive attributes

            // EndMarkerAtom null means the parameter's closing marker has not been written yet.
            if (methodParameter.EndMarkerAtom == null)
            {
                if (hitTest.Position > hitTest.Atom1.Position + hitTest.Atom1.Length)
                {
                    declarations.Add(new DeclarationCompletion(glyphService, DeclarationCompletion.EType.Directive, "%>", null, null));
                }
                return declarations;
            }

            // The owning method is needed to check whether this parameter ends the method's atoms
            // and where its header and footer lie.
            Method method = methodParameter.GetElementOfType<Method>();
            // Same three cases as in DPMethod, except that a following parameter does not count in
            // the second case.
            if (hitTest.Position > methodParameter.EndMarkerAtom.Position &&
                hitTest.Atom2 == null && methodParameter.EndMarkerAtom == method.AllAtoms[method.AllAtoms.Count - 1]
                ||
                hitTest.Atom2 != null && (hitTest.Atom2.Element is Code || hitTest.Atom2.Element is CodeExpression || hitTest.Atom2.Element is BodyScript)
                ||
                hitTest.Atom2 != null && hitTest.Atom2.Element is Method && method.EndHeaderAtom != null && hitTest.Position > method.EndHeaderAtom.Position && method.BeginFooterAtom != null && hitTest.Position < method.BeginFooterAtom.Position
            )
            {
                AddMethodParameterSnippet(script, declarations, hitTest, glyphService);
                if (hitTest.Atom2 == null || !(hitTest.Atom2.Element is MethodParameter)) AddMethodBodyScriptSnippets(declarations, glyphService);
            }

            // As in DPMethod, offers the closing method directive while the footer is missing and
            // nothing follows the caret.
            if (method.EndHeaderAtom != null && method.BeginFooterAtom == null && hitTest.Atom2 == null)
            {
                declarations.Add(new DeclarationCompletion(glyphService, DeclarationCompletion.EType.Directive, "<%/ Method %>", null, null));
            }
            return declarations;
        }

        /// <summary>
        /// The snippet inserts both the start directive and the closing "&lt;%/ Method %&gt;" on
        /// the next line, separated by CRLF.
        /// </summary>
        private static void AddMethodSnippet(IList<DeclarationCompletion> declarations, IGlyphService glyphService)
        {
            declarations.Add(new DeclarationCompletion(glyphService, DeclarationCompletion.EType.Directive, "<%@ Method", "<%@ Method Name=\"\" %>\r\n<%/ Method %>", "Defines a method which helps you break down the generation template into manageable sections."));
        }

        /// <summary>
        /// Adds the code-block and expression snippets, in that order.
        /// </summary>
        private static void AddMethodBodyScriptSnippets(IList<DeclarationCompletion> declarations, IGlyphService glyphService)
        {
            declarations.Add(new DeclarationCompletion(glyphService, DeclarationCompletion.EType.Directive, "<% %>", null, "Defines a code block that contains VB or C# that will be executed at generation time."));
            declarations.Add(new DeclarationCompletion(glyphService, DeclarationCompletion.EType.Directive, "<%= %>", null, "Defines a C# or VB expression which will be evaluated at generation time and its results be a part of the generated file."));
        }

        /// <summary>
        /// Handler for the render method's body parts. Unlike DPMethodBody, it never offers a
        /// closing method directive, and it offers a new method when nothing or a Method follows.
        /// </summary>
        private static IList<DeclarationCompletion> DPRenderMethodBody(Script script, Atom.HitTest hitTest, IGlyphService glyphService)
        {
            List<DeclarationCompletion> declarations = new List<DeclarationCompletion>();

            // Provide appropriate completion for this method's elements
            if (hitTest.Atom1.Element is BodyScript || hitTest.Type == Atom.HitTest.EType.Between)
            {
                AddMethodBodyScriptSnippets(declarations, glyphService);
            }

            // Provide appropriate completion for out-of-this-method elements.
            if (hitTest.Atom2 == null || hitTest.Atom2.Element is Method)
            {
                AddMethodSnippet(declarations, glyphService);
            }

            return declarations;
        }

        /// <summary>
        /// Handler for body parts inside a Method. Block and expression snippets depend on the
        /// caret position; the closing directive is offered only when nothing follows the caret.
        /// </summary>
        private static IList<DeclarationCompletion> DPMethodBody(Script script, Atom.HitTest hitTest, IGlyphService glyphService)
        {
            List<DeclarationCompletion> declarations = new List<DeclarationCompletion>();

            // Provide appropriate completion for this method's elements
            if (hitTest.Atom1.Element is BodyScript || hitTest.Type == Atom.HitTest.EType.Between)
            {
                AddMethodBodyScriptSnippets(declarations, glyphService);
            }

            if (hitTest.Atom2 == null)
            {
                declarations.Add(new DeclarationCompletion(glyphService, DeclarationCompletion.EType.Directive, "<%/ Method %>", null, null));
            }

            return declarations;
        }

        /// <summary>
        /// Handles the Template directive. Entries for ending or following the directive come
        /// first, then attribute entries.
        /// </summary>
        private static IList<DeclarationCompletion> DPTemplate(Script script, Atom.HitTest hitTest, IGlyphService glyphService)
        {
            Template template = hitTest.Atom1.Element.GetElementOfType<Template>();
            if (template == null) return null;

            List<DeclarationCompletion> declarations = new List<DeclarationCompletion>();

            // A last atom that is not the closing "%>" marker gets "%>" after the current atom.
            // Otherwise the caret is past the directive and the following directives are offered.
            if (template.Atoms[template.Atoms.Count - 1].ColorFamily != ColorFamily.DirectiveMarker)
            {
                if (hitTest.Position > hitTest.Atom1.Position + hitTest.Atom1.Length)
                {
                    declarations.Add(new DeclarationCompletion(glyphService, DeclarationCompletion.EType.Directive, "%>", null, "End directive block."));
                }
            }
            else
            {
                AddDirectives<Template>(declarations, hitTest, glyphService);
            }

            // Added after the directive entries, so those entries lead the list.
            AddAttributesWithQuotes(declarations, TemplateAttributes, (Attributes)template.Children[0], hitTest, glyphService); // Element.Children[0] is the template start directive attributes

            return declarations;
        }

        /// <summary>
        /// Offers the directives that may follow a closed T directive: Import always, a method only
        /// when nothing or a Method comes next, and body snippets when the next element sits
        /// directly in the render method.
        /// </summary>
        private static void AddDirectives<T>(List<DeclarationCompletion> declarations, Atom.HitTest hitTest, IGlyphService glyphService) where T : Element
        {
            if (hitTest.Type == Atom.HitTest.EType.Between)
            {
                // Offers the following directives only when the caret is between atoms and the
                // next atom does not belong to the same T element. This stops them appearing in
                // the middle of a directive.
                if (hitTest.Atom2 == null || hitTest.Atom2.Element.GetElementOfType<T>() == null || hitTest.Atom1.Element.GetElementOfType<T>() != hitTest.Atom2.Element.GetElementOfType<T>())
                {
                    declarations.Add(new DeclarationCompletion(glyphService, DeclarationCompletion.EType.Directive, string.Format("<%@ {0}", "Import"), string.Format("<%@ {0} Namespace=\"\" %>", "Import"), "The equivalent of a C# using directive."));
                    if (hitTest.Atom2 == null || hitTest.Atom2.Element is Method)
                    {
                        AddMethodSnippet(declarations, glyphService);
                    }
                    if (hitTest.Atom2 != null && hitTest.Atom2.Element.Parent is RenderMethod)
                    {
                        AddMethodBodyScriptSnippets(declarations, glyphService);
                    }
                }
            }
        }

        /// <summary>
        /// Handles the Import directive like DPTemplate, but attribute entries are added before the
        /// end-marker or following-directive entries.
        /// </summary>
        private static IList<DeclarationCompletion> DPImport(Script script, Atom.HitTest hitTest, IGlyphService glyphService)
        {
            Import import = hitTest.Atom1.Element.GetElementOfType<Import>();
            if (import == null) return null;

            List<DeclarationCompletion> declarations = new List<DeclarationCompletion>();

            AddAttributesWithQuotes(declarations, ImportAttributes, (Attributes)import.Children[0], hitTest, glyphService); // Element.Children[0] is the import start directive attributes

            // An Import whose last atom is not the DirectiveMarker is still open, so "%>" is
            // offered past the current atom. Otherwise the following directives are offered.
            if (import.Atoms[import.Atoms.Count - 1].ColorFamily != ColorFamily.DirectiveMarker)
            {
                if (hitTest.Position > hitTest.Atom1.Position + hitTest.Atom1.Length)
                {
                    declarations.Add(new DeclarationCompletion(glyphService, DeclarationCompletion.EType.Directive, "%>", null, "End directive block."));
                }
            }
            else
            {
                AddDirectives<Import>(declarations, hitTest, glyphService);
            }

            return declarations;
        }

        /// <summary>
        /// Suggests a directive name while the caret is inside the second atom of an unrecognised
        /// directive in the script. The choice depends on the order Template, then Imports, then
        /// render method, then Methods.
        /// </summary>
        private static IList<DeclarationCompletion> DPUnexpectedDirectiveInScript(Script script, Atom.HitTest hitTest, IGlyphService glyphService)
        {
            if (hitTest.Atom1 == null) return null;
            UnexpectedDirective unexpectedDirective = hitTest.Atom1.Element.GetElementOfType<UnexpectedDirective>();
            if (unexpectedDirective == null) return null;
            // With one atom there is no name atom to complete, so nothing is offered.
            if (unexpectedDirective.Atoms.Count <= 1) return null;

            Atom directiveNameAtom = unexpectedDirective.Atoms[1];
            // Same inclusive-end rule as ShouldProvideAttributeIntellisense: the caret must be
            // after the name's first character and no further than its end.
            if (hitTest.Position <= directiveNameAtom.Position || hitTest.Position > directiveNameAtom.Position + directiveNameAtom.Length) return null;

            List<DeclarationCompletion> declarations = new List<DeclarationCompletion>();

            // Until a Template directive exists, Template is the only directive offered.
            if (script.TemplateDirective == null)
            {
                declarations.Add(new DeclarationCompletion(glyphService, DeclarationCompletion.EType.Directive, "Template", null, "Defines the general settings for the template."));
                return declarations;
            }
            // Imports are offered anywhere before the render method, or anywhere if the script has
            // none.
            if (script.RenderMethod == null || hitTest.Position < script.RenderMethod.Position)
            {
                declarations.Add(new DeclarationCompletion(glyphService, DeclarationCompletion.EType.Directive, "Import", null, "The equivalent of a C# using directive."));

                // Method is offered here only if this directive is the script's last child and
                // there is no render method. Example: a script of a Template and this directive
                // gets both Import and Method.
                if (script.Children.IndexOf(unexpectedDirective) == script.Children.Count - 1 && script.RenderMethod == null)
                {
                    // We're dealing with the last UnexpectedDirective of the script.
                    declarations.Add(new DeclarationCompletion(glyphService, DeclarationCompletion.EType.Directive, "Method", null, "Defines a method which helps you break down the generation template into manageable sections."));
                }
            }
            // Once the caret is past the render method's end, only methods may follow.
            if (script.RenderMethod != null && hitTest.Position > script.RenderMethod.Position + script.RenderMethod.Length)
            {
                declarations.Add(new DeclarationCompletion(glyphService, DeclarationCompletion.EType.Directive, "Method", null, "Defines a method which helps you break down the generation template into manageable sections."));
            }

            return declarations;
        }

        #endregion
    }
}
