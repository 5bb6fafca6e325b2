namespace MelbeTiaGames.Tools
{
    /// <summary>
    /// An XML doc comment found by <see cref="XMLCommentParser"/>: its summary and the element it
    /// documents.
    /// </summary>
    public class XMLComment
    {
        /// <summary>
        /// The kinds of element a comment can document.
        /// </summary>
        public enum CommentElementType
        {
            Class,
            Method,
            Field,
            Property,
        }

        /// <summary>
        /// Gets or sets the summary text, stripped of the comment markup.
        /// </summary>
        public string Summary { get; set; }

        public CommentElementType DocumentedType { get; set; }

        /// <summary>
        /// Gets or sets the name of the documented element.
        /// </summary>
        public string ElementName { get; set; }
    }
}
