using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;

namespace FM26Studio.ViewModels
{
    /// <summary>
    /// One search criterion over T. A criterion at its neutral state (full range, empty text,
    /// "any") is inactive and filters nothing.
    /// </summary>
    public abstract class FilterCriterion<T> : INotifyPropertyChanged
    {
        protected FilterCriterion(string label)
        {
            Label = label;
        }

        public string Label { get; }

        public abstract bool IsActive { get; }

        public abstract bool Matches(T item);

        /// <summary>
        /// Returns the criterion to its neutral state.
        /// </summary>
        public abstract void Reset();

        public event PropertyChangedEventHandler? PropertyChanged;

        protected void SetField<TField>(ref TField field, TField value, [CallerMemberName] string? propertyName = null)
        {
            if (EqualityComparer<TField>.Default.Equals(field, value)) return;
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    /// <summary>
    /// Holds the criteria of one entity kind; an item passes when every active criterion matches.
    /// </summary>
    public class FilterEngine<T>
    {
        private readonly List<FilterCriterion<T>> _criteria = new List<FilterCriterion<T>>();

        public void AddCriterion(FilterCriterion<T> criterion)
        {
            _criteria.Add(criterion);
        }

        public void ResetAll()
        {
            foreach (var criterion in _criteria)
            {
                criterion.Reset();
            }
        }

        public IEnumerable<T> Apply(IEnumerable<T> items)
        {
            // Inactive criteria are skipped, so their selectors (many read game memory) never run.
            var active = _criteria.Where(c => c.IsActive).ToList();
            return items.Where(item => active.All(c => c.Matches(item)));
        }
    }
}
