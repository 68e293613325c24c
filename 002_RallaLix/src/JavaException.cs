namespace RallaLix
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;

    /// <summary>
    /// Represents an exception described the way the original Java library
    /// would report it. <para>
    /// 
    /// This exception type captures a .NET exception and the .NET exceptions
    /// that caused it, together with the Java-style class name, the Java-style
    /// names of its ancestors and the chain of causes. </para>
    /// <para>
    /// Callers can catch a specific exception type first, then
    /// <see cref="JavaException"/>. For example:
    /// </para>
    /// <code>
    /// try
    /// {
    ///     // ...Code that calls a PD4ML.NET Port API...
    /// }
    /// catch (FileNotFoundException)
    /// {
    ///     // Use default values
    /// }
    /// catch (RallaLix.JavaException)
    /// {
    ///     // Log error
    ///     throw;
    /// }
    /// </code>
    /// </summary>
    public class JavaException : Exception
    {
        private readonly string javaClass;
        private readonly IReadOnlyList<string> javaHierarchy;
        private readonly string javaMessage;
        private readonly IReadOnlyList<string> causes;
        private readonly string javaTrace;

        /// <summary>
        /// Initializes a new instance of the <see cref="JavaException"/> class
        /// from its individual parts.
        /// </summary>
        /// <param name="message">The exception message</param>
        /// <param name="javaClass">The Java exception class</param>
        /// <param name="hierarchy">The Java exception ancestors that are also exceptions</param>
        /// <param name="causes">The descriptions of the exceptions that caused this one</param>
        /// <param name="javaTrace">The stack trace text</param>
        public JavaException(
            string message,
            string javaClass,
            IReadOnlyList<string> hierarchy,
            IReadOnlyList<string> causes,
            string javaTrace)
            : base(javaClass + ": " + message)
        {
            this.javaMessage = message;
            this.javaClass = javaClass;
            this.javaHierarchy = hierarchy;
            this.causes = causes;
            this.javaTrace = javaTrace;
        }

        private JavaException(
            Exception original,
            string javaExceptionMessage,
            string javaClass,
            IReadOnlyList<string> hierarchy,
            IReadOnlyList<string> causes)
            : base(javaClass + ": " + javaExceptionMessage, original)
        {
            this.javaMessage = javaExceptionMessage;
            this.javaClass = javaClass;
            this.javaHierarchy = hierarchy;
            this.causes = causes;
            // The trace text is the original's full ToString, which also holds its inner
            // exceptions and their stack traces.
            this.javaTrace = original.ToString();
        }

        /// <summary>
        /// Gets the fully qualified Java-style exception class name.
        /// </summary>
        public string JavaClass => this.javaClass;

        /// <summary>
        /// Gets the Java-style names of the ancestors of the exception class,
        /// excluding the exception class itself. The order of the list is from
        /// children to parents.
        /// </summary>
        public IReadOnlyList<string> Hierarchy => this.javaHierarchy;

        /// <summary>
        /// Gets the original exception message. You can use
        /// <see cref="Exception.Message"/> to get the message that also holds
        /// the class name.
        /// </summary>
        public string JavaMessage => this.javaMessage;

        /// <summary>
        /// Gets the descriptions of the exceptions that caused this one, each
        /// made of a Java-style class name and a message. The list order is
        /// from the outermost cause to the innermost.
        /// </summary>
        public IReadOnlyList<string> Causes => this.causes;

        /// <summary>
        /// Gets the stack trace text of the original exception. You can use
        /// <see cref="Exception.StackTrace"/> to get the stack trace of this
        /// exception.
        /// </summary>
        public string JavaTrace => this.javaTrace;

        /// <summary>
        /// Checks whether the thrown exception is a subclass of the specified
        /// class.
        /// </summary>
        /// <param name="javaClass">the class to check</param>
        /// <returns><c>true</c> if the thrown exception is a subclass of the
        /// given class, <c>false</c> otherwise</returns>
        public bool IsInstanceOf(string javaClass)
        {
            // This uses exact, case-sensitive string equality, so the caller must pass the full
            // Java-style name in the form JavaClassOf produces.
            return this.JavaClass == javaClass || this.Hierarchy.Contains(javaClass);
        }

        /// <summary>
        /// Builds a Java-style view of a .NET exception. The message and trace come from the
        /// exception itself, the ancestors from its base types, and the causes from its
        /// InnerException chain.
        /// </summary>
        internal static JavaException FromDotNet(Exception exception)
        {
            // Ancestors run from the nearest base type outward and exclude the exception's own
            // type, matching the Hierarchy contract.
            var hierarchy = new List<string>();
            var type = exception.GetType().BaseType;
            // Object is the root of every type, not an exception ancestor, so the walk stops
            // before it.
            while (type != null && type != typeof(object))
            {
                string name = JavaClassOf(type);
                // Several .NET types can map to the same Java-style name, so a name is added only
                // the first time it appears. This keeps the list free of duplicates.
                if (name != null && !hierarchy.Contains(name))
                {
                    hierarchy.Add(name);
                }

                type = type.BaseType;
            }

            // When the exception is exactly Exception, its base is object and the loop adds
            // nothing. This step makes sure the name mapped from Exception always ends the list,
            // so IsInstanceOf matches it for every wrapped exception.
            if (!hierarchy.Contains(JavaClassOf(typeof(Exception))))
            {
                hierarchy.Add(JavaClassOf(typeof(Exception)));
            }

            var causes = new List<string>();
            var parent = exception.InnerException;
            // Causes run from the outermost inner exception to the innermost, one "class: message"
            // entry each. An exception with no inner exception gives an empty list.
            while (parent != null)
            {
                causes.Add(JavaClassOf(parent.GetType()) + ": " + MessageOf(parent));
                parent = parent.InnerException;
            }

            return new JavaException(
                exception,
                 MessageOf(exception),
                 JavaClassOf(exception.GetType()),
                 hierarchy,
                 causes);
        }

        private static string MessageOf(Exception exception)
        {
            return exception.Message;
        }

        /// <summary>
        /// Maps a .NET type to a Java-style class name. The first matching branch wins, so the
        /// order of the checks decides the result.
        /// </summary>
        internal static string JavaClassOf(Type type)
        {
            // FullName can be null, for example for generic type parameters, so the plain name is
            // used instead.
            var fullName = type.FullName ?? type.Name;

            if (type == typeof(FileNotFoundException) ||
                type == typeof(DirectoryNotFoundException))
            {
                return "java.io.FileNotFoundException";
            }
            else if (type == typeof(EndOfStreamException))
            {
                return "java.io.EOFException";
            }
            else if (typeof(IOException).IsAssignableFrom(type))
            {
                return "java.io.IOException";
            }
            else if (type == typeof(NullReferenceException) ||
                type == typeof(ArgumentNullException))
            {
                return "java.lang.NullPointerException";
            }
            else if (type == typeof(IndexOutOfRangeException))
            {
                return "java.lang.IndexOutOfBoundsException";
            }
            else if (type == typeof(ArgumentOutOfRangeException))
            {
                return "java.lang.IllegalArgumentException";
            }
            else if (type == typeof(InvalidCastException))
            {
                return "java.lang.ClassCastException";
            }
            else if (type == typeof(ArithmeticException) ||
                type == typeof(DivideByZeroException))
            {
                return "java.lang.ArithmeticException";
            }
            else if (type == typeof(OutOfMemoryException))
            {
                return "java.lang.OutOfMemoryError";
            }
            else if (type == typeof(NotSupportedException))
            {
                return "java.lang.UnsupportedOperationException";
            }
            else if (type == typeof(InvalidOperationException))
            {
                return "java.lang.IllegalStateException";
            }
            else if (typeof(ArgumentException).IsAssignableFrom(type))
            {
                return "java.lang.IllegalArgumentException";
            }
            else if (type == typeof(FormatException))
            {
                return "java.text.ParseException";
            }
            else if (type == typeof(Exception))
            {
                return "java.lang.Exception";
            }
            else if (typeof(SystemException).IsAssignableFrom(type))
            {
                return "java.lang.RuntimeException";
            }
            else if (fullName.StartsWith("Microsoft.", StringComparison.Ordinal))
            {
                // This works like the System branch, with "io." taking the place of the Microsoft
                // prefix.
                return "io." + JavaNamespace(type.Namespace.Substring("Microsoft".Length)) + NestedTypeName(type);
            }
            else if (fullName.StartsWith("System.", StringComparison.Ordinal))
            {
                // The "System" prefix is dropped and the rest of the namespace is lower-cased. For
                // example, System.Net.Http.HttpRequestException becomes
                // "java.net.http.HttpRequestException".
                return "java." + JavaNamespace(type.Namespace.Substring("System".Length)) + NestedTypeName(type);
            }
            else
            {
                return "java.lang.Exception";
            }
        }

        /// <summary>
        /// The argument is a namespace with its root removed, such as ".IO". The result is
        /// lower-cased, has no leading dot, and ends in a dot, so ".IO" gives "io.". An empty
        /// remainder gives an empty string, so no stray dot is added.
        /// </summary>
        private static string JavaNamespace(string typeName)
        {
            if (typeName.Length == 0)
            {
                return string.Empty;
            }

            return typeName.TrimStart('.').ToLowerInvariant() + ".";
        }

        /// <summary>
        /// Nested types are joined outermost first with dots. For example, Inner declared in Outer
        /// gives "Outer.Inner". The namespace is not part of the result.
        /// </summary>
        private static string NestedTypeName(Type type)
        {
            var names = new List<string>();
            var parent = type;
            while (parent != null)
            {
                names.Insert(0, parent.Name);
                parent = parent.DeclaringType;
            }

            return string.Join(".", names);
        }
    }
}
