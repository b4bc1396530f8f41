/*
 * Turns a template's text into elements of the script in two passes. Lex cuts the text into
 * literal text and '<%' blocks, then trims layout off each text chunk's output span. Parse walks
 * the chunks in text order and builds text bodies, code blocks and directives. Where each element
 * goes depends on shared state: the phase, the method still open, and whether Parameter directives
 * may still follow that method's header. Every fault becomes a SyntaxError in script.AllErrors
 * instead of stopping the parse.
 */
namespace Jalrovel.Reegenerator.Language
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Builds the element tree of a template and its syntax errors. It never gives up: whatever the text, every
    /// part of it ends in some element (or in layout, see below) and every fault in an error.
    ///
    /// Layout. Some whitespace only lays the template out and is not written to the output:
    /// - a line that holds only a directive (<c>&lt;%@ ... %&gt;</c>, <c>&lt;%/ Method %&gt;</c>) or only a code
    ///   block (<c>&lt;% ... %&gt;</c>): its indentation and its line break;
    /// - whitespace-only text between directives at template level, between the render text and a method,
    ///   between methods, after the last one, and between a method's header and its parameters;
    /// - blank lines between the header directives and the first render text.
    /// Everything else, blank lines inside the render text or a method body included, is output as written.
    /// Layout belongs to no atom.
    /// </summary>
    internal sealed class Parser
    {
        /// <summary>
        /// The attributes of each directive: '*' marks a required one, '?' one that takes true or false.
        /// </summary>
        private static readonly Dictionary<string, string[]> Directives = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase)
        {
            { "Template", new[] { "*Language", "*ClassName", "ParentClass", "DefaultExtension", "DisplayName", "Description", "?HideInDialog", "?RequiresGlobalServices" } },
            { "Import", new[] { "*Namespace" } },
            { "Reference", new[] { "*Assembly" } },
            { "Include", new[] { "*Path" } },
            { "Method", new[] { "*Name", "ReturnType", "?EndsWithNewLine", "?DefineOutputParameter" } },
            { "Parameter", new[] { "*Name", "*Type" } },
        };

        /// <summary>
        /// The whole template; every chunk, atom and error position is an index into it.
        /// </summary>
        private readonly string text;
        /// <summary>
        /// Receives the tree: elements go under it or its render method, and every error goes to
        /// its AllErrors.
        /// </summary>
        private readonly Script script;
        /// <summary>
        /// Filled by Lex in text order, covering every character exactly once; Parse reads it front
        /// to back.
        /// </summary>
        private readonly List<Chunk> chunks = new List<Chunk>();
        /// <summary>
        /// Header until the first render text or code block (RenderMethod() sets Body), Methods
        /// from the first Method directive on; it never goes back from Methods, since
        /// RenderMethod() is only called outside that phase.
        /// </summary>
        private Phase phase = Phase.Header;
        /// <summary>
        /// The method whose '&lt;%/ Method %&gt;' has not been seen yet; while it is set, text,
        /// code and directives go into it.
        /// </summary>
        private Method method;

        /// <summary> True after a method header until its body begins: where Parameter directives go. </summary>
        private bool inParameters;

        internal Parser(Script script, string text)
        {
            this.script = script;
            this.text = text;
        }

        /// <summary>
        /// Chosen by the character after '&lt;%': '@' Directive, '/' Close, '=' Expression,
        /// anything else Code; Text is what lies between blocks.
        /// </summary>
        private enum Kind
        {
            Text,
            Directive,
            Close,
            Code,
            Expression,
        }

        private enum Phase
        {
            Header,
            Body,
            Methods,
        }

        /// <summary>
        /// Lexes, then builds each chunk in order; a text chunk is told whether a directive, a
        /// close or the end follows, because whitespace there may be layout. Afterwards it closes a
        /// method left open, spans the render method and reports a missing Template directive as a
        /// zero-length error at the start.
        /// </summary>
        internal void Parse()
        {
            Lex();
            for (int i = 0; i < chunks.Count; i++)
            {
                Chunk chunk = chunks[i];
                Chunk next = i + 1 < chunks.Count ? chunks[i + 1] : null;
                if (chunk.Kind == Kind.Text)
                {
                    BuildText(chunk, next == null || next.Kind == Kind.Directive || next.Kind == Kind.Close);
                }
                else if (chunk.Kind == Kind.Code || chunk.Kind == Kind.Expression)
                {
                    BuildCode(chunk);
                }
                else
                {
                    BuildDirective(chunk);
                }
            }
            if (method != null)
            {
                // Length 3 marks the method's '<%@' opener; EndMethod still runs so the method
                // gets its spans, up to the end of the text.
                Error(string.Format("The method '{0}' is not closed with '<%/ Method %>'.", method.Name), method.Position, 3);
                EndMethod(text.Length);
            }
            if (script.RenderMethod != null)
            {
                var body = script.RenderMethod.Children;
                // The render method spans from its first to its last child, so layout before its
                // first text falls outside it.
                script.RenderMethod.SetSpan(body[0].Position, body[body.Count - 1].End);
            }
            if (script.TemplateDirective == null)
            {
                Error("The template has no Template directive.", 0, 0);
            }
        }

        /// <summary>
        /// Splits the text into literal text and blocks opened by "&lt;%". A block ends after the first "%&gt;";
        /// without one before the next "&lt;%", it stops there (or at the end) and is unclosed. Then sets the
        /// output span of each text chunk, leaving out the layout around directive and code lines.
        /// </summary>
        private void Lex()
        {
            int length = text.Length;
            for (int position = 0; position < length;)
            {
                int open = text.IndexOf("<%", position, StringComparison.Ordinal);
                AddText(position, open < 0 ? length : open);
                if (open < 0)
                {
                    break;
                }
                // A '<%' at the very end has no sign character; '\0' makes it a Code block.
                char sign = open + 2 < length ? text[open + 2] : '\0';
                Kind kind = sign == '@' ? Kind.Directive : sign == '/' ? Kind.Close : sign == '=' ? Kind.Expression : Kind.Code;
                // Code blocks have a two-character opener; the others include their sign. Example:
                // '<%= x %>' at 10 gives InnerStart 13, '%>' at 16 and End 18.
                int inner = open + (kind == Kind.Code ? 2 : 3);
                int close = text.IndexOf("%>", inner, StringComparison.Ordinal);
                int next = text.IndexOf("<%", inner, StringComparison.Ordinal);
                // A '%>' counts only if no new '<%' starts first, so an unclosed block ends where
                // the next begins and that next block is still read; '<% a <%= b %>' gives an
                // unclosed Code block up to the second '<%'.
                bool closed = close >= 0 && (next < 0 || close < next);
                int innerEnd = closed ? close : next < 0 ? length : next;
                chunks.Add(new Chunk { Kind = kind, Start = open, InnerStart = inner, InnerEnd = innerEnd, End = closed ? close + 2 : innerEnd, Closed = closed });
                // Resumes after the block, so no character is read twice.
                position = chunks[chunks.Count - 1].End;
            }

            // Second pass: now that each text chunk's neighbours are known, trims the layout off
            // its output span.
            for (int i = 0; i < chunks.Count; i++)
            {
                Chunk chunk = chunks[i];
                if (chunk.Kind != Kind.Text)
                {
                    continue;
                }
                if (i > 0 && OwnsLineEnd(chunks[i - 1]))
                {
                    // Drops the rest of a directive's or lone code block's line: its trailing
                    // spaces and its line break.
                    chunk.InnerStart = SkipLineEnd(chunk.InnerStart, chunk.End);
                }
                if (i + 1 < chunks.Count && OwnsIndent(chunks[i + 1]))
                {
                    // Drops the indentation before the next directive or lone code block; Math.Max
                    // keeps the span from turning negative when the text has no line break of its
                    // own. Example: after '%>' the text '\r\n  ' before an indented directive ends
                    // with InnerStart equal to InnerEnd, so nothing is output.
                    chunk.InnerEnd = Math.Max(chunk.InnerStart, LineStart(chunk.End));
                }
            }
        }

        /// <summary>
        /// Empty text between adjacent blocks makes no chunk.
        /// </summary>
        private void AddText(int start, int end)
        {
            if (end > start)
            {
                chunks.Add(new Chunk { Kind = Kind.Text, Start = start, End = end, InnerStart = start, InnerEnd = end });
            }
        }

        /// <summary>
        /// Routes a text chunk's output span by where the parse stands; whitespace-only text counts
        /// as layout only where beforeDirective is true.
        /// </summary>
        private void BuildText(Chunk chunk, bool beforeDirective)
        {
            int start = chunk.InnerStart, end = chunk.InnerEnd;
            bool blank = IsBlank(start, end);
            if (method != null)
            {
                // Inside a method only blank text between the header, its parameters and the next
                // directive is layout; anything else, even blank text before a code block, goes to
                // the body and ends the parameter list.
                if (!(blank && inParameters && beforeDirective))
                {
                    AddBody(method, start, end);
                }
                return;
            }
            switch (phase)
            {
                case Phase.Header:
                    // Blank text between header directives is skipped without leaving the Header
                    // phase.
                    if (blank && beforeDirective)
                    {
                        return;
                    }
                    // The render text starts at the line of its first character (or of its first code block).
                    int first = start;
                    while (first < end && char.IsWhiteSpace(text[first]))
                    {
                        first++;
                    }
                    // Example: '\n\n  Hello' keeps '  Hello', since first stops at 'H' and
                    // LineStart goes back only to the start of its line. RenderMethod() also
                    // switches the phase to Body.
                    AddBody(RenderMethod(), Math.Max(start, LineStart(first)), end);
                    break;
                case Phase.Body:
                    // In the render body, blank text before a directive (such as the space before
                    // the first Method) is dropped; all other text is kept, blank lines included.
                    if (!(blank && beforeDirective))
                    {
                        AddBody(RenderMethod(), start, end);
                    }
                    break;
                default:
                    // After the methods, blank text is layout; other text is still placed under
                    // the script, so it has an element, and is reported.
                    if (!blank)
                    {
                        AddBody(script, start, end);
                        Error("Text after the methods is not allowed; move it before the first Method directive.", start, end - start);
                    }
                    break;
            }
        }

        /// <summary>
        /// Wraps a non-empty span in a BodyScript with a single Text atom. Any body content of the
        /// open method, even an empty span, ends its parameter list, so later Parameter directives
        /// are reported.
        /// </summary>
        private void AddBody(Element parent, int start, int end)
        {
            if (parent == method)
            {
                inParameters = false;
            }
            if (end > start)
            {
                var body = parent.Add(new BodyScript());
                body.AddAtom(start, end - start, ColorFamily.Text);
                body.SetSpan(start, end);
            }
        }

        /// <summary>
        /// Builds a Code or CodeExpression element with atoms for its opener, its script (when
        /// non-empty) and its '%&gt;' (when closed), then places it: in the open method, else in
        /// the render method, else under the script with an error.
        /// </summary>
        private void BuildCode(Chunk chunk)
        {
            Element element = chunk.Kind == Kind.Code ? (Element)new Code() : new CodeExpression();
            // The opener is '<%' or '<%=', 2 or 3 characters, taken from the chunk's own offsets.
            element.AddAtom(chunk.Start, chunk.InnerStart - chunk.Start, ColorFamily.DirectiveMarker);
            if (chunk.InnerEnd > chunk.InnerStart)
            {
                element.AddAtom(chunk.InnerStart, chunk.InnerEnd - chunk.InnerStart, ColorFamily.Script);
            }
            if (chunk.Closed)
            {
                element.AddAtom(chunk.InnerEnd, 2, ColorFamily.DirectiveMarker);
            }
            else
            {
                Error("The code block is not closed with '%>'.", chunk.Start, chunk.InnerStart - chunk.Start);
            }
            // Whitespace-only content counts as empty for an expression; an empty Code block is
            // allowed.
            if (chunk.Kind == Kind.Expression && IsBlank(chunk.InnerStart, chunk.InnerEnd))
            {
                Error("The expression is empty.", chunk.Start, chunk.End - chunk.Start);
            }
            element.SetSpan(chunk.Start, chunk.End);

            if (method != null)
            {
                method.Add(element);
                // A code block ends the method's parameter list.
                inParameters = false;
            }
            else if (phase != Phase.Methods)
            {
                RenderMethod().Add(element);
            }
            else
            {
                script.Add(element);
                Error("Code after the methods is not allowed; move it before the first Method directive.", chunk.Start, chunk.End - chunk.Start);
            }
        }

        /// <summary>
        /// Returns the render method, creating it and listing it in script.Methods on first use;
        /// every call also sets the Body phase, so the caller's text or code ends the header.
        /// </summary>
        private RenderMethod RenderMethod()
        {
            phase = Phase.Body;
            if (script.RenderMethod == null)
            {
                script.RenderMethod = script.Add(new RenderMethod());
                script.Methods.Add(script.RenderMethod);
            }
            return script.RenderMethod;
        }

        /// <summary>
        /// Reads the directive name (letters, digits and '_' after leading whitespace), then
        /// handles a '&lt;%/' close or the named directive; unknown or misplaced ones still get an
        /// UnexpectedDirective element, so their text is covered.
        /// </summary>
        private void BuildDirective(Chunk chunk)
        {
            int nameStart = SkipWhite(chunk.InnerStart, chunk.InnerEnd), nameEnd = nameStart;
            while (nameEnd < chunk.InnerEnd && IsNameChar(text[nameEnd]))
            {
                nameEnd++;
            }
            string name = text.Substring(nameStart, nameEnd - nameStart);
            if (chunk.Kind == Kind.Close)
            {
                // A close with no open method becomes an UnexpectedDirective under the script.
                if (method == null)
                {
                    Unexpected(chunk, nameStart, nameEnd, script, "'<%/ Method %>' has no matching Method directive.");
                    return;
                }
                if (!name.Equals("Method", StringComparison.OrdinalIgnoreCase))
                {
                    // A wrong name is reported but still closes the method, so the parse stays in
                    // step.
                    Error("The closing directive must be '<%/ Method %>'.", chunk.Start, chunk.End - chunk.Start);
                }
                // The footer's atoms go onto the method itself, after its header and body atoms;
                // footer is the index of its '<%/' opener. The new Attributes is not added to the
                // tree, and the empty spec makes any attribute here an error.
                int footer = method.Atoms.Count;
                Fill(method, chunk, nameStart, nameEnd, new Attributes(), new string[0]);
                method.BeginFooterAtom = method.Atoms[footer];
                // Without '%>' the last atom would be the name, so no end atom is recorded.
                method.EndFooterAtom = chunk.Closed ? method.Atoms[method.Atoms.Count - 1] : null;
                EndMethod(chunk.End);
                return;
            }

            // The lookup yields the key's own spelling, so the switch below matches any casing; an
            // empty name finds nothing.
            string known = Directives.Keys.FirstOrDefault(k => k.Equals(name, StringComparison.OrdinalIgnoreCase));
            string[] spec = known == null ? null : Directives[known];
            // Header directives met inside a method become its children; the placement check at
            // the end reports them.
            Element parent = method ?? (Element)script;
            switch (known)
            {
                case "Template":
                    var template = Directive(new Template(), chunk, nameStart, nameEnd, spec, parent);
                    // Only the first Template directive is kept; later ones stay in the tree and
                    // are reported.
                    if (script.TemplateDirective == null)
                    {
                        script.TemplateDirective = template;
                    }
                    else
                    {
                        Error("Duplicate Template directive.", nameStart, nameEnd - nameStart);
                    }
                    break;
                case "Import":
                    script.ImportDirectives.Add(Directive(new Import(), chunk, nameStart, nameEnd, spec, parent));
                    break;
                case "Reference":
                    AddKeyed(script.ReferenceDirectives, Directive(new Reference(), chunk, nameStart, nameEnd, spec, parent), "Assembly");
                    break;
                case "Include":
                    AddKeyed(script.IncludeDirectives, Directive(new Include(), chunk, nameStart, nameEnd, spec, parent), "Path");
                    break;
                case "Method":
                    StartMethod(chunk, nameStart, nameEnd, spec);
                    // Returning skips the header placement check, since Method directives belong
                    // after the header.
                    return;
                case "Parameter":
                    // inParameters is false once any body text or code has followed the header, so
                    // a Parameter there is reported.
                    if (method == null || !inParameters)
                    {
                        Unexpected(chunk, nameStart, nameEnd, parent, "The Parameter directive must directly follow the Method directive or another Parameter.");
                        return;
                    }
                    var parameter = Directive(new MethodParameter(), chunk, nameStart, nameEnd, spec, method.Parameters);
                    parameter.EndMarkerAtom = chunk.Closed ? parameter.Atoms[parameter.Atoms.Count - 1] : null;
                    string parameterName = parameter.AttributeValue("Name");
                    // Names are compared exactly; the new parameter counts itself, hence > 1.
                    if (parameterName != null && method.Parameters.Children.Count(p => p.AttributeValue("Name") == parameterName) > 1)
                    {
                        ErrorAt(parameter, "Name", string.Format("Duplicate parameter '{0}'.", parameterName));
                    }
                    return;
                default:
                    // An unknown directive goes where it stands: the script, the parameter list or
                    // the method body. With no name Fill already reports it, so no second message
                    // is given.
                    Unexpected(chunk, nameStart, nameEnd, method == null ? script : inParameters ? (Element)method.Parameters : method,
                        nameEnd > nameStart ? string.Format("Unknown directive '{0}'.", name) : null);
                    return;
            }
            // Reached only by Template, Import, Reference and Include, which must come while no
            // method is open and before any render text or code.
            if (method != null || phase != Phase.Header)
            {
                Error(string.Format("The {0} directive must come before the template text and the methods.", known), nameStart, nameEnd - nameStart);
            }
        }

        /// <summary>
        /// A new Method directive first ends any method still open at its own '&lt;%', so the spans
        /// don't overlap, then opens the new one under the script in the Methods phase with its
        /// parameter list open.
        /// </summary>
        private void StartMethod(Chunk chunk, int nameStart, int nameEnd, string[] spec)
        {
            if (method != null)
            {
                Error(string.Format("The method '{0}' is not closed with '<%/ Method %>'.", method.Name), method.Position, 3);
                EndMethod(chunk.Start);
            }
            phase = Phase.Methods;
            inParameters = true;
            method = Directive(new Method(), chunk, nameStart, nameEnd, spec, script);
            script.Methods.Add(method);
            // Header atoms: the '<%@' opener and, when closed, the '%>' that Fill added last.
            method.BeginHeaderAtom = method.Atoms[0];
            method.EndHeaderAtom = chunk.Closed ? method.Atoms[method.Atoms.Count - 1] : null;
            // Added after the Attributes element that Directive put first, so Children[0] stays
            // the attributes.
            method.Parameters = method.Add(new MethodParameters());
            string name = method.Name;
            // Counts this method too, so a second method of the same name, compared exactly, is
            // reported on its Name value.
            if (name != null && script.Methods.OfType<Method>().Count(m => m.Name == name) > 1)
            {
                ErrorAt(method, "Name", string.Format("Duplicate method '{0}'.", name));
            }
        }

        /// <summary>
        /// Gives the open method its span and its parameter list a span, then clears the method
        /// state. With no parameters the list is an empty span at the end of the header: after its
        /// '%&gt;', or at the end of its attributes when the header is unclosed.
        /// </summary>
        private void EndMethod(int end)
        {
            method.SetSpan(method.Position, end);
            var parameters = method.Parameters.Children;
            int headerEnd = method.EndHeaderAtom != null ? method.EndHeaderAtom.Position + 2 : method.Children[0].End;
            method.Parameters.SetSpan(
                parameters.Count > 0 ? parameters[0].Position : headerEnd, parameters.Count > 0 ? parameters[parameters.Count - 1].End : headerEnd);
            method = null;
            inParameters = false;
        }

        /// <summary>
        /// Adds the element to parent before filling it and gives it an Attributes child first, so
        /// Children[0] of every directive element is its attributes; ErrorAt and EndMethod rely on
        /// that.
        /// </summary>
        private T Directive<T>(T element, Chunk chunk, int nameStart, int nameEnd, string[] spec, Element parent) where T : Element
        {
            parent.Add(element);
            Fill(element, chunk, nameStart, nameEnd, element.Add(new Attributes()), spec);
            element.SetSpan(chunk.Start, chunk.End);
            return element;
        }

        /// <summary>
        /// Keeps an unwanted directive in the tree with its attributes unchecked (null spec) and
        /// reports message on its name, or on the whole block when it has none.
        /// </summary>
        private void Unexpected(Chunk chunk, int nameStart, int nameEnd, Element parent, string message)
        {
            Directive(new UnexpectedDirective(), chunk, nameStart, nameEnd, null, parent);
            if (message != null)
            {
                Error(message, nameEnd > nameStart ? nameStart : chunk.Start, nameEnd > nameStart ? nameEnd - nameStart : chunk.End - chunk.Start);
            }
        }

        /// <summary>
        /// Indexes a Reference or Include by the value of its key attribute. A missing value was
        /// already reported by Fill and is just not indexed; on a duplicate the first stays indexed
        /// and the later one is reported on its value.
        /// </summary>
        private void AddKeyed<T>(IDictionary<string, T> directives, T directive, string key) where T : Element
        {
            string value = directive.AttributeValue(key);
            if (value == null)
            {
                return;
            }
            if (directives.ContainsKey(value))
            {
                ErrorAt(directive, key, string.Format("Duplicate {0} directive for '{1}'.", typeof(T).Name, value));
            }
            else
            {
                directives.Add(value, directive);
            }
        }

        /// <summary>
        /// Gives a directive element (or a method its footer) its atoms (opener, name, closer when present) and
        /// attributes, and checks them against <paramref name="spec"/> (null: not checked).
        /// </summary>
        private void Fill(Element element, Chunk chunk, int nameStart, int nameEnd, Attributes attributes, string[] spec)
        {
            // The opener is always 3 characters: '<%@' or '<%/'.
            element.AddAtom(chunk.Start, 3, ColorFamily.DirectiveMarker);
            string name = text.Substring(nameStart, nameEnd - nameStart);
            if (nameEnd > nameStart)
            {
                element.AddAtom(nameStart, nameEnd - nameStart, ColorFamily.DirectiveName);
            }
            else
            {
                Error("The directive has no name.", chunk.Start, 3);
            }

            // Attributes run from the end of the name to the block's end, so everything after the
            // name is read as attributes.
            ParseAttributes(attributes, nameEnd, chunk.InnerEnd, spec, name);
            var list = attributes.Children;
            // Without attributes the span is empty, at the end of the name.
            attributes.SetSpan(list.Count > 0 ? list[0].Position : nameEnd, list.Count > 0 ? list[list.Count - 1].End : nameEnd);

            if (chunk.Closed)
            {
                element.AddAtom(chunk.InnerEnd, 2, ColorFamily.DirectiveMarker);
            }
            else
            {
                Error("The directive is not closed with '%>'.", chunk.Start, 3);
            }

            // Required ('*') attributes that are missing are reported on the directive name, or on
            // the opener when there is no name.
            foreach (string entry in spec ?? new string[0])
            {
                string attribute = entry.TrimStart('*', '?');
                if (entry[0] == '*' && !attributes.ContainsKey(attribute))
                {
                    Error(string.Format("The {0} directive needs the attribute '{1}'.", name, attribute),
                        nameEnd > nameStart ? nameStart : chunk.Start, nameEnd > nameStart ? nameEnd - nameStart : 3);
                }
            }
        }

        /// <summary> Reads <c>Name="value"</c> pairs from <paramref name="position"/> to <paramref name="end"/>. </summary>
        private void ParseAttributes(Attributes attributes, int position, int end, string[] spec, string directive)
        {
            while ((position = SkipWhite(position, end)) < end)
            {
                int start = position;
                // Text that cannot start a name is skipped up to the next whitespace and reported,
                // then reading resumes.
                if (!IsNameChar(text[position]))
                {
                    while (position < end && !char.IsWhiteSpace(text[position]))
                    {
                        position++;
                    }
                    Error(string.Format("Unexpected text '{0}' in the directive.", text.Substring(start, position - start)), start, position - start);
                    continue;
                }
                while (position < end && IsNameChar(text[position]))
                {
                    position++;
                }
                var attribute = attributes.Add(new Attribute { Name = text.Substring(start, position - start) });
                attribute.AddAtom(start, position - start, ColorFamily.Attribute);
                int attributeEnd = position;
                // Whitespace may stand on both sides of '='. Example: 'Name = "x"' gives the atoms
                // 'Name', '=' and '"x"', and the value x.
                int sign = SkipWhite(position, end);
                if (sign < end && text[sign] == '=')
                {
                    attribute.AddAtom(sign, 1, ColorFamily.Attribute);
                    attributeEnd = position = sign + 1;
                    int quote = SkipWhite(position, end);
                    if (quote < end && text[quote] == '"')
                    {
                        // A value ends at the next double quote within the block, with no escape;
                        // unclosed, it runs to the block's end.
                        int closeQuote = text.IndexOf('"', quote + 1, end - quote - 1);
                        if (closeQuote < 0)
                        {
                            Error(string.Format("The value of '{0}' is not closed with '\"'.", attribute.Name), quote, 1);
                        }
                        attributeEnd = position = closeQuote < 0 ? end : closeQuote + 1;
                        attribute.AddAtom(quote, attributeEnd - quote, ColorFamily.String);
                        attribute.Value = text.Substring(quote + 1, (closeQuote < 0 ? end : closeQuote) - quote - 1);
                    }
                    else
                    {
                        // A value without quotes is reported and skipped up to the next
                        // whitespace; the attribute's span still ends after '='.
                        Error(string.Format("The attribute '{0}' needs a value in double quotes.", attribute.Name), start, attributeEnd - start);
                        while (position < end && !char.IsWhiteSpace(text[position]))
                        {
                            position++;
                        }
                    }
                }
                else
                {
                    // Without '=' the attribute keeps a null value, so Check validates only its
                    // name.
                    Error(string.Format("The attribute '{0}' needs a value in double quotes.", attribute.Name), start, position - start);
                }
                attribute.SetSpan(start, attributeEnd);
                Check(attributes, attribute, spec, directive);
            }
        }

        /// <summary>
        /// Checks in order (a duplicate name, an unknown name, then the value of a boolean '?'
        /// attribute or of the Template Language) and reports only the first that applies.
        /// </summary>
        private void Check(Attributes attributes, Attribute attribute, string[] spec, string directive)
        {
            // Matched by name, ignoring case and the '*' or '?' marker.
            string entry = spec == null ? null : spec.FirstOrDefault(e => e.TrimStart('*', '?').Equals(attribute.Name, StringComparison.OrdinalIgnoreCase));
            if (!attributes.Register(attribute))
            {
                Error(string.Format("Duplicate attribute '{0}'.", attribute.Name), attribute.Position, attribute.Atoms[0].Length);
            }
            else if (spec != null && entry == null)
            {
                Error(string.Format("The {0} directive has no attribute '{1}'.", directive, attribute.Name), attribute.Position, attribute.Atoms[0].Length);
            }
            else if (attribute.Value == null || entry == null)
            {
                return;
            }
            else if (entry[0] == '?' && !attribute.Value.Equals("true", StringComparison.OrdinalIgnoreCase) && !attribute.Value.Equals("false", StringComparison.OrdinalIgnoreCase))
            {
                ErrorAt(attribute, string.Format("{0} must be true or false.", attribute.Name));
            }
            else if (directive.Equals("Template", StringComparison.OrdinalIgnoreCase) && attribute.Name.Equals("Language", StringComparison.OrdinalIgnoreCase)
                && !Script.IsCSharp(attribute.Value) && !Script.IsVisualBasic(attribute.Value))
            {
                ErrorAt(attribute, "Language must be C# or VB.");
            }
        }

        /// <summary> An error on the value of an attribute of <paramref name="directive"/>. </summary>
        private void ErrorAt(Element directive, string name, string message)
        {
            // Children[0] is the Attributes element that Directive adds first.
            ErrorAt(((Attributes)directive.Children[0]).Get(name), message);
        }

        /// <summary>
        /// Points at the attribute's last atom: the quoted value, or '=' or the name when there is
        /// no value.
        /// </summary>
        private void ErrorAt(Attribute attribute, string message)
        {
            Atom value = attribute.Atoms[attribute.Atoms.Count - 1];
            Error(message, value.Position, value.Length);
        }

        private void Error(string message, int position, int length)
        {
            script.AllErrors.Add(new SyntaxError(message, position, length));
        }

        /// <summary> A directive ends its line's layout; a code block does when it stands alone on its line. </summary>
        private bool OwnsLineEnd(Chunk chunk)
        {
            // An unclosed directive owns no line end.
            return (chunk.Kind == Kind.Directive || chunk.Kind == Kind.Close) && chunk.Closed || IsCodeLine(chunk);
        }

        /// <summary> The indentation before a directive or a lone code block is layout. </summary>
        private bool OwnsIndent(Chunk chunk)
        {
            // Unlike a code block, a directive need not stand alone: only the space before it on
            // its line is checked.
            return (chunk.Kind == Kind.Directive || chunk.Kind == Kind.Close) && IsBlank(LineStart(chunk.Start), chunk.Start) || IsCodeLine(chunk);
        }

        private bool IsCodeLine(Chunk chunk)
        {
            // Only a closed '<%' block, not an expression, with nothing but whitespace before it
            // on its line and a line break or the text's end after optional spaces counts.
            return chunk.Kind == Kind.Code && chunk.Closed && IsBlank(LineStart(chunk.Start), chunk.Start)
                && (chunk.End == text.Length || SkipLineEnd(chunk.End, text.Length) > chunk.End);
        }

        /// <summary>
        /// Skips spaces and tabs and the line break after them; returns <paramref name="position"/> unchanged when
        /// something else follows on the line. At the end of the text the spaces alone are skipped.
        /// </summary>
        private int SkipLineEnd(int position, int end)
        {
            int p = position;
            while (p < end && (text[p] == ' ' || text[p] == '\t'))
            {
                p++;
            }
            // Compared with the whole text, not end, so trailing spaces at the very end of the
            // template count as a line end.
            if (p == text.Length)
            {
                return p;
            }
            if (p < end && text[p] == '\r')
            {
                // Accepts '\r\n', '\r' or '\n' as a line break.
                return p + 1 < end && text[p + 1] == '\n' ? p + 2 : p + 1;
            }
            return p < end && text[p] == '\n' ? p + 1 : position;
        }

        /// <summary>
        /// Goes back to just after the previous '\r' or '\n', or to 0.
        /// </summary>
        private int LineStart(int position)
        {
            while (position > 0 && text[position - 1] != '\n' && text[position - 1] != '\r')
            {
                position--;
            }
            return position;
        }

        /// <summary>
        /// An empty range is blank.
        /// </summary>
        private bool IsBlank(int start, int end)
        {
            for (int i = start; i < end; i++)
            {
                if (!char.IsWhiteSpace(text[i]))
                {
                    return false;
                }
            }
            return true;
        }

        private int SkipWhite(int position, int end)
        {
            while (position < end && char.IsWhiteSpace(text[position]))
            {
                position++;
            }
            return position;
        }

        private static bool IsNameChar(char c)
        {
            return char.IsLetterOrDigit(c) || c == '_';
        }

        /// <summary> A piece of the text: literal text, or a block from its "&lt;%" to its "%&gt;". </summary>
        private sealed class Chunk
        {
            public Kind Kind;
            /// <summary>
            /// The whole chunk: for a block from '&lt;%' to after its '%&gt;', or to where it stops
            /// when unclosed.
            /// </summary>
            public int Start;
            public int End;

            /// <summary> Blocks: the span between the opener and "%&gt;". Text: the span that is output. </summary>
            public int InnerStart;
            public int InnerEnd;
            /// <summary>
            /// Blocks only: true when a '%&gt;' came before the next '&lt;%'.
            /// </summary>
            public bool Closed;
        }
    }
}
