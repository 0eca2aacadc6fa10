namespace Elvavex.Contents
{
    /// <summary>
    /// One field of a schema.
    /// </summary>
    public class Column
    {
        public string Name { get; set; }

        /// <summary>
        /// Position of the field in editors.
        /// </summary>
        public int Order { get; set; }

        public DataType DataType { get; set; }
    }
}
