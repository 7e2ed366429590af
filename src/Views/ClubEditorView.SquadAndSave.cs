using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using FM26Studio.Models;
using FM26Studio.ViewModels;

namespace FM26Studio.Views
{
    public partial class ClubEditorView : UserControl
    {
        // Players up to this age count as the academy's intake for the youth page and the golden
        // generation.
        private const int YouthIntakeMaxAge = 18;

        // Contract dates, as the player editor reads them (PlayerEditorView.LoadAndSave.cs).
        private const int OffsetContractStarted = 0x44;
        private const int OffsetContractExpiry = 0x48;

        /// <summary>
        /// One tab per team of the club (ReadClubTeams), its players taken from the scanned list
        /// where present and read from memory otherwise. Without teams in memory, the players whose
        /// club name matches form a single tab. The first tab is shown.
        /// </summary>
        public void LoadSquadData()
        {
            _subTeams.Clear();
            _activeSubTeam = null;
            if (_club == null) return;

            if (_club.BasePointer != IntPtr.Zero && _engine.IsAttached)
            {
                var teams = _engine.ReadClubTeams(_club.BasePointer);
                for (int i = 0; i < teams.Count; i++)
                {
                    var players = _engine.ReadTeamPlayerAddresses(teams[i])
                        .Select(addr => _allPlayers.FirstOrDefault(p => p.BasePointer == addr) ?? _engine.ReadPlayer(addr))
                        .Where(p => p != null)
                        .ToList();
                    _subTeams.Add(new SubTeamTabViewModel { Name = i == 0 ? "First Team" : $"Team {i + 1}", Players = players });
                }
            }

            if (_subTeams.Count == 0)
            {
                var players = _allPlayers
                    .Where(p => !string.IsNullOrEmpty(p.Club) && p.Club.Equals(_club.Name, StringComparison.OrdinalIgnoreCase))
                    .ToList();
                _subTeams.Add(new SubTeamTabViewModel { Name = "First Team", Players = players });
            }

            _activeSubTeam = _subTeams[0];
            _activeSubTeam.IsSelected = true;

            // The sub-team tabs are an ItemsControl bound to this list; clearing first makes it
            // rebuild, since the list itself raises no change events.
            RowSquadSubTabs.DataContext = null;
            RowSquadSubTabs.DataContext = _subTeams;
            GridClubSquad.ItemsSource = _activeSubTeam.Players.OrderByDescending(p => p.Ca).ToList();
        }

        private List<Player> GetYouthPlayersForIntake()
        {
            return _subTeams
                .SelectMany(t => t.Players)
                .Where(p => p.Age > 0 && p.Age <= YouthIntakeMaxAge)
                .Distinct()
                .OrderBy(p => p.Age)
                .ToList();
        }

        private void RefreshYouthSquadGrid()
        {
            YouthViewModel?.SetYouthSquadPlayers(GetYouthPlayersForIntake());
        }

        /// <summary>
        /// Text ParseHexColor can't read gives a transparent brush.
        /// </summary>
        private static SolidColorBrush BrushFromHex(string? hex)
        {
            uint argb = ParseHexColor(hex);
            return new SolidColorBrush(Color.FromArgb((byte)(argb >> 24), (byte)(argb >> 16), (byte)(argb >> 8), (byte)argb));
        }

        private void UpdateColorPreviews()
        {
            BorderPrimaryColorPreview.Background = BrushFromHex(TxtPrimaryColor.Text);
            BorderSecondaryColorPreview.Background = BrushFromHex(TxtSecondaryColor.Text);
            BorderTextColorPreview.Background = BrushFromHex(TxtTextColor.Text);
        }

        private void UpdateHeaderBannerColor()
        {
            BorderHeaderBanner.Background = BrushFromHex(TxtPrimaryColor.Text);
            TxtClubName.Foreground = BrushFromHex(TxtTextColor.Text);
        }

        /// <summary>
        /// Sets each contract's expiry of the shown squad to what newExpiry makes of the contract.
        /// </summary>
        private void WriteSquadContractExpiry(Func<nint, uint> newExpiry)
        {
            if (!_engine.IsAttached) return;
            var squad = _activeSubTeam?.Players ?? _subTeams.FirstOrDefault()?.Players ?? new List<Player>();

            foreach (var player in squad)
            {
                nint contract = _engine.ResolvePlayerContract(player.BasePointer, player.StructShift);
                if (contract == IntPtr.Zero) continue;
                uint expiry = newExpiry(contract);
                if (expiry != 0) _engine.Memory.WriteBytes(contract + OffsetContractExpiry, BitConverter.GetBytes(expiry));
            }
        }

        /// <summary>
        /// Digits and '-' only, so the grouped text the load shows ("1,500,000") reads back.
        /// </summary>
        private static bool TryParseWhole(string? text, out long value) =>
            long.TryParse(new string((text ?? string.Empty).Where(c => char.IsDigit(c) || c == '-').ToArray()), out value);

