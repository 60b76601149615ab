using System;
using System.Data;
using System.IO;
using System.Reflection;
using System.Text;

namespace Base.Repository.CodeFirstTableFunctions.Attributes
{
    /// <summary>
    /// Attributes describing code first function and stored procedure parameters.
    /// </summary>
    public class CodeFunctionAttributes
    {
        /// <summary>
        /// The class is only a container for the nested attribute types and carries no state of its
        /// own.
        /// </summary>
        public CodeFunctionAttributes()
        {

        }
        /// <summary>
        /// Allows you to Order the execution of Properties on your stored procedure parameters class.
        /// Order begins at 0 through N
        /// </summary>
        [AttributeUsage(AttributeTargets.Property, Inherited = false, AllowMultiple = false)]
        public sealed class FunctionOrderAttribute : Attribute
        {
            /// <summary>
            /// The order property
            /// </summary>
            public int Order { get; set; }

            /// <summary>
            /// Initializes a new instance of the <see cref="FunctionOrderAttribute"/> class.
            /// </summary>
            public FunctionOrderAttribute() { }

            /// <summary>
            /// Initializes a new instance of the <see cref="FunctionOrderAttribute"/> class.
            /// </summary>
            /// <param name="order">The order.</param>
            public FunctionOrderAttribute(int order) : this()
            {
                // Without this constructor Order stays 0, so properties marked with the
                // parameterless form all share position 0.
                Order = order;
            }
        }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>The name.</value>
        public class Name : Attribute
        {
            /// <summary>
            /// This and the other attributes below have no AttributeUsage, so by C# defaults each
            /// can go on any target, only once per target, and is inherited.
            /// </summary>
            public string Value { get; set; }

            public Name(string s)
            {
                this.Value = s;
            }
        }

        /// <summary>
        /// Gets or sets the ordinal.
        /// </summary>
        /// <value>The ordinal.</value>
        public class Ordinal : Attribute
        {
            /// <summary>
            /// Gets or sets the value.
            /// </summary>
            /// <value>The value.</value>
            public int Value { get; set; }

            /// <summary>
            /// Initializes a new instance of the <see cref="Ordinal"/> class.
            /// </summary>
            /// <param name="value">The value.</param>
            public Ordinal(int value)
            {
                // The ordinal is taken as given; nothing here checks its range or that two
                // properties differ.
                this.Value = value;
            }
        }

        /// <summary>
        /// Attribute to indicate size for the parameter
        /// </summary>
        public class Size : Attribute
        {
            /// <summary>
            /// Gets or sets the size.
            /// </summary>
            /// <value>The size.</value>
            public int Value { get; set; }

            /// <summary>
            /// The size of a sized type, for example 50 for nvarchar(50).
            /// </summary>
            public Size(int s)
            {
                this.Value = s;
            }
        }

        /// <summary>
        /// Attribute to indicate Precision for the parameter
        /// </summary>
        public class Precision : Attribute
        {
            /// <summary>
            /// Gets or sets the precision.
            /// </summary>
            /// <value>The precision.</value>
            public byte Value { get; set; }

            /// <summary>
            /// Total digit count, for example 18 for decimal(18,2). Being a byte, it allows 0 to
            /// 255.
            /// </summary>
            public Precision(byte s)
            {
                this.Value = s;
            }
        }

        /// <summary>
        /// Attribute to indicate Scale for the parameter
        /// </summary>
        public class Scale : Attribute
        {
            /// <summary>
            /// Gets or sets the scale.
            /// </summary>
            /// <value>The scale.</value>
            public byte Value { get; set; }

            /// <summary>
            /// Digits after the decimal point, for example 2 for decimal(18,2). It is stored apart
            /// from Precision, and the two are not checked against each other.
            /// </summary>
            public Scale(byte s)
            {
                this.Value = s;
            }
        }

        /// <summary>
        /// Attribute to indicate Direction of parameter for the procedure
        /// </summary>
        public class Direction : Attribute
        {
            /// <summary>
            /// Gets or sets the direction.
            /// </summary>
            /// <value>The direction.</value>
            public ParameterDirection Value { get; set; }

            /// <summary>
            /// The direction is stored as given, from the ParameterDirection values Input, Output,
            /// InputOutput or ReturnValue.
            /// </summary>
            public Direction(ParameterDirection d)
            {
                this.Value = d;
            }
        }

        /// <summary>
        /// Attribute for setting the parameter type.
        /// <para>
        /// Useful for paramters like NTEXT that otherwise have an undetermined DbType
        /// </para>
        /// </summary>
        public class ParameterType : Attribute
        {
            /// <summary>
            /// Gets or sets the value.
            /// </summary>
            /// <value>The value.</value>
            public SqlDbType Value { get; set; }

            /// <summary>
            /// Sets the SqlDbType explicitly, for types whose DbType cannot be determined from the
            /// CLR type alone.
            /// </summary>
            public ParameterType(SqlDbType t)
            {
                this.Value = t;
            }
        }

