using System;

namespace FM26Studio.ViewModels
{
    /// <summary>
    /// Yes/no/any criterion: State true keeps items the predicate accepts, false those it
    /// rejects, null (any) keeps all. It binds to a three-state check box.
    /// </summary>
    public class TriStateFilterCriterion<T> : FilterCriterion<T>
    {
        private readonly Func<T, bool> _predicate;
        private bool? _state;

        public TriStateFilterCriterion(string label, Func<T, bool> predicate)
            : base(label)
        {
            _predicate = predicate;
        }

        public bool? State
        {
            get => _state;
            set => SetField(ref _state, value);
        }

        public override bool IsActive => _state.HasValue;

        public override bool Matches(T item)
        {
            return _predicate(item) == _state;
        }

        public override void Reset()
        {
            State = null;
        }
    }
}
