/*
 * Builds the whole stadium editor interface in code. Every named control is created as a field, so
 * all of them exist before InitializeComponent runs. InitializeComponent then sets their labels,
 * attaches their event handlers, and nests them into stack panels through LayoutColumn and
 * LayoutRow. The four page grids share one Grid cell and overlap. Each group of eight per-stand
 * controls gets its index as a string Tag, so one handler can serve all eight. Checking the
 * Overview button and the auto-spin toggle comes last, so their Checked handlers run only after
 * everything is wired.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Media3D;
using System.Windows.Shapes;

namespace FM26Studio.Views
{
    public partial class StadiumEditorView : UserControl
    {
        // =====================================================================
        // NAMED LAYOUT ELEMENTS
        // =====================================================================

        // Header
        internal TextBox TxtStadiumHeaderName = new();
        /// <summary>
        /// Clicks go to BtnGoToClub_Click, and the header row places this button between the header
        /// name box and the Save button.
        /// </summary>
        internal Button BtnGoToClub = new();
        internal Button BtnSaveStadium = new();

        // Shell
        internal ColumnDefinition ColRightSidebar = new();
        /// <summary>
        /// None of the four navigation buttons has a GroupName, and they share one parent row, so
        /// WPF groups them by parent: checking one unchecks the rest. Only Checked is wired, to
        /// NavRadioButton_Checked.
        /// </summary>
        internal RadioButton RbNavOverview = new();
        internal RadioButton RbNavStands = new();
        internal RadioButton RbNavLayout = new();
        internal RadioButton RbNavGenerator = new();
        /// <summary>
        /// Sits in column 1 of the body grid, whose second column definition is ColRightSidebar,
        /// and holds only the Reload button.
        /// </summary>
        internal Border BrdRightSidebar = new();

        // Overview page
        internal Grid OverviewPanel = new();
        internal TextBox TxtStadiumName = new();
        /// <summary>
        /// On the Overview page only this box and TxtSeatingCapacity get TextChanged handlers; the
        /// other Overview fields have none attached in InitializeComponent.
        /// </summary>
        internal TextBox TxtTotalCapacity = new();
        internal TextBox TxtSeatingCapacity = new();
        internal TextBox TxtAllSeaterCapacity = new();
        internal TextBox TxtUsedCapacity = new();
        internal TextBox TxtExpansionCapacity = new();
        internal ComboBox CbStadiumEnvironment = new();
        internal TextBox TxtDistHardcore = new();
        internal TextBox TxtDistCore = new();
        internal TextBox TxtDistFamily = new();
        internal TextBox TxtDistFairWeather = new();
        internal TextBox TxtDistCorporate = new();
        internal TextBox TxtDistCasual = new();
        internal TextBox TxtSocialFollowers = new();
        internal TextBox TxtSocialStature = new();
        internal TextBox TxtSocialTrendiness = new();
        internal TextBox TxtSuppLoyalty = new();
        internal TextBox TxtSuppPassion = new();
        internal TextBox TxtSuppPatience = new();
        internal TextBox TxtSuppAffluence = new();
        internal TextBox TxtSuppTemperament = new();
        internal TextBox TxtSuppExpectations = new();

        // Stands page
        internal Grid StandsPanel = new();
        /// <summary>
        /// Each of the three Stands totals boxes has its own TextChanged handler.
        /// </summary>
        internal TextBox TxtStandsTotalCapacity = new();
        internal TextBox TxtStandsSeatingCapacity = new();
        internal TextBox TxtStandsExpansionCapacity = new();

        /// <summary>
        /// The cards are added to their wrap panel in the order 6, 0, 2, 4, 5, 7, 1, 3, so
        /// on-screen position differs from index: the first card shown is CardStand6 with Tag "6".
        /// </summary>
        internal Border CardStand0 = new();
        internal Border CardStand1 = new();
        internal Border CardStand2 = new();
        internal Border CardStand3 = new();
        internal Border CardStand4 = new();
        internal Border CardStand5 = new();
        internal Border CardStand6 = new();
        internal Border CardStand7 = new();
        /// <summary>
        /// The seats, roof and tunnel blocks with index n are stacked inside CardStand n, so the
        /// arrays in InitializeComponent must keep the same index order.
        /// </summary>
        internal TextBlock TxtCardSeats0 = new();
        internal TextBlock TxtCardSeats1 = new();
        internal TextBlock TxtCardSeats2 = new();
        internal TextBlock TxtCardSeats3 = new();
        internal TextBlock TxtCardSeats4 = new();
        internal TextBlock TxtCardSeats5 = new();
        internal TextBlock TxtCardSeats6 = new();
        internal TextBlock TxtCardSeats7 = new();
        internal TextBlock TxtCardRoof0 = new();
        internal TextBlock TxtCardRoof1 = new();
        internal TextBlock TxtCardRoof2 = new();
        internal TextBlock TxtCardRoof3 = new();
        internal TextBlock TxtCardRoof4 = new();
        internal TextBlock TxtCardRoof5 = new();
        internal TextBlock TxtCardRoof6 = new();
        internal TextBlock TxtCardRoof7 = new();
        internal TextBlock TxtCardTunnel0 = new();
        internal TextBlock TxtCardTunnel1 = new();
        internal TextBlock TxtCardTunnel2 = new();
        internal TextBlock TxtCardTunnel3 = new();
        internal TextBlock TxtCardTunnel4 = new();
        internal TextBlock TxtCardTunnel5 = new();
        internal TextBlock TxtCardTunnel6 = new();
        internal TextBlock TxtCardTunnel7 = new();

        /// <summary>
        /// The photo and a Canvas holding the polygons share one Grid cell. The Canvas is added
        /// second, so the polygons draw over the photo and receive its mouse events.
        /// </summary>
        internal Image ImgStandsStadiumPhoto = new();
        internal Polygon PolyStand0 = new();
        internal Polygon PolyStand1 = new();
        internal Polygon PolyStand2 = new();
        internal Polygon PolyStand3 = new();
        internal Polygon PolyStand4 = new();
        internal Polygon PolyStand5 = new();
        internal Polygon PolyStand6 = new();
        internal Polygon PolyStand7 = new();

        /// <summary>
        /// The pills, unlike the cards, are laid out in index order 0 to 7, each wrapping the badge
        /// with the same index.
        /// </summary>
        internal Border BrdStandPill0 = new();
        internal Border BrdStandPill1 = new();
        internal Border BrdStandPill2 = new();
        internal Border BrdStandPill3 = new();
        internal Border BrdStandPill4 = new();
        internal Border BrdStandPill5 = new();
        internal Border BrdStandPill6 = new();
        internal Border BrdStandPill7 = new();
        internal TextBlock TxtStandBadge0 = new();
        internal TextBlock TxtStandBadge1 = new();
        internal TextBlock TxtStandBadge2 = new();
        internal TextBlock TxtStandBadge3 = new();
        internal TextBlock TxtStandBadge4 = new();
        internal TextBlock TxtStandBadge5 = new();
        internal TextBlock TxtStandBadge6 = new();
        internal TextBlock TxtStandBadge7 = new();

        // Stand editor popup
        internal Border StandEditorPopup = new();
        /// <summary>
        /// This is a Border placed inline in the Stands column, not a Popup window. Both Close and
        /// Cancel go to BtnPopupClose_Click.
        /// </summary>
        internal TextBlock TxtPopupStandTitle = new();
        internal TextBlock TxtPopupStandSubtitle = new();
        internal Button BtnPopupClose = new();
        internal TextBox TxtPopupCapacity = new();
        internal TextBox TxtPopupCondition = new();
        internal TextBox TxtPopupAge = new();
        /// <summary>
        /// Labels are assigned by matching array position, with Roof before Tunnel. Reordering the
        /// check array without the label array mislabels the boxes.
        /// </summary>
        internal CheckBox ChkPopupInUse = new();
        internal CheckBox ChkPopupSeated = new();
        internal CheckBox ChkPopupHasRoof = new();
        internal CheckBox ChkPopupRoofSupport = new();
        internal CheckBox ChkPopupTunnel = new();
        internal CheckBox ChkPopupTempClosed = new();
        internal CheckBox ChkPopupUnderConstruction = new();

        // Stand inspector
        internal TextBlock TxtCurrentStandTitle = new();
        /// <summary>
        /// Capacity edits go to StandInspectorCapacity_Changed, while condition and age share
        /// StandInspectorField_Changed.
        /// </summary>
        internal TextBox TxtStandCapacity = new();
        internal TextBox TxtStandCondition = new();
        internal TextBox TxtStandAge = new();
        /// <summary>
        /// The inspector order puts Tunnel before Roof, unlike the popup. Each check raises
        /// StandInspectorCheck_Changed on both Checked and Unchecked.
        /// </summary>
        internal CheckBox ChkStandInUse = new();
        internal CheckBox ChkStandSeated = new();
        internal CheckBox ChkStandHasTunnel = new();
        internal CheckBox ChkStandHasRoof = new();
        internal CheckBox ChkStandHasRoofSupport = new();
        internal CheckBox ChkStandTempClosed = new();
        internal CheckBox ChkStandUnderConstruction = new();

        // Layout page
        internal Grid LayoutPanel = new();
        /// <summary>
        /// InitializeComponent attaches no handlers to any Layout page control and adds no items to
        /// its combo boxes.
        /// </summary>
        internal TextBox TxtPitchLength = new();
        internal TextBox TxtPitchWidth = new();
        internal TextBox TxtMinPitchLength = new();
        internal TextBox TxtMinPitchWidth = new();
        internal TextBox TxtMaxPitchLength = new();
        internal TextBox TxtMaxPitchWidth = new();
        internal TextBox TxtPitchCondition = new();
        internal ComboBox CbPitchState = new();
        internal ComboBox CbPitchType = new();
        internal ComboBox CbPitchDeterioration = new();
        internal TextBox TxtPitchRecovery = new();
        internal CheckBox ChkExtinct = new();
        internal CheckBox ChkIsCovered = new();
        internal CheckBox ChkRetractableRoof = new();
        internal CheckBox ChkUndersoilHeating = new();
        internal CheckBox ChkIsTrainingGround = new();
        internal CheckBox ChkDigitalAdHoarding = new();
        internal CheckBox ChkNotUsedContinental = new();

        // Generator page
        internal Grid GeneratorPanel = new();
        internal Slider SliderGenCapacity = new();
        internal TextBox TxtGenCapacityValue = new();
        internal TextBlock TxtGenTierDescription = new();
        internal TextBlock TxtGenPrefabCode = new();
        /// <summary>
        /// Items are ComboBoxItem objects whose Tag is the string key and whose Content is the
        /// display label. No selection is set here, so SelectedItem stays null until one is chosen.
        /// </summary>
        internal ComboBox CbGenPreset = new();
        internal ComboBox CbGenExterior = new();
        internal ComboBox CbGenRoofMaterial = new();
        /// <summary>
        /// Preset, roof and corners each have a dedicated selection handler; exterior, roof
        /// material and era share GenControl_Changed.
        /// </summary>
        internal ComboBox CbGenRoof = new();
        internal ComboBox CbGenCorners = new();
        internal ComboBox CbGenEra = new();
        /// <summary>
        /// Both Checked and Unchecked go to GenControl_Changed, like the shared combo boxes.
        /// </summary>
        internal CheckBox ChkGenMassiveEnd = new();
        internal TextBlock TxtGenSelectedStandLabel = new();
        /// <summary>
        /// Each button's Content is Stand3DDisplayNames[i], so that collection needs at least eight
        /// entries. Buttons appear in the order 0, 4, 6, 2, 1, 3, 5, 7.
        /// </summary>
        internal Button BtnGenSelStand0 = new();
        internal Button BtnGenSelStand1 = new();
        internal Button BtnGenSelStand2 = new();
        internal Button BtnGenSelStand3 = new();
        internal Button BtnGenSelStand4 = new();
        internal Button BtnGenSelStand5 = new();
        internal Button BtnGenSelStand6 = new();
        internal Button BtnGenSelStand7 = new();
        /// <summary>
        /// Tags are strings "0" to "4" for tier counts, plus "10" for the Kop Wall item. All three
        /// per-stand combos share PerStandControl_Changed.
        /// </summary>
        internal ComboBox CbGenStandTiers = new();
        internal ComboBox CbGenStandShape = new();
        internal ComboBox CbGenStandRoof = new();
        internal Button BtnSeatColorPrimary = new();
        internal Button BtnSeatColorSecondary = new();
        internal Button BtnApplyGeneratedStadium = new();
        internal Button BtnSyncFromLiveStands = new();
        internal TextBlock TxtGenLiveStats = new();

        // 3D preview
        internal Border BrdViewport3DHost = new();
        /// <summary>
        /// The tint, render image, viewport and overlay column are stacked in one grid in that
        /// order, so the viewport draws above the render and the camera buttons draw above
        /// everything.
        /// </summary>
        internal Rectangle RectAtmosphereTint = new();
        internal Image ImgGenStadiumRender = new();
        /// <summary>
        /// The mouse handlers sit on BrdViewport3DHost rather than here, so drags and wheel turns
        /// anywhere over the preview reach them by bubbling.
        /// </summary>
        internal Viewport3D StadiumViewport3D = new();
        internal PerspectiveCamera StadiumCamera3D = new();
        /// <summary>
        /// Wrapped in a single ModelVisual3D. Besides one ambient and one directional light, it
        /// gets five spotlights at height 140: one straight down and four at ±115 on x or z, each
        /// aimed at the origin. For example, (115,140,0) aims along (-115,-140,0). Each spotlight
        /// has a 50-degree outer cone, a 22-degree inner cone and range 360.
        /// </summary>
        internal Model3DGroup StadiumModelGroup3D = new();
        internal Button BtnCamAerial = new();
        internal Button BtnCamTop = new();
        internal Button BtnCamPitch = new();
        internal Button BtnCamExterior = new();
        /// <summary>
        /// Checked and Unchecked share one handler. Setting IsChecked true at the end of
        /// InitializeComponent fires it once, with everything already built.
        /// </summary>
        internal ToggleButton BtnCamAutoSpin = new();
        internal Button BtnCamReset = new();
        internal TextBlock TxtGenBadgeTierTitle = new();
        internal TextBlock TxtGenBadgeCapacity = new();
        internal TextBlock TxtGenStatNorth = new();
        internal TextBlock TxtGenStatEast = new();
        internal TextBlock TxtGenStatSouth = new();
        internal TextBlock TxtGenStatWest = new();
        internal TextBlock TxtGenStatCorners = new();

        // =====================================================================
        // LAYOUT CONSTRUCTION & EVENT WIRING
        // =====================================================================
        public void InitializeComponent()
        {
            // Header
            BtnSaveStadium.Content = "Save";
            BtnGoToClub.Click += BtnGoToClub_Click;
            BtnSaveStadium.Click += BtnSaveStadium_Click;
            var header = LayoutRow(TxtStadiumHeaderName, BtnGoToClub, BtnSaveStadium);

            // Navigation
            RbNavOverview.Content = "Overview";
            RbNavStands.Content = "Stands";
            RbNavLayout.Content = "Layout";
            RbNavGenerator.Content = "3D Generator";
            foreach (var rb in new[] { RbNavOverview, RbNavStands, RbNavLayout, RbNavGenerator })
                rb.Checked += NavRadioButton_Checked;
            var nav = LayoutRow(RbNavOverview, RbNavStands, RbNavLayout, RbNavGenerator);

            // Overview page
            TxtTotalCapacity.TextChanged += TxtTotalCapacity_TextChanged;
            TxtSeatingCapacity.TextChanged += TxtSeatingCapacity_TextChanged;
            OverviewPanel.Children.Add(LayoutColumn(
                TxtStadiumName, TxtTotalCapacity, TxtSeatingCapacity, TxtAllSeaterCapacity,
                TxtUsedCapacity, TxtExpansionCapacity, CbStadiumEnvironment,
                TxtDistHardcore, TxtDistCore, TxtDistFamily, TxtDistFairWeather, TxtDistCorporate, TxtDistCasual,
                TxtSocialFollowers, TxtSocialStature, TxtSocialTrendiness,
                TxtSuppLoyalty, TxtSuppPassion, TxtSuppPatience, TxtSuppAffluence, TxtSuppTemperament, TxtSuppExpectations));

            // Stands page — capacity totals
            TxtStandsTotalCapacity.TextChanged += TxtStandsTotalCapacity_TextChanged;
            TxtStandsSeatingCapacity.TextChanged += TxtStandsSeatingCapacity_TextChanged;
            TxtStandsExpansionCapacity.TextChanged += TxtStandsExpansionCapacity_TextChanged;

            // Stand cards
            Border[] cards = { CardStand0, CardStand1, CardStand2, CardStand3, CardStand4, CardStand5, CardStand6, CardStand7 };
            TextBlock[] cardSeats = { TxtCardSeats0, TxtCardSeats1, TxtCardSeats2, TxtCardSeats3, TxtCardSeats4, TxtCardSeats5, TxtCardSeats6, TxtCardSeats7 };
            TextBlock[] cardRoofs = { TxtCardRoof0, TxtCardRoof1, TxtCardRoof2, TxtCardRoof3, TxtCardRoof4, TxtCardRoof5, TxtCardRoof6, TxtCardRoof7 };
            TextBlock[] cardTunnels = { TxtCardTunnel0, TxtCardTunnel1, TxtCardTunnel2, TxtCardTunnel3, TxtCardTunnel4, TxtCardTunnel5, TxtCardTunnel6, TxtCardTunnel7 };
            var cardPanel = new WrapPanel();
            foreach (int i in new[] { 6, 0, 2, 4, 5, 7, 1, 3 })
            {
                cards[i].Tag = i.ToString();
                cards[i].Child = LayoutColumn(cardSeats[i], cardRoofs[i], cardTunnels[i]);
                cards[i].MouseDown += StandCard_MouseDown;
                cards[i].MouseEnter += StandCard_MouseEnter;
                cards[i].MouseLeave += StandCard_MouseLeave;
                cardPanel.Children.Add(cards[i]);
            }

            // Stadium photo with clickable stand outlines
            Polygon[] polygons = { PolyStand0, PolyStand1, PolyStand2, PolyStand3, PolyStand4, PolyStand5, PolyStand6, PolyStand7 };
            var polygonCanvas = new Canvas();
            for (int i = 0; i < polygons.Length; i++)
            {
                polygons[i].Tag = i.ToString();
                polygons[i].MouseDown += PolygonStand_MouseDown;
                polygons[i].MouseEnter += PolygonStand_MouseEnter;
                polygons[i].MouseLeave += PolygonStand_MouseLeave;
                polygonCanvas.Children.Add(polygons[i]);
            }
            var photoGrid = new Grid();
            photoGrid.Children.Add(ImgStandsStadiumPhoto);
            photoGrid.Children.Add(polygonCanvas);

            // Stand pills
            Border[] pills = { BrdStandPill0, BrdStandPill1, BrdStandPill2, BrdStandPill3, BrdStandPill4, BrdStandPill5, BrdStandPill6, BrdStandPill7 };
            TextBlock[] badges = { TxtStandBadge0, TxtStandBadge1, TxtStandBadge2, TxtStandBadge3, TxtStandBadge4, TxtStandBadge5, TxtStandBadge6, TxtStandBadge7 };
            var pillPanel = new WrapPanel();
            for (int i = 0; i < pills.Length; i++)
            {
                pills[i].Tag = i.ToString();
                pills[i].Child = badges[i];
                pills[i].MouseDown += StandPill_MouseDown;
                pills[i].MouseEnter += StandPill_MouseEnter;
                pills[i].MouseLeave += StandPill_MouseLeave;
                pillPanel.Children.Add(pills[i]);
            }

            // Stand editor popup
            BtnPopupClose.Content = "Close";
            BtnPopupClose.Click += BtnPopupClose_Click;
            TxtPopupCapacity.TextChanged += PopupField_Changed;
            TxtPopupCondition.TextChanged += PopupField_Changed;
            TxtPopupAge.TextChanged += PopupField_Changed;
            CheckBox[] popupChecks = { ChkPopupInUse, ChkPopupSeated, ChkPopupHasRoof, ChkPopupRoofSupport, ChkPopupTunnel, ChkPopupTempClosed, ChkPopupUnderConstruction };
            string[] popupLabels = { "In Use", "Seated", "Roof", "Roof Support", "Tunnel", "Temporarily Closed", "Under Construction" };
            for (int i = 0; i < popupChecks.Length; i++)
                popupChecks[i].Content = popupLabels[i];
            foreach (var chk in popupChecks)
            {
                chk.Checked += PopupCheck_Changed;
                chk.Unchecked += PopupCheck_Changed;
            }
            var btnPopupApply = new Button { Content = "Apply" };
            btnPopupApply.Click += BtnPopupApply_Click;
            var btnPopupCancel = new Button { Content = "Cancel" };
            btnPopupCancel.Click += BtnPopupClose_Click;
            var popupContent = LayoutColumn(TxtPopupStandTitle, TxtPopupStandSubtitle, BtnPopupClose, TxtPopupCapacity, TxtPopupCondition, TxtPopupAge);
            foreach (var chk in popupChecks)
                popupContent.Children.Add(chk);
            popupContent.Children.Add(LayoutRow(btnPopupApply, btnPopupCancel));
            StandEditorPopup.Child = popupContent;

            // Stand inspector
            TxtStandCapacity.TextChanged += StandInspectorCapacity_Changed;
            TxtStandCondition.TextChanged += StandInspectorField_Changed;
            TxtStandAge.TextChanged += StandInspectorField_Changed;
            CheckBox[] inspectorChecks = { ChkStandInUse, ChkStandSeated, ChkStandHasTunnel, ChkStandHasRoof, ChkStandHasRoofSupport, ChkStandTempClosed, ChkStandUnderConstruction };
            string[] inspectorLabels = { "In Use", "Seated", "Tunnel", "Roof", "Roof Support", "Temporarily Closed", "Under Construction" };
            for (int i = 0; i < inspectorChecks.Length; i++)
                inspectorChecks[i].Content = inspectorLabels[i];
            foreach (var chk in inspectorChecks)
            {
                chk.Checked += StandInspectorCheck_Changed;
                chk.Unchecked += StandInspectorCheck_Changed;
            }
            var btnMakeAllSeated = new Button { Content = "Make All Seated" };
            btnMakeAllSeated.Click += BtnMakeAllSeated_Click;
            var btnAddRoofsToAll = new Button { Content = "Add Roofs To All" };
            btnAddRoofsToAll.Click += BtnAddRoofsToAll_Click;
            var btnMaximizeStandCondition = new Button { Content = "Maximize Condition" };
            btnMaximizeStandCondition.Click += BtnMaximizeStandCondition_Click;
            var inspector = LayoutColumn(TxtCurrentStandTitle, TxtStandCapacity, TxtStandCondition, TxtStandAge);
            foreach (var chk in inspectorChecks)
                inspector.Children.Add(chk);
            inspector.Children.Add(LayoutRow(btnMakeAllSeated, btnAddRoofsToAll, btnMaximizeStandCondition));

            StandsPanel.Children.Add(LayoutColumn(
                TxtStandsTotalCapacity, TxtStandsSeatingCapacity, TxtStandsExpansionCapacity,
                cardPanel, photoGrid, pillPanel, StandEditorPopup, inspector));

            // Layout page
            ChkExtinct.Content = "Extinct";
            ChkIsCovered.Content = "Covered";
            ChkRetractableRoof.Content = "Retractable Roof";
            ChkUndersoilHeating.Content = "Undersoil Heating";
            ChkIsTrainingGround.Content = "Training Ground";
            ChkDigitalAdHoarding.Content = "Digital Ad Hoarding";
            ChkNotUsedContinental.Content = "Not Used For Continental";
            LayoutPanel.Children.Add(LayoutColumn(
                TxtPitchLength, TxtPitchWidth, TxtMinPitchLength, TxtMinPitchWidth, TxtMaxPitchLength, TxtMaxPitchWidth,
                TxtPitchCondition, CbPitchState, CbPitchType, CbPitchDeterioration, TxtPitchRecovery,
                ChkExtinct, ChkIsCovered, ChkRetractableRoof, ChkUndersoilHeating, ChkIsTrainingGround,
                ChkDigitalAdHoarding, ChkNotUsedContinental));

            // Generator page — parameters
            // The range is set before ValueChanged is wired, so the initial coercion renders
            // nothing. 2,000-120,000 is the range the generator code clamps to.
            SliderGenCapacity.Minimum = 2000;
            SliderGenCapacity.Maximum = 120000;
            // Items carry the tags the generator code selects and reads by.
            static void AddTaggedItems(ComboBox cb, params (string Tag, string Label)[] items)
            {
                foreach (var (tag, label) in items)
                    cb.Items.Add(new ComboBoxItem { Content = label, Tag = tag });
            }
            AddTaggedItems(CbGenPreset, ("ModernBowl", "Modern Bowl"), ("MetropolisSpire", "Metropolis Spire"), ("ApexDiamond", "Apex Diamond"),
                ("GrandColosseum", "Grand Colosseum"), ("Cartagonova", "Cartagonova"), ("FortressKop", "Fortress Kop"), ("TitanWrap", "Titan Wrap"),
                ("ClassicEnglish", "Classic English"), ("AmericanTech", "American Tech"), ("AsymmetricThree", "Asymmetric Three"),
                ("CommunityGround", "Community Ground"), ("MegaColosseum", "Mega Colosseum"));
            AddTaggedItems(CbGenExterior, ("GlassPromenade", "Glass Promenade"), ("ArchitecturalRibbing", "Architectural Ribbing"), ("SpiralTowers", "Spiral Towers"),
                ("DiamondCushions", "Diamond Cushions"), ("ConcreteBalconies", "Concrete Balconies"), ("HeritageBrick", "Heritage Brick"), ("MetallicRibbon", "Metallic Ribbon"));
            AddTaggedItems(CbGenRoofMaterial, ("PTFEMembrane", "PTFE Membrane"), ("Polycarbonate", "Polycarbonate"), ("MetalTruss", "Metal Truss"), ("PanoramaGlass", "Panorama Glass"));
            AddTaggedItems(CbGenRoof, ("FullCanopy", "Full Canopy"), ("MainOnly", "Main Stands Only"), ("NoRoof", "No Roof"), ("Dome", "Dome"), ("Custom", "Custom"));
            AddTaggedItems(CbGenCorners, ("Curved", "Curved"), ("Towers", "Towers"), ("Open", "Open"));
            AddTaggedItems(CbGenEra, ("2010_Present", "2010 - Present"), ("1990_2010", "1990 - 2010"), ("Pre1990", "Pre-1990"));
            AddTaggedItems(CbGenStandTiers, ("0", "No Stand"), ("1", "1 Tier"), ("2", "2 Tiers"), ("3", "3 Tiers"), ("4", "4 Tiers"), ("10", "Kop Wall"));
            AddTaggedItems(CbGenStandShape, ("Curved", "Curved"), ("Squared", "Squared"));
            AddTaggedItems(CbGenStandRoof, ("Open", "Open"), ("Covered", "Covered"), ("Pillars", "Covered With Pillars"));
            ChkGenMassiveEnd.Content = "Massive Kop End";
            ChkGenMassiveEnd.Checked += GenControl_Changed;
            ChkGenMassiveEnd.Unchecked += GenControl_Changed;
            SliderGenCapacity.ValueChanged += SliderGenCapacity_ValueChanged;
            TxtGenCapacityValue.TextChanged += TxtGenCapacityValue_TextChanged;
            CbGenPreset.SelectionChanged += CbGenPreset_SelectionChanged;
            CbGenExterior.SelectionChanged += GenControl_Changed;
            CbGenRoofMaterial.SelectionChanged += GenControl_Changed;
            CbGenRoof.SelectionChanged += CbGenRoof_SelectionChanged;
            CbGenCorners.SelectionChanged += CbGenCorners_SelectionChanged;
            CbGenEra.SelectionChanged += GenControl_Changed;

            // Generator page — per-stand selection
            Button[] genSelButtons = { BtnGenSelStand0, BtnGenSelStand1, BtnGenSelStand2, BtnGenSelStand3, BtnGenSelStand4, BtnGenSelStand5, BtnGenSelStand6, BtnGenSelStand7 };
            var genSelPanel = new WrapPanel();
            foreach (int i in new[] { 0, 4, 6, 2, 1, 3, 5, 7 })
            {
                genSelButtons[i].Tag = i.ToString();
                genSelButtons[i].Content = Stand3DDisplayNames[i];
                genSelButtons[i].Click += BtnGenSelectStand_Click;
                genSelPanel.Children.Add(genSelButtons[i]);
            }
            CbGenStandTiers.SelectionChanged += PerStandControl_Changed;
            CbGenStandShape.SelectionChanged += PerStandControl_Changed;
            CbGenStandRoof.SelectionChanged += PerStandControl_Changed;
            var btnCopyStandToMains = new Button { Content = "Copy To Main Stands" };
            btnCopyStandToMains.Click += BtnCopyStandToMains_Click;

            // Generator page — actions
            BtnSeatColorPrimary.Content = "Primary Seat Colour";
            BtnSeatColorSecondary.Content = "Secondary Seat Colour";
            BtnApplyGeneratedStadium.Content = "Apply Generated Stadium";
            BtnSyncFromLiveStands.Content = "Sync From Live Stands";
            BtnSeatColorPrimary.Click += BtnSeatColorPrimary_Click;
            BtnSeatColorSecondary.Click += BtnSeatColorSecondary_Click;
            BtnApplyGeneratedStadium.Click += BtnApplyGeneratedStadium_Click;
            BtnSyncFromLiveStands.Click += BtnSyncFromLiveStands_Click;
            var btnExportStadium = new Button { Content = "Export Package" };
            btnExportStadium.Click += BtnExportStadium_Click;
            var btnImportStadium = new Button { Content = "Import Package" };
            btnImportStadium.Click += BtnImportStadium_Click;

            // 3D preview
            BrdViewport3DHost.MouseLeftButtonDown += Viewport3D_MouseLeftButtonDown;
            BrdViewport3DHost.MouseLeftButtonUp += Viewport3D_MouseLeftButtonUp;
            BrdViewport3DHost.MouseMove += Viewport3D_MouseMove;
            BrdViewport3DHost.MouseWheel += Viewport3D_MouseWheel;
            StadiumViewport3D.Camera = StadiumCamera3D;
            StadiumViewport3D.Children.Add(new ModelVisual3D { Content = StadiumModelGroup3D });
            // Lights live in the model group; BuildHighDetail3DStadium removes only GeometryModel3D
            // children, so they survive every rebuild.
            var spotColor = System.Windows.Media.Color.FromRgb(0xFF, 0xF4, 0xC4);
            StadiumModelGroup3D.Children.Add(new AmbientLight(System.Windows.Media.Color.FromRgb(0x22, 0x26, 0x2C)));
            StadiumModelGroup3D.Children.Add(new DirectionalLight(System.Windows.Media.Color.FromRgb(0xF3, 0xF7, 0xFC), new Vector3D(-0.25, -0.65, -0.15)));
            foreach (var (pos, dir) in new[]
            {
                (new Point3D(0, 140, 0), new Vector3D(0, -1, 0)),
                (new Point3D(115, 140, 0), new Vector3D(-115, -140, 0)),
                (new Point3D(-115, 140, 0), new Vector3D(115, -140, 0)),
                (new Point3D(0, 140, 115), new Vector3D(0, -140, -115)),
                (new Point3D(0, 140, -115), new Vector3D(0, -140, 115)),
            })
                StadiumModelGroup3D.Children.Add(new SpotLight(spotColor, pos, dir, 50, 22) { Range = 360 });

            BtnCamAerial.Click += BtnCamAerial_Click;
            BtnCamTop.Click += BtnCamTop_Click;
            BtnCamPitch.Click += BtnCamPitch_Click;
            BtnCamExterior.Click += BtnCamExterior_Click;
            BtnCamAutoSpin.Checked += BtnCamAutoSpin_Changed;
            BtnCamAutoSpin.Unchecked += BtnCamAutoSpin_Changed;
            BtnCamReset.Click += BtnCamReset_Click;
            BtnCamAerial.Content = "Aerial";
            BtnCamTop.Content = "Top";
            BtnCamPitch.Content = "Pitch";
            BtnCamExterior.Content = "Exterior";
            BtnCamAutoSpin.Content = "Auto-Spin";
            BtnCamReset.Content = "Reset";

            var previewGrid = new Grid();
            previewGrid.Children.Add(RectAtmosphereTint);
            previewGrid.Children.Add(ImgGenStadiumRender);
            previewGrid.Children.Add(StadiumViewport3D);
            previewGrid.Children.Add(LayoutColumn(
                LayoutRow(BtnCamAerial, BtnCamTop, BtnCamPitch, BtnCamExterior, BtnCamAutoSpin, BtnCamReset),
                TxtGenBadgeTierTitle, TxtGenBadgeCapacity,
                TxtGenStatNorth, TxtGenStatEast, TxtGenStatSouth, TxtGenStatWest, TxtGenStatCorners));
            BrdViewport3DHost.Child = previewGrid;

            GeneratorPanel.Children.Add(LayoutColumn(
                SliderGenCapacity, TxtGenCapacityValue, TxtGenTierDescription, TxtGenPrefabCode,
                CbGenPreset, CbGenExterior, CbGenRoofMaterial, CbGenRoof, CbGenCorners, CbGenEra, ChkGenMassiveEnd,
                TxtGenSelectedStandLabel, genSelPanel, CbGenStandTiers, CbGenStandShape, CbGenStandRoof, btnCopyStandToMains,
                LayoutRow(BtnSeatColorPrimary, BtnSeatColorSecondary),
                BtnApplyGeneratedStadium, BtnSyncFromLiveStands, LayoutRow(btnExportStadium, btnImportStadium),
                TxtGenLiveStats, BrdViewport3DHost));

            // Right sidebar
            var btnReload = new Button { Content = "Reload" };
            btnReload.Click += BtnReload_Click;
            BrdRightSidebar.Child = LayoutColumn(btnReload);

            // Page host
            var pages = new Grid();
            pages.Children.Add(OverviewPanel);
            pages.Children.Add(StandsPanel);
            pages.Children.Add(LayoutPanel);
            pages.Children.Add(GeneratorPanel);

            var main = new DockPanel();
            DockPanel.SetDock(nav, Dock.Top);
            main.Children.Add(nav);
            main.Children.Add(pages);

            var body = new Grid();
            body.ColumnDefinitions.Add(new ColumnDefinition());
            body.ColumnDefinitions.Add(ColRightSidebar);
            Grid.SetColumn(BrdRightSidebar, 1);
            body.Children.Add(main);
            body.Children.Add(BrdRightSidebar);

            var root = new DockPanel();
            DockPanel.SetDock(header, Dock.Top);
            root.Children.Add(header);
            root.Children.Add(body);
            Content = root;

            // Start on the overview page, with the preview spinning.
            RbNavOverview.IsChecked = true;
            BtnCamAutoSpin.IsChecked = true;
        }

        /// <summary>
        /// Returns a vertical StackPanel, the default orientation, holding the children in argument
        /// order. WPF throws if a child already has a parent panel, so each control may be passed
        /// only once.
        /// </summary>
        private static StackPanel LayoutColumn(params UIElement[] children)
        {
            var panel = new StackPanel();
            foreach (var child in children)
                panel.Children.Add(child);
            return panel;
        }

        /// <summary>
        /// Builds through LayoutColumn and then switches to horizontal; the order is harmless
        /// because arrangement happens later.
        /// </summary>
        private static StackPanel LayoutRow(params UIElement[] children)
        {
            var panel = LayoutColumn(children);
            panel.Orientation = Orientation.Horizontal;
            return panel;
        }
    }
}
