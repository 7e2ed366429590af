/*
 * Edits one staff member's record directly in the attached game process's memory, using the
 * engine's memory reader and writer. The constructor fills the fixed dropdowns first.
 * ResolveAddresses then finds the staff-base, person, contract and job-preference pointers,
 * RegisterAttributes builds the tables that link text boxes to byte offsets, and
 * LoadDataFromMemory reads every field into the controls. Those pointers and tables are shared
 * state: BtnSave_Click walks the same offsets the other way, writing control values back with
 * clamping. Picker, preset and knowledge buttons only change controls or models until Save, while
 * the spoken-language buttons write to memory at once.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using FM26Studio.Core;
using FM26Studio.Models;
using FM26Studio.Services;

namespace FM26Studio.Views;

public partial class StaffEditorView : UserControl
{
    /// <summary>
    /// Supplies the memory accessor and the lookup helpers that every load, save and picker in this
    /// view goes through; none of the offset reads check attachment first, except the language and
    /// city-editor paths.
    /// </summary>
    private readonly GameEngineService _engine;
    /// <summary>
    /// The list entry that opened the editor. Besides its addresses it supplies the UID, name, age,
    /// role, nationality and club name that are shown directly or used as fallbacks when memory
    /// lookups yield nothing.
    /// </summary>
    private readonly StaffMember _staff;

    // Pointers
    private IntPtr _ptrStaff;
    /// <summary>
    /// Set only by ResolveAddresses. Identity, appearance, caps, licence and personality bytes are
    /// read at offsets from the person pointer, while ability, reputation, formations, playing
    /// style and most attributes use the staff-base pointer declared just above.
    /// </summary>
    private IntPtr _ptrPerson;
    /// <summary>
    /// Stays IntPtr.Zero when neither candidate pointer passes the range check; every contract read
    /// and write is then skipped and the role text falls back to the value carried by _staff.
    /// </summary>
    private IntPtr _contractPtr;
    /// <summary>
    /// Zero here disables both loading and saving of the fifteen job-preference bytes, so those
    /// text boxes keep whatever they held before.
    /// </summary>
    private IntPtr _ptrJobPref;

    /// <summary>
    /// Kept so Save can tell whether the licence dropdown was touched. Several raw bytes share one
    /// dropdown index, so without this the exact stored value (for example 254) could not be
    /// written back.
    /// </summary>
    private byte _originalLicenseByte;
    /// <summary>
    /// Static, so it is shared by every editor instance: built from NationDatabase on the first
    /// nationality search and reused afterwards; an empty list is rebuilt on the next click.
    /// </summary>
    private static List<NamedEntity>? _cachedNations;
    /// <summary>
    /// Filled by the memory scan in BtnSearchCity_Click and reused by later editor instances
    /// without rescanning. If the scan finds nothing the list stays empty and the next click scans
    /// again.
    /// </summary>
    private static List<NamedEntity>? _cachedCities;

    /// <summary>
    /// Each entry is a text box, a byte offset, whether the offset is taken from the staff base
    /// (true) or the person (false), and a flag that marks bytes stored at five times the 1-20
    /// display value. Load and save iterate this same list, so one added row makes a new field both
    /// readable and writable.
    /// </summary>
    private readonly List<(TextBox textBox, int offset, bool isStaffBase, bool is50Scale)> _attributeMap = new();
    /// <summary>
    /// Offsets here are relative to _ptrJobPref, one byte per job, read and written as raw 1-20
    /// values.
    /// </summary>
    private readonly List<(TextBox textBox, int offset)> _jobPrefMap = new();

    /// <summary>
    /// Bound to ListCountryKnowledge. The plus, minus and max buttons change Level on these objects
    /// in place; nothing reaches memory until Save passes each entry back to the engine.
    /// </summary>
    private readonly ObservableCollection<StaffCountryKnowledge> _countryKnowledgeList = new();
    /// <summary>
    /// Bound to ListStaffLanguages. Each item carries the EntryAddress that the language buttons
    /// and Save write to.
    /// </summary>
    private readonly ObservableCollection<SpokenLanguageItem> _staffLanguages = new();

    /// <summary>
    /// Stays -1 until a nationality is picked, and Save writes the nationality pointer only when
    /// the id is above 0, so leaving the picker unused leaves memory unchanged. The city id below
    /// follows the same rule.
    /// </summary>
    private int _selectedNationId = -1;
    private int _selectedCityId = -1;

    /// <summary>
    /// Order matters: the dropdowns must be filled before LoadDataFromMemory, because loading
    /// clamps each SelectedIndex against Items.Count and SetFormationValue searches Items.
    /// ResolveAddresses must run before any read, since all reads use its pointers.
    /// </summary>
    public StaffEditorView(GameEngineService engine, StaffMember staff)
    {
        InitializeComponent();
        _engine = engine;
        _staff = staff;

        PopulateAppearanceDropdowns();
        PopulateFormationDropdowns();
        ResolveAddresses();
        RegisterAttributes();
        LoadDataFromMemory();
    }

    /// <summary>
    /// The position of each entry is the raw byte that load selects and save writes. For example, a
    /// stored hair-colour byte of 4 selects "Blonde 2". Skin tone is the exception: it is stored
    /// one-based, so byte 1 is "Skin Tone 1" at index 0.
    /// </summary>
    private void PopulateAppearanceDropdowns()
    {
        CmbEthnicity.Items.Clear();
        string[] ethnicities = new[] { "Northern European", "Mediterranean / Hispanic", "North African / Middle Eastern", "African / Caribbean", "Asian", "South East Asian", "Pacific Islander", "Native American", "Mixed / Other" };
        foreach (var e in ethnicities) CmbEthnicity.Items.Add(e);

        CmbSkinTone.Items.Clear();
        for (int i = 1; i <= 20; i++) CmbSkinTone.Items.Add($"Skin Tone {i}");

        CmbHairLength.Items.Clear();
        string[] hairLengths = new[] { "Bald", "Fuzz", "Short", "Medium", "Long" };
        foreach (var h in hairLengths) CmbHairLength.Items.Add(h);

        CmbHairColour.Items.Clear();
        string[] hairColours = new[] { "Black 1", "Black 2", "Black 3", "Blonde 1", "Blonde 2", "Blonde 3", "Dark Brown 1", "Dark Brown 2", "Dark Brown 3", "Grey 1", "Grey 2", "Grey 3", "Light Brown 1", "Light Brown 2", "Light Brown 3", "Red 1", "Red 2", "Red 3" };
        foreach (var c in hairColours) CmbHairColour.Items.Add(c);

        CmbBodyType.Items.Clear();
        string[] bodyTypes = new[] { "Mesomorph", "Ectomorph", "Ecto-Mesomorph", "Meso-Endomorph", "Endomorph" };
        foreach (var b in bodyTypes) CmbBodyType.Items.Add(b);
    }

    /// <summary>
    /// Each of the eight combos gets its own FormationOption instances built from FormationList, so
    /// SetFormationValue matches entries by Id rather than by object.
    /// </summary>
    private void PopulateFormationDropdowns()
    {
        var combos = new[] { CmbFormPref, CmbFormSecond, CmbFormDef, CmbFormAtt, CmbFormPrefOop, CmbFormSecondOop, CmbFormDefOop, CmbFormAttOop };
        foreach (var cmb in combos)
        {
            cmb.Items.Clear();
            foreach (var (id, name) in FormationList)
                cmb.Items.Add(new FormationOption { Id = id, Name = name });
        }
    }

    /// <summary>
    /// Searches the combo for an option with this Id. An id missing from FormationList, such as 5,
    /// is appended as "Formation #5" and selected, so a value read from memory still shows and is
    /// written back unchanged on Save. The entry is added only to this combo, and a later reload
    /// finds it again instead of adding a copy.
    /// </summary>
    private void SetFormationValue(ComboBox cmb, byte id)
    {
        foreach (var item in cmb.Items)
        {
            if (item is FormationOption f && f.Id == id)
            {
                cmb.SelectedItem = f;
                return;
            }
        }
        // If not found, add it as a custom entry
        var custom = new FormationOption { Id = id, Name = id == 0 ? "Not set" : $"Formation #{id}" };
        cmb.Items.Add(custom);
        cmb.SelectedItem = custom;
    }

    /// <summary>
    /// Resolves a byte in this order: selected option; blank text gives 0; a plain number with an
    /// optional leading '#' ("#12" gives 12); a number inside the last parentheses ("Custom (41)"
    /// gives 41); then a formation name. Text that parses to more than 255 fails the byte parse and
    /// falls through to the name match, ending at 0.
    /// </summary>
    private byte GetFormationValue(ComboBox cmb)
    {
        if (cmb.SelectedItem is FormationOption f) return f.Id;
        // Also accept whatever the user typed into an editable combo (e.g. "4-4-2", "#3", "3", blank)
        string txt = (cmb.Text ?? string.Empty).Trim();
        if (string.IsNullOrEmpty(txt)) return 0;
        if (byte.TryParse(txt.TrimStart('#'), out byte typed)) return typed;
        int open = txt.LastIndexOf('(');
        int close = txt.LastIndexOf(')');
        if (open >= 0 && close > open && byte.TryParse(txt.Substring(open + 1, close - open - 1).Trim(), out byte parsed))
            return parsed;
        // Matches when the text equals a name or starts with one. The first entry in list order
        // wins, so text such as "4-4-2 custom" returns 3.
        var byName = FormationList.FirstOrDefault(f => f.Name.Equals(txt, StringComparison.OrdinalIgnoreCase) || txt.StartsWith(f.Name, StringComparison.OrdinalIgnoreCase));
        // When nothing matches, FirstOrDefault on the value tuple returns (0, null). A real match
        // always has a non-null Name, so even a match on "Not set" correctly returns 0 here.
        if (byName.Id != 0 || byName.Name != null) return byName.Id;
        return 0;
    }

    /// <summary>
    /// Copies the four in-possession choices into the out-of-possession combos through
    /// GetFormationValue, so typed text copies too; only the controls change until Save.
    /// </summary>
    private void BtnCopyInPossession_Click(object sender, RoutedEventArgs e)
    {
        SetFormationValue(CmbFormPrefOop, GetFormationValue(CmbFormPref));
        SetFormationValue(CmbFormSecondOop, GetFormationValue(CmbFormSecond));
        SetFormationValue(CmbFormDefOop, GetFormationValue(CmbFormDef));
        SetFormationValue(CmbFormAttOop, GetFormationValue(CmbFormAtt));
    }

    /// <summary>
    /// Decides which of the two addresses holds the person record by checking that the upper 16
    /// bits of the value at +136 fall within 1920-2026. LoadDataFromMemory reads that same field as
    /// the birth date. In each corrected layout the person record sits 256 bytes above the staff
    /// base. The contract and job-preference pointers are then read from the person first and from
    /// the staff base second.
    /// </summary>
    private void ResolveAddresses()
    {
        if (_staff.StaffBaseAddress != IntPtr.Zero && _staff.PersonAddress != IntPtr.Zero)
        {
            _ptrStaff = _staff.StaffBaseAddress;
            _ptrPerson = _staff.PersonAddress;

            // SAFETY: Verify person pointer layout sanity. If the layout is flipped (Person at 0), fix assignments
            uint wdPerson = _engine.Memory.ReadU32(_ptrPerson + 136) >> 16;
            if (wdPerson < 1920 || wdPerson > 2026)
            {
                uint wdStaff = _engine.Memory.ReadU32(_ptrStaff + 136) >> 16;
                if (wdStaff >= 1920 && wdStaff <= 2026)
                {
                    // Layout is Person at 0, Staff Base at -256
                    _ptrPerson = _ptrStaff;
                    // The person pointer must be copied before this line overwrites _ptrStaff, or
                    // both would end up 256 bytes too low.
                    _ptrStaff = _ptrStaff - 256;
                }
                else
                {
                    // Try shifting Person offset to +256 if base at 0
                    uint wdStaffShifted = _engine.Memory.ReadU32(_ptrStaff + 256 + 136) >> 16;
                    // Used when neither given address passes as a person record but the address
                    // 256 bytes above the staff base does. If this probe also fails, both supplied
                    // pointers are kept unverified.
                    if (wdStaffShifted >= 1920 && wdStaffShifted <= 2026)
                    {
                        _ptrPerson = _ptrStaff + 256;
                    }
                }
            }
        }
        else
        {
            // Fallback for direct search results lacking offsets
            IntPtr baseAddr = _staff.Address;
            // Used when _staff lacks either address, so both layouts around _staff.Address are
            // probed. The +256 layout is checked first and therefore wins when both pass.
            uint workingDaysAt256 = _engine.Memory.ReadU32(baseAddr + 256 + 136) >> 16;
            uint workingDaysAt0 = _engine.Memory.ReadU32(baseAddr + 136) >> 16;

            if (workingDaysAt256 >= 1920 && workingDaysAt256 <= 2026)
            {
                _ptrStaff = baseAddr;
                _ptrPerson = baseAddr + 256;
            }
            else if (workingDaysAt0 >= 1920 && workingDaysAt0 <= 2026)
            {
                _ptrPerson = baseAddr;
                _ptrStaff = baseAddr - 256;
            }
            else
            {
                // Neither probe passed, so the +256 layout is assumed without verification.
                _ptrStaff = baseAddr;
                _ptrPerson = baseAddr + 256;
            }
        }

        // Resolve contract pointer (Person first, then Staff Base)
        ulong contractAddr = _engine.Memory.ReadU64(_ptrPerson + 168);
        // 0x10000-0x7FFFFFFFFFFF is the window of values accepted as pointers before following
        // them; most pointer reads in this view use the same bounds. A value outside it from the
        // person record causes a second try at the same offset from the staff base.
        if (contractAddr < 0x10000 || contractAddr > 0x7FFFFFFFFFFF)
        {
            contractAddr = _engine.Memory.ReadU64(_ptrStaff + 168);
        }
        // Falls back to IntPtr.Zero when both candidates fail, which every contract access checks
        // before use.
        _contractPtr = (contractAddr >= 0x10000 && contractAddr <= 0x7FFFFFFFFFFF) ? (IntPtr)contractAddr : IntPtr.Zero;

        // Same two-step lookup as the contract pointer, at offset 208.
        ulong jobPrefAddr = _engine.Memory.ReadU64(_ptrPerson + 208);
        if (jobPrefAddr < 0x10000 || jobPrefAddr > 0x7FFFFFFFFFFF)
        {
            jobPrefAddr = _engine.Memory.ReadU64(_ptrStaff + 208);
        }
        _ptrJobPref = (jobPrefAddr >= 0x10000 && jobPrefAddr <= 0x7FFFFFFFFFFF) ? (IntPtr)jobPrefAddr : IntPtr.Zero;
    }

    private void RegisterAttributes()
    {
        // Clearing both lists first means a second call rebuilds them instead of duplicating every
        // row.
        _attributeMap.Clear();
        // Staff Base Attributes (0-20)
        _attributeMap.Add((Attr_Goalkeeping, 43, true, true));
        _attributeMap.Add((Attr_Attacking, 50, true, true));
        _attributeMap.Add((Attr_Defending, 51, true, true));
        _attributeMap.Add((Attr_Fitness, 52, true, true));
        _attributeMap.Add((Attr_Possession, 53, true, true));
        _attributeMap.Add((Attr_Technical, 54, true, true));
        _attributeMap.Add((Attr_Tactical, 55, true, true));
        _attributeMap.Add((Attr_SetPieces, 67, true, true));
        // Youngsters at 28 and Authority at 20 are stored raw (flag false), although they are
        // grouped with the scaled staff-base values, so they are shown and written unchanged in
        // 1-20.
        _attributeMap.Add((Attr_Youngsters, 28, true, false));
        _attributeMap.Add((Attr_Determination, 29, true, true));
        _attributeMap.Add((Attr_PeopleManagement, 46, true, true));
        _attributeMap.Add((Attr_Motivating, 47, true, true));
        _attributeMap.Add((Attr_Authority, 20, true, false));

        // General Person Personality Attributes (0-20)
        _attributeMap.Add((Attr_Adaptability, 112, false, false));
        _attributeMap.Add((Attr_Ambition, 113, false, false));
        _attributeMap.Add((Attr_Loyalty, 114, false, false));
        _attributeMap.Add((Attr_Pressure, 115, false, false));
        _attributeMap.Add((Attr_Professionalism, 116, false, false));
        _attributeMap.Add((Attr_Sportsmanship, 117, false, false));
        _attributeMap.Add((Attr_Temperament, 118, false, false));
        _attributeMap.Add((Attr_Controversy, 119, false, false));

        // Staff Stats (0-20)
        _attributeMap.Add((Attr_JPA, 44, true, true));
        _attributeMap.Add((Attr_JPP, 45, true, true));
        _attributeMap.Add((Attr_TacticalKnowledge, 49, true, true));
        _attributeMap.Add((Attr_AnalysingData, 60, true, true));
        _attributeMap.Add((Attr_Negotiating, 65, true, true));
        _attributeMap.Add((Attr_JSA, 66, true, true));
        _attributeMap.Add((Attr_Physio, 48, true, true));
        _attributeMap.Add((Attr_SportsScience, 63, true, true));

        // Playing Styles (0-20)
        _attributeMap.Add((Attr_TacAttacking, 16, true, false));
        _attributeMap.Add((Attr_Depth, 18, true, false));
        _attributeMap.Add((Attr_DefensiveLine, 35, true, false));
        _attributeMap.Add((Attr_Directness, 19, true, false));
        _attributeMap.Add((Attr_Dirtiness, 56, true, true));
        _attributeMap.Add((Attr_Eccentricity, 64, true, true));
        _attributeMap.Add((Attr_Fluidity, 36, true, false));
        _attributeMap.Add((Attr_Flexibility, 37, true, false));
        _attributeMap.Add((Attr_FreeRoles, 21, true, false));
        _attributeMap.Add((Attr_Marking, 23, true, false));
        _attributeMap.Add((Attr_Offside, 24, true, false));
        _attributeMap.Add((Attr_Pressing, 26, true, false));
        _attributeMap.Add((Attr_SittingBack, 32, true, false));
        _attributeMap.Add((Attr_Tempo, 40, true, false));
        _attributeMap.Add((Attr_Playmaker, 33, true, false));
        _attributeMap.Add((Attr_Substitutions, 34, true, false));
        _attributeMap.Add((Attr_Width, 41, true, false));
        _attributeMap.Add((Attr_BuyingPlayers, 30, true, false));
        _attributeMap.Add((Attr_HardnessTraining, 38, true, false));
        _attributeMap.Add((Attr_MindGames, 31, true, false));
        _attributeMap.Add((Attr_SquadRotation, 39, true, false));
        _attributeMap.Add((Attr_Versatility, 59, true, true));
        _attributeMap.Add((Attr_Business, 17, true, false));
        _attributeMap.Add((Attr_Interference, 22, true, false));
        _attributeMap.Add((Attr_Patience, 25, true, false));
        _attributeMap.Add((Attr_Resources, 27, true, false));

        // Job Preferences (0-20)
        _jobPrefMap.Clear();
        _jobPrefMap.Add((Job_Manager, 0));
        _jobPrefMap.Add((Job_AssistantManager, 1));
        _jobPrefMap.Add((Job_Coach, 2));
        _jobPrefMap.Add((Job_Physio, 3));
        _jobPrefMap.Add((Job_Scout, 4));
        _jobPrefMap.Add((Job_GkCoach, 5));
        _jobPrefMap.Add((Job_FitnessCoach, 6));
        _jobPrefMap.Add((Job_SetPieceCoach, 7));
        _jobPrefMap.Add((Job_Chairman, 8));
        _jobPrefMap.Add((Job_DoF, 9));
        _jobPrefMap.Add((Job_HoYD, 10));
        _jobPrefMap.Add((Job_LoanManager, 11));
        _jobPrefMap.Add((Job_DataAnalyst, 12));
        _jobPrefMap.Add((Job_SportsScientist, 13));
        _jobPrefMap.Add((Job_TechDirector, 14));
    }

    /// <summary>
    /// Public and callable again (Reload does so). It reuses the pointers found at construction
    /// without re-running ResolveAddresses, and it overwrites every control, so unsaved edits in
    /// the view are lost.
    /// </summary>
    public void LoadDataFromMemory()
    {
        var mem = _engine.Memory;

        // Identity
        TxtUid.Text = _staff.Uid.ToString();
        // This is the same field ResolveAddresses used to validate the person pointer.
        uint birthDate = mem.ReadU32(_ptrPerson + 136);
        DpBirthDate.SelectedDate = FmDateHelper.ToDateTime(birthDate);

        uint joinedDate = mem.ReadU32(_ptrPerson + 284);
        DpJoinedDate.SelectedDate = FmDateHelper.ToDateTime(joinedDate);

        // Sex & Retire Flags
        byte flags = mem.ReadU8(_ptrPerson + 25);
        ChkFemale.IsChecked = (flags & 16) != 0;
        ChkRetireClub.IsChecked = (flags & 64) != 0;

        // Birth Place
        ulong birthCityAddr = mem.ReadU64(_ptrPerson + 128);
        if (birthCityAddr >= 0x10000 && birthCityAddr <= 0x7FFFFFFFFFFF)
        {
            string? cityName = ResolveCityName((IntPtr)birthCityAddr);
            TxtBirthPlace.Text = !string.IsNullOrEmpty(cityName) ? cityName : $"0x{birthCityAddr:X}";
        }
        else
        {
            TxtBirthPlace.Text = "None";
        }

        // Appearance
        byte bodyType = mem.ReadU8(_ptrPerson + 141);
        CmbEthnicity.SelectedIndex = Math.Clamp(bodyType, 0, CmbEthnicity.Items.Count - 1);

        byte hairColour = mem.ReadU8(_ptrPerson + 142);
        CmbHairColour.SelectedIndex = Math.Clamp(hairColour, 0, CmbHairColour.Items.Count - 1);

        byte hairDressing = mem.ReadU8(_ptrPerson + 143);
        CmbHairLength.SelectedIndex = Math.Clamp(hairDressing, 0, CmbHairLength.Items.Count - 1);

        byte skinTone = mem.ReadU8(_ptrPerson + 144);
        // A stored 0 and a stored 1 both select index 0, and Save writes index + 1, so a stored 0
        // becomes 1 after saving.
        int skinIndex = skinTone > 0 ? skinTone - 1 : 0;
        CmbSkinTone.SelectedIndex = Math.Clamp(skinIndex, 0, CmbSkinTone.Items.Count - 1);

        byte bodyBuild = mem.ReadU8(_ptrPerson + 145);
        CmbBodyType.SelectedIndex = Math.Clamp((int)bodyBuild, 0, CmbBodyType.Items.Count - 1);

        // Caps
        TxtIntApps.Text = mem.ReadU8(_ptrPerson + 308).ToString();
        TxtIntGoals.Text = mem.ReadU8(_ptrPerson + 310).ToString();
        TxtYouthApps.Text = mem.ReadU8(_ptrPerson + 312).ToString();
        TxtYouthGoals.Text = mem.ReadU8(_ptrPerson + 314).ToString();

        // Playing Style
        byte stylePlay = mem.ReadU8(_ptrStaff + 233);
        TxtCoachingStyle.Text = stylePlay.ToString();

        // Header & Computed Properties
        TxtStaffName.Text = _staff.FullName;
        TxtAddressHex.Text = $"0x{_ptrStaff.ToInt64():X}";
        TxtAge.Text = _staff.Age.ToString();

        // Nationality (supports dual nationalities)
        var nats = _engine.ReadAllPersonNationalities(_ptrPerson);
        string firstNat = nats.Count > 0 ? nats[0].Name : _staff.Nationality;
        TxtNation.Text = nats.Count > 0 ? string.Join(", ", nats.Select(n => n.Name)) : _staff.Nationality;

        // Flags
        var staffFlag = FlagService.GetFlag(firstNat, 0u);
        if (ImgStaffHeaderFlag != null)
        {
            ImgStaffHeaderFlag.Source = staffFlag;
            if (BorderStaffHeaderFlag != null)
                BorderStaffHeaderFlag.Visibility = staffFlag != null
                    ? Visibility.Visible
                    : Visibility.Collapsed;
        }
        if (ImgStaffNationFlag != null)
        {
            ImgStaffNationFlag.Source = staffFlag;
            if (BorderStaffNationFlag != null)
                BorderStaffNationFlag.Visibility = staffFlag != null
                    ? Visibility.Visible
                    : Visibility.Collapsed;
        }

        // Ability (CA and PA are attributes of the Staff Base, NOT the Person!)
        ushort ca = mem.ReadU16(_ptrStaff + 218);
        TxtCA.Text = (ca <= 200 ? ca : (ushort)0).ToString();

        ushort pa = mem.ReadU16(_ptrStaff + 220);
        TxtPA.Text = (pa <= 200 ? pa : (ushort)0).ToString();

        // Ensure roles combo box is populated
        if (CmbRole.Items.Count == 0)
        {
            string[] roles = new[] { "Manager", "Assistant Manager", "Coach", "Physio", "Scout", "GK Coach", "Fitness Coach", "Set Piece Coach", "Director of Football", "Head of Youth Dev", "Loan Manager", "Data Analyst", "Sports Scientist", "Technical Director" };
            foreach (var role in roles) CmbRole.Items.Add(role);
        }

        // Role
        string roleStr = _staff.Role;
        if (_contractPtr != IntPtr.Zero)
        {
            string resolvedRole = FMNameResolver.ResolveStaffRole(mem.ReadU8(_contractPtr + 38));
            if (!resolvedRole.StartsWith("Staff Role") && resolvedRole != "-")
            {
                roleStr = resolvedRole;
            }
        }
        CmbRole.Text = roleStr;

        // Reputation (Home, Current and World, all capped at 10,000)
        ushort homeRep = mem.ReadU16(_ptrStaff + 212);
        ushort curRep = mem.ReadU16(_ptrStaff + 214);
        ushort worldRep = mem.ReadU16(_ptrStaff + 216);

        // SAFETY CHECK: If the current rep slot holds a small value (0-20) but home rep is large, show home rep instead
        if (curRep <= 20 && homeRep > 20)
        {
            curRep = homeRep;
        }

        // Values above 10,000 are shown as 0, and Save writes them back as 0 after clamping.
        TxtCurRep.Text = (curRep <= 10000 ? curRep : (ushort)0).ToString();
        TxtHomeRep.Text = (homeRep <= 10000 ? homeRep : (ushort)0).ToString();
        TxtWorldRep.Text = (worldRep <= 10000 ? worldRep : (ushort)0).ToString();

        // License & Level
        _originalLicenseByte = mem.ReadU8(_ptrPerson + 316);
        CmbLicense.SelectedIndex = GetLicenseIndex(_originalLicenseByte);

        if (_originalLicenseByte >= 249)
        {
            string? sl = _originalLicenseByte switch
            {
                255 => "Continental Pro License",
                254 => "Continental A License",
                253 => "Continental B License",
                252 => "Continental C License",
                251 => "National A License",
                250 => "National B License",
                249 => "National C License",
                _   => null
            };
            if (!string.IsNullOrEmpty(sl))
            {
                TxtLicenseStudyStatus.Text = $"Active Study: {sl}";
                TxtLicenseStudyStatus.Visibility = Visibility.Visible;
            }
            else
            {
                TxtLicenseStudyStatus.Visibility = Visibility.Collapsed;
            }
        }
        else
        {
            TxtLicenseStudyStatus.Visibility = Visibility.Collapsed;
        }

        // Contract
        if (_contractPtr != IntPtr.Zero)
        {
            byte contractType = mem.ReadU8(_contractPtr + 195);
            CmbContractType.SelectedIndex = Math.Clamp((int)contractType, 0, CmbContractType.Items.Count - 1);

            uint wage = mem.ReadU32(_contractPtr + 32);
            // N0 adds group separators for the current culture; Save strips both ',' and '.'
            // before parsing, so "12,500" goes back as 12500.
            TxtWage.Text = wage.ToString("N0");

            uint signedDate = mem.ReadU32(_contractPtr + 76);
            DpSignedDate.SelectedDate = FmDateHelper.ToDateTime(signedDate);

            uint startDate = mem.ReadU32(_contractPtr + 68);
            uint expDate = mem.ReadU32(_contractPtr + 72);

            DpStartDate.SelectedDate = FmDateHelper.ToDateTime(startDate);
            DpExpiresDate.SelectedDate = FmDateHelper.ToDateTime(expDate);
        }

        // Populate all Attributes (shown on a 1-20 scale)
        foreach (var (textBox, offset, isStaffBase, is50Scale) in _attributeMap)
        {
            IntPtr targetPtr = isStaffBase ? _ptrStaff : _ptrPerson;
            byte val = mem.ReadU8(targetPtr + offset);
            int starVal = is50Scale ? Math.Clamp((int)Math.Round(val / 5.0, MidpointRounding.AwayFromZero), 1, 20) : val;
            textBox.Text = starVal.ToString();
        }

        // Populate all Job Preferences
        if (_ptrJobPref != IntPtr.Zero)
        {
            foreach (var (textBox, offset) in _jobPrefMap)
            {
                byte val = mem.ReadU8(_ptrJobPref + offset);
                textBox.Text = val.ToString();
            }
        }

        // Human Manager Characteristics Visibility
        bool isHumanManager = _engine.IsHumanManager(_ptrPerson) || _engine.IsHumanManager(_ptrStaff);
        PanelHumanManagerOnly.Visibility = isHumanManager ? Visibility.Visible : Visibility.Collapsed;

        if (isHumanManager && _ptrStaff != IntPtr.Zero)
        {
            // These characteristic bytes at 1084-1090 are shown raw; Save clamps them to 0-100,
            // matching the range of the characteristic plus and minus buttons.
            Char_ManagingFinances.Text = mem.ReadU8(_ptrStaff + 1084).ToString();
            Char_HandlingTeamDiscipline.Text = mem.ReadU8(_ptrStaff + 1085).ToString();
            Char_LoyaltyToPlayers.Text = mem.ReadU8(_ptrStaff + 1086).ToString();
            Char_TacticalConsistency.Text = mem.ReadU8(_ptrStaff + 1087).ToString();
            Char_DomesticPlayerBias.Text = mem.ReadU8(_ptrStaff + 1088).ToString();
            Char_HandsOnApproach.Text = mem.ReadU8(_ptrStaff + 1089).ToString();
            Char_MediaHandling.Text = mem.ReadU8(_ptrStaff + 1090).ToString();

            // Only bit 1 of +1028 and bit 2 of +1029 are shown, and Save changes only those bits.
            byte flag1028 = mem.ReadU8(_ptrStaff + 1028);
            ChkAllPlayersInterested.IsChecked = (flag1028 & 1) != 0;

            byte flag1029 = mem.ReadU8(_ptrStaff + 1029);
            ChkSquadNumbersAnytime.IsChecked = (flag1029 & 2) != 0;
        }

        // Populate all Preferred Formations (Staff Base, 0 = Not set)
        if (_ptrStaff != IntPtr.Zero)
        {
            SetFormationValue(CmbFormPref, mem.ReadU8(_ptrStaff + 223));
            SetFormationValue(CmbFormSecond, mem.ReadU8(_ptrStaff + 224));
            SetFormationValue(CmbFormDef, mem.ReadU8(_ptrStaff + 225));
            SetFormationValue(CmbFormAtt, mem.ReadU8(_ptrStaff + 226));

            SetFormationValue(CmbFormPrefOop, mem.ReadU8(_ptrStaff + 227));
            SetFormationValue(CmbFormSecondOop, mem.ReadU8(_ptrStaff + 228));
            SetFormationValue(CmbFormDefOop, mem.ReadU8(_ptrStaff + 229));
            SetFormationValue(CmbFormAttOop, mem.ReadU8(_ptrStaff + 230));

            // Populate country knowledge
            _countryKnowledgeList.Clear();
            var knowledgeEntries = _engine.ReadStaffCountryKnowledge(_ptrStaff, _ptrPerson);
            foreach (var k in knowledgeEntries)
            {
                _countryKnowledgeList.Add(k);
            }
            ListCountryKnowledge.ItemsSource = _countryKnowledgeList;
            TxtNoKnowledge.Visibility = _countryKnowledgeList.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
        }

        // Populate spoken languages
        LoadStaffSpokenLanguages();
    }

    /// <summary>
    /// The city object holds, at +24, a pointer to a length-prefixed string: a 4-byte length
    /// followed by UTF-8 bytes. Only lengths 1-64 are read. Any exception is swallowed and null
    /// returned, so the caller shows the hex address instead.
    /// </summary>
    private string? ResolveCityName(IntPtr cityPtr)
    {
        try
        {
            var mem = _engine.Memory;
            ulong namePtr = mem.ReadU64(cityPtr + 24);
            if (namePtr >= 0x10000 && namePtr <= 0x7FFFFFFFFFFF)
            {
                uint strLen = mem.ReadU32((IntPtr)namePtr);
                if (strLen > 0 && strLen <= 64)
                {
                    byte[] raw = mem.ReadBytes((IntPtr)namePtr + 4, (int)strLen);
                    if (raw != null && raw.Length > 0)
                        return System.Text.Encoding.UTF8.GetString(raw).Trim();
                }
            }
        }
        catch { }
        return null;
    }

    /// <summary>
    /// Accepts bytes up to the first NUL or the first character that is not a letter, space,
    /// hyphen, apostrophe or period, and needs at least two accepted characters. For example,
    /// "O'Neil\0" gives "O'Neil", while "A1" stops after one character and gives null.
    /// </summary>
    private string? ParseCleanAscii(byte[] raw)
    {
        if (raw == null || raw.Length == 0) return null;
        int len = 0;
        for (; len < raw.Length && raw[len] != 0; len++)
        {
            byte c = raw[len];
            if (!((c >= (byte)'A' && c <= (byte)'Z') || (c >= (byte)'a' && c <= (byte)'z') ||
                  c == (byte)' ' || c == (byte)'-' || c == (byte)'\'' || c == (byte)'.'))
                break;
        }
        if (len < 2) return null;
        return System.Text.Encoding.ASCII.GetString(raw, 0, len).Trim();
    }

    /// <summary>
    /// Mirrors LoadDataFromMemory offset by offset. Each field is written only if its control holds
    /// a parsable value, so text that fails to parse leaves that memory field as it was. Writes
    /// happen one by one in section order, and the confirmation message follows them.
    /// </summary>
    private void BtnSave_Click(object sender, RoutedEventArgs e)
    {
        var mem = _engine.Memory;

        // 1. Identity
        if (DpBirthDate.SelectedDate.HasValue)
        {
            uint fm = FmDateHelper.ToFmDate(DpBirthDate.SelectedDate.Value);
            mem.WriteU32(_ptrPerson + 136, fm);
        }
        if (DpJoinedDate.SelectedDate.HasValue)
        {
            uint fm = FmDateHelper.ToFmDate(DpJoinedDate.SelectedDate.Value);
            mem.WriteU32(_ptrPerson + 284, fm);
        }
        // The birth year at +786 is derived from the age box rather than from the birth-date
        // picker; for example, age 45 writes 1981. It is written after, and independently of, the
        // full birth date at +136.
        if (int.TryParse(TxtAge.Text, out int age) && age > 0)
        {
            // Birth Year = 2026 - Age
            ushort birthYear = (ushort)(2026 - age);
            mem.WriteU16(_ptrPerson + 786, birthYear);
        }

        // 1b. Nationality (preserves dual nationalities — only writes first entry pointer)
        if (_selectedNationId > 0)
        {
            ulong newNatEntity = _engine.FindNationEntityPointer((uint)_selectedNationId);
            if (newNatEntity >= 0x10000 && newNatEntity <= 0x7FFFFFFFFFFF)
                mem.WriteU64(_ptrPerson + 104, newNatEntity);
        }

        // 1c. City of Birth
        if (_selectedCityId > 0)
        {
            ulong newCityEntity = _engine.FindCityEntityPointer((uint)_selectedCityId);
            if (newCityEntity >= 0x10000 && newCityEntity <= 0x7FFFFFFFFFFF)
                mem.WriteU64(_ptrPerson + 128, newCityEntity);
        }

        // 2. Flags
        byte flags = mem.ReadU8(_ptrPerson + 25);
        if (ChkFemale.IsChecked == true) flags |= 16;
        else flags &= unchecked((byte)(~16));

        if (ChkRetireClub.IsChecked == true) flags |= 64;
        else flags &= unchecked((byte)(~64));
        mem.WriteU8(_ptrPerson + 25, flags);

        // 3. Appearance
        if (CmbEthnicity.SelectedIndex >= 0) mem.WriteU8(_ptrPerson + 141, (byte)CmbEthnicity.SelectedIndex);
        if (CmbHairColour.SelectedIndex >= 0) mem.WriteU8(_ptrPerson + 142, (byte)CmbHairColour.SelectedIndex);
        if (CmbHairLength.SelectedIndex >= 0) mem.WriteU8(_ptrPerson + 143, (byte)CmbHairLength.SelectedIndex);
        if (CmbSkinTone.SelectedIndex >= 0) mem.WriteU8(_ptrPerson + 144, (byte)(CmbSkinTone.SelectedIndex + 1));
        if (CmbBodyType.SelectedIndex >= 0) mem.WriteU8(_ptrPerson + 145, (byte)CmbBodyType.SelectedIndex);

        // A byte parse means anything above 255 or non-numeric is skipped rather than written.
        if (byte.TryParse(TxtIntApps.Text, out byte ia)) mem.WriteU8(_ptrPerson + 308, ia);
        if (byte.TryParse(TxtIntGoals.Text, out byte ig)) mem.WriteU8(_ptrPerson + 310, ig);
        if (byte.TryParse(TxtYouthApps.Text, out byte ya)) mem.WriteU8(_ptrPerson + 312, ya);
        if (byte.TryParse(TxtYouthGoals.Text, out byte yg)) mem.WriteU8(_ptrPerson + 314, yg);

        // 4. Playing Style
        if (byte.TryParse(TxtCoachingStyle.Text, out byte styleId)) mem.WriteU8(_ptrStaff + 233, styleId);

        // 5. Ability
        if (ushort.TryParse(TxtCA.Text, out ushort ca)) mem.WriteU16(_ptrStaff + 218, Math.Clamp(ca, (ushort)1, (ushort)200));
        if (ushort.TryParse(TxtPA.Text, out ushort pa)) mem.WriteU16(_ptrStaff + 220, Math.Clamp(pa, (ushort)1, (ushort)200));

        // 6. Reputation (3-Tier Reputation: Current, Home, and World capped at 10,000!)
        if (ushort.TryParse(TxtCurRep.Text, out ushort cr)) mem.WriteU16(_ptrStaff + 214, Math.Clamp(cr, (ushort)0, (ushort)10000));
        if (ushort.TryParse(TxtHomeRep.Text, out ushort hr)) mem.WriteU16(_ptrStaff + 212, Math.Clamp(hr, (ushort)0, (ushort)10000));
        if (ushort.TryParse(TxtWorldRep.Text, out ushort wr)) mem.WriteU16(_ptrStaff + 216, Math.Clamp(wr, (ushort)0, (ushort)10000));

        // 7. License (preserve original byte if user didn't change the dropdown)
        if (CmbLicense.SelectedIndex >= 0)
        {
            int originalIndex = GetLicenseIndex(_originalLicenseByte);
            if (CmbLicense.SelectedIndex == originalIndex)
            {
                // User didn't change the license — write back the original byte exactly (preserves e.g. 255/254/253)
                mem.WriteU8(_ptrPerson + 316, _originalLicenseByte);
            }
            else
            {
                // User explicitly changed the license
                mem.WriteU8(_ptrPerson + 316, GetLicenseByte(CmbLicense.SelectedIndex));
            }
        }

        // 8. Contract
        if (_contractPtr != IntPtr.Zero)
        {
            if (CmbContractType.SelectedIndex >= 0) mem.WriteU8(_contractPtr + 195, (byte)CmbContractType.SelectedIndex);

            byte roleId;
            
            // Map the role text to the game's role id
            roleId = CmbRole.Text switch
            {
                "Manager" => 1,
                "Assistant Manager" => 20,
                "Coach" => 2,
                "First Team Coach" => 16,
                "Physio" => 12,
                "Scout" => 14,
                "GK Coach" => 34,
                "Fitness Coach" => 26,
                "Director of Football" => 10,
                "Head of Youth Dev" => 64,
                "Technical Director" => 88,
                "Data Analyst" => 60,
                "Sports Scientist" => 48,
                _ => 0
            };
            if (roleId != 0) mem.WriteU8(_contractPtr + 38, roleId);

            // Separators are stripped to undo the N0 formatting from load; text that still fails
            // to parse as a uint leaves the wage unchanged.
            if (uint.TryParse(TxtWage.Text.Replace(",", "").Replace(".", "").Trim(), out uint wage))
            {
                mem.WriteU32(_contractPtr + 32, wage);
            }

            if (DpSignedDate.SelectedDate.HasValue)
            {
                mem.WriteU32(_contractPtr + 76, FmDateHelper.ToFmDate(DpSignedDate.SelectedDate.Value));
            }
            if (DpStartDate.SelectedDate.HasValue)
            {
                mem.WriteU32(_contractPtr + 68, FmDateHelper.ToFmDate(DpStartDate.SelectedDate.Value));
            }
            if (DpExpiresDate.SelectedDate.HasValue)
            {
                mem.WriteU32(_contractPtr + 72, FmDateHelper.ToFmDate(DpExpiresDate.SelectedDate.Value));
            }
        }

        // 9. Attributes (Save back 1-20 scale safely!)
        foreach (var (textBox, offset, isStaffBase, is50Scale) in _attributeMap)
        {
            if (byte.TryParse(textBox.Text, out byte val))
            {
                byte reconstructed = Math.Clamp(val, (byte)1, (byte)20);
                byte gameValueToWrite = is50Scale ? (byte)Math.Clamp(reconstructed * 5, 1, 100) : reconstructed;

                IntPtr targetPtr = isStaffBase ? _ptrStaff : _ptrPerson;
                mem.WriteU8(targetPtr + offset, gameValueToWrite);
            }
        }

        // 10. Job Preferences (Save back 1-20 scale safely!)
        if (_ptrJobPref != IntPtr.Zero)
        {
            foreach (var (textBox, offset) in _jobPrefMap)
            {
                if (byte.TryParse(textBox.Text, out byte val))
                {
                    byte reconstructedStars = Math.Clamp(val, (byte)1, (byte)20);
                    mem.WriteU8(_ptrJobPref + offset, reconstructedStars);
                }
            }
        }

        // 11. Human Manager Characteristics & Preferences
        if (_ptrStaff != IntPtr.Zero)
        {
            // Re-checked at save time so that characteristic and flag writes happen only for
            // records the engine recognises as human managers.
            bool isHum = _engine.IsHumanManager(_ptrPerson) || _engine.IsHumanManager(_ptrStaff);
            if (isHum)
            {
                // The byte parse already limits input to 0-255, and the clamp narrows that to
                // 0-100.
                void WriteCharPreference(TextBox box, int offset)
                {
                    if (byte.TryParse(box.Text.Trim(), out byte val))
                        mem.WriteU8(_ptrStaff + offset, Math.Clamp(val, (byte)0, (byte)100));
                }

                WriteCharPreference(Char_ManagingFinances, 1084);
                WriteCharPreference(Char_HandlingTeamDiscipline, 1085);
                WriteCharPreference(Char_LoyaltyToPlayers, 1086);
                WriteCharPreference(Char_TacticalConsistency, 1087);
                WriteCharPreference(Char_DomesticPlayerBias, 1088);
                WriteCharPreference(Char_HandsOnApproach, 1089);
                WriteCharPreference(Char_MediaHandling, 1090);

                // 1028 Flags
                byte flag1028 = mem.ReadU8(_ptrStaff + 1028);
                if (ChkAllPlayersInterested.IsChecked == true) flag1028 |= 1;
                else flag1028 &= unchecked((byte)(~1));
                mem.WriteU8(_ptrStaff + 1028, flag1028);

                // 1029 Flags
                byte flag1029 = mem.ReadU8(_ptrStaff + 1029);
                if (ChkSquadNumbersAnytime.IsChecked == true) flag1029 |= 2;
                else flag1029 &= unchecked((byte)(~2));
                mem.WriteU8(_ptrStaff + 1029, flag1029);
            }
        }

        // Save Preferred Formations
        if (_ptrStaff != IntPtr.Zero)
        {
            // Each combo is resolved through GetFormationValue, so a typed or unknown entry still
            // yields a byte; unreadable text writes 0.
            mem.WriteU8(_ptrStaff + 223, GetFormationValue(CmbFormPref));
            mem.WriteU8(_ptrStaff + 224, GetFormationValue(CmbFormSecond));
            mem.WriteU8(_ptrStaff + 225, GetFormationValue(CmbFormDef));
            mem.WriteU8(_ptrStaff + 226, GetFormationValue(CmbFormAtt));

            mem.WriteU8(_ptrStaff + 227, GetFormationValue(CmbFormPrefOop));
            mem.WriteU8(_ptrStaff + 228, GetFormationValue(CmbFormSecondOop));
            mem.WriteU8(_ptrStaff + 229, GetFormationValue(CmbFormDefOop));
            mem.WriteU8(_ptrStaff + 230, GetFormationValue(CmbFormAttOop));

            // Save country knowledge
            foreach (var k in _countryKnowledgeList)
            {
                _engine.SaveStaffCountryKnowledge(k.EntryAddress, k.Level, k.LevelOffset);
            }

            // Save spoken languages
            foreach (var lang in _staffLanguages)
            {
                // Proficiency is clamped to 0-10 and written at entry +8. This repeats the
                // immediate writes made by the language buttons, so values set there are stored
                // again here.
                if (lang.EntryAddress != IntPtr.Zero)
                    mem.WriteU8(lang.EntryAddress + 8, (byte)Math.Clamp((int)lang.Proficiency, 0, 10));
            }
        }

        MessageBox.Show("Staff member changes saved successfully to game memory!", "FM26 Studio", MessageBoxButton.OK, MessageBoxImage.Information);
    }

    /// <summary>
    /// Builds the sorted nation list once per process, then opens the picker. A pick updates the
    /// text, the staged id and both flags; memory is written only by Save.
    /// </summary>
    private void BtnSearchNationality_Click(object sender, RoutedEventArgs e)
    {
        if (_cachedNations == null || _cachedNations.Count == 0)
        {
            _cachedNations = new List<NamedEntity>();
            foreach (var kvp in NationDatabase.Nations)
            {
                _cachedNations.Add(new NamedEntity(kvp.Key, kvp.Value));
            }
            _cachedNations.Sort((a, b) => string.Compare(a.Name, b.Name, StringComparison.OrdinalIgnoreCase));
        }

        var picker = new SearchPickerDialog("Change Nationality", _cachedNations);
        picker.Owner = Window.GetWindow(this);
        if (picker.ShowDialog() == true && picker.SelectedItem != null)
        {
            TxtNation.Text = picker.SelectedItem.Name;
            _selectedNationId = (int)picker.SelectedItem.Id;

            // Unlike the initial load, the picked id is passed with the name for the flag lookup.
            var selFlag = FlagService.GetFlag(picker.SelectedItem.Name, picker.SelectedItem.Id);
            if (ImgStaffHeaderFlag != null)
            {
                ImgStaffHeaderFlag.Source = selFlag;
                if (BorderStaffHeaderFlag != null)
                    BorderStaffHeaderFlag.Visibility = selFlag != null
                        ? Visibility.Visible
                        : Visibility.Collapsed;
            }
            if (ImgStaffNationFlag != null)
            {
                ImgStaffNationFlag.Source = selFlag;
                if (BorderStaffNationFlag != null)
                    BorderStaffNationFlag.Visibility = selFlag != null
                        ? Visibility.Visible
                        : Visibility.Collapsed;
            }
        }
    }

    /// <summary>
    /// Builds the city list by scanning memory: a begin/end pair read at a fixed offset from
    /// ModuleBase bounds an array of 8-byte pointers. Each entry's object starts 0x288 further on;
    /// its handle at +0x80 holds a unique id at +0x10 and a name pointer at +0x18, whose
    /// length-prefixed UTF-8 string is read. If ModuleBase is zero the list stays empty, and the
    /// next click scans again.
    /// </summary>
    private void BtnSearchCity_Click(object sender, RoutedEventArgs e)
    {
        if (_cachedCities == null || _cachedCities.Count == 0)
        {
            _cachedCities = new List<NamedEntity>();
            var seenIds = new HashSet<ulong>();
            if (_engine.ModuleBase != IntPtr.Zero)
            {
                ulong blockStart = _engine.Memory.ReadU64(_engine.ModuleBase + 0x4E49670 + 0x08);
                ulong blockEnd = _engine.Memory.ReadU64(_engine.ModuleBase + 0x4E49670 + 0x10);

                if (blockStart != 0 && blockEnd > blockStart)
                {
                    long entryCount = (long)(blockEnd - blockStart) / 8;
                    // Only the first 1024 pointers are read; for example, a range of 0x4000 bytes
                    // holds 2048 entries, but only 8192 bytes are fetched.
                    long maxEntries = Math.Min(1024, entryCount);

                    byte[]? buf = _engine.Memory.ReadBytes((IntPtr)blockStart, (int)(maxEntries * 8));
                    if (buf != null)
                    {
                        for (long i = 0; i < maxEntries; i++)
                        {
                            ulong entryPtr = BitConverter.ToUInt64(buf, (int)(i * 8));
                            if (entryPtr < 0x10000 || entryPtr > 0x7FFFFFFFFFFF) continue;

                            IntPtr objPtr = (IntPtr)entryPtr + 0x288;
                            ulong hPtr = _engine.Memory.ReadU64(objPtr + 0x80);
                            if (hPtr < 0x10000 || hPtr > 0x7FFFFFFFFFFF) continue;

                            uint uniqueId = _engine.Memory.ReadU32((IntPtr)hPtr + 0x10);
                            // Entries with id 0 are skipped, and HashSet.Add returns false for an
                            // id already seen, so each unique id is listed once.
                            if (uniqueId == 0 || !seenIds.Add(uniqueId)) continue;

                            ulong valuePtr = _engine.Memory.ReadU64((IntPtr)hPtr + 0x18);
                            if (valuePtr < 0x10000 || valuePtr > 0x7FFFFFFFFFFF) continue;

                            uint strLen = _engine.Memory.ReadU32((IntPtr)valuePtr);
                            if (strLen == 0 || strLen > 64) continue;

                            byte[]? nameBytes = _engine.Memory.ReadBytes((IntPtr)valuePtr + 0x04, (int)strLen);
                            if (nameBytes != null && nameBytes.Length > 0)
                            {
                                string name = System.Text.Encoding.UTF8.GetString(nameBytes).Trim();
                                if (!string.IsNullOrEmpty(name))
                                    _cachedCities.Add(new NamedEntity(uniqueId, name));
                            }
                        }
                    }
                }
            }
            // Sorted by name, case-insensitively, so the picker lists cities alphabetically
            // regardless of their order in memory.
            _cachedCities.Sort((a, b) => string.Compare(a.Name, b.Name, StringComparison.OrdinalIgnoreCase));
        }

        var picker = new SearchPickerDialog("Change City", _cachedCities);
        picker.Owner = Window.GetWindow(this);
        if (picker.ShowDialog() == true && picker.SelectedItem != null)
        {
            // Only the text and the staged id change here; BtnSave_Click looks up and writes the
            // city pointer.
            TxtBirthPlace.Text = picker.SelectedItem.Name;
            _selectedCityId = (int)picker.SelectedItem.Id;
        }
    }

    /// <summary>
    /// Opens the city editor for the city of birth. It first tries the main window's cache using
    /// the staged pick, then the pointer stored in memory; if neither resolves, it shows a message.
    /// </summary>
    private void BtnEditCity_Click(object sender, RoutedEventArgs e)
    {
        if (_ptrPerson == IntPtr.Zero) return;

        var mainWindow = Window.GetWindow(this) as MainWindow;
        City? city = null;

        // 1. Try locating city in global cached cities by selected ID or Unique ID / Row ID / Random ID
        if (mainWindow != null && mainWindow.CachedCities != null && mainWindow.CachedCities.Count > 0 && _selectedCityId > 0)
        {
            city = mainWindow.CachedCities.FirstOrDefault(c =>
                c.UniqueId == (uint)_selectedCityId ||
                c.RowId == (uint)_selectedCityId ||
                c.RandomId == (uint)_selectedCityId);
        }

        // 2. Fallback: read City object from City of Birth memory pointer at Person + 128 (0x80)
        if (city == null && _engine != null && _engine.IsAttached)
        {
            try
            {
                ulong cityPtr = _engine.Memory.ReadU64(_ptrPerson + 128);
                if (cityPtr >= 0x10000 && cityPtr <= 0x7FFFFFFFFFFF)
                {
                    // Locate exact cached object first
                    if (mainWindow != null && mainWindow.CachedCities != null)
                    {
                        city = mainWindow.CachedCities.FirstOrDefault(c => c.BasePointer == cityPtr);
                    }

                    // Or read fresh from memory
                    if (city == null)
                    {
                        city = _engine.ReadCity(cityPtr);
                    }
                }
            }
            catch { }
        }

        if (city != null)
        {
            if (mainWindow != null)
                mainWindow.OpenCityEditor(city);
        }
        else
        {
            MessageBox.Show("No valid city of birth assigned to this staff member or city could not be resolved.", "City Editor", MessageBoxButton.OK, MessageBoxImage.Information);
        }
    }

    /// <summary>
    /// Uses the application's main window rather than the window hosting this view.
    /// </summary>
    private void BtnGoToClub_Click(object sender, RoutedEventArgs e)
    {
        var mainWindow = Application.Current.MainWindow as MainWindow;
        if (mainWindow != null)
        {
            // 1. Try locating club in global cached clubs first by matching club name!
            ClubSearchResultItem? cachedClub = null;
            if (!string.IsNullOrEmpty(_staff.ClubName))
            {
                // The first cached club whose name equals the staff member's club name, ignoring
                // case, supplies the pointers.
                cachedClub = mainWindow.CachedClubs.FirstOrDefault(c =>
                    string.Equals(c.ClubName, _staff.ClubName, StringComparison.OrdinalIgnoreCase));
            }

            Club club;
            if (cachedClub != null)
            {
                club = new Club
                {
                    Uid = cachedClub.Uid,
                    BasePointer = cachedClub.BasePointer,
                    TeamPointer = cachedClub.TeamPointer,
                    Name = cachedClub.ClubName,
                    Reputation = cachedClub.Reputation
                };
            }
            else
            {
                // With no cached match, a club with only a name (or "Club") and a zero base
                // pointer is handed to OpenClubTab.
                club = new Club
                {
                    Name = !string.IsNullOrEmpty(_staff.ClubName) ? _staff.ClubName : "Club",
                    BasePointer = IntPtr.Zero
                };
            }

            mainWindow.OpenClubTab(club);
        }
    }

    private void BtnKnowledgeMinus_Click(object sender, RoutedEventArgs e)
    {
        if (sender is Button btn && btn.Tag is StaffCountryKnowledge k)
        {
            if (k.Level > 0)
            {
                // The int subtraction is floored at 0 before the byte cast, so 3 becomes 0 instead
                // of wrapping to 254. Refresh redraws the rows so the new Level shows.
                k.Level = (byte)Math.Max(0, k.Level - 5);
                ListCountryKnowledge.Items.Refresh();
            }
        }
    }

    private void BtnKnowledgePlus_Click(object sender, RoutedEventArgs e)
    {
        if (sender is Button btn && btn.Tag is StaffCountryKnowledge k)
        {
            if (k.Level < 100)
            {
                // Capped at 100, so 97 becomes 100.
                k.Level = (byte)Math.Min(100, k.Level + 5);
                ListCountryKnowledge.Items.Refresh();
            }
        }
    }

    /// <summary>
    /// Sets every entry to 100 in the model only; Save writes them.
    /// </summary>
    private void BtnMaxAllKnowledge_Click(object sender, RoutedEventArgs e)
    {
        foreach (var k in _countryKnowledgeList)
        {
            k.Level = 100;
        }
        ListCountryKnowledge.Items.Refresh();
    }

    private void Nav_Checked(object sender, RoutedEventArgs e)
    {
        // Pages may not be created yet while the view initializes
        if (PageStaffDetails == null || PageStaffAttributes == null || PageStaffFormations == null || PageStaffData == null)
            return;

        // All four pages are hidden first, then only the page of the first checked navigation
        // button is shown.
        PageStaffDetails.Visibility = Visibility.Collapsed;
        PageStaffAttributes.Visibility = Visibility.Collapsed;
        PageStaffFormations.Visibility = Visibility.Collapsed;
        PageStaffData.Visibility = Visibility.Collapsed;

        if (NavDetails.IsChecked == true) PageStaffDetails.Visibility = Visibility.Visible;
        else if (NavAttributes.IsChecked == true) PageStaffAttributes.Visibility = Visibility.Visible;
        else if (NavFormations.IsChecked == true) PageStaffFormations.Visibility = Visibility.Visible;
        else if (NavData.IsChecked == true) PageStaffData.Visibility = Visibility.Visible;
    }

    // Quick Skill Presets
    private void BtnMaxCoach_Click(object sender, RoutedEventArgs e)
    {
        // Presets only fill text boxes; the values are clamped and stored when Save runs, for
        // example 20 becomes 100 for scaled attributes.
        TxtCA.Text = "200";
        TxtPA.Text = "200";
        Attr_Attacking.Text = "20";
        Attr_Defending.Text = "20";
        Attr_Fitness.Text = "20";
        Attr_Goalkeeping.Text = "20";
        Attr_Tactical.Text = "20";
        Attr_Technical.Text = "20";
        Attr_Possession.Text = "20";
        Attr_Determination.Text = "20";
        Attr_Motivating.Text = "20";
        Attr_PeopleManagement.Text = "20";
    }

    private void BtnMaxScout_Click(object sender, RoutedEventArgs e)
    {
        Attr_JPA.Text = "20";
        Attr_JPP.Text = "20";
        Attr_JSA.Text = "20";
        Attr_TacticalKnowledge.Text = "20";
        Attr_Negotiating.Text = "20";
        Attr_Adaptability.Text = "20";
    }

    private void BtnMaxMedical_Click(object sender, RoutedEventArgs e)
    {
        Attr_Physio.Text = "20";
        Attr_SportsScience.Text = "20";
    }

    private void BtnAddContract_Click(object sender, RoutedEventArgs e)
    {
        // Extend the contract by 3 years from the current expiry date
        DateTime targetDate = DpExpiresDate.SelectedDate ?? DateTime.Today;
        // Three years are added to whichever date the picker shows, or to today when it is empty;
        // memory changes only on Save.
        DpExpiresDate.SelectedDate = targetDate.AddYears(3);
    }

    private void BtnReload_Click(object sender, RoutedEventArgs e)
    {
        // Discards unsaved edits by reading every field again from the pointers resolved at
        // construction.
        LoadDataFromMemory();
    }

    /// <summary>
    /// Finds the first text box in the button's parent panel whose text parses above 1 and lowers
    /// it by one. A box already at the limit is skipped and the search moves to the next one. Plus
    /// mirrors this with an upper bound of 20, matching Save's 1-20 clamp.
    /// </summary>
    private void BtnMinus_Click(object sender, RoutedEventArgs e)
    {
        if (sender is Button btn && btn.Parent is Panel panel)
        {
            foreach (var child in panel.Children)
            {
                if (child is TextBox tb && byte.TryParse(tb.Text, out byte val) && val > 1)
                {
                    tb.Text = (val - 1).ToString();
                    return;
                }
            }
        }
    }

    private void BtnPlus_Click(object sender, RoutedEventArgs e)
    {
        if (sender is Button btn && btn.Parent is Panel panel)
        {
            foreach (var child in panel.Children)
            {
                if (child is TextBox tb && byte.TryParse(tb.Text, out byte val) && val < 20)
                {
                    tb.Text = (val + 1).ToString();
                    return;
                }
            }
        }
    }

    /// <summary>
    /// Same sibling search as BtnMinus_Click, but over 0-100, the range WriteCharPreference clamps
    /// to.
    /// </summary>
    private void BtnCharMinus_Click(object sender, RoutedEventArgs e)
    {
        if (sender is Button btn && btn.Parent is Panel panel)
        {
            foreach (var child in panel.Children)
            {
                if (child is TextBox tb && byte.TryParse(tb.Text, out byte val) && val > 0)
                {
                    tb.Text = (val - 1).ToString();
                    return;
                }
            }
        }
    }

    /// <summary>
    /// Raises the first sibling text box below 100 by one.
    /// </summary>
    private void BtnCharPlus_Click(object sender, RoutedEventArgs e)
    {
        if (sender is Button btn && btn.Parent is Panel panel)
        {
            foreach (var child in panel.Children)
            {
                if (child is TextBox tb && byte.TryParse(tb.Text, out byte val) && val < 100)
                {
                    tb.Text = (val + 1).ToString();
                    return;
                }
            }
        }
    }

    // ====== Spoken Languages Methods ======

    private void LoadStaffSpokenLanguages()
    {
        // Cleared before the attachment check, so a detached engine leaves an empty list;
        // ItemsSource and the empty-state text are then not updated.
        _staffLanguages.Clear();
        if (!_engine.IsAttached) return;

        var langs = _engine.ReadSpokenLanguages(_ptrPerson, _ptrStaff);
        foreach (var lang in langs)
        {
            _staffLanguages.Add(lang);
        }

        ListStaffLanguages.ItemsSource = _staffLanguages;
        TxtNoStaffLanguages.Visibility = _staffLanguages.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
    }

    /// <summary>
    /// Sets each item to 10 in the model and writes it to memory at once through the engine,
    /// without waiting for Save.
    /// </summary>
    private void BtnMaxAllStaffLanguages_Click(object sender, RoutedEventArgs e)
    {
        if (!_engine.IsAttached) return;
        foreach (var lang in _staffLanguages)
        {
            lang.Proficiency = 10;
            if (lang.EntryAddress != IntPtr.Zero)
                _engine.SaveSpokenLanguage(lang.EntryAddress, 10);
        }
    }

    /// <summary>
    /// Proficiency is lowered only from above 0 and written immediately when the entry has an
    /// address and the engine is attached; the model changes even when the write is skipped.
    /// </summary>
    private void BtnStaffLanguageMinus_Click(object sender, RoutedEventArgs e)
    {
        if (sender is Button btn && btn.Tag is SpokenLanguageItem lang)
        {
            if (lang.Proficiency > 0)
            {
                lang.Proficiency--;
                if (lang.EntryAddress != IntPtr.Zero && _engine.IsAttached)
                    _engine.SaveSpokenLanguage(lang.EntryAddress, lang.Proficiency);
            }
        }
    }

    /// <summary>
    /// Raises proficiency up to 10, with the same immediate write as the minus button.
    /// </summary>
    private void BtnStaffLanguagePlus_Click(object sender, RoutedEventArgs e)
    {
        if (sender is Button btn && btn.Tag is SpokenLanguageItem lang)
        {
            if (lang.Proficiency < 10)
            {
                lang.Proficiency++;
                if (lang.EntryAddress != IntPtr.Zero && _engine.IsAttached)
                    _engine.SaveSpokenLanguage(lang.EntryAddress, lang.Proficiency);
            }
        }
    }

    private void BtnStaffChangeLanguage_Click(object sender, RoutedEventArgs e)
    {
        if (sender is Button btn && btn.Tag is SpokenLanguageItem lang)
        {
            // Unlike the nation and city lists, the language list is rebuilt and sorted on every
            // click.
            var langs = new List<NamedEntity>();
            foreach (var kvp in LanguageDatabase.KnownLanguages)
            {
                langs.Add(new NamedEntity(kvp.Key, kvp.Value));
            }
            langs.Sort((a, b) => string.Compare(a.Name, b.Name, StringComparison.OrdinalIgnoreCase));

            var picker = new SearchPickerDialog("Change Language", langs);
            picker.Owner = Window.GetWindow(this);
            if (picker.ShowDialog() == true && picker.SelectedItem != null && lang.EntryAddress != IntPtr.Zero && _engine.IsAttached)
            {
                // The replacement is written with proficiency 10 straight away. The row text is
                // updated only when the write succeeded.
                if (!_engine.ReplaceSpokenLanguage(lang.EntryAddress, (uint)picker.SelectedItem.Id, 10)) return;
                lang.LanguageName = picker.SelectedItem.Name;
                lang.Proficiency = 10;
            }
        }
    }

    // License Mapping Helpers
    private static int GetLicenseIndex(byte rawLic)
    {
        // Raw bytes 1-7 map to indexes 1-7, and 255 down to 250 map to 2 up to 7; for example, 253
        // gives 4. Byte 249 and any other value give index 0.
        return rawLic switch
        {
            1 => 1,
            2 or 255 => 2,
            3 or 254 => 3,
            4 or 253 => 4,
            5 or 252 => 5,
            6 or 251 => 6,
            7 or 250 => 7,
            _ => 0 // 0: None
        };
    }

    /// <summary>
    /// Full list of formations the user can pick.
    /// </summary>
    private static readonly (byte Id, string Name)[] FormationList =
    {
        (0,  "Not set"),
        (2,  "5-3-2 WB"),
        (3,  "4-4-2"),
        (4,  "4-3-3 DM Wide"),
        (6,  "3-5-2"),
        (7,  "4-4-2 Diamond Narrow"),
        (8,  "4-5-1"),
        (9,  "3-4-3"),
        (10, "3-4-1-2"),
        (11, "3-4-2-1"),
        (12, "4-3-2-1 Narrow"),
        (14, "4-3-1-2 Narrow"),
        (15, "5-4-1 Diamond WB"),
        (16, "4-4-1-1"),
        (18, "4-2-3-1 Narrow"),
        (19, "4-1-3-1-1 DM AM Narrow"),
        (20, "4-1-3-2 DM Narrow"),
        (21, "4-2-3-1 Wide"),
        (22, "4-4-2 2DM"),
        (23, "4-3-3 2DM Wide"),
        (24, "4-2-2-2 DM Narrow"),
        (25, "3-1-3-1-2 DM"),
        (26, "4-3-3 DM Narrow"),
        (27, "4-3-2-1 DM AM Narrow"),
        (28, "4-2-4 DM Wide"),
        (29, "4-2-3-1 DM AM Wide"),
        (30, "5-3-2 DM WB"),
        (31, "3-4-2-1 DM"),
        (32, "4-1-4-1 DM"),
        (33, "4-4-1-1 2DM"),
        (34, "3-2-3-2 DM"),
        (35, "5-2-3 DM Wide"),
        (36, "4-3-3 Narrow"),
        (38, "5-4-1"),
        (40, "4-2-3-1 DM AM Narrow"),
        (41, "5-2-1-2 WB"),
        (42, "5-1-2-2 DM Narrow"),
        (47, "5-2-3 Narrow"),
        (50, "4-1-4-1 DM Asymmetric AMR"),
        (51, "4-2-4-0 DM Wide"),
        (52, "4-1-3-2 DM"),
        (53, "4-1-4-1 DM Asymetric AML"),
        (54, "4-5-1 2DM"),
        (55, "4-5-1-0 2DM"),
        (56, "5-1-3-1 DM WB"),
        (57, "5-2-2-1 DM"),
        (58, "5-2-2-1-0 DM"),
        (59, "5-2-2-1 WB"),
        (60, "3-1-4-2 DM"),
        (61, "5-2-3 WB Wide"),
        (62, "4-2-2-2 DM AM Narrow"),
        (63, "5-2-2-1 DM AM"),
        (64, "5-2-1-2 DM AM"),
        (65, "3-2-5 DM 2AM Wide"),
    };

    /// <summary>
    /// Item type for the formation combos. ToString supplies the displayed text: the Name, or
    /// "Formation #id" when Name is empty, or "Not set" for id 0.
    /// </summary>
    public class FormationOption
    {
        public byte Id { get; set; }
        public string Name { get; set; } = string.Empty;
        public override string ToString() => !string.IsNullOrEmpty(Name) ? Name : Id != 0 ? $"Formation #{Id}" : "Not set";
    }

    /// <summary>
    /// Turns a dropdown index back into the licence byte for changed selections: indexes 1-7 give
    /// bytes 1-7, and index 0 or any other index gives 8.
    /// </summary>
    private static byte GetLicenseByte(int index)
    {
        return index switch
        {
            1 => 1,
            2 => 2,
            3 => 3,
            4 => 4,
            5 => 5,
            6 => 6,
            7 => 7,
            _ => 8 // 8: No License
        };
    }
}
