/*
 * Keeps items whose selected value lies between Min and Max, both inclusive. Both bounds start at
 * the range ends, so the criterion is inactive until the user narrows one of them, and Reset
 * returns both there.
 */
using System;

namespace FM26Studio.ViewModels
{
    /// <summary>
    /// Min/max criterion over a numeric field, shown by Controls/RangeInputControl. The two layout
    /// values size that control's label column and its text boxes.
    /// </summary>
    public class RangeFilterCriterion<T, TValue> : FilterCriterion<T> where TValue : struct, IComparable<TValue>
    {
        private readonly Func<T, TValue> _selector;
        private TValue _min;
        private TValue _max;

        public RangeFilterCriterion(string label, Func<T, TValue> selector, TValue minRange, TValue maxRange,
            double sliderColumnOffset, double inputColumnWidth, string unitSuffix = "")
            : base(label)
        {
            _selector = selector;
            MinRange = minRange;
            MaxRange = maxRange;
            SliderColumnOffset = sliderColumnOffset;
            InputColumnWidth = inputColumnWidth;
            UnitSuffix = unitSuffix;
            _min = minRange;
            _max = maxRange;
        }

        public TValue MinRange { get; }
        public TValue MaxRange { get; }
        public double SliderColumnOffset { get; }
        public double InputColumnWidth { get; }
        public string UnitSuffix { get; }

        public TValue Min
        {
            get => _min;
            // SetField notifies only on a real change. Min is checked against neither Max nor the
            // range.
            set => SetField(ref _min, value);
        }

        public TValue Max
        {
            get => _max;
            set => SetField(ref _max, value);
        }

        /// <summary>
        /// Only narrowing counts. With a range of 0..200, Min 50 makes the criterion active, but
        /// Min -5 or Max 250 alone do not.
        /// </summary>
        public override bool IsActive => _min.CompareTo(MinRange) > 0 || _max.CompareTo(MaxRange) < 0;

        public override bool Matches(T item)
        {
            TValue value = _selector(item);
            // With Min 50 and Max 80, the values 50 and 80 pass and 81 fails. If Min exceeds Max,
            // nothing passes.
            return value.CompareTo(_min) >= 0 && value.CompareTo(_max) <= 0;
        }

        public override void Reset()
        {
            Min = MinRange;
            Max = MaxRange;
        }
    }
}
