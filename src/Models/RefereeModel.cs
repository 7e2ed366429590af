/*
 * Holds one match official's identity, ratings and official-list flags as bindable properties.
 * Every setter goes through Set, which compares the old and new values, stores the new one, raises
 * PropertyChanged under the calling property's name and reports whether anything changed. The
 * three name setters use that result to also announce FullName, since FullName is computed and has
 * no setter of its own.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace FM26Studio.Models
{
    /// <summary>
    /// One match official (344-byte entity) as RefereeMemoryService reads it. Every property raises
    /// PropertyChanged when its value changes: the official editor's steppers and RefereeViewModel's
    /// auto-sync both rely on it.
    /// </summary>
    public class RefereeModel : INotifyPropertyChanged
    {
        private nint _entityBase;
        public nint EntityBase { get => _entityBase; set => Set(ref _entityBase, value); }

        private uint _uniqueId;
        public uint UniqueId { get => _uniqueId; set => Set(ref _uniqueId, value); }

        private string _firstName = string.Empty;
        /// <summary>
        /// Set returns true only on a real change, so assigning the same first name raises neither
        /// FirstName nor FullName.
        /// </summary>
        public string FirstName { get => _firstName; set { if (Set(ref _firstName, value)) OnPropertyChanged(nameof(FullName)); } }

        private string _lastName = string.Empty;
        public string LastName { get => _lastName; set { if (Set(ref _lastName, value)) OnPropertyChanged(nameof(FullName)); } }

        private string _commonName = string.Empty;
        public string CommonName { get => _commonName; set { if (Set(ref _commonName, value)) OnPropertyChanged(nameof(FullName)); } }

        /// <summary>
        /// The common name when there is one, otherwise first and last name.
        /// </summary>
        public string FullName => !string.IsNullOrWhiteSpace(CommonName)
            ? CommonName
            : $"{FirstName} {LastName}".Trim();

        private string _nationality = string.Empty;
        public string Nationality { get => _nationality; set => Set(ref _nationality, value); }

        private string _cityOfBirth = string.Empty;
        public string CityOfBirth { get => _cityOfBirth; set => Set(ref _cityOfBirth, value); }

        /// <summary>
        /// Nothing reads it from the official's entity yet, so it stays empty (unknown).
        /// </summary>
        private string _gender = string.Empty;
        public string Gender { get => _gender; set => Set(ref _gender, value); }

        /// <summary>
        /// Nullable, so null is a valid value; setting null over null raises nothing.
        /// </summary>
        private DateTime? _born;
        public DateTime? Born { get => _born; set => Set(ref _born, value); }

        private int _age;
        /// <summary>
        /// Stored separately from Born: setting Born does not update Age.
        /// </summary>
        public int Age { get => _age; set => Set(ref _age, value); }

        private bool _isActive;
        public bool IsActive { get => _isActive; set => Set(ref _isActive, value); }

        private string _statusText = string.Empty;
        public string StatusText { get => _statusText; set => Set(ref _statusText, value); }

        private int _currentAbility;
        public int CurrentAbility { get => _currentAbility; set => Set(ref _currentAbility, value); }

        private int _potentialAbility;
        public int PotentialAbility { get => _potentialAbility; set => Set(ref _potentialAbility, value); }

        private int _reputation;
        public int Reputation { get => _reputation; set => Set(ref _reputation, value); }

        private byte _allowingFlow;
        /// <summary>
        /// The seven rating bytes are kept as raw values from 0 to 255; nothing here clamps them.
        /// </summary>
        public byte AllowingFlow { get => _allowingFlow; set => Set(ref _allowingFlow, value); }

        private byte _discipline;
        public byte Discipline { get => _discipline; set => Set(ref _discipline, value); }

        private byte _importantMatches;
        public byte ImportantMatches { get => _importantMatches; set => Set(ref _importantMatches, value); }

        private byte _pressure;
        public byte Pressure { get => _pressure; set => Set(ref _pressure, value); }

        private byte _refereeing;
        public byte Refereeing { get => _refereeing; set => Set(ref _refereeing, value); }

        private byte _runningLine;
        public byte RunningLine { get => _runningLine; set => Set(ref _runningLine, value); }

        private byte _timeKeeping;
        public byte TimeKeeping { get => _timeKeeping; set => Set(ref _timeKeeping, value); }

        private bool _isEliteListOfficial;
        public bool IsEliteListOfficial { get => _isEliteListOfficial; set => Set(ref _isEliteListOfficial, value); }

        private bool _isContinentalOfficial;
        public bool IsContinentalOfficial { get => _isContinentalOfficial; set => Set(ref _isContinentalOfficial, value); }

        /// <summary>
        /// Starts as the text None rather than empty.
        /// </summary>
        private string _europeanCategory = "None";
        public string EuropeanCategory { get => _europeanCategory; set => Set(ref _europeanCategory, value); }

        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// Used directly for FullName, which has no backing field to pass through Set.
        /// </summary>
        private void OnPropertyChanged(string name) =>
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));

        /// <summary>
        /// CallerMemberName fills name with the calling property, for example changing Discipline
        /// from 3 to 7 raises Discipline and returns true, while setting 7 over 7 returns false and
        /// raises nothing.
        /// </summary>
        private bool Set<T>(ref T field, T value, [CallerMemberName] string? name = null)
        {
            // The default comparer compares strings by value, and handles nulls and nullable dates
            // without throwing.
            if (EqualityComparer<T>.Default.Equals(field, value)) return false;
            field = value;
            // name is never null here because every caller is a property setter, which supplies
            // its own name.
            OnPropertyChanged(name!);
            return true;
        }
    }
}
