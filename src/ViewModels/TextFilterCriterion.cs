/*
 * A one-field text search that turns on once Text holds anything but whitespace; Reset empties it.
 */
using System;

namespace FM26Studio.ViewModels
{
    /// <summary>
    /// Free-text criterion: the selected field must contain the text, ignoring case.
    /// </summary>
    public class TextFilterCriterion<T> : FilterCriterion<T>
    {
        private readonly Func<T, string> _selector;
        private string _text = string.Empty;

        public TextFilterCriterion(string label, Func<T, string> selector)
            : base(label)
        {
            _selector = selector;
        }

        public string Text
        {
            get => _text;
            set => SetField(ref _text, value);
        }

        public override bool IsActive => !string.IsNullOrWhiteSpace(_text);

        public override bool Matches(T item)
        {
            // The typed text is trimmed first, so " ron " finds "Aaron". A null field counts as
            // empty and fails any active search.
            return (_selector(item) ?? string.Empty).Contains(_text.Trim(), StringComparison.OrdinalIgnoreCase);
        }

        public override void Reset()
        {
            Text = string.Empty;
        }
    }
}
