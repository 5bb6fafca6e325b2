namespace MelbeTiaGames.Tools.TextTyper
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using TMPro;
    using UnityEngine;
    using UnityEngine.Events;

    /// <summary>
    /// Types text into the TextMeshPro text on its object one character at a time, on unscaled
    /// time. Each character printed raises <see cref="CharacterPrinted"/>; the end of the text, or
    /// a <see cref="Skip"/>, raises <see cref="PrintCompleted"/>.
    /// </summary>
    [RequireComponent(typeof(TextMeshProUGUI))]
    public class TextTyper : MonoBehaviour
    {
        [SerializeField]
        [Tooltip("Seconds before each character when TypeText is given no delay.")]
        private float defaultPrintDelay = 0.02f;

        [SerializeField]
        private UnityEvent printCompleted = new UnityEvent();

        [SerializeField]
        private CharacterPrintedEvent characterPrinted = new CharacterPrintedEvent();

        private readonly StringBuilder printedText = new StringBuilder();

        private TextMeshProUGUI textComponent;

        /// <summary>
        /// The pieces of the text being typed; null when not typing.
        /// </summary>
        private List<TextTagParser.Piece> pieces;

        private int nextPiece;
        private float printDelay;
        private float currentDelay;
        private float timeUntilNextCharacter;

        /// <summary>
        /// Gets the event raised once the whole text shows, by typing or skipping.
        /// </summary>
        public UnityEvent PrintCompleted
        {
            get { return this.printCompleted; }
        }

        /// <summary>
        /// Gets the event raised with each character as it is typed.
        /// </summary>
        public CharacterPrintedEvent CharacterPrinted
        {
            get { return this.characterPrinted; }
        }

        /// <summary>
        /// Gets the text component typed into.
        /// </summary>
        public TextMeshProUGUI TextComponent
        {
            get
            {
                if (this.textComponent == null)
                {
                    this.textComponent = this.GetComponent<TextMeshProUGUI>();
                }

                return this.textComponent;
            }
        }

        /// <summary>
        /// Gets whether text is being typed.
        /// </summary>
        public bool IsTyping
        {
            get { return this.pieces != null; }
        }

        /// <summary>
        /// Clears the text and starts typing <paramref name="text"/>, replacing any typing in
        /// progress. The first character shows after one delay.
        /// </summary>
        /// <param name="text">The text, with rich-text tags and delay tags.</param>
        /// <param name="printDelay">Seconds before each character; negative for the default.</param>
        public void TypeText(string text, float printDelay = -1.0f)
        {
            this.pieces = TextTagParser.Split(text ?? string.Empty);
            this.nextPiece = 0;
            this.printedText.Clear();
            this.printDelay = printDelay < 0.0f ? this.defaultPrintDelay : printDelay;
            this.currentDelay = this.printDelay;
            this.timeUntilNextCharacter = this.currentDelay;
            this.TextComponent.maxVisibleCharacters = int.MaxValue;
            this.TextComponent.text = string.Empty;
        }

        /// <summary>
        /// Shows the rest of the text at once and raises <see cref="PrintCompleted"/>; does
        /// nothing when not typing.
        /// </summary>
        public void Skip()
        {
            if (!this.IsTyping)
            {
                return;
            }

            for (; this.nextPiece < this.pieces.Count; this.nextPiece++)
            {
                TextTagParser.Piece piece = this.pieces[this.nextPiece];
                if (!piece.IsDelayTag)
                {
                    this.printedText.Append(piece.Text);
                }
            }

            this.CompletePrint();
        }

        /// <summary>
        /// Gets whether there is typing left to skip.
        /// </summary>
        public bool IsSkippable()
        {
            return this.IsTyping;
        }

        private void Update()
        {
            if (!this.IsTyping)
            {
                return;
            }

            this.timeUntilNextCharacter -= Time.unscaledDeltaTime;
            while (this.IsTyping && this.timeUntilNextCharacter <= 0.0f)
            {
                this.PrintNextCharacter();
            }
        }

        /// <summary>
        /// Adds the tags up to the next character and that character; the print completes with
        /// the last character.
        /// </summary>
        private void PrintNextCharacter()
        {
            while (this.nextPiece < this.pieces.Count)
            {
                TextTagParser.Piece piece = this.pieces[this.nextPiece++];
                if (piece.IsDelayTag)
                {
                    this.currentDelay = piece.Delay < 0.0f ? this.printDelay : piece.Delay;
                }
                else if (piece.IsTag)
                {
                    this.printedText.Append(piece.Text);
                }
                else
                {
                    this.printedText.Append(piece.Text);
                    this.TextComponent.text = this.printedText.ToString();
                    this.timeUntilNextCharacter += this.currentDelay;
                    this.characterPrinted.Invoke(piece.Text);
                    if (this.IsTyping && !this.pieces.Skip(this.nextPiece).Any(p => !p.IsTag))
                    {
                        this.Skip();
                    }

                    return;
                }
            }

            this.CompletePrint();
        }

        private void CompletePrint()
        {
            this.pieces = null;
            this.TextComponent.text = this.printedText.ToString();
            this.printCompleted.Invoke();
        }

        /// <summary>
        /// An event carrying the character printed.
        /// </summary>
        [Serializable]
        public class CharacterPrintedEvent : UnityEvent<string>
        {
        }
    }
}