        /// <summary>
        /// Attribute for specifying paramter by type name
        /// <para>used primarily for complex user defined Table-Valued types.</para>
        /// </summary>
        public class TypeName : Attribute
        {
            /// <summary>
            /// Gets or sets the value.
            /// </summary>
            /// <value>The value.</value>
            public string Value { get; set; }

            /// <summary>
            /// The name of a user defined table type, for Table-Valued parameters.
            /// </summary>
            public TypeName(string t)
            {
                this.Value = t;
            }
        }

        /// <summary>
        /// Attribute setting for Table-Valued parameters
        /// <para>self referential field to indicate the name of the table</para>
        /// </summary>
        public class TableName : Attribute
        {
            /// <summary>
            /// Gets or sets the value.
            /// </summary>
            /// <value>The value.</value>
            public string Value { get; set; }

            /// <summary>
            /// Used together with Schema to name the table behind a Table-Valued parameter.
            /// </summary>
            public TableName(string t)
            {
                this.Value = t;
            }
        }

        /// <summary>
        /// Attribute setting for Table-Valued parameters
        /// <para>self referential field to indicate the name of the table schema</para>
        /// </summary>
        public class Schema : Attribute
        {
            /// <summary>
            /// Gets or sets the value.
            /// </summary>
            /// <value>The value.</value>
            public string Value { get; set; }

            public Schema(string t)
            {
                this.Value = t;
            }
        }

        /// <summary>
        /// Attribute to marshal multiple, ordered result sets.
        /// </summary>
        public class ReturnTypes : Attribute
        {
            /// <summary>
            /// Gets or sets the returns.
            /// </summary>
            /// <value>The returns.</value>
            public Type[] Returns { get; set; }

            /// <summary>
            /// The order of the types matches the order of the result sets. With no arguments,
            /// Returns is an empty array, not null.
            /// </summary>
            public ReturnTypes(params Type[] values)
            {
                this.Returns = values;
            }
        }

        /// <summary>
        /// Both Output and Buffered Stream Attributes
        /// </summary>
        public class StreamOutput : Attribute
        {
            /// <summary>
            /// Gets or sets a value indicating whether this <see cref="StreamOutput"/> is buffered.
            /// </summary>
            /// <value><c>true</c> if buffered; otherwise, <c>false</c>.</value>
            public bool Buffered { get; set; }

            /// <summary>
            /// Gets or sets a value indicating whether [leave stream open].
            /// </summary>
            /// <value><c>true</c> if [leave stream open]; otherwise, <c>false</c>.</value>
            public bool LeaveStreamOpen { get; set; }
        }

        /// <summary>
        /// Stream response to file using the supplied parameters
        /// </summary>
        public class StreamToFile : StreamOutput
        {
            /// <summary>
            /// Gets or sets the name of the file name field.
            /// </summary>
            /// <value>The name of the file name field.</value>
            public string FileNameField { get; set; }

            /// <summary>
            /// Gets or sets the location.
            /// </summary>
            /// <value>The location.</value>
            public string Location { get; set; }

            /// <summary>
            /// Creates the stream.
            /// </summary>
            /// <returns></returns>
            internal Stream CreateStream(object t)
            {
                // If the property is missing or its value is null, the path is Location alone.
                string path = Location;

                var type = t.GetType();
                // FileNameField must be set, because Type.GetProperty throws on a null name.
                var propertyInfo = type.GetProperty(this.FileNameField);

                if (propertyInfo != null)
                {
                    object propertyValue = propertyInfo.GetValue(t, null);
                    // If the value is an absolute path, Path.Combine returns it as is and Location
                    // is ignored.
                    if (propertyValue != null)
                        path = Path.Combine(path, propertyValue.ToString());
                }

                return new FileStream(path, FileMode.Create, FileAccess.Write);
            }
        }

        /// <summary>
        /// Stream response to memory using the supplied encoding
        /// </summary>
        public class StreamToMemory : StreamOutput
        {
            /// <summary>
            /// Gets or sets the encoding.
            /// </summary>
            /// <value>The encoding.</value>
            public string Encoding { get; set; }

            /// <summary>
            /// Creates the stream.
            /// </summary>
            /// <returns></returns>
            internal Stream CreateStream()
            {
                return new MemoryStream();
            }

            /// <summary>
            /// Gets the encoding.
            /// </summary>
            /// <returns></returns>
            internal Encoding GetEncoding()
            {
                // Reads a public static property of Encoding whose name matches, ignoring case:
                // "utf8" gives Encoding.UTF8 and "Default" gives Encoding.Default. A name that
                // matches no property throws.
                return (Encoding)typeof(Encoding).InvokeMember(Encoding,
                    BindingFlags.IgnoreCase | BindingFlags.Static |
                    BindingFlags.Public | BindingFlags.GetProperty,
                    null, null, null);
            }
            public StreamToMemory()
            {
                // Named attribute arguments are applied after the constructor runs, so this is
                // always empty here, and "Default" remains only when no Encoding is given.
                if (string.IsNullOrEmpty(Encoding))
                {
                    Encoding = "Default";
                }
            }
        }
    }
}