        /// <summary>
        /// Writes every field changed since the load back where LoadDataFromMemory read it, then
        /// reloads. The engine's club writers carry the identity, status, kit, balance and
        /// sponsors; the rest goes to the offsets the load reads. The benefactor and
        /// administration boxes and the text colour have no place in memory and are not written.
        /// </summary>
        private void BtnSaveClub_Click(object sender, RoutedEventArgs e)
        {
            if (_club == null || _club.BasePointer == IntPtr.Zero || !_engine.IsAttached) return;

            var ptr = _club.BasePointer;
            var mem = _engine.Memory;

            bool nameChanged = Changed(TxtOverviewName), shortChanged = Changed(TxtOverviewShortName),
                nickChanged = Changed(TxtOverviewNickname), sixChanged = Changed(TxtOverviewSixLetterName),
                colorsChanged = Changed(TxtPrimaryColor) || Changed(TxtSecondaryColor),
                ownershipChanged = Changed(CmbOwnershipType);
            if (nameChanged) _club.Name = TxtOverviewName.Text.Trim();
            if (shortChanged) _club.ShortName = TxtOverviewShortName.Text.Trim();
            if (nickChanged) _club.Nickname = TxtOverviewNickname.Text.Trim();
            if (sixChanged) _club.SixLetterName = TxtOverviewSixLetterName.Text.Trim();
            if (Changed(TxtPrimaryColor)) _club.PrimaryColorRaw = ParseHexColor(TxtPrimaryColor.Text);
            if (Changed(TxtSecondaryColor)) _club.SecondaryColorRaw = ParseHexColor(TxtSecondaryColor.Text);
            if (ownershipChanged && CmbOwnershipType.SelectedIndex >= 0) _club.OwnershipType = (byte)CmbOwnershipType.SelectedIndex;
            _engine.SaveClubIdentityDetails(_club, nameChanged, shortChanged, nickChanged, sixChanged, colorsChanged, ownershipChanged);

            // Combo indexes 0-2 are the raw statuses 1-3.
            if (Changed(CmbClubStatus) && CmbClubStatus.SelectedIndex >= 0)
                _engine.WriteClubStatus(ptr, (byte)(CmbClubStatus.SelectedIndex + 1));
            if (Changed(ChkLicensedKit))
                _engine.WriteLicensedKit(ptr, _club.TeamPointer, ChkLicensedKit.IsChecked == true);
            if (Changed(TxtBalance) && TryParseWhole(TxtBalance.Text, out long balance))
                _engine.WriteClubBankBalance(ptr, balance);
            // Sponsor values edited in the sponsors grid.
            foreach (var sponsor in _club.Sponsors)
                _engine.WriteSponsorValue(sponsor.Address, sponsor.TotalValue);

            if (_club.TeamPointer != IntPtr.Zero && Changed(TxtTeamReputation) && ushort.TryParse(TxtTeamReputation.Text, out ushort reputation))
                mem.WriteU16(_club.TeamPointer + 0xA8, reputation);

            // Chairman, morale, facilities and season tickets share the object at club +0x100.
            ulong clubExtendedPtr = mem.ReadU64(ptr + 0x100);
            if (clubExtendedPtr > 0x10000 && clubExtendedPtr <= 0x00007FFFFFFFFFFF)
            {
                nint ext = (nint)clubExtendedPtr;
                if (Changed(TxtChairmanStatus) && ushort.TryParse(TxtChairmanStatus.Text, out ushort chairman)) mem.WriteU16(ext + 0xD6, chairman);
                if (Changed(TxtClubMorale) && byte.TryParse(TxtClubMorale.Text, out byte morale)) mem.WriteU8(ext + 0x119, morale);
                if (Changed(TxtTrainingFacilities) && byte.TryParse(TxtTrainingFacilities.Text, out byte training)) mem.WriteU8(ext + 0x118, training);
                if (Changed(TxtSeasonTickets) && TryParseWhole(TxtSeasonTickets.Text, out long tickets)) mem.WriteU32(ext + 0xB8, (uint)tickets);
            }

            ulong financePtr = mem.ReadU64(ptr + 0x150);
            if (financePtr > 0x1000000000)
            {
                nint fin = (nint)financePtr;
                void WriteWhole(TextBox box, int offset)
                {
                    if (Changed(box) && TryParseWhole(box.Text, out long value)) mem.WriteI32(fin + offset, (int)value);
                }
                WriteWhole(TxtTransferBudget, 0x7D0);
                WriteWhole(TxtRemainingBudget, 0x7CC);
                WriteWhole(TxtWageBudget, 0x820);
                WriteWhole(TxtMaxWageAllowed, 0x824);
                WriteWhole(TxtCurrentWageTotal, 0x828);
                WriteWhole(TxtCurrentWageBonuses, 0x82C);
                if (Changed(TxtTransferRevenuePct) && byte.TryParse(TxtTransferRevenuePct.Text, out byte revenuePct)) mem.WriteU8(fin + 0x7D8, revenuePct);
                if (Changed(TxtAvgMatchTicketPrice) && float.TryParse(TxtAvgMatchTicketPrice.Text, out float matchPrice)) mem.WriteFloat(fin + 0x18, matchPrice);
                if (Changed(TxtAvgSeasonTicketPrice) && float.TryParse(TxtAvgSeasonTicketPrice.Text, out float seasonPrice)) mem.WriteFloat(fin + 0x1C, seasonPrice);
                if (Changed(CmbRichBenefactor) && CmbRichBenefactor.SelectedIndex >= 0) mem.WriteU8(fin + 0x3C, (byte)CmbRichBenefactor.SelectedIndex);
                if (Changed(TxtCorporateFacilities) && byte.TryParse(TxtCorporateFacilities.Text, out byte corporate)) mem.WriteU8(fin + 0x8B5, corporate);
            }

            LoadDataFromMemory();
            ClearUnsavedChanges();
            MessageBox.Show("Club changes saved to game memory.", "Save Club", MessageBoxButton.OK, MessageBoxImage.Information);
        }
    }
}
