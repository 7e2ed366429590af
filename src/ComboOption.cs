/*
 * Defines two plain view-model types: a name paired with a byte value, and a nested trait entry
 * that marks one bit by byte offset and bit index. The trait entry raises PropertyChanged for
 * IsActive, so a bound control refreshes when the flag changes.
 */
using System.ComponentModel;
using System.Windows.Controls;

public class ComboOption {
    public string Name { get; set; }
    public byte Value { get; set; }
    public ComboOption(string name, byte value) {
        Name = name;
        Value = value;
    }

    public class PlayerTraitItem : INotifyPropertyChanged
    {
        private bool _isActive;
        public string Name { get; set; }
        public string Category { get; set; }
        public int ByteOffset { get; set; }
        public int BitIndex { get; set; }

        public bool IsActive
        {
            get => _isActive;
            set {
                // The comparison keeps a set to the current value from raising a change event or
                // refreshing bindings.
                if (_isActive != value) {
                    _isActive = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsActive)));
                }
            }
        }

        public CheckBox CheckBoxElement { get; set; }
        public event PropertyChangedEventHandler? PropertyChanged;
        public PlayerTraitItem(string name, string category, int byteOffset, int bitIndex)
        {
            Name = name;
            Category = category;
            ByteOffset = byteOffset;
            BitIndex = bitIndex;
        }

    }
}
