namespace MelbeTiaGames.Tools.TextTyper
{
    using System.Collections.Generic;
    using System.Globalization;
    using System.Text.RegularExpressions;

    /// <summary>
    /// Splits text for <see cref="TextTyper"/> into characters and tags. Rich-text tags (bold,
    /// colour, ...) are kept whole so they are never typed out letter by letter; the typer's own
    /// tag, &lt;delay=seconds&gt; ... &lt;/delay&gt; (the pause before each character inside), is
    /// acted on and never shown.
    /// </summary>
    public static class TextTagParser
    {
        private const string DelayTagName = "delay";

        private static readonly Regex TagPattern = new Regex("<(/?)([A-Za-z-]+)(?:=([^<>]*))?>");

        /// <summary>
        /// Removes the typer's own tags, leaving the text that is displayed with its rich-text tags.
        /// </summary>
        public static string RemoveCustomTags(string text)
        {
            return TagPattern.Replace(text, match => IsCustomTag(match) ? string.Empty : match.Value);
        }

        /// <summary>
        /// Splits <paramref name="text"/> into its pieces, in order.
        /// </summary>
        public static List<Piece> Split(string text)
        {
            var pieces = new List<Piece>();
            int index = 0;
            foreach (Match match in TagPattern.Matches(text))
            {
                AddCharacters(pieces, text, index, match.Index);
                var tag = new Piece { Text = match.Value, IsTag = true };
                if (IsCustomTag(match))
                {
                    tag.IsDelayTag = true;
                    bool isClosing = match.Groups[1].Value.Length > 0;
                    float delay;
                    bool hasDelay = float.TryParse(match.Groups[3].Value, NumberStyles.Float, CultureInfo.InvariantCulture, out delay);
                    tag.Delay = !isClosing && hasDelay ? delay : -1.0f;
                }

                pieces.Add(tag);
                index = match.Index + match.Length;
            }

            AddCharacters(pieces, text, index, text.Length);
            return pieces;
        }

        private static bool IsCustomTag(Match match)
        {
            return string.Equals(match.Groups[2].Value, DelayTagName, System.StringComparison.OrdinalIgnoreCase);
        }

        private static void AddCharacters(List<Piece> pieces, string text, int start, int end)
        {
            for (int i = start; i < end; i++)
            {
                pieces.Add(new Piece { Text = text[i].ToString() });
            }
        }

        /// <summary>
        /// One character or one whole tag of a text.
        /// </summary>
        public struct Piece
        {
            /// <summary>
            /// The character, or the tag as written.
            /// </summary>
            public string Text;

            /// <summary>
            /// Whether this is a tag rather than a character.
            /// </summary>
            public bool IsTag;

            /// <summary>
            /// Whether this is the typer's delay tag, which is not displayed.
            /// </summary>
            public bool IsDelayTag;

            /// <summary>
            /// For a delay tag, the new pause before each character; negative to go back to the
            /// typing's own delay.
            /// </summary>
            public float Delay;
        }
    }
}
