/*
 * A bindable code/text pair whose Text is normalised on every set: cut to MaxLength, trimmed, and
 * stripped of line breaks. Equality compares Text, Code and MaxLength.
 */
using System;

namespace Seldavex.Lordevan.Utilities
{
    public class CodeTextBase : ViewModelBase
    {
        private string text;

        /// <summary>
        /// Gives the class a real parameterless constructor, which a new() constraint or reflection
        /// needs; a constructor whose parameters are all optional doesn't count as one.
        /// </summary>
        public CodeTextBase()
            : this(maxLength: 36)
        {
        }

        public CodeTextBase(int maxLength = 36)
        {
            MaxLength = maxLength;
        }

        public string Text
        {
            get
            {
                return text;
            }

            set
            {
                // Compares the raw incoming value with the stored text, which has already been
                // cleaned.
                if (value == text)
                {
                    return;
                }

                text = value;
                CleanText();
                OnPropertyChanged("Text");
            }
        }

        public string Code { get; set; }

        public int MaxLength { get; }

        private void CleanText()
        {
            // Truncation happens before trimming, so with MaxLength 3 the value " abc" becomes "
            // ab" and then "ab".
            if (!string.IsNullOrEmpty(text) && text.Length > MaxLength)
            {
                text = text.Substring(0, MaxLength);
            }

            text = text?.Trim();
            text = text?.RemoveLineBreaks();
        }

        public override bool Equals(object obj)
        {
            return obj is CodeTextBase codeText && codeText.Text == Text && codeText.Code == Code && codeText.MaxLength == MaxLength;
        }

        // ReSharper disable once NonReadonlyMemberInGetHashCode
        public override int GetHashCode()
        {
            // Built from mutable state, so the hash changes whenever Text or Code changes; don't
            // mutate an instance while it is a key in a hashed collection.
            return (Text, Code, MaxLength).GetHashCode();
        }
    }
}
