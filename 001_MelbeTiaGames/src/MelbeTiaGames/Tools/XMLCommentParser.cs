using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;

namespace MelbeTiaGames.Tools
{
	/// <summary>
	/// Finds comments by matching lines, in order, against a fixed pattern sequence: summary open,
	/// a /// line, summary close, then a line with an access modifier. Lines that don't match the
	/// current step are skipped and never reset the sequence.
	/// </summary>
	public class XMLCommentParser
	{
		/// <summary>
		/// Return a list of all XML Comments in the script.
		/// </summary>
		/// <returns>The XML comments in the script text.</returns>
		/// <param name="text">Text.</param>
		public List<XMLComment> GetXMLDocTagsFromText(string text)
		{
			var comments = new List<XMLComment>();
			// Splitting on '\n' alone leaves a trailing '\r' on CRLF text; StripSummaryBody
			// removes it later.
			var lines = text.Split('\n');

			// The sequence of lines to look for.
			// It's important to note that private and public cannot be in the same list
			// without more advanced logic. The Regex represents every option.
			var seachSequence = new string[]
			{
				".*<summary>.*",	// Must be first
				"\\/\\/\\/.*",
				".*<\\/summary>.*",
				".*(public|private|protected).*",
			};
			var currentLines = new List<string>();
			int currentSeachIndex = 0;
			string currentSearchString = seachSequence[currentSeachIndex];

			// Ignore block comments
			var isIgnoringBlockComment = false;
			
			// Run through all lines and accumulate an XML comment when we find one.
			for (var i = 0; i < lines.Length; i++)
			{
				var currentLine = lines[i];

				// We are going to ignore findings inside block comments. Track them here.
				if (currentLine.Contains ("/*")) 
				{
					isIgnoringBlockComment = true;
				}
				if (isIgnoringBlockComment && currentLine.Contains ("*/"))
				{
					isIgnoringBlockComment = false;
					continue;
				}

				if (isIgnoringBlockComment)
				{
					continue;
				}
				
				// Keep iterating since the comment hasn't begun yet.
				if (!Regex.IsMatch (currentLine, currentSearchString))
				{
					// Because only the current step is tested, just the first /// body line is
					// collected; later body lines don't match the close pattern and are dropped.
					continue;
				}

				// If we're here, then the target has begun.

				// Keep accumulating lines until we've reached the end target,
				currentLines.Add(currentLine);
				
				// Keep track of the index for the array of sequential search target matches.
				currentSeachIndex++;

				// We found a sequence of lines!
				if (currentSeachIndex >= seachSequence.Length)
				{
					// Reset the search back to the start of the sequence.
					currentSeachIndex = 0;

					// Parse the results and add it to the XML Doc Comment Tags.
					var xmlComment = ParseXMLCommentFromLines(currentLines.ToArray());
					currentLines.Clear();
					comments.Add(xmlComment);
				}

				currentSearchString = seachSequence[currentSeachIndex];
			}

			return comments;
		}

		/// <summary>
		/// Parses the XML comment from lines.
		/// </summary>
		/// <returns>XML Comment containing parsed data.</returns>
		/// <param name="lines">Lines.</param>
		private XMLComment ParseXMLCommentFromLines(string[] lines)
		{
			var commentLines = string.Empty;
			// Lines always holds one entry per pattern, so everything except the last entry is
			// summary text.
			for (var i = 0; i < lines.Length - 1; i++)
			{
				commentLines += lines[i];
			}
			var strippedSummaryBody = this.StripSummaryBody(commentLines);

			// Last element is always the declaration.
			var declaration = lines[lines.Length - 1];

			var comment = new XMLComment();
			comment.Summary = strippedSummaryBody;
			comment.DocumentedType = this.ParseTypeFromDeclaration(declaration);
			comment.ElementName = this.ParseNameFromDeclaration(declaration, comment.DocumentedType);

			return comment;
		}

		/// <summary>
		/// Parses the type from element declaration.
		/// </summary>
		/// <returns>The type represented by the declaration.</returns>
		/// <param name="declaration">Declaration.</param>
		private XMLComment.CommentElementType ParseTypeFromDeclaration(string declaration)
		{
			declaration = declaration.Trim();
			XMLComment.CommentElementType type;
			// Order matters: "class" wins over "(", and "(" over a trailing ';', so an abstract
			// method ending in ';' is a Method. Trimming first makes the trailing ';' test work,
			// and the line is never empty because it matched an access modifier.
			if (declaration.Contains("class"))
			{
				type = XMLComment.CommentElementType.Class;
			}
			else if (declaration.Contains("("))
			{
				type = XMLComment.CommentElementType.Method;
			}
			else if (declaration[declaration.Length - 1] == ';' || declaration.Contains(" = "))
			{
				type = XMLComment.CommentElementType.Field;
			}
			else
			{
				type = XMLComment.CommentElementType.Property;
			}

			return type;
		}

		/// <summary>
		/// Parses the declaration to find the name of the element.
		/// </summary>
		/// <returns>The name found in the declaration.</returns>
		/// <param name="declaration">Declaration.</param>
		private string ParseNameFromDeclaration(
			string declaration,
			XMLComment.CommentElementType declaredType)
		{
			// Find the name by searching for the string that's next to any matching brackets/parentheses/etc.
			var searchString = string.Empty;
			switch (declaredType)
			{
				case XMLComment.CommentElementType.Class:
					searchString = "class.([a-zA-Z_][a-zA-Z0-9_]*)";
					break;
				case XMLComment.CommentElementType.Field:
					if (declaration.Contains("="))
					{
						// Takes the identifier just before '=', e.g. "private int count = 3;"
						// gives "count".
						searchString = "([a-zA-Z_][a-zA-Z0-9_]*)\\s*=";
					}
					else
					{
						searchString = "([a-zA-Z_][a-zA-Z0-9_]*);";
					}
					break;
				case XMLComment.CommentElementType.Method:
					searchString = "([a-zA-Z_][a-zA-Z0-9_]*)\\s*\\(";
					break;
				case XMLComment.CommentElementType.Property:
					if (declaration.Contains("{"))
					{
						searchString = "([a-zA-Z_][a-zA-Z0-9_]*)\\s*{";
					}
					else
					{
						// With no brace on the line, the name is the last identifier at line end,
						// e.g. "public int Count" gives "Count".
						searchString = ".([a-zA-Z_][a-zA-Z0-9_]*)[\\n|\\r\\n]*$";
					}
					break;
			}

			var matches = Regex.Match(declaration, searchString);
			if (!matches.Success)
			{
            	// A failed match logs and yields an empty name rather than throwing.
            	Debug.LogErrorFormat("No name found during Parse for element {0} in declaration: {1}", declaredType, declaration);
				return string.Empty;
			}

			return matches.Groups[1].Captures[0].Value;
		}

		/// <summary>
		/// Strips the summary body of XMLComment syntax to get a clean string.
		/// </summary>
		/// <returns>The cleaned summary body.</returns>
		/// <param name="summaryWithXML">Summary with xml.</param>
		private string StripSummaryBody(string summaryWithXML)
		{
			// Only runs of exactly four spaces are removed, so single spaces between words
			// survive.
			var cleaned = summaryWithXML.Replace("///", string.Empty);
			cleaned = cleaned.Replace("<summary>", string.Empty);
			cleaned = cleaned.Replace("</summary>", string.Empty);
			cleaned = cleaned.Replace("    ", string.Empty);
			cleaned = Regex.Replace(cleaned, "\\t|\\n|\\r", string.Empty);
			cleaned = cleaned.Trim();
			return cleaned;
		}
	}
}
