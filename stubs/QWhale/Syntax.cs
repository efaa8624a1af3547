// Stand-in for the syntax part of the QWhale editor (see SyntaxEdit.cs): lexical styles and a C#
// "parser" that looks a word up among the types of the registered namespaces.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using QWhale.Editor.Completion;

namespace QWhale.Syntax
{
    public class LexStyle
    {
        public string Name { get; set; }
        public Color ForeColor { get; set; }
    }

    public class LexStyles : List<LexStyle>
    {
        public LexStyle FindLexStyle(string name)
        {
            return Find(style => style.Name == name);
        }
    }
}

namespace QWhale.Syntax.Parsers
{
    public class CsParser
    {
        internal readonly List<Assembly> Assemblies = new List<Assembly>();
        internal readonly List<string> Namespaces = new List<string> { "System" };

        public CsParser()
        {
            CompletionRepository = new CompletionRepository(this);
        }

        public CompletionRepository CompletionRepository { get; }

        public void RegisterAllAssemblies()
        {
            Assemblies.Clear();
            Assemblies.AddRange(AppDomain.CurrentDomain.GetAssemblies());
        }

        public void RegisterNamespace(string nspace)
        {
            Namespaces.Add(nspace);
        }

        /// <summary>
        /// Plain text has no syntax tree: the node is the position itself.
        /// </summary>
        public object GetNodeAt(Point position)
        {
            return position;
        }
    }
}

namespace QWhale.Editor.Completion
{
    public class CompletionRepository
    {
        private readonly Syntax.Parsers.CsParser parser;

        internal CompletionRepository(Syntax.Parsers.CsParser parser)
        {
            this.parser = parser;
        }

        /// <summary>
        /// The type named word in a registered namespace, or null.
        /// </summary>
        public object FindDeclaration(string word, object node, Point position)
        {
            foreach (string nspace in parser.Namespaces)
            {
                foreach (Assembly assembly in parser.Assemblies)
                {
                    Type type = assembly.GetType(nspace + "." + word, false);
                    if (type != null) return type;
                }
            }
            return null;
        }
    }
}
