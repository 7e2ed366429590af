using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace FM26Studio.Models
{
    /// <summary>
    /// One spoken language of a person. The editors change Proficiency and LanguageName in place,
    /// so both raise PropertyChanged for the bound rows.
    /// </summary>
    public class SpokenLanguageItem : INotifyPropertyChanged
    {
        public ulong LanguagePointer { get; set; }
        public IntPtr EntryAddress { get; set; }

        private string _languageName = string.Empty;
        public string LanguageName
        {
            get => _languageName;
            set { _languageName = value; OnPropertyChanged(); }
        }

        private sbyte _proficiency;
        public sbyte Proficiency
        {
            get => _proficiency;
            set { _proficiency = value; OnPropertyChanged(); }
        }

        public event PropertyChangedEventHandler? PropertyChanged;
        private void OnPropertyChanged([CallerMemberName] string? name = null) =>
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    }
}
